/*
 * Builds strings for web pages: a random file name, c3 chart scripts filled from query results,
 * and Bootstrap alert markup. GrafikRapor runs its queries through SQL.GetDataTable and writes
 * JavaScript that calls c3.generate and d3.format. The page must therefore load both libraries and
 * contain the element that the chart binds to. Each script declares generate and chart as
 * variables in the page's scope.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Belribex.WebTools.Classes
{
    public static class webTools
    {
        public static string getFileName(string pFileName)
        {
            string vExtension = Path.GetExtension(pFileName);
            Random vRandom = new Random();

            // Keeps only the extension, with its dot and case: "photo.JPG" becomes something like
            // "183746520.JPG", and a name without an extension gives just the number.
            return string.Format("{0}{1}", vRandom.Next(), vExtension);
        }
    }

    public static class GrafikRapor
    {
        public static string Olustur(string pSql = "",
            string pAdiKolon = "ADI",
            string pDegerKolon = "SAYILAR",
            string pChartDivId = "chart",
            string pChartTipi = "pie",
            bool pSayilarParaFormat = true)
        {
            // A failed query gives an empty table and so an empty columns list; a column name that
            // is not in the result throws out of this method, which has no catch.
            DataTable dt = SQL.GetDataTable(pSql);

            StringBuilder vBuilder = new StringBuilder();

            vBuilder.Append("var generate = function () { return c3.generate({\r\n" +
                "                data: { columns: [");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row becomes ['label', value], with a trailing comma. The label is
                // JavaScript-escaped. The value is written as a bare number, with commas turned
                // into dots, so a decimal that the current culture formats as "12,5" is written as
                // 12.5.
                vBuilder.Append(string.Format("['{0}', {1}],", HttpUtility.JavaScriptStringEncode(Convert.ToString(dt.Rows[i][pAdiKolon])),
                                                        Convert.ToString(dt.Rows[i][pDegerKolon]).Replace(",", ".")));
            }

            // pChartTipi is placed inside quotes, but pChartDivId is written bare and must already
            // be a JavaScript expression, such as '#chart' with its quotes included.
            vBuilder.Append("], type: '" + pChartTipi + "' }, bindto: " + pChartDivId + ",bar: {space: 0.25}");

            // The tooltip formats values with d3's ',' thousands separator, so 1234567 shows as
            // 1,234,567; the title function returns '' for the tooltip heading.
            if (pSayilarParaFormat)
                vBuilder.Append(",\n                    tooltip: {\n                        format: {\n                            title: function (d) { return ''; },\n                            value: function (value, ratio, id) {\n                                var format = d3.format(',');\n                                return format(value);\n                            }\n                //            value: d3.format(',') // apply this format to both y and y2\n                        }\n                    }");

            vBuilder.Append("}); }, chart = generate();");

            return vBuilder.ToString();
        }

        public static string OlusturBirdenFazlaAlan(string pSql = "",
            string pAdiKolon = "ADI",
            string pDegerKolon = "SAYILAR",
            string pChartDivId = "chart",
            string pChartTipi = "pie",
            bool pSayilarParaFormat = true)
        {
            // The three queries use the same GROUP BY and ORDER BY DONEMYIL ASC, so row i of each
            // table refers to the same DONEMYIL value; the x-axis labels depend on that alignment.
            DataTable yillar = SQL.GetDataTable("SELECT DONEMYIL FROM dbo.OIS_FATURALAR GROUP BY DONEMYIL ORDER BY DONEMYIL ASC");

            // The first series sums TOPLAMTUTAR where ISODENDI is null or 0, and the second where
            // it is 1; CONVERT to DECIMAL with no precision gives whole numbers.
            DataTable borcTable = SQL.GetDataTable("SELECT CONVERT(DECIMAL,SUM(CASE WHEN ISNULL(ISODENDI,0)=0 THEN TOPLAMTUTAR ELSE 0 END)) SAYILAR FROM dbo.OIS_FATURALAR GROUP BY DONEMYIL ORDER BY  DONEMYIL ASC");
            DataTable odenenTable = SQL.GetDataTable("SELECT CONVERT(DECIMAL,SUM(CASE WHEN ISNULL(ISODENDI,0)=1 THEN TOPLAMTUTAR ELSE 0 END)) SAYILAR FROM dbo.OIS_FATURALAR GROUP BY DONEMYIL ORDER BY  DONEMYIL ASC");

            StringBuilder vBuilder = new StringBuilder();

            StringBuilder sb = new StringBuilder();
            sb.Append("var subs = [");
            for (int i = 0; i < yillar.Rows.Count; i++)
            {
                // Only the last item has no trailing comma, so three rows give "a","b","c".
                if (i + 1 == yillar.Rows.Count)
                {
                    sb.Append(string.Format("\"{0}\"",
                                               yillar.Rows[i]["DONEMYIL"])
                             );
                }
                else
                {
                    sb.Append(string.Format("\"{0}\",",
                                            yillar.Rows[i]["DONEMYIL"])
                             );
                }
            }
            sb.Append("];");
            vBuilder.Append(sb.ToString());

            vBuilder.Append("var generate = function () { return c3.generate({\r\n" +
                "                data: { columns: [");

            StringBuilder borc = new StringBuilder();
            StringBuilder odenen = new StringBuilder();

            // Values are written as quoted strings, e.g. '1500', and are read from pDegerKolon,
            // which must equal the alias SAYILAR used in both queries.
            borc.Append("['Borç',");
            for (int i = 0; i < borcTable.Rows.Count; i++)
            {
                if (i + 1 == borcTable.Rows.Count)
                {
                    borc.Append(string.Format("'{0}'",
                                               borcTable.Rows[i][pDegerKolon])
                             );
                }
                else
                {
                    borc.Append(string.Format("'{0}',",
                                               borcTable.Rows[i][pDegerKolon])
                             );
                }
            }
            // This comma separates the two series; none follows the second one.
            borc.Append("],");
            vBuilder.Append(borc.ToString());

            odenen.Append("['Ödenen',");
            for (int i = 0; i < odenenTable.Rows.Count; i++)
            {
                if (i + 1 == odenenTable.Rows.Count)
                {
                    odenen.Append(string.Format("'{0}'",
                                               odenenTable.Rows[i][pDegerKolon])
                             );
                }
                else
                {
                    odenen.Append(string.Format("'{0}',",
                                               odenenTable.Rows[i][pDegerKolon])
                             );
                }
            }
            odenen.Append("]");
            vBuilder.Append(odenen.ToString());
            

            // With no x column, c3 uses the indexes 0, 1, 2 as x values, and the tick formatter
            // turns index x into the label subs[x].
            vBuilder.Append("], type: '" + pChartTipi + "' },axis: {x:{tick:{format: function(x) {return subs[x];}}}}, bindto: " + pChartDivId + ",bar: {space: 0.25}");

            // Same tooltip as in Olustur, except that the title line is commented out inside the
            // script, so c3 shows its default heading.
            if (pSayilarParaFormat)
                vBuilder.Append(",\n                    tooltip: {\n                        format: {\n                            //title: function (d) { return ''; },\n                            value: function (value, ratio, id) {\n                                var format = d3.format(',');\n                                return format(value);\n                            }\n                //            value: d3.format(',') // apply this format to both y and y2\n                        }\n                    }");

            vBuilder.Append("}); }, chart = generate();");

            return vBuilder.ToString();
        }
    }

    public class WebUtils
    {
        /// <summary>
        /// The values 1 to 4 choose the alert style in CssMesaj.
        /// </summary>
        public enum MesajTipi
        {
            Hata = 1,
            Uyari = 2,
            Tamam = 3,
            Bilgi = 4
        }


        /// <summary>
        /// Puts pMesaj, as given, into a dismissible Bootstrap alert div whose class and bold
        /// heading depend on pMesajTipi.
        /// </summary>
        public static string CssMesaj(MesajTipi pMesajTipi, string pMesaj)
        {
            string vMesaj = null;

            switch (pMesajTipi)
            {
                case MesajTipi.Bilgi:
                    vMesaj = string.Format("<div class=\"alert alert-info fade in\"><i class=\"icon-remove close\" data-dismiss=\"alert\"></i><strong>Bilgi !</strong> {0} </div>"
                       , pMesaj);
                    break;
                case MesajTipi.Hata:
                    vMesaj = string.Format("<div class=\"alert alert-danger fade in\"><i class=\"icon-remove close\" data-dismiss=\"alert\"></i><strong>Hata !</strong> {0} </div>"
                       , pMesaj);
                    break;
                case MesajTipi.Uyari:
                    vMesaj = string.Format("<div class=\"alert alert-warning fade in\"><i class=\"icon-remove close\" data-dismiss=\"alert\"></i><strong>Uyarı !</strong> {0} </div>"
                        , pMesaj);
                    break;
                case MesajTipi.Tamam:
                    vMesaj = string.Format("<div class=\"alert alert-success fade in\"><i class=\"icon-remove close\" data-dismiss=\"alert\"></i><strong>İşlem Başarılı !</strong> {0} </div>"
                        , pMesaj);
                    break;
                // Any value outside the four members, e.g. (MesajTipi)0, gets the info alert.
                default:
                    vMesaj = string.Format("<div class=\"alert alert-info fade in\"><i class=\"icon-remove close\" data-dismiss=\"alert\"></i><strong>Bilgi !</strong> {0} </div>"
                       , pMesaj);
                    break;
            }

            return vMesaj;
        }

        public class Design
        {
            /// <summary>
            /// Puts pMesaj in a col-md-{pKolonGenisligi} column with alert-{pUyariTuru}: ("text",
            /// 6, "danger") gives col-md-6 and alert-danger. It is an instance method, so it needs
            /// a Design object.
            /// </summary>
            public string FncUyariVer(string pMesaj = "",
                int pKolonGenisligi = 12,
                string pUyariTuru = "info")
            {
                return string.Format("<div class=\" col-md-{0}\">\r\n" +
                                            "                                                <p class=\"alert alert-{1}\">\r\n" +
                                            "                                                    {2}\r\n" +
                                            "                                                </p>\r\n" +
                                            "                                            </div>",
                    pKolonGenisligi,
                    pUyariTuru,
                    pMesaj);

            }
        }
    }
}
