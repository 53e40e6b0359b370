/*
 * Runs SQL text against SQL Server and builds INSERT and UPDATE statements from a StDbParamList.
 * Each call gets its connection from CreateConnection, which fills any missing credential from
 * appSettings, and opens and disposes that connection itself. ExecuteScalar, ExecuteNonQuery and
 * GetDataTable catch every exception and return "" or an empty DataTable, so a failed statement
 * looks like an empty result. ExecuteTableInsert and ExecuteTableUpdate join column names and
 * quoted values into one statement and pass it to ExecuteNonQuery with the null defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using static Belribex.WebTools.Classes.dbStruct;

namespace Belribex.WebTools.Classes
{
    public static class SQL
    {
        /// <summary>
        /// All four defaults are null so that, through the ?? in CreateConnection, an omitted
        /// argument falls back to the matching appSettings value.
        /// </summary>
        private const string UserIdDefault = null;
        private const string InitialCatalogDefault = null;
        private const string DataSourceDefault = null;
        private const string PasswordDefault = null;

        /// <summary>
        /// A missing key returns null, and string.Format then writes it as an empty value in the
        /// connection string.
        /// </summary>
        public static string DatabaseIp { get { return ConfigurationManager.AppSettings["DatabaseIp"]; } }
        public static string DatabaseName { get { return ConfigurationManager.AppSettings["DatabaseName"]; } }
        public static string DatabaseUserName { get { return ConfigurationManager.AppSettings["DatabaseUserName"]; } }
        public static string DatabasePassword { get { return ConfigurationManager.AppSettings["DatabasePassword"]; } }

        private static SqlConnection CreateConnection(string DataSource, string InitialCatalog, string UserId, string Password)
        {
            return new SqlConnection(string.Format("Data Source={0}; Initial Catalog = {1}; User Id = {2}; Password = {3};",
                                     DataSource ?? DatabaseIp,
                                     InitialCatalog ?? DatabaseName,
                                     UserId ?? DatabaseUserName,
                                     Password ?? DatabasePassword));
        }

        public static string ExecuteScalar(string pSql = "",
            string DataSource = DataSourceDefault,
            string InitialCatalog = InitialCatalogDefault,
            string UserId = UserIdDefault,
            string Password = PasswordDefault)
        {
            try
            {
                using (SqlConnection conn = CreateConnection(DataSource, InitialCatalog, UserId, Password))
                {
                    conn.Open();
                    // Convert.ToString turns a null result (no rows) or DBNull into "", the same
                    // value the catch returns, so callers cannot tell an empty result from a
                    // failure; dbStaticUtils uses that "" to detect a missing sequence.
                    string vReturn = Convert.ToString(new SqlCommand(pSql, conn).ExecuteScalar());
                    conn.Close();
                    return vReturn;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ExecuteNonQuery(string pSql = "",
            string DataSource = DataSourceDefault,
            string InitialCatalog = InitialCatalogDefault,
            string UserId = UserIdDefault,
            string Password = PasswordDefault)
        {
            try
            {
                using (SqlConnection conn = CreateConnection(DataSource, InitialCatalog, UserId, Password))
                {
                    conn.Open();
                    // The affected-row count comes back as text, e.g. "3"; statements that report
                    // no count give "-1", and any failure gives "".
                    string vReturn = Convert.ToString(new SqlCommand(pSql, conn).ExecuteNonQuery());
                    conn.Close();
                    return vReturn;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static DataTable GetDataTable(string pSql = "",
            string DataSource = DataSourceDefault,
            string InitialCatalog = InitialCatalogDefault,
            string UserId = UserIdDefault,
            string Password = PasswordDefault)
        {
            try
            {
                using (SqlConnection conn = CreateConnection(DataSource, InitialCatalog, UserId, Password))
                {
                    using (SqlCommand Command = new SqlCommand(pSql, conn))
                    {
                        conn.Open();
                        DataTable dt = new DataTable();
                        // Result column names become DataTable column names, which
                        // Helper.DataTableToList and GrafikRapor look up by name.
                        dt.Load(Command.ExecuteReader());
                        conn.Close();
                        return dt;
                    }
                }
            }
            catch (Exception)
            {
                // Returns an empty table, never null, so callers can read Rows.Count without a
                // null check.
                return new DataTable();
            }
        }

        [Description("Tablo adı ve parametre dizesi vererek insert işleminin yapılmasını sağlar.")]
        public static object ExecuteTableInsert(string pTableName, StDbParamList pParams, bool pInsertBaseInfo = true, bool pShowError = true, string pErrorMessage = "")
        {
            // The three columns are appended to the caller's own list object, so passing the same
            // StDbParamList again adds them a second time; INSERT_DATE is marked as a date with
            // the value "getdate()".
            if (pInsertBaseInfo)
            {
                pParams.Add("INSERT_DATE", "getdate()", true);
                pParams.Add("COMPANYID", 1);
                pParams.Add("STATE", 1);
            }

            try
            {
                string vColums = "";
                string vValues = "";

                // Loops to Count rather than ParamList.Count, so entries added directly to
                // ParamList are not written.
                for (int i = 0; i < pParams.Count; i++)
                {
                    if (!pParams.ParamList[i].DateType)
                    {
                        vColums = vColums + pParams.ParamList[i].ParamName + ",";
                        // Single quotes are doubled, so it's becomes 'it''s'; a null ParamValue
                        // here throws and ends in the catch.
                        vValues = vValues + "'" + pParams.ParamList[i].ParamValue.Replace("'", "''") + "',";
                    }
                    else
                    {
                        // A date value containing "getdate()" is left unquoted so the server calls
                        // the function, e.g. convert(datetime,getdate()); any other date value is
                        // quoted and read as day-month-year because of the SET DATEFORMAT DMY that
                        // starts the statement.
                        if (pParams.ParamList[i].ParamValue.IndexOf("getdate()", StringComparison.Ordinal) > -1)
                        {
                            vColums = vColums + pParams.ParamList[i].ParamName + ",";
                            vValues = vValues + "convert(datetime," + pParams.ParamList[i].ParamValue.Replace("'", "''") + ") ,";
                        }
                        else
                        {
                            vColums = vColums + pParams.ParamList[i].ParamName + ",";
                            vValues = vValues + "convert(datetime,'" + pParams.ParamList[i].ParamValue.Replace("'", "''") + "') ,";

                        }
                    }
                }

                // Drops the trailing comma; with no parameters both strings are empty, Remove
                // throws, and the catch reports the failure.
                vColums = vColums.Remove(vColums.Length - 1, 1);
                vValues = vValues.Remove(vValues.Length - 1, 1);

                // The final Replace removes the quotes from a plain value written exactly as
                // GETDATE() in upper case, so it also runs as the function; the match is
                // case-sensitive. On success the result is ExecuteNonQuery's string, e.g. "1".
                return ExecuteNonQuery(("SET DATEFORMAT DMY INSERT INTO " + pTableName + "(" + vColums + ")" + " VALUES (" + vValues + ")").Replace("'GETDATE()'", "GETDATE()"),
                                              DataSourceDefault,
                                              InitialCatalogDefault,
                                              UserIdDefault,
                                              PasswordDefault);
            }
            catch (Exception err)
            {
                // On failure the result is this text when pShowError is true (the default) or the
                // int -1 otherwise, so callers must handle both string and int results.
                string vMessage = "ExecuteSql \n" +
                                  MethodBase.GetCurrentMethod().Name + "\n"
                                + err.Message
                                + err.StackTrace;

                if (pShowError)
                    return vMessage;
                return -1;
            }
        }

        public static object ExecuteTableUpdate(string pTableName, StDbParamList pParams, string pWhere, bool pInsertBaseInfo = true, bool pSlient = false)
        {
            try
            {
                string vParamList = "";

                for (int i = 0; i < pParams.Count; i++)
                {
                    // DateType is not checked here: every value is quoted, and a null value is
                    // written as ''.
                    vParamList = vParamList + pParams.ParamList[i].ParamName + "='" + (pParams.ParamList[i].ParamValue ?? "").Replace("'", "''") + "',";
                }

                vParamList = vParamList.Remove(vParamList.Length - 1, 1);

                // An empty pWhere becomes 1=1, which applies the SET to every row of the table; a
                // null pWhere throws, and the method returns -1.
                string vSql = "set dateformat dmy UPDATE  " + pTableName + " SET " + vParamList + " WHERE " + (pWhere.Length > 0 ? pWhere : " 1=1 ");

                // A value written exactly as SYSDATE loses its quotes in the statement text; the
                // result is ExecuteNonQuery's string, or -1 if building the statement threw.
                return ExecuteNonQuery(vSql.Replace("'SYSDATE'", "SYSDATE"),
                                                    DataSourceDefault,
                                                    InitialCatalogDefault,
                                                    UserIdDefault,
                                                    PasswordDefault);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
