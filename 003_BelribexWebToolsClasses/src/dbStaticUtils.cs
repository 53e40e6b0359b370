/*
 * Returns the next value of a named SQL Server sequence and creates the sequence if that first
 * request fails. GetSequenceValue treats the "" that SQL.ExecuteScalar returns on any failure as a
 * missing sequence. It then derives a table and column from the name, starts a new sequence one
 * above that column's maximum with CreateSequence, and asks again. The result is the value as a
 * string, or message text if something fails.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Belribex.WebTools.Classes
{
    public static class dbStaticUtils
    {
        public static object GetSequenceValue(string pSqeName)
        {
            try
            {
                if (string.IsNullOrEmpty(pSqeName))
                    return "EKSİK BİLGİSequence Adını girmediniz. Lütfen Sequence Adını giriniz.";

                // Closing brackets are doubled so that the name stays a single bracketed
                // identifier.
                string vNextValueSql = String.Format("Select next value for [{0}] ", pSqeName.Replace("]", "]]"));
                string vSeqValue = SQL.ExecuteScalar(vNextValueSql);

                //Eğer Sequence yoksa, önce sequence i oluştur.
                if (vSeqValue == "")
                {
                    // Expects names of the form SQE_<table>_<column>: "SQE_ORDER_LINES_ID" gives
                    // column ID and table ORDER_LINES, because only the last underscore segment is
                    // taken as the column.
                    string vTableAndColunName = pSqeName.Replace("SQE_", "");
                    string[] vTableAndColunNameAr = vTableAndColunName.Split('_');
                    string vColunName = vTableAndColunNameAr[vTableAndColunNameAr.Length - 1];
                    string vTableName = vTableAndColunName.Replace("_" + vColunName, "");

                    // An empty table gives NULL, which ExecuteScalar turns into "" and Nvl then
                    // turns into "1".
                    string vNextValue =
                        Utility.Nvl(SQL.ExecuteScalar(string.Format("select max([{0}])+1 from [{1}] ", vColunName.Replace("]", "]]"), vTableName.Replace("]", "]]"))), "1");

                    dbStaticUtils.CreateSequence(pSqeName, vNextValue, true);
                    vSeqValue = SQL.ExecuteScalar(vNextValueSql);
                }

                return vSeqValue;
            }
            catch (Exception err)
            {
                return "Hata" + err.Message;
            }
        }

        public static object CreateSequence(string pSqe, string pStartValue, bool pShowError = true, string pErrorMessage = "")
        {
            try
            {
                // START WITH gets pStartValue unquoted, with 1 when it is null or empty; CACHE
                // with no size leaves the cache size to the server.
                string vSqlText = string.Format(@"CREATE SEQUENCE [{0}] 
                                                             AS [bigint]
                                                             START WITH {1}
                                                             INCREMENT BY 1
                                                             MINVALUE -9223372036854775808
                                                             MAXVALUE 9223372036854775807
                                                             CACHE ", pSqe.Replace("]", "]]"), Utility.Nvl(pStartValue, "1")
                                                            );

                #region SQLTEXT
                object vReturn = SQL.ExecuteScalar(vSqlText);
                #endregion

                if (vReturn.ToString() != "-1")
                    return 1;

                return -1;
            }
            catch (Exception)
            {
                // SQL.ExecuteScalar catches its own errors, so this catch only sees exceptions
                // raised in this method, such as a null pSqe; it returns the text "CreateSequence"
                // or rethrows.
                if (pShowError)
                    return "CreateSequence";
                else
                    throw;
            }
        }
    }
}
