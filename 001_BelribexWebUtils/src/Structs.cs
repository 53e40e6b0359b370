/*
 * Holds the plain data types shared by the library: a result holder for data calls,
 * application-wide login fields, and a list of name–value parameters whose values are all kept as
 * strings. The parameter list is the type that clsDefination and uiDefination pass to Save and
 * LoadForm.
 */
using System.Collections.Generic;
using System.Data;
using System;

namespace Belribex.Web.Utils
{
    public class Structs
    {
        /// <summary>
        /// Its fields start as nulls, an empty Message and Success false, so a result that nobody
        /// fills in reports failure.
        /// </summary>
        public sealed class stReturn
        {
            /// <summary>
            /// Fonksiyon da Dönen veri tipi DataRow ise
            /// </summary>
            public DataRow DataRow = null;
            /// <summary>
            /// Fonksiyonda Dönen veri tipi DataSet ise
            /// </summary>
            public DataSet Dataset = null;
            /// <summary>
            /// Fonksiyonda Dönen veri tipi DataTable ise
            /// </summary>
            public DataTable Datatable = null;
            /// <summary>
            /// Fonksiyonda Hata meydana gelmiş ise eğer,Hata Nesnesi.
            /// </summary>
            public Exception Exp = null;
            /// <summary>
            /// Fonksiyonda Dödürülen Mesaj
            /// </summary>
            public string Message = "";
            /// <summary>
            /// Fonksiyonda Dönen Değer
            /// </summary>
            public bool Success = false;
        }

        /// <summary>
        /// Static fields hold one set of values for the whole application domain, not one per
        /// request or user; each starts as an empty string.
        /// </summary>
        public static class stLoginInfo
        {
            public static string UserId = "";
            public static string Username = "";
            public static string Name = "";
            public static string Surname = "";
            public static string UnvanId = "";
        }

        public class stDbParamList
        {
            public List<stDbParam> ParamList = new List<stDbParam>();
            /// <summary>
            /// Count matches ParamList.Count only through Add and Clear; adding to or removing from
            /// the list directly, including the list that GetParamList returns, leaves Count out of
            /// date.
            /// </summary>
            public int Count = 0;

            public void Add(stDbParam pParam)
            {
                this.ParamList.Add(pParam);
                this.Count = this.ParamList.Count;
            }

            /// <summary>
            /// Both arguments go through Convert.ToString, so Add("Id", 5) stores ParamName "Id"
            /// and ParamValue "5".
            /// </summary>
            public void Add(object pParamName,object pParamValue)
            {
                this.Add(new stDbParam
                              {
                                  ParamName = Convert.ToString(pParamName),
                                  ParamValue = Convert.ToString(pParamValue)
                              });
            }

            public List<stDbParam> GetParamList()
            {
                return this.ParamList;
            }

            public void Clear()
            {
                ParamList .Clear();
                this.Count = this.ParamList.Count;
            }
        }

        /// <summary>
        /// A value type, so an entry read out of ParamList is a copy; changing its fields does not
        /// change the stored entry.
        /// </summary>
        public struct stDbParam
        {
            public string ParamName;
            public string ParamValue;
        }
    }
}
