/*
 * Checks the parent-facing pages end to end through Site, which seeds a student and a parent with
 * the same id and normally signs that parent in. Each test uses its own ids, so tests share no
 * rows, and each confirms what a page stored by reading the database through Site.Deger. The tests
 * cover sign-in, the daily limit form and its lookup, the purchase listing, barred products and
 * the user list. Most of them also check that empty or malformed fields, or another parent's
 * student, are refused.
 */
using System.Net;
using System.Text.RegularExpressions;
using Belribex.WebTools.Classes;
using Xunit;

namespace Belribex.Tests
{
    public class SiteTests
    {
        /// <summary>
        /// Reads the daily limit of student {0} in category group 1; Deger returns null when no
        /// such row exists.
        /// </summary>
        private const string Limit = "SELECT GUNLUKLIMIT FROM dbo.DEF_OGRENCI_HARCAMALIMIT WHERE PERSONELID = {0} AND KATEGORIGRUPID = 1";

        [Fact]
        public void ReLoginVeliSignsInTheStudentsParent()
        {
            // With pGiris false the rows are seeded but the browser stays signed out.
            var site = new Site(500, "Girişsiz", false);
            site.Get("/GunlukLimit/Create");
            // With no parent signed in, the limit page answers with status 500 rather than a
            // redirect.
            Assert.Equal(HttpStatusCode.InternalServerError, site.Cevap.StatusCode);
            site.Get("/TahsilatModulu/reLoginVeli?pOgrenciId=500");
            // Once reLoginVeli has signed in the parent of student 500, the page names that
            // parent.
            Assert.Contains("Veli: Veli Girişsiz", site.Get("/GunlukLimit/Create"));
        }

        [Fact]
        public void GunlukLimitSetsThenChangesTheLimit()
        {
            var site = new Site(501, "Limitli");
            string sayfa = site.Get("/GunlukLimit/Create");
            // Only the signed-in parent's own students are offered; another parent's student is
            // absent, while the categories are listed.
            Assert.Contains(">Limitli Test</option>", sayfa);
            Assert.DoesNotContain(">Ali Yılmaz</option>", sayfa);
            Assert.Contains(">Kantin</option>", sayfa);

            // The limit is sent with a decimal comma, so 12,5 is stored as 12.5.
            Assert.Contains("Günlük Harcama Limiti Güncellendi.", site.Post("/GunlukLimit/Create", "OGRENCIID", "501", "KATEGORIGRUPID", "1", "GUNLUKLIMIT", "12,5"));
            Assert.Equal(12.5m, Site.Deger(string.Format(Limit, 501)));
            // A second post for the same student and category updates the existing row instead of
            // adding one, as the count of 1 below confirms.
            site.Post("/GunlukLimit/Create", "OGRENCIID", "501", "KATEGORIGRUPID", "1", "GUNLUKLIMIT", "20,75");
            Assert.Equal(20.75m, Site.Deger(string.Format(Limit, 501)));
            Assert.Equal(1L, Site.Deger("SELECT COUNT(*) FROM dbo.DEF_OGRENCI_HARCAMALIMIT WHERE PERSONELID = 501"));
        }

        [Fact]
        public void GunlukLimitRefusesEmptyOrWrongFieldsAndAnotherParentsStudent()
        {
            var site = new Site(507, "Eksik");
            // Student 509 gets a parent of its own and stays signed out; the first browser is
            // still signed in as the parent of 507.
            new Site(509, "Başkası", false);
            // Another parent's student gets the same message as missing input, and no row is
            // written for it.
            Assert.Contains("Lütfen Tüm Alanları Doldurunuz.", site.Post("/GunlukLimit/Create", "OGRENCIID", "509", "KATEGORIGRUPID", "1", "GUNLUKLIMIT", "5"));
            Assert.Null(Site.Deger(string.Format(Limit, 509)));
            Assert.Contains("Lütfen Tüm Alanları Doldurunuz.", site.Post("/GunlukLimit/Create", "OGRENCIID", "507", "KATEGORIGRUPID", "", "GUNLUKLIMIT", "5"));
            // A limit that is not a number is refused with the same message.
            Assert.Contains("Lütfen Tüm Alanları Doldurunuz.", site.Post("/GunlukLimit/Create", "OGRENCIID", "507", "KATEGORIGRUPID", "1", "GUNLUKLIMIT", "beş"));
            Assert.Null(Site.Deger(string.Format(Limit, 507)));
        }

        [Fact]
        public void GetLimitAnswersTheLimitSentence()
        {
            var site = new Site(508, "Sorgu");
            // Before any limit has been set, the reply says that none exists.
            Assert.Contains("bulunmuyor", site.Post("/GunlukLimit/GetLimit", "ID", "508", "KategoriID", "1"));
            site.Post("/GunlukLimit/Create", "OGRENCIID", "508", "KATEGORIGRUPID", "1", "GUNLUKLIMIT", "30");
            Assert.Equal("{\"Data\":\"Bu kategorideki Günlük Harcama Limiti 30,00 TL\\u0027dir.\"}", site.Post("/GunlukLimit/GetLimit", "ID", "508", "KategoriID", "1"));
            Assert.Contains("Lütfen öğrenciyi ve Satış Kategorisini Seçiniz.", site.Post("/GunlukLimit/GetLimit", "ID", "", "KategoriID", "1"));
            // A parent who is not student 508's gets the selection prompt instead of the limit.
            Assert.Contains("Lütfen öğrenciyi ve Satış Kategorisini Seçiniz.", new Site(510, "Başka").Post("/GunlukLimit/GetLimit", "ID", "508", "KategoriID", "1"));
        }

        [Fact]
        public void HarcamalarListsThePurchasesBetweenTwoDatesWithTheirTotal()
        {
            var site = new Site(502, "Harcayan");
            // These purchase rows use IDs 9500 to 9599, so the cleanup cannot touch other rows.
            SQL.ExecuteNonQuery("DELETE FROM dbo.MUHASEBE_FATURADETAY WHERE ID BETWEEN 9500 AND 9599");
            // Of the five rows, only the first two should be listed. The third falls just after
            // the date range, the fourth has form type 10 (the value of FormTuru.KrediYukleme),
            // and the fifth belongs to another student.
            SQL.ExecuteNonQuery(@"SET DATEFORMAT DMY INSERT INTO dbo.MUHASEBE_FATURADETAY (ID, CARIID, URUNHIZMETID, MIKTAR, FIYAT, BORC, FORMTURUID, INSERT_USERID, INSERT_DATE)
                VALUES (9501, 502, 1, 2, 5, 10, 9, 1, '13.11.2026 10:00'), (9502, 502, 2, 1, 40, 40, 9, 1, '30.11.2026 23:00'),
                       (9503, 502, 3, 1, 900, 900, 9, 1, '01.12.2026 08:00'), (9504, 502, 3, 1, 900, 900, 10, 1, '10.11.2026 08:00'),
                       (9505, 1, 3, 1, 900, 900, 9, 1, '10.11.2026 08:00')");
            string sayfa = site.Get("/Harcamalar/Index");
            // The first GET supplies the anti-forgery token, which the POST must send back.
            sayfa = site.Post("/Harcamalar/Index", "__RequestVerificationToken", Site.Token(sayfa), "OGRENCIID", "502", "tarihBaslangic", "01.11.2026", "tarihBitis", "30.11.2026");
            // Quantity 2 at a price of 5 gives a BORC of 10, and each number is shown with two
            // decimals.
            Assert.Contains("<td>Su</td><td>2,00</td><td>5,00</td><td>10,00</td><td>13.11.2026 10:00:00</td><td>Kantin Görevlisi</td>", sayfa);
            Assert.Contains("<td>Tost</td>", sayfa);
            Assert.DoesNotContain("Servis Ücreti", sayfa);
            // The total sums the BORC of the two listed rows, 10 + 40 = 50,00; because the 23:00
            // row is included, the end date covers its whole day.
            Assert.Contains("<th id=\"toplam\">50,00</th>", sayfa);

            // Without a student, the page asks for one and lists no purchases.
            sayfa = site.Post("/Harcamalar/Index", "__RequestVerificationToken", Site.Token(sayfa), "OGRENCIID", "", "tarihBaslangic", "01.11.2026", "tarihBitis", "30.11.2026");
            Assert.Contains("Lütfen Harcamasını Sorgulayacağınız Öğrenciyi Seçiniz!", sayfa);
            Assert.DoesNotContain("<td>Tost</td>", sayfa);
        }

        [Fact]
        public void SatisiYasakUrunlerBarsAndFreesAProduct()
        {
            var site = new Site(503, "Yasaklı");
            // Counts the bars on product 2 for student 503: 1 means barred and 0 means free.
            const string Yasak = "SELECT COUNT(*) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN WHERE PERSONELID = 503 AND URUNID = 2";
            SQL.ExecuteNonQuery("DELETE FROM dbo.DEF_ENGELLENECEK_HIZMETURUN WHERE PERSONELID = 503");
            string sayfa = site.Get("/SatisiYasakUrunler/Index");
            string token = Site.Token(sayfa);
            // One token serves all the posts on this page.
            Assert.Contains("Lütfen Yasaklı Ürün Durumunu Sorgulayacağınız Öğrenciyi Seçiniz!", site.Post("/SatisiYasakUrunler/Index", "__RequestVerificationToken", token, "OGRENCIID", ""));
            // With AKTIFDURUM on, the page lists the products that are still allowed, each with a
            // link to bar it.
            sayfa = site.Post("/SatisiYasakUrunler/Index", "__RequestVerificationToken", token, "OGRENCIID", "503", "AKTIFDURUM", "on");
            string yasakla = Regex.Match(sayfa, "<td>Tost</td>.*?href=\"([^\"]*)\"", RegexOptions.Singleline).Groups[1].Value;
            // The link carries the student, ISIZINLI=1 and AKTIFDURUM=0 for product 2.
            Assert.Equal("/SatisiYasakUrunler/Index?OGRENCIID=503&ISIZINLI=1&URUNID=2&AKTIFDURUM=0", yasakla);

            sayfa = site.Get(yasakla);
            Assert.Contains("Satışı Yasak Ürünü Başarıyla Eklediniz...", sayfa);
            Assert.DoesNotContain("<td>Tost</td>", sayfa);
            Assert.Equal(1L, Site.Deger(Yasak));
            // Following the same link a second time is refused, and the count stays at one row.
            Assert.Contains("Bu Ürün Daha Önce Satışı Engellenecek Listesine Eklenmiş...", site.Get(yasakla));
            Assert.Equal(1L, Site.Deger(Yasak));

            // Without AKTIFDURUM the page lists only barred products: Tost now appears, but Su
            // does not.
            sayfa = site.Post("/SatisiYasakUrunler/Index", "__RequestVerificationToken", token, "OGRENCIID", "503");
            Assert.Contains("<td>Tost</td>", sayfa);
            Assert.DoesNotContain("<td>Su</td>", sayfa);
            Assert.Contains("<td>Su</td>", site.Post("/SatisiYasakUrunler/Index", "__RequestVerificationToken", token, "OGRENCIID", "503", "AKTIFDURUM", "on"));

            // The Tost link on the barred list removes the bar, bringing the count back to 0.
            string kaldir = Regex.Match(sayfa, "<td>Tost</td>.*?href=\"([^\"]*)\"", RegexOptions.Singleline).Groups[1].Value;
            Assert.Contains("Satışı Yasak Ürünü Başarıyla Kaldırdınız...", site.Get(kaldir));
            Assert.Equal(0L, Site.Deger(Yasak));

            // Another parent neither bars a product for this student nor sees the student's list.
            var baska = new Site(511, "Başka");
            // Reuses the link taken from the page of student 503's own parent.
            baska.Get(yasakla);
            Assert.Equal(0L, Site.Deger(Yasak));
            Assert.Contains("Lütfen Yasaklı Ürün Durumunu Sorgulayacağınız Öğrenciyi Seçiniz!", baska.Post("/SatisiYasakUrunler/Index",
                "__RequestVerificationToken", Site.Token(baska.Get("/SatisiYasakUrunler/Index")), "OGRENCIID", "503", "AKTIFDURUM", "on"));
        }

        [Fact]
        public void UserOpListsAndDeletesUsers()
        {
            var site = new Site(504, "Kullanıcı", false);
            // The test inserts its own AUTH_USERS row, so the list has a known entry to show and
            // delete.
            SQL.ExecuteNonQuery("DELETE FROM dbo.AUTH_USERS WHERE USERID = 504");
            SQL.ExecuteNonQuery("INSERT INTO dbo.AUTH_USERS (USERID, USERNAME, NAME, SURNAME, EMAIL) VALUES (504, 'kullanici504', 'Deniz', 'Kaya', 'deniz@example.com')");
            // While signed out, the delete request is answered with 403 and the row stays.
            Assert.DoesNotContain("kullanici504", site.Get("/UserOp/Index?Sil=504"));
            Assert.Equal(HttpStatusCode.Forbidden, site.Cevap.StatusCode);
            Assert.Equal(1L, Site.Deger("SELECT COUNT(*) FROM dbo.AUTH_USERS WHERE USERID = 504"));

            site.Get("/TahsilatModulu/reLoginVeli?pOgrenciId=504");
            // The list shows the id, user name, name and surname columns in that order.
            Assert.Contains("<td>504</td><td>kullanici504</td><td>Deniz</td><td>Kaya</td>", site.Get("/UserOp/Index"));

            // Sil with a user id deletes that user, and the list that follows no longer shows it.
            string sayfa = site.Get("/UserOp/Index?Sil=504");
            Assert.Contains("Kayıt başarıyla Silinmiştir.", sayfa);
            Assert.DoesNotContain("kullanici504", sayfa);
            Assert.Equal(0L, Site.Deger("SELECT COUNT(*) FROM dbo.AUTH_USERS WHERE USERID = 504"));
            // The create page opens for the signed-in parent.
            Assert.Contains("<h2>Yeni Kullanıcı</h2>", site.Get("/UserOp/Create"));
        }
    }
}
