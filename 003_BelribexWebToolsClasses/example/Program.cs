/*
 * Exercises the database helpers against the configured database. It inserts one row into
 * DEF_ENGELLENECEK_HIZMETURUN with an ID drawn from a sequence, prints the product table, and
 * counts the rows of the first table. It then prints the chart script that GrafikRapor builds from
 * product names and prices.
 */
using System;
using System.Data;
using Belribex.WebTools.Classes;

namespace Belribex.WebTools.Classes.Example
{
    public static class Program
    {
        public static void Main()
        {
            var alanlar = new dbStruct.StDbParamList();
            // The ID comes from the sequence, so each run draws a new number instead of reusing
            // the previous key.
            alanlar.Add("ID", dbStaticUtils.GetSequenceValue("SQE_DEF_ENGELLENECEK_HIZMETURUN_ID"));
            alanlar.Add("URUNID", 2);
            alanlar.Add("PERSONELID", 1);
            alanlar.Add("ACIKLAMA", "Örnek program ekledi.");
            Console.WriteLine("Eklenen satır: {0}", SQL.ExecuteTableInsert("DEF_ENGELLENECEK_HIZMETURUN", alanlar));

            DataTable urunler = SQL.GetDataTable("SELECT ID, ADI, SATISFIYATI FROM dbo.DEF_MUHASEBE_HIZMETURUN ORDER BY ID");
            foreach (DataRow urun in urunler.Rows)
                Console.WriteLine("{0,3} {1,-15} {2,8}", urun["ID"], urun["ADI"], urun["SATISFIYATI"]);
            Console.WriteLine("Yasaklı ürün sayısı: {0}", SQL.ExecuteScalar("SELECT COUNT(*) FROM dbo.DEF_ENGELLENECEK_HIZMETURUN"));

            // The chart script writes pChartDivId after bindto exactly as given, so the quotes are
            // part of the argument.
            Console.WriteLine(GrafikRapor.Olustur("SELECT ADI, SATISFIYATI SAYILAR FROM dbo.DEF_MUHASEBE_HIZMETURUN", pChartDivId: "'#grafik'", pSayilarParaFormat: false));
        }
    }
}
