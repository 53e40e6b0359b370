namespace Belribex.Web.Utils.Base
{
    /// <summary>
    /// Formlarda Birçok alanla tekrar karşılaşıldığı için temel
    /// bir kıstas sınıfıodluştrulmuştur.
    /// </summary>
    public class clsDefination : System.Web.UI.Page
    {
        /// <summary>
        /// Form için belirlenmiş Form Modu
        /// </summary>
        public Enums.enFormMode FormMode = Belribex.Web.Utils.Enums.enFormMode.Load;

        /// <summary>
        /// Yeni Kayıt yaratma işlmeini başlatır.
        /// </summary>
        public virtual void Insert()
        {
        }

        /// <summary>
        /// Tablodaki Kaydı düzenleme modunu aktif hale getirir.
        /// </summary>
        public virtual void Edit()
        {
        }

        /// <summary>
        /// Kaydet onayında Ekle mi Düzenle mi belirlemek amacıyla yaratılmıştır.
        /// </summary>
        public virtual void Save(Belribex.Web.Utils.Structs.stDbParamList paramList)
        {
        }

        /// <summary>
        /// Form Yüklenirken çalışır
        /// </summary>
        public virtual void LoadForm(Structs.stDbParamList paramList)
        {
        }

        /// <summary>
        /// Kaydı Silmek için çalışan fonksiyon
        /// </summary>
        public virtual void Delete(int FormId)
        {
        }
        
    }
}
