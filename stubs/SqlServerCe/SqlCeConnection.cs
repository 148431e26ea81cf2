// Stand-in for SQL Server Compact's connection (System.Data.SqlServerCe), over Microsoft.Data.Sqlite: the .sdf file
// is a SQLite file. It takes the readers' dialect as written: `top N`, `now()`, `[Name]`, `:Name` and `@Name`.
// Plain SQLite has no encryption, so every file it opens is an unprotected database, and the builder's password is not
// put in the connection string.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : SqliteConnection
    {
        /// <summary>
        /// Opens an existing file only, as SQL Server Compact does: a missing file is an error, not a new database.
        /// </summary>
        public SqlCeConnection(string connectionString)
            : base(new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWrite }.ToString())
        {
            CreateFunction("now", () => DateTime.Now);
        }

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };
    }

    /// <summary>
    /// A command whose text is turned from SQL Server Compact's dialect into SQLite's as it is set; brackets and both
    /// parameter prefixes are SQLite's own already, so only a leading `select top N` becomes a trailing `limit N`.
    /// </summary>
    public class SqlCeCommand : SqliteCommand
    {
        private static readonly Regex Top = new Regex(@"^\s*select\s+top\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);

        public override string CommandText
        {
            get => base.CommandText;
            set
            {
                var match = value == null ? null : Top.Match(value);
                base.CommandText = match == null || !match.Success
                    ? value
                    : "select " + value.Substring(match.Length) + " limit " + match.Groups[1].Value;
            }
        }
    }

    public class SqlCeConnectionStringBuilder : SqliteConnectionStringBuilder
    {
        /// <summary>
        /// The stand-in's files are plain SQLite, which has no encryption to open with a password, so the password
        /// is kept out of the connection string.
        /// </summary>
        public new string Password { get; set; }
    }
}
