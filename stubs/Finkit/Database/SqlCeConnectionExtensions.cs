// Stand-in for the outside shared library's SQL Server Compact query helpers (Finkit.ManicTime.Shared.Database): they run
// a query on an open SqlCeConnection and hand back its rows.
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Finkit.ManicTime.Shared.Database
{
    public static class SqlCeConnectionExtensions
    {
        /// <summary>
        /// Reads the rows lazily, each as the values of the query's columns in order. A NULL is null, and a value has
        /// the .NET type of its column's declared SQL Server Compact type (int, bigint, bit, datetime, uniqueidentifier,
        /// float, …), as SQL Server Compact returns it; any other column keeps SQLite's own value.
        /// </summary>
        public static IEnumerable<object[]> ExecuteReader(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var parameter in parameters ?? Array.Empty<KeyValuePair<string, object>>())
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        for (var i = 0; i < values.Length; i++)
                            values[i] = reader.IsDBNull(i) ? null : ReadValue(reader, i);
                        yield return values;
                    }
                }
            }
        }

        public static IEnumerable<T> ReadAll<T>(this SqlCeConnection connection, string sql, Func<object[], T> map, params KeyValuePair<string, object>[] parameters)
        {
            return connection.ExecuteReader(sql, parameters).Select(map);
        }

        /// <summary>
        /// The first column of the first row, converted to T; no row or a NULL gives default(T).
        /// </summary>
        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            var value = connection.ExecuteReader(sql, parameters).FirstOrDefault()?[0];
            if (value == null)
                return default(T);
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        private static object ReadValue(SqliteDataReader reader, int ordinal)
        {
            var type = reader.GetDataTypeName(ordinal).ToUpperInvariant();
            var sizeStart = type.IndexOf('(');
            switch (sizeStart < 0 ? type.Trim() : type.Substring(0, sizeStart).Trim())
            {
                case "BIT": return reader.GetBoolean(ordinal);
                case "TINYINT": return reader.GetByte(ordinal);
                case "SMALLINT": return reader.GetInt16(ordinal);
                case "INT": return reader.GetInt32(ordinal);
                case "BIGINT": return reader.GetInt64(ordinal);
                case "DATETIME": return reader.GetDateTime(ordinal);
                case "UNIQUEIDENTIFIER": return reader.GetGuid(ordinal);
                case "FLOAT": return reader.GetDouble(ordinal);
                case "NUMERIC": case "MONEY": return reader.GetDecimal(ordinal);
                default: return reader.GetValue(ordinal);
            }
        }
    }
}
