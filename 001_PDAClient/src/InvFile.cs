/*
 * Loads a comma-separated inventory export into a rebuilt local inventory table, reporting
 * progress and outcome through frmCentral. readFile drops and recreates the table, reads the first
 * line as a header mapping column positions to field names, and turns each later line into one
 * INSERT; afterwards it adds a UPC index and deletes leftover DSD, INV and SITEQUERY files. The
 * dynSQL field separately holds a query over t_inv, built at construction, optionally narrowed by
 * setINVQueryDept and read back through getINVQuery. setINVSiteNumber and getINVSite write and
 * read a row whose ID column carries a site value.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Threading;
using System.Globalization;
using TortaVio;

namespace PDAClient
{
	public class InvFile
	{
		/// <summary>
		/// Reader for the current file; it is opened and closed within readFile.
		/// </summary>
		private FileQuickRead fr;
		/// <summary>
		/// Also the value setINVSiteNumber writes; readFile resets it to "1" for each line.
		/// </summary>
		public String id;
		/// <summary>
		/// Per-line values kept as strings and reset to defaults before each line is parsed.
		/// </summary>
		private String pksize, desc, cost, list, qty, UPC, UPCpkSize, dept, nonstock;

		private string vendorID, vendorItem, subdept;
		private DBConnection dbconn;
		/// <summary>
		/// Header names by column position, 13 slots; index col-1 holds column col.
		/// </summary>
		private string [] fieldList;
		public static bool loading = false;
		/// <summary>
		/// Only the parameterless constructor sets this default path, so an object built with a
		/// site number needs an explicit file name in readFile.
		/// </summary>
		private string fileName = "";
		private string dynSQL = "";

		public InvFile()
		{
			try
			{
				dbconn = DBConnection.GetInstance();
				fileName = "\\My Documents\\INV.txt";
				fieldList = new string[13];
				setINVQuery();
			}
			catch (Exception  exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.InvFile");
			}
		}

		public InvFile(string siteNo)
		{
			try
			{
				dbconn = DBConnection.GetInstance(siteNo);
				fieldList = new string[13];
				setINVQuery();
			}
			catch (Exception  exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.InvFile(siteNo)");
			}
		}

		/// <summary>
		/// Drops any existing inventory table and recreates it empty, so each load replaces all
		/// earlier rows; the schema matches crDBTable.
		/// </summary>
		public void setDBTable()
		{
			try
			{
				string DBCommand = "";
				if (dbconn.isValidTable("inventory") != -1)
				{
					DBCommand = "DROP TABLE inventory";
					dbconn.DBCommand(DBCommand);
				}

				DBCommand = "CREATE TABLE inventory (ID NVARCHAR(19) NOT NULL, pksize INT, Description NVARCHAR(35), vendor_id NVARCHAR(10), UnitCost FLOAT, UnitList FLOAT, Qty FLOAT, UPC NVARCHAR(19), dept INT, subdept INT, upc_pack_size INT, vendor_item NVARCHAR(12))";
				dbconn.DBCommand(DBCommand);
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.setDBTable");
			}
		}

		/// <summary>
		/// Switches dbconn to the default instance before querying, so later calls on this object
		/// use that connection. Returns "" for an empty table; exceptions are not caught here.
		/// </summary>
		public string getINVSite()
		{
			string siteno = "";
			string dynSQL = "";
			dynSQL = "SELECT * FROM inventory";
			dbconn = DBConnection.GetInstance();
			DataSet invSet = dbconn.getDataSet(dynSQL);
			if (invSet.Tables[0].Rows.Count > 0)
			{
				siteno =  invSet.Tables[0].Rows[0]["ID"].ToString();
			}
			return siteno;
		}

		private void setINVQuery()
		{
			dynSQL = "SELECT t_inv.id, t_inv.pack_size, t_inv.description, t_inv.vendor_id, t_inv.department, t_inv.subdepartment, t_inv.unit_cost, t_inv.unit_list, t_inv.open_qty, t_inv.UPC_code, t_inv.UPC_pack_size, t_inv.vendor_item FROM t_inv";
		}

		/// <summary>
		/// Writes a row with ID set to id and zero or empty values elsewhere. It reuses the dynSQL
		/// field, so the t_inv query held there is replaced.
		/// </summary>
		public void setINVSiteNumber()
		{
			dynSQL = "INSERT INTO inventory (id, pksize, Description, vendor_id, UnitCost, UnitList, Qty, UPC, dept, subdept, upc_pack_size, vendor_item) VALUES('" + id + "', 1,'','', 0, 0, 0,'', 0, 0, 1,'')";
			try
			{
				dbconn.DBCommand(dynSQL);
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.setINVSiteNumber");
			}
		}

		/// <summary>
		/// Appends a range filter on department + subdepartment/100: department 5 with
		/// subdepartment 12 gives 5.12, so bounds 5.00 and 5.99 select department 5. Each call
		/// appends another WHERE, and the bounds go in unquoted, exactly as given.
		/// </summary>
		public void setINVQueryDept(string startD, string endD)
		{
			try
			{ 
				dynSQL = dynSQL + " WHERE (" + "[t_inv]![department] + ([t_inv]![subdepartment]/100)) >= " + startD;
				dynSQL = dynSQL + " AND ([t_inv]![department] + ([t_inv]![subdepartment]/100)) <= " + endD;
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.setINVQueryDept");
			}
		}

		public string getINVQuery()
		{
			return dynSQL;
		}
		
		/// <summary>
		/// Creates the table only when missing and keeps existing rows, unlike setDBTable, which
		/// always rebuilds it.
		/// </summary>
		public void crDBTable()
		{
			try
			{
				string DBCommand = "";
				if (dbconn.isValidTable("inventory") == -1) // If doesnt exist
				{
					DBCommand = "CREATE TABLE inventory (ID nvarchar(19) not null, pksize int, Description nvarchar(35), vendor_id nvarchar(10), UnitCost float, UnitList float, Qty float, UPC nvarchar(19), dept int, subdept int, upc_pack_size int, vendor_item nvarchar(12))";
					dbconn.DBCommand(DBCommand);
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.crDBTable");
			}
		}
		
		/// <summary>
		/// An empty queryfile selects fileName. setDBTable runs before the existence check, so a
		/// missing file still leaves an empty table.
		/// </summary>
		public void readFile (string queryfile, frmCentral fc)
		{ 
			try
			{
				int readCount = 0;
				string ch = "";
				string strData = "";
				string dynSQL = "";
				int t;
				double v;
				fc.ProgressChangedIndex = 0;
				FormatString fs = new FormatString();

				setDBTable();
				string filename = (queryfile == "") ? fileName : queryfile;
				if (File.Exists(filename))
				{
					fr = new FileQuickRead(filename);
					FileInfo f = new FileInfo(filename);
					ch = fr.FileReadLn();

					int col = 0; 
					int pass = 0;
					// Reading stops at end of file or at the first empty line.
					while (ch != null && ch != "")
					{
						// Cancel takes effect only when a stop is requested and RequestAbort
						// confirms it.
						if (TortaVio.Util.StopCancelRequested && fc.RequestAbort())
							break;

						// Defaults are restored so that columns absent from the header or the line
						// keep them.
						col = 0;
						id = "1";
						pksize = "1";
						desc = "";
						cost = "0";
						list = "0";
						qty = "0";
						UPC = "";
						UPCpkSize = "1";
						dept = "0";
						vendorID = "";
						nonstock = "";
						subdept = "0";
						foreach(string parseString in ch.Split(','))
						{
							col++;
							// Pass 0 is the header line; its names fill fieldList instead of being
							// inserted.
							if (pass == 0)
							{
								setupFields(parseString, col);
							}
							else
							{
								strData = fs.SQLString(parseString);
								setVar(strData, col);
							}
						}

						if (pass > 0)
						{
							try
							{
								// sqlNumber throws on a non-numeric value; the catch reports the
								// line and skips it while loading continues.
								dynSQL = "INSERT INTO inventory ( id, pksize, Description, vendor_id, UnitCost, UnitList, Qty, UPC, dept, subdept, upc_pack_size, vendor_item) VALUES('";
								dynSQL = dynSQL + id + "', " + sqlNumber(pksize) + ",'" + desc + "','" + vendorID + "', ";
								dynSQL = dynSQL + sqlNumber(cost) + ", " + sqlNumber(list) + ", " + sqlNumber(qty) + ",'" + UPC + "', ";
								dynSQL = dynSQL + sqlNumber(dept) + ", " + sqlNumber(subdept) + ", " + sqlNumber(UPCpkSize) + ",'" + vendorItem + "')";
								dbconn.DBCommand(dynSQL);
							}
							catch (Exception)
							{
								frmCentral.lstMessage.TopIndex = frmCentral.lstMessage.Items.Add(Convert.ToString(frmCentral.lstMessageCount += 1) + ". Error processing inventory line data from server");
							}
						}
						pass++;
						// Counts characters of line content only, not line breaks.
						readCount += ch.Length;
						// Closing the progress form ends the load early.
						if (frmCentral.ProgressBar == null)
							break;

						// Updates happen only when readCount passes the threshold, which then
						// moves one increment past readCount. With an increment of 1000 and 2500
						// characters read, the label shows 2, and never less than 1.
						if (readCount > fc.ProgressChangedIndex)
						{
							fc.ProgressChangedIndex = readCount + fc.ProgressChangedIncrement;
							v = readCount / fc.ProgressChangedIncrement;
							t = (v < 1) ? 1 : (int)v;
							frmCentral.ProgressBar.lblProgress.Text = t.ToString() + "K bytes loaded to DB";
							// The bar value is a quarter of Maximum plus three times the
							// characters read.
							frmCentral.ProgressBar.progressBar1.Value = frmCentral.ProgressBar.progressBar1.Maximum / 4 + (readCount * 3);
							frmCentral.ProgressBar.progressBar1.Refresh();
						}
						ch = fr.FileReadLn();
					} // end of while

					// The bar is finished only if the form is still open and no cancel was
					// requested or applied.
					if (frmCentral.ProgressBar != null && !TortaVio.Util.StopCancelRequested && !TortaVio.Util.StopCancel)
					{
						frmCentral.ProgressBar.lblProgress.Text = "Done";
						frmCentral.ProgressBar.progressBar1.Maximum = (int)f.Length;         //Need to updatge as this is a global field
						frmCentral.ProgressBar.progressBar1.Value = (int)f.Length;
						frmCentral.ProgressBar.progressBar1.Refresh();
						System.Threading.Thread.Sleep(100);
					}
					// The message depends only on the cancel flags; per-line insert errors do not
					// change it.
					frmCentral.lstMessage.TopIndex = frmCentral.lstMessage.Items.Add(Convert.ToString(frmCentral.lstMessageCount += 1) +
						((TortaVio.Util.StopCancelRequested || TortaVio.Util.StopCancel) ? ". Database load aborted" : ". Database load succeeded"));

					fr.FileClose();
					// setInvIndex skips the index when the form is closed or the load was
					// cancelled.
					setInvIndex(fc);
					CleanUp(fc);
				} // end of if File.exists

			}
			catch  (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.readFile");
			}
		}

		/// <summary>
		/// Deletes root-directory files whose names start with DSD, INV or SITEQUERY. A name
		/// shorter than three characters makes Substring throw, and the per-file catch skips that
		/// file.
		/// </summary>
		public static void CleanUp(frmCentral fc)
		{
			try
			{
				DirectoryInfo d = new DirectoryInfo(@"\");

				FileInfo [] Files = d.GetFiles();

				foreach (FileInfo f in Files)
				{
					try
					{
						if (f.Name.Substring (0, 3) == "DSD" || f.Name.Substring(0, 3) == "INV")
						{
							File.Delete (f.Name);
						}
							if (f.Name.Length >= 9 && f.Name.Substring (0, 9) == "SITEQUERY")
						{
							File.Delete (f.Name);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler (exc, "PDAClient.InvFile.CleanUp");
			}
		}
		
		private void setInvIndex(frmCentral fc)
		{
			try
			{
				if (frmCentral.ProgressBar == null)
					return;
				if (TortaVio.Util.StopCancelRequested || TortaVio.Util.StopCancel)
					return;
				string dynSQL = "";
				dynSQL = "CREATE INDEX idx_UPC on inventory (UPC)"; //Added to speed access
				dbconn.DBCommand(dynSQL);
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.setINVIndex");
			}
		}

		/// <summary>
		/// Stores the value in the field named by the header at the same position; unknown names
		/// are ignored and empty numeric values take defaults. A column beyond the 13 slots throws
		/// and is reported.
		/// </summary>
		private void setVar(string parseString, int col)
		{
			try
			{
				switch (fieldList[col-1])
				{
					case "id": 
						id = (parseString == "") ? "1" : parseString;
						break; 
					case "pack_size": 
						pksize = (parseString == "") ? "1" : parseString;
						break; 
					case "description": 
						desc = parseString;
						break; 
					case "vendor_item": 
						vendorItem = parseString;
						break; 
					case "vendor_id":
						vendorID = parseString;
						break; 
					case "department":
						dept = (parseString == "") ? "0" : parseString;
						break; 
					case "unit_cost":
						cost = (parseString == "") ? "0" : parseString;
						break; 
					case "unit_list":
						list = (parseString == "") ? "0" : parseString;
						break; 
					case "open_qty":
						qty = (parseString == "") ? "0" : parseString;
						break; 
					case "UPC_code":
						UPC = parseString;
						break;
					case "UPC_pack_size":
						UPCpkSize = (parseString == "") ? "1" : parseString;
						break; 
					case "subdepartment":
						subdept = (parseString == "") ? "0" : parseString;
						break;
				}
			}
			catch (Exception)
			{
				frmCentral.lstMessage.TopIndex = frmCentral.lstMessage.Items.Add(Convert.ToString(frmCentral.lstMessageCount += 1) + ". Error processing inventory line data from server");
				return;
			}
		}

		/// <summary>
		/// Parses with the invariant culture and returns the round-trip form, e.g. "12.50" becomes
		/// "12.5". Unparsable text, NaN and infinity all throw.
		/// </summary>
		private static string sqlNumber(string value)
		{
			double d = Double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
			if (Double.IsNaN(d) || Double.IsInfinity(d))
			{
				throw new FormatException();
			}
			return d.ToString("R", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A header wider than 13 columns goes to the handler once per extra column.
		/// </summary>
		private void setupFields(string parseString, int col)
		{
			try
			{
				fieldList[col -1] = parseString;
			}
			catch (Exception exc)
			{
				IXTALIA.ExceptionHandler(exc, "InvFile.setupFields");
			}
		}
		
		/// <summary>
		/// Releases nothing; the reader is already closed inside readFile.
		/// </summary>
		public void Close()
		{ 
		}
	}
}
