using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Data.SqlServerCe;

using System.Collections;
using System.Data.Common;
using System.Data;
using System.Threading;

namespace PDAClient
{
    /// <summary>
    /// All state is per instance: siteNo picks the file, and every cache and the persistent
    /// connection belong to that one file. Two instances with the same siteNo share the file on
    /// disk but keep separate caches.
    /// </summary>
    public class SQLCEHHSDBUtils
    {
        /// <summary>
        /// Name and value pair that ReplaceParameter writes into SQL as literal text. The flag
        /// fields choose whether the value is written as a plain value, as a comparison including
        /// its operator, or as a quoted identifier.
        /// </summary>
        public class HHSParameter {
            /// <summary>
            /// ReplaceParameters puts this marker in front of every "@" in the query text before
            /// any substitution. Placeholders from the original text then carry the marker, while
            /// "@" characters inside values written in later never do. As a result, a later
            /// parameter cannot match text that an earlier value brought in.
            /// </summary>
            public static string prefix { get { return "###"; } }

            public string pnamePlus { get { return prefix + pname; } }
            public string pname;
            public object parm;
            /// <summary>
            /// When set, the substituted text includes the comparison operator, so the query is
            /// written as "Name@Name" with nothing between them. A string then gives Name='abc', a
            /// number gives siteNo=3, and null or DBNull gives Name IS NULL.
            /// </summary>
            public bool comparator = false;
            /// <summary>
            /// When set, a string value is written inside double quotes as an identifier. It is not
            /// passed through the single-quote doubling that ordinary string values get.
            /// </summary>
            public bool tableName = false;

            /// <summary>
            /// Both fields are stored as given. ReplaceParameter checks later that the name is
            /// non-empty and starts with "@", and throws an exception if it does not.
            /// </summary>
            public HHSParameter(string paramName, object parameter) {
                pname = paramName;
                parm = parameter;
            }

            /// <summary>
            /// Returns the same instance, so it can be chained directly onto the constructor inside
            /// a ReplaceParameters argument list.
            /// </summary>
            public HHSParameter Comparator() {
                comparator = true;
                return this;
            }
            public HHSParameter TableName() {
                tableName = true;
                return this;
            }

        }

        /// <summary>
        /// This is read once, when the type is first used. Every DbPath and connection string built
        /// later depends on it, so a change to the data path after that point is not seen.
        /// </summary>
        private static string basePath = HHSUtils.GetDataPath();
        private static string baseName = "HHSDB";
        /// <summary>
        /// The "#000" format pads positive site numbers to at least three digits. Site 7 gives
        /// HHSDB007.SDF, site 1234 gives HHSDB1234.SDF, and site 0 gives HHSDB.SDF, which is the
        /// main database.
        /// </summary>
        private string DbName { get { return baseName + (siteNo > 0 ? string.Format("{0:#000}", siteNo) : "") + ".SDF"; } }
        private string DbPath { get { return string.Format(basePath + "{0}", DbName); } }

        /// <summary>
        /// This is the name of the compacted copy that CompactDB writes. For positive site numbers
        /// it has the same digits as DbName, but it ends in .TMP.
        /// </summary>
        private string TmpName { get { return baseName + (siteNo > 0 ? string.Format("{0:000}", siteNo) : "") + ".TMP"; } }
        /// <summary>
        /// The temporary file lives under backupPath, not basePath. This is why CompactDB checks
        /// free space on backupPath before it compacts.
        /// </summary>
        private string TmpPath { get { return string.Format(backupPath + "{0}", TmpName); } }

        private static string backupPath = @"\Application\";
        /// <summary>
        /// The {0} is filled with DbName by connectionString, which gives, for example, Data
        /// Source='&lt;data path&gt;HHSDB007.SDF'.
        /// </summary>
        private static string baseConnectionString = "Data Source='" + basePath + "{0}'";
        private static string baseTmpConnString = "Data Source='" + backupPath + "{0}'";
        public string connectionString { get { return string.Format(baseConnectionString, DbName); } }
        public string tmpConnectionString { get { return string.Format(baseTmpConnString, TmpName); } }

        /// <summary>
        /// Each cache is null until its Get method loads it from the table. The matching Save
        /// method replaces the cache with the entries it actually inserted, so a later read does
        /// not query the table again.
        /// </summary>
        private List<Models.DepartmentModel> CachedDepartments;
        private List<Models.SubdepartmentModel> CachedSubDepartments;
        /// <summary>
        /// Maps a department number to its subdepartments. It is built only by
        /// GetSubdepartmentsData, at the same time as CachedSubDepartments, from rows ordered by
        /// account_id and id.
        /// </summary>
        private Dictionary<int, List<Models.SubdepartmentModel>> CachedSubdeptDictionary;
        private List<Models.ExpenseModel> CachedExpenses;
        private List<Models.ItemGroupModel> CachedItemGroups;
        private List<Models.RedemptionModel> CachedRedemptions;
        private List<Models.VendorModel> CachedVendors;
        /// <summary>
        /// Vendors keyed by vendor_id, with an added blank entry. GetSortedVendors builds it once,
        /// and SaveVendorData sets it back to null so the next call rebuilds it.
        /// </summary>
        private SortedList<string, Models.VendorModel> CachedVendorNamesDictionary;

        private int _siteNo = 0;
        /// <summary>
        /// A value of 0 or less marks the main database everywhere in this class. Positive values
        /// mark a site database, and they change the file name, the persistent-connection rules and
        /// the branches SetUpDB takes.
        /// </summary>
        public int siteNo { get { return _siteNo; } set { _siteNo = value; } }

        public int getSiteNo()
        {
            return _siteNo;
        }
        /// <summary>
        /// Formats the number with at least two digits: 7 gives "07" and 123 gives "123". This
        /// differs from the three-digit padding used in the file name.
        /// </summary>
        public String formattedSiteNo()
        {
            return _siteNo.ToString("00");
        }
        
        // for use in Site Query
        SortedList<int, string> SiteQueryPackSizes = new SortedList<int, string>();

        /// <summary>
        /// Opening a site or main database through this constructor always runs the full SetUpDB,
        /// which may create, migrate and compact the file before the constructor returns.
        /// </summary>
        public SQLCEHHSDBUtils(int siteno)
        {
            siteNo = siteno;
            SetUpDB();
        }

        /// <summary>
        /// Lets a derived class take over the persistent-connection settings of the already
        /// registered DBInstance site database, and optionally skip SetUpDB. This is used when the
        /// schema is already known to be in place.
        /// </summary>
        protected SQLCEHHSDBUtils(int siteno, bool skipSetup)
        {
            siteNo = siteno;
            if (siteno > 0) {
                // Copies the connection object and the flag, so this instance and the registered
                // DBInstance site database use the same open SqlCeConnection.
                this._PersistentConnection = DBInstance.SiteDB(siteno).PersistentConnection;
                this.UsePersistentConnection = DBInstance.SiteDB(siteno).UsePersistentConnection;
            }
            if (!skipSetup)
                SetUpDB();
        }

        /// <summary>
        /// Backing field for PersistentConnection. It may hold a connection that was passed in,
        /// which is how the protected constructor shares one connection between instances.
        /// </summary>
        SqlCeConnection _PersistentConnection;
        /// <summary>
        /// When true, the wrapper methods that check it run on PersistentConnection and do not
        /// close it afterwards. When false, each call opens and closes its own connection.
        /// </summary>
        public bool UsePersistentConnection = false;

        /// <summary>
        /// A connection is handed out only for site databases with the flag on; otherwise the
        /// getter returns null. When it is handed out, it is created lazily from connectionString
        /// and reopened if it is not open, so callers always get it in the open state.
        /// </summary>
        public SqlCeConnection PersistentConnection {
            get {
                if (siteNo < 1 || !UsePersistentConnection)
                    return null;
                if (UsePersistentConnection && _PersistentConnection == null)
                    _PersistentConnection = new System.Data.SqlServerCe.SqlCeConnection(connectionString);
                if (UsePersistentConnection && _PersistentConnection != null && _PersistentConnection.State != ConnectionState.Open)
                    _PersistentConnection.Open();
                return _PersistentConnection;
            }
            // Assignments are ignored for the main database and when the same connection is passed
            // again. Setting null closes and forgets the current connection and also turns
            // UsePersistentConnection off.
            set {
                if (siteNo < 1 || value == _PersistentConnection)
                    return;

                // Closing is done here, before the field is cleared, because once the reference is
                // dropped nothing in this class can close that connection any more.
                if (value == null && _PersistentConnection != null) {
                    if (_PersistentConnection.State == ConnectionState.Open)
                        _PersistentConnection.Close();
                    _PersistentConnection = null;
                    this.UsePersistentConnection = false;
                }

                // Assigning a non-null connection only stores it. UsePersistentConnection is left
                // as it was, so the caller must turn the flag on separately.
                if (value != null)
                    _PersistentConnection = value; 
            }
        }

// this is intended to shrink the database file
        private bool CompactDB(bool KeepBackup, bool DroppingTable)
        {
            // Rewrites the database file compacted into TmpPath, then replaces DbPath with it,
            // either by copying so the .TMP file stays as a backup, or by moving. It returns false
            // when compaction or the file swap fails, and true when it succeeds or when it skips
            // for lack of space.
            bool bOk = true;
            HHSUtils2.RemoveTempFiles();
            
            try {
                ulong FreeBytesAvailable, TotalNumberOfBytes, TotalNumberOfFreeBytes;

                // The free-space check is skipped when tables were just dropped, so compaction
                // after DROP TABLE always goes ahead.
                if (!DroppingTable) {
                    HHSUtils2.GetDiskFreeSpaceEx(backupPath, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
                    FileInfo di = new FileInfo(DbPath);

                    // The step is skipped when the file is larger than 110% of the free bytes. For
                    // example, with 10 MB free the limit is 11 MB, so a 12 MB file is left
                    // uncompacted, while a 10.5 MB file is compacted.
                    if (di.Length > (TotalNumberOfFreeBytes * 1.1)) {
                        // not enough storage for a compact process, skip it, because we can't temporarily shrink further
                        return true;
                    }
                }
                // The engine is opened on the live file, and Compact writes the compacted result
                // to the separate .TMP data source named by tmpConnectionString.
                SqlCeEngine engine = new SqlCeEngine(connectionString);

                try {
                    // SqlCeEngine.Compact needs its destination file not to exist, so any leftover
                    // .TMP from an earlier run is removed first.
                    if (File.Exists(TmpPath))
                        File.Delete(TmpPath);
                    engine.Compact(tmpConnectionString);
                    // The original is deleted only after Compact has succeeded. If Compact throws,
                    // DbPath is still untouched.
                    File.Delete(DbPath);
                    if (KeepBackup)
                        File.Copy(TmpPath, DbPath);
                    else
                        File.Move(TmpPath, DbPath);
                    Thread.Sleep(100);
                }
                catch (SqlCeException ex) {
                    bOk = false;
                    // The two-argument ReportException rethrows after logging. The finally block
                    // still runs, and the outer catch then turns the exception into a false
                    // return.
                    ReportException("SQLCEHHSDBUtils.CompactDB (0)", ex);
                }
                catch (Exception ex) {
                    bOk = false;
                    ReportException("SQLCEHHSDBUtils.CompactDB (1)", ex);
                }
                finally {
                    HHSUtils2.RemoveTempFiles();
                    engine.Dispose();
                }
            }
            catch (Exception ex) {
                // bOk is already false when the exception came back from the inner catch, which
                // had logged it. This check logs only failures that happened before the inner try,
                // such as the free-space query or the FileInfo lookup, so each failure is logged
                // once.
                if (bOk)
                    ReportException("SQLCEHHSDBUtils.DBCompact (3)", ex);
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// Adds the class name to the module and always rethrows. Callers that use this form
        /// therefore never reach the statements that follow their catch on the error path.
        /// </summary>
        protected static void ReportException(string module, Exception ex)
        {
            ReportException("SQLCEHHSDBUtils." + module, ex, false);
        }

        /// <summary>
        /// Builds a log entry from the message, the inner exception message, the stack trace and,
        /// for SqlCeException, every SqlCeError message. It sets the frmCentral cancel flags,
        /// writes the entry at ERROR severity, and rethrows unless bWriteOnly is true.
        /// </summary>
        public static void ReportException(string module, Exception ex, bool bWriteOnly)
        {
            string str = string.Format("Inner Ex: {0};\nStack Trace:\n{1}", ex.InnerException != null ? ex.InnerException.Message : "", ex.StackTrace);
            // A SqlCeException carries its detail in the Errors collection, so each error message
            // is appended on its own line after a "Sql errors:" heading.
            if (ex is System.Data.SqlServerCe.SqlCeException) {
                System.Data.SqlServerCe.SqlCeException sqlEx = (System.Data.SqlServerCe.SqlCeException)ex;
                if (sqlEx.Errors != null) {
                    if (sqlEx.Errors.Count > 0)
                        str += "\nSql errors:";
                    foreach (System.Data.SqlServerCe.SqlCeError err in sqlEx.Errors) {
                        str += "\n" + err.Message;
                    }
                }
            }

// for now, cancel any web operation in progress
            frmCentral.CancelWebOperationInProgress = true;
            // These flags are set on every report, including write-only ones, so any database
            // error reported here also stops those operations.
            frmCentral.CancelBTDiscoveryInProgress = true;

// write exception log
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.ERROR
                    , string.Format("ERROR From {0}: {1}\n{2}", module, ex.Message, str + "\n\n"));
            // With bWriteOnly false, the original exception object is thrown again after logging,
            // so the caller's own catch or caller sees it.
            if (!bWriteOnly)
                throw ex;
        }

        /// <summary>
        /// Runs on the shared connection when UsePersistentConnection is on, and leaves that
        /// connection open. Otherwise it opens a new connection for this one query and closes it.
        /// Exceptions pass to the caller in both cases.
        /// </summary>
        protected object ExecuteScalar(string query)
        {
            if (UsePersistentConnection) {
                try {
                    return ExecuteScalar(this.PersistentConnection, query);
                }
                catch (Exception x1) {
                    throw x1;
                }
            }
            // The using block disposes the connection even when the query throws. The explicit
            // Close in finally leaves it closed before disposal.
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return ExecuteScalar(conn, query);
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The result is whatever SqlCeCommand.ExecuteScalar returns for the first column of the
        /// first row. Callers cast it directly to int, so the query must return a non-null integer,
        /// as COUNT does.
        /// </summary>
        protected static object ExecuteScalar(SqlCeConnection conn, string query)
        {
            using (SqlCeCommand command = conn.CreateCommand()) {
                try {
                    command.CommandText = query;
                    return command.ExecuteScalar();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the number of rows affected. Errors go through the rethrowing ReportException,
        /// so a failure reaches the caller as an exception after it has been logged.
        /// </summary>
        public int ExecuteNonQuery(string query)
        {
            if (UsePersistentConnection) {
                try {
                    return ExecuteNonQuery(this.PersistentConnection, query);
                }
                catch (Exception ex) {
                    ReportException("ExecuteNonQuery", ex);
                }
                return 0;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return ExecuteNonQuery(conn, query);
                }
                catch (Exception ex) {
                    ReportException("ExecuteNonQuery", ex);
                }
                finally {
                    conn.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// Used with an already open connection throughout SetUpDB and the Save methods, so several
        /// statements share one connection without reopening it.
        /// </summary>
        protected static int ExecuteNonQuery(SqlCeConnection conn, string query)
        {
            using (SqlCeCommand command = conn.CreateCommand()) {
                try {
                    command.CommandText = query;
                    return command.ExecuteNonQuery();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when the row's table has no such column, or when the value is null
        /// or DBNull. Otherwise it returns the value's ToString, so a numeric 5 comes back as "5".
        /// </summary>
        protected static string FieldFilter(DataRow row, string fieldName, string defaultValue)
        {
            if (!row.Table.Columns.Contains(fieldName))
                return defaultValue;
            if (row[fieldName] == null)
                return defaultValue;
            if (row[fieldName] is DBNull)
                return defaultValue;
            return row[fieldName].ToString();
        }

        /// <summary>
        /// Sorts the parameters by name length before substituting them, so the order of the
        /// arguments does not matter.
        /// </summary>
        protected static string ReplaceParameters(string query, params HHSParameter[] parameters)
        {
            SortedList<int, List<HHSParameter>> sorted = SortedParameters(parameters);
            return ReplaceParameters(query, sorted);
        }

        // if we must execute the parms in a specific order, set bNoSort = true
        protected static string ReplaceParameters(string query, bool bNoSort, params HHSParameter[] parameters)
        {
            // With bNoSort, the parameters are substituted in the order given. The caller then has
            // to make sure that no earlier name is a prefix of a later one.
            if (bNoSort) {
                string q = query.Replace("@", HHSParameter.prefix + "@");
                foreach (HHSParameter parm in parameters)
                    q = ReplaceParameter(parm, q);
                return q.Replace(HHSParameter.prefix + "@", "@");
            }
            SortedList<int, List<HHSParameter>> sorted = SortedParameters(parameters);
            return ReplaceParameters(query, sorted);
        }

        /// <summary>
        /// Groups the parameters by the length of their names. The SortedList keeps the lengths in
        /// ascending order, and parameters with equal lengths keep their argument order.
        /// </summary>
        protected static SortedList<int, List<HHSParameter>> SortedParameters( params HHSParameter[] parameters)
        {
            SortedList<int, List<HHSParameter>> sorted = new SortedList<int, List<HHSParameter>>();
            int len;
            foreach (HHSParameter parm in parameters) {
                // Length is the only key. For example, "@Name" and "@Name2" fall into groups 5 and
                // 6, which ReplaceParameters then handles from the longest down.
                len = parm.pname.Length;
                if (!sorted.ContainsKey(len))
                    sorted.Add(len, new List<HHSParameter>());
                sorted[len].Add(parm);
            }
            return sorted;
        }

        /// <summary>
        /// Replaces every occurrence of the marked name in q and returns the new string. The value
        /// is written as SQL text, not bound as a command parameter.
        /// </summary>
        private static string ReplaceParameter(HHSParameter parm, string q)
        {
            // Both checks throw before anything is replaced, so a badly named parameter stops the
            // whole query build.
            if (string.IsNullOrEmpty(parm.pname))
                throw new Exception("ReplaceParameters parameter name is empty.");
            if (!parm.pname.StartsWith("@"))
                throw new Exception("ReplaceParameters parameter name is misformed.");
            // Without the comparator flag, null becomes NULL for INSERT or SET. With it, null
            // becomes IS NULL, because a comparison with = NULL would not match.
            if (parm.parm == null || parm.parm is DBNull)
                q = q.Replace(parm.pnamePlus, parm.comparator ? " IS NULL" : "NULL");
            else if (parm.parm is string) {
                string val = parm.parm.ToString();
                // Identifiers are wrapped as "name" for SQL Server Compact, so the value is taken
                // as a table or column name rather than as a string.
                if (parm.tableName)
                    q = q.Replace(parm.pnamePlus, "\"" + val + "\"");
                else {
                    // Doubling the single quotes keeps the value inside its literal. For example,
                    // O'Neil becomes 'O''Neil', or ='O''Neil' with the comparator flag.
                    val = val.Replace("'", "''");
                    q = q.Replace(parm.pnamePlus, (parm.comparator ? "=" : "") + "'" + val + "'");
                }
            }
            else
                q = q.Replace(parm.pnamePlus, (parm.comparator ? "=" : "") + parm.parm.ToString());
            return q;
        }

        /// <summary>
        /// Marks every "@", substitutes from the longest names down, and then removes the marker
        /// from whatever is left.
        /// </summary>
        protected static string ReplaceParameters(string query, SortedList<int, List<HHSParameter>> sorted)
        {
            // After this step, "@Name" in the query reads "###@Name", while an "@" that a value
            // brings in later stays unmarked and cannot be matched.
            string q = query.Replace("@", HHSParameter.prefix + "@");
            // Going from the longest names down means "@Name2" is written before "@Name" is
            // searched for. Otherwise "###@Name" would match the start of "###@Name2" and leave a
            // stray "2".
            for (int i = sorted.Count - 1; i >= 0; i--)
                foreach (HHSParameter parm in sorted.Values[i])
                    q = ReplaceParameter(parm, q);
            // Any "@" that no parameter consumed gets its original form back, so unmatched
            // placeholders reach SQL unchanged.
            return q.Replace(HHSParameter.prefix + "@", "@");
        }

        /// <summary>
        /// Returns a DataSet whose Tables[0] holds the rows. It uses the persistent connection when
        /// the flag is on, and otherwise opens and closes its own connection. Errors are logged and
        /// rethrown.
        /// </summary>
        public DataSet ExecuteQuery(string query)
        {
            if (UsePersistentConnection) {
                try {
                    return ExecuteQuery(this.PersistentConnection, query);
                }
                catch (Exception ex) {
                    ReportException("ExecuteQuery", ex);
                }
                return null;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return ExecuteQuery(conn, query);
                }
                catch (Exception ex) {
                    ReportException("ExecuteQuery", ex);
                }
                finally {
                    conn.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// The adapter opens and closes the connection only if it was closed. Here it is always
        /// open already, so the connection stays open for the caller's next statement.
        /// </summary>
        protected static DataSet ExecuteQuery(SqlCeConnection conn, string query)
        {
            SqlCeDataAdapter adapter = new System.Data.SqlServerCe.SqlCeDataAdapter(query, conn);
            DataSet ds = new DataSet("Command");
            adapter.Fill(ds);
            adapter.Dispose();
            return ds;
        }

        /// <summary>
        /// This overload always opens its own connection and does not use the persistent one.
        /// Errors are logged and rethrown.
        /// </summary>
        public int RecordCount(string tableName, string condition)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return RecordCount(conn, tableName, condition);
                }
                catch (Exception ex) {
                    ReportException("RecordCount", ex);
                }
                finally {
                    conn.Close();
                }
            }
            return 0;
        }

        protected static int RecordCount(SqlCeConnection conn, string tableName, string condition)
        {
            // An empty or null condition counts the whole table. Otherwise the condition is used
            // as written, after WHERE.
            string sCond = string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition;
            return (int)ExecuteScalar(conn, "SELECT COUNT(*) FROM \"" + tableName + "\"" + sCond);
        }

        /// <summary>
        /// Counts rows whose field equals the value, using its own connection. Errors are logged
        /// and rethrown.
        /// </summary>
        public int RecordCount(string tableName, string fieldName, object fieldValue)
        {

            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return RecordCount(conn, tableName, fieldName, fieldValue);
                }
                catch (Exception ex) {
                    ReportException("RecordCount", ex);
                }
                finally {
                    conn.Close();
                }
            }
            return 0;
        }

        protected static int RecordCount(SqlCeConnection conn, string tableName, string fieldName, object fieldValue)
        {
            // A null fieldValue adds no WHERE clause, so the whole table is counted. For example,
            // fieldName "UPC" with fieldValue "012" gives WHERE UPC='012'.
            string sCond = fieldValue != null ? ReplaceParameters("WHERE " + fieldName + "@value", new HHSParameter("@value", fieldValue).Comparator()) : "";
            // With a field name, COUNT(field) counts only rows where that field is not null. With
            // an empty name, it counts all rows. SetUpDB and the migration code pass "" and null
            // to count the whole table.
            return (int)ExecuteScalar(conn, "SELECT COUNT(" + (string.IsNullOrEmpty(fieldName) ? "*" : fieldName) + ") FROM \"" + tableName + "\" " + sCond);
        }

        /// <summary>
        /// The string form is converted to a number first, so a value that does not convert to a
        /// positive number gives false.
        /// </summary>
        public static bool SiteDBExists(string sitenum) { return SiteDBExists(HHSUtils2.TryConvertToInt32(sitenum)); }
        /// <summary>
        /// Checks only whether the file is present, without opening it. The main database, number 0
        /// or below, always reports false here.
        /// </summary>
        public static bool SiteDBExists(int sitenum)
        {
            if (sitenum > 0) {
                // This builds the same name as DbName for a positive site number, so it must be
                // kept in step with that property.
                string DbName = baseName + string.Format("{0:#000}", sitenum) + ".SDF";
                string DbPath = string.Format(basePath + "{0}", DbName);
                return File.Exists(DbPath);
            }
            return false;
        }

        /// <summary>
        /// Runs once per construction. The order matters: the file must exist before its version is
        /// read, the version is settled before the general compact, the schema is fixed before any
        /// data is moved, and compaction after drops comes last.
        /// </summary>
        protected virtual void SetUpDB()
        {
            // Set by every DROP in this method. When true at the end, it triggers a compact that
            // skips the free-space check, so the space from dropped tables is taken back.
            bool TableDropped = false;

            // new PDA os
            if (File.Exists(HHSUtils2.GetDataPath() + "temp"))
                File.Delete(HHSUtils2.GetDataPath() + "temp");
            //check for physical database
            if (!File.Exists(DbPath)) {
                // CreateDatabase builds an empty file. The version check and the table creation
                // below then start from an empty schema.
                SqlCeEngine engine = new SqlCeEngine(connectionString);
                engine.CreateDatabase();
            }

            int dbVersion;
            // Only the main database keeps a version row in invHeader, so site databases skip this
            // block.
            if (siteNo < 1)
            {
                dbVersion = CurrentVersionNumber();
                // Versions 2 and 3 are only renumbered. Versions 0 and 1 are compacted with a
                // backup copy first. CurrentVersionNumber creates a new invHeader with 4, so a
                // fresh file skips this block.
                if (dbVersion < 4) {
                    if (dbVersion >= 2)
                        UpdateVersionNumber(4);
                    else if (dbVersion < 2) { // 0 and 1 need compact
                        CompactDB(true, false);
                        UpdateVersionNumber(4);
                    }
                }
            }

            // Compacts on every setup, without keeping a backup. It still skips when free space is
            // short.
            CompactDB(false, false);
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    // Site files hold the DSD header table and the lookup tables. The else branch
                    // removes those same tables from the main file, so each table lives in only
                    // one kind of file.
                    if (siteNo > 0) { //site header file
                        // the header entry includes Name Vendor ID and Amount, and added in v11/2014, changelist and redemptionlist enable flags
                        //  Name:   obsolete, now depends on table name and record type
                        //  Vendor ID: not relevant for v11+
                        //  Vendor Amt: not relevant for v11+
                        //  Change List && Redemption List flags:  these are relevant for v11+
                        //  deliveryDate:  added to support order delivery date in v11+
                        if (!TableExists(conn, "DSDHeader")) {
                            // A newly created table already has all the columns. The else branch
                            // adds any missing column to an existing table and fills it for the
                            // existing rows.
                            ExecuteNonQuery(conn, "CREATE TABLE DSDHeader(Name nvarchar(50), vendorAmt float, vendorId nvarchar("
                                    + 10 + "), changeList int, trackRedem int, deliveryDate nvarchar(30))");
                        } else {
                            // Adding a column leaves NULL in the existing rows, so each ALTER is
                            // followed by an UPDATE that writes a default of 0 or ''.
                            if (!ColumnExists(conn, "DSDHeader", "trackRedem")) {    
                                ExecuteNonQuery(conn, "ALTER TABLE DSDHeader ADD trackRedem int");
                                ExecuteNonQuery(conn, "UPDATE DSDHeader SET trackRedem = 0");
                            }
                            if (!ColumnExists(conn, "DSDHeader", "deliveryDate")) {
                                ExecuteNonQuery(conn, "ALTER TABLE DSDHeader ADD deliveryDate nvarchar(30)");
                                ExecuteNonQuery(conn, "UPDATE DSDHeader SET deliveryDate = ''");
                            }
                        }

                        // these files are now stored in the site database, but may have data already.
                        // the process of modernizing the database occurs later
                        if (!TableExists(conn, "vendors")) {
                            // Passing false to the Recreate helpers means create only. The
                            // TableExists check before each call keeps CREATE TABLE from running
                            // on a table that is already there.
                            RecreateVendorsTable(conn, false);
                        }
                        if (!TableExists(conn, "departments")) {
                            RecreateDepartmentsTable(conn, false);
                        }
                        if (!TableExists(conn, "subdepartments")) {
                            RecreateSubdepartmentsTable(conn, false);
                        }
                        if (!TableExists(conn, "expenses")) {
                            RecreateExpensesTable(conn, false);
                        }
                        if (!TableExists(conn, "itemgroups")) {
                            ExecuteNonQuery(conn, "CREATE TABLE itemgroups (item_group_id nvarchar(" + 28.ToString() +
                                    "), name nvarchar(" + 35.ToString() + "))");
                        }
                        if (!TableExists(conn, "Redemptions")) {
                            RecreateRedemptionsTable(conn, false);
                        }
                        if (!TableExists(conn, "VendorItems")) {
                            RecreateVendorItemsTable(conn, false);
                        }
                    }
                    else { // general utility file, created on program install; get rid of various files that might still exist
                        // Any lookup table found in the main file is dropped, and its data is not
                        // copied anywhere. These tables belong in the site files, and TableDropped
                        // leads to a compact at the end.
                        if (TableExists(conn, "vendors")) {
                            ExecuteNonQuery(conn, "DROP TABLE vendors");
                            TableDropped = true;
                        }
                        if (TableExists(conn, "departments")) {
                            ExecuteNonQuery(conn, "DROP TABLE departments");
                            TableDropped = true;
                        }
                        if (TableExists(conn, "subdepartments")) {
                            ExecuteNonQuery(conn, "DROP TABLE subdepartments");
                            TableDropped = true;
                        }
                        if (TableExists(conn, "expenses")) {
                            ExecuteNonQuery(conn, "DROP TABLE expenses");
                            TableDropped = true;
                        }
                        if (TableExists(conn, "itemgroups")) {
                            ExecuteNonQuery(conn, "DROP TABLE itemgroups");
                            TableDropped = true;
                        }
                        if (TableExists(conn, "Redemptions")) {
                            ExecuteNonQuery(conn, "DROP TABLE Redemptions");
                            TableDropped = true;
                        }
                        if (TableExists(conn, "VendorItems")) {
                            ExecuteNonQuery(conn, "DROP TABLE VendorItems");
                            TableDropped = true;
                        }

                        // These main-file tables are only created when missing. None of them is
                        // ever dropped here.
                        if (!TableExists(conn, "hhs_settings"))
                            ExecuteNonQuery(conn, "create table hhs_settings (setting_id int identity (1,1) Primary key,  setting_name nvarchar(40) not null, setting_value nvarchar(63))");

                        if (!TableExists(conn, "sitemapping"))
                            ExecuteNonQuery(conn, "CREATE TABLE sitemapping (site_no INT, location_num NVARCHAR(11) NOT NULL, station_name NVARCHAR(41), station_street NVARCHAR(41), station_city NVARCHAR(41))");

                        // As with DSDHeader, each column that is missing from an existing table is
                        // added and given a default value for the rows already there.
                        if (!TableExists(conn, "user_site")) {
                            ExecuteNonQuery(conn, "CREATE TABLE user_site(ID nvarchar(25) not null, pword nvarchar(50), site_no nvarchar(20), " +
                                "serial_no nvarchar(20),IP nvarchar(128),Port_no nvarchar(5), change_list int, trackRedem int, location_guess nvarchar(60), ig_guess nvarchar(60))");
                        }
                        else {
                            if (!ColumnExists(conn, "user_site", "trackRedem")) {    
                                ExecuteNonQuery(conn, "ALTER TABLE user_site ADD trackRedem int");
                                ExecuteNonQuery(conn, "UPDATE user_site SET trackRedem = 0");
                            }
                            if (!ColumnExists(conn, "user_site", "location_guess")) {
                                ExecuteNonQuery(conn, "ALTER TABLE user_site ADD location_guess nvarchar(60)");
                                ExecuteNonQuery(conn, "UPDATE user_site SET location_guess = ''");
                            }
                            if (!ColumnExists(conn, "user_site", "ig_guess")) {
                                ExecuteNonQuery(conn, "ALTER TABLE user_site ADD ig_guess nvarchar(60)");
                                ExecuteNonQuery(conn, "UPDATE user_site SET ig_guess = ''");
                            }
                        }
                    }

                    // this file holds equipment inventory for a site only
                    // it should not exist anywhere except in the site DB
                    // it should never exist in the "general utility file"
                    // we are not converting old data, because that info is stale anyway
                    // so we test if general utility file contains this table, 
                    // and drop it (to force the site query download in future) if it does
                    if (!TableExists(conn, "inventory"))  // does not exist, has the right name, create it
                        RecreateInventoryTable(conn, false); 
                    else {
                        // The main file may keep a single placeholder row, the one
                        // RecreateMainInventoryTable inserts. With two or more rows, the table is
                        // recreated empty, so site inventory is not kept in the main file.
                        if (siteNo < 1 && RecordCount(conn, "inventory", "", null) > 1) {
                            RecreateInventoryTable(conn, true);
                            TableDropped = true;
                        }
                        else if (!ColumnExists(conn, "inventory", "crv_id")) { // currently site DB contains the table, but not the new column
                            // Existing inventory tables without crv_id get the column, with '' in
                            // every existing row.
                            ExecuteNonQuery(conn, "ALTER TABLE inventory ADD crv_id nvarchar(" + 19.ToString() + ")");
                            ExecuteNonQuery(conn, "UPDATE inventory SET crv_id = ''");
                        }
                    }

                    // this file holds records for each imported work table (and in legacy versions, the dsd headers)
                    // no site data in general utility file
                    if (!TableExists(conn, "workTables"))
                        ExecuteNonQuery(conn, "CREATE TABLE workTables(Name nvarchar(50), fileType nvarchar(10), totalItems int, totalAmt float, siteNo int, fileDate nvarchar(30))");
                    else if (!ColumnExists(conn, "workTables", "fileDate")) {
                        // An existing workTables table gets fileDate, set to '' in its existing
                        // rows.
                        ExecuteNonQuery(conn, "ALTER TABLE workTables ADD fileDate nvarchar(30)");
                        ExecuteNonQuery(conn, "UPDATE workTables SET fileDate = ''");
                    }

                }
                catch (Exception ex) {
                    ReportException("SetupDB", ex);
                }
                finally {
                    conn.Close();
                }
            }
            // populate the worktabletable database table with the location and date made, etc.
            if (siteNo < 1 ) {
                // Moves work-table data stored in the main file into the per-site work tables. It
                // reads the site numbers and entries from the main file's workTables table.
                List<int> sitenums = GetWorkTableSiteNumbers();
                // This is checked once, before the loops. If the table exists, it is dropped after
                // every entry has been handled.
                bool dsdHeaderExists = TableExists("DSDHeader");

                foreach (int sitenum in sitenums) {
                    List<Models.WorkTableEntry> wentries = GetWorkTableEntries(sitenum);
                    foreach (Models.WorkTableEntry wentry in wentries) {
                        // Each entry is checked under two names: pass 0 uses TableNameLegacy and
                        // pass 1 uses TableName. A table found in the main file under either name
                        // is migrated and then dropped.
                        for (int i = 0; i < 2; i++) {
                            // When the two names are equal, the second pass finds the table
                            // already dropped by the first pass, and nothing more is done for that
                            // entry.
                            string tableName = (i == 0 ? wentry.TableNameLegacy : wentry.TableName);
                            if (TableExists(tableName)) {
                                // The cast requires this instance to be a SQLCEHHSMainDB. The work
                                // table is built for the entry's own site number, so its
                                // RecordCount runs against that site's file.
                                SQLCEWorkTable wt = new SQLCEWorkTable((SQLCEHHSMainDB)this, wentry.fileType, wentry.Name, wentry.AllowNew, sitenum, false);
                                int recCount = RecordCount(tableName, "", null);
                                int wtrecCount = wt.RecordCount(wentry.TableName, "", null);
                                // Data is copied only when the main-file table has rows and the
                                // site work table is still empty. This keeps a repeated setup from
                                // copying the same rows twice.
                                if (recCount > 0 && wtrecCount == 0) {
                                    DataSet ds = ExecuteQuery("SELECT * FROM \"" + tableName + "\"");
                                    wt.TransferDataIntoWorkTable(ds);
                                    // DSD entries also carry their header across. On pass 0 the
                                    // header is looked up by the legacy table name, and on pass 1
                                    // by the entry name.
                                    if (dsdHeaderExists && wentry.fileType == HHSConsts.RecordTypes.DSD) {
                                        Models.DSDHeaderModel dsdHeader = new Models.DSDHeaderModel(i==0 ? tableName : wentry.Name, i == 0);
                                        // FindDSDHeader fills the model's fields from the main
                                        // file's row, and the header is written into the site file
                                        // only when a row was found. InsertDSDHeader with true
                                        // replaces any existing header of that name.
                                        if (FindDSDHeader(dsdHeader) > 0) {
                                            dsdHeader.WorkTableName = wentry.TableName;
                                            wt.InsertDSDHeader(dsdHeader, true);
                                        }
                                    }
                                }
                                // The main-file copy is dropped whether or not rows were moved, so
                                // the table is gone from the main file after this setup.
                                ExecuteNonQuery("DROP TABLE \"" + tableName + "\"");
                                TableDropped = true;
                            }
                        }
                    }
                }
                // Dropped only after the loops, because the header lookups above read from this
                // table.
                if (dsdHeaderExists) {
                    ExecuteNonQuery("DROP TABLE DSDHeader");
                    TableDropped = true;
                }
            }
            else { //site databases
                // we have to do a lot more conversion for sites
                // in particular, luckily we know all the site databases will already exist
                using (SqlCeConnection conn2 = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                    // On a site file, legacy-named work tables are turned into the current form,
                    // and DSD headers that no longer match a work table are renamed or deleted.
                    conn2.Open();
                    try {
                        // begin by loading the WorkTableEntries for this site
                        // that includes both the actual table data as well as the 
                        // DSD Headers (no, not the work table headers)
                        // each WorkTableEntry includes both a new Tablename (generated in code)
                        // and a legacyTablename
                        // we create a Dictionary of these so that we can easily find the DSD headers
                        // that we need to eliminate after migrating
                        List<Models.WorkTableEntry> list = GetWorkTableEntries(conn2, -1);
                        List<Models.DSDHeaderModel> dsdlist = GetDSDHeaderEntries(conn2);
                        Dictionary<string, Models.WorkTableEntry> DSDHeaderNames = new Dictionary<string, Models.WorkTableEntry>();
                        Dictionary<string, Models.WorkTableEntry> DSDTableNames = new Dictionary<string, Models.WorkTableEntry>();

                        // Two lookups are built for DSD entries. DSDHeaderNames is keyed by "DSD"
                        // plus the entry name, and DSDTableNames is keyed by the current table
                        // name. If two entries share a key, the first one is kept.
                        foreach (Models.WorkTableEntry wentry in list) {
                            if (wentry.fileType == HHSConsts.RecordTypes.DSD) {
                                if (!DSDHeaderNames.ContainsKey("DSD" + wentry.Name))
                                    DSDHeaderNames.Add("DSD" + wentry.Name, wentry); // add the headerName, without following underscore
                                if (!DSDTableNames.ContainsKey(wentry.TableName))
                                    DSDTableNames.Add(wentry.TableName, wentry);
                            }
                            // A legacy table is migrated into the new table that SetUpWorkTable
                            // sets up. Its rows are copied only if the new table is empty, and
                            // then the legacy table is dropped.
                            if (TableExists(conn2, wentry.TableNameLegacy)) {
                                SQLCEWorkTable.SetUpWorkTable(conn2, wentry);
                                if (RecordCount(conn2, wentry.TableName, "", null) == 0) {
                                    DataSet ds = ExecuteQuery(conn2, "SELECT * FROM \"" + wentry.TableNameLegacy + "\"");
                                    SQLCEWorkTable.TransferDataIntoWorkTable(conn2, ds, wentry);
                                }
                                ExecuteNonQuery(conn2, "DROP TABLE \"" + wentry.TableNameLegacy + "\"");
                                TableDropped = true;
                            }
                        }
                        // A header whose WorkTableName is already a known DSD table is left alone.
                        // The others are renamed when they match an entry by Name or by
                        // LegacyName, and deleted when they match none.
                        foreach (Models.DSDHeaderModel dsdheader in dsdlist) {
                            if (!DSDTableNames.ContainsKey(dsdheader.WorkTableName)) {
                                SqlCeCommand command = conn2.CreateCommand();
                                try {
                                    // Name is tried before LegacyName, so when both match, the
                                    // entry found by Name is used.
                                    if (DSDHeaderNames.ContainsKey(dsdheader.Name) || DSDHeaderNames.ContainsKey(dsdheader.LegacyName)) {
                                        Models.WorkTableEntry wentry = DSDHeaderNames.ContainsKey(dsdheader.Name) ? DSDHeaderNames[dsdheader.Name] : DSDHeaderNames[dsdheader.LegacyName];

                                        // "@OldName" is longer than "@Name", so it is written
                                        // first, and "@Name" cannot match part of it. OldName is a
                                        // comparator, which gives WHERE Name='old'.
                                        command.CommandText = ReplaceParameters("UPDATE DSDHeader SET Name=@Name WHERE Name@OldName",
                                                new HHSParameter("@Name", wentry.DSDHeaderName),
                                                new HHSParameter("@OldName", dsdheader.Name).Comparator());
                                    }
                                    else
                                        command.CommandText = ReplaceParameters("DELETE FROM DSDHeader WHERE Name@Name", new HHSParameter("@Name", dsdheader.Name).Comparator());
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception ex) {
                                    throw ex;
                                }
                                finally {
                                    command.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        ReportException("SetupDB site modernization", ex);
                    }
                    finally {
                        conn2.Close();
                    }
                }
            }
            // Compaction here passes DroppingTable as true, so it goes ahead even when free space
            // is below the usual limit.
            if (TableDropped)
                CompactDB(false, true);
        }

        /// <summary>
        /// Returns the ID value of the main file's invHeader row with siteno '0'. It creates or
        /// extends that table as needed first. Site files always return 4.
        /// </summary>
        private int CurrentVersionNumber()
        {
            // this file should never exist in a subdb
            if (siteNo < 1) {
                using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                    conn.Open();
                    try {
                        // A new invHeader starts with ID 4. SetUpDB then reads 4 and does no
                        // upgrade compact for a fresh file.
                        if (!TableExists(conn, "invHeader")) {    // 2nd visit, create new table
                            ExecuteNonQuery(conn, "CREATE TABLE invHeader (ID int not null, filename nvarchar(250), "
                                    + "sDept float, eDept float, siteno nvarchar(20), ItemGroupID nvarchar(16"
                                    + "), useItemGroupID int, fetched int)");
                            // Inserts the single row with siteno '0' that the version query below
                            // reads.
                            ExecuteNonQuery(conn, "INSERT INTO invHeader (ID, filename, sDept, eDept, siteno, ItemGroupID, useItemGroupID, fetched) "
                                    + "VALUES (" + 4.ToString() + ", '', 0, 0, '0', '', 0, 0)");
                        }
                        else {
                            if (!ColumnExists(conn, "invHeader", "ItemGroupID")) {    // 2nd visit, x.4 update
                                ExecuteNonQuery(conn, "ALTER TABLE invHeader ADD ItemGroupID nvarchar(16)");
                                ExecuteNonQuery(conn, "UPDATE invHeader SET ItemGroupID = ''");
                            }

                            if (!ColumnExists(conn, "invHeader", "useItemGroupID")) {    // 2nd visit x.4 update
                                ExecuteNonQuery(conn, "ALTER TABLE invHeader ADD useItemGroupID int");
                                ExecuteNonQuery(conn, "UPDATE invHeader SET useItemGroupID = 0");
                            }

                            // Rows that existed before this column was added are marked as fetched
                            // (1). The other added columns default to '' and 0.
                            if (!ColumnExists(conn, "invHeader", "fetched")) { //in previous versions, sites were always assumed to be fetched
                                ExecuteNonQuery(conn, "ALTER TABLE invHeader ADD fetched int");
                                ExecuteNonQuery(conn, "UPDATE invHeader SET fetched = 1");
                            }
                        }

                        // If there is no row with siteno '0', or ID is null, this cast fails, and
                        // the failure is reported and rethrown.
                        return (int)ExecuteScalar(conn, "SELECT ID FROM invHeader WHERE siteno='0'");
                    }
                    catch (Exception ex) {
                        ReportException("CurrentVersionNumber", ex);
                    }
                    finally {
                        conn.Close();
                    }
                }
            }
            // Reached only by site files, because errors in the main-file branch are rethrown by
            // ReportException.
            return 4; //must be the current version
        }

        private void UpdateVersionNumber(int version)
        {
            // this file should never exist in a subdb
            if (siteNo < 1) {
                using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                    conn.Open();
                    try {
                        // The UPDATE has no WHERE clause, so every invHeader row gets the new ID,
                        // not only the row with siteno '0'.
                        ExecuteNonQuery(conn, "UPDATE invHeader SET ID=" + version);
                    }
                    catch (Exception ex) {
                        ReportException("UpdateVersionNumber", ex);
                    }
                    finally {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Empties the main file's inventory table and can leave one placeholder row. Called on a
        /// site file, it logs the error and throws, and nothing is changed.
        /// </summary>
        public void RecreateMainInventoryTable(int storeSiteNo)
        {
            if (siteNo != 0) {
                ReportException("RecreateMainInventoryTable", new Exception("Attempted to recreate the main inventory table in a site database."));
                return;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    RecreateInventoryTable(conn, true);
                    // The placeholder row carries the store's site number as its ID. SetUpDB keeps
                    // a main inventory table that has at most one row, so this placeholder
                    // survives setup.
                    if (storeSiteNo > 0) { //need a place holder for the table
                        ExecuteNonQuery(conn, "INSERT INTO inventory (id, pksize, Description, vendor_id, UnitCost, UnitList, Qty, UPC, dept, subdept, upc_pack_size, vendor_item) "
                                + "VALUES('" + storeSiteNo +"',1,'','',0,0,0,'',0,0,1,'')");
                    }
                }
                catch (Exception ex) {
                    ReportException("RecreateMainInventoryTable", ex);
                }
                finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Creates an index on UPC. CREATE INDEX fails if idx_UPC already exists, so this follows a
        /// fresh RecreateInventoryTable.
        /// </summary>
        protected void IndexInventoryTable(SqlCeConnection conn)
        {
            ExecuteNonQuery(conn, "CREATE INDEX idx_UPC on inventory (UPC)");
        }
        /// <summary>
        /// With bRecreate the table is dropped first, if present. Without it, the caller must
        /// already know that the table is absent.
        /// </summary>
        protected void RecreateInventoryTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "inventory"))
                    ExecuteNonQuery(conn, "DROP TABLE inventory");
            }
            // The widths here are the limits that SetUpSiteQueryInsertCommand checks: ID, UPC and
            // crv_id 19, Description 35 and vendor_id 10.
            ExecuteNonQuery(conn, "CREATE TABLE inventory (ID NVARCHAR("+ 19 +") NOT NULL, pksize INT, Description NVARCHAR(35),"
                            +" vendor_id NVARCHAR("+ 10 +"), UnitCost FLOAT, UnitList FLOAT, Qty FLOAT, UPC NVARCHAR("+ 19 +"),"
                            +" dept INT, subdept INT, upc_pack_size INT, vendor_item NVARCHAR("+ 12 +"), crv_id NVARCHAR("+ 19 +"))");
        }

        /// <summary>
        /// Used by SaveItemGroupsData to empty the table by dropping and recreating it. The widths
        /// 28 and 35 match that method's checks.
        /// </summary>
        protected void RecreateItemGroupsTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "itemgroups"))
                    ExecuteNonQuery(conn, "DROP TABLE itemgroups");
            }
            ExecuteNonQuery(conn, "CREATE TABLE itemgroups (item_group_id nvarchar(" + 28 + "), name nvarchar(" + 35 + "))");
        }

        /// <summary>
        /// The widths 10 and 50 are the limits SaveVendorData enforces before inserting.
        /// </summary>
        protected void RecreateVendorsTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "vendors"))
                    ExecuteNonQuery(conn, "DROP TABLE vendors");
            }
            ExecuteNonQuery(conn, "CREATE TABLE vendors (vendor_id nvarchar(" + 10 + "), name nvarchar(" + 50 + "))");
        }

        /// <summary>
        /// The name width of 25 matches the check in SaveDepartmentsData. account_id is text here,
        /// while the save check converts it to a number.
        /// </summary>
        protected void RecreateDepartmentsTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "departments"))
                    ExecuteNonQuery(conn, "DROP TABLE departments");
            }
            ExecuteNonQuery(conn, "CREATE TABLE departments (account_id nvarchar(" + 16 + "), name nvarchar(" + 25 + "))");
        }

        /// <summary>
        /// Unlike departments, account_id and id are integers here. The name width of 25 matches
        /// SaveSubdepartmentsData.
        /// </summary>
        protected void RecreateSubdepartmentsTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "subdepartments"))
                    ExecuteNonQuery(conn, "DROP TABLE subdepartments");
            }
            ExecuteNonQuery(conn, "CREATE TABLE subdepartments (account_id int, id int, name nvarchar(" + 25.ToString() + "))");
        }

        /// <summary>
        /// use_on_items is an integer that GetSortedExpenses reads through use_on_items_bool to
        /// filter expenses.
        /// </summary>
        protected void RecreateExpensesTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "expenses"))
                    ExecuteNonQuery(conn, "DROP TABLE expenses");
            }
            ExecuteNonQuery(conn, "CREATE TABLE expenses (account_id nvarchar(" + 16.ToString() + "), name nvarchar(" + 25.ToString() + "), use_on_items int)");
        }

        /// <summary>
        /// The widths 19 and 35 match the limits for ItemID and Name in SaveRedemptionsData.
        /// </summary>
        protected void RecreateRedemptionsTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "Redemptions"))
                    ExecuteNonQuery(conn, "DROP TABLE Redemptions");
            }
            ExecuteNonQuery(conn, "CREATE TABLE Redemptions (RedemptionID nvarchar(" + 19.ToString() + "), Name nvarchar(" + 35.ToString() + "), "
                    +"ItemID nvarchar(" + 19.ToString() + "), Amount float, Department int, Subdepartment int)");
        }
        /// <summary>
        /// These widths match the checks in SetUpVendorItemInsertCommand: VendorID 10, VendorItemID
        /// and ItemID 19.
        /// </summary>
        protected void RecreateVendorItemsTable(SqlCeConnection conn, bool bRecreate)
        {
            if (bRecreate) {
                if (TableExists(conn, "VendorItems"))
                    ExecuteNonQuery(conn, "DROP TABLE VendorItems");
            }
            ExecuteNonQuery(conn, "CREATE TABLE VendorItems (VendorID nvarchar(" + 10 + "), VendorItemID nvarchar(" + 19.ToString() + "),"
                    + " ItemID nvarchar(" + 19.ToString() + ") not null, PackSize int)");
        }


        //For Work Tables
        private List<int> GetWorkTableSiteNumbers()
        {
            // Lists the distinct positive site numbers in this file's workTables. SetUpDB uses the
            // list to find which site files the main-file tables belong to.
            List<int> sitenums = new List<int>();
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    DataSet dataset = ExecuteQuery(conn, "SELECT DISTINCT siteNo FROM workTables WHERE siteNo > 0");
                    if (dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0) {
                        foreach (DataRow row in dataset.Tables[0].Rows) {
                            // siteNo is an int column, so the value unboxes directly. The query
                            // already excludes rows where siteNo is 0 or below.
                            sitenums.Add((int)row["siteNo"]);
                        }
                    }
                }
                catch (Exception ex) {
                    ReportException("GetWorkTableSiteNumbers", ex);
                }
                finally {
                    conn.Close();
                }
            }
            return sitenums;
        }

        /// <summary>
        /// Unlike most wrappers, this one logs errors without rethrowing and returns an empty list.
        /// SetUpDB's migration loop then simply does nothing for that site.
        /// </summary>
        public List<Models.WorkTableEntry> GetWorkTableEntries(int sitenum)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return GetWorkTableEntries(conn, sitenum);
                }
                catch (Exception ex) {
                    ReportException("GetWorkTableEntries", ex, true);
                    return new List<Models.WorkTableEntry>();
                }
                finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// A sitenum of 0 or below returns every entry. The model parses the string fields it is
        /// given, such as siteNoString and totalAmtString.
        /// </summary>
        protected List<Models.WorkTableEntry> GetWorkTableEntries(SqlCeConnection conn, int sitenum)
        {
            List<Models.WorkTableEntry> list = new List<Models.WorkTableEntry>();
            DataSet dataset = ExecuteQuery(conn, "SELECT * FROM workTables" + (sitenum > 0 ? " WHERE siteNo=" + sitenum : ""));
            if (dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0) {
                Models.WorkTableEntry wentry;
                foreach (DataRow row in dataset.Tables[0].Rows) {
                    wentry = new Models.WorkTableEntry();
                    wentry.Name = row["Name"].ToString();
                    wentry.siteNoString = row["siteNo"].ToString();
                    wentry.fileTypeString = row["fileType"].ToString();
                    wentry.totalItemsString = row["totalItems"].ToString();
                    wentry.totalAmtString = row["totalAmt"].ToString();
                    wentry.fileDate = row["fileDate"].ToString();
                    list.Add(wentry);
                }
            }
            return list;
        }

        /// <summary>
        /// Counts DSD entries against every other record type. Anything that is not DSD is matched
        /// with the INV prefix.
        /// </summary>
        public int CountWorkTableEntries(HHSConsts.RecordTypes rectype)
        {
            ExceptionLoggingService.Instance.Coverage("SQLCEHHSDBUtils.CountWorkTableEntries");
            // The value is not a comparator, so it is written as a quoted literal, for example
            // WHERE fileType LIKE 'DSD%'.
            string q = ReplaceParameters("SELECT COUNT(*) FROM workTables WHERE fileType LIKE @fileType", new HHSParameter("@fileType", (rectype == HHSConsts.RecordTypes.DSD ? "DSD%" : "INV%")));
            return (int) ExecuteScalar(q);
        }
        
        /// <summary>
        /// Finds the entry by Name, site number and type prefix, and fills the other fields of
        /// wentry from the first matching row. It returns true when one was found.
        /// </summary>
        protected bool FindWorkTableEntry(SqlCeConnection conn, Models.WorkTableEntry wentry)
        {
            DataSet dataset = ExecuteQuery(conn, ReplaceParameters("SELECT * FROM workTables WHERE fileType LIKE @fileType AND Name@Name AND siteNo@siteNo",
                    new HHSParameter("@fileType", (wentry.fileType == HHSConsts.RecordTypes.DSD ? "DSD%" : "INV%")),
                    new HHSParameter("@Name", wentry.Name).Comparator(), new HHSParameter("@siteNo", wentry.siteNo).Comparator()));

            if (dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0) {
                // Only the first row is used if several match. Name and siteNo are left as the
                // caller set them.
                DataRow row = dataset.Tables[0].Rows[0];
                wentry.fileTypeString = row["fileType"].ToString();
                wentry.totalItemsString = row["totalItems"].ToString();
                wentry.totalAmtString = row["totalAmt"].ToString();
                wentry.fileDate = row["fileDate"].ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one workTables row with every value as literal SQL. Errors go to the caller
        /// unlogged.
        /// </summary>
        protected void InsertWorkTableEntry(SqlCeConnection conn, Models.WorkTableEntry wentry)
        {
            string sql = "INSERT INTO workTables (Name, fileType, totalItems, totalAmt, siteNo, fileDate) VALUES (@Name, @fileType, @totalItems, @totalAmt, @siteNo, @fileDate)";
            SqlCeCommand command = conn.CreateCommand();
            try {
                command.CommandText = ReplaceParameters(sql,
                        new HHSParameter("@Name", wentry.Name),
                        new HHSParameter("@fileType", wentry.fileTypeString),
                        new HHSParameter("@totalItems", wentry.totalItems),
                        new HHSParameter("@totalAmt", wentry.totalAmt),
                        new HHSParameter("@siteNo", wentry.siteNo),
                        new HHSParameter("@fileDate", wentry.fileDate));
                command.ExecuteNonQuery();
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                command.Dispose();
            }
        }

        /// <summary>
        /// Updates the entry through the persistent connection or through its own connection.
        /// Errors are logged and rethrown.
        /// </summary>
        public void UpdateWorkTableEntry(Models.WorkTableEntry wentry)
        {
            if (UsePersistentConnection) {
                try {
                    UpdateWorkTableEntry(this.PersistentConnection, wentry);
                }
                catch (Exception ex) {
                    ReportException("UpdateWorkTableEntry", ex);
                }
                return;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    UpdateWorkTableEntry(conn, wentry);
                }
                catch (Exception ex) {
                    ReportException("UpdateWorkTableEntry", ex);
                }
                finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The row is matched by Name, current fileType and siteNo, and its type is then set to
        /// overrideFileTypeString. Calling it with the same string in both keeps the type
        /// unchanged.
        /// </summary>
        protected void UpdateWorkTableEntry(SqlCeConnection conn, Models.WorkTableEntry wentry)
        {
            // Because the names are sorted by length, "@overrideFileType" is written before
            // "@fileType", so the shorter name cannot match inside the longer one.
            string sql = "UPDATE workTables SET fileType=@overrideFileType, totalItems=@totalItems, totalAmt=@totalAmt, fileDate=@fileDate WHERE Name@Name AND fileType@fileType AND siteNo@siteNo";
            SqlCeCommand command = conn.CreateCommand();
            try {
                command.CommandText = ReplaceParameters(sql,
                        new HHSParameter("@Name", wentry.Name).Comparator(),
                        new HHSParameter("@fileType", wentry.fileTypeString).Comparator(),
                        new HHSParameter("@overrideFileType", wentry.overrideFileTypeString),
                        new HHSParameter("@totalItems", wentry.totalItems),
                        new HHSParameter("@totalAmt", wentry.totalAmt),
                        new HHSParameter("@siteNo", wentry.siteNo).Comparator(),
                        new HHSParameter("@fileDate", wentry.fileDate));
                command.ExecuteNonQuery();
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                command.Dispose();
            }
        }

        /// <summary>
        /// Removes the entry and, in a site file, drops its data table. It compacts afterwards only
        /// when a table was actually dropped.
        /// </summary>
        public void DeleteWorkTable(Models.WorkTableEntry wentry)
        {
            bool bCompact = false;
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    bCompact = DeleteWorkTable(conn, wentry);
                }
                catch (Exception ex) {
                    ReportException("DeleteWorkTable", ex);
                }
                finally {
                    conn.Close();
                }
            }
            // bCompact is true only when the site branch of DeleteWorkTable completed. Main-file
            // deletions and failed ones skip compaction.
            if (bCompact)
                CompactDB(false, true);
        }

        /// <summary>
        /// Always deletes the workTables row. Only site files go on to delete the DSD header and
        /// drop the data table, and only they return true.
        /// </summary>
        protected bool DeleteWorkTable(SqlCeConnection conn, Models.WorkTableEntry wentry) {

            ExceptionLoggingService.Instance.BeginAction("DeleteWorkTable");
            string sql = "DELETE FROM workTables WHERE Name@Name AND fileType@fileType AND siteNo@siteNo";
            sql = ReplaceParameters(sql,
                    new HHSParameter("@Name", wentry.Name).Comparator(),
                    new HHSParameter("@fileType", wentry.fileTypeString).Comparator(),
                    new HHSParameter("@siteNo", wentry.siteNo).Comparator());
            try {
                ExecuteNonQuery(conn, sql);
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN,
                        "Deleted work table entry name='" + wentry.Name + "' fileType=" + wentry.fileType + " siteNo=" + wentry.siteNoString);
                // Main-file entries have no data table of their own in that file, so there is
                // nothing to drop there.
                if (siteNo > 0) {
                    if (wentry.fileType == HHSConsts.RecordTypes.DSD)
                        DeleteDSDHeader(conn, wentry.DSDHeaderName);
                    // DROP TABLE fails if the table is absent. The exception goes to the caller
                    // after EndAction runs in finally.
                    ExecuteNonQuery(conn, "DROP TABLE \"" + wentry.TableName + "\"");
                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, "Dropped table name=" + wentry.TableName);
                    return true;
                }
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                ExceptionLoggingService.Instance.EndAction("DeleteWorkTable");
            }
            return false;
        }

        /// <summary>
        /// Uses its own connection. It returns the number of matching header rows, 0 when there are
        /// none, and logs and rethrows on error.
        /// </summary>
        protected int FindDSDHeader(Models.DSDHeaderModel dsdHeader)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    return FindDSDHeader(conn, dsdHeader);
                }
                catch (Exception ex) {
                    ReportException("FindDSDHeader", ex);
                }
                finally {
                    conn.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// Looks the header up by LegacyName when the model is marked legacy, and by Name
        /// otherwise. It copies the stored fields into the model and returns how many rows matched.
        /// </summary>
        protected int FindDSDHeader(SqlCeConnection conn, Models.DSDHeaderModel dsdHeader)
        {
            DataSet dataset = ExecuteQuery(conn, ReplaceParameters("SELECT * FROM DSDHeader WHERE Name@Name",
                    new HHSParameter("@Name", dsdHeader.legacy ? dsdHeader.LegacyName : dsdHeader.Name).Comparator()));

            if (dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0) {
                int rowcount = dataset.Tables[0].Rows.Count;
                // With several rows for one name, the last row returned supplies the fields, and
                // the return value still counts them all.
                DataRow firstrow = dataset.Tables[0].Rows[rowcount - 1]; //if multiple entries are found for this dsdheader, use the last one in all cases
                dsdHeader.vendorAmtString = firstrow["vendorAmt"].ToString();
                dsdHeader.vendorId = firstrow["vendorId"].ToString();
                dsdHeader.changeListString = firstrow["changeList"].ToString();
                dsdHeader.trackRedemString = firstrow["trackRedem"].ToString();
                dsdHeader.deliveryDate = firstrow["deliveryDate"].ToString();
                return rowcount;
            }
            return 0;
        }

        /// <summary>
        /// Reads every DSD header in the file and builds each model as non-legacy from its stored
        /// Name. It is used to find and clean up orphaned headers.
        /// </summary>
        protected List<Models.DSDHeaderModel> GetDSDHeaderEntries(SqlCeConnection conn)
        {
            List<Models.DSDHeaderModel> list = new List<Models.DSDHeaderModel>();
            DataSet dataset = ExecuteQuery(conn, "SELECT * FROM DSDHeader");
            if (dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0) {
                Models.DSDHeaderModel dsdHeader;
                foreach (DataRow row in dataset.Tables[0].Rows) {
                    dsdHeader = new Models.DSDHeaderModel(row["Name"].ToString(), false);
                    dsdHeader.vendorAmtString = row["vendorAmt"].ToString();
                    dsdHeader.vendorId = row["vendorId"].ToString();
                    dsdHeader.changeListString = row["changeList"].ToString();
                    dsdHeader.trackRedemString = row["trackRedem"].ToString();
                    dsdHeader.deliveryDate = row["deliveryDate"].ToString();
                    list.Add(dsdHeader);
                }
            }
            return list;
        }

        /// <summary>
        /// Inserts the header through the persistent connection or through its own connection.
        /// Errors are logged and rethrown.
        /// </summary>
        protected void InsertDSDHeader(Models.DSDHeaderModel dsdHeader, bool bReplace)
        {
            if (UsePersistentConnection) {
                try {
                    InsertDSDHeader(this.PersistentConnection, dsdHeader, bReplace);
                }
                catch (Exception ex) {
                    ReportException("InsertDSDHeader", ex);
                }
                return;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    InsertDSDHeader(conn, dsdHeader, bReplace);
                }
                catch (Exception ex) {
                    ReportException("InsertDSDHeader", ex);
                }
                finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// With bReplace true, the header becomes the only row under its name. Without it, the
        /// insert adds a row even when that name already has one, and FindDSDHeader then reads the
        /// last row.
        /// </summary>
        protected void InsertDSDHeader(SqlCeConnection conn, Models.DSDHeaderModel dsdHeader, bool bReplace)
        {
            ExceptionLoggingService.Instance.BeginAction("InsertDSDHeader" + (bReplace ? " replace" : "")
                    + ">'" + dsdHeader.Name + "' vamt=" + dsdHeader.vendorAmtString + " vid='" + dsdHeader.vendorId + "' chglist=" 
                    + dsdHeader.changeList + " trackRedem=" + dsdHeader.trackRedem + " deliveryDate=" + dsdHeader.deliveryDate);
            try {
                // A legacy header is also removed under its legacy name, so the old row and the
                // new one do not both remain after migration.
                if (bReplace) {
                    DeleteDSDHeader(conn, dsdHeader.Name);
                    if (dsdHeader.legacy)
                        ExecuteNonQuery(conn, ReplaceParameters("DELETE FROM DSDHeader WHERE Name@Name",
                                new HHSParameter("@Name", dsdHeader.LegacyName).Comparator()));
                }
                ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO DSDHeader (Name,vendorAmt,vendorId,changeList,trackRedem,deliveryDate) VALUES(@Name,@vendorAmt,@vendorId,@changeList,@trackRedem,@deliveryDate)",
                        new HHSParameter("@Name", dsdHeader.Name),
                        new HHSParameter("@vendorAmt", dsdHeader.vendorAmt),
                        new HHSParameter("@vendorId", dsdHeader.vendorId),
                        new HHSParameter("@changeList", dsdHeader.changeList),
                        new HHSParameter("@trackRedem", dsdHeader.trackRedem),
                        new HHSParameter("@deliveryDate", dsdHeader.deliveryDate)));
                ExceptionLoggingService.Instance.EndAction("InsertDSDHeader");
            }
            catch (Exception ex) {
                // The action is closed with an "error" label before the exception goes to the
                // caller, so each BeginAction gets its matching EndAction.
                ExceptionLoggingService.Instance.EndAction("InsertDSDHeader error");
                throw ex;
            }
        }

        /// <summary>
        /// Deletes every header row with this exact name. A null name deletes the rows where Name
        /// IS NULL.
        /// </summary>
        protected void DeleteDSDHeader(SqlCeConnection conn, string name)
        {
            ExecuteNonQuery(conn, ReplaceParameters("DELETE FROM DSDHeader WHERE Name@Name", new HHSParameter("@Name", name).Comparator()));
        }

        /// <summary>
        /// Asks the schema views whether the table exists. Table names are compared as literal text
        /// with single quotes doubled, and a null name is searched as ''.
        /// </summary>
        protected static bool CheckTableExists(SqlCeConnection conn, string tableName)
        {
            string q = "SELECT COUNT(TABLE_NAME) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='" + (tableName ?? "").Replace("'", "''") + "'";
            return ((int)ExecuteScalar(conn, q) > 0);
        }

        /// <summary>
        /// Returns false without querying when the database file is absent. Query errors are logged
        /// as write-only and also give false.
        /// </summary>
        protected bool TableExists(SqlCeConnection conn, string tableName)
        {
            try {
                // SetUpDB can call this just after creating a file, so the file check comes first
                // and avoids opening a missing database.
                if (!File.Exists(DbPath))
                    return false;
                return CheckTableExists(conn, tableName);
            }
            catch (Exception ex) {
                ReportException("TableExists " + tableName, ex, true);
                return false;
            }
        }

        /// <summary>
        /// Opens its own connection. Failures to open are logged and rethrown, while failures of
        /// the check itself come back as false.
        /// </summary>
        protected bool TableExists(string tableName)
        {
            try {
                using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                    conn.Open();
                    try {
                        return TableExists(conn, tableName);
                    }
                    catch (Exception ex) {
                        ReportException("TableExists " + tableName, ex, true);
                    }
                    finally {
                        conn.Close();
                    }

                    return false;
                }
            }
            catch (SqlCeException ex) {
                // Only SqlCeException is caught here, so other exceptions from opening pass
                // through without being logged.
                ReportException("TableExists error opening connection", ex, true);
                throw ex;
            }
        }

        /// <summary>
        /// Same schema lookup as CheckTableExists, but it matches the table and the column
        /// together.
        /// </summary>
        protected static bool CheckColumnExists(SqlCeConnection conn, string tableName, string columnName)
        {
            string q = "SELECT COUNT(COLUMN_NAME) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='" + (tableName ?? "").Replace("'", "''")
                    + "' AND COLUMN_NAME='" + (columnName ?? "").Replace("'", "''") + "'";
            return ((int)ExecuteScalar(conn, q) > 0);
        }

        /// <summary>
        /// An error is logged and returns false. In SetUpDB the caller would then try the ALTER
        /// TABLE, which fails with its own error if the column is there.
        /// </summary>
        protected bool ColumnExists(SqlCeConnection conn, string tableName, string columnName)
        {
            try {
                return CheckColumnExists(conn, tableName, columnName);
            }
            catch (Exception ex) {
                ReportException("ColumnExists " + tableName + "." + columnName, ex, true);
                return false;
            }
        }

        // retrieval methods
        public Models.VendorItemModel FindVendorItem(string VendorItemID, string VendorID)
        {
            // Tries the vendor's own row first. If none is found, it tries any vendor's row with
            // that vendor item ID.
            DataSet ds = null;

            // An empty VendorID skips the vendor-specific query and goes straight to the lookup by
            // item ID only.
            if (!string.IsNullOrEmpty(VendorID)) {
                ds = ExecuteQuery(ReplaceParameters("SELECT * FROM VendorItems WHERE VendorItemID@VendorItemID AND VendorID@VendorID",
                        new HHSParameter("@VendorItemID", VendorItemID).Comparator(), new HHSParameter("@VendorID", VendorID).Comparator()));
            }
            
            // The fallback also runs when the first query found nothing, so an item is still found
            // if it was filed under another vendor.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                ds = ExecuteQuery(ReplaceParameters("SELECT * FROM VendorItems WHERE VendorItemID@VendorItemID",
                        new HHSParameter("@VendorItemID", VendorItemID).Comparator()));

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                Models.VendorItemModel vitem = new Models.VendorItemModel();
                // Only the first row is used. PackSizeStr lets the model parse the pack size from
                // its text form.
                DataRow row = ds.Tables[0].Rows[0];
                vitem.VendorID = row["VendorID"].ToString();
                vitem.VendorItemID = row["VendorItemID"].ToString();
                vitem.ItemID = row["ItemID"].ToString();
                vitem.PackSizeStr = row["PackSize"].ToString();
                return vitem;
            }
            return null;
        }

        /// <summary>
        /// Built once from GetVendors and then reused. A blank entry keyed "" sits first, so a list
        /// built from it starts with an empty choice.
        /// </summary>
        public SortedList<string, Models.VendorModel> GetSortedVendors()
        {
            if (CachedVendorNamesDictionary == null) {
                List<Models.VendorModel> list = GetVendors();
                CachedVendorNamesDictionary = new SortedList<string, Models.VendorModel>();
                // Adding a vendor_id that is already present makes SortedList.Add throw.
                // SaveVendorData rejects empty IDs, so no stored vendor can collide with this
                // blank key.
                CachedVendorNamesDictionary.Add("", new Models.VendorModel { name="", vendor_id="" });
                foreach (Models.VendorModel vmodel in list)
                    CachedVendorNamesDictionary.Add(vmodel.vendor_id, vmodel);
            }
            return CachedVendorNamesDictionary;
        }

        /// <summary>
        /// Queries the table only when the cache is null. After SaveVendorData the cache holds the
        /// saved entries, and no query runs.
        /// </summary>
        public List<Models.VendorModel> GetVendors()
        {
            if (CachedVendors == null) {
                CachedVendors = new List<Models.VendorModel>();
                DataSet ds = ExecuteQuery("SELECT * FROM vendors");
                if (ds != null && ds.Tables.Count > 0) {
                    Models.VendorModel item;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        item = new Models.VendorModel();
                        item.vendor_id = row["vendor_id"].ToString();
                        item.name = row["name"].ToString();
                        CachedVendors.Add(item);
                    }
                }
            }
            return CachedVendors;
        }

        //
        // saving methods
        //
        public bool SaveVendorData(Models.JsonVendors vendors)
        {
            // Replaces the whole vendors table with the accepted entries and the cache with the
            // same list. It returns false on error or when the final Progress call reports false.
            // It does not use a transaction.
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    int progressWeight = 0;
                    // The cache is reset before the loop and grows as rows are inserted. If a
                    // failure happens midway, the cache holds only the entries saved so far.
                    CachedVendors = new List<Models.VendorModel>();
                    CachedVendorNamesDictionary = null;

                    DBInstance.ProgressRecordCount(vendors.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    ExecuteNonQuery(conn, "DELETE FROM vendors");
                    for (int i = 0; i < vendors.EntryCount; i++) {
                        Models.VendorModel vmodel = vendors.GetEntry(i, false);
                        // The shared connection is closed and reopened at i = 99, 199, 299 and so
                        // on, before that entry is handled.
                        if (i % 100 == 99) {
                            conn.Close();
                            conn.Open();
                        }
                        // Entries that break the column widths are skipped without notice, but
                        // they still count toward progress. For example, an 11-character vendor_id
                        // is dropped.
                        if (!string.IsNullOrEmpty(vmodel.vendor_id) && vmodel.vendor_id.Length <= 10 && vmodel.name_non_null.Length <= 50) { //guard against broken data somehow getting in the table
                            CachedVendors.Add(vmodel);
                            ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO vendors (vendor_id,name) VALUES (@vendor_id,@name)",
                                    new HHSParameter("@vendor_id", vmodel.vendor_id),
                                    new HHSParameter("@name", vmodel.name)));
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    // The table and cache already hold the new data at this point. A false result
                    // only changes the return value and skips ProgressDone.
                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();

                }
                catch (Exception ex) {
                    ReportException("SaveVendorData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    return false;
                }
                finally {
                    conn.Close();

                    vendors.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the entry against the VendorItems column widths and a pack size from 1 to 32767.
        /// It then loads the values into the reused command and returns false for entries that
        /// fail.
        /// </summary>
        private bool SetUpVendorItemInsertCommand(bool bFirst, SqlCeCommand cmd, Models.VendorItemModel vitem)
        {
            string item_id = vitem.ItemID;
            string vendor_id = vitem.VendorID;
            string vendor_item_id = vitem.VendorItemID;

            // The failure log records the ItemID, pack size and VendorID, even though the message
            // labels them VendorID.
            if (string.IsNullOrEmpty(item_id) || item_id.Length > 19
                    || string.IsNullOrEmpty(vendor_id) || vendor_id.Length > 10
                    || string.IsNullOrEmpty(vendor_item_id) || vendor_item_id.Length > 19
                    || vitem.PackSize < 1 || vitem.PackSize > 32767) {
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, "SetUpVendorItemInsertCommand bad item, VendorID=>'"
                        + item_id + "@" + vitem.PackSize + "' '" + vendor_id + "'");
                return false;
            }
            // The first valid entry sets the positional SQL, adds four parameters in column order
            // and prepares the command. Later entries only change the parameter values by index.
            if (bFirst) {
                cmd.CommandText = "INSERT INTO VendorItems (VendorID,VendorItemID,ItemID,PackSize) VALUES (?,?,?,?)";
                cmd.Parameters.Add("@VendorID", vendor_id);
                cmd.Parameters.Add("@VendorItemID", vendor_item_id);
                cmd.Parameters.Add("@ItemID", item_id);
                cmd.Parameters.Add("@PackSize", vitem.PackSizeStr);
                cmd.Prepare();
            }
            else {
                // These indexes follow the order in which the parameters were added: VendorID,
                // VendorItemID, ItemID, PackSize.
                cmd.Parameters[0].Value = vendor_id;
                cmd.Parameters[1].Value = vendor_item_id;
                cmd.Parameters[2].Value = item_id;
                cmd.Parameters[3].Value = vitem.PackSizeStr;
            }
            return true;
        }

        /// <summary>
        /// Reloads the whole VendorItems table through one prepared command, inside a transaction
        /// when RoomForTransaction allows it for this entry count.
        /// </summary>
        public bool SaveVendorItemsData(Models.JsonVendorItems vendoritems)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                // The second argument is passed along with the entry count. Whether a transaction
                // is used depends only on what RoomForTransaction returns.
                bool transacted = HHSUtils.RoomForTransaction(vendoritems.EntryCount, 150);  
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.INFO, "SQLCEWorkTable.SaveVendorItemsData DoTrans=" + transacted);
                conn.Open();
                SqlCeCommand cmd = conn.CreateCommand();
                // The transaction is attached to the reused command, so every prepared insert runs
                // in it. The DELETE below runs through a separate command created by
                // ExecuteNonQuery.
                if (transacted)
                    cmd.Transaction = conn.BeginTransaction();                
                try {
                    int progressWeight = 0;
                    DBInstance.ProgressRecordCount(vendoritems.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    bool bFirst = true;

                    // Runs before the loop, so the table ends up holding only the rows inserted in
                    // this call.
                    ExecuteNonQuery(conn, "DELETE FROM VendorItems");
                    for (int i = 0; i < vendoritems.EntryCount; i++) {
                        Models.VendorItemModel vitem = vendoritems.GetEntry(i, true);
                        // bFirst stays true until the first insert succeeds, so entries skipped
                        // before then do not leave the command without its SQL and parameters.
                        if (SetUpVendorItemInsertCommand(bFirst, cmd, vitem)) {
                            cmd.ExecuteNonQuery();
                            bFirst = false;
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    // The transaction is committed before the progress check, so the rows stay
                    // saved even when the method then returns false.
                    if (transacted)
                        cmd.Transaction.Commit();

                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();
                }
                catch (Exception ex) {
                    ReportException("SaveVendorItemsData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    // Rollback errors are ignored, so the method still reports the original
                    // failure by returning false.
                    try {
                        if (transacted)
                            cmd.Transaction.Rollback();  
                    } catch { } // because IF the rollback throws an error, we want to ignore it, because it just means we finish the transaction, and that's what we want!
                    return false;
                }
                finally {
                    cmd.Dispose();
                    conn.Close();
                    vendoritems.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Keyed by the number parsed from account_id. Two departments with the same number make
        /// SortedList.Add throw.
        /// </summary>
        public SortedList<int, Models.DepartmentModel> GetSortedDepartments()
        {
            List<Models.DepartmentModel> list = GetDepartmentsData();
            SortedList<int, Models.DepartmentModel> sortedlist = new SortedList<int, Models.DepartmentModel>();
            foreach (Models.DepartmentModel item in list) {
                sortedlist.Add(item.account_id_int, item);
            }
            return sortedlist;
        }
        /// <summary>
        /// Keyed by the account_id text, so "5" and "05" are separate keys. A duplicate text key
        /// makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, Models.DepartmentModel> GetDepartmentDictionary()
        {
            List<Models.DepartmentModel> list = GetDepartmentsData();
            Dictionary<string, Models.DepartmentModel> deptdict = new Dictionary<string, Models.DepartmentModel>();
            foreach (Models.DepartmentModel item in list) {
                deptdict.Add(item.account_id, item);
            }
            return deptdict;
        }
        /// <summary>
        /// Loads every department once and keeps the list until SaveDepartmentsData replaces it.
        /// </summary>
        private List<Models.DepartmentModel> GetDepartmentsData()
        {
            if (CachedDepartments == null) {
                CachedDepartments = new List<Models.DepartmentModel>();
                DataSet ds = ExecuteQuery("SELECT * FROM departments");
                if (ds != null && ds.Tables.Count > 0) {
                    Models.DepartmentModel dept;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        dept = new Models.DepartmentModel();
                        dept.account_id = row["account_id"].ToString();
                        dept.name = row["name"].ToString();
                        CachedDepartments.Add(dept);
                    }
                }
            }
            return CachedDepartments;
        }

        /// <summary>
        /// Replaces the departments table and cache with the entries whose number and name fit the
        /// limits, closing and reopening the connection every 100 entries as SaveVendorData does.
        /// </summary>
        public bool SaveDepartmentsData(Models.JsonDepartments depts)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    int progressWeight = 0;
                    long dept_id;
                    CachedDepartments = new List<Models.DepartmentModel>();

                    DBInstance.ProgressRecordCount(depts.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    ExecuteNonQuery(conn, "DELETE FROM departments");
                    for (int i = 0; i < depts.EntryCount; i++) {
                        Models.DepartmentModel dept = depts.GetEntry(i, false);
                        // The account_id text is converted to a number only for the range check.
                        // The text form is what gets stored.
                        dept_id = HHSUtils2.TryConvertToInt64(dept.account_id);
                        if (i % 100 == 99) {
                            conn.Close();
                            conn.Open();
                        }
                        // Numbers from 2 to 32767 are kept. For example, "1", "0" and "40000" are
                        // all skipped, as is a name longer than 25 characters.
                        if (dept_id > 1 && dept_id <= 32767 && dept.name_non_null.Length <= 25) { //guard against broken data somehow getting in the table
                            CachedDepartments.Add(dept);
                            ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO departments (account_id,name) VALUES (@account_id,@name)",
                                    new HHSParameter("@account_id", dept.account_id),
                                    new HHSParameter("@name", dept.name)));
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();
                }
                catch (Exception ex) {
                    ReportException("SaveDepartmentsData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    return false;
                }
                finally {
                    conn.Close();
                    depts.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the cached list for that department itself, not a copy, so changes made by the
        /// caller show in later calls.
        /// </summary>
        public List<Models.SubdepartmentModel> GetDepartmentSubdepts(string dept)
        {
            List<Models.SubdepartmentModel> empty = new List<Models.SubdepartmentModel>();
            if (CachedSubDepartments == null)
                GetSubdepartmentsData();

            // Text that does not parse returns the empty list. A null string converts to 0, and no
            // list is stored under that key.
            int intdept = 0;
            try {
                intdept = System.Convert.ToInt32(dept);
            }
            catch {
                return empty;
            }
            if (!CachedSubdeptDictionary.ContainsKey(intdept))
                return empty;

            return CachedSubdeptDictionary[intdept];
        }
        
        /// <summary>
        /// Reads all subdepartments with one ordered query and splits the rows into per-department
        /// lists. The split relies on rows for the same department coming back together.
        /// </summary>
        private List<Models.SubdepartmentModel> GetSubdepartmentsData()
        {
            if (CachedSubDepartments == null) {
                CachedSubDepartments = new List<Models.SubdepartmentModel>();
                CachedSubdeptDictionary = new Dictionary<int, List<Models.SubdepartmentModel>>();

                // get them all in one query
                DataSet ds = ExecuteQuery("SELECT * FROM subdepartments ORDER BY account_id, id");
                // Relies on the ORDER BY: a new list is started each time account_id changes. For
                // rows (5,0), (5,1), (7,0), key 5 gets two entries and key 7 gets one.
                if (ds != null && ds.Tables.Count > 0) {
                    // Starting at -1 means the first row always starts a group. The empty list
                    // from before it is never stored, because -1 is not above 0.
                    int currentDept = -1;
                    List<Models.SubdepartmentModel> templist = new List<Models.SubdepartmentModel>();
                    Models.SubdepartmentModel subdept;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        subdept = new Models.SubdepartmentModel();
                        subdept.sAccountId = row["account_id"].ToString();
                        subdept.sId = row["id"].ToString();
                        subdept.name = row["name"].ToString();
                        CachedSubDepartments.Add(subdept);

                        // all done for this dept (if there were any)
                        if (subdept.account_id != currentDept) {
                            // Groups whose department number is 0 or below are never stored.
                            // SaveSubdepartmentsData only saves numbers above 1 anyway.
                            if (currentDept > 0)    // and if this isn't the first time through...
                                CachedSubdeptDictionary.Add(currentDept, templist);
                            templist = new List<Models.SubdepartmentModel>();
                            currentDept = subdept.account_id;
                        }
                        templist.Add(subdept);
                    }
                    // The last group is never followed by a change of department, so it is stored
                    // here after the loop.
                    if (currentDept > 0) // add the last entry
                        CachedSubdeptDictionary.Add(currentDept, templist);
                }
            }
            return CachedSubDepartments;
        }

        /// <summary>
        /// Replaces the subdepartments table with the valid entries and rebuilds both caches from
        /// the table when the save succeeds.
        /// </summary>
        public bool SaveSubdepartmentsData(Models.JsonSubdepartments subdepts)
        {
            // With the cache cleared, the next load rereads the table in its ORDER BY order and
            // rebuilds the dictionary as well.
            CachedSubDepartments = null; // to make sure we get re-loaded, so we match the order by in the query
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    int progressWeight = 0;

                    DBInstance.ProgressRecordCount(subdepts.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    ExecuteNonQuery(conn, "DELETE FROM subdepartments");
                    for (int i = 0; i < subdepts.EntryCount; i++) {
                        Models.SubdepartmentModel subdept = subdepts.GetEntry(i, true);
                        if (i % 100 == 99) {
                            conn.Close();
                            conn.Open();
                        }
                        // account_id must be from 2 to 32767, id from 0 to 99, and the name at
                        // most 25 characters. For example, subdepartment 100 of department 5 is
                        // skipped.
                        if (subdept.account_id > 1 && subdept.account_id <= 32767
                            && subdept.id >= 0 && subdept.id < 100
                            && subdept.name_non_null.Length <= 25) { //guard against broken data somehow getting in the table
                            ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO subdepartments (account_id,id,name) VALUES (@account_id,@id,@name)",
                                    new HHSParameter("@account_id", subdept.account_id),
                                    new HHSParameter("@id", subdept.id),
                                    new HHSParameter("@name", subdept.name)));
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();

                }
                catch (Exception ex) {
                    ReportException("SaveSubdepartmentsData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    return false;
                }
                finally {
                    conn.Close();
                    subdepts.CloseCache();
                }
            }
            // Runs only after a successful save. On the false-return paths the cache stays null
            // and reloads on the next read.
            GetSubdepartmentsData();
            return true;
        }

        /// <summary>
        /// Only expenses marked for use on items and with a number above 0 are included. A
        /// duplicate number makes SortedList.Add throw.
        /// </summary>
        public SortedList<int, Models.ExpenseModel> GetSortedExpenses()
        {
            List<Models.ExpenseModel> list = GetExpenseData();
            SortedList<int, Models.ExpenseModel> sortedlist = new SortedList<int, Models.ExpenseModel>();
            foreach (Models.ExpenseModel item in list) {
                if (item.use_on_items_bool == true && item.account_id_int > 0)   
                    sortedlist.Add(item.account_id_int, item);
            }
            return sortedlist;
        }
        /// <summary>
        /// Loads every expense once. use_on_items is passed as text for the model to parse.
        /// </summary>
        private List<Models.ExpenseModel> GetExpenseData()
        {
            if (CachedExpenses == null) {
                CachedExpenses = new List<Models.ExpenseModel>();
                DataSet ds = ExecuteQuery("SELECT * FROM expenses");
                if (ds != null && ds.Tables.Count > 0) {
                    Models.ExpenseModel expense;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        expense = new Models.ExpenseModel();
                        expense.account_id = row["account_id"].ToString();
                        expense.name = row["name"].ToString();
                        expense.use_on_items_str = row["use_on_items"].ToString();
                        CachedExpenses.Add(expense);
                    }
                }
            }
            return CachedExpenses;
        }

        /// <summary>
        /// Replaces the expenses table and cache with valid entries, with the same reconnect every
        /// 100 entries and the same progress handling as the other Save methods.
        /// </summary>
        public bool SaveExpensesData(Models.JsonExpenses expenses)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    int progressWeight = 0;
                    long acct_id;
                    CachedExpenses = new List<Models.ExpenseModel>();

                    DBInstance.ProgressRecordCount(expenses.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    ExecuteNonQuery(conn, "DELETE FROM expenses");
                    for (int i = 0; i < expenses.EntryCount; i++) {
                        Models.ExpenseModel expense = expenses.GetEntry(i, false);
                        acct_id = HHSUtils2.TryConvertToInt64(expense.account_id);
                        if (i % 100 == 99) {
                            conn.Close();
                            conn.Open();
                        }
                        // Numbers from 2 to 32767 are kept, the same range used for departments.
                        if (acct_id > 1 && acct_id <= 32767) { //guard against broken data somehow getting in the table
                            // A null or empty name is accepted and stored as NULL or ''. Only
                            // names longer than 25 characters are skipped.
                            if (string.IsNullOrEmpty(expense.name) || expense.name.Length <= 25) { // the name CAN be null in the json file
                                CachedExpenses.Add(expense);
                                ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO expenses (account_id,name,use_on_items) VALUES (@account_id,@name,@use_on_items)",
                                    new HHSParameter("@account_id", expense.account_id),
                                    new HHSParameter("@name", expense.name),
                                    new HHSParameter("@use_on_items", expense.use_on_items)));
                            }
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();

                }
                catch (Exception ex) {
                    ReportException("SaveExpensesData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    return false;
                }
                finally {
                    conn.Close();
                    expenses.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Built fresh on each call from the cached list, with a blank entry keyed "" first. A
        /// duplicate or empty item_group_id makes SortedList.Add throw.
        /// </summary>
        public SortedList<string, Models.ItemGroupModel> GetSortedItemGroups()
        {
            List<Models.ItemGroupModel> list = GetItemGroupData();
            SortedList<string, Models.ItemGroupModel> sortedlist = new SortedList<string,Models.ItemGroupModel>();
            sortedlist.Add("", new Models.ItemGroupModel { item_group_id="", name="" });
            // This shared static is reset and recomputed on each call as the longest
            // item_group_id, ignoring the blank entry. Every ItemGroupModel sees the value from
            // the latest call.
            Models.ItemGroupModel.max_id_len = 0;
            foreach (Models.ItemGroupModel item in list) {
                sortedlist.Add(item.item_group_id, item);
                if (item.item_group_id.Length > Models.ItemGroupModel.max_id_len)
                    Models.ItemGroupModel.max_id_len = item.item_group_id.Length;
            }
            return sortedlist;
        }
        /// <summary>
        /// Loads every item group once, and keeps the list until SaveItemGroupsData replaces it.
        /// </summary>
        private List<Models.ItemGroupModel> GetItemGroupData()
        {
            if (CachedItemGroups == null) {
                CachedItemGroups = new List<Models.ItemGroupModel>();
                DataSet ds = ExecuteQuery("SELECT * FROM itemgroups");
                if (ds != null && ds.Tables.Count > 0) {
                    Models.ItemGroupModel itemgroup;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        itemgroup = new Models.ItemGroupModel();
                        itemgroup.item_group_id = row["item_group_id"].ToString();
                        itemgroup.name = row["name"].ToString();
                        CachedItemGroups.Add(itemgroup);
                    }
                }
            }
            return CachedItemGroups;
        }

        /// <summary>
        /// Like the other Save methods, except that the table is dropped and recreated instead of
        /// emptied with DELETE.
        /// </summary>
        public bool SaveItemGroupsData(Models.JsonItemGroups itemGroups)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    int progressWeight = 0;
                    CachedItemGroups = new List<Models.ItemGroupModel>();

                    DBInstance.ProgressRecordCount(itemGroups.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    // Recreating also fixes the column widths to 28 and 35, which the check in the
                    // loop enforces.
                    RecreateItemGroupsTable(conn, true);
                    for (int i = 0; i < itemGroups.EntryCount; i++) {
                        Models.ItemGroupModel itemgroup = itemGroups.GetEntry(i, false);
                        if (i % 100 == 99) {
                            conn.Close();
                            conn.Open();
                        }
                        // Entries with an empty id, an id over 28 characters or a name over 35
                        // characters are skipped, but they still count toward progress.
                        if (!string.IsNullOrEmpty(itemgroup.item_group_id) && itemgroup.item_group_id.Length <= 28 
                                && itemgroup.name_non_null.Length <= 35) { //guard against broken data somehow getting in the table
                            CachedItemGroups.Add(itemgroup);
                            ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO itemgroups (item_group_id,name) VALUES (@item_group_id,@name)",
                                    new HHSParameter("@item_group_id", itemgroup.item_group_id),
                                    new HHSParameter("@name", itemgroup.name)));
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();

                }
                catch (Exception ex) {
                    ReportException("SaveItemGroupsData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    return false;
                }
                finally {
                    conn.Close();
                    itemGroups.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Built fresh on each call and keyed by the parsed RedemptionID. Two IDs that parse to the
        /// same number, such as "7" and "07", make SortedList.Add throw.
        /// </summary>
        public SortedList<int, Models.RedemptionModel> GetSortedRedemptions()
        {
            List<Models.RedemptionModel> list = GetRedemptionsData();
            SortedList<int, Models.RedemptionModel> sortedlist = new SortedList<int, Models.RedemptionModel>();
            // The shared static max_id_len is reset and recomputed on each call, so it reflects
            // the latest list.
            Models.RedemptionModel.max_id_len = 0;
            foreach (Models.RedemptionModel item in list) {
                if (item.RedemptionID.Length > Models.RedemptionModel.max_id_len)
                    Models.RedemptionModel.max_id_len = item.RedemptionID.Length;
                sortedlist.Add(item.RedemptionID_int, item);
            }
            return sortedlist;
        }
        /// <summary>
        /// Loads every redemption once. Amount, Department and Subdepartment go through their text
        /// setters for the model to parse.
        /// </summary>
        private List<Models.RedemptionModel> GetRedemptionsData()
        {
            if (CachedRedemptions == null) {
                CachedRedemptions = new List<Models.RedemptionModel>();
                DataSet ds = ExecuteQuery("SELECT * FROM Redemptions");
                if (ds != null && ds.Tables.Count > 0) {
                    Models.RedemptionModel redemption;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        redemption = new Models.RedemptionModel();
                        redemption.RedemptionID = row["RedemptionID"].ToString();
                        redemption.Name = row["Name"].ToString();
                        redemption.ItemID = row["ItemID"].ToString();
                        redemption.Amount_str = row["Amount"].ToString();
                        redemption.Department_str = row["Department"].ToString();
                        redemption.Subdepartment_str = row["Subdepartment"].ToString();
                        CachedRedemptions.Add(redemption);
                    }
                }
            }
            return CachedRedemptions;
        }

        /// <summary>
        /// Replaces the Redemptions table and cache with valid entries, reconnecting every 100
        /// entries, with the same progress and error handling as the other Save methods.
        /// </summary>
        public bool SaveRedemptionsData(Models.JsonRedemptions redemptions)
        {
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    int progressWeight = 0;
                    int tempVar;
                    CachedRedemptions = new List<Models.RedemptionModel>();

                    DBInstance.ProgressRecordCount(redemptions.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    ExecuteNonQuery(conn, "DELETE FROM Redemptions");
                    for (int i = 0; i < redemptions.EntryCount; i++) {
                        Models.RedemptionModel redemption = redemptions.GetEntry(i, false);
                        // The ID is converted only for the check that it is above 0. The text form
                        // is what gets stored.
                        tempVar = HHSUtils2.TryConvertToInt32(redemption.RedemptionID);
                        if (i % 100 == 99) {
                            conn.Close();
                            conn.Open();
                        }
                        // Name may be up to 35 characters and ItemID up to 19, matching the
                        // columns made by RecreateRedemptionsTable.
                        if (tempVar > 0 && redemption.Name_non_null.Length <= 35 
                                && redemption.ItemID_non_null.Length <= 19) { //guard against broken data somehow getting in the table
                            CachedRedemptions.Add(redemption);
                            ExecuteNonQuery(conn, ReplaceParameters("INSERT INTO Redemptions (RedemptionID,Name,ItemID,Amount,Department,Subdepartment) VALUES (@RedemptionID,@Name,@ItemID,@Amount,@Department,@Subdepartment)",
                                new HHSParameter("@RedemptionID", redemption.RedemptionID),
                                new HHSParameter("@Name", redemption.Name),
                                new HHSParameter("@ItemID", redemption.ItemID),
                                new HHSParameter("@Amount", redemption.Amount),
                                new HHSParameter("@Department", redemption.Department),
                                new HHSParameter("@Subdepartment", redemption.Subdepartment)));
                        }
                        DBInstance.Progress(++progressWeight);
                    }

                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();

                }
                catch (Exception ex) {
                    ReportException("SaveRedemptionsData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);
                    return false;
                }
                finally {
                    conn.Close();
                    redemptions.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Checks one inventory entry against the column widths and pack-size ranges, then loads it
        /// into the reused command. It returns false, and logs nothing, for entries that fail.
        /// </summary>
        private bool SetUpSiteQueryInsertCommand(bool bFirst, SqlCeCommand cmd, Models.SiteInventory sq)
        {            
            // ID and UPC must be non-empty with at most 19 characters, both pack sizes from 1 to
            // 32767, Description at most 35, vendor_id at most 10 and crv_id at most 19.
            if (string.IsNullOrEmpty(sq.ID) || sq.ID.Length > 19
                || sq.pksize < 1 || sq.pksize > 32767  
                || sq.Description_non_null.Length > 35
                || sq.vendor_id_non_null.Length > 10
                || string.IsNullOrEmpty(sq.UPC) || sq.UPC.Length > 19
                || sq.upc_pack_size < 1 || sq.upc_pack_size > 32767 //guard against broken data somehow getting in the table
                || sq.crv_id_non_null.Length > 19)
                return false;
            // The command is built and prepared for the first valid entry only. After that, only
            // the twelve positional values are changed, by index in the order they were added.
            if (bFirst) {
                // vendor_item is not in the column list, so rows loaded this way leave it NULL.
                cmd.CommandText = "INSERT INTO inventory (ID,pksize,Description,vendor_id,UnitCost,UnitList,Qty,UPC,dept,subdept,upc_pack_size,crv_id) VALUES (?,?,?,?,?,?,?,?,?,?,?,?)";
                cmd.Parameters.Add("@id", sq.ID);
                cmd.Parameters.Add("@pksize", sq.pksize_str);
                cmd.Parameters.Add("@Description", sq.Description);
                cmd.Parameters.Add("@vendor_id", sq.vendor_id);
                cmd.Parameters.Add("@UnitCost", sq.UnitCost_str);
                cmd.Parameters.Add("@UnitList", sq.UnitList_str);
                cmd.Parameters.Add("@Qty", sq.Qty_str);
                cmd.Parameters.Add("@UPC", sq.UPC);
                cmd.Parameters.Add("@dept", sq.dept_str);
                cmd.Parameters.Add("@subdept", sq.subdept_str);
                cmd.Parameters.Add("@upc_pack_size", sq.upc_pack_size_str);
                cmd.Parameters.Add("@crv_id", sq.crv_id_non_null);
                cmd.Prepare();
            }
            else {
                cmd.Parameters[0].Value = sq.ID;
                cmd.Parameters[1].Value = sq.pksize_str;
                cmd.Parameters[2].Value = sq.Description;
                cmd.Parameters[3].Value = sq.vendor_id;
                cmd.Parameters[4].Value = sq.UnitCost_str;
                cmd.Parameters[5].Value = sq.UnitList_str;
                cmd.Parameters[6].Value = sq.Qty_str;
                cmd.Parameters[7].Value = sq.UPC;
                cmd.Parameters[8].Value = sq.dept_str;
                cmd.Parameters[9].Value = sq.subdept_str;
                cmd.Parameters[10].Value = sq.upc_pack_size_str;
                cmd.Parameters[11].Value = sq.crv_id_non_null;

            }
            return true;
        }

        /// <summary>
        /// Returns true when the entry passed the checks and was inserted, and false when it was
        /// skipped. The connection argument is not used.
        /// </summary>
        private bool InsertSiteQueryItem(bool bFirst, SqlCeConnection conn, SqlCeCommand cmd, Models.SiteInventory sq)
        {
            if (SetUpSiteQueryInsertCommand(bFirst, cmd, sq)) {
                cmd.ExecuteNonQuery();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Replaces the whole inventory table with the downloaded entries, inside a transaction
        /// when RoomForTransaction allows it, and then builds the UPC index.
        /// </summary>
        public bool SaveSiteQueryData(Models.JsonSiteInventory siteQueryData)
        {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.INFO, "SaveSiteQueryData");
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                Models.SiteInventory sqitem = null;
                // RoomForTransaction receives the entry count and 300, and its answer alone
                // decides whether a transaction is used.
                bool transacted = HHSUtils.RoomForTransaction(siteQueryData.EntryCount, 300);  
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.INFO, "SaveSiteQueryData>DoTrans=" + transacted);
                conn.Open();
                SqlCeCommand cmd = conn.CreateCommand();
                if (transacted)
                    cmd.Transaction = conn.BeginTransaction();
                   
                try {
                    int progressWeight = 0;
                    bool bFirst = true;
                    // Dropping and recreating the table empties it and removes any old index, so
                    // IndexInventoryTable below can create idx_UPC again.
                    RecreateInventoryTable(conn, true);

                    DBInstance.ProgressRecordCount(siteQueryData.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(.2, 1);
                    for (int i = 0; i < siteQueryData.EntryCount; i++) {
                        sqitem = siteQueryData.GetEntry(i, true);
                        if (InsertSiteQueryItem(bFirst, conn, cmd, sqitem))
                            bFirst = false;
                        DBInstance.Progress(++progressWeight);
                    }

                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, "SaveSiteQueryData> before commit");
                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, HHSUtils.ReportMemoryStatus());
                    
                    // The rows are committed before the index is built. The CREATE INDEX therefore
                    // runs outside the transaction, on the finished data.
                    if (transacted)
                        cmd.Transaction.Commit();

                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, "SaveSiteQueryData> before index");
                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, HHSUtils.ReportMemoryStatus());
                    
                    // Building the index once after all inserts means the inserts themselves do
                    // not have to keep it up to date.
                    IndexInventoryTable(conn);

                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, "SaveSiteQueryData> after index");
                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, HHSUtils.ReportMemoryStatus());
                    
                    if (!DBInstance.Progress(progressWeight))
                        return false;
                    DBInstance.ProgressDone();
                }
                catch (Exception ex) {
                    // sqitem holds the last entry fetched, so the log shows the item being handled
                    // when the error happened, or nothing if none had been fetched.
                    ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.ERROR, "SaveSiteQueryData ERROR>"
                            + (sqitem == null ? "" : sqitem.ID + "/" + sqitem.pksize_str + "[" + sqitem.Description + "]"));
                    ReportException("SaveSiteQueryData", ex, true);
                    DBInstance.ProgressError(0, ex.Message);

                    // The rollback is attempted only when a transaction was started, and its own
                    // failure is ignored, so the method returns false either way.
                    try {
                        if (transacted)
                            cmd.Transaction.Rollback();  
                    } catch { } // because IF the rollback throws an error, we want to ignore it, because it just means we finish the transaction, and that's what we want!
                    return false;
                }
                finally {
                    cmd.Dispose();
                    conn.Close();
                    siteQueryData.CloseCache();
                }
            }
            return true;
        }

        /// <summary>
        /// Formats with group separators from the current culture. For example, 1234567 becomes
        /// "1,234,567" under a culture that uses commas.
        /// </summary>
        private string FormattedMilliseconds(long ticks)
        {
            return string.Format("{0:#,0}", ticks);
        }


        /// <summary>
        /// Updates Description, UnitList and UnitCost on every row with this UPC and pack size. If
        /// no row matches, it inserts the entry as a new row. Errors are logged and rethrown.
        /// </summary>
        private void UpdateSiteQueryItem(SqlCeConnection conn, Models.SiteInventory sqitem, bool bCloseConnection)
        {
            using (SqlCeCommand myCommand = conn.CreateCommand()) {
                try {
                    // Both parameters are comparators, so the condition reads, for example,
                    // UPC='0123' AND pksize=6, with pksize written unquoted as a number.
                    string cond = ReplaceParameters("UPC@UPC AND pksize@pksize",
                            new HHSParameter("@UPC", sqitem.UPC).Comparator(), new HHSParameter("@pksize", sqitem.pksize).Comparator());

                    // The count decides between UPDATE and INSERT. More than one matching row
                    // means all of them are updated.
                    int recCount = RecordCount(conn, "inventory", cond);
                    // The condition is already fully written out, so it is appended as plain text
                    // after WHERE. Only the three SET values are substituted here.
                    if (recCount > 0)
                        // then==Update original record
                        ExecuteNonQuery(conn, ReplaceParameters("UPDATE inventory SET Description=@Description, UnitList=@UnitList, UnitCost=@UnitCost WHERE " + cond,
                               new HHSParameter("@Description", sqitem.Description), new HHSParameter("@UnitList", sqitem.UnitList),
                               new HHSParameter("@UnitCost", sqitem.UnitCost)));
                    else // Insert it
                        InsertSiteQueryItem(true, conn, myCommand, sqitem);
                }
                catch (Exception ex) {
                    ReportException("UpdateSiteQueryItem", ex);
                }
                finally {
                    myCommand.Dispose();
                    // The connection is closed only when it belongs to this call. The persistent
                    // connection stays open for later calls.
                    if (bCloseConnection)
                        conn.Close();
                }
            }
        }

        /// <summary>
        /// Uses the persistent connection when the flag is on, and otherwise opens a connection
        /// that the inner method closes.
        /// </summary>
        public void UpdateSiteQueryItem(Models.SiteInventory sqitem)
        {
            if (UsePersistentConnection) {
                UpdateSiteQueryItem(this.PersistentConnection, sqitem, false);
                return;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                UpdateSiteQueryItem(conn, sqitem, true);
            }
        }

        /// <summary>
        /// Returns the pack-size labels from the most recent PopulateSiteQueryList call, ordered by
        /// the numeric pack size.
        /// </summary>
        public string[] SiteQueryPackSizeArray()
        {
            string[] packsizes = new String[SiteQueryPackSizes.Count];
            SiteQueryPackSizes.Values.CopyTo(packsizes, 0);
            return packsizes;
        }

        /// <summary>
        /// Copies one inventory row into a SiteInventory through its text setters, and builds a
        /// field dump that is written to the log only when bVerbose is true.
        /// </summary>
        private Models.SiteInventory PopulateSiteQuery(DataRow row, bool bVerbose)
        {
            Models.SiteInventory item = new Models.SiteInventory();
            System.Text.StringBuilder fields = new System.Text.StringBuilder();

            item.ID = row["ID"].ToString();
            fields.Append("ID=");
            fields.Append(item.ID);
            fields.Append("\r\n");

            item.pksize_str = row["pksize"].ToString();
            fields.Append("pksize=");
            fields.Append(item.pksize);
            fields.Append("\r\n");
            
            item.Qty_str = row["Qty"].ToString();
            fields.Append("Qty=");
            fields.Append(item.Qty_str);
            fields.Append("\r\n");
            
            item.Description = row["Description"].ToString();
            fields.Append("Description=");
            fields.Append(item.Description);
            fields.Append("\r\n");
            
            item.vendor_id = row["vendor_id"].ToString();
            fields.Append("vendor_id=");
            fields.Append(item.vendor_id);
            fields.Append("\r\n");
            #pragma warning disable 162
            item.UnitCost_str = row["UnitCost"].ToString();
            fields.Append("UnitCost=");
            fields.Append(item.UnitCost_str);
            fields.Append("\r\n");
            #pragma warning restore 162
            item.UnitList_str = row["UnitList"].ToString();
            fields.Append("UnitList=");
            fields.Append(item.UnitList_str);
            fields.Append("\r\n");
            
            item.UPC = row["UPC"].ToString();
            fields.Append("UPC=");
            fields.Append(item.UPC);
            fields.Append("\r\n");
            
            item.dept_str = row["dept"].ToString();
            fields.Append("dept=");
            fields.Append(item.dept_str);
            fields.Append("\r\n");
            
            item.subdept_str = row["subdept"].ToString();
            fields.Append("subdept=");
            fields.Append(item.subdept_str);
            fields.Append("\r\n");
            item.upc_pack_size_str = row["upc_pack_size"].ToString();
            fields.Append("upc_pack_size=");
            fields.Append(item.upc_pack_size);
            fields.Append("\r\n");

            item.crv_id = row["crv_id"].ToString();
            fields.Append("crv_id=");
            fields.Append(item.crv_id);
            
            // The dump is built even when it is not logged. Only GetSiteQueryItemsByUPCPksize
            // passes true.
            if (bVerbose)
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.WARN, "PopulateSiteQuery<\r\n" + fields.ToString());

            return item;
        }

        /// <summary>
        /// Converts every row and records each distinct pack size, with the first text seen for it,
        /// in SiteQueryPackSizes for SiteQueryPackSizeArray to read.
        /// </summary>
        private List<Models.SiteInventory> PopulateSiteQueryList(DataSet ds, bool bVerbose)
        {
            var results = new List<Models.SiteInventory>();
            // Cleared on every call, so the pack sizes describe only the latest result. A null or
            // empty DataSet leaves the list empty.
            SiteQueryPackSizes.Clear();
            if (ds != null && ds.Tables.Count > 0) {
                Models.SiteInventory item;
                foreach (DataRow row in ds.Tables[0].Rows) {
                    item = PopulateSiteQuery(row, bVerbose);
                    results.Add(item);
                    // Rows with the same numeric pack size keep the label from the first of them.
                    if (!SiteQueryPackSizes.ContainsKey(item.pksize))
                        SiteQueryPackSizes.Add(item.pksize, item.pksize_str);
                }
            }
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.ERROR, "PopulateSiteQueryList>items=" + results.Count + " pack sizes=" + SiteQueryPackSizes.Count);

            return results;
        }

        // for finding a site item from something the user scanned, which might be a upc
        public List<Models.SiteInventory> GetSiteQueryItemsByUPCPksize(string upc, string upcpksz)
        {
            // Finds inventory rows for the scanned UPC and UPC pack size, with each row's fields
            // written to the log.
            var results = new List<Models.SiteInventory>();
            ExceptionLoggingService.Instance.BeginAction("GetSiteQueryItemsByUPCPksize>'" + upc + "'/" + upcpksz);
            bool err = false;
            try {
                // upcpksz is a string, so the comparison is written as a quoted literal, for
                // example upc_pack_size='6'.
                DataSet ds = ExecuteQuery(ReplaceParameters("SELECT * FROM inventory WHERE UPC@UPC AND upc_pack_size@upc_pack_size", 
                        new HHSParameter("@UPC", upc).Comparator(), new HHSParameter("@upc_pack_size", upcpksz).Comparator()));
                results = PopulateSiteQueryList(ds, true);
            }
            catch (Exception ex) {
                err = true;
                throw ex;
            }
            finally {
                ExceptionLoggingService.Instance.EndAction("GetSiteQueryItemsByUPCPksize" + (err ? " error" : ""));
            }

            return results;
        }

        /// <summary>
        /// Looks the UPC up as given and, when nothing is found, tries again with its UPC-A
        /// conversion. Results are ordered by pack size, smallest first.
        /// </summary>
        public List<Models.SiteInventory> GetSiteQueryItems(string upc)
        {
            ExceptionLoggingService.Instance.BeginAction((int)ExceptionLoggingService.Severity.DEBUG, "GetSiteQueryItems upc=" + upc);
            List<Models.SiteInventory> results;
            try {
                DataSet ds = ExecuteQuery(ReplaceParameters("SELECT * FROM inventory WHERE UPC@UPC ORDER BY pksize ASC", new HHSParameter("@UPC", upc).Comparator()));
                // The second query runs only on an empty result, so a UPC stored as given is never
                // replaced by its converted form.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) //maybe it should be in upca...
                    ds = ExecuteQuery(ReplaceParameters("SELECT * FROM inventory WHERE UPC@UPC ORDER BY pksize ASC", new HHSParameter("@UPC", HHSUtils.ConvertUPCEToUPCA(upc)).Comparator()));
                results = PopulateSiteQueryList(ds, false);
            }
            catch (Exception ex) {
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.Severity.INFO, "GetSiteQueryItems error");
                throw ex;
            }
            finally {
                ExceptionLoggingService.Instance.EndAction((int)ExceptionLoggingService.Severity.DEBUG, "GetSiteQueryItems");
            }
            return results;
        }

        /// <summary>
        /// Resolves a vendor item code to an inventory ID and pack size through VendorItems, then
        /// returns the matching inventory rows, or an empty list when the code is unknown.
        /// </summary>
        public List<Models.SiteInventory> GetSiteQueryItems(string vendorItem, string vendorID)
        {
            ExceptionLoggingService.Instance.BeginAction((int)ExceptionLoggingService.Severity.DEBUG, "GetSiteQueryItems vendorItem=" + vendorItem + " vendorID=" + vendorID);
            bool err = false;

            // FindVendorItem prefers the given vendor's row and falls back to any vendor's row
            // with the same code.
            Models.VendorItemModel vitem = FindVendorItem(vendorItem, vendorID);
            try {
                if (vitem != null) {
                    // The pack size is an int, so the condition is written unquoted, for example
                    // pksize=12.
                    DataSet ds = ExecuteQuery(ReplaceParameters("SELECT * FROM inventory WHERE ID@ID AND pksize@pksize", 
                            new HHSParameter("@ID", vitem.ItemID).Comparator(), new HHSParameter("@pksize", vitem.PackSize).Comparator()));
                    return PopulateSiteQueryList(ds, false);
                }
                else
                    return new List<Models.SiteInventory>();
            }
            catch (Exception ex) {
                err = true;
                throw ex;
            }
            finally {
                ExceptionLoggingService.Instance.EndAction((int)ExceptionLoggingService.Severity.DEBUG, "GetSiteQueryItems Vendor Item found=" + (vitem != null) + (err ? " error" : ""));
            }
        }

        /// <summary>
        /// Empties the site file's inventory and six lookup tables, marks the site as not fetched
        /// in the main database, and compacts. The itemgroups table is not among those emptied.
        /// </summary>
        public void DropSiteQueryData(SQLCEHHSMainDB mainDB) //this should only damage the site db
        {
            // Only 0 is refused here. The refusal is logged and thrown, so nothing is dropped.
            if (siteNo == 0) {
                ReportException("DropSiteQueryData", new Exception("Attempted to drop inventory from the main database."));
                return;
            }
            using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(connectionString)) {
                conn.Open();
                try {
                    // Each helper drops its table if it is there and creates it empty, so all of
                    // them exist, with no rows, afterwards.
                    RecreateVendorItemsTable(conn, true);
                    RecreateInventoryTable(conn, true);
                    RecreateDepartmentsTable(conn, true);
                    RecreateExpensesTable(conn, true);
                    RecreateRedemptionsTable(conn, true);
                    RecreateSubdepartmentsTable(conn, true);
                    RecreateVendorsTable(conn, true);
                    // This is called only after every table has been recreated. A failure earlier
                    // means the main database still marks the site as fetched.
                    mainDB.SetSiteDataFetched(siteNo, false);
                }
                catch (Exception ex) {
                    ReportException("DropSiteQueryData", ex);
                }
                finally {
                    conn.Close();
                }
            }
            // Compaction runs with DroppingTable true, so it skips the free-space limit. It runs
            // even when the recreation above failed, because ReportException rethrows and this
            // line is then not reached.
            CompactDB(false, true);
        }
    }
}
