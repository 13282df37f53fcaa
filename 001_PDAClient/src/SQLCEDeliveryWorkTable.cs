/*
 * Delivery-specific access to one SQL CE work table with record type Delivery. Queries are built
 * from text templates by SQLCEHHSDBUtils.ReplaceParameters, run through the inherited
 * ExecuteQuery, and their rows are mapped by ExtractDelivery. Updates and the DSD header load use
 * the inherited persistent connection when UsePersistentConnection is set; otherwise they open a
 * short-lived connection of their own. Errors on those paths are reported rather than rethrown.
 * After its first load the DSD header is kept in the inherited dsdHeader field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using static PDAClient.HHSConsts;
using PDAClient.Models;

namespace PDAClient
{
    public class SQLCEDeliveryWorkTable : SQLCEWorkTable
    {
        /// <summary>
        /// Both constructors fix the record type to Delivery and pass the other arguments on to
        /// SQLCEWorkTable.
        /// </summary>
        public SQLCEDeliveryWorkTable(SQLCEHHSMainDB maindb, string name, bool allowNew, int SiteNo, bool skipSetup)
            : base(maindb, RecordTypes.Delivery, name, allowNew, SiteNo, skipSetup)
        {
        }

        public SQLCEDeliveryWorkTable(SQLCEHHSMainDB maindb, string tablename, int SiteNo, bool skipSetup)
            : base(maindb, RecordTypes.Delivery, tablename, SiteNo, skipSetup)
        {
        }

        /// <summary>
        /// Reads every row of the work table. If bCheckRedemption is set and the DSD header tracks
        /// redemption as a separate line, each returned delivery gets redemption_str_orig = '0.00'.
        /// An empty or missing result gives an empty list, not null.
        /// </summary>
        public List<Delivery> GetDeliveryItems(bool bCheckRedemption)
        {
            const string query = @"SELECT * FROM @tablename";
            string stmt;
            List<Delivery> result = new List<Delivery>();
            bool bStatus = false;
            if(bCheckRedemption)
            {
                DSDHeaderModel dsd = GetDSDHeader();
                if(dsd.trackRedemEnum == DSDHeaderModel.TrackRedemptionTypes.SeparateLine)
                {
                    bStatus = true;
                }
            }
            // The table name is substituted into the SQL text through TableName(); it is not sent
            // as a command parameter.
            stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName()
                });
            DataSet data = ExecuteQuery(stmt);
            if(data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                DataRowCollection rows = data.Tables[0].Rows;
                foreach(DataRow row in rows)
                {
                    var delivery = ExtractDelivery(row);
                    if(bStatus)
                    {
                        delivery.redemption_str_orig = "0.00";
                    }
                    result.Add(delivery);
                }
            }
            return result;
        }

        public Delivery FindDelivery(string UPC)
        {
            return GetLastDelivery(UPC, -1);
        }

        public Delivery FindDelivery(string UPC, int lineId)
        {
            return GetLastDelivery(UPC, lineId);
        }

        /// <summary>
        /// The template has no operator between upc_code and its placeholder, so the text
        /// Comparator() puts there must carry the comparison. A negative lineId leaves the line
        /// unrestricted. If several rows match, the last row returned is used; no match gives null.
        /// </summary>
        private Delivery GetLastDelivery(string UPC, int lineId)
        {
            const string query = @"SELECT * FROM @tablename WHERE upc_code@upc_code";
            string stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName(),
                    new HHSParameter("@upc_code", UPC).Comparator()
                });
            if(lineId >= 0)
            {
                stmt += SQLCEHHSDBUtils.ReplaceParameters(" AND line_id@line_id", new HHSParameter[]
                    {
                        new HHSParameter("@line_id", lineId).Comparator()
                    });
            }
            DataSet data = ExecuteQuery(stmt);
            if(data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                var rows = data.Tables[0].Rows;
                return ExtractDelivery(rows[rows.Count - 1]);
            }
            return null;
        }

        /// <summary>
        /// The caller decides, through exists, whether the row is updated in place or inserted as
        /// new.
        /// </summary>
        public void SaveDelivery(Delivery delivery, bool exists)
        {
            if (exists)
                UpdateDelivery(delivery);
            else
                InsertDeliveryItem(delivery);
        }

        /// <summary>
        /// Failures are passed to ReportException and do not reach the caller on either connection
        /// path.
        /// </summary>
        public void UpdateDelivery(Delivery delivery)
        {
            if(UsePersistentConnection)
            {
                try
                {
                    UpdateDeliveryItem(PersistentConnection, delivery, workTableEntry);
                }
                catch(Exception ex)
                {
                    SQLCEHHSDBUtils.ReportException("UpdateDelivery", ex);
                }
            }
            else
            {
                using(SqlCeConnection db = new SqlCeConnection(connectionString))
                {
                    // An exception from Open is outside the try, so it reaches the caller; the
                    // using block still disposes the connection.
                    db.Open();

                    try
                    {
                        UpdateDeliveryItem(db, delivery, workTableEntry);
                    }
                    catch(Exception ex)
                    {
                        SQLCEHHSDBUtils.ReportException("UpdateDelivery", ex);
                    }
                    finally
                    {
                        db.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The aliases give short names to the returned columns. The WHERE clause is added only for
        /// a non-empty upc, so an empty upc returns the whole table.
        /// </summary>
        private string DeliveryViewQuery(string upc)
        {
            string query =
                @"SELECT line_id as Line, upc_code as UPC, description as Descrip, unit_qty as Qty, department as Dept " +
                     ", vendor_id as Ven, upc_pack_size as UPCPK, pack_size as PKSize, unit_cost as Cst, unit_list as Lst " +
                     @"FROM @tablename";
            if(!String.IsNullOrEmpty(upc))
            {
                query += @" WHERE upc_code@upc_code";
            }
            return query;
        }

        public DataSet GetDeliveryView()
        {
            string query = DeliveryViewQuery("");
            string stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName()
                });
            return ExecuteQuery(stmt);
        }

        public DataSet GetDeliveryView(string upc)
        {
            string query = DeliveryViewQuery(upc);
            string stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName(),
                    new HHSParameter("@upc_code", upc).Comparator()
                });
            return ExecuteQuery(stmt);
        }

        /// <summary>
        /// The header is loaded only while the cached dsdHeader is null, using EnsureDSDHeader on
        /// whichever connection is in use. Later calls return the same cached object.
        /// </summary>
        public DSDHeaderModel GetDSDHeader()
        {
            if(dsdHeader == null)
            {
                if(UsePersistentConnection)
                {
                    try
                    {
                        EnsureDSDHeader(PersistentConnection);
                    }
                    catch(Exception ex)
                    {
                        SQLCEHHSDBUtils.ReportException("GetDSDHeader", ex);
                    }
                }
                else
                {
                    using(SqlCeConnection db = new SqlCeConnection(connectionString))
                    {
                        db.Open();

                        try
                        {
                            EnsureDSDHeader(db);
                        }
                        catch(Exception ex)
                        {
                            SQLCEHHSDBUtils.ReportException("GetDSDHeader", ex);
                        }
                        finally
                        {
                            db.Close();
                        }
                    }
                }
            }
            ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Verbose,
                                                      "GetDSDHeader>name='" + dsdHeader.Name + "' work table=" +
                                                      dsdHeader.WorkTableName + " delivey date='" +
                                                      dsdHeader.deliveryDate + "'");
            return dsdHeader;
        }

        /// <summary>
        /// Writes the current header back through InsertDSDHeader, loading it first if it has not
        /// been read yet.
        /// </summary>
        public void SaveDSDHeader()
        {
            InsertDSDHeader(GetDSDHeader(), true);
        }
    }
}
