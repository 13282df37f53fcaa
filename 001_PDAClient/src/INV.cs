/*
 * Keeps one inventory line in memory and moves it between its fields and a line table whose name
 * is given at construction; the constructors create that table when the connection reports it
 * missing. The FindUPC overloads build a SELECT against that table and pass it to FindTheUPC,
 * which copies each matched row into the fields in turn, so after several matches the fields hold
 * the last row. lookupUPC does the same against the fixed inventory table, which uses different
 * column names, and records the count that countPkSize returns. saveINV writes the current fields
 * back as an INSERT or an UPDATE. Callers fill the fields through the string-taking setters before
 * saving.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace PDAClient
{
	public class INV
	{
		/// <summary>
		/// Connection from DBConnection.GetInstance; every query in this class goes through it.
		/// </summary>
		private DBConnection dbconn = null;
		/// <summary>
		/// Stays "NEW ITEM" until a setter, a lookup or clearRecord replaces it.
		/// </summary>
		private string upc_code = "NEW ITEM";       //UPC of item
		/// <summary>
		/// Together with upc_code, this is the key the UPDATE in saveINV matches on.
		/// </summary>
		private int line_id;
		private double unit_list, unit_cost;
		/// <summary>
		/// invoice_no is written to the ref_no column and is cut to 12 characters in saveINV.
		/// </summary>
		private String description, invoice_no;		//Item description
		/// <summary>
		/// Stored as a double and formatted with two decimals by getDept; it falls back to 2 when
		/// the input is empty or unparsable.
		/// </summary>
		private double department;
		private string vendor_id;
		private int upc_pack_size;
		private int pack_size;
		/// <summary>
		/// Rows matched by the last lookupUPC, returned by countPkSize.
		/// </summary>
		private int	cntPkSize = 0;
		/// <summary>
		/// Same count as cntPkSize, returned by lookupUPC itself.
		/// </summary>
		private int	recordCnt = 0;
		private string siteNbr;
		private string id;
		private double unit_qty;
		/// <summary>
		/// -1 marks a new item and 0 an existing one; saved to the new_item column.
		/// </summary>
		private int new_item = 0;
		private string tablename;
		/// <summary>
		/// Transforms descriptions on set and get; it is rebuilt on demand after Close.
		/// </summary>
		private FormatString fs = null;

		/// <summary>
		/// Errors go to IXTALIA.ExceptionHandler instead of being thrown, so construction never
		/// fails outright; a failing step skips the steps after it.
		/// </summary>
		public INV (string table_name)
		{
			try
			{
				dbconn = DBConnection.GetInstance();
				setINVTableName(table_name);
				crTableINV(table_name);
				fs = new FormatString();
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.INV");
			}
		}

		/// <summary>
		/// Same steps as the other constructor, but it uses the site-specific DBConnection instance
		/// and keeps the site number.
		/// </summary>
		public INV (string table_name, string siteNo)
		{
			try
			{
				siteNbr = siteNo;
				dbconn = DBConnection.GetInstance(siteNo);				
				setINVTableName(table_name);
				crTableINV(table_name);
				fs = new FormatString();
             }
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.INV");
			}
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s; null is returned unchanged.
		/// </summary>
		private static string sqlText(string value)
		{
			return (value == null) ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Matches on both UPC and line id; returns the number of rows FindTheUPC copied, or 0 when
		/// building the query fails.
		/// </summary>
		public int FindUPC (String UPC, int lineId)
		{
			string dynSQL = "";
			int cnt = 0;
			try
			{
				dynSQL = "SELECT * FROM " + tablename + " WHERE upc_code = '" + sqlText(UPC) + "' AND line_id = " + lineId;
				cnt = FindTheUPC(dynSQL);
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.FindUPC(UPC, lineId)");
			}
			return cnt;
		}

		/// <summary>
		/// Matches every line with this UPC; when several match, the fields end up holding the last
		/// row read.
		/// </summary>
		public int FindUPC (String UPC)
		{
			string dynSQL = "";
			int cnt = 0;
			try
			{
				dynSQL = "SELECT * FROM " + tablename + " WHERE upc_code = '" + sqlText(UPC) + "' ";
				cnt = FindTheUPC(dynSQL);
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.FindUPC(UPC)");
			}
			return cnt;
		}

		/// <summary>
		/// Runs any query whose rows carry the line-table columns and copies each row into the
		/// fields; id is taken from upc_code. The count covers only rows finished before an
		/// exception, because the handler swallows the error and ends the loop.
		/// </summary>
		public int FindTheUPC (string dynSQL)
		{
			int lineId = 0;
			int cnt = 0;
			try	
			{
				DataSet invSet = new DataSet();
				invSet = dbconn.getDataSet(dynSQL);

				foreach(DataRow r in invSet.Tables[0].Rows)
				{
					this.setUPCCode(r["upc_code"].ToString());
					this.setUnitList(r["unit_list"].ToString());
					this.setUnitCost(r["unit_cost"].ToString());
					this.setUnitQty(r["unit_qty"].ToString());
					this.setID(r["upc_code"].ToString());
					this.setDescription(r["description"].ToString());
					this.setVendor(r["vendor_id"].ToString());
					this.setDept(r["department"].ToString());
					this.setPackSize(r["pack_size"].ToString());
					this.setUPCPackSize(r["upc_pack_size"].ToString());
					// A non-numeric line_id throws here and stops the loop with the count so far.
					lineId = Convert.ToInt32(r["line_id"].ToString());
					this.setLineId(lineId);
					cnt++;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.FindTheUPC");
			}
			return cnt;
		}

		/// <summary>
		/// Reads the fixed inventory table filled by InvFile, not tablename, using that table's
		/// column names (UPC, UnitList, Qty, dept, pksize). The fields are reset first, so a miss
		/// leaves defaults rather than the previous item.
		/// </summary>
		public int lookupUPC (string UPC)
		{
			try
			{
				DataSet invSet = new DataSet();
				string dynSQL = "";
				dynSQL = "SELECT * FROM inventory WHERE UPC = '" + sqlText(UPC) + "' ";
				invSet = dbconn.getDataSet(dynSQL);
				this.clearRecord();
				// Both counters restart, so the return value and countPkSize reflect only this
				// lookup.
				cntPkSize = 0;
				recordCnt = 0;
				foreach(DataRow r in invSet.Tables[0].Rows)
				{
					this.setUPCCode(r["UPC"].ToString());
					this.setUnitList(r["UnitList"].ToString());
					this.setUnitCost(r["UnitCost"].ToString());
					this.setUnitQty(r["Qty"].ToString());
					this.setID(r["ID"].ToString());
					this.setDescription(r["description"].ToString());
					this.setVendor(r["vendor_id"].ToString());
					this.setDept(r["dept"].ToString());
					this.setPackSize(r["pksize"].ToString());
					this.setUPCPackSize(r["upc_pack_size"].ToString());
					cntPkSize++;
					recordCnt++;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.lookupUPC");
			}
			return recordCnt;
		}

		/// <summary>
		/// Defaults are quantity 1, department 2, both pack sizes 1, prices 0 and empty text.
		/// </summary>
		private void clearRecord()
		{
			try
			{
				this.setUPCCode("");
				this.setUnitList("0.0");
				this.setUnitCost("0.0");
				this.setUnitQty("1");
				this.setID("");
				this.setDescription("");
				this.setVendor("");
				this.setDept("2");
				this.setPackSize("1");
				this.setUPCPackSize("1");
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.clearRecord");
			}
		}

		/// <summary>
		/// Creates the table only when isValidTable returns -1, so an existing table keeps its
		/// rows. The columns match what saveINV writes and FindTheUPC reads.
		/// </summary>
		public void crTableINV (string tablename)
		{
			try
			{
				if (dbconn.isValidTable(tablename) == -1) // If doesnt exist
				{
					string dynSQL = "CREATE TABLE " + tablename;
					dynSQL = dynSQL + "(line_id int, ref_no nvarchar(20), upc_code nvarchar(19), description nvarchar(35), ";
					dynSQL = dynSQL + " department float, vendor_id nvarchar(10), upc_pack_size int, id nvarchar(19), pack_size int, unit_cost float, ";
					dynSQL = dynSQL + "unit_list float, unit_qty float, new_item int)";
					dbconn.DBCommand(dynSQL);
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.crTableINV");
			}
		}

		/// <summary>
		/// A table name longer than two characters becomes the current table before writing;
		/// shorter names keep the current one. Nothing is written unless the table is reported
		/// valid.
		/// </summary>
		public void saveINV (String table_name, bool existRecord)
		{
			try
			{
				if (table_name. Length > 2 && table_name != tablename)
				{
					setINVTableName (table_name);
				}
				if (dbconn.isValidTable(tablename)!= -1)
				{
					// Precondition: setInvoiceNbr must have been called, because Length on a null
					// invoice_no throws and the handler skips the save. A 15-character number is
					// stored as its first 12 characters.
					if (invoice_no.Length > 12)
					{
						invoice_no = invoice_no.Substring (0, 12); 
					}
					string dynSQL;
					// INSERT writes every column, including ref_no, id and new_item. UPDATE
					// changes only the description, department, pack sizes, quantity and prices of
					// the row keyed by upc_code and line_id.
					if (!existRecord)
					{
						dynSQL = "INSERT INTO " + tablename;
						dynSQL = dynSQL + "(line_id, ref_no , upc_code, description , ";
						dynSQL = dynSQL + " department , vendor_id , upc_pack_size , id , pack_size , unit_cost, ";
						dynSQL = dynSQL + "unit_list, unit_qty, new_item) VALUES (";
						// description goes in as stored, which is the FormatString.SQLString form
						// produced by setDescription.
						dynSQL = dynSQL + line_id + ",'" + sqlText(invoice_no) + "','" + sqlText(upc_code) + "','" + description + "',";
						dynSQL = dynSQL + department + ",'" + sqlText(vendor_id) + "'," + upc_pack_size + ",'" + sqlText(id) + "'," + pack_size + "," + unit_cost + ",";
						dynSQL = dynSQL + unit_list + "," + unit_qty + "," + new_item + ")";
					}
					else
					{
						dynSQL = "UPDATE " + tablename; 
						dynSQL = dynSQL + " SET description = '" + description + "',";
						dynSQL = dynSQL + " department = " + department + ",";
						dynSQL = dynSQL + " upc_pack_size = " + upc_pack_size + ",";
						dynSQL = dynSQL + " pack_size = " + pack_size + ",";
						dynSQL = dynSQL + "unit_list = " + unit_list + ",";
						dynSQL = dynSQL + "unit_qty = " + unit_qty + ",";
						dynSQL = dynSQL + "unit_cost = " + unit_cost ;
						dynSQL = dynSQL + " WHERE upc_code = '" + sqlText(upc_code) + "' AND line_id = " + line_id;
					}
					dbconn.DBCommand(dynSQL);
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.saveINV");
			}
		}

		/// <summary>
		/// Returns rows for one UPC with short display aliases (Line, UPC, Descrip, Qty, Dept,
		/// UPCPK, PKSize). Unlike the Find methods, it leaves the fields alone and lets exceptions
		/// reach the caller.
		/// </summary>
		public DataSet getAllUPCINVRecords (string upc)
		{
			string dynSQL = "";
			dynSQL = "SELECT line_id as Line, upc_code as UPC, description as Descrip ,";
			dynSQL = dynSQL + " unit_qty as Qty, department as Dept , upc_pack_size as UPCPK, pack_size as PKSize";
			dynSQL = dynSQL + " FROM " + tablename + " WHERE upc_code = '" + sqlText(upc) + "'";
			return dbconn.getDataSet(dynSQL);
		}

		/// <summary>
		/// Same aliases as getAllUPCINVRecords, for every row of the table.
		/// </summary>
		public DataSet getAllFormatINVRecords()
		{
			string dynSQL = "";
			dynSQL = "SELECT line_id as Line, upc_code as UPC, description as Descrip ,";
			dynSQL = dynSQL + " unit_qty as Qty, department as Dept , upc_pack_size as UPCPK, pack_size as PKSize ";
			dynSQL = dynSQL + " FROM " + tablename; 
			return dbconn.getDataSet(dynSQL);
		}

		public void setINVTableName (string table_name)
		{
			tablename = table_name;
		}

		public void setLineId (int lineId)
		{
			line_id = lineId;
		}

		public int getLineId ()
		{
			return line_id;
		}

		public int getNewLineId()
		{
			string dynSQL = "";
			int newLine = 1;
			try
			{
				dynSQL = "SELECT max(line_id)+1 as tItems FROM " + tablename;
				DataSet totalItems = dbconn.getDataSet(dynSQL);
				foreach(DataRow r in totalItems.Tables[0].Rows)
				{
					if (r["tItems"].ToString() == "")
					{
						newLine = 1;
					}
					else
					{
						newLine = Convert.ToInt32(r["tItems"].ToString());
					}
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.getNewLineId");
			}
			return newLine;
		}

		public void setInvoiceNbr (string invoiceNbr)
		{
			invoice_no = invoiceNbr;
		}

		public string getInvoiceNbr ()
		{
			return invoice_no;
		}

		public void setUPCCode (string UPCCode)
		{
			upc_code = UPCCode;
		}

		public string getUPCCode ()
		{
			return upc_code;
		}

		public void setUnitList (string unitList)
		{
			try
			{
				unit_list = Convert.ToDouble (unitList);
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.setUnitList");
			}
		}

		public void setNewItem(bool isNew)
		{
			// true stores -1 and false stores 0; the parameterless overload always marks the item
			// new.
			new_item = (isNew) ? -1 : 0;
		}

		public void setNewItem()
		{
			new_item = -1;
		}

		public double getUnitList ()
		{
			return (unit_list);
		}


		/// <summary>
		/// Unlike the other numeric setters, this has no handler, so a bad value reaches the
		/// caller; inside FindTheUPC or lookupUPC it ends the row loop.
		/// </summary>
		public void setUnitCost (string unitCost)
		{
			unit_cost = Convert.ToDouble (unitCost);
		}

		public double getUnitCost ()
		{
			return (unit_cost);
		}

		/// <summary>
		/// An empty string gives 0; a parse failure is reported and also gives 0.
		/// </summary>
		public void setUnitQty(string UQty)
		{
			try
			{
				if (UQty.Length > 0)
				{
					unit_qty = Convert.ToDouble(UQty);
				}
				else
				{
					unit_qty = 0;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.setUnitQty");
				unit_qty = 0;
			}
		}

		public double getUnitQty()
		{
			return unit_qty;
		}

		public void setID(string a_ID)
		{
			id = a_ID;
		}

		public string getID()
		{
			return id;
		}

		/// <summary>
		/// Non-empty text is kept in FormatString.SQLString form and getDescription reverses it
		/// with unSQLString, so reads should go through getDescription. fs is recreated if Close
		/// cleared it.
		/// </summary>
		public void setDescription (string descrip)
		{
			try
			{
				if (fs == null)
				{
					fs = new FormatString();
				}
				if (descrip != null && descrip != "")
				{
					description = fs.SQLString(descrip); 
				}
				else
				{
					description = descrip;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.setDescription");
			}
		}

		public string getDescription ()
		{
			try
			{
				if (fs == null)
				{
					fs = new FormatString();
				}
				if (description != null && description != "")
				{
					return fs.unSQLString(description);
				}
				else
				{
					return description;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "INV.getDescription");
				return description;
			}
		}

		public void setVendor (string vendorID)
		{
			vendor_id = vendorID;
		}

		public string getVendor ()
		{
			return (vendor_id);
		}

		/// <summary>
		/// An empty or unparsable value gives 2, the same default clearRecord uses.
		/// </summary>
		public void setDept (string dept)
		{
			try
			{
				if (dept.Length > 0)
				{
					department = Convert.ToDouble (dept);
				}
				else
				{
					department = 2;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler (exc, "INV.setDept");
				department = 2;
			}
		} 

		public string getDept()
		{
			// Two decimals, e.g. 5.1 is returned as "5.10".
			return department.ToString ("0.00");
		}

		/// <summary>
		/// Empty gives 1; on a parse failure the previous value is kept, unlike setUnitQty, which
		/// resets to 0.
		/// </summary>
		public void setPackSize (string pksize)
		{
			try
			{
				if (pksize.Length > 0)
				{
					pack_size = Convert.ToInt32 (pksize);
				}
				else
				{
					pack_size = 1;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler (exc, "INV.setPackSize");
			}
		}

		public int getPackSize()
		{
			return pack_size;
		}

		/// <summary>
		/// Empty gives 0, whereas clearRecord sets 1; on a parse failure the previous value is
		/// kept.
		/// </summary>
		public void setUPCPackSize (string upcpksize)
		{
			try
			{
				if (upcpksize.Length > 0)
				{
					upc_pack_size = Convert.ToInt32 (upcpksize);
				}
				else
				{
					upc_pack_size = 0;
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler (exc, "INV.setUPCPackSize");
			}
		}

		public int getUPCPackSize()
		{
			return upc_pack_size;
		}

		public int countPkSize()
		{
			return cntPkSize;
		}

		/// <summary>
		/// Releases only fs; the description accessors rebuild it, so the object stays usable
		/// afterwards.
		/// </summary>
		public void Close()
		{ 
			fs = null;
		}
	}
}
