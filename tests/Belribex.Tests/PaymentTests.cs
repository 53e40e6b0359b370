/*
 * Drives a full card payment through the site and a bank stub, then checks the accounting rows the
 * payment leaves behind. BankaOnaylasin tells the stub whether to approve. Ode walks from the
 * student list through the card form and the bank's reply, posting that reply back to the site.
 * Kayit reads one student's stored amount. The test first deletes the invoice rows of students 505
 * and 506, and its finally block sets the bank back to decline.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Belribex.WebTools.Classes;
using Xunit;

namespace Belribex.Tests
{
    public class PaymentTests
    {
        private static void BankaOnaylasin(bool pOnay)
        {
            // Posts "1" or "0" to the stub's control endpoint; EnsureSuccessStatusCode throws, and
            // so fails the test, unless the stub answers with a success status.
            using (var http = new HttpClient())
                http.PostAsync("http://127.0.0.1:8081/test/approve", new StringContent(pOnay ? "1" : "0")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>Create, the card form of Odeme, the bank's 3D gate, and back to TahsilatSonucu; pBankadan may change what the bank posts back, pAdres where.</summary>
        private static string Ode(Site pSite, string pOgrenciId, Action<Dictionary<string, string>> pBankadan = null, Func<string, string> pAdres = null)
        {
            // The payment only makes sense for a student that the signed-in parent is offered on
            // the Create page.
            Assert.Contains($"<option value=\"{pOgrenciId}\">", pSite.Get("/TahsilatModulu/Create"));
            // The amount uses a decimal comma: 75,50 means seventy-five and a half.
            string odeme = pSite.Get($"/TahsilatModulu/Odeme?OGRENCIID={pOgrenciId}&Tutar=75,50");
            var kart = Site.FormAlanlari(odeme);
            kart["name"] = "Ayşe Yılmaz";
            kart["pan"] = "4111 1111 1111 1111";
            kart["Ecom_Payment_Card_ExpDate_Month"] = "12";
            kart["Ecom_Payment_Card_ExpDate_Year"] = "30";
            kart["cv2"] = "123";
            // The card form posts to the bank, and the bank's answer holds a form whose fields and
            // action are replayed the way a browser would replay them.
            string banka = pSite.Post(Site.FormAdresi(odeme), kart);
            var donus = Site.FormAlanlari(banka);
            pBankadan?.Invoke(donus);
            // pAdres defaults to the identity, so unless a caller changes it, the bank's reply
            // goes back to the exact action named in the bank's form.
            return pSite.Post((pAdres ?? (adres => adres))(Site.FormAdresi(banka)), donus);
        }

        private static object Kayit(string pOgrenciId)
        {
            // Adds the invoice total to the detail's credit, so 75,50 in each gives 151. The
            // result is null when no invoice joins a detail for that student, and only the first
            // row counts when several join.
            return Site.Deger($"SELECT f.TOPLAMTUTAR + d.ALACAK FROM dbo.MUHASEBE_FATURA f JOIN dbo.MUHASEBE_FATURADETAY d ON d.FKID = f.ID WHERE f.CARIID = {pOgrenciId} AND d.CARIID = {pOgrenciId}");
        }

        [Fact]
        public void PaymentsThroughTheBanksGate()
        {
            try
            {
                // Clears rows left by earlier runs so that the invoice count below starts from
                // zero.
                SQL.ExecuteNonQuery("DELETE FROM dbo.MUHASEBE_FATURA WHERE CARIID IN (505, 506)");
                SQL.ExecuteNonQuery("DELETE FROM dbo.MUHASEBE_FATURADETAY WHERE CARIID IN (505, 506)");

                BankaOnaylasin(true);
                var site = new Site(505, "Ödeyen");
                string sonuc = Ode(site, "505");
                // After the redirects, the final address is the success page for student 505.
                Assert.EndsWith("/TahsilatModulu/OdemeBasarili?MesajTipi=5&OGRENCIID=505", site.Cevap.RequestMessage.RequestUri.ToString());
                Assert.Contains("Ödeyen Test adlı öğrencinin hesabına ödemeniz başarıyla yüklenmiştir.", sonuc);
                // 75,50 on the invoice plus 75,50 on the detail gives 151.
                Assert.Equal(151m, Kayit("505"));

                // The bank's hash covers the order, not the address it posts back to: a changed or missing CariId still pays into the order's student.
                var reddedilen = new Site(506, "Reddedilen");
                Assert.Contains("Ödeyen Test adlı öğrencinin", Ode(site, "505", pAdres: adres => adres.Replace("CariId=505", "CariId=506")));
                Assert.Contains("Ödeyen Test adlı öğrencinin", Ode(site, "505", pAdres: adres => adres.Replace("&CariId=505", "")));
                // Three invoices exist: the first payment plus the two made with altered
                // addresses, all for 505.
                Assert.Equal(3L, Site.Deger("SELECT COUNT(*) FROM dbo.MUHASEBE_FATURA WHERE CARIID = 505"));
                Assert.Null(Kayit("506"));
                // An empty OGRENCIID gives an error message in a normal page with status 200, not
                // a server error.
                Assert.Contains("hata", site.Get("/TahsilatModulu/OdemeBasarili?MesajTipi=5&OGRENCIID="));
                Assert.Equal(HttpStatusCode.OK, site.Cevap.StatusCode);

                site = reddedilen;
                // Prefixing the bank's HASH makes the check fail, so the site shows its warning
                // and stores nothing.
                sonuc = Ode(site, "506", alanlar => alanlar["HASH"] = "bozuk" + alanlar["HASH"]);
                Assert.Contains("Güvenlik Uyarısı. Sayısal Teldatec Geçerli Değil", sonuc);
                Assert.Null(Kayit("506"));

                BankaOnaylasin(false);
                // With the bank declining, the site sends the parent back to the Odeme page with
                // an error message.
                sonuc = Ode(site, "506");
                Assert.Contains("/TahsilatModulu/Odeme?", site.Cevap.RequestMessage.RequestUri.ToString());
                Assert.Contains("Ödemede hata oluştu.", sonuc);
                Assert.Null(Kayit("506"));
            }
            finally
            {
                // Sets the bank back to decline even when an assertion has failed, so later
                // payments are not approved by a leftover setting.
                BankaOnaylasin(false);
            }
        }
    }
}
