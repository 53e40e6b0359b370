/*
 * Takes a card payment through a bank's 3D Secure virtual POS and records it as accounting rows.
 * Create fills a drop-down with the students linked to the session user. TahsilatSonucu handles
 * the bank's post-back in a fixed order: it checks the bank's hash over the listed form fields
 * plus the store key, sets the session user from the order id, posts a CC5Request XML to the
 * bank's approval URL and, on "Approved", writes an invoice header and one detail row through
 * TahsilatIsle. Session keys CARIID, Donem and ToplamTutar carry state between requests, with
 * cookies as a fallback when they are empty. Every outcome leaves as a redirect to Odeme or
 * OdemeBasarili, with its message carried in the query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Belribex.WebNet.Servis.Classes;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Data.Common;
using System.Text;
using Belribex.WebNet.Servis.Repository;
using Belribex.WebTools.Classes;
using static Belribex.WebTools.Classes.dbStruct;

namespace Belribex.WebNet.Servis.Controllers
{
    /// <summary>
    /// Holds no fields; all state between requests lives in Session, cookies and the database.
    /// </summary>
    public class TahsilatModuluController : Controller
    {
        /// <summary>
        /// Builds ViewBag.OgrenciData and preselects the query-string pID, or nothing when pID is
        /// absent. Any exception is swallowed, and the view then renders without the list. A
        /// missing Session["USERID"] is one such case, because ToString on null throws.
        /// </summary>
        public ActionResult Create()
        {
            try
            {
                string pOgrenciId = Request.QueryString["pID"];
                // The USERID value is formatted straight into the extra condition, which starts
                // with AND so that GetAllOgrenciler can append it to its own filter.
                ViewBag.OgrenciData = new SelectList(new DropDownList().GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})",Session["USERID"].ToString())), "ID", "ADI", pOgrenciId);
            }
            catch (Exception)
            {
                
            }
            return View();
        }
        /// <summary>
        /// No Expires is set, so the browser keeps this cookie only for its current session.
        /// </summary>
        private void CreateCookie(string name, string value)
        {
            // Create cookie
            HttpCookie cookie = new HttpCookie(name, value);
            Response.Cookies.Add(cookie);
        }
        //-------------------------------------------------------------------------
        private string GetCookie(string name)
        {
            if (Request.Cookies.AllKeys.Contains(name))
                return Request.Cookies[name].Value;

            return null;
        }
        //-------------------------------------------------------------------------
        private void DeleteCookie(string name)
        {
            if (GetCookie(name) != null)
            {
                Response.Cookies.Remove(name);
                Response.Cookies[name].Expires = DateTime.Now.AddDays(-1); // Clears Cookie.
            }
        }
        //-------------------------------------------------------------------------
        private void SilCerez()
        {
            DeleteCookie("TAKSIT");
            DeleteCookie("DONEM");
            DeleteCookie("TOPLAMTUTAR");
        }
        //-------------------------------------------------------------------------
        private static string SqlSayi(object deger)
        {
            long sayi;
            return long.TryParse(Utility.Nvl(deger, ""), out sayi) ? sayi.ToString() : "NULL";
        }
        //-------------------------------------------------------------------------
        private void TahsilatIsle(string pCariId, string pBankaAdi, string pTutar)
        {
            string _sqlCari = string.Format("select * from PERSONEL_TANIM where ID = {0}", SqlSayi(pCariId));
            DataTable _dtCari = SQL.GetDataTable(_sqlCari, SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
            if (_dtCari.Rows.Count == 1)
            {
                int _paramBorcAlacak = MuhasebeEnums.BorcAlacakTuru.Tahsilat;
                int _paramFormTuru = MuhasebeEnums.FormTuru.KrediYukleme;
                string _paramDonemId = new Constants().DonemSec();
                int _paramKasaId = 2;
                int _paramOdemeTuru = 6;
                StDbParamList pList = new StDbParamList();
                // The id is taken from the sequence before the insert so that the same value can
                // be reused as the detail row's FKID.
                object _fId = dbStaticUtils.GetSequenceValue("SQE_MUHASEBE_FATURA_ID");
                pList.Add("ID", _fId);
                pList.Add("CARIID", pCariId);
                pList.Add("FATURAMUHATABI", "SanalPos");
                pList.Add("ISLEMTARIHI", DateTime.Now.ToString(),true); 
                pList.Add("BORCALACAKID", _paramBorcAlacak);
                pList.Add("FORMTURUID", _paramFormTuru);
                pList.Add("ODEMETURUID", _paramOdemeTuru);//6:Kredi Kartı
                pList.Add("ACIKLAMA", pBankaAdi + " Sanal Pos Çekimi Yapıldı.");
                pList.Add("KASAHESAPID", _paramKasaId);
                pList.Add("DONEMID", _paramDonemId);
                // A decimal comma becomes a dot, so "150,75" is stored as "150.75". The same
                // conversion is applied to FIYAT and ALACAK below.
                pList.Add("TOPLAMTUTAR", Utility.Nvl(pTutar, "").Replace(",", "."));
                pList.Add("INSERT_USERID", 9999);
                SQL.ExecuteTableInsert("MUHASEBE_FATURA", pList, true, true, "");

                // The detail row takes its own sequence id and links back to the header through
                // FKID = _fId.
                object _fDetayId = dbStaticUtils.GetSequenceValue("SQE_MUHASEBE_FATURADETAY_ID");
                StDbParamList pDetayList = new StDbParamList();
                pDetayList.Add("ID", _fDetayId);
                pDetayList.Add("FKID", _fId);
                pDetayList.Add("CARIID", pCariId);
                pDetayList.Add("ISLEMTARIHI", DateTime.Now.ToString(), true);
                pDetayList.Add("MIKTAR", 1);
                pDetayList.Add("ACIKLAMA", "Sanal Pos Ödemesi");
                pDetayList.Add("FIYAT", Utility.Nvl(pTutar, "").Replace(",", "."));
                pDetayList.Add("ALACAK", Utility.Nvl(pTutar, "").Replace(",", "."));
                pDetayList.Add("BORCALACAKID", _paramBorcAlacak);
                pDetayList.Add("INSERT_USERID", 9999);
                pDetayList.Add("FORMTURUID", _paramFormTuru);
                pDetayList.Add("ODEMETURUID", _paramOdemeTuru);//6:Kredi Kartı
                SQL.ExecuteTableInsert("MUHASEBE_FATURADETAY", pDetayList, true, true, "");
            }
        }
        //-------------------------------------------------------------------------
        public void reLoginVeli(string pOgrenciId)
        {
            DataTable _dtVelLogin = SQL.GetDataTable(string.Format("SELECT ID,USERNAME,NAME,SURNAME FROM dbo.DEF_VELIKULLANICI WHERE ID = {0}", SqlSayi(SQL.ExecuteScalar(string.Format("SELECT VELIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE OGRENCIID = {0}", SqlSayi(pOgrenciId)), SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword))), SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
            if (_dtVelLogin.Rows.Count == 1)
            {
                Session["USERID"] = _dtVelLogin.Rows[0]["ID"];
                Session["USERNAME"] = string.Format("{0} {1}", Utility.Nvl(_dtVelLogin.Rows[0]["NAME"], ""), Utility.Nvl(_dtVelLogin.Rows[0]["SURNAME"], ""));
            }
        }
        //-------------------------------------------------------------------------
        public ActionResult TahsilatSonucu()
        {
            // ServicePointManager settings are process-wide, so TLS 1.2 then applies to the
            // outbound POST to the bank and to every other outgoing connection in the application.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string _cariId = Request.QueryString["CariId"];
            string _tutar = Request.QueryString["Tutar"];
            // An empty CARIID in session is filled from the CariId query value. When both are
            // empty, the method stops here with a "Session Yok" redirect before touching the bank
            // data.
            if (string.IsNullOrEmpty(Utility.Nvl(Session["CARIID"], "")))
            {
                if (!string.IsNullOrEmpty(_cariId))
                    Session["CARIID"] = _cariId;
                else
                    return Redirect(string.Format("/TahsilatModulu/Odeme?MesajTipi={0}&Mesaj=Session Yok&OGRENCIID={1}&Tutar={2}", xUtils.MesajTuruSec.Hata, _cariId, _tutar));
            }

            // Each call draws a new sequence value. Here it serves only to build the fallback
            // order id in _ahash.
            string _orderId = Utility.Nvl(dbStaticUtils.GetSequenceValue("SQE_MUHASEBE_FATURA_ID"), "");            
            string _ahash = "";
            // _ahash was just set to empty, so this block runs on every call.
            if (string.IsNullOrEmpty(_ahash))
            {
                xUtils _xUtil = new xUtils();
                // With CARIID "42" and order "1001", the text passed to addZero is "420001001".
                _ahash = _xUtil.addZero(string.Format("{0}000{1}", Utility.Nvl(Session["CARIID"], ""), _orderId));
            }

            if (string.IsNullOrEmpty(Utility.Nvl(Session["Donem"], "")))
            {
                // A DONEM cookie that is present but not an integer makes Convert.ToInt32 throw.
                // This line is outside any try block, so the request fails.
                if (Convert.ToInt32(GetCookie("DONEM")) > 0)
                    Session["Donem"] = GetCookie("DONEM");
            }

            if (string.IsNullOrEmpty(Utility.Nvl(Session["ToplamTutar"], "")))
            {
                if (Convert.ToDouble(GetCookie("TOPLAMTUTAR")) > 0)
                    Session["ToplamTutar"] = GetCookie("TOPLAMTUTAR");
            }

            // _tutar only feeds the redirect query strings. The amount recorded by TahsilatIsle
            // comes from the bank's "amount" form field.
            if (string.IsNullOrEmpty(_tutar))
                _tutar = Utility.Nvl(Session["ToplamTutar"], "");
            

            string sonuc = Request.QueryString["sonuc"];
            if (sonuc == "success")
            {
                ViewBag.BankaSonuc = "İşlem Başarılı";

                XmlDocument xmlDoc = new XmlDocument();

                // HASHPARAMS lists form field names, each one ended by a colon. HASHPARAMSVAL is
                // the bank's own concatenation of their values.
                string hashparams = Request.Form.Get("HASHPARAMS");
                string hashparamsval = Request.Form.Get("HASHPARAMSVAL");
                string storeKey = new xUtils.SanalPosBankaBilgileri.IsBankasi().StoreKey;
                string hashval = "";
                int index1 = 0, index2 = 0;

                bool postBackMesaj = true;

                // Joins the listed fields' values in order, with a missing field adding "". For
                // example, "clientid:oid:mdStatus:" with values 100, 42-7 and 1 gives "10042-71".
                // A last name without a trailing colon makes IndexOf return -1, and Substring then
                // throws on the negative length.
                do
                {
                    index2 = hashparams.IndexOf(":", index1);
                    string val = (Request.Form.Get(hashparams.Substring(index1, index2 - index1)) == null) ? "" : Request.Form.Get(hashparams.Substring(index1, index2 - index1));
                    hashval += val;
                    index1 = index2 + 1;
                }
                while (index1 < hashparams.Length);

                // The store key is appended only for the digest. The plain concatenation is
                // compared with HASHPARAMSVAL without it.
                string HashVal = hashval + storeKey;

                string HashParam = Request.Form.Get("HASH");
                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                // The digest is computed over the ISO-8859-9 bytes, so the string must be encoded
                // the same way the bank encoded it, or the Base64 values differ.
                byte[] HashBytes = Encoding.GetEncoding("ISO-8859-9").GetBytes(HashVal);
                string hash = Convert.ToBase64String(sha1.ComputeHash(HashBytes));

                // Both checks must pass: the rebuilt value string must equal HASHPARAMSVAL, and
                // the SHA-1 digest must equal HASH. Otherwise nothing is sent to the bank.
                if (!hashval.Equals(hashparamsval) || !hash.Equals(HashParam))
                {
                    ViewBag.BankaSonuc = "Güvenlik Uyarısı. Sayısal Teldatec Geçerli Değil";
                    return Redirect(string.Format("/TahsilatModulu/Odeme?MesajTipi={0}&Mesaj={1}&OGRENCIID={2}&Tutar={3}", xUtils.MesajTuruSec.Hata, ViewBag.BankaSonuc, _cariId, _tutar));
                }

                // The student is the one the order names: the bank's hash covers the oid, not the query string.
                _cariId = Utility.Nvl(Request.Form.Get("oid"), "").Split('-')[0];
                // The student id is the part of oid before the first '-', so "42-1001" gives "42".
                // An oid with no dash is used whole. An empty oid gives "", which SqlSayi turns
                // into NULL, so neither the re-login nor TahsilatIsle finds a row.
                reLoginVeli(_cariId);

                // Merchant credentials come from the IsBankasi settings object. The clientid, card
                // expiry, cv2, amount and installment values come from the posted form.
                string Name = new xUtils.SanalPosBankaBilgileri.IsBankasi().IsYeriKullaniciAdi;
                string Password = new xUtils.SanalPosBankaBilgileri.IsBankasi().IsYeriSifre;
                string ClientIdYeni = Request.Form.Get("clientid");
                string Mode = "P";
                string Type = "Auth";
                string Expires = Request.Form.Get("Ecom_Payment_Card_ExpDate_Month") + "/" + Request.Form.Get("Ecom_Payment_Card_ExpDate_Year");
                string Cvv2Val = Request.Form.Get("cv2");
                string Total = Request.Form.Get("amount");
                // The "md" form field is what gets sent as the request's Number element.
                string creditcard = Request.Form.Get("md");
                string Taksit = Request.Form.Get("taksit");
                string Currency = "949";
                string OrderId = Request.Form.Get("oid");

                // Falls back to the generated _ahash only when the bank posted no oid.
                if (string.IsNullOrEmpty(OrderId))
                    OrderId = _ahash;

                string Mdstatus = Request.Form.Get("mdStatus");

                // Only mdStatus values "1" to "4" lead to the approval request; any other value
                // redirects with "3D Onayı alınamadı". A missing mdStatus makes Equals throw
                // outside the try block.
                if (Mdstatus.Equals("1") || Mdstatus.Equals("2") || Mdstatus.Equals("3") || Mdstatus.Equals("4"))
                {
                    // postBackMesaj is set to true above and never changed, so the message is
                    // always appended to "İşlem Başarılı".
                    if (postBackMesaj == true)
                        ViewBag.BankaSonuc += "<h5>3D İşlemi Başarılı</h5><br/>";
                    else
                        ViewBag.BankaSonuc = "<h5>3D İşlemi Başarılı</h5><br/>";

                    // The fixed ECI value is sent as CardholderPresentCode, while the form's "eci"
                    // goes into PayerSecurityLevel.
                    string ECI = "13";
                    string PayerSecurityLevel = Request.Form.Get("eci");
                    string PayerTxnId = Request.Form.Get("xid");
                    string PayerAuthenticationCode = Request.Form.Get("cavv");
                    string IPAdress = "";
                    string Email = "";
                    string GroupId = "";
                    string TransId = "";
                    string UserId = "";
                    string b_name = Request.Form.Get("name");
                    string b_street1 = "";
                    string b_street2 = "";
                    string b_street3 = "";
                    string b_city = "";
                    string b_statprov = "";
                    string b_postalcode = "";
                    string s_name = Request.Form.Get("name");
                    string s_street1 = "";
                    string s_street2 = "";
                    string s_street3 = "";
                    string s_city = "";
                    string s_statprov = "";
                    string s_postalcode = "";
                    string Extra = "";

                    // The declared encoding matches the ISO-8859-9 bytes posted below. Elements
                    // are written in the order they are appended, and the empty strings produce
                    // empty elements.
                    XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "ISO-8859-9", "yes");
                    xmlDoc.AppendChild(xmlDeclaration);

                    XmlElement cC5Request = xmlDoc.CreateElement("CC5Request");
                    xmlDoc.AppendChild(cC5Request);

                    XmlElement name = xmlDoc.CreateElement("Name");
                    name.AppendChild(xmlDoc.CreateTextNode(Name));//İşyeri kullanıcı adı mutlak dğru olmak zorunda.
                    cC5Request.AppendChild(name);

                    XmlElement password = xmlDoc.CreateElement("Password");
                    password.AppendChild(xmlDoc.CreateTextNode(Password));//İşyeri şifresi mutlak doğru olmak zorunda.
                    cC5Request.AppendChild(password);

                    XmlElement clientIdXml = xmlDoc.CreateElement("ClientId");
                    clientIdXml.AppendChild(xmlDoc.CreateTextNode(ClientIdYeni));
                    cC5Request.AppendChild(clientIdXml);

                    XmlElement ipadress = xmlDoc.CreateElement("IPAddress");
                    ipadress.AppendChild(xmlDoc.CreateTextNode(IPAdress));
                    cC5Request.AppendChild(ipadress);

                    XmlElement email = xmlDoc.CreateElement("Email");
                    email.AppendChild(xmlDoc.CreateTextNode(Email));
                    cC5Request.AppendChild(email);

                    XmlElement mode = xmlDoc.CreateElement("Mode");
                    mode.AppendChild(xmlDoc.CreateTextNode(Mode));
                    cC5Request.AppendChild(mode);

                    XmlElement orderId = xmlDoc.CreateElement("OrderId");
                    orderId.AppendChild(xmlDoc.CreateTextNode(OrderId));
                    cC5Request.AppendChild(orderId);

                    XmlElement groupId = xmlDoc.CreateElement("GroupId");
                    groupId.AppendChild(xmlDoc.CreateTextNode(GroupId));
                    cC5Request.AppendChild(groupId);

                    XmlElement transId = xmlDoc.CreateElement("TransId");
                    transId.AppendChild(xmlDoc.CreateTextNode(TransId));
                    cC5Request.AppendChild(transId);

                    XmlElement userId = xmlDoc.CreateElement("UserId");
                    userId.AppendChild(xmlDoc.CreateTextNode(UserId));
                    cC5Request.AppendChild(userId);

                    XmlElement type = xmlDoc.CreateElement("Type");
                    type.AppendChild(xmlDoc.CreateTextNode(Type));
                    cC5Request.AppendChild(type);

                    XmlElement number = xmlDoc.CreateElement("Number");
                    number.AppendChild(xmlDoc.CreateTextNode(creditcard));
                    cC5Request.AppendChild(number);

                    XmlElement expires = xmlDoc.CreateElement("Expires");
                    expires.AppendChild(xmlDoc.CreateTextNode(Expires));
                    cC5Request.AppendChild(expires);

                    XmlElement cvv2Val = xmlDoc.CreateElement("Cvv2Val");
                    cvv2Val.AppendChild(xmlDoc.CreateTextNode(Cvv2Val));
                    cC5Request.AppendChild(cvv2Val);

                    XmlElement total = xmlDoc.CreateElement("Total");
                    total.AppendChild(xmlDoc.CreateTextNode(Total));
                    cC5Request.AppendChild(total);

                    XmlElement currency = xmlDoc.CreateElement("Currency");
                    currency.AppendChild(xmlDoc.CreateTextNode(Currency));
                    cC5Request.AppendChild(currency);

                    XmlElement taksit = xmlDoc.CreateElement("Taksit");
                    taksit.AppendChild(xmlDoc.CreateTextNode(Taksit));
                    cC5Request.AppendChild(taksit);

                    XmlElement payerTxnId = xmlDoc.CreateElement("PayerTxnId");
                    payerTxnId.AppendChild(xmlDoc.CreateTextNode(PayerTxnId));
                    cC5Request.AppendChild(payerTxnId);

                    XmlElement payerSecurityLevel = xmlDoc.CreateElement("PayerSecurityLevel");
                    payerSecurityLevel.AppendChild(xmlDoc.CreateTextNode(PayerSecurityLevel));
                    cC5Request.AppendChild(payerSecurityLevel);

                    XmlElement payerAuthenticationCode = xmlDoc.CreateElement("PayerAuthenticationCode");
                    payerAuthenticationCode.AppendChild(xmlDoc.CreateTextNode(PayerAuthenticationCode));
                    cC5Request.AppendChild(payerAuthenticationCode);

                    XmlElement cardholderPresentCode = xmlDoc.CreateElement("CardholderPresentCode");
                    cardholderPresentCode.AppendChild(xmlDoc.CreateTextNode(ECI));
                    cC5Request.AppendChild(cardholderPresentCode);

                    // BillTo and ShipTo carry only the posted "name"; their address elements stay
                    // empty.
                    XmlElement billTo = xmlDoc.CreateElement("BillTo");
                    cC5Request.AppendChild(billTo);

                    XmlElement billto_name = xmlDoc.CreateElement("Name");
                    billto_name.AppendChild(xmlDoc.CreateTextNode(b_name));
                    billTo.AppendChild(billto_name);

                    XmlElement billto_street1 = xmlDoc.CreateElement("Street1");
                    billto_street1.AppendChild(xmlDoc.CreateTextNode(b_street1));
                    billTo.AppendChild(billto_street1);

                    XmlElement billto_street2 = xmlDoc.CreateElement("Street2");
                    billto_street2.AppendChild(xmlDoc.CreateTextNode(b_street2));
                    billTo.AppendChild(billto_street2);

                    XmlElement billto_street3 = xmlDoc.CreateElement("Street3");
                    billto_street3.AppendChild(xmlDoc.CreateTextNode(b_street3));
                    billTo.AppendChild(billto_street3);

                    XmlElement billto_city = xmlDoc.CreateElement("City");
                    billto_city.AppendChild(xmlDoc.CreateTextNode(b_city));
                    billTo.AppendChild(billto_city);

                    XmlElement billto_stateprov = xmlDoc.CreateElement("StateProv");
                    billto_stateprov.AppendChild(xmlDoc.CreateTextNode(b_statprov));
                    billTo.AppendChild(billto_stateprov);

                    XmlElement billto_postalcode = xmlDoc.CreateElement("PostalCode");
                    billto_postalcode.AppendChild(xmlDoc.CreateTextNode(b_postalcode));
                    billTo.AppendChild(billto_postalcode);

                    XmlElement shipTo = xmlDoc.CreateElement("ShipTo");
                    cC5Request.AppendChild(shipTo);

                    XmlElement shipto_name = xmlDoc.CreateElement("Name");
                    shipto_name.AppendChild(xmlDoc.CreateTextNode(s_name));
                    shipTo.AppendChild(shipto_name);

                    XmlElement shipto_street1 = xmlDoc.CreateElement("Street1");
                    shipto_street1.AppendChild(xmlDoc.CreateTextNode(s_street1));
                    shipTo.AppendChild(shipto_street1);

                    XmlElement shipto_street2 = xmlDoc.CreateElement("Street2");
                    shipto_street2.AppendChild(xmlDoc.CreateTextNode(s_street2));
                    shipTo.AppendChild(shipto_street2);

                    XmlElement shipto_street3 = xmlDoc.CreateElement("Street3");
                    shipto_street3.AppendChild(xmlDoc.CreateTextNode(s_street3));
                    shipTo.AppendChild(shipto_street3);

                    XmlElement shipto_city = xmlDoc.CreateElement("City");
                    shipto_city.AppendChild(xmlDoc.CreateTextNode(s_city));
                    shipTo.AppendChild(shipto_city);

                    XmlElement shipto_stateprov = xmlDoc.CreateElement("StateProv");
                    shipto_stateprov.AppendChild(xmlDoc.CreateTextNode(s_statprov));
                    shipTo.AppendChild(shipto_stateprov);

                    XmlElement shipto_postalcode = xmlDoc.CreateElement("PostalCode");
                    shipto_postalcode.AppendChild(xmlDoc.CreateTextNode(s_postalcode));
                    shipTo.AppendChild(shipto_postalcode);

                    XmlElement extra = xmlDoc.CreateElement("Extra");
                    extra.AppendChild(xmlDoc.CreateTextNode(Extra));
                    cC5Request.AppendChild(extra);

                    string xml = xmlDoc.OuterXml;
                    string url = new xUtils.SanalPosBankaBilgileri.IsBankasi().PostAdresiOnay;

                    HttpWebResponse response = null;

                    try
                    {
                        if (postBackMesaj == true)
                            ViewBag.BankaSonuc += "Ödeme Xml Post ediliyor";
                        else
                            ViewBag.BankaSonuc = "Ödeme Xml Post ediliyor";

                        // The body is "DATA=" followed by the raw XML, not URL-encoded.
                        // ContentLength is the encoded byte count, which must equal what is
                        // written to the stream.
                        HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                        string req = "DATA=" + xml;
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-9").GetBytes(req);

                        webRequest.Method = "POST";
                        webRequest.ContentType = "application/x-www-form-urlencoded";
                        webRequest.ContentLength = bytes.Length;

                        using (Stream outstream = webRequest.GetRequestStream())
                            outstream.Write(bytes, 0, bytes.Length);

                        response = (HttpWebResponse)webRequest.GetResponse();

                        // The reply is decoded as ISO-8859-9, the same encoding the request used.
                        StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("ISO-8859-9"));
                        string XmlSonuc = streamReader.ReadToEnd();

                        XmlDocument xmlSonuc = new XmlDocument();
                        xmlSonuc.LoadXml(XmlSonuc);

                        // A tag missing from the reply makes its indexer return null, and
                        // InnerText then throws; the catch below turns that into an error
                        // redirect. Only the "Response" value decides the outcome.
                        string ProcReturnCode = xmlSonuc.GetElementsByTagName("Response")[0].InnerText;
                        string AuthCode = xmlSonuc.GetElementsByTagName("AuthCode")[0].InnerText;
                        string HostRefNum = xmlSonuc.GetElementsByTagName("HostRefNum")[0].InnerText;
                        string ProcReturnCode2 = xmlSonuc.GetElementsByTagName("ProcReturnCode")[0].InnerText;
                        string TransId2 = xmlSonuc.GetElementsByTagName("TransId")[0].InnerText;
                        string ErrMsg = xmlSonuc.GetElementsByTagName("ErrMsg")[0].InnerText;

                        // The comparison is exact and case-sensitive. The accounting rows are
                        // written with the bank-reported Total, and an exception from those
                        // inserts also ends in the catch below.
                        if ("Approved".Equals(ProcReturnCode))
                        {
                            TahsilatIsle(_cariId,new xUtils.KartIsimleri().IsBankasi, Total);
                            return Redirect(string.Format("/TahsilatModulu/OdemeBasarili?MesajTipi={0}&OGRENCIID={1}", xUtils.MesajTuruSec.BasariliOzelMesaj,_cariId));
                        }
                        else
                        {
                            // ViewBag does not survive a Redirect, so the message reaches the next
                            // page only through the Mesaj query parameter.
                            ViewBag.BankaSonuc = "Ödemede hata oluştu.";
                            return Redirect(string.Format("/TahsilatModulu/Odeme?MesajTipi={0}&Mesaj={1}&OGRENCIID={2}&Tutar={3}", xUtils.MesajTuruSec.Hata, ViewBag.BankaSonuc,_cariId,_tutar));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text goes into the redirect URL as the Mesaj value.
                        ViewBag.BankaSonuc = "--catch (Exception ex)--" + ex.Message + "-*-biter mesaj";
                        return Redirect(string.Format("/TahsilatModulu/Odeme?MesajTipi={0}&Mesaj={1}&OGRENCIID={2}&Tutar={3}", xUtils.MesajTuruSec.Hata, ViewBag.BankaSonuc,_cariId,_tutar));
                    }
                    finally
                    {
                        // Runs after the redirect result in the try or catch has been computed,
                        // and closes the bank response whichever path returned.
                        if (response != null)
                            response.Close();
                    }
                }
                else
                {
                    ViewBag.BankaSonuc = "--3D Onayı alınamadı--";
                    return Redirect(string.Format("/TahsilatModulu/Odeme?MesajTipi={0}&Mesaj={1}&OGRENCIID={2}&Tutar={3}", xUtils.MesajTuruSec.Hata, ViewBag.BankaSonuc,_cariId,_tutar));
                }
            }
            else if (sonuc == "fail")
            {
                // A bank-reported failure redirects with a fixed message; no hash check or
                // database write happens on this path.
                ViewBag.BankaSonuc = "Hata Oluştu";
                return Redirect(string.Format("/TahsilatModulu/Odeme?MesajTipi={0}&Mesaj=Hata Oluştu Ödeme Alınamadı&OGRENCIID={1}&Tutar={2}", xUtils.MesajTuruSec.Hata,_cariId,_tutar));
            }
            else
                return View();
        }
        //-----------------------------------------------------------------
        public ActionResult Odeme()
        {
            return View();
        }
        /// <summary>
        /// Only renders the view. It is reached after an approved payment, with MesajTipi and
        /// OGRENCIID in the query string.
        /// </summary>
        public ActionResult OdemeBasarili()
        {
            return View();
        }
    }
}
