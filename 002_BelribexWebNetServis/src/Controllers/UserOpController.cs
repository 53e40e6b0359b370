/*
 * Lists every dbo.AUTH_USERS row for a request whose session holds USERID. When the Sil query
 * value is a positive integer, that user row is deleted first, so the list returned already
 * reflects the deletion. The outcome message goes to ViewBag.MesajGoster. Requests without a
 * session USERID get a 403.
 */
using Belribex.WebNet.Servis.Models.Auth;
using Belribex.WebTools.Classes;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Belribex.WebNet.Servis.Controllers
{
    public class UserOpController : Controller
    {
        // GET: UserOp
        public ActionResult Index()
        {
            if (Session["USERID"] == null)
                return new HttpStatusCodeResult(403, "Oturum yok");
            string Sil = Request.QueryString["Sil"];
            if (!string.IsNullOrEmpty(Sil))
            {
                int ID;
                // A non-numeric, zero or negative Sil leaves the delete skipped without any
                // message.
                int.TryParse(Sil, out ID);
                if (ID>0)
                {
                    try
                    {
                        // An empty result from ExecuteNonQuery counts as failure and is thrown, so
                        // the catch block reports it like any other error.
                        if (SQL.ExecuteNonQuery($"delete dbo.AUTH_USERS where USERID={ID}", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword) == "")
                            throw new Exception("Silme komutu çalışmadı.");
                        ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Tamam, "Kayıt başarıyla Silinmiştir.");
                    }
                    catch (Exception exc)
                    {
                        ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Hata, $"Kayıt Silinirken Hata Oluştu Detay=>{exc}");
                    }
                }
            }
            List<AUTH_USERS> lst = SQL.GetDataTable("SELECT * FROM dbo.AUTH_USERS", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword).DataTableToList<AUTH_USERS>();
            return View(lst);
        }

        public ActionResult Create()
        {
            return View();
        }
    }
}
