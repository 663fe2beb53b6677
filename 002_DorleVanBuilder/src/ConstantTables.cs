using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal sealed partial class ConstantTables
{
    internal partial struct Blob01
    {
        /// <summary>
        /// The explicit static constructor keeps Blob01 from being marked beforefieldinit, so
        /// Bytes01 is filled exactly when Blob01 is first touched. The other blobs use plain field
        /// initializers, which the runtime may run at any point before first use.
        /// </summary>
        static Blob01()
        {
            // Type initialization runs once per application domain, so this array is built once.
            // Its bytes equal Bytes05, Bytes57 and Bytes61, yet each is its own array, so a write
            // to one leaves the other three unchanged.
            Bytes01 = new byte[16] {
                107, 253, 160, 117, 163, 208, 174, 59, 131, 154,
                134, 151, 29, 38, 3, 56
            };
        }
    }

    /// <summary>
    /// Size fixes only the size of a Blob02 instance. Static fields take no room in it, so those 16
    /// bytes are padding and the table lives in a separate heap array. With no instance fields,
    /// explicit layout needs no FieldOffset. Nothing ties Size to the array length, so the two are
    /// kept equal by hand.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob02
    {
        /// <summary>
        /// The field is public, static and not readonly, so any code can replace the array or
        /// change its bytes, and every later reader sees that change.
        /// </summary>
        public static byte[] Bytes02 = new byte[16] {
            172, 50, 65, 188, 212, 233, 85, 184, 55, 35,
            134, 190, 222, 199, 8, 202
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob03
    {
        public static byte[] Bytes03 = new byte[16] {
            137, 55, 230, 88, 206, 39, 218, 137, 61, 215,
            116, 116, 46, 143, 216, 125
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob04
    {
        public static byte[] Bytes04 = new byte[16] {
            176, 42, 46, 139, 86, 182, 45, 12, 0, 218,
            159, 68, 119, 49, 5, 62
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob05
    {
        public static byte[] Bytes05 = new byte[16] {
            107, 253, 160, 117, 163, 208, 174, 59, 131, 154,
            134, 151, 29, 38, 3, 56
        };
    }

    /// <summary>
    /// The 32-byte tables sit in blocks of Size 32. Here too the length and Size are matched only
    /// by hand.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob06
    {
        public static byte[] Bytes06 = new byte[32] {
            194, 45, 133, 198, 195, 45, 66, 9, 76, 92,
            3, 216, 26, 46, 46, 95, 109, 255, 22, 43,
            154, 155, 97, 142, 48, 154, 63, 163, 238, 116, 53, 148
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob07
    {
        public static byte[] Bytes07 = new byte[32] {
            90, 123, 182, 190, 24, 217, 189, 48, 31, 165,
            233, 92, 68, 245, 145, 89, 138, 12, 143, 89,
            150, 119, 184, 52, 57, 248, 98, 85, 98, 5, 188, 37
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob08
    {
        /// <summary>
        /// Bytes08, Bytes10, Bytes19 and Bytes53 hold equal bytes in four separate arrays, so each
        /// must be edited on its own.
        /// </summary>
        public static byte[] Bytes08 = new byte[16] {
            164, 65, 74, 108, 107, 192, 172, 175, 102, 100,
            167, 83, 177, 115, 177, 73
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob09
    {
        public static byte[] Bytes09 = new byte[16] {
            253, 74, 226, 206, 119, 202, 39, 117, 215, 121,
            167, 23, 212, 70, 127, 2
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob10
    {
        public static byte[] Bytes10 = new byte[16] {
            164, 65, 74, 108, 107, 192, 172, 175, 102, 100,
            167, 83, 177, 115, 177, 73
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob11
    {
        /// <summary>
        /// Bytes11, Bytes21, Bytes55 and Bytes58 share their first 16 bytes and differ only in the
        /// last 16. Editing the shared half of one leaves the other three as they were.
        /// </summary>
        public static byte[] Bytes11 = new byte[32] {
            162, 108, 220, 91, 31, 151, 89, 77, 74, 38,
            204, 243, 100, 166, 108, 194, 161, 76, 38, 137,
            217, 195, 146, 60, 216, 141, 191, 238, 216, 236,
            218, 153
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob12
    {
        /// <summary>
        /// Bytes12 through Bytes16, Bytes48 through Bytes50 and Bytes68 hold the same 16 bytes in
        /// nine separate arrays. Changing one changes none of the others.
        /// </summary>
        public static byte[] Bytes12 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob13
    {
        public static byte[] Bytes13 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob14
    {
        public static byte[] Bytes14 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob15
    {
        public static byte[] Bytes15 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob16
    {
        public static byte[] Bytes16 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob17
    {
        /// <summary>
        /// Bytes17, Bytes20, Bytes54, Bytes64 and Bytes71 hold equal bytes in five separate arrays,
        /// so each must be edited on its own.
        /// </summary>
        public static byte[] Bytes17 = new byte[16] {
            156, 243, 78, 94, 100, 102, 78, 73, 76, 167,
            126, 115, 131, 228, 73, 192
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob18
    {
        /// <summary>
        /// Bytes18, Bytes51, Bytes62 and Bytes69 hold equal bytes in four separate arrays, so each
        /// must be edited on its own.
        /// </summary>
        public static byte[] Bytes18 = new byte[16] {
            173, 32, 214, 209, 180, 110, 249, 220, 186, 231,
            20, 0, 1, 236, 11, 92
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob19
    {
        public static byte[] Bytes19 = new byte[16] {
            164, 65, 74, 108, 107, 192, 172, 175, 102, 100,
            167, 83, 177, 115, 177, 73
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob20
    {
        public static byte[] Bytes20 = new byte[16] {
            156, 243, 78, 94, 100, 102, 78, 73, 76, 167,
            126, 115, 131, 228, 73, 192
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob21
    {
        public static byte[] Bytes21 = new byte[32] {
            162, 108, 220, 91, 31, 151, 89, 77, 74, 38,
            204, 243, 100, 166, 108, 194, 169, 100, 212, 17,
            65, 138, 209, 119, 234, 55, 64, 61, 141, 204,
            15, 230
        };
    }

    /// <summary>
    /// This is the only 64-byte table, and its block Size is 64 to match. Ten literals in each of
    /// the first two rows and twelve in the third make up 32 of the 64 entries.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    internal struct Blob22
    {
        public static byte[] Bytes22 = new byte[64] {
            46, 7, 175, 54, 16, 20, 230, 90, 19, 249,
            140, 111, 166, 49, 175, 124, 124, 17, 8, 243,
            188, 57, 151, 85, 249, 57, 25, 156, 101, 181, 101, 237,
            135, 55, 146, 23, 128, 183, 211, 26, 116, 142,
            229, 128, 224, 66, 78, 159, 230, 30, 168, 107,
            43, 165, 184, 186, 121, 10, 242, 42, 0, 99,
            48, 10
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob23
    {
        public static byte[] Bytes23 = new byte[16] {
            38, 128, 118, 21, 117, 121, 105, 158, 110, 134,
            179, 19, 83, 175, 108, 143
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob24
    {
        public static byte[] Bytes24 = new byte[16] {
            7, 154, 28, 196, 89, 49, 89, 80, 222, 7,
            156, 129, 144, 99, 97, 60
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob25
    {
        public static byte[] Bytes25 = new byte[16] {
            104, 90, 81, 98, 171, 112, 138, 2, 85, 242,
            113, 163, 223, 153, 243, 119
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob26
    {
        public static byte[] Bytes26 = new byte[16] {
            72, 27, 1, 135, 92, 82, 218, 201, 183, 85,
            20, 252, 156, 1, 184, 196
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob27
    {
        public static byte[] Bytes27 = new byte[16] {
            180, 198, 212, 85, 207, 172, 210, 241, 10, 82,
            44, 144, 200, 46, 89, 153
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob28
    {
        public static byte[] Bytes28 = new byte[16] {
            76, 175, 135, 5, 25, 231, 143, 17, 237, 62,
            242, 231, 126, 39, 254, 37
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob29
    {
        public static byte[] Bytes29 = new byte[16] {
            130, 167, 115, 10, 226, 23, 144, 83, 115, 218,
            237, 86, 69, 88, 254, 211
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob30
    {
        public static byte[] Bytes30 = new byte[16] {
            120, 92, 199, 159, 207, 119, 134, 68, 244, 251,
            192, 204, 89, 180, 145, 220
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob31
    {
        public static byte[] Bytes31 = new byte[16] {
            117, 78, 52, 174, 76, 173, 92, 79, 59, 81,
            29, 41, 202, 57, 68, 165
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob32
    {
        public static byte[] Bytes32 = new byte[16] {
            160, 156, 49, 180, 179, 107, 144, 139, 174, 78,
            225, 45, 117, 71, 202, 177
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob33
    {
        public static byte[] Bytes33 = new byte[16] {
            104, 207, 4, 248, 2, 137, 58, 198, 57, 133,
            24, 213, 87, 231, 220, 1
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob34
    {
        public static byte[] Bytes34 = new byte[16] {
            175, 164, 59, 194, 30, 79, 6, 208, 94, 65,
            189, 7, 131, 46, 248, 144
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob35
    {
        public static byte[] Bytes35 = new byte[16] {
            242, 229, 170, 40, 237, 202, 217, 254, 113, 62,
            221, 206, 222, 254, 66, 87
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob36
    {
        public static byte[] Bytes36 = new byte[16] {
            182, 234, 195, 1, 169, 147, 221, 230, 88, 95,
            206, 237, 155, 133, 219, 244
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob37
    {
        public static byte[] Bytes37 = new byte[16] {
            0, 12, 240, 83, 242, 75, 194, 56, 152, 152,
            3, 218, 234, 247, 193, 121
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob38
    {
        public static byte[] Bytes38 = new byte[16] {
            163, 112, 78, 63, 134, 148, 233, 249, 49, 31,
            146, 28, 129, 131, 139, 191
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob39
    {
        public static byte[] Bytes39 = new byte[16] {
            187, 95, 249, 91, 92, 198, 118, 91, 147, 19,
            179, 200, 144, 61, 160, 103
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob40
    {
        public static byte[] Bytes40 = new byte[16] {
            176, 72, 49, 138, 227, 194, 54, 131, 126, 77,
            238, 44, 24, 214, 250, 110
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob41
    {
        public static byte[] Bytes41 = new byte[16] {
            209, 174, 120, 49, 15, 78, 151, 81, 176, 65,
            197, 168, 30, 234, 221, 59
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob42
    {
        public static byte[] Bytes42 = new byte[16] {
            96, 25, 39, 7, 163, 133, 14, 96, 252, 79,
            20, 87, 20, 0, 100, 40
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob43
    {
        public static byte[] Bytes43 = new byte[16] {
            96, 100, 63, 114, 138, 12, 0, 186, 28, 230,
            201, 130, 55, 202, 51, 249
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob44
    {
        public static byte[] Bytes44 = new byte[16] {
            158, 168, 246, 36, 199, 37, 140, 12, 87, 155,
            127, 233, 190, 103, 57, 134
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob45
    {
        public static byte[] Bytes45 = new byte[16] {
            29, 192, 221, 79, 248, 192, 57, 138, 117, 152,
            83, 90, 186, 113, 126, 215
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob46
    {
        public static byte[] Bytes46 = new byte[16] {
            192, 77, 248, 58, 7, 130, 249, 223, 196, 117,
            214, 110, 79, 225, 198, 132
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob47
    {
        /// <summary>
        /// Bytes47 and Bytes52 hold equal bytes in two separate arrays.
        /// </summary>
        public static byte[] Bytes47 = new byte[16] {
            238, 53, 165, 243, 216, 169, 53, 30, 114, 67,
            116, 61, 176, 19, 138, 59
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob48
    {
        public static byte[] Bytes48 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob49
    {
        public static byte[] Bytes49 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob50
    {
        public static byte[] Bytes50 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob51
    {
        public static byte[] Bytes51 = new byte[16] {
            173, 32, 214, 209, 180, 110, 249, 220, 186, 231,
            20, 0, 1, 236, 11, 92
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob52
    {
        public static byte[] Bytes52 = new byte[16] {
            238, 53, 165, 243, 216, 169, 53, 30, 114, 67,
            116, 61, 176, 19, 138, 59
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob53
    {
        public static byte[] Bytes53 = new byte[16] {
            164, 65, 74, 108, 107, 192, 172, 175, 102, 100,
            167, 83, 177, 115, 177, 73
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob54
    {
        public static byte[] Bytes54 = new byte[16] {
            156, 243, 78, 94, 100, 102, 78, 73, 76, 167,
            126, 115, 131, 228, 73, 192
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob55
    {
        public static byte[] Bytes55 = new byte[32] {
            162, 108, 220, 91, 31, 151, 89, 77, 74, 38,
            204, 243, 100, 166, 108, 194, 98, 154, 86, 45,
            169, 176, 126, 48, 147, 166, 39, 46, 110, 6,
            55, 73
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob56
    {
        public static byte[] Bytes56 = new byte[16] {
            138, 252, 162, 91, 40, 54, 169, 127, 111, 219,
            6, 62, 81, 67, 82, 156
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob57
    {
        public static byte[] Bytes57 = new byte[16] {
            107, 253, 160, 117, 163, 208, 174, 59, 131, 154,
            134, 151, 29, 38, 3, 56
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob58
    {
        public static byte[] Bytes58 = new byte[32] {
            162, 108, 220, 91, 31, 151, 89, 77, 74, 38,
            204, 243, 100, 166, 108, 194, 187, 129, 39, 77,
            121, 230, 153, 150, 243, 98, 39, 167, 182, 213,
            40, 19
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob59
    {
        public static byte[] Bytes59 = new byte[32] {
            71, 59, 240, 78, 26, 37, 56, 179, 89, 23,
            185, 169, 203, 58, 77, 84, 188, 133, 83, 92,
            117, 65, 229, 178, 198, 110, 164, 58, 105, 137,
            179, 127
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob60
    {
        /// <summary>
        /// Bytes60 and Bytes66 hold equal bytes in two separate arrays.
        /// </summary>
        public static byte[] Bytes60 = new byte[16] {
            93, 134, 98, 49, 32, 125, 48, 240, 217, 232,
            135, 142, 117, 186, 96, 151
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob61
    {
        public static byte[] Bytes61 = new byte[16] {
            107, 253, 160, 117, 163, 208, 174, 59, 131, 154,
            134, 151, 29, 38, 3, 56
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob62
    {
        public static byte[] Bytes62 = new byte[16] {
            173, 32, 214, 209, 180, 110, 249, 220, 186, 231,
            20, 0, 1, 236, 11, 92
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob63
    {
        /// <summary>
        /// Bytes63 and Bytes70 hold equal bytes in two separate arrays.
        /// </summary>
        public static byte[] Bytes63 = new byte[16] {
            71, 61, 97, 79, 101, 6, 190, 153, 128, 195,
            168, 28, 193, 158, 171, 205
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob64
    {
        public static byte[] Bytes64 = new byte[16] {
            156, 243, 78, 94, 100, 102, 78, 73, 76, 167,
            126, 115, 131, 228, 73, 192
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob65
    {
        public static byte[] Bytes65 = new byte[32] {
            104, 219, 124, 222, 22, 179, 129, 212, 229, 221,
            227, 14, 178, 121, 241, 193, 224, 51, 79, 242,
            188, 201, 145, 220, 33, 239, 234, 170, 135, 202,
            54, 163
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob66
    {
        public static byte[] Bytes66 = new byte[16] {
            93, 134, 98, 49, 32, 125, 48, 240, 217, 232,
            135, 142, 117, 186, 96, 151
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob67
    {
        public static byte[] Bytes67 = new byte[16] {
            130, 71, 68, 153, 115, 111, 66, 168, 16, 145,
            23, 152, 99, 237, 96, 109
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob68
    {
        public static byte[] Bytes68 = new byte[16] {
            76, 30, 189, 6, 131, 238, 223, 58, 138, 56,
            122, 143, 185, 48, 219, 184
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob69
    {
        public static byte[] Bytes69 = new byte[16] {
            173, 32, 214, 209, 180, 110, 249, 220, 186, 231,
            20, 0, 1, 236, 11, 92
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob70
    {
        public static byte[] Bytes70 = new byte[16] {
            71, 61, 97, 79, 101, 6, 190, 153, 128, 195,
            168, 28, 193, 158, 171, 205
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob71
    {
        public static byte[] Bytes71 = new byte[16] {
            156, 243, 78, 94, 100, 102, 78, 73, 76, 167,
            126, 115, 131, 228, 73, 192
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct Blob72
    {
        public static byte[] Bytes72 = new byte[32] {
            135, 148, 55, 75, 178, 44, 19, 78, 109, 243,
            26, 77, 54, 22, 242, 243, 126, 221, 124, 106,
            63, 194, 8, 9, 206, 153, 98, 216, 72, 38, 168,
            157
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct Blob73
    {
        public static byte[] Bytes73 = new byte[16] {
            177, 127, 36, 146, 177, 18, 157, 134, 207, 61,
            171, 18, 7, 161, 163, 86
        };
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal partial struct Blob74
    {
        /// <summary>
        /// This field has the same name as the one Blob01's static constructor fills, but it is a
        /// separate member of Blob74. It holds null until some code assigns it, so a read before
        /// then gets null and not the Blob01 bytes.
        /// </summary>
        public static byte[] Bytes01;
    }
}
