/*
 * Copies each DataTable row into a new T by matching public property names to column names and
 * converting each value with Convert.ChangeType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Belribex.WebTools.Classes
{
    public static class Helper
    {
        public static List<T> DataTableToList<T>(this DataTable table) where T : class, new()
        {
            try
            {
                var list = new List<T>();

                foreach (var row in table.AsEnumerable())
                {
                    T obj = new T();

                    foreach (var prop in obj.GetType().GetProperties())
                    {
                        try
                        {
                            // Any failure for one property (no such column, DBNull, a type
                            // Convert.ChangeType cannot produce) is skipped, and that property
                            // keeps its default value.
                            prop.SetValue(obj, Convert.ChangeType(row[prop.Name], prop.PropertyType), null);
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    list.Add(obj);
                }

                return list;
            }
            catch
            {
                // A null table ends here, so the caller gets null rather than an empty list.
                return null;
            }
        }
    }
}
