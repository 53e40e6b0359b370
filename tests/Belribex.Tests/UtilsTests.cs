/*
 * Tests the Tools helpers of Belribex.Web.Utils: the encrypt and decrypt round trip, the null and
 * numeric helpers, amounts written as Turkish words, image and byte conversion, mail through the
 * run's SMTP server, and the Structs parameter list. Only the mail test changes process-wide
 * state: it accepts the server certificate by its hash, and its finally block clears that
 * validation callback.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Belribex.Web.Utils;
using Xunit;

namespace Belribex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void Md5CryptasyonDecryptGivesBackTheEncryptedText()
        {
            string sifreli = Tools.Md5Cryptasyon.Encrypt("Veli Sifresi 123");
            Assert.NotEqual("Veli Sifresi 123", sifreli);
            Assert.Equal("Veli Sifresi 123", Tools.Md5Cryptasyon.Decrypt(sifreli));
            // Turkish letters survive the round trip.
            Assert.Equal("Şifre: Güçlü Ağaç", Tools.Md5Cryptasyon.Decrypt(Tools.Md5Cryptasyon.Encrypt("Şifre: Güçlü Ağaç")));
            // A null input encrypts to an empty string rather than throwing.
            Assert.Equal("", Tools.Md5Cryptasyon.Encrypt(null));
        }

        [Fact]
        public void NvlIsNumericRoundAndInjectInput()
        {
            Assert.Equal("yok", Tools.Nvl(null, "yok"));
            Assert.Equal("yok", Tools.Nvl("", "yok"));
            // Nvl turns a non-empty value into its text, so 5 gives "5".
            Assert.Equal("5", Tools.Nvl(5, "yok"));
            Assert.Equal(42, Tools.IsNumeric("42"));
            // A string that is not wholly a number gives 0.
            Assert.Equal(0, Tools.IsNumeric("4x"));
            // RoundTL keeps two decimals, so 12.3456 becomes 12.35.
            Assert.Equal(12.35, Tools.RoundTL(12.3456));
            // InjectInput removes the apostrophe.
            Assert.Equal("OBrien", Tools.InjectInput("O'Brien"));
        }

        /// <summary>
        /// The decimal comma splits lira from kuruş, and the kuruş part follows TL. A single digit
        /// after the comma is tenths, so 1234,5 reads as 50 kuruş and 2000000,05 as 5 kuruş.
        /// </summary>
        [Theory]
        [InlineData("1000000", "BirMilyonTL")]
        [InlineData("2000000,05", "İkiMilyonTLBeşKURUŞ")]
        [InlineData("1234,5", "BinİkiYüzOtuzDörtTLElliKURUŞ")]
        public void GetMoneyToTextWritesTheAmountInTurkishWords(string tutar, string yazi)
        {
            Assert.Equal(yazi, Tools.GetMoneyToText(tutar));
        }

        [Fact]
        public void ImageSurvivesTheByteArrayRoundTrip()
        {
            using (var resim = new Bitmap(3, 2))
            {
                resim.SetPixel(1, 1, Color.Red);
                Image geri = Tools.ByteArrayToImage(Tools.ImageToByteArray(resim));
                Assert.Equal(new Size(3, 2), geri.Size);
                // Compares ARGB values, because Color equality also takes the color's name into
                // account.
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)geri).GetPixel(1, 1).ToArgb());
                Assert.NotEmpty(Tools.ImageToByteArray((Image)resim));
            }
            // Bytes that are not an image give null rather than an exception.
            Assert.Null(Tools.ByteArrayToImage(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void SendMailDeliversToTheSmtpServer()
        {
            // The run's mail server wants STARTTLS and the password of App.config; its certificate is the one tests/run.sh made.
            string calisma = Environment.GetEnvironmentVariable("BELRIBEX_RUN") ?? "/tmp/belribex-run";
            string sertifika = new X509Certificate2(Path.Combine(calisma, "smtp.crt")).GetCertHashString();
            ServicePointManager.ServerCertificateValidationCallback = (s, gelen, zincir, hatalar) => gelen.GetCertHashString() == sertifika;
            try
            {
                string konu = "Deneme " + Guid.NewGuid();
                Assert.True(Tools.SendMail("veli@example.com", konu, "<b>Merhaba</b>", "Okul"));
                // The message must arrive in the mail directory's new folder with this run's
                // unique subject and the recipient.
                Assert.Contains(Directory.GetFiles(Path.Combine(calisma, "mail", "new")).Select(File.ReadAllText), posta => posta.Contains(konu) && posta.Contains("veli@example.com"));
                // A recipient that is not an address makes SendMail return false instead of
                // throwing.
                Assert.False(Tools.SendMail("adres değil", konu, "x", "Okul"));
            }
            finally
            {
                // Clears the callback so that later HTTPS calls use the default certificate
                // validation.
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        [Fact]
        public void StDbParamListCountsWhatItHolds()
        {
            var liste = new Structs.stDbParamList();
            liste.Add("ID", 7);
            liste.Add(new Structs.stDbParam { ParamName = "ADI", ParamValue = "Ali" });
            Assert.Equal(2, liste.Count);
            // Values are read back as text, so 7 comes back as "7".
            Assert.Equal("7", liste.GetParamList()[0].ParamValue);
            // Clear empties the list, so Count drops back to 0.
            liste.Clear();
            Assert.Equal(0, liste.Count);
        }
    }
}
