using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Common.Database.Reader
{
    /// <summary>
    /// Reads a query's rows from the source database and converts their column values.
    /// </summary>
    public static class SqlCeReader
    {
        public static IEnumerable<object[]> Read(SqlCeConnection connection, string sql) => connection.ExecuteReader(sql);

        public static string GetString(object value) => value.ParseToString();

        public static long GetLong(object value) => Convert.ToInt64(value, CultureInfo.InvariantCulture);

        public static TimeSpan GetTimeSpan(object value) => value.ParseToTimeSpan();
    }
}
