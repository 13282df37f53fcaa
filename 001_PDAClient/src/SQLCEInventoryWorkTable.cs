/*
 * Inventory version of the delivery work table, wrapping one SQL CE work table with record type
 * Inventory. Queries are built with SQLCEHHSDBUtils.ReplaceParameters, run through the inherited
 * ExecuteQuery, and their rows are mapped with ExtractInventory. Updates use the persistent
 * connection when UsePersistentConnection is set, and otherwise a connection opened for that call.
 * They report errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using static PDAClient.HHSConsts;
using PDAClient.Models;

namespace PDAClient
{
    public class SQLCEInventoryWorkTable : SQLCEWorkTable
    {
        public SQLCEInventoryWorkTable(SQLCEHHSMainDB maindb, string name, bool allowNew, int SiteNo, bool skipSetup)
            : base(maindb, RecordTypes.Inventory, name, allowNew, SiteNo, skipSetup)
        {
        }

        public SQLCEInventoryWorkTable(SQLCEHHSMainDB maindb, string tablename, int SiteNo, bool skipSetup)
            : base(maindb, RecordTypes.Inventory, tablename, SiteNo, skipSetup)
        {
        }

        /// <summary>
        /// Returns one Inventory per table row, or an empty list when the query yields no data.
        /// </summary>
        public List<Inventory> GetInventoryItems()
        {
            ExceptionLoggingService.Instance.Coverage("SQLCEDeliveryWorkTable.GetInventories");
            const string query = @"SELECT * FROM @tablename";
            string stmt;
            List<Inventory> result = new List<Inventory>();
            stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName()
                });
            DataSet data = ExecuteQuery(stmt);
            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                DataRowCollection rows = data.Tables[0].Rows;
                foreach (DataRow row in rows)
                {
                    result.Add(ExtractInventory(row));
                }
            }
            return result;
        }

        public Inventory FindInventory(string UPC)
        {
            ExceptionLoggingService.Instance.Coverage("SQLCEInventoryWorkTable.FindInventory");
            return GetLastInventory(UPC, -1);
        }

        public Inventory FindInventory(string UPC, int lineId)
        {
            return GetLastInventory(UPC, lineId);
        }

        /// <summary>
        /// Comparator() supplies the operator for upc_code, and a negative lineId leaves the line
        /// unrestricted. When several rows match, the last one returned wins; no match yields null.
        /// </summary>
        private Inventory GetLastInventory(string UPC, int lineId)
        {
            const string query = @"SELECT * FROM @tablename WHERE upc_code@upc_code";
            string stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName(),
                    new HHSParameter("@upc_code", UPC).Comparator()
                });
            if (lineId >= 0)
            {
                stmt += SQLCEHHSDBUtils.ReplaceParameters(" AND line_id@line_id", new HHSParameter[]
                    {
                        new HHSParameter("@line_id", lineId).Comparator()
                    });
            }
            DataSet data = ExecuteQuery(stmt);
            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                var rows = data.Tables[0].Rows;
                return ExtractInventory(rows[rows.Count - 1]);
            }
            return null;
        }

        /// <summary>
        /// exists alone selects update or insert; nothing here checks the table to confirm it.
        /// </summary>
        public void SaveInventory(Inventory inventory, bool exists)
        {
            if (exists)
                UpdateInventory(inventory);
            else
                InsertInventoryItem(inventory);
        }

        /// <summary>
        /// Errors from UpdateInventoryItem are reported and swallowed on both connection paths.
        /// </summary>
        public void UpdateInventory(Inventory inventory)
        {
            if (UsePersistentConnection)
            {
                try
                {
                    UpdateInventoryItem(PersistentConnection, inventory, workTableEntry);
                }
                catch (Exception ex)
                {
                    SQLCEHHSDBUtils.ReportException("UpdateInventory", ex);
                }
            }
            else
            {
                using (SqlCeConnection db = new SqlCeConnection(connectionString))
                {
                    // An exception from Open is outside the try and reaches the caller, while the
                    // using block still disposes the connection.
                    db.Open();

                    try
                    {
                        UpdateInventoryItem(db, inventory, workTableEntry);
                    }
                    catch (Exception ex)
                    {
                        SQLCEHHSDBUtils.ReportException("UpdateInventory", ex);
                    }
                    finally
                    {
                        db.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Fewer columns than the delivery view: there are no vendor or cost fields. The WHERE
        /// clause is appended only for a non-empty upc.
        /// </summary>
        private string InventoryViewQuery(string upc)
        {
            string query =
                @"SELECT line_id as Line, upc_code as UPC, description as Descrip, unit_qty as Qty, department as Dept, upc_pack_size as UPCPK, pack_size as PKSize FROM @tablename";
            if (!String.IsNullOrEmpty(upc))
            {
                query += @" WHERE upc_code@upc_code";
            }
            return query;
        }

        public DataSet GetInventoryView()
        {
            string query = InventoryViewQuery("");
            string stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName()
                });
            return ExecuteQuery(stmt);
        }

        /// <summary>
        /// With an empty upc this returns the same rows as GetInventoryView().
        /// </summary>
        public DataSet GetInventoryView(string upc)
        {
            string query = InventoryViewQuery(upc);
            string stmt = SQLCEHHSDBUtils.ReplaceParameters(query, new HHSParameter[]
                {
                    new HHSParameter("@tablename", workTableEntry.TableName).TableName(),
                    new HHSParameter("@upc_code", upc).Comparator()
                });
            return ExecuteQuery(stmt);
        }
    }
}
