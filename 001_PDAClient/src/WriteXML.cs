/*
 * Exports every row of one table to an XML file using DataSet.WriteXml. The four-argument
 * constructor uses the per-site connection and renames the exported table. The other constructor
 * uses the default connection. WriteFile returns true once the file is written and false after a
 * handled error.
 */
using System;
using System.Data;
using PDAClient;

namespace PDAClient
{
  public class WriteXML
  {
    DBConnection dbconn;
    private String tName = "";
    private String siteNo = "";
    private String filename = "";
    private String tType = "";

    public WriteXML(String tablename, string sNbr, string fileName)
    {
      try
      {
        dbconn = DBConnection.GetInstance();
        tName = tablename;
        siteNo = sNbr;
        filename = fileName;

      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WriteXML.WriteXML");
      }
    }

    public WriteXML(String tablename, string sNbr, string fileName, String tableType)
    {
      try
      {
        // Parsing and reprinting turns "007" into "7". Non-numeric text throws, which is handled,
        // and no connection is obtained.
        int sitenum = Convert.ToInt32(sNbr);
        dbconn = DBConnection.GetInstance(sitenum.ToString());
        tName = tablename;
        siteNo = sNbr;
        filename = fileName;
        tType = tableType;

      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WriteXML.WriteXML");
      }
    }

    public Boolean WriteFile()
    {
      Boolean retVal = false;

      try
      {
        String strSql = "";
        
        strSql = "SELECT * FROM " + tName;

        DataSet tables = dbconn.getDataSet(strSql);

        // An empty type keeps the DataSet's default table name in the XML.
        if (tType != "")
           tables.Tables[0].TableName = tType;

        tables.WriteXml(filename);
        
        retVal = true;
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WriteXML.WriteFile");
        retVal = false;
      }

      return retVal;
    }

    public void Close()
    {
    }
  }
}
