/*
 * Turns a hardware code into two possible activation codes and records which one the user entered.
 * Compl checks the entered code against Gencode1 and Gencode2 of the shared Hard_CODE, which must
 * already hold the 13-character build prefix plus the volume serial.
 */
using System;
using System.Text;

namespace DorleVan
{
    class AutorizeSystems
    {
        /// <summary>
        /// Stays 0 until Compl finds a match: 1 for the Gencode1 code, 2 for Gencode2. Gencode2 is
        /// checked second, so it wins if both match, and a failed Compl leaves any earlier value in
        /// place.
        /// </summary>
        internal static int autorize = 0;

        internal static string Hard_CODE;

        /// <summary>
        /// XORs each character, and the char cast keeps only the low 16 bits. Hard_CODE ends up
        /// holding the final result.
        /// </summary>
        internal static string Crypt(string text)
        {
            string s = string.Empty;
            foreach (char c in text)
            {
                s += (char)(c ^ 125646);
                Hard_CODE = s;
            }
            return s;
        }

        public static void Compl(string CODE)
        {
            string user_code = CODE;
            if (Hard_CODE != "Error to generate SYS code!")
            {
                if (Gencode1(Hard_CODE) == user_code)
                    autorize = 1;
                if (Gencode2(Hard_CODE) == user_code)
                    autorize = 2;
                if (autorize > 0)
                    return;
            }
            Snifer.ErrWindow(" Код не верен! ", "Ошибка", false);
        }

        public static string Gencode1(string T)
        {
            // Substring(13) drops the 13-character build prefix and leaves the volume serial; a
            // null or shorter Hard_CODE throws.
            string text = T.Substring(13);
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            int val = 0;
            int cons = 656579;
            int cons2 = 31;
            for (int i = 0; i < buffer.Length; i++)
            {
                // x & x & x is x, so the first byte is multiplied by cons and every later byte is
                // squared. For the single byte 1: val = 656579, then 656579*31 - 656579 =
                // 19697370.
                if (i > 0)
                    val += (buffer[i] & buffer[i] & buffer[i]) * buffer[i];
                else
                    val += (buffer[i] & buffer[i] & buffer[i]) * cons;
            }
            val = (val * cons2) - cons;

            if (val < 0)
                val *= -1;
            byte[] bytes = BitConverter.GetBytes(val * cons2 + cons);

            return val.ToString() + "-" + BitConverter.ToString(bytes);
        }
        public static string Gencode2(string T)
        {
            // Same steps as Gencode1 with different constants, so the two codes differ for the
            // same serial.
            string text = T.Substring(13);
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            int val = 0;
            int cons = 56454;
            int cons2 = 6345;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (i > 0)
                    val += (buffer[i] & buffer[i] & buffer[i]) * buffer[i];
                else
                    val += (buffer[i] & buffer[i] & buffer[i]) * cons;
            }
            val = (val * cons2) - cons;

            if (val < 0)
                val *= -1;
            byte[] bytes = BitConverter.GetBytes(val * cons2 + cons);

            return val.ToString() + "-" + BitConverter.ToString(bytes);
        }
    }
}
