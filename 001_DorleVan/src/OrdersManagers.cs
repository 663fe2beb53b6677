/*
 * Turns the text of the stop-loss, take-profit, lot and range fields into a ConvertetOrder with
 * numeric values. OrderConverter first normalises the lot's decimal comma, then validates each
 * field with the Textbox_converter helpers. Each helper reports a bad field through
 * Snifer.ErrWindow and returns false. The numbers are parsed into the order only when every check
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using System.ServiceModel;
using System.Windows.Controls;

namespace DorleVan
{
    public class OpenOrder
    {
        public ConvertetOrder OrderConverter(int Type, string SL, string TP, string Lot, string Range = "0")
        {
            // Turns the first "," into "." before the lot is parsed, so "0,1" and "0.1" are both
            // read as 0.1 on every machine.
            Lot = Textbox_converter_point(Lot);
            ConvertetOrder order = new ConvertetOrder();
            // A Range of "0", the default, skips range validation and leaves _Range at 0. Any
            // other text, even "00", goes through the check in the other branch.
            if (Range == "0")
            {
                // The && chain stops at the first failure, so only that field is reported. On
                // failure the numeric fields stay 0, but Ty is still set and the order is
                // returned. For example, SL "abc" gives _SL 0, _TP 0 and _LOT 0.
                if (Textbox_converter_Int(SL, "S/L") && Textbox_converter_Int(TP, "T/P") && Textbox_converter_Double(Lot, "LOT"))
                {
                    order._SL = Convert.ToInt32(SL);
                    order._TP = Convert.ToInt32(TP);
                    order._LOT = Convert.ToDouble(Lot, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (Textbox_converter_Int(SL, "S/L") && Textbox_converter_Int(TP, "T/P") && Textbox_converter_Double(Lot, "LOT") && Textbox_converter_Int(Range, "Range"))
                {
                    order._SL = Convert.ToInt32(SL);
                    order._TP = Convert.ToInt32(TP);
                    order._LOT = Convert.ToDouble(Lot, CultureInfo.InvariantCulture);
                    order._Range = Convert.ToInt32(Range);
                }
            }
            order.Ty = Type;
            return order;
        }
        public bool Textbox_converter_Int(string text, string win)
        {
            try
            {
                // Parsing as UInt32 rejects negative text such as "-5", and empty text throws a
                // FormatException, so both return false.
                UInt32 a = Convert.ToUInt32(text);
            }
            catch
            {
                Snifer.ErrWindow("В окне " + win + " присутствуют недопустимые символы " + text, "Ошибка", false);
                return false;
            }
            return true;
        }
        public bool Textbox_converter_Double(string text, string win)
        {
            try
            {
                // The invariant culture makes "." the decimal separator on any machine, which
                // matches the parse in OrderConverter.
                Double a = Convert.ToDouble(text, CultureInfo.InvariantCulture);
            }
            catch
            {
                Snifer.ErrWindow("В окне " + win + " присутствуют недопустимые символы " + text, "Ошибка", false);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replaces only the first comma; "1,2,3" becomes "1.2,3".
        /// </summary>
        public string Textbox_converter_point(string text)
        {
            if (text.IndexOf(",") >= 0)
            {
                int del_p = text.IndexOf(",");
                string t2 = text.Substring(text.IndexOf(".") + 1);
                // For "0,25" the comma is at index 1: Remove gives "025" and Insert gives "0.25".
                text = text.Remove(del_p, 1).Insert(del_p, ".");
                return text;
            }
            else
            {
                return text;
            }
        }
    }
    /// <summary>
    /// OrderConverter fills only Ty, _SL, _TP, _LOT and _Range. The symbol, symbolStatus, Magick
    /// and Comment fields keep their defaults unless the caller sets them. SymbolBase.OpenOrders
    /// holds a list of these.
    /// </summary>
    public class ConvertetOrder
    {
        public string symbol { get; set; }
        public string symbolStatus { get; set; }
        public int Ty { get; set; }
        public int _SL { get; set; }
        public int _TP { get; set; }
        public double _LOT { get; set; }
        public int _Range { get; set; }
        public int Magick { get; set; }
        public string Comment { get; set; }
      
    }


}
