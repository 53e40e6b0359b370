/*
 * Loads ID-and-name option lists from the database and maps each result row onto Secenek through
 * Helper.DataTableToList. Callers narrow a query by passing pFiltre, which is SQL text appended
 * after WHERE 1 = 1, so an empty filter returns every row. VeliOgrencisiMi reuses the student
 * query with a filter that keeps only one parent's students.
 */
using Belribex.WebTools.Classes;
using System.Collections.Generic;

namespace Belribex.WebNet.Servis.Repository
{
    public class DropDownList
    {
        public class Secenek
        {
            public long ID { get; set; }
            public string ADI { get; set; }
        }

        public List<Secenek> GetAllOgrenciler(string pFiltre)
        {
            // ADI and SOYADI are joined into one column aliased ADI, so it fills Secenek.ADI.
            return Helper.DataTableToList<Secenek>(SQL.GetDataTable(
                "SELECT ID, ADI + ' ' + SOYADI ADI FROM dbo.PERSONEL_TANIM WHERE 1 = 1 " + pFiltre + " ORDER BY ADI",
                SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword));
        }

        /// <summary>Is pOgrenciId one of the students of parent pVeliId?</summary>
        public bool VeliOgrencisiMi(object pVeliId, string pOgrenciId)
        {
            // The match compares text, and ID 505 becomes "505", so a pOgrenciId with spaces or
            // leading zeros such as "0505" is not found, and neither is null; in those cases the
            // answer is false.
            return GetAllOgrenciler(string.Format(" AND ID IN(SELECT OGRENCIID FROM dbo.DEF_VELIKULLANICI_OGRENCILERI WHERE VELIID = {0})", pVeliId))
                .Exists(o => o.ID.ToString() == pOgrenciId);
        }

        public List<Secenek> GunlukLimitKategori(string pFiltre)
        {
            return Helper.DataTableToList<Secenek>(SQL.GetDataTable(
                "SELECT ID, ADI FROM dbo.DEF_HARCAMA_KATEGORIGRUP WHERE 1 = 1 " + pFiltre + " ORDER BY ADI",
                SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword));
        }
    }

    public class JsonSonuc<T>
    {
        public T Data { get; set; }

        public JsonSonuc(T pData)
        {
            Data = pData;
        }
    }
}
