/*
 * Holds column-name and value pairs that SQL.ExecuteTableInsert and ExecuteTableUpdate turn into
 * SQL text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Belribex.WebTools.Classes
{
    public class dbStruct
    {
        public struct StDbParam
        {
            public string ParamName;
            public string ParamValue;
            /// <summary>
            /// When true, ExecuteTableInsert wraps the value in convert(datetime, ...).
            /// </summary>
            public bool DateType;
        }

        public class StDbParamList : IEnumerable
        {
            /// <summary>
            /// Only Add and Clear keep this equal to ParamList.Count; the SQL builders loop up to
            /// this field, so entries added directly to ParamList are skipped.
            /// </summary>
            public int Count;

            public List<StDbParam> ParamList = new List<StDbParam>();

            public void Add(StDbParam pParam)
            {
                ParamList.Add(pParam);
                Count = ParamList.Count;
            }

            public void Add(object pParamName, object pParamValue)
            {
                // Convert.ToString turns a null object into "", so these overloads never store a
                // null ParamValue.
                Add(new StDbParam() { ParamName = Convert.ToString(pParamName), ParamValue = Convert.ToString(pParamValue) });
            }

            public void Add(object pParamName, object pParamValue, bool pDateTime)
            {
                Add(new StDbParam() { ParamName = Convert.ToString(pParamName), ParamValue = Convert.ToString(pParamValue), DateType = pDateTime });
            }

            /// <summary>
            /// Returns the live list, not a copy, so changes made through it affect this object.
            /// </summary>
            public List<StDbParam> GetParamList()
            {
                return ParamList;
            }

            public void Clear()
            {
                ParamList.Clear();
                Count = ParamList.Count;
            }

            public IEnumerator GetEnumerator()
            {
                return ParamList.GetEnumerator();
            }
        }
    }
}
