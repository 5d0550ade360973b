// Stand-in for MilaLia.Core, the maker's core library, which can't be had here: only the
// extension methods and the raw SQL entry point that this library calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MilaLia.Core.Shared;

namespace MilaLia.Core.Shared
{
    /// <summary>The named databases; each is the one database of StubDatabase here.</summary>
    public enum BdItem
    {
        SisoDbCandidaturas
    }
}

namespace MilaLia.Core
{
    public static class SQL
    {
        /// <summary>Runs the SQL as given on that database and returns its first result.</summary>
        public static DataTable Q(BdItem baseDados, string sql) => StubDatabase.Fill(sql).Tables[0];
    }
}

namespace MilaLia.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsIn<T>(this T value, params T[] values) => values.Contains(value);
    }
}

namespace MilaLia.Core.Extensions.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>Keeps the first item of each key, in order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            var seen = new HashSet<TKey>();
            foreach (T item in source)
                if (seen.Add(key(item)))
                    yield return item;
        }
    }
}

namespace MilaLia.Core.Extensions.Data
{
    public static class DataRowExtensions
    {
        /// <summary>The column as text, "" for a database null.</summary>
        public static string Try(this DataRow row, string column) => row[column] is DBNull ? "" : row[column].ToString();

        /// <summary>The column converted to T, the default for a database null.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            return row[column] is DBNull ? defaultValue : (T)Convert.ChangeType(row[column], typeof(T));
        }
    }
}
