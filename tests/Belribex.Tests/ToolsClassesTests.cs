/*
 * Tests the database and web helper classes against a live database. The static constructor runs
 * once before the first test: it clears rows with ID 9000 and above in three tables, drops one
 * sequence, and inserts two products, 9001 and 9002, that the tests read. Each test checks return
 * values of SQL, Helper, dbStaticUtils, GrafikRapor and the small utilities. Affected-row counts
 * come back as text, failing statements give empty answers, and values read back keep their
 * database types.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Belribex.WebTools.Classes;
using Xunit;

namespace Belribex.Tests
{
    public class ToolsClassesTests
    {
        /// <summary>
        /// Has no properties for the ISMALZEME or INSERT_DATE columns that the mapping test
        /// selects, so that test also shows extra columns are tolerated.
        /// </summary>
        public class Urun
        {
            public long ID { get; set; }
            public string ADI { get; set; }
            public decimal SATISFIYATI { get; set; }
        }

        static ToolsClassesTests()
        {
            SQL.ExecuteNonQuery("DELETE FROM dbo.DEF_MUHASEBE_HIZMETURUN WHERE ID >= 9000");
            SQL.ExecuteNonQuery("DELETE FROM dbo.MUHASEBE_FATURA WHERE ID >= 9000");
            SQL.ExecuteNonQuery("DELETE FROM dbo.OIS_FATURALAR WHERE ID >= 9000");
            // Dropping the sequence lets the sequence test see it created again from the table's
            // highest ID.
            SQL.ExecuteNonQuery("DROP SEQUENCE IF EXISTS dbo.SQE_DEF_MUHASEBE_DONEM_ID");
            SQL.ExecuteNonQuery("INSERT INTO dbo.DEF_MUHASEBE_HIZMETURUN (ID, ADI, SATISFIYATI, ISMALZEME) VALUES (9001, 'Simit', 12.50, 1), (9002, 'Ayran', 15, 1)");
        }

        [Fact]
        public void ExecuteScalarAndNonQuery()
        {
            // ExecuteNonQuery returns the affected row count as text, and the N prefix keeps the Ç
            // intact.
            Assert.Equal("1", SQL.ExecuteNonQuery("UPDATE dbo.DEF_MUHASEBE_HIZMETURUN SET ADI = N'Çay' WHERE ID = 9002"));
            Assert.Equal("Çay", SQL.ExecuteScalar("SELECT ADI FROM dbo.DEF_MUHASEBE_HIZMETURUN WHERE ID = 9002"));
            // CONVERT prints the decimal with its two stored digits, 12.50, in the text the server
            // returns.
            Assert.Equal("Simit 12.50", SQL.ExecuteScalar("SELECT ADI + ' ' + CONVERT(NVARCHAR(20), SATISFIYATI) FROM dbo.DEF_MUHASEBE_HIZMETURUN WHERE ID = 9001"));
        }

        [Fact]
        public void GetDataTableAndDataTableToList()
        {
            DataTable tablo = SQL.GetDataTable("SELECT ID, ADI, SATISFIYATI, ISMALZEME, CONVERT(DATETIME, NULL) INSERT_DATE FROM dbo.DEF_MUHASEBE_HIZMETURUN WHERE ID >= 9001 ORDER BY ID");
            Assert.Equal(2, tablo.Rows.Count);
            // The ID column arrives as long, and SATISFIYATI below arrives as decimal.
            Assert.Equal(typeof(long), tablo.Columns["ID"].DataType);
            Assert.Equal(12.50m, tablo.Rows[0]["SATISFIYATI"]);
            // A NULL column value arrives as DBNull.Value, not as null.
            Assert.Equal(DBNull.Value, tablo.Rows[0]["INSERT_DATE"]);
            var urunler = Helper.DataTableToList<Urun>(tablo);
            // Rows map in query order, so index 1 is product 9002.
            Assert.Equal(9002, urunler[1].ID);
            Assert.Equal(15m, urunler[1].SATISFIYATI);
        }

        [Fact]
        public void ExecuteTableInsertThenUpdate()
        {
            var alanlar = new dbStruct.StDbParamList();
            alanlar.Add("ID", 9101);
            alanlar.Add("CARIID", 1);
            // The extra true goes with this date text, which the assert below expects to be read
            // as day, month, year.
            alanlar.Add("ISLEMTARIHI", "05.03.2026 14:30:00", true);
            // The apostrophes come back unchanged after the insert.
            alanlar.Add("ACIKLAMA", "Velinin 'notu'");
            // The amount is passed as text with a decimal point.
            alanlar.Add("TOPLAMTUTAR", "10.25");
            Assert.Equal("1", SQL.ExecuteTableInsert("MUHASEBE_FATURA", alanlar));
            DataRow satir = SQL.GetDataTable("SELECT * FROM dbo.MUHASEBE_FATURA WHERE ID = 9101").Rows[0];
            Assert.Equal(new DateTime(2026, 3, 5, 14, 30, 0), satir["ISLEMTARIHI"]);
            Assert.Equal("Velinin 'notu'", satir["ACIKLAMA"]);
            // INSERT_DATE and COMPANYID are not in the list, yet they come back filled: a time
            // within five minutes of now, and company 1.
            Assert.True((DateTime.Now - (DateTime)satir["INSERT_DATE"]).Duration() < TimeSpan.FromMinutes(5));
            Assert.Equal(1, satir["COMPANYID"]);

            var degisen = new dbStruct.StDbParamList();
            degisen.Add("TOPLAMTUTAR", "99.5");
            // The last argument is the WHERE condition; only row 9101 matches, so the count is
            // "1".
            Assert.Equal("1", SQL.ExecuteTableUpdate("MUHASEBE_FATURA", degisen, "ID = 9101"));
            Assert.Equal(99.5m, SQL.GetDataTable("SELECT TOPLAMTUTAR FROM dbo.MUHASEBE_FATURA WHERE ID = 9101").Rows[0][0]);
        }

        [Fact]
        public void GetSequenceValueCountsOnAndCreatesAMissingSequence()
        {
            long ilk = Convert.ToInt64(dbStaticUtils.GetSequenceValue("SQE_MUHASEBE_FATURA_ID"));
            // Each call draws the next number, so a first value n is followed by n + 1.
            Assert.Equal(ilk + 1, Convert.ToInt64(dbStaticUtils.GetSequenceValue("SQE_MUHASEBE_FATURA_ID")));

            // The recreated sequence starts one past the table's highest ID: if the highest ID is
            // 7, the calls give 8, then 9.
            string beklenen = SQL.ExecuteScalar("SELECT MAX(ID) + 1 FROM dbo.DEF_MUHASEBE_DONEM");
            Assert.Equal(beklenen, dbStaticUtils.GetSequenceValue("SQE_DEF_MUHASEBE_DONEM_ID"));
            Assert.Equal((Convert.ToInt64(beklenen) + 1).ToString(), dbStaticUtils.GetSequenceValue("SQE_DEF_MUHASEBE_DONEM_ID"));
        }

        [Fact]
        public void BadSqlGivesEmptyAnswers()
        {
            // Failing statements do not throw: text answers are empty and tables have no rows.
            Assert.Equal("", SQL.ExecuteScalar("SELECT FROM nowhere"));
            Assert.Equal("", SQL.ExecuteNonQuery("UPDATE dbo.YOK_TABLO SET A = 1"));
            Assert.Equal(0, SQL.GetDataTable("SELECT * FROM dbo.YOK_TABLO").Rows.Count);
        }

        [Fact]
        public void GrafikRaporBuildsTheChartScriptFromTheQuery()
        {
            // Each row becomes a [label, value] pair in the columns, the type is pie when none is
            // given, and pChartDivId is written after bindto as given.
            string grafik = GrafikRapor.Olustur("SELECT ADI, SATISFIYATI SAYILAR FROM dbo.DEF_MUHASEBE_HIZMETURUN WHERE ID = 9001", pChartDivId: "#pasta");
            Assert.Contains("columns: [['Simit', 12.50],], type: 'pie' }, bindto: #pasta", grafik);
            // Under the site's Turkish culture: an apostrophe stays inside the label's string, and the value keeps its decimal point.
            var kultur = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                grafik = GrafikRapor.Olustur("SELECT N'Kız''ın Simidi' ADI, SATISFIYATI SAYILAR FROM dbo.DEF_MUHASEBE_HIZMETURUN WHERE ID = 9001");
                Assert.Contains("columns: [['Kız\\u0027ın Simidi', 12.50],], type", grafik);
            }
            finally
            {
                // Restores the thread culture even on failure, so later tests on this thread are
                // unaffected.
                Thread.CurrentThread.CurrentCulture = kultur;
            }

            // ISODENDI 0 or NULL counts as debt and 1 as paid. This gives 2030: 100 and 40, 2031:
            // 70 and 30, 2032: 0 and 50, 2033: 20 and 0.
            SQL.ExecuteNonQuery("INSERT INTO dbo.OIS_FATURALAR (ID, DONEMYIL, TOPLAMTUTAR, ISODENDI) VALUES (9301, 2030, 100, 0), (9302, 2030, 40, 1), (9303, 2031, 70, NULL), (9304, 2031, 30, 1), (9305, 2032, 50, 1), (9306, 2033, 20, 0)");
            string alanlar = GrafikRapor.OlusturBirdenFazlaAlan(pChartTipi: "bar");
            Assert.Contains("\"2030\",\"2031\",\"2032\",\"2033\"];", alanlar);
            // Values are quoted strings, and a year with no rows of one kind shows '0' for it.
            Assert.Contains("['Borç','100','70','0','20'],['Ödenen','40','30','50','0']], type: 'bar'", alanlar);
        }

        [Fact]
        public void WebHelpers()
        {
            // The result ends in .pdf but is more than the bare extension.
            Assert.EndsWith(".pdf", webTools.getFileName("karne.pdf"));
            Assert.NotEqual(".pdf", webTools.getFileName("karne.pdf"));
            Assert.Contains("alert-success", WebUtils.CssMesaj(WebUtils.MesajTipi.Tamam, "Kaydedildi"));
            Assert.Contains("<strong>Uyarı !</strong> Dikkat", WebUtils.CssMesaj(WebUtils.MesajTipi.Uyari, "Dikkat"));
            Assert.Contains("col-md-6", new WebUtils.Design().FncUyariVer("Not", 6, "warning"));
            int sayi;
            // IsNumeric reports the parsed value through its out argument, so "15" gives 15.
            Assert.True(Utility.IsNumeric("15", out sayi) && sayi == 15);
            // 5 against the bounds 1 and 5 is false by default and true when the fourth argument
            // is true.
            Assert.False(Utility.Between(5, 1, 5));
            Assert.True(Utility.Between(5, 1, 5, true));
            // CopyArray fills the target up to its length, so three items into two slots gives 1,
            // 2.
            Assert.Equal(new[] { 1, 2 }, (int[])Utility.CopyArray(new[] { 1, 2, 3 }, new int[2]));
        }
    }
}
