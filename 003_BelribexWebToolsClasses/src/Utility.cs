/*
 * Small conversion helpers: null-to-default strings, int parsing, range checks, images to and from
 * byte arrays or hex, and copying between arrays of equal rank. Most of them catch exceptions and
 * return a default; ImageToHex and CopyArray have no try block, so their exceptions reach the
 * caller.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace Belribex.WebTools.Classes
{
    public class Utility
    {
        public static string Nvl(object pObj, string pDefaultValue = "")
        {
            try
            {
                if (pObj == null)
                    return pDefaultValue;

                // An object whose ToString is empty, such as DBNull.Value or "", also gets the
                // default.
                if (pObj.ToString() == "")
                    return pDefaultValue;

                return pObj.ToString();
            }
            catch
            {
                return pDefaultValue;
            }
        }

        public static bool IsNumeric(string pObject)
        {
            try
            {
                int v;
                // Only whole numbers within int range pass: "12" is true, while "1.5" and
                // "2147483648" are false.
                return int.TryParse(pObject, out v);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsNumeric(string pObject, out int pOutValue)
        {
            try
            {
                // A failed parse leaves pOutValue at 0, as set by TryParse.
                return int.TryParse(pObject, out pOutValue);
            }
            catch
            {
                pOutValue = -1;
                return false;
            }
        }

        /// <summary>
        /// The compiler chooses between the two overloads by the argument's static type: a variable
        /// typed as Bitmap gets BMP bytes, and the same object typed as Image gets JPEG bytes.
        /// </summary>
        public static Byte[] ImageToByteArray(Image pImage)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    pImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                    return ms.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        public static Byte[] ImageToByteArray(Bitmap pImage)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    pImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                    return ms.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            try
            {
                // The image reads its stream for as long as it lives, so the stream stays open with it.
                return Image.FromStream(new MemoryStream(byteArrayIn));
            }
            catch
            {
                // A null array, or bytes that do not form an image, give null.
                return null;
            }
        }

        public static string ImageToHex(System.Drawing.Image image)
        {
            byte[] barr;

            using (MemoryStream stream = new MemoryStream())
            {
                // The PNG bytes are written as lowercase two-digit hex, so each byte becomes two
                // characters, e.g. 0x0A becomes "0a".
                image.Save(stream, ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                barr = stream.ToArray();
            }

            string hex = "";

            foreach (var currByte in barr)
                hex += currByte.ToString("x2");

            return hex;
        }

        public static bool Between(int num, int min, int max, bool dahil = false)
        {
            // Both bounds are excluded unless dahil is true: Between(5, 1, 5) is false, and
            // Between(5, 1, 5, true) is true.
            if (!dahil)
                return min < num && num < max;
            else
            {
                return min <= num && num <= max;
            }
        }

        public static System.Array CopyArray(System.Array arySrc, System.Array aryDest)
        {
            // Copies as much of arySrc as fits into aryDest and returns aryDest; a null or empty
            // source leaves the destination unchanged.
            if (arySrc == null) return aryDest;

            // copy as many elements as will fit
            int srcLen = arySrc.Length;
            if (srcLen == 0) return aryDest;

            if (srcLen > aryDest.Length) srcLen = aryDest.Length;

            // For rank above one, Array.Copy treats both arrays as flattened in row-major order.
            // Each source row of srcLastDim elements goes to the start of the matching destination
            // row, cut to lastDim. Example: a 2x3 source and a 2x2 destination give lastDim 2; i=0
            // copies source 0..1 to dest 0..1, and i=1 copies source 3..4 to dest 2..3.
            if (arySrc.Rank > 1)
            {
                //   calculate how much of last dimension will fit
                int ub = arySrc.Rank;
                int srcLastDim = arySrc.GetLength(ub - 1);
                int destLastDim = aryDest.GetLength(ub - 1);

                if (0 == destLastDim) return aryDest;

                int lastDim = Math.Min(srcLastDim, destLastDim);

                // srcLastDim cannot be zero here, because a source with Length 0 has already
                // returned.
                for (int i = 0; i <= arySrc.Length / srcLastDim - 1; i++)
                {
                    // checked makes an overflowing offset throw OverflowException instead of
                    // wrapping around.
                    checked
                    {
                        Array.Copy(arySrc, i * srcLastDim, aryDest, i * destLastDim, lastDim);
                    }
                }
            }
            else
            {
                Array.Copy(arySrc, aryDest, srcLen);
            }

            return aryDest;
        }
    }
}
