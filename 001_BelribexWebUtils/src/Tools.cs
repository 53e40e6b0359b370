/*
 * Gathers static helpers that the web layer calls directly: reversible string encryption,
 * null-to-default and text-to-int conversion, rounding, HTML mail sending, spelling a money amount
 * as Turkish words, image–byte conversion and quote stripping. The methods share no state apart
 * from the encryption class's constants. Several of them catch every exception and return a
 * fallback (default text, 0, false or null), so callers learn of a failure only through that
 * value.
 */
using System.Drawing;
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Net;
using System.Text;
using System.Net.Mail;
using System.Configuration;

namespace Belribex.Web.Utils
{
    public class Tools
    {
        /// <summary>
        /// Encrypt and Decrypt must stay symmetric: both take the 16-byte MD5 hash of the ASCII
        /// bytes of cryptoKey as the Triple DES key and use the same IV, so changing either
        /// constant stops earlier ciphertext from decrypting to its original text.
        /// </summary>
        public static class Md5Cryptasyon
        {
            /// <summary>
            /// Eight bytes, the Triple DES block size, reused on every call, so the same plaintext
            /// always produces the same ciphertext.
            /// </summary>
            private static readonly byte[] IV = { 1, 2, 3, 4, 5, 6, 7, 8 };

            private const string cryptoKey = "CRYPTO_KEY_PLACEHOLDER";

            public static string Encrypt(string pCrypteText)
            {
                // Null or empty input returns an empty string without touching the cipher, and
                // Decrypt does the same, so empty values round-trip.
                if (string.IsNullOrEmpty(pCrypteText))
                    return string.Empty;
                byte[] bytes = Encoding.UTF8.GetBytes(pCrypteText);
                var tripleDESCryptoServiceProvider = new
                   TripleDESCryptoServiceProvider();
                var cryptoServiceProvider = new MD5CryptoServiceProvider();

                tripleDESCryptoServiceProvider.Key =
                   cryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(cryptoKey));
                tripleDESCryptoServiceProvider.IV = IV;
                // The UTF-8 bytes are encrypted in one TransformFinalBlock call, which adds the
                // padding, and the result is Base64 so it can be stored as text.
                return Convert.ToBase64String(tripleDESCryptoServiceProvider.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }

            public static string Decrypt(string sDecrypteText)
            {
                if (string.IsNullOrEmpty(sDecrypteText))
                    return string.Empty;
                // Text that is not valid Base64 throws FormatException here, and nothing in this
                // method catches it.
                byte[] inputBuffer = Convert.FromBase64String(sDecrypteText);
                var tripleDESCryptoServiceProvider =
                   new TripleDESCryptoServiceProvider();
                var cryptoServiceProvider = new MD5CryptoServiceProvider();

                tripleDESCryptoServiceProvider.Key =
                   cryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(cryptoKey));
                tripleDESCryptoServiceProvider.IV = IV;
                return Encoding.UTF8.GetString(tripleDESCryptoServiceProvider.CreateDecryptor().TransformFinalBlock(inputBuffer, 0, inputBuffer.Length));
            }
        }
        
        /// <summary>
        /// Returns pDefaultValue when pObj is null, when its ToString is empty (as for
        /// DBNull.Value), or when ToString throws; otherwise it returns the string form, with
        /// whitespace kept, so Nvl(" ", "x") gives " ".
        /// </summary>
        public static string Nvl(object pObj, string pDefaultValue = "")
        {
            try
            {
                if (pObj == null)
                {
                    return pDefaultValue;
                }
                
                if (pObj.ToString() == "")
                {
                    return pDefaultValue;
                }
                else
                {
                    return pObj.ToString();
                }
            }
            catch
            {
                return pDefaultValue;
            }
        }

        /// <summary>
        /// A parse with a fallback: "42" gives 42, while null, empty, non-numeric or out-of-range
        /// text all give 0, so the result cannot tell a real zero from a failure.
        /// </summary>
        public static int IsNumeric(string pMetin)
        {
            try
            {
                if (string.IsNullOrEmpty(pMetin) == true)
                {
                    return 0;
                }

                try
                {
                    return int.Parse(pMetin);
                }
                catch
                {
                    return 0;
                }

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// AwayFromZero rounds exact halves outward, so RoundTL(2.5, 0) is 3 and RoundTL(-2.5, 0)
        /// is -3, where the default to-even rule would give 2 and -2.
        /// </summary>
        public static double RoundTL(double pDeger, int pVirguldenSonrakiBasamakSayisi = 2)
        {
            return Math.Round(pDeger, pVirguldenSonrakiBasamakSayisi, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Returns true once Send completes and false on any exception, such as a recipient address
        /// that cannot be parsed or an SMTP failure; the body is sent as HTML.
        /// </summary>
        public static bool SendMail(string pAlici, string pKonu, string pMesaj, string pGorunenIsim)
        {
            try
            {
                using (var mailMesaji = new MailMessage())
                {
                    // The password is read from the MailPassword app setting; the account name is
                    // fixed in code and also serves as the From address, with pGorunenIsim as its
                    // display name.
                    var kullanici = new NetworkCredential("noreply@mailhost.example", ConfigurationManager.AppSettings["MailPassword"]);

                    mailMesaji.To.Add(pAlici);
                    mailMesaji.Subject = pKonu;
                    mailMesaji.From = new MailAddress("noreply@mailhost.example", pGorunenIsim);
                    mailMesaji.IsBodyHtml = true;
                    mailMesaji.Body = pMesaj;

                    // UseDefaultCredentials is set before Credentials because assigning it
                    // replaces the Credentials value; port 587 with EnableSsl makes SmtpClient
                    // switch to TLS before it logs in.
                    using (SmtpClient smtpClient = new SmtpClient("mail.mailhost.example")
                                                {
                                                    Port = 587,
                                                    UseDefaultCredentials = false,
                                                    EnableSsl = true,
                                                    Credentials = kullanici
                                                })
                        smtpClient.Send(mailMesaji);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits number at its first non-digit: leading digits form the lira part, that one
        /// separator character is skipped, and the following digits form the kuruş part. Words are
        /// joined without spaces, so "1234.5" becomes "BinİkiYüzOtuzDörtTLElliKURUŞ".
        /// </summary>
        public static string GetMoneyToText(string number)
        {
            int i = 0;
            string tam = "";
            while (i < number.Length && char.IsNumber(number[i]))
            {
                tam += number[i];
                i++;
            }
            i++;
            string ondalik = "";
            while (i < number.Length && char.IsNumber(number[i]))
            {
                ondalik += number[i];
                i++;
            }
            // A trailing zero is added and the result cut to two digits, so "5" becomes "50" and
            // "567" becomes "56"; digits past two are dropped, not rounded.
            if (ondalik.Length != 0)
            {
                ondalik += "0";
                ondalik = ondalik.Substring(0, 2);
            }
            int grupSayisi = 0;
            // The lira digits are split into groups of three from the right; "1234" gives 2
            // groups, the leading one 1 digit long.
            if (tam.Length % 3 == 0) grupSayisi = tam.Length / 3; else grupSayisi = (tam.Length / 3) + 1;
            int ilkGrupHaneSayisi = tam.Length % 3;
            int[] sayilar = new int[grupSayisi];
            // sayilar[0] is the most significant group, so "1234" gives {1, 234}; when the length
            // is a multiple of three there is no short leading group and filling starts at index
            // 0.
            int grup = 0; if (ilkGrupHaneSayisi != 0) { sayilar[0] = int.Parse(tam.Substring(0, ilkGrupHaneSayisi)); grup = 1; }
            int konum = ilkGrupHaneSayisi;
            while (konum + 2 < (tam.Length))
            {
                sayilar[grup] = int.Parse(tam.Substring(konum, 3));
                grup++; konum += 3;
            }
            string cevap = "";
            string[] ilk9 = {"","Bir" , "İki" , "Üç", "Dört"
			, "Beş" , "Altı" , "Yedi" , "Sekiz" , "Dokuz" };
            string[] onlar = {"" , "On" , "Yirmi" , "Otuz" , "Kırk"
			, "Elli" , "Altmış" , "Yetmiş" , "Seksen" , "Doksan" , "Yüz" };
            string[] sayibirimi = {"" , "Bin" , "Milyon"
			, "Milyar" , "Trilyon" };
            string[] kurustirilcek = { "TL", "KURUŞ" };
            // Groups are spelled from least to most significant and each is put in front of the
            // text so far; sayilar.Length - 1 - sira is the group's position from the right and
            // picks its unit from sayibirimi.
            for (int sira = sayilar.Length - 1; sira >= 0; sira--)
            {
                string ara = "";
                if (sayilar[sira] / 100 != 0)
                {
                    // A hundreds digit of 1 is spelled Yüz alone, without Bir, so 100 gives Yüz
                    // and 200 gives İkiYüz.
                    if ((sayilar[sira] % 1000) / 100 == 1)
                        ara = ara + onlar[10];
                    else
                        ara = ara + ilk9[((sayilar[sira] % 1000) / 100)] + onlar[10];
                }
                if (sayilar[sira] / 10 != 0)
                {
                    ara = ara + onlar[((sayilar[sira] % 100) / 10)];
                }
                ara = ara + ilk9[(sayilar[sira] % 10)];
                // In the thousands group a value of exactly 1 loses its Bir, giving Bin rather
                // than BirBin; other groups keep it, as in BirMilyon.
                if (sayilar[sira] == 1 && sayilar.Length - 1 - sira == 1)
                    ara = "";
                // A group of 0 adds neither words nor its unit, so 1000000 spells as BirMilyon
                // with no empty Bin.
                cevap = ara + (sayilar[sira] != 0 ? sayibirimi[sayilar.Length - 1 - sira] : "") + cevap;
            }
            // TL is always appended, even when the lira part is empty or zero, so ".5" and "0.5"
            // both give "TLElliKURUŞ".
            cevap = cevap + kurustirilcek[0];
            // Kuruş words are added only when digits followed the separator; after padding, "10"
            // gives On and "05" gives Beş.
            if (ondalik != "")
            {
                if (int.Parse(ondalik) / 10 != 0)
                    cevap = cevap + onlar[(int.Parse(ondalik) % 100) / 10];
                cevap = cevap + ilk9[(int.Parse(ondalik) % 10)];
                cevap = cevap + kurustirilcek[1];
            }
            return cevap;
        }

        /// <summary>
        /// Encodes as JPEG. Overloads are chosen by the argument's compile-time type, so a Bitmap
        /// held in an Image variable comes here and not to the BMP overload. Returns null if saving
        /// fails.
        /// </summary>
        public static byte[] ImageToByteArray(Image pimage)
        {
            try
            {
                using (var m = new MemoryStream())
                {
                    pimage.Save(m, ImageFormat.Jpeg);
                    return m.ToArray();
                }

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Encodes as BMP rather than JPEG; returns null if saving fails.
        /// </summary>
        public static byte[] ImageToByteArray(Bitmap pimage)
        {
            try
            {
                using (var memory = new MemoryStream())
                {
                    pimage.Save(memory,ImageFormat.Bmp);
                    return memory.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the bytes are not a decodable image or the array itself is null.
        /// </summary>
        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            try
            {
                // The image reads its stream for as long as it lives, so the stream stays open with it.
                return Image.FromStream(new MemoryStream(byteArrayIn));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes every apostrophe instead of escaping it, so "O'Neil" becomes "ONeil" and the
        /// stored text loses that character; a null input gives an empty string.
        /// </summary>
        public static string InjectInput(object InputValue)
        {
            return Convert.ToString(InputValue).Replace("'", "");
        }
    }
}
