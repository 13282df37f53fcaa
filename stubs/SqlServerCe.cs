// Stand-in for SQL Server Compact (System.Data.SqlServerCe) on the handheld: the members the
// program calls, handing the real work to SQLite through Mono.Data.Sqlite. The database file is the
// "Data Source" path of the connection string, read as MONO_IOMAP=all reads it ('\' is '/', names
// match ignoring case). Where SQL CE's dialect differs from SQLite's in the program's SQL, the text
// is bridged here: "int identity (1,1) primary key", INFORMATION_SCHEMA.TABLES/COLUMNS, "INSERT
// table" without INTO, SQL CE's case-insensitive default collation for nvarchar columns, and int
// (not long) results of COUNT(*) and other integer expressions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeError
    {
        internal SqlCeError(string message) { Message = message; }

        public string Message { get; private set; }
    }

    public class SqlCeErrorCollection : IEnumerable
    {
        private readonly List<SqlCeError> errors = new List<SqlCeError>();

        internal SqlCeErrorCollection(string message) { errors.Add(new SqlCeError(message)); }

        public int Count { get { return errors.Count; } }

        public IEnumerator GetEnumerator() { return errors.GetEnumerator(); }
    }

    public class SqlCeException : Exception
    {
        internal SqlCeException(string message, Exception inner) : base(message, inner)
        {
            Errors = new SqlCeErrorCollection(message);
        }

        public SqlCeErrorCollection Errors { get; private set; }

        internal static Exception From(Exception ex)
        {
            if (ex is SqliteException)
                return new SqlCeException(ex.Message, ex);
            return ex;
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            Inner = new SqliteConnection("Data Source=" + SqlCeDialect.FilePath(connectionString) + ";FailIfMissing=True;Default Timeout=30");
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            try { Inner.Open(); }
            catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        public void Close() { Inner.Close(); }

        public SqlCeCommand CreateCommand() { return new SqlCeCommand(null, this); }

        public SqlCeTransaction BeginTransaction()
        {
            try { return new SqlCeTransaction(Inner.BeginTransaction()); }
            catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        public void Dispose() { Inner.Dispose(); }
    }

    public class SqlCeTransaction
    {
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqliteTransaction inner) { Inner = inner; }

        public void Commit()
        {
            try { Inner.Commit(); }
            catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        public void Rollback()
        {
            try { Inner.Rollback(); }
            catch (Exception ex) { throw SqlCeException.From(ex); }
        }
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public SqlCeParameter this[int index] { get { return items[index]; } }

        public SqlCeParameter Add(SqlCeParameter value)
        {
            items.Add(value);
            return value;
        }

        public SqlCeParameter Add(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, value));
        }

        internal IEnumerable<SqlCeParameter> Items { get { return items; } }
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SqlCeConnection connection;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        internal SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public string CommandText { get; set; }
        public SqlCeTransaction Transaction { get; set; }
        public SqlCeParameterCollection Parameters { get { return parameters; } }

        // SQLite prepares each statement when it runs; this only checks that the text compiles.
        public void Prepare()
        {
            using (SqliteCommand cmd = Build())
                try { cmd.Prepare(); }
                catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Build())
                try { return cmd.ExecuteNonQuery(); }
                catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        /// <summary>
        /// SQL CE gives an int for COUNT(*) and other integer expressions, SQLite a long: an
        /// expression column (no declared type) that fits is handed back as int.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = Build())
                try {
                    using (SqliteDataReader reader = cmd.ExecuteReader()) {
                        if (!reader.Read() || reader.FieldCount == 0)
                            return null;
                        object value = reader.GetValue(0);
                        if (value is long && string.IsNullOrEmpty(reader.GetDataTypeName(0))
                                && (long)value >= int.MinValue && (long)value <= int.MaxValue)
                            return (int)(long)value;
                        return value;
                    }
                }
                catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        internal SqliteCommand Build()
        {
            SqliteCommand cmd = new SqliteCommand(SqlCeDialect.Translate(CommandText), connection.Inner);
            if (Transaction != null)
                cmd.Transaction = Transaction.Inner;
            foreach (SqlCeParameter p in parameters.Items)
                cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
            return cmd;
        }

        public void Dispose() { }
    }

    public class SqlCeDataAdapter : IDisposable
    {
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
        {
            SelectCommand = new SqlCeCommand(selectCommandText, selectConnection);
        }

        public SqlCeCommand SelectCommand { get; private set; }

        public int Fill(DataSet dataSet)
        {
            using (SqliteCommand cmd = SelectCommand.Build())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
                try { return adapter.Fill(dataSet); }
                catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        public void Dispose() { }
    }

    public class SqlCeEngine : IDisposable
    {
        private readonly string path;

        public SqlCeEngine(string connectionString) { path = SqlCeDialect.FilePath(connectionString); }

        /// <summary>Makes a new empty database file; like SQL CE it refuses an existing file.</summary>
        public void CreateDatabase()
        {
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists. [ Data Source = " + path + " ]", null);
            try {
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + path)) {
                    conn.Open();
                    using (SqliteCommand cmd = new SqliteCommand("PRAGMA user_version = 0", conn))
                        cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        /// <summary>Writes a compacted copy of the database to the file the given connection string names.</summary>
        public void Compact(string destConnectionString)
        {
            // A null or empty destination throws ArgumentException here, because FilePath finds no
            // Data Source. SQL CE instead compacts the database in place.
            string dest = SqlCeDialect.FilePath(destConnectionString);
            if (File.Exists(dest))
                throw new SqlCeException("The database file already exists. [ Data Source = " + dest + " ]", null);
            try {
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True")) {
                    conn.Open();
                    using (SqliteCommand cmd = new SqliteCommand("VACUUM INTO @dest", conn)) {
                        cmd.Parameters.Add(new SqliteParameter("@dest", dest));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) { throw SqlCeException.From(ex); }
        }

        public void Dispose() { }
    }

    internal static class SqlCeDialect
    {
        private static readonly Regex Identity = new Regex(@"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)\s+primary\s+key\b", RegexOptions.IgnoreCase);
        private static readonly Regex NVarChar = new Regex(@"\bnvarchar\s*\(\s*\d+\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Ddl = new Regex(@"^\s*(create\s+table|alter\s+table)\b", RegexOptions.IgnoreCase);
        private static readonly Regex InsertNoInto = new Regex(@"^(\s*insert)\s+(?!into\b)", RegexOptions.IgnoreCase);
        private static readonly Regex Tables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);
        private static readonly Regex Columns = new Regex(@"\bINFORMATION_SCHEMA\.COLUMNS\b", RegexOptions.IgnoreCase);

        public static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            if (Ddl.IsMatch(sql)) {
                sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
                sql = NVarChar.Replace(sql, "$0 COLLATE NOCASE");
            }
            sql = InsertNoInto.Replace(sql, "$1 INTO ");
            sql = Tables.Replace(sql, "(SELECT name COLLATE NOCASE AS TABLE_NAME FROM sqlite_master WHERE type='table')");
            sql = Columns.Replace(sql, "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME"
                    + " FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type='table')");
            return sql;
        }

        /// <summary>The "Data Source" of a connection string as a path on this host.</summary>
        public static string FilePath(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object source;
            if (!builder.TryGetValue("Data Source", out source) || string.IsNullOrEmpty(source as string))
                throw new ArgumentException("The connection string names no Data Source.");
            return HostPath(((string)source).Trim());
        }

        /// <summary>
        /// Backslashes become '/', and each part of the path that does not exist as written is
        /// looked up ignoring case, the way MONO_IOMAP=all finds the files the program opens.
        /// </summary>
        private static string HostPath(string path)
        {
            path = path.Replace('\\', '/');
            string current = path.StartsWith("/") ? "/" : "";
            foreach (string part in path.Split('/')) {
                if (part.Length == 0)
                    continue;
                string dir = current.Length == 0 ? "." : current;
                string found = null;
                if (part != "." && part != ".." && Directory.Exists(dir)) {
                    foreach (string entry in Directory.GetFileSystemEntries(dir)) {
                        string name = Path.GetFileName(entry);
                        if (name == part) {
                            found = name;
                            break;
                        }
                        if (found == null && string.Equals(name, part, StringComparison.OrdinalIgnoreCase))
                            found = name;
                    }
                }
                current = Path.Combine(current, found ?? part);
            }
            return current;
        }
    }
}
