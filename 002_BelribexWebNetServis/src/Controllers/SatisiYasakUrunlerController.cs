/*
 * Lets the session user (Session["USERID"]) list sale items and mark or unmark them as blocked for
 * one student linked to that user in DEF_VELIKULLANICI_OGRENCILERI. The GET action reads
 * query-string values, checks that the student belongs to the user, applies any add or remove
 * through FncKayitGuncelle, then lists items filtered by their block count. The POST action lists
 * items from form fields using a checkbox filter. Both actions fill ViewBag.OgrenciData with the
 * user's students and bind SatisEngelleme rows to the view, with ids passed through FncSayiKontrol
 * before they enter SQL text.
 */
using Belribex.WebNet.Servis.Models;
using Belribex.WebNet.Servis.Repository;
using Belribex.WebTools.Classes;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Belribex.WebNet.Servis.Controllers
{
    public class SatisiYasakUrunlerController : Controller
    {
        // GET: /SatisiYasakUrunler/

        public ActionResult Index()
        {
            string vOgrId = Request.QueryString["OGRENCIID"];
            string vIzinliMi = Request.QueryString["ISIZINLI"];
            string vAktifDurum = Request.QueryString["AKTIFDURUM"];
            string vUrunId = Request.QueryString["URUNID"];

            string _strFiltre = "";
            // Work starts only when OGRENCIID is given and VeliOgrencisiMi accepts it for the
            // session user. If the student is valid but ISIZINLI is empty, control falls to the
            // final View() call with no model.
            if(!String.IsNullOrEmpty(vOgrId) && new DropDownList().VeliOgrencisiMi(Session["USERID"], vOgrId))
            {
                if (!String.IsNullOrEmpty(vIzinliMi))
                {
                    // Keeps only items whose block-row count equals AKTIFDURUM. For example,
                    // AKTIFDURUM=1 lists blocked items and 0 lists unblocked ones. A non-numeric
                    // value becomes "=NULL", which matches no row.
                    _strFiltre = String.Format(" AND (SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID =  {0})={1}", FncSayiKontrol(vOgrId), FncSayiKontrol(vAktifDurum));

                    if (vAktifDurum == "1")
                        ViewBag.ISIZINLI = "checked";

                    // ISIZINLI=1 adds a block row and 0 removes one; any other value only lists.
                    // The update runs before the query below, so the list reflects it.
                    if (vIzinliMi == "1")
                    {
                        FncKayitGuncelle(vOgrId, vUrunId, false);
                    }
                    else if (vIzinliMi == "0")
                    {
                        FncKayitGuncelle(vOgrId, vUrunId, true);
                    }

                    // AKTIFMI is the count of block rows for this student and item.
                    string _strSql = String.Format("SELECT ID,ADI MALZEME,SATISFIYATI,(SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID = {0}) AKTIFMI FROM dbo.viewDEF_MUHASEBE_HIZMETURUN t WHERE ISNULL(ISMALZEME,0) =1  {1}", FncSayiKontrol(vOgrId), _strFiltre);
                    // Cleared so the view renders from the new model rather than from incoming
                    // request values.
                    ModelState.Clear();
                    ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(String.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", vOgrId);
                    return View(Helper.DataTableToList<SatisEngelleme>(SQL.GetDataTable(_strSql, SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword)));
                }
            }
            else
            {
                ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(String.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", 0);
                // With no valid student, the dropdown has no preselection and the model comes from
                // a query limited to ID = -99.
                List<SatisEngelleme> _dataList = Helper.DataTableToList<SatisEngelleme>(SQL.GetDataTable("SELECT ID,ADI MALZEME,SATISFIYATI,(SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID = -1) AKTIFMI FROM dbo.viewDEF_MUHASEBE_HIZMETURUN t WHERE ID = -99 AND ISNULL(ISMALZEME,0) = 1", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword));
                ViewBag.HARCAMATOPLAM = 0;
                return View(_dataList);
            }
            return View();
        }

        /// <summary>
        /// Returns the parsed integer as text, or the SQL literal NULL when parsing fails. For
        /// example, "42" gives "42", while "4a" or null gives "NULL".
        /// </summary>
        private static string FncSayiKontrol(string pDeger)
        {
            int _deger;
            return int.TryParse(pDeger, out _deger) ? _deger.ToString() : "NULL";
        }

        private void FncKayitGuncelle(string pOgrenciId,string pUrunId,bool pUrunSil)
        {
            // Convert.ToInt32 turns null into 0, so a missing id skips all work. A non-numeric id
            // throws FormatException, which the GET action does not catch.
            if(Convert.ToInt32(pOgrenciId) > 0 && Convert.ToInt32(pUrunId) > 0)
            {
                if (pUrunSil)
                {
                    ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Bilgi, "Satışı Yasak Ürünü Başarıyla Kaldırdınız...");
                    // Removes every row for this item and student pair.
                    SQL.ExecuteNonQuery(String.Format("DELETE FROM DEF_ENGELLENECEK_HIZMETURUN WHERE URUNID = {0} AND PERSONELID = {1}", pUrunId,pOgrenciId), SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                   
                    return;
                }
                    
                else
                {
                    // Checked first so that an existing pair is not inserted a second time. The
                    // two branches below test the same count, so exactly one of them sets the
                    // message.
                    var _dtKontrol = SQL.GetDataTable(String.Format("SELECT * FROM DEF_ENGELLENECEK_HIZMETURUN WHERE URUNID = {0} AND PERSONELID = {1}", pUrunId, pOgrenciId), SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
                    if(_dtKontrol.Rows.Count == 0)
                    {
                         var _params = new dbStruct.StDbParamList(); 
                         // The new row's ID comes from a database sequence, and ACIKLAMA records
                         // the session USERID that added it.
                         _params.Add("ID", dbStaticUtils.GetSequenceValue("SQE_DEF_ENGELLENECEK_HIZMETURUN_ID"));
                         _params.Add("URUNID", pUrunId);
                         _params.Add("PERSONELID", pOgrenciId);
                         _params.Add("ACIKLAMA", String.Format("{0} Numaralı Öğrenci Velisi Tarafından Eklendi.",Session["USERID"].ToString()));
                         SQL.ExecuteTableInsert("DEF_ENGELLENECEK_HIZMETURUN", _params,true,true,"");
                         ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Bilgi, "Satışı Yasak Ürünü Başarıyla Eklediniz...");
                    }
                    if(_dtKontrol.Rows.Count > 0)
                    {
                        ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Uyari, "Bu Ürün Daha Önce Satışı Engellenecek Listesine Eklenmiş...");
                    }

                }
            }
        }

        /// <summary>
        /// The checkbox has the reverse meaning of the GET filter. When it is checked ("on"), only
        /// unblocked items (count 0) are listed; otherwise only blocked items (count 1) are listed.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(FormCollection result, string p = "")
        {
            ViewBag.OGRENCIID = Request.Form["OGRENCIID"];
            ViewBag.AKTIFDURUM = Request.Form["AKTIFDURUM"];
            string vFiltre = "";
            try
            {
                // Uses the same ownership check as the GET action. A failure returns the ID = -99
                // list together with a warning.
                if (String.IsNullOrEmpty(Convert.ToString(ViewBag.OGRENCIID)) || !new DropDownList().VeliOgrencisiMi(Session["USERID"], (string)ViewBag.OGRENCIID))
                {
                    ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(String.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", 0);
                    List<SatisEngelleme> _dataList = Helper.DataTableToList<SatisEngelleme>(SQL.GetDataTable("SELECT ID,ADI MALZEME,SATISFIYATI,(SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID = -99) AKTIFMI FROM dbo.viewDEF_MUHASEBE_HIZMETURUN t WHERE ID = -99 AND ISNULL(ISMALZEME,0) = 1", SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword));
                    ViewBag.MesajGoster = WebUtils.CssMesaj(WebUtils.MesajTipi.Uyari, "Lütfen Yasaklı Ürün Durumunu Sorgulayacağınız Öğrenciyi Seçiniz!");
                    return View(_dataList);
                }

                vFiltre = (Request.Form["AKTIFDURUM"] == "on") ?
                          String.Format(" AND (SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID =  {0})=0", FncSayiKontrol((string)ViewBag.OGRENCIID)) :
                          String.Format(" AND (SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID =  {0})=1", FncSayiKontrol((string)ViewBag.OGRENCIID));

                // Replaces the raw form value with "checked" so the checkbox re-renders ticked.
                if (Request.Form["AKTIFDURUM"] == "on")
                    ViewBag.AKTIFDURUM = "checked";

                string vSqlStr = String.Format("SELECT ID,ADI MALZEME,SATISFIYATI,(SELECT COUNT(d.ID) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN d WHERE d.URUNID = t.ID AND d.PERSONELID = {0}) AKTIFMI FROM dbo.viewDEF_MUHASEBE_HIZMETURUN t WHERE ISNULL(ISMALZEME,0) = 1 {1}", FncSayiKontrol((string)ViewBag.OGRENCIID), vFiltre);
                ModelState.Clear();
                // Preselects the posted student in the dropdown.
                ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(String.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", Session["USERID"].ToString())), "ID", "ADI", ViewBag.OGRENCIID);
                return View(Helper.DataTableToList<SatisEngelleme>(SQL.GetDataTable(vSqlStr, SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword)));
            }
            catch (Exception)
            {
                // On any exception, the view gets no model and no dropdown data, and only the
                // ViewBag values set before the failure remain.
                return View();
            }
        }
    }
}
