using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;

namespace PDAClient
{
	/// <summary>
	/// DSD handles the file i/o of storing and retrieving DSD
	/// durin DSD processing. It uses a database structure for storing and
	/// retrieving records
	/// </summary>
	public class DSD
	{
		private DBConnection dbconn;
		private int    line_id;			 //line item within DSD
		private string invoice_no;		 //invoice number on DSD
		private double unit_list;		 //list price on item
		private double unit_cost;		 //cost of item
		private int	   nonstock;		 //non-stock flag
		private string description;		 //description of the item
		private double department;		 //department of item
		private string vendor_id;		 //vendor that this belongs to
		private string vendor_item;		 //vendors catalog number
		private int upc_pack_size;		 //upc pack size
		private string siteNbr;		     //site number
		private string id;               // cat id or upc code
        private double unit_qty;         // item qty
        private string tablename;        // table name
		private int pack_size;           // pack size
        /// <summary>
        /// Stays "NEW ITEM" until a lookup or a setter replaces it.
        /// </summary>
        private string upc_code = "NEW ITEM";
        /// <summary>
        /// Uses -1 for true, the same as setNewItem.
        /// </summary>
        private int    new_item = 0;     //  new! (-1=true, 0=false)
        private int cntPkSize = 0;
        private int recordCnt = 0;
        /// <summary>
        /// Descriptions are held with single quotes escaped and unescaped when read, so saveDSD
        /// passes getDescription() to keep the parameter from being escaped twice.
        /// </summary>
        private FormatString fs = null;  // escape single quotes.

		public DSD(string table_name)
		{
			try
			{
				dbconn = DBConnection.GetInstance();
                setDSDTableName(table_name);
				// The table is created only when isValidTable returns -1; an existing table is
				// kept as it is.
				crTableDSD(table_name);
                fs = new FormatString();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.DSD");
			}				
		} //end of constructor

		public DSD(string table_name, string siteNo)
		{
			try
			{
				siteNbr = siteNo;
				dbconn = DBConnection.GetInstance(siteNo);
				setDSDTableName(table_name);
				crTableDSD(table_name);
                fs = new FormatString();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.DSD");
			}
		}

		public int FindUPC(string UPC, int lineId)
		{
			string dynSQL = "";
			int retcode = 0;
			try
			{
				dynSQL = "SELECT * FROM "+ tablename + 
					" WHERE upc_code = @upc_code AND line_id = "+lineId;
				retcode = FindTheUPC(dynSQL, new SqlCeParameter[] { new SqlCeParameter("@upc_code", UPC ?? "") });
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.FindUPC(UPC, lineID)");
			}
			return retcode;
		}

		public int FindUPC(string UPC)
		{
			string dynSQL = "";
			int retcode = 0;
			try
			{
				dynSQL = "SELECT * FROM "+ tablename + 
					" WHERE upc_code = @upc_code ";
				retcode = FindTheUPC(dynSQL, new SqlCeParameter[] { new SqlCeParameter("@upc_code", UPC ?? "") });
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.findUPC(UPC)");
			}
			return retcode;
		}

		/// <summary>
		/// Copies every matching row into the fields in turn, so with several matches the fields
		/// keep the last row. Returns the number of rows matched.
		/// </summary>
		private int	FindTheUPC(string dynSQL, SqlCeParameter[] parms)
		{
			int retcode = 0;
			int Lid = 0;
			try
			{
				System.Data.DataSet ds = new System.Data.DataSet();
				ds = dbconn.getDataSet(dynSQL, parms);
				foreach(DataRow row in ds.Tables[0].Rows)
				{
					setUPCCode(row["upc_code"].ToString());
					setUnitList(row["unit_list"].ToString());
					setUnitCost(row["unit_cost"].ToString());
					setUnitQty(row["unit_qty"].ToString());
					setID(row["upc_code"].ToString());
					setDescription(row["description"].ToString());
					setVendor(row["vendor_id"].ToString());
					setDept(row["department"].ToString());
					setPackSize(row["pack_size"].ToString());
					Lid = Convert.ToInt32(row["line_id"].ToString());
					setLineId(Lid);
					setUPCPackSize(row["upc_pack_size"].ToString());
					retcode++;
				}				
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.FindTheUPC");
			}
			return retcode;
		}

        /// <summary>
        /// Reads the inventory table rather than the DSD table, and clears the fields first so a
        /// barcode with no match leaves defaults. recordCnt and cntPkSize are reset on each call,
        /// so they count only the rows of the current lookup.
        /// </summary>
        public int lookupUPC(string UPC)
        {
            try{

				System.Data.DataSet ds = new System.Data.DataSet();
                string dynSQL = "";
                dynSQL = "SELECT * FROM inventory WHERE UPC = @upc ";
				ds = dbconn.getDataSet(dynSQL, new SqlCeParameter[] { new SqlCeParameter("@upc", UPC ?? "") });
                this.clearRecord();
                cntPkSize = 0;
                recordCnt = 0;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    setUPCCode(row["UPC"].ToString());
                    setUnitList(row["UnitList"].ToString());
                    setUnitCost(row["UnitCost"].ToString());
                    setUnitQty(row["Qty"].ToString());
                    setID(row["ID"].ToString());
                    setDescription(row["description"].ToString());
                    setVendor(row["vendor_id"].ToString());
                    setDept(row["dept"].ToString());
                    setPackSize(row["pksize"].ToString());
                    setUPCPackSize(row["upc_pack_size"].ToString());
                    cntPkSize++;
                    recordCnt++;
                }	
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.lookupUPC");
			}

            return recordCnt;
        }

        /// <summary>
        /// These are the defaults: department 2, pack sizes 1, and amounts 0.
        /// </summary>
        private void clearRecord()
        {
            try
            {
                setUPCCode("");
                setUnitList("0.0");
                setUnitCost("0.0");
                setUnitQty("0");
                setID("");
                setVendorItem("");
                setDescription("");
                setVendor("");
                setDept("2");
                setPackSize("1");
                setUPCPackSize("1");
            }
            catch (Exception err)
            {
                IXTALIA.ExceptionHandler(err, "DSD.clearRecord");
            }
        }

		public void crTableDSD(string tablename)
		{
			try
			{
			if (dbconn.isValidTable(tablename) == -1)
			{
				String dynSQL = "CREATE TABLE "+tablename;
				dynSQL +="(line_id int, invoice_no nvarchar(12), upc_code nvarchar(19), description nvarchar(35), ";
				dynSQL +=" department float, vendor_id nvarchar(10), upc_pack_size int, id nvarchar(19), pack_size int, unit_cost float, ";
                dynSQL +="unit_list float, unit_qty float, nonstock int, new_item int, vendor_item nvarchar(12))";
				dbconn.DBCommand(dynSQL);
			}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.crTableDSD");
			}
		}

        public void saveDSD(string table_name, bool existRecord)
        {
            try
            {
                // A table name of two characters or fewer keeps the current table.
                if (table_name.Length > 2)
                {   
                    if (table_name != tablename)
                    {
                        setDSDTableName(table_name);
                    }
                }
                
                // Nothing is written if the table cannot be queried.
                if (dbconn.isValidTable(tablename) != -1)
                {
                
                    string dynSQL;
                    SqlCeParameter[] parms;

                    if (!existRecord)
                    {
                        // Cut to 12 characters to fit the nvarchar(12) column.
                        if (this.invoice_no.Length > 12)
                            invoice_no = invoice_no.Substring(0, 12);
						dynSQL = "INSERT INTO " + tablename + "( line_id, invoice_no, upc_code, description, department, vendor_id, upc_pack_size, id, pack_size, unit_cost, unit_list, unit_qty, nonstock, new_item, vendor_item) VALUES ( ";
						dynSQL = dynSQL + line_id + ",";
						dynSQL = dynSQL + "@invoice_no,";
						dynSQL = dynSQL + "@upc_code,";
						dynSQL = dynSQL + "@description, ";
						dynSQL = dynSQL + department + ",";
						dynSQL = dynSQL + "@vendor_id, ";
						dynSQL = dynSQL + upc_pack_size + ",";
						dynSQL = dynSQL + "@id, ";
						dynSQL = dynSQL + pack_size + ", ";
						// Numbers are placed directly in the SQL text, so their string form
						// follows the device culture; a decimal comma would split into an extra
						// value.
						dynSQL = dynSQL + unit_cost + ", ";
						dynSQL = dynSQL + unit_list + ", ";
						dynSQL = dynSQL + unit_qty + ", ";
						dynSQL = dynSQL + nonstock + ", ";
						dynSQL = dynSQL + new_item + ",";
						dynSQL = dynSQL + "@vendor_item) ";
						parms = new SqlCeParameter[] {
							new SqlCeParameter("@invoice_no", invoice_no),
							new SqlCeParameter("@upc_code", upc_code ?? ""),
							new SqlCeParameter("@description", getDescription() ?? ""),
							new SqlCeParameter("@vendor_id", vendor_id ?? ""),
							new SqlCeParameter("@id", id ?? ""),
							new SqlCeParameter("@vendor_item", vendor_item ?? "") };
                    }
                    else
                    {
                        // Updates the row with matching barcode and line id; if nothing matches,
                        // no row is changed and no error is raised.
                        dynSQL = "UPDATE " + tablename;
                        dynSQL = dynSQL + " SET description = @description,";
                        dynSQL = dynSQL + " department = " + department + ",";
                        dynSQL = dynSQL + "unit_list = " + unit_list + ",";
                        dynSQL = dynSQL + "unit_qty = " + unit_qty + ",";
                        dynSQL = dynSQL + "unit_cost = " + unit_cost;
                        dynSQL = dynSQL + " WHERE upc_code = @upc_code AND line_id = " + line_id;
                        parms = new SqlCeParameter[] {
                            new SqlCeParameter("@description", getDescription() ?? ""),
                            new SqlCeParameter("@upc_code", upc_code ?? "") };
                    }
                    dbconn.DBCommand(dynSQL, parms);
                }
            }
            catch (Exception err)
            {
                IXTALIA.ExceptionHandler(err, "DSD.saveDSD");
            }
        }

		public System.Data.DataSet getAllUPCDSDRecords(string upc)
		{
			string dynSQL = "";

			dynSQL = "SELECT line_id as Line, upc_code as UPC, description as Descrip ,";
			dynSQL = dynSQL + " unit_qty as Qty, department as Dept , vendor_id as Ven, upc_pack_size as UPCPK, pack_size as PKSize, unit_cost as Cst,";
			dynSQL = dynSQL + " unit_list as Lst FROM "+tablename+" WHERE upc_code = @upc_code";
			return dbconn.getDataSet(dynSQL, new SqlCeParameter[] { new SqlCeParameter("@upc_code", upc ?? "") });
		}

		public System.Data.DataSet getAllFormatDSDRecords()
		{
			string dynSQL = "";

			dynSQL = "SELECT line_id as Line, upc_code as UPC, description as Descrip ,";
			dynSQL = dynSQL + " unit_qty as Qty, department as Dept , vendor_id as Ven, upc_pack_size as UPCPK, pack_size as PKSize, unit_cost as Cst,";
			dynSQL = dynSQL + " unit_list as Lst FROM "+tablename;
			return dbconn.getDataSet(dynSQL);
		}

		// Sets the DSD table name
		public void setDSDTableName(string table_name)
		{
			tablename = table_name;
		}
		

		# region - Line Id

		public void setLineId(int lineId)
		{
			line_id = lineId;
		}

		/// <summary>
		/// Returns one more than the highest line id, or 1 when the table is empty (MAX gives NULL)
		/// or the query fails.
		/// </summary>
		public int getNewLineId()
		{
			string dynSql = "";
			int retVal = 1;

			try
			{
                dynSql = "SELECT max(line_id)+1 as tItems FROM " + tablename;
				System.Data.DataSet ds = dbconn.getDataSet(dynSql);
				foreach (DataRow row in ds.Tables[0].Rows)
				{	
					if ( row["tItems"].ToString() == "")
					{
						retVal = 1;
					}
					else
					{
						retVal = Convert.ToInt32(row["tItems"].ToString());
					}
				}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.getNewLineId");
			}
			return retVal;
		}

		public int getLineId()
		{
			return line_id;
		}

		#endregion

		# region - Invoice No.

		public void setInvoiceNbr(string invoiceNbr)
		{
			invoice_no = invoiceNbr;
		}

		public string getInvoiceNbr()
		{
			return invoice_no;
		}

		#endregion

        #region - UPC

        public void setUPCCode(string UPCCode)
        {
            upc_code = UPCCode;
        }

        public string getUPCCode()
        {
            return upc_code;
        }

        #endregion
		
		# region - Unit List
		
		public void setUnitList(string unitList)
		{
			unit_list = Convert.ToDouble(unitList) ;
		}

		public double getUnitList()
		{
			return unit_list;
		}

		#endregion

		# region - Unit Cost
		
		public void setUnitCost(string unitCost)
		{
			unit_cost = Convert.ToDouble(unitCost);
		}

		public double getUnitCost()
		{
			return unit_cost;
		}

		#endregion
		
		# region - Non-Stock

		public void setNonStock(string nonStock)
		{
			nonstock = Convert.ToInt32(nonStock);
		}

        #endregion

        #region - UNIT QTY

        public void setUnitQty(string UQty)
        {
            try
            {
                if (UQty.Length > 0)
                    unit_qty = Convert.ToDouble(UQty);
                else
                    unit_qty = 0;
            }
            catch (Exception err)
            {
                IXTALIA.ExceptionHandler(err, "DSD.setUnitQty");
                unit_qty = 0;
            }
        }

        public double getUnitQty()
        {
            return unit_qty;
        }
        #endregion

        #region - New Item

        /// <summary>
        /// Stored as -1 for true and 0 for false.
        /// </summary>
        public void setNewItem(bool isNew)
        {
            new_item = isNew == true ? -1 : 0;
        }

        public void setNewItem()
        {
            new_item = -1;  // -1=true
        }
        #endregion

        #region - ID - catalog Id or UPC code

        public void setID(string a_ID)
        {
            id = a_ID;
        }

        public string getID()
        {
            return id;
        }

        #endregion

        #region - Description

        public void setDescription(string descrip)
        {
            try{
                if (fs == null)
                    fs = new FormatString();
                if (descrip != null && descrip != "")
                    description = fs.SQLString(descrip);
                else
                    description = descrip;
            }
            catch(Exception err)
            {
                IXTALIA.ExceptionHandler(err, "DSD.setDescription");
            }
        }

        public String getDescription()
        {
            try{
                if (fs == null)
                    fs = new FormatString();
                if (description != null && description != "")
                    return fs.unSQLString(description);
                else
                    return description;
                }
            catch(Exception err)
            {
                IXTALIA.ExceptionHandler(err, "DSD.getDescription");
                return "";
            }
        }

        #endregion

		# region - Department

        public void setDept(string dept)
        {
            try
            {
                if (dept.Length > 0)
                    department = Convert.ToDouble(dept);
                else
                    department = 2; // Grocery
            }
            catch (Exception err)
            {
                IXTALIA.ExceptionHandler(err, "DSD.setDept");
                department = 2; // Grocery
            }
        }

        /// <summary>
        /// Example: 2 becomes "2.00".
        /// </summary>
        public String getDept()
        {
            return department.ToString("0.00");
        }

		#endregion

		# region - Vendor

		public void setVendor(string vendorID)
		{
			vendor_id = vendorID;
		}

		public string getVendor()
		{
			return vendor_id;
		}

		#endregion

		#region - Pack Size

		public void setPackSize(string pksize)
		{
			try
			{
				if (pksize.Length > 0)
					pack_size = Convert.ToInt32(pksize);
				else
					pack_size = 1;
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.setPackSize");
				pack_size = 1;
			}
		}

        #endregion

        #region - Vendor Item

        public void setVendorItem(string ven_item)
        {
            vendor_item = ven_item;
        }

        #endregion

        public int getPackSize()
        {
            return pack_size;
        }

        # region - UPC Pack Size

        /// <summary>
        /// Empty input gives 0 here, while a parse failure gives 1.
        /// </summary>
        public void setUPCPackSize(string upcpksize)
		{
			try
			{
				if (upcpksize.Length > 0)
					upc_pack_size = Convert.ToInt32(upcpksize);
				else
					upc_pack_size = 0;
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSD.setUPCPackSize");
				upc_pack_size = 1;
			}
		}

		public int getUPCPackSize()
		{
			return upc_pack_size;
		}

		#endregion

        public int countPkSize()
        {
            return cntPkSize;
        }

		#region - Close()
		public void Close()
		{
            fs = null;
        }
		#endregion
	}
}
