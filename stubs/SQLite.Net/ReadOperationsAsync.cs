// Stand-in for SQLiteNetExtensionsAsync's SQLiteNetExtensionsAsync.Extensions (not served): GetAllWithChildrenAsync,
// on the stand-in's SQLiteAsyncConnection.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite.Net.Async;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter, bool recursive)
            where T : class, new()
        {
            return conn.RunAsync(connection =>
            {
                // SQLiteNetExtensions reads every row when the filter is null. This stub always
                // applies the filter and makes no such check.
                var elements = connection.Table<T>().Where(filter).ToList();
                foreach (var element in elements)
                {
                    connection.GetChildren(element, recursive);
                }
                return elements;
            });
        }
    }
}
