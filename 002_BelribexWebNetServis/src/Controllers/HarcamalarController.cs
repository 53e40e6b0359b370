/*
 * Serves a page listing invoice-detail rows and their debt total, scoped to the session user's
 * linked students. The GET action shows the student list, a default 30-day range and rows for a
 * fixed CARIID. The POST action builds one SQL filter suffix from the posted student and date
 * range, then reuses it for both a sum query and a row query. Both actions read Session["USERID"]
 * with ToString(), so a missing session value throws before any query runs.
 */
using Belribex.WebNet.Servis.Models;
using Belribex.WebNet.Servis.Repository;
using Belribex.WebTools.Classes;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Belribex.WebNet.Servis.Controllers
{
    public class HarcamalarController : Controller
    {
        public ActionResult Index()
        {
            // The ID IN subquery limits the drop-down to students linked to the session user
            // through DEF_VELIKULLANICI_OGRENCILERI. The last argument, 0, is the initially
            // selected value.
            ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", 0);
            // The dates are set for display only and do not filter the GET query. Both use the
            // server's current culture short-date format.
            ViewBag.TarihBaslangic = DateTime.Now.AddDays(-30).ToShortDateString();
            ViewBag.TarihBitis = DateTime.Now.ToShortDateString();
            var model = Helper.DataTableToList<Harcamalar>(SQL.GetDataTable(
                        @"SELECT ID,dbo.fncGetADI_DEF_MUHASEBE_HIZMETURUN(URUNHIZMETID) MALZEME,MIKTAR,
                            FIYAT,BORC,INSERT_DATE,dbo.FNCGETKULLANICIADISOYADI(INSERT_USERID) SATISIYAPAN FROM dbo.MUHASEBE_FATURADETAY 
                            WHERE CARIID = -3612 AND FORMTURUID = 9",
                                                        SQL.DatabaseIp,
                                                        SQL.DatabaseName,
                                                        SQL.DatabaseUserName,
                                                        SQL.DatabasePassword));
            ViewBag.HARCAMATOPLAM = 0;
            return View(model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(string p = "")
        {
            // The total is set up front so the early return in the no-student branch still gives
            // the view a value.
            ViewBag.HARCAMATOPLAM = 0;
            ViewBag.OGRENCIID = Request.Form["OGRENCIID"];
            ViewBag.TarihBaslangic = Request.Form["tarihBaslangic"];
            ViewBag.TarihBitis = Request.Form["tarihBitis"];
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                if (!string.IsNullOrEmpty(ViewBag.OGRENCIID))
                {
                    // The IN subquery keeps the posted student ID to students linked to the
                    // session user. Single quotes in the posted value are doubled inside the
                    // literal.
                    stringBuilder.Append(string.Format(" AND CARIID = '{0}' AND CARIID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {1})", ((string)ViewBag.OGRENCIID).Replace("'", "''"), Session["USERID"].ToString()));
                }
                else
                {
                    // With no student chosen, the action repeats the GET listing and adds an error
                    // message, skipping both the date filter and the sum query.
                    var model = Helper.DataTableToList<Harcamalar>(SQL.GetDataTable(
                        @"SELECT ID,dbo.fncGetADI_DEF_MUHASEBE_HIZMETURUN(URUNHIZMETID) MALZEME,MIKTAR,
                            FIYAT,BORC,INSERT_DATE,dbo.FNCGETKULLANICIADISOYADI(INSERT_USERID) SATISIYAPAN FROM dbo.MUHASEBE_FATURADETAY 
                            WHERE CARIID = -3612 AND FORMTURUID = 9",
                                                               SQL.DatabaseIp,
                                                               SQL.DatabaseName,
                                                               SQL.DatabaseUserName,
                                                               SQL.DatabasePassword));
                    ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", 0);
                    ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Hata, "Lütfen Harcamasını Sorgulayacağınız Öğrenciyi Seçiniz!");
                    return View(model);
                }
                // The date filter applies only when both ends are posted. Style 104 reads the
                // strings as day.month.year and compares whole dates, so the end day is included.
                if (!string.IsNullOrEmpty(ViewBag.TarihBaslangic) && !string.IsNullOrEmpty(ViewBag.TarihBitis))
                {
                    stringBuilder.Append(string.Format(" AND (CONVERT(DATE,INSERT_DATE,104) BETWEEN CONVERT(DATE,'{0}',104) AND CONVERT(DATE,'{1}',104))", ((string)ViewBag.TarihBaslangic).Replace("'", "''"), ((string)ViewBag.TarihBitis).Replace("'", "''")));
                }
            }
            catch
            {
            }
            // Exceptions raised while building the suffix are swallowed, so this runs with
            // whatever was appended. ISNULL counts a null BORC as 0, and the suffix matches the
            // row query below.
            ViewBag.HARCAMATOPLAM = SQL.ExecuteScalar(string.Format("SELECT SUM(ISNULL(BORC,0)) FROM dbo.MUHASEBE_FATURADETAY WHERE  FORMTURUID = 9 {0}", stringBuilder.ToString()), SQL.DatabaseIp,
                        SQL.DatabaseName,
                        SQL.DatabaseUserName,
                        SQL.DatabasePassword);
            var sql = string.Format(@"SELECT ID,dbo.fncGetADI_DEF_MUHASEBE_HIZMETURUN(URUNHIZMETID) MALZEME,MIKTAR,
                            FIYAT,BORC,INSERT_DATE,dbo.FNCGETKULLANICIADISOYADI(INSERT_USERID) SATISIYAPAN FROM dbo.MUHASEBE_FATURADETAY 
                            WHERE  FORMTURUID = 9 {0}", stringBuilder.ToString());
            // Clearing ModelState makes the form helpers render the values set here instead of the
            // posted ones.
            ModelState.Clear();
            // Passing the posted OGRENCIID as the selected value keeps the user's choice in the
            // re-rendered drop-down.
            ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", ViewBag.OGRENCIID);
            return View(Helper.DataTableToList<Harcamalar>(SQL.GetDataTable(
                        sql,
                        SQL.DatabaseIp,
                        SQL.DatabaseName,
                        SQL.DatabaseUserName,
                        SQL.DatabasePassword)));
        }
    }
}
