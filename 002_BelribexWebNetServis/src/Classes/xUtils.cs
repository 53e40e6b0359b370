/*
 * Helpers for a payment web service: they build alert HTML snippets from a numeric message code,
 * hash text with SHA-1 into lowercase hex, and guess a card network from a card number's prefix
 * and length. They also hold virtual POS settings classes. MesajGoster maps MesajTuruSec codes
 * onto MesajTuru CSS class strings. For the special success code it reads a person's name and a
 * message template through SQL.ExecuteScalar. GetSHA1 passes its hash bytes to GetHexaDecimal, and
 * the IsBankasi settings class replaces its defaults with APP_PARAMETERS values when it is
 * constructed.
 */
using Belribex.WebTools.Classes;
using System;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;

namespace Belribex.WebNet.Servis.Classes
{
    public class xUtils
    {
        /// <summary>
        /// Codes passed as pMesajTuruSec to MesajGoster. They are static fields rather than
        /// constants, so MesajGoster compares them with if/else, since they cannot serve as switch
        /// case labels.
        /// </summary>
        public struct MesajTuruSec
        {
            public static int Bilgi = 1;
            public static int Basarili = 2;
            public static int Hata = 3;
            public static int Uyari = 4;
            public static int BasariliOzelMesaj = 5;
        }

        /// <summary>
        /// Class strings written into the div's class attribute. Code 5 has no entry of its own and
        /// reuses Basarili.
        /// </summary>
        public static class MesajTuru
        {
            public static string Bilgi = "alert alert-primary";
            public static string Basarili = "alert alert-success";
            public static string Hata = "alert alert-danger";
            public static string Uyari = "alert alert-warning";
        }

        /// <summary>
        /// Right-pads with '0' up to 20 characters, so "123" gets 17 zeros appended. An id already
        /// 20 or more characters long is returned unchanged, and a null id throws.
        /// </summary>
        public string addZero(string id)
        {
            return id.PadRight(20, '0');
        }

        /// <summary>
        /// Codes 1–4 wrap pMesaj as given, code 5 builds a success div from a stored template, and
        /// any other code returns an empty string.
        /// </summary>
        public string MesajGoster(int pMesajTuruSec, string pMesaj, string pOgrenciId = "")
        {
            if (pMesajTuruSec == MesajTuruSec.BasariliOzelMesaj)
            {
                int ogrenciNo;
                // An empty or non-numeric pOgrenciId leaves ogrenciNo at 0. Both queries still run
                // before the check below rejects it.
                int.TryParse(pOgrenciId, out ogrenciNo);
                string OgrenciAdiSoyadi =
                 Utility.Nvl(SQL.ExecuteScalar(
                     $"SELECT ADI + ' ' + SOYADI FROM dbo.PERSONEL_TANIM WHERE ID = {ogrenciNo}",
                     SQL.DatabaseIp,
                     SQL.DatabaseName,
                     SQL.DatabaseUserName,
                     SQL.DatabasePassword), "");
                // The ODEME_BASARILI_MESAJ template has its {OGRENCIADISOYADI} placeholder
                // replaced by the name read above.
                string MesajTahsilatiGor = Utility.Nvl(SQL.ExecuteScalar(
                      "select DEV_VALUE from APP_PARAMETERS  where DEV_NAME='ODEME_BASARILI_MESAJ'",
                      SQL.DatabaseIp,
                      SQL.DatabaseName,
                      SQL.DatabaseUserName,
                      SQL.DatabasePassword), "").Replace("{OGRENCIADISOYADI}", OgrenciAdiSoyadi);
                // Only a positive parsed id yields the template div. For example, "42" gives the
                // success div, while "abc" or "-3" gives the plain text "hata" instead of HTML.
                if (ogrenciNo > 0)
                {
                    return $" <div class=\"{MesajTuru.Basarili}\" role=\"alert\">{MesajTahsilatiGor}</div>";
                }
                else
                {
                    return "hata";
                }
            }
            // Each of codes 1–4 puts pMesaj unchanged inside a div with the matching class; code
            // 3, for example, gives class "alert alert-danger".
            if (pMesajTuruSec == MesajTuruSec.Bilgi)
            {
                return $" <div class=\"{MesajTuru.Bilgi}\" role=\"alert\">{pMesaj}</div>";
            }
            else if (pMesajTuruSec == MesajTuruSec.Basarili)
            {
                return $" <div class=\"{MesajTuru.Basarili}\" role=\"alert\">{pMesaj}</div>";
            }
            else if (pMesajTuruSec == MesajTuruSec.Hata)
            {
                return $" <div class=\"{MesajTuru.Hata}\" role=\"alert\">{pMesaj}</div>";
            }
            else if (pMesajTuruSec == MesajTuruSec.Uyari)
            {
                return $" <div class=\"{MesajTuru.Uyari}\" role=\"alert\">{pMesaj}</div>";
            }
            return "";
        }

        /// <summary>
        /// The text is encoded with the ISO-8859-9 code page before hashing, so non-ASCII letters
        /// hash differently than they would under UTF-8. The 20-byte digest becomes 40 hex
        /// characters.
        /// </summary>
        public string GetSHA1(String SHA1Data)
        {
            System.Security.Cryptography.SHA1CryptoServiceProvider sha1Hasher = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            byte[] dataToHash = System.Text.Encoding.GetEncoding("ISO-8859-9").GetBytes(SHA1Data);
            byte[] hashedBytes = sha1Hasher.ComputeHash(dataToHash);

            return GetHexaDecimal(hashedBytes);
        }

        public string GetHexaDecimal(byte[] bytes)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            int length = bytes.Length;
            for (int n = 0; n <= length - 1; n++)
            {
                // "{0,2:x}" right-aligns lowercase hex in a two-character field, so byte 0x0A
                // formats as " a" and the Replace turns it into "0a". Bytes of 0x10 and above
                // already fill both characters.
                s.Append(String.Format("{0,2:x}", bytes[n]).Replace(" ", "0"));
            }
            return s.ToString();

        }

        /// <summary>
        /// Bank keys appended as the banka query value of the payment result URLs.
        /// </summary>
        public class KartIsimleri
        {
            public string YapiKredi = "YAPIKREDI";
            public string Garanti = "GARANTI";
            public string IsBankasi = "ISBANKASI";
        }

        public class SanalPosBankaBilgileri
        {
            public class YapiKredi
            {
              public  string MERCHANT_ID = "YOUR_MERCHANT_ID";
                public string TERMINAL_ID = "YOUR_TERMINAL_ID";
                public string POSNET_ID = "YOUR_POSNET_ID";
            }
            public class IsBankasi
            {
                public string webAdresi = "";
                public string ClientId = "YOUR_CLIENT_ID";//isbankasi sanal pos numarası
                public string StoreKey = "YOUR_STORE_KEY";
                public string IsYeriKullaniciAdi = "YOUR_MERCHANT_USER"; //isbankasından size verilen Kullanıcı Adı.
                public string IsYeriSifre = "";
                public string PostAdres = "https://sanalpos.isbank.com.tr/fim/est3dgate";//normalde https://sanalpos.isbank.com.tr/fim/est3dgate test için https://test.isbank.com.tr/fim/est3dgate
                public string PostAdresiOnay = "https://sanalpos.isbank.com.tr/fim/api";
                public string okUrl="";
                public string failUrl="";

                /// <summary>
                /// The field initializers run first, and each value is then replaced by its own
                /// APP_PARAMETERS query, so each new instance costs seven database round trips.
                /// </summary>
                public IsBankasi()
                {
                    webAdresi = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME = 'VELI_PANELI_SAYFA_ADRESI'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    ClientId = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME='ClientId'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    StoreKey = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME = 'StoreKey'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    IsYeriKullaniciAdi = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME = 'IsYeriKullaniciAdi'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    IsYeriSifre = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME = 'IsYeriSifre'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    PostAdres = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME = 'PostAdres'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    PostAdresiOnay = SQL.ExecuteScalar("select DEV_VALUE from APP_PARAMETERS  where DEV_NAME = 'PostAdresiOnay'", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    // Both return URLs depend on webAdresi, so they are built after it is read.
                    // They differ only in sonuc=success or sonuc=fail.
                    okUrl = $"{webAdresi}/TahsilatModulu/TahsilatSonucu?sonuc=success&banka=" + new KartIsimleri().IsBankasi;
                    failUrl = $"{webAdresi}/TahsilatModulu/TahsilatSonucu?sonuc=fail&banka=" + new KartIsimleri().IsBankasi;
                }
            }
            public class Garanti
            {
            }
        }

        /// <summary>
        /// Returns "1" for Visa, "2" for MasterCard, a text name for the other networks, or
        /// "invalid" when nothing matches. Only a bare digit string can match, and no checksum is
        /// tested. The leading digits of the patterns never overlap, so the order of the checks
        /// does not change the result.
        /// </summary>
        public static string KrediKartiniBulma(string KrediKartiNo)
        {
            //kredi kartı doğrulama 
            Regex VisaRegExp = new Regex(@"^4[0-9]{12}(?:[0-9]{3})?$");
            // MasterCard pattern: 51–55 followed by 14 more digits, 16 in all. The Visa pattern
            // above accepts a 4 followed by 12 or 15 digits.
            Regex MasterRegExp = new Regex(@"^5[1-5][0-9]{14}$");
            Regex AmexRegExp = new Regex(@"^3[47][0-9]{13}$");
            Regex DinersRegExp = new Regex(@"^3(?:0[0-5]|[68][0-9])[0-9]{11}$");
            Regex DiscRegExp = new Regex(@"^6(?:011|5[0-9]{2})[0-9]{12}$");
            // JCB pattern: 2131 or 1800 plus 11 digits (15 in all), or 35 plus three digits plus
            // 11 (16 in all).
            Regex JCBRegExp = new Regex(@"^(?:2131|1800|35\d{3})\d{11}$");

            if (VisaRegExp.IsMatch(KrediKartiNo)){ //Visa
                return "1";//"VISA";
            }
            if (MasterRegExp.IsMatch(KrediKartiNo)){ // MasterCard
                return "2";//"MASTER";
            }
            if (AmexRegExp.IsMatch(KrediKartiNo)){ // Amex
                return "AEXPRESS";
            }
            if (DinersRegExp.IsMatch(KrediKartiNo)){ // Diners
                return "DINERS";
            }
            if (DiscRegExp.IsMatch(KrediKartiNo)){ // Discover
                return "DISCOVERS";
            }
            if (JCBRegExp.IsMatch(KrediKartiNo)){ // JCB
                return "JCB";
            }
            return "invalid";
        }
    }
}
