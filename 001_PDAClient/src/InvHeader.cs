/*
 * Keeps rows in the invHeader table, one for each site number, holding a version ID, a file name,
 * a start and end department, and the site number. crTableInvHead creates the table with one seed
 * row. upTableInvHead checks the numeric inputs, then updates the row for the site or inserts a
 * new one. The getters read the rows back and cache the departments and site in fields, reloading
 * them only while a field is still empty.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using PDAClient;

namespace PDAClient
{
	public class InvHeader
	{
		DBConnection dbconn;
		public string ID = "";
		public string fileName = "";
		string stDept = "";
		string endDept = "";
		string sSite = "";
		string sVersion = "";

		public InvHeader()
		{
			try
			{
				dbconn = DBConnection.GetInstance();
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.InvHeader");
			}
		}
		
		public InvHeader( string fileName )
		{
			try
			{
				dbconn = DBConnection.GetInstance();
				this.fileName = fileName;
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.InvHeader(fileName)");
			}
		}

		static string SqlText( string value )
		{
			return value == null ? null : value.Replace("'", "''");
		}

		static string SqlNumber( string value )
		{
			// Only checks that the value parses as a number using the invariant culture; a
			// FormatException sends upTableInvHead to its catch before any command runs, and the
			// original text is returned unchanged.
			double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
			return value;
		}

		public void  crTableInvHead()
		{
			try
			{
				string dynString = "";

				// The table is created and seeded only when isValidTable returns -1.
				if ( dbconn.isValidTable("invHeader") != -1 )
				{
					return;
				}

				dynString = "CREATE TABLE invHeader " + 
					"( ID int not null, filename nvarchar(250), " + 
					"sDept float, eDept float, siteno nvarchar(20))";
				dbconn.DBCommand(dynString);

				dynString = "INSERT invHeader ( ID, filename, sDept, eDept, siteno) VALUES ( " +
					"" + 2 + ", " +
					"'', "+
					"" + 0 + ", "+
					"" + 0 + ", "+
					"'0')";
				dbconn.DBCommand(dynString);
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.crTableInvHead");
			}
		}

		public void upTableInvHead( string sDept, string eDept , string sSite)
		{
			try
			{
				string dynString = "SELECT * FROM invHeader";

				DataSet ds = dbconn.getDataSet(dynString);

				sDept = SqlNumber(sDept);
				eDept = SqlNumber(eDept);
				sSite = SqlNumber(sSite);

				bool pLocation = false;
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// Exact string comparison against the stored siteno decides between insert and
					// update.
					if (sSite == dr["siteno"].ToString() )
					{
						pLocation = true;
						break;
					}
				}

				if ( !pLocation )
				{
					dynString = "INSERT invHeader ( ID, filename, sDept, eDept, siteno ) VALUES ( " +
						"" + frmCentral.versionDB + ", " +
						"'"+SqlText(fileName)+"', "+
						"" + sDept + ", "+
						"" + eDept + ", "+
						"" + sSite + ")";
				}
				else
				{
					// Also replaces the ID with frmCentral.versionDB, so getVersion reflects the
					// last write.
					dynString = "UPDATE invHeader SET " +
						"ID=" + frmCentral.versionDB + ", "+
						"filename='"+SqlText(fileName)+"', "+
						"sDept=" + sDept + ", "+
						"eDept=" + eDept + ", "+
						"siteno=" + sSite + " " + 
						"WHERE siteno=" + sSite + "";
				}

				dbconn.DBCommand(dynString);

			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.upTableInvHead");
			}
		}

		public int isValidInvHead()
		{
			return dbconn.isValidTable("invHeader");
		}

		void getInvDepts()
		{
			try
			{
				string dynString = "";

				dynString = "SELECT * FROM invHeader";

				DataSet ds = dbconn.getDataSet(dynString);

				// When there are several rows, the last one read sets both departments.
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					stDept = dr["sDept"].ToString();
					endDept = dr["eDept"].ToString();
				}				

			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getInvDepts");
			}
		}

		void getInvSites()
		{
			try
			{
				string dynString = "";

				dynString = "SELECT * FROM invHeader";

				DataSet ds = dbconn.getDataSet(dynString);

				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					sSite = dr["siteno"].ToString();
				}				

			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getInvSites");
			}
		}

		public DataSet getAllRecords()
		{
			string dynString = "SELECT * FROM invHeader";

			return dbconn.getDataSet(dynString);
		}

		public string getVersion()
		{
			try
			{
				string dynString = "";

				dynString = "SELECT * FROM invHeader";

				DataSet ds = dbconn.getDataSet(dynString);

				// Only the first row's ID is read.
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					sVersion = dr["ID"].ToString();
					break;
				}				

			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getVersion");
			}

			return sVersion;
		}

		public void getInvSites( ref ArrayList arraySites)
		{
			try
			{
				string dynString = "";

				dynString = "SELECT * FROM invHeader";

				DataSet ds = dbconn.getDataSet(dynString);

				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// Appends to the list given by the caller without clearing it first.
					arraySites.Add(dr["siteno"].ToString());
				}				

			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getInvSites(ref ArrayList arraySites)");
			}
		}

		public string getStartDept()
		{
			try
			{
				// An empty value triggers a reload, so with no rows every call queries the table
				// again.
				if ( stDept == "" )
				{
					getInvDepts();
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getStartDept");
			}

			return stDept;
		}

		public string getEndDept()
		{
			try
			{
				if ( endDept == "" )
				{
					getInvDepts();
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getEndDept");
			}

			return endDept;
		}

		public string getSiteNumber()
		{
			try
			{
				if ( sSite == "" )
				{
					getInvSites();
				}
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "InvHeader.getSiteNumber");
			}

			return sSite;

		}

		public void Close()
		{
		}

	}
}
