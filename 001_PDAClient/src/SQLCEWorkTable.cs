/*
 * Keeps one work table of delivery or inventory lines in a per-site SQL Server Compact database,
 * and mirrors its summary entry (name, type, totals, date, allow-new flag) into the main database.
 * The first constructor makes sure the entry, the table and, for deliveries, a single DSD header
 * exist, and then rebuilds the main inventory table for the site. The second constructor only
 * reads an existing entry back from the site's workTables table. Static helpers insert or update
 * rows on a connection they are given. Public wrappers pass in either the persistent connection or
 * a connection opened just for that call. Totals are cached in workTableEntry, and SaveTotals
 * writes them to both databases; TransferDataIntoWorkTable replaces every row with rows taken from
 * a DataSet.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.Data.SqlServerCe;

namespace PDAClient
{
    /// <summary>
    /// The base class supplies siteNo, connectionString, the persistent-connection switch and the
    /// query helpers used below. Work tables belong only in site databases, so siteNo must be 1 or
    /// more.
    /// </summary>
    public class SQLCEWorkTable : SQLCEHHSDBUtils
    {
        /// <summary>
        /// The main database object, expected to have siteNo 0. It receives copies of entry inserts
        /// and updates, the inventory-table rebuild and the work-table deletion.
        /// </summary>
        private SQLCEHHSMainDB mainDB;

        /// <summary>
        /// The in-memory summary of this work table. TableName is never assigned here; it is read
        /// back after the other fields are set, so it follows from them, and every query aims at
        /// it.
        /// </summary>
        protected Models.WorkTableEntry workTableEntry;
        /// <summary>
        /// Set only by EnsureDSDHeader and only for Delivery tables; for inventory tables it stays
        /// null.
        /// </summary>
        protected Models.DSDHeaderModel dsdHeader = null;

        // sets up a new work table within the site database
        // presumed to be a new site when called
        public SQLCEWorkTable(SQLCEHHSMainDB maindb, HHSConsts.RecordTypes rectype, string name, bool allowNew, int SiteNo, Boolean skipSetup)
            : base(SiteNo, skipSetup)
        {
            // Any exception during setup is reported here instead of being passed on, so a caller
            // can get back an object whose setup stopped partway.
            try
            {
                mainDB = maindb;
                // The main object must be the site-0 database and this object a site database.
                // Both checks only report through ReportException.
                if (mainDB == null || mainDB.siteNo != 0)
                    ReportException("SQLCEWorkTable constructor", new Exception("The main database object for SQLCEWorkTable is misconfigured."));
                if (siteNo < 1)
                    ReportException("SQLCEWorkTable constructor", new Exception("The site database for SQLCEWorkTable is misconfigured."));

                // A new entry starts with zero items and zero amount. Its date is the current time
                // in the current culture's "G" general date/time pattern.
                this.workTableEntry = new Models.WorkTableEntry { Name = name, fileType = rectype, AllowNew = allowNew, totalItems=0, totalAmt=0.0f, siteNo=SiteNo, fileDate = DateTime.Now.ToString("G") };
                // The local entry, the table, the header and the main database's copy of the entry
                // are settled first; only after that is the main inventory table for this site
                // rebuilt.
                this.SetUpWorkTables();
                mainDB.RecreateMainInventoryTable(siteNo);
            }
            catch (Exception e)
            {
                ReportException("SQLCEWorkTable", e);
            }
        }

        // opens an existing work table within the site database
        public SQLCEWorkTable(SQLCEHHSMainDB maindb, HHSConsts.RecordTypes rectype, string tablename, int SiteNo, Boolean skipSetup)
            : base(SiteNo, skipSetup)
        {
            // Same configuration checks as the creating constructor. Nothing is created or
            // migrated here; the entry is only read from the site database.
            mainDB = maindb;
            if (mainDB == null || mainDB.siteNo != 0)
                ReportException("SQLCEWorkTable constructor", new Exception("The main database object for SQLCEWorkTable is misconfigured."));
            if (siteNo < 1)
                ReportException("SQLCEWorkTable constructor", new Exception("The site database for SQLCEWorkTable is misconfigured."));

            // Delivery selects entries whose fileType starts with "DSD", and every other record
            // type selects those starting with "INV". The match on the exact table name happens in
            // the loop below.
            DataSet d = ExecuteQuery("SELECT * FROM workTables WHERE fileType LIKE '" + (rectype == HHSConsts.RecordTypes.Delivery ? "DSD%" : "INV%") + "'");

            // A blank entry. If the query returns no rows, its TableName stays at the model's
            // default, and the check after the loop reports the missing table.
            this.workTableEntry = new Models.WorkTableEntry();

            // search all the tables we found to match the document type we're looking for
            if (d.Tables.Count > 0 && d.Tables[0].Rows.Count > 0)
            {
                // Every row overwrites the same entry object, and the loop stops at the first row
                // whose TableName matches. If no row matches, the entry keeps the last row's
                // values and is reported below. Types and totals go in through the model's string
                // setters.
                foreach (DataRow row in d.Tables[0].Rows)
                {
                    this.workTableEntry.fileTypeString = row["fileType"].ToString();
                    this.workTableEntry.totalItemsString = row["totalItems"].ToString();
                    this.workTableEntry.totalAmtString = row["totalAmt"].ToString();
                    this.workTableEntry.fileDate = row["fileDate"].ToString();
                    this.workTableEntry.Name = row["Name"].ToString();
                    // siteNo comes from the constructor argument, not from the row, because
                    // workTables rows carry no site number here.
                    this.workTableEntry.siteNo = SiteNo;

                    // when we find the one we're looking for, stop looking
                    if (this.workTableEntry.TableName == tablename) break;
                }
            }
            // A missing entry is reported, but the object is still built, holding whatever the
            // loop left in it.
            if (this.workTableEntry.TableName != tablename)
                ReportException("SQLCEWorkTable constructor", new Exception("The work table entry for " + tablename + " does not exist."));
                
            
        }

        public string FileDate()
        {
            return workTableEntry.fileDate;
        }

        public string FilteredName()
        {
            return workTableEntry.Name;
        }

        public string WorkTableName()
        {
            return this.workTableEntry.TableName;
        }

        public HHSConsts.RecordTypes RecordType()
        {
            return this.workTableEntry.fileType;
        }

        /// <summary>
        /// TotalItems and TotalAmount return the cached values loaded by the constructor or last
        /// stored by SaveTotals. The database is not re-read.
        /// </summary>
        public int TotalItems()
        {
            return this.workTableEntry.totalItems;
        }

        public float TotalAmount()
        {
            return this.workTableEntry.totalAmt;
        }

        /// <summary>
        /// Only for Delivery tables: builds a header model named by DSDHeaderName and counts the
        /// stored headers with that name. With 0 found, one is inserted. With 1, it is kept. With 2
        /// or more, all of them are deleted and one is inserted; for example, 3 found leads to the
        /// delete and then, because 3 is not 1, a single insert.
        /// </summary>
        protected void EnsureDSDHeader(SqlCeConnection conn)
        {
            if (this.workTableEntry.fileType == HHSConsts.RecordTypes.Delivery)
            {
                dsdHeader = new Models.DSDHeaderModel(this.workTableEntry.DSDHeaderName, false);
                int foundHeaders = FindDSDHeader(conn, dsdHeader);

                // if there are too many headers of the same name (somehow possible but by no means normal)
                // delete all header entries having the same name
                if (foundHeaders>1)
                {
                    // The SQL has no operator between Name and the placeholder, so the text put in
                    // for a Comparator() parameter has to carry the comparison along with the
                    // value.
                    ExecuteNonQuery(conn, SQLCEHHSDBUtils.ReplaceParameters(
                        "DELETE FROM DSDHeader WHERE Name@Name",
                        new HHSParameter("@Name", dsdHeader.Name).Comparator()
                        ));
                }

                if (foundHeaders != 1)
                {
                    InsertDSDHeader(conn, dsdHeader, false);
                }
            }
        }

        // ensure the availability of the work table entry and header
        private void SetUpWorkTables()
        {
            // creating work tables in main db is a hard error
            if (siteNo < 1)
            {
                // Returning here keeps the main-database step below from running with an invalid
                // site.
                ReportException("SetUpWorkTables", new Exception("Attempted to create work table in the main database."));
                return;
            }

            // The same three steps run on the persistent connection or on a connection opened for
            // this call. The entry comes first, then the table, then the header.
            if (UsePersistentConnection)
            {
                try
                {
                    if (!FindWorkTableEntry(this.PersistentConnection, workTableEntry))
                    {
                        // The entry is inserted only when it is not found, so building the object
                        // again with the same name does not add a duplicate entry.
                        InsertWorkTableEntry(this.PersistentConnection, workTableEntry);
                    }

                    SetUpWorkTable(this.PersistentConnection, workTableEntry);
                    EnsureDSDHeader(this.PersistentConnection);
                }
                catch (Exception e)
                {
                    ReportException("SetUpWorkTables", e);
                }
            }
            else
            {
                // This temporary connection is closed in finally and also disposed by using. The
                // persistent connection above is left open.
                using (SqlCeConnection conn = new SqlCeConnection(this.connectionString))
                {
                    conn.Open();
                    try
                    {
                        if (!FindWorkTableEntry(conn, workTableEntry))
                        {
                            InsertWorkTableEntry(conn, workTableEntry);
                        }

                        SetUpWorkTable(conn, workTableEntry);
                        EnsureDSDHeader(conn);
                    }
                    catch (Exception e)
                    {
                        ReportException("SetUpWorkTables", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            // update the work table entry in the main database, keeping the allowance already in place there
            using (SqlCeConnection mainconn = new SqlCeConnection(this.mainDB.connectionString))
            {
                // The main database always gets its own short-lived connection, whatever the
                // persistent-connection setting is.
                mainconn.Open();
                try
                {
                    // FindWorkTableEntry fills the entry it is given with the stored values, so a
                    // copy is searched. That way this object's own entry is not overwritten before
                    // the AllowNew values are compared.
                    Models.WorkTableEntry testMainWorkTable = new Models.WorkTableEntry(this.workTableEntry); // duplicate the work table entry for comparison with info in main database

                    if (FindWorkTableEntry(mainconn, testMainWorkTable))
                    {
                        // The allow-new value the constructor asked for is kept in
                        // OverrideAllowNew, and AllowNew takes the value already stored in the
                        // main database. For example, a request of true against a stored false
                        // leaves AllowNew false and OverrideAllowNew true, and that combination is
                        // written back.
                        this.workTableEntry.OverrideAllowNew = this.workTableEntry.AllowNew; // retain that which was set out to be
                        this.workTableEntry.AllowNew = testMainWorkTable.AllowNew;
                        UpdateWorkTableEntry(mainconn, this.workTableEntry);
                    }
                    else
                    {
                        // With no entry in the main database yet, the entry is copied there with
                        // the requested AllowNew.
                        InsertWorkTableEntry(mainconn, this.workTableEntry);
                    }
                }
                catch (Exception e)
                {
                    ReportException("SetUpWorkTables (update main DB)", e);
                }
                finally
                {
                    mainconn.Close();
                }
            }
        }

        /// <summary>
        /// Removes the main database's record first, then the site's, through the base-class
        /// overload that takes an entry. The in-memory entry is left as it is.
        /// </summary>
        public void DeleteWorkTable()
        {
            mainDB.DeleteWorkTable(this.workTableEntry);
            DeleteWorkTable(this.workTableEntry);
        }

        /// <summary>
        /// Creates the table when it is missing, with every column already in place, and returns.
        /// For an existing table it adds any missing redemptionID, redemption, discount or fileDate
        /// column. Delivery tables carry invoice_no, nonstock and vendor_item, while every other
        /// record type gets the inventory layout with ref_no.
        /// </summary>
        public static void SetUpWorkTable(SqlCeConnection conn, Models.WorkTableEntry wentry)
        {
            if (wentry.fileType == HHSConsts.RecordTypes.Delivery)
            {
                if (!CheckTableExists(conn, wentry.TableName))
                {
                    // The table name is double-quoted as an identifier, so names the model
                    // produces can still be used as table names.
                    ExecuteNonQuery(conn, "CREATE TABLE \"" + wentry.TableName + "\" (line_id int, invoice_no nvarchar(20), upc_code nvarchar(" + 19.ToString() + "), description nvarchar(35), department float, vendor_id nvarchar(" + 10 + "), upc_pack_size int, id nvarchar(" + 19.ToString() + "), pack_size int, unit_cost float, unit_list float, unit_qty float, nonstock int, new_item int, vendor_item nvarchar(12), redemptionID nvarchar(" + 19.ToString() + "), redemption float, discount float, fileDate nvarchar(30))");
                    return;
                }

                // make sure all the required fields exist
                if (!CheckColumnExists(conn, wentry.TableName, "redemptionID"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD redemptionID nvarchar(" + 19.ToString() + ")");
                    // Rows already in the table would hold NULL in the new column. A NULL in the
                    // arithmetic of RecalcValues makes that row's amount NULL, so existing rows
                    // are given '' or 0.0.
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET redemptionID = ''");
                }

                if (!CheckColumnExists(conn, wentry.TableName, "redemption"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD redemption float");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET redemption = 0.0");
                }

                if (!CheckColumnExists(conn, wentry.TableName, "discount"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD discount float");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET discount = 0.0");
                }

                if (!CheckColumnExists(conn, wentry.TableName, "fileDate"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD fileDate nvarchar(30)");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET fileDate = ''");
                }

                return;
            }
            else
            {
                // Every non-Delivery record type reaches this branch, and it applies the same
                // column checks as the delivery branch.
                if (!CheckTableExists(conn, wentry.TableName))
                {
                    ExecuteNonQuery(conn, "CREATE TABLE \"" + wentry.TableName + "\" (line_id int, ref_no nvarchar(20), upc_code nvarchar(" + 19.ToString() + "), description nvarchar(35), department float, vendor_id nvarchar(" + 10 + "), upc_pack_size int, id nvarchar(" + 19.ToString() + "), pack_size int, unit_cost float, unit_list float, unit_qty float, new_item int, redemptionID nvarchar(" + 19.ToString() + "), redemption float, discount float, fileDate nvarchar(30))");
                    return;
                }

                // make sure all the required fields exist
                if (!CheckColumnExists(conn, wentry.TableName, "redemptionID"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD redemptionID nvarchar(" + 19.ToString() + ")");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET redemptionID = ''");
                }

                if (!CheckColumnExists(conn, wentry.TableName, "redemption"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD redemption float");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET redemption = 0.0");
                }

                if (!CheckColumnExists(conn, wentry.TableName, "discount"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD discount float");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET discount = 0.0");
                }

                if (!CheckColumnExists(conn, wentry.TableName, "fileDate"))
                {
                    ExecuteNonQuery(conn, "ALTER TABLE \"" + wentry.TableName + "\" ADD fileDate nvarchar(30)");
                    ExecuteNonQuery(conn, "UPDATE \"" + wentry.TableName + "\" SET fileDate = ''");
                }

                return;
            }
        }

        private int NewLineID(SqlCeConnection conn, bool bCloseConnection)
        {
            object o;
            try
            {
                o = ExecuteScalar(conn, ReplaceParameters(
                    "SELECT max(line_id)+1 FROM @tablename",
                    new HHSParameter("@tablename", this.workTableEntry.TableName).TableName()
                    ));

                // The provider may return the value as int or as long, depending on the column
                // arithmetic, so both are accepted.
                if (o is int)
                    return (int)o;
                if (o is long)
                    return (int)(long)o;
            }
            catch (Exception e)
            {
                ReportException("NewLineID", e);
            }
            finally
            {
                // Closes the connection only when the caller opened it for this call; the
                // persistent connection is left open.
                if (bCloseConnection) conn.Close();
            }
            return 1;
        }

        /// <summary>
        /// In non-persistent mode the temporary connection is closed by the private helper's
        /// finally and then disposed here.
        /// </summary>
        public int NewLineID()
        {
            if (UsePersistentConnection)
                return NewLineID(PersistentConnection, false);
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();
                return NewLineID(conn, true);
            }
        }

        /// <summary>
        /// Evaluates the sum of the units attributed to the 
        /// records corresponding to the supplied UPC code
        /// </summary>
        /// <param name="UPC"></param>
        /// <returns></returns>
        public float SumQuantities(string UPC)
        {
            // A null or empty UPC returns 0 without querying. Otherwise the quantities of all
            // lines with that UPC are added together; for example, rows with 2 and 3.5 give 5.5.
            float val = 0.0f;
            if (String.IsNullOrEmpty(UPC)) return 0.0f;

            DataSet ds = ExecuteQuery(ReplaceParameters(
                "SELECT unit_qty FROM @tablename WHERE upc_code@upc_code",
                new HHSParameter("@tablename", this.workTableEntry.TableName).TableName(),
                new HHSParameter("@upc_code", UPC).Comparator()
                ));

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // accumuate sum
                    val += HHSUtils2.TryConvertToSingle(row["unit_qty"].ToString());
                }
            return val;
        }

        /// <summary>
        /// Adds up the cost, quantity, discounts, and redemptions to 
        /// modify the present summary of the work table
        /// </summary>
        public void RecalcValues(Models.DSDHeaderModel.TrackRedemptionTypes redemType)
        {
            // COUNT(*) counts rows, not units. The amount formula depends on the redemption type.
            // With SeparateLine it is SUM((cost - discount) * qty); otherwise the redemption is
            // added to the cost. For example, cost 2.00, redemption 0.10, discount 0.25 and qty 4
            // give 7.00 with SeparateLine and 7.40 otherwise.
            int totalItems = 0;
            float totalAmt = 0.0f;

            string query =
                (redemType == Models.DSDHeaderModel.TrackRedemptionTypes.SeparateLine) ?
                ("SELECT COUNT(*) as tItems, " +
                 "SUM((unit_cost - discount) * unit_qty) as tAmt " + 
                 "FROM @tablename") :
                ("SELECT COUNT(*) as tItems, " +
                 "SUM(((unit_cost + redemption) - discount) * unit_qty) as tAmt " + 
                 "FROM @tablename")
                ;

            DataSet ds = ExecuteQuery(ReplaceParameters(
                query,
                new HHSParameter("@tablename", this.workTableEntry.TableName).TableName()
                ));

            // The aggregate query returns one row, so the loop reads it once. The totals are saved
            // only when a row came back.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    totalItems += HHSUtils2.TryConvertToInt32(row["tItems"].ToString());
                    totalAmt += HHSUtils2.TryConvertToSingle(row["tAmt"].ToString());
                }
                SaveTotals(totalItems, totalAmt);
                return;
            }
        }

        /// <summary>
        /// Adds to the cached amount without re-reading the table. The double is narrowed to float
        /// before it is stored.
        /// </summary>
        public void AddToTotalAmount(double addAmt)
        {
            SaveTotals(this.workTableEntry.totalItems, workTableEntry.totalAmt + (float)addAmt);
        }

        public void IncrementTotalItems()
        {
            SaveTotals(this.workTableEntry.totalItems + 1, this.workTableEntry.totalAmt);
        }

        /// <summary>
        /// The cached fields are set first because both updates that follow send this same entry:
        /// first the site database's record through the base class, then the main database's.
        /// </summary>
        private void SaveTotals(int TotalItems, float TotalAmt)
        {
            this.workTableEntry.totalItems = TotalItems;
            this.workTableEntry.totalAmt = TotalAmt;

            // update the workTablesEntry 
            UpdateWorkTableEntry(this.workTableEntry);
            mainDB.UpdateWorkTableEntry(this.workTableEntry);
        }

        /// <summary>
        /// Finds the row by both upc_code and line_id, using the item's update-side UPC and pack
        /// size. The change is logged at level 2 only after the statement runs. On failure the
        /// action is closed as an error and the exception is thrown again for the caller to handle.
        /// </summary>
        protected static void UpdateInventoryItem(SqlCeConnection conn, Models.Inventory item, Models.WorkTableEntry wentry)
        {
            ExceptionLoggingService.Instance.BeginAction("UpdateInventoryItem");
            try
            {
                string sql = "UPDATE \"" + wentry.TableName + "\" SET description=@description, department=@department, upc_pack_size=@upc_pack_size, pack_size=@pack_size, unit_cost=@unit_cost, unit_list=@unit_list, unit_qty=@unit_qty, fileDate=@fileDate WHERE upc_code@upc_code AND line_id@line_id";

                StringBuilder sb = new StringBuilder();

                // Each plain parameter is substituted as a value. The two Comparator() parameters
                // follow their column names directly, so their substitution has to supply the
                // comparison.
                ExecuteNonQuery(conn, ReplaceParameters(
                    sql,
                    new HHSParameter("@description", item.description),
                    new HHSParameter("@department", item.department),
                    new HHSParameter("@pack_size", item.pack_size_update),
                    new HHSParameter("@upc_pack_size", item.upc_pack_size),
                    new HHSParameter("@unit_cost", item.unit_cost),
                    new HHSParameter("@unit_list", item.unit_list),
                    new HHSParameter("@unit_qty", item.unit_qty),
                    new HHSParameter("@fileDate", item.fileDate),
                    new HHSParameter("@upc_code", item.upc_code_update).Comparator(),
                    new HHSParameter("@line_id", item.line_id).Comparator()
                    ));

                // The log uses the items' string forms (_str) for the numeric fields, and one
                // CRLF-separated name=value pair per field.
                sb.Append("upc=");
                sb.Append(item.upc_code_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("upc_pack_size=");
                sb.Append(item.upc_pack_size);
                sb.Append(HHSConsts.CRLF);
                sb.Append("pack_size=");
                sb.Append(item.pack_size_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("line_id=");
                sb.Append(item.line_id_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_qty=");
                sb.Append(item.unit_qty_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("description=");
                sb.Append(item.description);
                sb.Append(HHSConsts.CRLF);
                sb.Append("department=");
                sb.Append(item.department);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_cost=");
                sb.Append(item.unit_cost_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_list=");
                sb.Append(item.unit_list_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("fileDate=");
                sb.Append(item.fileDate);
                ExceptionLoggingService.Instance.WriteLog(2, sb.ToString());

                ExceptionLoggingService.Instance.EndAction("UpdateInventoryItem " + item.line_id_str + ":" + item.upc_code_update + "/" + item.pack_size_str);
            }
            catch (Exception e)
            {
                ExceptionLoggingService.Instance.EndAction("UpdateInventoryItem error");
                throw e;
            }
        }

        /// <summary>
        /// The public wrapper reports errors instead of passing them on, so a failed insert does
        /// not reach the caller as an exception.
        /// </summary>
        public void InsertInventoryItem(Models.Inventory item)
        {
            if (UsePersistentConnection)
            {
                try
                {
                    InsertInventoryItem(PersistentConnection, item, workTableEntry);
                }
                catch (Exception e)
                {
                    ReportException("InsertInventoryItem", e);
                }
            }
            else
            {
                using (SqlCeConnection conn = new SqlCeConnection(this.connectionString))
                {
                    conn.Open();
                    try
                    {
                        InsertInventoryItem(conn, item, workTableEntry);
                    }
                    catch (Exception e)
                    {
                        ReportException("InsertInventoryItem", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The column list has ref_no and none of the delivery-only columns, so it fits only the
        /// inventory layout from SetUpWorkTable. Single quotes in ref_no become underscores, both
        /// in the stored value and in the log.
        /// </summary>
        private static void InsertInventoryItem(SqlCeConnection conn, Models.Inventory item, Models.WorkTableEntry wentry)
        {
            ExceptionLoggingService.Instance.BeginAction("InsertInventoryItem");
            try
            {
                string sql = "INSERT INTO \"" + wentry.TableName + "\" (line_id, ref_no, upc_code, description, department, vendor_id, upc_pack_size, id, pack_size, unit_cost, unit_list, unit_qty, new_item, redemptionID, redemption, discount, fileDate) VALUES (@line_id, @ref_no, @upc_code, @description, @department, @vendor_id, @upc_pack_size, @id, @pack_size, @unit_cost, @unit_list, @unit_qty, @new_item, @redemptionID, @redemption, @discount, @fileDate)";

                StringBuilder sb = new StringBuilder();

                ExecuteNonQuery(conn, ReplaceParameters(
                    sql,
                    new HHSParameter("@line_id", item.line_id),
                    new HHSParameter("@ref_no", item.ref_no.Replace("'", "_")),
                    new HHSParameter("@upc_code", item.upc_code_update),
                    new HHSParameter("@description", item.description),
                    new HHSParameter("@department", item.department),
                    new HHSParameter("@vendor_id", item.vendor_id),
                    new HHSParameter("@upc_pack_size", item.upc_pack_size),
                    new HHSParameter("@pack_size", item.pack_size_update),
                    new HHSParameter("@id", item.id),
                    new HHSParameter("@unit_cost", item.unit_cost),
                    new HHSParameter("@unit_list", item.unit_list),
                    new HHSParameter("@unit_qty", item.unit_qty),
                    new HHSParameter("@new_item", item.new_item),
                    new HHSParameter("@redemptionID", item.redemptionID),
                    new HHSParameter("@redemption", item.redemption),
                    new HHSParameter("@discount", item.discount),
                    new HHSParameter("@fileDate", item.fileDate)
                    ));

                sb.Append("upc=");
                sb.Append(item.upc_code_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("upc_pack_size=");
                sb.Append(item.upc_pack_size_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("id=");
                sb.Append(item.id);
                sb.Append(HHSConsts.CRLF);
                sb.Append("pack_size=");
                sb.Append(item.pack_size_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("line_id=");
                sb.Append(item.line_id_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_qty=");
                sb.Append(item.unit_qty_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("ref_no=");
                sb.Append(item.ref_no.Replace("'", "_"));
                sb.Append(HHSConsts.CRLF);
                sb.Append("description=");
                sb.Append(item.description);
                sb.Append(HHSConsts.CRLF);
                sb.Append("department=");
                sb.Append(item.department);
                sb.Append(HHSConsts.CRLF);
                sb.Append("vendor_id=");
                sb.Append(item.vendor_id);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_cost=");
                sb.Append(item.unit_cost_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_list=");
                sb.Append(item.unit_list_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("new_item=");
                sb.Append(item.new_item);
                sb.Append(HHSConsts.CRLF);
                sb.Append("redemptionID=");
                sb.Append(item.redemptionID);
                sb.Append(HHSConsts.CRLF);
                sb.Append("redemption=");
                sb.Append(item.redemption_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("discount=");
                sb.Append(item.discount_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("fileDate=");
                sb.Append(item.fileDate);
                ExceptionLoggingService.Instance.WriteLog(2, sb.ToString());

                ExceptionLoggingService.Instance.EndAction("InsertInventoryItem");
            }
            catch (Exception e)
            {
                ExceptionLoggingService.Instance.EndAction("InsertInventoryItem error");
                throw e;
            }
        }

        /// <summary>
        /// The column list fits only the delivery layout, with invoice_no, nonstock and
        /// vendor_item. Single quotes in invoice_no become underscores, the same way as ref_no for
        /// inventory.
        /// </summary>
        private static void InsertDeliveryItem(SqlCeConnection conn, Models.Delivery item, Models.WorkTableEntry wentry)
        {
            ExceptionLoggingService.Instance.BeginAction("InsertDeliveryItem");
            try
            {
                string sql = "INSERT INTO \"" + wentry.TableName + "\" (line_id, invoice_no, upc_code, description, department, vendor_id, upc_pack_size, id, pack_size, unit_cost, unit_list, unit_qty, nonstock, new_item, vendor_item, redemptionID, redemption, discount, fileDate) VALUES (@line_id, @invoice_no, @upc_code, @description, @department, @vendor_id, @upc_pack_size, @id, @pack_size, @unit_cost, @unit_list, @unit_qty, @nonstock, @new_item, @vendor_item, @redemptionID, @redemption, @discount, @fileDate)";

                StringBuilder sb = new StringBuilder();

                ExecuteNonQuery(conn, ReplaceParameters(
                    sql,
                    new HHSParameter("@line_id", item.line_id),
                    new HHSParameter("@invoice_no", item.invoice_no.Replace("'", "_")),
                    new HHSParameter("@upc_code", item.upc_code_update),
                    new HHSParameter("@description", item.description),
                    new HHSParameter("@department", item.department),
                    new HHSParameter("@vendor_id", item.vendor_id),
                    new HHSParameter("@upc_pack_size", item.upc_pack_size),
                    new HHSParameter("@pack_size", item.pack_size_update),
                    new HHSParameter("@id", item.id),
                    new HHSParameter("@unit_cost", item.unit_cost),
                    new HHSParameter("@unit_list", item.unit_list),
                    new HHSParameter("@unit_qty", item.unit_qty),
                    new HHSParameter("@nonstock", item.nonstock),
                    new HHSParameter("@new_item", item.new_item),
                    new HHSParameter("@vendor_item", item.vendor_item),
                    new HHSParameter("@redemptionID", item.redemptionID),
                    new HHSParameter("@redemption", item.redemption),
                    new HHSParameter("@discount", item.discount),
                    new HHSParameter("@fileDate", item.fileDate)
                    ));

                sb.Append("upc=");
                sb.Append(item.upc_code_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("upc_pack_size=");
                sb.Append(item.upc_pack_size_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("id=");
                sb.Append(item.id);
                sb.Append(HHSConsts.CRLF);
                sb.Append("pack_size=");
                sb.Append(item.pack_size_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("line_id=");
                sb.Append(item.line_id_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_qty=");
                sb.Append(item.unit_qty_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("invoice_no=");
                sb.Append(item.invoice_no.Replace("'", "_"));
                sb.Append(HHSConsts.CRLF);
                sb.Append("description=");
                sb.Append(item.description);
                sb.Append(HHSConsts.CRLF);
                sb.Append("department=");
                sb.Append(item.department);
                sb.Append(HHSConsts.CRLF);
                sb.Append("vendor_id=");
                sb.Append(item.vendor_id);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_cost=");
                sb.Append(item.unit_cost_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_list=");
                sb.Append(item.unit_list_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("nonstock=");
                sb.Append(item.nonstock);
                sb.Append(HHSConsts.CRLF);
                sb.Append("new_item=");
                sb.Append(item.new_item);
                sb.Append(HHSConsts.CRLF);
                sb.Append("vendor_item=");
                sb.Append(item.vendor_item);
                sb.Append(HHSConsts.CRLF);
                sb.Append("redemptionID=");
                sb.Append(item.redemptionID);
                sb.Append(HHSConsts.CRLF);
                sb.Append("redemption=");
                sb.Append(item.redemption_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("discount=");
                sb.Append(item.discount_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("fileDate=");
                sb.Append(item.fileDate);
                ExceptionLoggingService.Instance.WriteLog(2, sb.ToString());

                ExceptionLoggingService.Instance.EndAction("InsertDeliveryItem");
            }
            catch (Exception e)
            {
                ExceptionLoggingService.Instance.EndAction("InsertDeliveryItem error");
                throw e;
            }
        }

        /// <summary>
        /// Unlike the inventory update, this one leaves the pack sizes alone and instead rewrites
        /// redemptionID, redemption and discount. Rows are matched by UPC and line_id in the same
        /// way.
        /// </summary>
        protected static void UpdateDeliveryItem(SqlCeConnection conn, Models.Delivery item, Models.WorkTableEntry wentry)
        {
            ExceptionLoggingService.Instance.BeginAction("UpdateDeliveryItem");
            try
            {
                string sql = "UPDATE \"" + wentry.TableName + "\" SET description=@description, department=@department, unit_cost=@unit_cost, unit_list=@unit_list, unit_qty=@unit_qty, redemptionID=@redemptionID, redemption=@redemption, discount=@discount, fileDate=@fileDate WHERE upc_code@upc_code AND line_id@line_id";

                StringBuilder sb = new StringBuilder();

                ExecuteNonQuery(conn, ReplaceParameters(
                    sql,
                    new HHSParameter("@description", item.description),
                    new HHSParameter("@department", item.department),
                    new HHSParameter("@unit_cost", item.unit_cost),
                    new HHSParameter("@unit_list", item.unit_list),
                    new HHSParameter("@unit_qty", item.unit_qty),
                    new HHSParameter("@redemptionID", item.redemptionID),
                    new HHSParameter("@redemption", item.redemption),
                    new HHSParameter("@discount", item.discount),
                    new HHSParameter("@fileDate", item.fileDate),
                    new HHSParameter("@upc_code", item.upc_code_update).Comparator(),
                    new HHSParameter("@line_id", item.line_id).Comparator()
                    ));

                sb.Append("upc=");
                sb.Append(item.upc_code_update);
                sb.Append(HHSConsts.CRLF);
                sb.Append("line_id=");
                sb.Append(item.line_id_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_qty=");
                sb.Append(item.unit_qty_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("description=");
                sb.Append(item.description);
                sb.Append(HHSConsts.CRLF);
                sb.Append("department=");
                sb.Append(item.department);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_cost=");
                sb.Append(item.unit_cost_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("unit_list=");
                sb.Append(item.unit_list_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("redemptionID=");
                sb.Append(item.redemptionID);
                sb.Append(HHSConsts.CRLF);
                sb.Append("redemption=");
                sb.Append(item.redemption_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("discount=");
                sb.Append(item.discount_str);
                sb.Append(HHSConsts.CRLF);
                sb.Append("fileDate=");
                sb.Append(item.fileDate);
                ExceptionLoggingService.Instance.WriteLog(2, sb.ToString());

                ExceptionLoggingService.Instance.EndAction("UpdateDeliveryItem");
            }
            catch (Exception e)
            {
                ExceptionLoggingService.Instance.EndAction("UpdateDeliveryItem error");
                throw e;
            }
        }

        /// <summary>
        /// Delivery counterpart of InsertInventoryItem: it uses the persistent or a temporary
        /// connection, and errors are reported, not thrown.
        /// </summary>
        public void InsertDeliveryItem(Models.Delivery item)
        {
            if (UsePersistentConnection)
            {
                try
                {
                    InsertDeliveryItem(PersistentConnection, item, workTableEntry);
                }
                catch (Exception e)
                {
                    ReportException("InsertDeliveryItem", e);
                }
            }
            else
            {
                using (SqlCeConnection conn = new SqlCeConnection(this.connectionString))
                {
                    conn.Open();
                    try
                    {
                        InsertDeliveryItem(conn, item, workTableEntry);
                    }
                    catch (Exception e)
                    {
                        ReportException("InsertDeliveryItem", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Anything that is not a DataSet, null included, returns before any delete. Otherwise all
        /// existing rows are removed first, even when the DataSet has no tables. Only the first
        /// table is copied. An insert that fails throws and stops the loop, and the rows inserted
        /// before it stay. Totals are not recalculated here.
        /// </summary>
        public static void TransferDataIntoWorkTable(SqlCeConnection conn, object ods, Models.WorkTableEntry wentry)
        {
            if (!(ods is DataSet))
                return;

            DataSet ds = (DataSet)ods;

            // if any old data exists in the work table, delete it first
            if (RecordCount(conn, wentry.TableName, "") > 0)
            {
                ExecuteNonQuery(conn, "DELETE FROM \"" + wentry.TableName + "\"");
            }

            // start the actual transfer
            if (ds != null && ds.Tables.Count > 0)
            {
                if (wentry.fileType == HHSConsts.RecordTypes.Delivery)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        InsertDeliveryItem(conn, ExtractDelivery(row), wentry);
                    }
                }
                else
                    if (wentry.fileType == HHSConsts.RecordTypes.Inventory)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            InsertInventoryItem(conn, ExtractInventory(row), wentry);
                        }
                    }
            }
        }

        /// <summary>
        /// This wrapper always opens its own connection, even when the persistent connection is in
        /// use.
        /// </summary>
        public void TransferDataIntoWorkTable(object ods)
        {
            using (SqlCeConnection conn = new SqlCeConnection(this.connectionString))
            {
                conn.Open();
                try
                {
                    TransferDataIntoWorkTable(conn, ods, workTableEntry);
                }
                catch (Exception e)
                {
                    ReportException("TransferDataIntoWorkTable", e);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Reads the delivery columns by name into the model's original-value setters.
        /// pack_size_found is copied from pack_size only after pack_size_str_orig is assigned, so
        /// moving that line earlier would copy whatever pack_size held before. The four columns
        /// SetUpWorkTable adds later go through FieldFilter with a fallback of "" or "0".
        /// </summary>
        protected static Models.Delivery ExtractDelivery(DataRow row)
        {
            Models.Delivery delivery = new Models.Delivery();
            delivery.line_id_str = row["line_id"].ToString();
            delivery.invoice_no = row["invoice_no"].ToString();
            delivery.upc_code = row["upc_code"].ToString();
            delivery.description_orig = row["description"].ToString();
            delivery.department_str_orig = row["department"].ToString();
            delivery.vendor_id = row["vendor_id"].ToString();
            delivery.upc_pack_size_str_orig = row["upc_pack_size"].ToString();
            delivery.pack_size_str_orig = row["pack_size"].ToString();
            delivery.pack_size_found = delivery.pack_size;
            delivery.id_orig = row["id"].ToString();
            delivery.unit_cost_str_orig = row["unit_cost"].ToString();
            delivery.unit_list_str_orig = row["unit_list"].ToString();
            delivery.unit_qty_str_orig = row["unit_qty"].ToString();
            delivery.nonstock_str = row["nonstock"].ToString();
            delivery.new_item_str = row["new_item"].ToString();
            delivery.vendor_item = row["vendor_item"].ToString();
            delivery.redemptionID_orig = FieldFilter(row, "redemptionID", "");
            delivery.redemption_str_orig = FieldFilter(row, "redemption", "0");
            delivery.discount_str_orig = FieldFilter(row, "discount", "0");
            delivery.fileDate = FieldFilter(row, "fileDate", "");
            return delivery;
        }

        /// <summary>
        /// Same mapping as ExtractDelivery, for the inventory layout: ref_no takes the place of
        /// invoice_no, and there are no nonstock or vendor_item fields. The same ordering rule
        /// applies to pack_size_found.
        /// </summary>
        protected static Models.Inventory ExtractInventory(DataRow row)
        {
            Models.Inventory inventory = new Models.Inventory();
            inventory.line_id_str = row["line_id"].ToString();
            inventory.ref_no = row["ref_no"].ToString();
            inventory.upc_code = row["upc_code"].ToString();
            inventory.description_orig = row["description"].ToString();
            inventory.department_str_orig = row["department"].ToString();
            inventory.vendor_id = row["vendor_id"].ToString();
            inventory.upc_pack_size_str_orig = row["upc_pack_size"].ToString();
            inventory.pack_size_str_orig = row["pack_size"].ToString();
            inventory.pack_size_found = inventory.pack_size;
            inventory.id_orig = row["id"].ToString();
            inventory.unit_cost_str_orig = row["unit_cost"].ToString();
            inventory.unit_list_str_orig = row["unit_list"].ToString();
            inventory.unit_qty_str_orig = row["unit_qty"].ToString();
            inventory.new_item_str = row["new_item"].ToString();
            inventory.redemptionID_orig = FieldFilter(row, "redemptionID", "");
            inventory.redemption_str_orig = FieldFilter(row, "redemption", "0");
            inventory.discount_str_orig = FieldFilter(row, "discount", "0");
            inventory.fileDate = FieldFilter(row, "fileDate", "");
            return inventory;
        }
    }
}
