/*
 * Runs each helper of Tools once from the console and prints what it returns: an amount written
 * out in words, an encrypt and decrypt round trip, four small string and number helpers, and a
 * small bitmap turned into bytes and read back.
 */
using System;
using System.Drawing;
using Belribex.Web.Utils;

namespace Belribex.Web.Utils.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument, if given, replaces the default amount, which is written with a
            // decimal comma.
            string tutar = args.Length > 0 ? args[0] : "1250,75";
            Console.WriteLine("{0} TL: {1}", tutar, Tools.GetMoneyToText(tutar));

            string sifreli = Tools.Md5Cryptasyon.Encrypt("veli-parolasi");
            Console.WriteLine("Şifreli: {0}, çözülmüş: {1}", sifreli, Tools.Md5Cryptasyon.Decrypt(sifreli));
            Console.WriteLine("Nvl(null, \"-\"): {0}, IsNumeric(\"42\"): {1}, RoundTL(3.14159): {2}, InjectInput(\"O'Brien\"): {3}",
                Tools.Nvl(null, "-"), Tools.IsNumeric("42"), Tools.RoundTL(3.14159), Tools.InjectInput("O'Brien"));

            using (var resim = new Bitmap(4, 4))
            {
                byte[] baytlar = Tools.ImageToByteArray(resim);
                Console.WriteLine("Resim: {0} bayt, geri okunan {1}", baytlar.Length, Tools.ByteArrayToImage(baytlar).Size);
            }
        }
    }
}
