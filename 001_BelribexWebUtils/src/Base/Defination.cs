namespace Belribex.Web.Utils.Base
{
    /// <summary>
    /// Formlarda Birçok alanla tekrar karşılaşıldığı için temel
    /// bir kıstas sınıfıodluştrulmuştur.
    /// </summary>
    public interface Defination
    {
        /// <summary>
        /// Formda bulunan yeni kaydı kaydet işlemini gerçekleştirir.
        /// </summary>
        void InsertSave();
        /// <summary>
        /// Formda seçilmiş kaydın verilerini güncelleştirmek için yaratılmıştır.
        /// </summary>
        void EditSave();
        /// <summary>
        /// Form Yüklenirken Yapılacak işlemleri gerçekleştirir.
        /// </summary>
        void LoadForm(int ItemId);
        /// <summary>
        /// Kaydı Silmek için yaratılmıştır.
        /// </summary>
        void Delete(int ItemId);
    }
}
