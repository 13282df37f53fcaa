using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Collections;

namespace PDAClient
{
	/// <summary>
	/// Holds one open SQL Server Compact connection per database file: one shared file plus one
	/// file per site, cached by site number.
	/// </summary>
	public class DBConnection
	{
		public static DBConnection instance = null;
        private static DBConnection instanceSite = null;
        public static Hashtable HashConnections = new Hashtable();
		SqlCeEngine engine;
		SqlCeConnection objCon = null;
		public String filename ="\\my documents\\HHSDB.SDF";
        public String siteNo = "";

		/// <summary>
		/// Private so the shared database is only opened through GetInstance(), which keeps a
		/// single instance.
		/// </summary>
		private DBConnection() //uses a default database, if file doesn't exist it creates one
		{
			try
			{
			String connStr = "Data Source = "+filename;
			String tempConnStr=connStr+".tmp";

			// A leftover ".tmp" file from an interrupted compact is removed before the database is
			// opened.
			if (File.Exists(filename+".tmp")) File.Delete(filename+".tmp");

			engine = new SqlCeEngine(connStr);
			if (!File.Exists(filename)) engine.CreateDatabase();
			engine.Dispose();
			
			objCon = new SqlCeConnection(connStr);
			objCon.Open();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.DBConnection");
			}
		}//end of DBConnection()

		public DBConnection(String siteNumber) 
		{
			try
			{
                siteNo = siteNumber;
				// The site number is zero-padded to at least three digits, so "7" opens
				// "HHSDB007.SDF"; a site number that is not numeric throws here and leaves no
				// connection open.
				filename ="\\my documents\\HHSDB"+String.Format("{0:#000}", Convert.ToInt32(siteNo))+".SDF"; 
				String connStrBefore = "Data Source = ";

				String connStr = connStrBefore;
				connStr +=filename;
				if (!File.Exists(filename))
				{
					engine = new SqlCeEngine(connStr);
					engine.CreateDatabase();
					engine.Dispose();
				}
				
				objCon = new SqlCeConnection(connStr);
				objCon.Open();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.DBConnection(siteNo)");
			}
		}//end of DBConnection()

		/// <summary>
		/// Returns the cached connection for the site, or creates and caches a new one. The key is
		/// matched by string, so "7" and "007" get separate entries that open the same file.
		/// </summary>
		public static DBConnection GetInstance(String siteNo)
		{
			try 
			{
			IDictionaryEnumerator enumerator = HashConnections.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if ((String)enumerator.Key == siteNo)
				{
					return (DBConnection)enumerator.Value;
				}
			}
			instanceSite = new DBConnection(siteNo); //create a instance
			if (instanceSite.objCon != null) HashConnections.Add(siteNo, instanceSite);		
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.GetInstance(siteNo)");
			}
			// If the constructor or Add throws, this returns whatever instanceSite held before,
			// which may be another site's connection.
			return instanceSite;	
		}

		public static void RemoveInstance(String siteNo)
		{
			try
			{
			IDictionaryEnumerator enumerator = HashConnections.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if ((String)enumerator.Key == siteNo)
				{
					HashConnections.Remove(siteNo);
					return ;
				}
			}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.RemoveInstance()");
			}
		}
		public static DBConnection GetInstance()
		{
			try
			{
			if(instance == null)
			{
				instance = new DBConnection(); //create a instance
			}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.GetInstance");
			}
			return instance;	
		}

		//execute non-SELECT SQL
		public void DBCommand(String dynSQL)
		{
			DBCommand(dynSQL, null);
		}

		//execute non-SELECT SQL with parameter values
		public void DBCommand(String dynSQL, SqlCeParameter[] parms)
		{
			// Reopens a connection that was closed; this still fails if DBClose already set objCon
			// to null.
			checkConnection();
			SqlCeCommand cmd = objCon.CreateCommand();
			try
			{
				cmd.CommandText=dynSQL;
				if (parms != null)
				{
					foreach (SqlCeParameter parm in parms) cmd.Parameters.Add(parm);
				}
                cmd.ExecuteNonQuery();
			}
			catch (Exception err)
			{
				String msg = "";
				String sqlStr = dynSQL;
				String cmdStr = "";
				String[] sqlStrArray;
				String arrayStr;
				String tempStr;
				Char[] splitter = new Char[] {','};

				// On failure, the SQL is split on commas to show the first three column names next
				// to their values. Any mismatch in this display is caught and ignored, so a failed
				// command is reported but never rethrown.
				sqlStrArray = sqlStr.Split(splitter);
                
				arrayStr = "";
				tempStr = "";
				int x, z;
				for (x=0;x < sqlStrArray.Length;x++)
				{
					arrayStr = sqlStrArray[x];
					arrayStr = arrayStr.ToUpper();
					z = arrayStr.IndexOf("(");
					if ((x == 0)&&(z != -1))
					{
						tempStr = sqlStrArray[x].Substring(0, z);
						sqlStrArray[x] = sqlStrArray[x].Substring(z+1, (sqlStrArray[x].Length) - z - 1);
					}
					else if (arrayStr.IndexOf("VALUES") != -1)
					{
						sqlStrArray[x] = sqlStrArray[x].Substring(z+1, (sqlStrArray[x].Length) - z - 1);
						break;
					}
				}

				try
				{
					msg = err.Message;
					if (msg == "") msg = "IXTALIA: Invalid SQL - record ignored";
					// Log to the output screen
					frmCentral.lstMessage.Items.Add(Convert.ToString(++frmCentral.lstMessageCount) + ". " + msg);
					frmCentral.lstMessage.Items.Add("     Command = " + tempStr);
					frmCentral.lstMessage.Items.Add("     " + sqlStrArray[0] + "=" + sqlStrArray[x++]);
					frmCentral.lstMessage.Items.Add("     " + sqlStrArray[1] + "=" + sqlStrArray[x++]);
					frmCentral.lstMessage.TopIndex = frmCentral.lstMessage.Items.Add("     " + sqlStrArray[2] + "=" + sqlStrArray[x++]);
				}
				catch (Exception)
				{
				}
			}

		}//end of command

		private void checkConnection()
		{
			try 
			{
			if ((objCon != null) && (objCon.State == ConnectionState.Closed))
				objCon.Open();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.checkConnection");
			}
		}

		/// <summary>
		/// Returns the row count, or -1 if the query fails. Callers use -1 to mean the table does
		/// not exist, so an empty table returns 0 and counts as present.
		/// </summary>
		public int isValidTable(String tableName)
		{
			int retCode = -1;  //return -1 if invalid

			String dynSQL = "SELECT COUNT(*) FROM ";
			dynSQL +=tableName;
			checkConnection();
			try
			{
				SqlCeCommand cmd = objCon.CreateCommand();
				cmd.CommandText=dynSQL;

				object obj = cmd.ExecuteScalar();
				retCode = int.Parse(obj.ToString());
			}
			catch (Exception)
			{
				retCode= -1;
			}

			return retCode;
		}//end of check valid table

		

		public System.Data.DataSet getDataSet(String dynSQL)
		{
			return getDataSet(dynSQL, null);
		}//end of getDataSet

		/// <summary>
		/// Returns an empty DataSet on any error, so callers that read Tables[0] throw on a bad
		/// query instead of getting an error here.
		/// </summary>
		public System.Data.DataSet getDataSet(String dynSQL, SqlCeParameter[] parms)
		{
			checkConnection();
			SqlCeDataAdapter da = new SqlCeDataAdapter(dynSQL, objCon);
			System.Data.DataSet ds=new System.Data.DataSet("Command");
			try
			{
			if (parms != null)
			{
				foreach (SqlCeParameter parm in parms) da.SelectCommand.Parameters.Add(parm);
			}
			da.Fill(ds);
			}
			catch (Exception)
			{
			}
			return ds;

		}//end of getDataSet

      /// <summary>
      /// The cached connection must be closed and removed before compacting, because the engine
      /// needs the file free. The next GetInstance call then opens a new connection to the
      /// compacted file.
      /// </summary>
      public static bool DBCompact(String siteNo, String backupPath)
		{
			bool compactDbSuccess = true;
			String mydocs = "\\my documents\\";
			String MyConnectionString;
			String oldFile;
			String newFile;

			try
			{
				bool needReconnect;
                if (siteNo == "-1") // ie; shared database
                {
                    oldFile = "HHSDB.SDF";
                    needReconnect = false;
                }
                else
                {
                    oldFile = "HHSDB" + String.Format("{0:#000}", Convert.ToInt32(siteNo)) + ".SDF";
                    needReconnect = true;
                }

                DBConnection tmpConn;
                if (needReconnect)
                {
                    tmpConn = GetInstance(siteNo);
                }
                else
                {
                    tmpConn = GetInstance();
                }
				tmpConn.DBClose();
				if (needReconnect)
				{
					RemoveInstance(siteNo);
                    instanceSite = null;
				}
                else
                {
                    instance = null;
                }
				tmpConn.Dispose();
				tmpConn = null;

				MyConnectionString = "Data Source = "+mydocs + oldFile;
				// With a backup path, the compacted copy is left there as a backup and copied back
				// into place; without one, it is moved over the original.
				newFile = (backupPath == "" ? mydocs : backupPath) + oldFile + ".tmp";
				String MyNewConnectionString ="Data Source = " + newFile;
                
				SqlCeEngine MyEngine = new SqlCeEngine(MyConnectionString);

				try
				{
					//remove an existing temp file to start from scratch
					if (File.Exists(newFile)) File.Delete(newFile);

					//compact the database into the temporary file
					MyEngine.Compact(MyNewConnectionString);
            
					//now remove the original database file
					File.Delete(mydocs + oldFile);

					//now put the compacted file in place of the original database file
                    if (backupPath == "")
                    {
					    File.Move(newFile,mydocs + oldFile);
                    }
                    else // keep the compacted file as backup, copy it back
                    {
                        File.Copy(newFile, mydocs + oldFile);
                    }
					System.Threading.Thread.Sleep(100);
				}
				catch	(SqlCeException err)
				{
					compactDbSuccess = false;
					IXTALIA.ExceptionHandler(err, "DBConnection.DBCompact");
				}
				catch	(Exception err1)
				{
					compactDbSuccess = false;
					IXTALIA.ExceptionHandler(err1, "DBConnection.DBCompact (1)");
				}
				//Dispose of the engine object
				MyEngine.Dispose();
			}
			catch (Exception err)
			{
				compactDbSuccess = false;
				IXTALIA.ExceptionHandler(err, "DBConnection.DBCompact");
			}
			return compactDbSuccess;
		}

		public static bool DBCompact(String siteNo)
        {
            return DBCompact(siteNo, "");
        }

		public static bool DBCompact()
        {
            return DBCompact("-1");
        }

		//close the existing connection
		public void DBClose()
		{
			try
			{
			if(objCon != null)
			{
				if (objCon.State == ConnectionState.Open) 
				{
					objCon.Close();
					objCon = null;
				}
                objCon = null;
			}
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "DBConnection.DBClose");
			}
		}

		//close and dipose the connection
        public void Close()
        {
            this.DBClose();
        }

        public void Dispose()
        {
            this.DBClose();
        }

	}//end of class
}//end of namespace
