/*
 * Lets a logged-in parent view and set a student's daily spending limit for each category group.
 * The GET Create fills two drop-downs: the students linked to the session's USERID and the limit
 * categories. The POST Create validates the form and confirms the student belongs to that parent.
 * It then either inserts a DEF_OGRENCI_HARCAMALIMIT row when none exists for that student and
 * category, or updates the one existing row, and rebuilds the drop-downs. GetLimit returns a JSON
 * message describing the stored limit. Every database call uses the connection settings below.
 */
using Belribex.WebNet.Servis.Repository;
using Belribex.WebTools.Classes;
using static Belribex.WebTools.Classes.dbStruct;
using System;
using System.Globalization;
using System.Web;
using System.Web.Mvc;

namespace Belribex.WebNet.Servis.Controllers
{
    public class GunlukLimitController : Controller
    {
        /// <summary>
        /// Read once when the type is initialised and passed to each SQL helper call in this
        /// controller.
        /// </summary>
        private static readonly string ServerName = SQL.DatabaseIp;
        private static readonly string DataBase = SQL.DatabaseName;
        private static readonly string DbUser = SQL.DatabaseUserName;
        private static readonly string DbUserPw = SQL.DatabasePassword;

        public ActionResult Create()
        {
            var pId = Request.QueryString["pID"];
            // Session["USERID"] must be set, or ToString throws. The student list keeps only
            // students linked to this parent through VELIID, and pId preselects an entry in both
            // lists.
            ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", pId);
            ViewBag.KategoriGrupId = new SelectList(new DropDownList().GunlukLimitKategori(""), "ID", "ADI", pId);
            return View();
        }

        [HttpPost]
        public ActionResult Create(FormCollection collection)
        {
            try
            {
                string ogrenciId = collection["OGRENCIID"];
                string kategoriId = collection["KATEGORIGRUPID"];
                string gunlukLimit = collection["GUNLUKLIMIT"];
                // The null and empty checks come first, so IsAmount never reaches Replace with a
                // null value. The ownership check runs only after every value has parsed.
                if (!string.IsNullOrEmpty(ogrenciId) && !string.IsNullOrEmpty(kategoriId) && !string.IsNullOrEmpty(gunlukLimit)
                    && IsId(ogrenciId) && IsId(kategoriId) && IsAmount(gunlukLimit) && new DropDownList().VeliOgrencisiMi(Session["USERID"], ogrenciId))
                {
                    var dt = SQL.GetDataTable(string.Format("SELECT * FROM dbo.DEF_OGRENCI_HARCAMALIMIT WHERE PERSONELID = {0} AND KATEGORIGRUPID = {1}", ogrenciId, kategoriId), ServerName, DataBase, DbUser, DbUserPw);
                    // If two or more rows match, neither branch runs and no message is set.
                    if (dt.Rows.Count == 0)
                    {
                        StDbParamList stParam = new StDbParamList();
                        stParam.Add("ID", dbStaticUtils.GetSequenceValue("SQE_DEF_OGRENCI_HARCAMALIMIT_ID"));
                        stParam.Add("PERSONELID", ogrenciId);
                        // Turns a comma decimal into a dot, so "12,50" is stored as "12.50". This
                        // matches how IsAmount parsed it.
                        stParam.Add("GUNLUKLIMIT", gunlukLimit.Replace(",", "."));
                        stParam.Add("KATEGORIGRUPID", kategoriId);
                        stParam.Add("ACIKLAMA", "Velisi Tarafından Web Portalından Limit Belirlenmiştir.");
                        SQL.ExecuteTableInsert("DEF_OGRENCI_HARCAMALIMIT", stParam, true, true, "");
                        ViewBag.Mesaj = "Günlük Harcama Limiti Güncellendi.";
                    }
                    else if (dt.Rows.Count == 1)
                    {
                        SQL.ExecuteNonQuery(string.Format("UPDATE DEF_OGRENCI_HARCAMALIMIT SET GUNLUKLIMIT = '{0}' WHERE PERSONELID = {1} AND KATEGORIGRUPID = {2}", gunlukLimit.Replace(",", "."), ogrenciId, kategoriId), ServerName, DataBase, DbUser, DbUserPw);
                        ViewBag.Mesaj = "Günlük Harcama Limiti Güncellendi.";
                    }
                }
                else
                {
                    ViewBag.Mesaj = "Lütfen Tüm Alanları Doldurunuz.";
                }

                // ViewBag does not survive between requests, so the drop-downs are rebuilt before
                // the view is returned.
                var pId = Request.QueryString["pID"];
                ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", pId);
                ViewBag.KategoriGrupId = new SelectList(new DropDownList().GunlukLimitKategori(""), "ID", "ADI", pId);
                return View();
            }
            catch
            {
                // Any exception returns the view without drop-downs or a message.
                return View();
            }

        }

        [HttpPost]
        public ActionResult GetLimit(FormCollection form)
        {
            var id = form["ID"];
            var kid = form["KategoriID"];
            decimal limit = 0;
            string str = "Bu kategori için belirlenmiş bir günlük harcama limiti bulunmuyor.";

            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(kid) && IsId(id) && IsId(kid) && new DropDownList().VeliOgrencisiMi(Session["USERID"], id))
            {
                // Nvl turns a missing value into "", so the default "no limit" text is kept when
                // no row matches.
                var result = Utility.Nvl(SQL.ExecuteScalar(string.Format("SELECT GUNLUKLIMIT FROM dbo.DEF_OGRENCI_HARCAMALIMIT WHERE PERSONELID = {0} AND KATEGORIGRUPID = {1}", id, kid), ServerName, DataBase, DbUser, DbUserPw), "");
                if (!string.IsNullOrEmpty(result))
                {
                    // The conversion uses the current culture.
                    limit = Convert.ToDecimal(result);
                    str = string.Format("Bu kategorideki Günlük Harcama Limiti {0} TL'dir.", limit);
                }
            }
            else
            {
                str = "Lütfen öğrenciyi ve Satış Kategorisini Seçiniz.";
            }
            try
            {
                return Json(new JsonSonuc<string>(str));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Any text that long.TryParse accepts passes, including "-5".
        /// </summary>
        private static bool IsId(string value)
        {
            long number;
            return long.TryParse(value, out number);
        }

        /// <summary>
        /// The comma becomes a dot before the invariant parse. "1,5" becomes "1.5", which is 1.5,
        /// and "1,000" becomes "1.000", which is 1. NumberStyles.Number also allows thousands
        /// separators, so "1.000,5" becomes "1.000.5" and fails.
        /// </summary>
        private static bool IsAmount(string value)
        {
            decimal amount;
            return decimal.TryParse(value.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
        }

    }
}
