/*
 * Loads one inventory row, or a group of rows, for a site by UPC or by vendor item number, keeps
 * the values in fields, and writes them back as an update or an insert. Each lookup resets the
 * fields to defaults, then copies every returned row over them, so the last row's values remain.
 * Along the way it collects the distinct pack sizes it saw. The fields are read and changed
 * through the get and set methods, then saveInventory decides between UPDATE and INSERT by
 * counting rows that match the UPC and UPC pack size.
 */
using System;
using System.Data;
using PDAClient;

namespace PDAClient
{
	public class INVItem
	{
		DBConnection dbconn;

		int line_id;
		string invoice_no;
		double unit_list;
		double unit_cost;
		int nonstock;
		string description;
		double department;
		int upc_pack_size;
		string vendor_item;
		string id;
		double unit_qty;
		int pack_size;
		/// <summary>
		/// Keeps this value until the first lookup or setUPCCode; a lookup that finds no rows
		/// leaves it empty, because the fields are cleared before the rows are read.
		/// </summary>
		string upc_code = "NEW ITEM";
		string vendor_id = "";
		int cntPkSize = 0;
		int recordCnt = 0;
		/// <summary>
		/// Slots start as null and need clearPackSizes before setPackSizes can compare them; an
		/// empty string marks the first unused slot.
		/// </summary>
		string[] PackSizes = new string[10];
		FormatString fs = null;

		public INVItem( string code, string code_type, string SiteNo )
		{
			try
			{
				// The lookup runs before fs is created, so setDescription builds its own
				// FormatString while fs is still null.
				dbconn = DBConnection.GetInstance( SiteNo );

				if ( code_type == "Vendor" )
				{
					lookupVEN( code );
				}
				else
				{
					lookupUPC( code );
				}

				fs = new FormatString();
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "INVItem.INVItem(code,code_type)");
			}

		}

		public INVItem( string code, string code_type, string SiteNo , string VendorId)
		{
			try
			{
				// Set before the lookup so lookupVEN adds the vendor filter; clearRecord then
				// overwrites it with the found row's vendor, or with empty when no row is found.
				this.vendor_id = VendorId;
				
				dbconn = DBConnection.GetInstance( SiteNo );

				if ( code_type == "Vendor" )
				{
					lookupVEN( code );
				}
				else
				{
					lookupUPC( code );
				}

				fs = new FormatString();
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "INVItem.INVItem(code,code_type)");
			}

		}

		public INVItem( string SiteNo )
		{
			try
			{
				dbconn = DBConnection.GetInstance( SiteNo );

				fs = new FormatString();
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "INVItem.INVItem");
			}
		}

		static string SqlText( string value )
		{
			// Doubles each single quote so the value fits inside a quoted SQL literal, for example
			// it's becomes it''s; null stays null.
			return value == null ? null : value.Replace("'", "''");
		}
		
		public int lookupUPC(string UPC, int pksize)
		{
			// This local hides the field of the same name and stays 0 if the query throws.
			int recordCnt = 0;
			try
			{
				string dynSQL = "";

				dynSQL = "SELECT * FROM inventory WHERE UPC = '" + SqlText(UPC) + "' AND upc_pack_size = " + pksize;

				recordCnt = getlookupUPC( dynSQL );

			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "INVItem.lookupUPC(UPC,pksize)");
			}

			return recordCnt;
		}

		public int lookupUPC(string UPC)
		{
			int recordCnt = 0;
			try
			{
				string dynSQL = "";

				// Rows come back with the smallest pksize first, so after getlookupUPC the fields
				// hold the row with the largest pksize.
				dynSQL = "SELECT * FROM inventory WHERE UPC = '" + SqlText(UPC) + "' ORDER BY pksize ASC";

				recordCnt = getlookupUPC( dynSQL );

			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "INVItem.lookupUPC(UPC)");
			}

			return recordCnt;
		}

		public int getlookupUPC(string dynSQL)
		{

			try
			{

				DataSet dsDetail = new DataSet();

				dsDetail = dbconn.getDataSet( dynSQL );
				
				// Resetting happens after the query, so fields keep their previous values if
				// getDataSet throws.
				clearRecord();
				cntPkSize = 0;
				recordCnt = 0;
				clearPackSizes();

				foreach (DataRow dr in dsDetail.Tables[0].Rows)
				{
					
					setUPCCode( dr["UPC"].ToString() );
					setUnitList( dr["UnitList"].ToString() );
					setUnitCost( dr["UnitCost"].ToString() ); 
					setUnitQty( dr["Qty"].ToString() );
					setID( dr["ID"].ToString() );
					setDescription( dr["description"].ToString() ); 
					setVendor( dr["vendor_id"].ToString() );
					// Joins dept and a two-digit subdept into one decimal, for example dept 12 and
					// subdept 5 give 12.05; saveInventory splits this value again.
					setDept( dr["dept"].ToString() + "." + Convert.ToInt32( dr["subdept"].ToString() ).ToString("00") );
					setPackSize( dr["pksize"].ToString() );
					setPackSizes( dr["pksize"].ToString() );
					setUPCPackSize( dr["upc_pack_size"].ToString() );
					cntPkSize++;
					recordCnt++;
				}

			}
			catch (Exception)
			{
			}

			return recordCnt;
		}

		public int lookupVEN(string VEN)
		{
			try
			{

				DataSet dsDetail = new DataSet();
				string selSQL = "";
				
				selSQL = "SELECT * FROM inventory WHERE vendor_item = '" + SqlText(VEN) + "' ";

				if ( this.vendor_id != "" )
				{
					selSQL += "AND vendor_id = '" + SqlText(this.vendor_id) + "' ";  
				}

				dsDetail = dbconn.getDataSet( selSQL );

				// When the vendor filter finds nothing, the query runs again with the vendor item
				// alone.
				if ( dsDetail.Tables[0].Rows.Count < 1 && vendor_id != "" )
				{
					selSQL = "SELECT * FROM inventory WHERE vendor_item = '" + SqlText(VEN) + "' ";
					dsDetail = dbconn.getDataSet( selSQL );
				}

				cntPkSize = 0;
				recordCnt = 0;
				clearPackSizes();
				clearRecord();
		
				foreach (DataRow dr in dsDetail.Tables[0].Rows)
				{
					
					setUPCCode( dr["UPC"].ToString() );
					setUnitList( dr["UnitList"].ToString() );
					setUnitCost( dr["UnitCost"].ToString() ); 
					setUnitQty( dr["Qty"].ToString() );
					setID( dr["ID"].ToString() );
					setDescription( dr["description"].ToString() ); 
					setVendor( dr["vendor_id"].ToString() );
					// Unlike getlookupUPC, only dept is used here, so department has no subdept
					// fraction.
					setDept( dr["dept"].ToString() );
					setPackSize( dr["pksize"].ToString() );
					setPackSizes( dr["pksize"].ToString() );
					setUPCPackSize( dr["upc_pack_size"].ToString() );
					cntPkSize++;
					recordCnt++;
				}

			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "INVItem.lookupVEN");
			}

			return recordCnt;
		}


		/// <summary>
		/// Resets the looked-up fields to fixed defaults, such as quantity 1, dept 2 and both pack
		/// sizes 1; line_id, invoice_no and nonstock are not touched.
		/// </summary>
		private void clearRecord()
		{
			try
			{
				setUPCCode("");
				setUnitList("0.00");
				setUnitCost("0.00");
				setUnitQty("1");
				setID("");
				setDescription(""); 
				setVendor("");
				setDept("2");
				setPackSize("1");
				setUPCPackSize("1");
				setVendorItem("");
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.clearRecord");
			}
		}


		public void saveInventory()
		{

			try
			{

				// Nothing is written unless isValidTable returns something other than -1.
				if ( dbconn.isValidTable("inventory") != -1 )
				{

					string dynString = "";

					// A row with this UPC and UPC pack size gets only its description, list price
					// and cost updated; any other row is inserted with all columns.
					if ( isInventory( upc_code, upc_pack_size ) )
					{
						dynString = "UPDATE inventory SET ";
						dynString = dynString + "description = '" + this.description +  "'";
						dynString = dynString +  ", unitlist = " + this.unit_list;
						dynString = dynString +  ", unitcost = " + this.unit_cost;
						dynString = dynString + " WHERE UPC = '" + SqlText(this.upc_code) + "' AND upc_pack_size = " + this.upc_pack_size;
					}
					else
					{
						// Splits department into dept and subdept: 12.05 gives 12 and 05, 12.5
						// gives 12 and 5 padded to 50, and 12 gives 12 with subdept 00.
						string[] sDept = this.department.ToString().Split('.');
						string unitDept;

						if ( sDept.Length > 1 )
						{
							unitDept = sDept[1];
							if ( unitDept.Length < 2 )
							unitDept = unitDept + "0";
						}
						else
						{
							unitDept = "00";
						}
						
						dynString = "INSERT INTO inventory ";
						dynString = dynString + "(upc, description , ";
						dynString = dynString + " dept, subdept, vendor_id , upc_pack_size , id , pksize , unitcost, ";
						dynString = dynString + "unitlist, qty, vendor_item) VALUES (";
						dynString = dynString + "'" + SqlText(upc_code) + "'" + "," + "'" + description + "'" + ",";
						dynString = dynString + sDept[0] + "," + unitDept + ",'" + SqlText(vendor_id) + "'" + ",";
						dynString = dynString + upc_pack_size + ",'" + SqlText(id) + "'" + ",";
						dynString = dynString + pack_size + "," + this.unit_cost + ","; 
						dynString = dynString + this.unit_list + ",";
						dynString = dynString + this.unit_qty + ",'" + SqlText(vendor_item) + "')";
					}

					

					dbconn.DBCommand(dynString);
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.saveInventory");
			}

		}

		bool isInventory( string upc, int pksize)
		{
			string dynString = "";
			bool flagInv = false;
			int tItems = 0;

			try
			{

				// Returns true when count(*) is above zero; a failed query leaves it false, so the
				// caller inserts.
				dynString = "SELECT count(*) as tItems FROM inventory where UPC = '" + SqlText(upc) + "' AND upc_pack_size = " + pksize;

				DataSet ds = dbconn.getDataSet( dynString );

				foreach (DataRow dr in ds.Tables[0].Rows)
				{

					tItems = Convert.ToInt32( dr["tItems"].ToString() );

					if ( tItems > 0 )
					{
						flagInv = true;
					}
					
				}

			}
			catch (Exception e)
			{
				
				IXTALIA.ExceptionHandler(e, "INVItem.isInventory");
			}

			return flagInv;

		}

		/// <summary>
		/// Adds pksize to the first empty slot unless an earlier slot already holds it after
		/// trimming; for 6, 12, empty, adding 12 returns and adding 24 fills the third slot.
		/// </summary>
		public void setPackSizes( string pksize )
		{
			try
			{
				int col = PackSizes.GetLowerBound(0);
				for ( ; col <= PackSizes.GetUpperBound(0); col++)
				{
					if ( PackSizes[col].ToString() == "" )  break;

					if ( PackSizes[col].ToString().Trim() == pksize.Trim() ) return;

				}
				
				// No empty slot and no match were found, so the array grows by one and the new
				// value goes in the added slot.
				if ( col > PackSizes.GetUpperBound(0) )
				{
					string[] grown = new string[PackSizes.Length + 1];
					PackSizes.CopyTo( grown, 0 );
					PackSizes = grown;
				}

				PackSizes[col] = pksize;

			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setPackSizes");
			}
		}

		public void clearPackSizes()
		{
			// Empties every slot but keeps the array at its current length, including any growth.
			for ( int col = PackSizes.GetLowerBound(0); col <= PackSizes.GetUpperBound(0); col++)
			{
				PackSizes[col] = "";
			}
		}

		public string[] getPackSizes()
		{
			// Returns the field itself, so later lookups change what the caller holds; unused
			// slots are empty strings.
			return PackSizes;
		}

		public int getRecordCnt()
		{
			return recordCnt;
		}

		public void setLineId( int lineId )
		{
				line_id = lineId;
		}

		public int getLineId()
		{
				return line_id;
		}

		public void setVendorItem( string vendorItem )
		{
				vendor_item = vendorItem;
		}

		public void setInvoiceNbr( string invoiceNbr)
		{
				invoice_no = invoiceNbr;
		}

		public string getInvoiceNbr()
		{
				return invoice_no;
		}

		public void setUPCCode ( string UPCCode)
		{
				upc_code = UPCCode;
		}

		public string getUPCCode ()
		{
				return upc_code;
		}

		public void setUnitList ( String unitList )
		{
			try
			{
				unit_list = (System.Convert.ToDouble(unitList));
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setUnitList");
			}			
		}

		public double getUnitList ()
		{
				return unit_list;
		}

		public void setUnitCost ( String unitCost )
		{
			try
			{
				unit_cost = (System.Convert.ToDouble(unitCost));
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setUnitCost");
			}
		}

		public double getUnitCost ()
		{
				return unit_cost;
		}

		public void setNonStock ( String nonStock )
		{
			try
			{
				nonstock = (System.Convert.ToInt32(nonStock));
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setNonStock");
			}
		}

		public void setUnitQty ( String UQty )
		{
			try
			{
				// An empty string gives quantity 0, while clearRecord's default is 1.
				if ( UQty.Length > 0 )
				{
					unit_qty = (System.Convert.ToDouble(UQty));
				}
				else
				{
					unit_qty = 0;
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setUnitQty");
			}
		}

		public double getUnitQty ()
		{
				return unit_qty;
		}

		public void setID ( String a_ID )
		{
				id = a_ID;
		}

		public string getID ()
		{
				return id;
		}

		public void setDescription ( String descrip)
		{
			try
			{
				if (fs == null) fs = new FormatString();
			
				// Null and empty values skip FormatString and are stored as given; getDescription
				// reverses the conversion with unSQLString.
				if ( descrip != null && descrip != "" )
					description = fs.SQLString(descrip);
				else
					description = descrip;
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setDescription");
			}

		}

		public string getDescription ()
		{
			try
			{
				if (fs == null) fs = new FormatString();
				
				if ( description != null && description != "" )
					return fs.unSQLString(description);
				else
					return description;
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.getDescription");
				return "";
			}
		}

		public void setVendor ( String vendorID )
		{
				vendor_id = vendorID;
		}

		public string getVendor ()
		{
				return vendor_id;
		}

		public void setDept ( String dept )
		{
			try
			{
				if ( dept.Length > 0 )
				{
					department = (System.Convert.ToDouble(dept));
				}
				else
				{
					// An empty string gives department 2, the same as clearRecord's default.
					department = 2;
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setDept");
			}
		}

		public string getDept ()
		{
				// Always shows two decimals, for example 12.05 stays 12.05 and 3 becomes 3.00.
				return department.ToString("0.00");
		}
		
		public void setPackSize ( String pksize )
		{
			try
			{
				if ( pksize.Length > 0 )
				{
					pack_size = (System.Convert.ToInt32(pksize));
				}
				else
				{
					pack_size = 1;
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setPackSize");
			}
		}

		public int getPackSize ()
		{
				return pack_size;
		}

		public void setUPCPackSize ( String upcpksize )
		{
			try
			{
				if (upcpksize.Length > 0)
				{
					upc_pack_size = (System.Convert.ToInt32(upcpksize));
				}
				else
				{
					// An empty string gives 0 here, while clearRecord sets 1.
					upc_pack_size = 0;
				}
			
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "INVItem.setUPCPackSize");
			}
		}

		public int getUPCPackSize ()
		{
				return upc_pack_size;
		}

		/// <summary>
		/// Counts the rows read by the last lookup, duplicates included, not the number of distinct
		/// entries in PackSizes.
		/// </summary>
		public int countPkSize()
		{
			return cntPkSize;
		}
		
		public void Close()
		{
			// Only drops the formatter; setDescription and getDescription create a new one when
			// needed, so the object can still be used.
			fs = null;
		}
	}
}
