using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Belribex.WebTools.Classes;

namespace Belribex.Tests
{
    /// <summary>A parent's browser on the site that 002_BelribexWebNetServis/start.sh serves, signed in through reLoginVeli.</summary>
    public class Site
    {
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8080")
        };

        public HttpResponseMessage Cevap;

        /// <summary>Makes student pOgrenciId (named pAdi Test) with a parent of the same id, and signs that parent in.</summary>
        public Site(long pOgrenciId, string pAdi, bool pGiris = true)
        {
            foreach (string tablo in new[] { "PERSONEL_TANIM", "DEF_VELIKULLANICI", "DEF_VELIKULLANICI_OGRENCILERI" })
                SQL.ExecuteNonQuery($"DELETE FROM dbo.{tablo} WHERE ID = {pOgrenciId}");
            SQL.ExecuteNonQuery($"DELETE FROM dbo.DEF_OGRENCI_HARCAMALIMIT WHERE PERSONELID = {pOgrenciId}");
            SQL.ExecuteNonQuery($"INSERT INTO dbo.PERSONEL_TANIM (ID, ADI, SOYADI) VALUES ({pOgrenciId}, N'{pAdi}', 'Test')");
            SQL.ExecuteNonQuery($"INSERT INTO dbo.DEF_VELIKULLANICI (ID, USERNAME, NAME, SURNAME) VALUES ({pOgrenciId}, 'veli{pOgrenciId}', 'Veli', N'{pAdi}')");
            SQL.ExecuteNonQuery($"INSERT INTO dbo.DEF_VELIKULLANICI_OGRENCILERI (ID, VELIID, OGRENCIID) VALUES ({pOgrenciId}, {pOgrenciId}, {pOgrenciId})");
            if (pGiris)
                Get("/TahsilatModulu/reLoginVeli?pOgrenciId=" + pOgrenciId);
        }

        public string Get(string pAdres)
        {
            return Oku(http.GetAsync(pAdres).Result);
        }

        /// <summary>Posts the form fields given as name, value, name, value...</summary>
        public string Post(string pAdres, params string[] pAlanlar)
        {
            return Post(pAdres, Enumerable.Range(0, pAlanlar.Length / 2).ToDictionary(i => pAlanlar[2 * i], i => pAlanlar[2 * i + 1]));
        }

        public string Post(string pAdres, Dictionary<string, string> pAlanlar)
        {
            return Oku(http.PostAsync(pAdres, new FormUrlEncodedContent(pAlanlar)).Result);
        }

        private string Oku(HttpResponseMessage pCevap)
        {
            // The site's redirects carry the message's UTF-8 bytes as they are; read them as a browser does.
            while ((int)pCevap.StatusCode / 100 == 3)
                pCevap = http.GetAsync(Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(pCevap.Headers.Location.OriginalString))).Result;
            Cevap = pCevap;
            return WebUtility.HtmlDecode(pCevap.Content.ReadAsStringAsync().Result);
        }

        public static string Token(string pSayfa)
        {
            return Regex.Match(pSayfa, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>The hidden and filled fields of the page's form, by name.</summary>
        public static Dictionary<string, string> FormAlanlari(string pSayfa)
        {
            return Regex.Matches(pSayfa, "name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        }

        public static string FormAdresi(string pSayfa)
        {
            return Regex.Match(pSayfa, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
        }

        public static object Deger(string pSql)
        {
            var tablo = SQL.GetDataTable(pSql);
            return tablo.Rows.Count == 0 ? null : tablo.Rows[0][0];
        }
    }
}
