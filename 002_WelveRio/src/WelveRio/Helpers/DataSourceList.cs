/*
 * Adds an Object-typed Add overload to List<T> that casts each item to T, and an extension that
 * copies a List<T> element by element into that type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelveRio.Helpers
{
    public class DataSourceList<T> : List<T>, IList
    {

        public void Add(Object item)
        {
            base.Add((T)item);
        }
    }

    public static class ListExtensions
    {
        public static DataSourceList<T> ToDataSourceList<T>(this List<T> list)
        {
            var dataSourceList = new DataSourceList<T> { };
            foreach (T item in list)
            {
                dataSourceList.Add(item);
            }
            return dataSourceList;
        }
    }
}
