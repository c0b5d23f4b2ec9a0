/*
 * Turns a data reader's rows into a list of column-name-to-value dictionaries, and reads a single
 * count from another reader. Read walks each record through its property descriptors, skipping any
 * rownum column, optionally formatting dates, and returns one placeholder row of column names when
 * there are no rows. ReadTotalItems returns the first value of the first row as an int.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System;
using System.Dynamic;
using System.ComponentModel;

namespace WelveRio.Helpers
{
    public class ResultHelper
    {
        public static List<Dictionary<string, object>> Read(DbDataReader reader, CancellationToken cancellationToken, string formatDateTime = null)
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (var row in reader)
            {
                // ExpandoObject keeps columns in reader order and throws when Add meets a repeated
                // column name.
                IDictionary<string, object> expando = new ExpandoObject();
                foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(row))
                {
                    // A column named rownum in any letter case is left out of the output.
                    if (!propertyDescriptor.Name.ToLower().Equals("rownum"))
                    {
                        // Checked before each column value, so cancellation takes effect within
                        // the current row.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }
                        var obj = propertyDescriptor.GetValue(row);
                        if (string.IsNullOrEmpty(formatDateTime))
                        {
                            expando.Add(propertyDescriptor.Name, obj);
                        }
                        else
                        {
                            // With a format such as yyyy-MM-dd, DateTime values become strings in
                            // that pattern; other types, DBNull included, pass through unchanged.
                            if (obj.GetType() == typeof(DateTime))
                            {
                                var dateTimeValue = ((DateTime)obj).ToString(formatDateTime);
                                expando.Add(propertyDescriptor.Name, dateTimeValue);
                            }
                            else
                            {
                                expando.Add(propertyDescriptor.Name, obj);
                            }
                        }

                    }
                }
                rows.Add(new Dictionary<string, object>(expando));
            }
            // An empty result still returns one row whose keys are the column names with
            // empty-string values; for MSSQL the loop stops before the last field, so FieldCount 5
            // yields names 0 to 3, and for any other DBSystem the row has no keys.
            if (rows.Count == 0)
            {
                IDictionary<string, object> expando = new ExpandoObject();
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    for (int i = 0; i < reader.FieldCount - 1; i++)
                    {
                        expando.Add(reader.GetName(i), string.Empty);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        expando.Add(reader.GetName(i), string.Empty);
                    }
                }
                
                rows.Add(new Dictionary<string, object>(expando));
            }
            return rows;
        }

        /// <summary>
        /// Returns the first column of the first row parsed as an int, e.g. "42" gives 42; no rows,
        /// or text TryParse rejects such as DBNull's empty string, give 0.
        /// </summary>
        public static int ReadTotalItems(DbDataReader reader)
        {
            foreach (var row in reader)
            {
                foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(row))
                {
                    var obj = propertyDescriptor.GetValue(row);
                    int totalitem = 0;
                    int.TryParse(obj.ToString(), out totalitem);
                    return totalitem;
                }

            }
            return 0;
        }

    }
}
