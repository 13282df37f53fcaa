using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;

namespace PDAClient
{
	/// <summary>
	/// Handles the DSDHeader table, which keeps the vendor amount,
	/// vendor id and change list option of each DSD table
	/// </summary>
	public class DSDHeader
	{
		/// <summary>
		/// Name of the DSD table; it is used as the key for this header's row in the shared
		/// DSDHeader table.
		/// </summary>
		private string DSDtableName;
		private DBConnection dbconn;		
		private string VendorAmt		= "";
		private string VendorId			= "";
		private DSDHeader.ChangeListTypes changeList = 
			                        DSDHeader.ChangeListTypes.None;

		#region - enum -

		public enum ChangeListTypes
		{
			Always = 1,
			Never = 2,
			CostChange = 3,
			None = 0
		}

		#endregion

		public DSDHeader()
		{
			try
			{
				dbconn = DBConnection.GetInstance();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSDHeader.DSDHeader()");				
			}

		}

		public DSDHeader(string tblName)
		{
			try
			{
				DSDtableName = tblName;
				dbconn = DBConnection.GetInstance();
				this.crTableDSDHead();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSDHeader.DSDHeader");				
			}
		}

		public DSDHeader(string tblName, string siteNo)
		{
			try
			{
				DSDtableName = tblName;
				dbconn = DBConnection.GetInstance(siteNo);
				crTableDSDHead();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSDHeader.DSDHeader(tblName, siteNo)");
			}
		}

		public void crTableDSDHead()
		{
			try
			{
				string dynSQL= "";
				if (dbconn.isValidTable("DSDHeader")==-1)
				{
					// One DSDHeader table serves every DSD table in the database, with rows told
					// apart by Name.
					dynSQL = "CREATE TABLE DSDHeader(Name nvarchar(50), vendorAmt float, vendorId nvarchar(10), changeList int)";
					dbconn.DBCommand(dynSQL);
				}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSDHeader.crTableDSDHead");				
			}
		}

		/// <summary>
		/// Always inserts, so saving twice for the same table adds a second row; getDSDHead keeps
		/// the last one read.
		/// </summary>
		public void upTableDSDHead(string vAmt, string vId, 
			                        DSDHeader.ChangeListTypes chgList)
		{
			try
			{
				string dynSQL= "";
				dynSQL = "INSERT INTO DSDHeader (Name, vendorAmt, vendorId, " + 
					"changeList) VALUES (";
				// The change-list value goes into the SQL as its enum number.
				dynSQL += "@name, @vendorAmt, @vendorId, "+
					((int)(chgList))+")";
				dbconn.DBCommand(dynSQL, new SqlCeParameter[] {
					new SqlCeParameter("@name", this.DSDtableName ?? ""),
					new SqlCeParameter("@vendorAmt", vAmt ?? ""),
					new SqlCeParameter("@vendorId", vId ?? "") });
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSDHeader.upTableDSDHead");				
			}
		}

		public int isValidInvHead()
		{
			return dbconn.isValidTable("DSDHeader");
		}

		private void getDSDHead()
		{
			try
			{
				string dynSQL = "";
				dynSQL = "SELECT * FROM DSDHeader WHERE name = @name";
				System.Data.DataSet ds = dbconn.getDataSet(dynSQL,
					new SqlCeParameter[] { new SqlCeParameter("@name", DSDtableName ?? "") });
				foreach(DataRow row in ds.Tables[0].Rows)
				{
					this.VendorAmt = row["VendorAmt"].ToString();
					this.VendorId	= row["VendorId"].ToString();
					// An unknown number leaves changeList unchanged.
					switch (Convert.ToInt32(row["changeList"]))
					{
						case 0:
							changeList = DSDHeader.ChangeListTypes.None;
							break;
						case 1:
							changeList = DSDHeader.ChangeListTypes.Always;
							break;
						case 2:
							changeList = DSDHeader.ChangeListTypes.Never;
							break;
						case 3:
							changeList = DSDHeader.ChangeListTypes.CostChange;
							break;
					}
				}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DSDHeader.getDSDHead");				
			}
		}

		/// <summary>
		/// Loads from the table only while the cached value is empty, so a value stored as empty is
		/// read again on every call.
		/// </summary>
		public string getVendorAmt()
		{
			if (this.VendorAmt == "" ) this.getDSDHead();
			return VendorAmt;
		}

		public string getVendorId()
		{
			if (this.VendorId == "" ) this.getDSDHead();
			return VendorId;
		}

		public DataSet getAllRecords()
		{
			string dynSQL = "";

			dynSQL = "SELECT * FROM DSDHeader";
			return dbconn.getDataSet(dynSQL);

		}

		/// <summary>
		/// None also means "not loaded", so a stored None causes a new read on every call.
		/// </summary>
		public DSDHeader.ChangeListTypes getChangeList()
		{
			if (changeList == DSDHeader.ChangeListTypes.None ) 
				this.getDSDHead();
			return changeList;
		}
	}
}
