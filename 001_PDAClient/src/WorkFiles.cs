/*
 * Keeps a workTables catalog in which each named table has a file type, item count, total amount
 * and site number. The connection is either the default one or a per-site one chosen by the
 * constructor. Totals are cached in tItems and tAmount, starting at -1 to mean "not loaded". The
 * getters load the cache from the catalog row matching name on first use, and the AddTo methods
 * add to the cache and write the sum back. reCalcValues recomputes both totals from the data table
 * itself. setWorkTableName sets the name these lookups filter on.
 */
using System;
using PDAClient;
using System.Data;

namespace PDAClient
{
  public class WorkFiles
  {
    private String      name;
    private DBConnection dbconn;
    /// <summary>
    /// A negative value makes the getters reload from the catalog.
    /// </summary>
    private double tAmount=(-1);
    private int    tItems=(-1);
    private int    siteNum=(-1);

    public WorkFiles()
    {
      try
      {
        dbconn = DBConnection.GetInstance();
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.WorkFiles");
      }
    }

    /// <summary>
    /// If the site text does not parse as an integer, the exception is handled and no connection is
    /// obtained.
    /// </summary>
    public WorkFiles(String siteNo)
    {
      try
      {
        siteNum = Convert.ToInt32(siteNo);
        dbconn = DBConnection.GetInstance(siteNo);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.WorkFiles");
      }
    }

    private static string sqlText(string value)
    {
      if (value == null)
        return "";
      return value.Replace("'", "''");
    }

    // Create temp file to store info
    public void crTableWork()
    {
      try
      {
        String strSql = "";

        if (dbconn.isValidTable("worktables") == -1)
        {
          strSql = "CREATE TABLE workTables(Name nvarchar(50), fileType nvarchar(10), totalItems int, totalAmt float, siteNo int)";
          dbconn.DBCommand(strSql);
        }
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.crTableWork");
      }
    }

    public int isValidWorkTable()
    { 
      return dbconn.isValidTable("workTables"); 
    }

    // Insert a new record into the table
    public void upTableWork(String name, String filetype, String siteNo)
    {
      try
      {
        String strSql = "";

        // A new row starts with zero totals. siteNo is parsed and reprinted, so "007" is stored as
        // 7.
        strSql = "INSERT workTables (name, filetype, totalItems, totalAmt, siteNo) VALUES ('" +
          sqlText(name) + "', '" +
          sqlText(filetype) + "', 0, 0.0, " +
          Convert.ToInt32(siteNo).ToString() + ")";

        dbconn.DBCommand(strSql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.upTableWork");
      }
    }

    public void setWorkTableName(String aname)  
    { 
      try
      {
        // Drops the first three characters, so "abcOrders" becomes "Orders". Input shorter than
        // three characters throws, which is handled, and name stays unchanged.
        name = aname.Remove(0, 3);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.setWorkTableName");
      }
    }
    public void savetoWork(String dynSQL)
    {
      try
      {
        // Runs the SQL text exactly as passed, with no escaping.
        dbconn.DBCommand(dynSQL);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.saveToWork");
      }
    }
    /// <summary>
    /// Updates every catalog row with that name but does not change the cached totals.
    /// </summary>
    public void setTotals(String aname, int totalItems, double totalAmt)
    {
      try
      {
        String strSql = "";

        // The item count is turned into text when concatenated; the amount is formatted with the
        // invariant culture.
        strSql = "UPDATE workTables SET totalItems = " + totalItems +
          ", totalAmt = " + totalAmt.ToString(System.Globalization.CultureInfo.InvariantCulture) + 
          " WHERE name = '" + sqlText(aname) + "'";

        savetoWork(strSql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.setTotals");
      }
    }
    public void setAmount(double totalAmt)
    {
      tAmount = totalAmt;
    }

    public double getAmount()
    {
      // If no catalog row matches, the amount stays -1 and -1 is returned.
      if(tAmount<0)
        getCertainTableTotals();
      return tAmount; 
    }

    public void setItems(int items)
    {
      tItems = items;
    }

    public int getItems()
    {
      // Same lazy load as getAmount. Without a matching row, the result is -1.
      if(tItems<0)
        getCertainTableTotals();
      return tItems;
    }

    public void AddToTotalAmt(double totalAmt)
    {
      try
      {
        // For example, a cached 10.5 plus 2.25 writes 12.75 to the catalog.
        tAmount = getAmount() + totalAmt;
        String strSql = "";

        strSql = "UPDATE workTables SET totalAmt = " + tAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + 
          " WHERE name = '" + sqlText(name) + "'";

        savetoWork(strSql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.AddToTotalAmt(totalAmt)");
      }
    }

    public void AddToTotalItems(int totalItem)
    {
      try
      {
        // Loads the count first if needed, then stores the new sum in both the cache and the
        // catalog.
        tItems = getItems() + totalItem;
        String strSql = "";

        strSql = "UPDATE workTables SET totalItems = "  + tItems +
          " WHERE name = '" + sqlText(name) + "'";

        savetoWork(strSql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.AddToTotalItem(totalItem)");
      }
    }

    public DataSet getAllRecords()
    {
      String strSql = "";

      strSql = "SELECT * FROM workTables";

      return dbconn.getDataSet(strSql);
    }

    /// <summary>
    /// If several rows match, the last one wins. Empty values become 0.
    /// </summary>
    private void getCertainTableTotals()
    {
      try
      {
        String strSql = "";
        String retVal = "";

        strSql = "SELECT * FROM workTables WHERE name = '" + sqlText(name) + "'";

        DataSet tables = dbconn.getDataSet(strSql);

        foreach (DataRow row in tables.Tables[0].Rows)
        {
          retVal = row["totalItems"].ToString();
          if (retVal.Length > 0)
            setItems(Convert.ToInt32(retVal));
          else
            setItems(0);
          
          retVal = row["totalAmt"].ToString();
          if (retVal.Length > 0)
            setAmount(Convert.ToDouble(retVal));
          else
            setAmount(0.0);
        }
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.getCertainTableTotals");
      }
    }

    public void reCalcValues(string recordType)
    {
      try
      {
        String strSql = "";

        int t_items = 0;
        double t_amt = 0.0;
        // The table name is the prefix joined to name; for example, "X" and "Orders" give
        // "XOrders".
        string tableName = recordType + name;
        string retVal = "";

        // Rows (cost 2.5, qty 4) and (cost 1, qty 3) give 2 items and 13.0. An empty table sums to
        // NULL, which is read as 0.
        strSql = "SELECT COUNT(*) as tItems, SUM(unit_cost * unit_qty) as tAmt FROM " + tableName;

        DataSet tables = dbconn.getDataSet(strSql);
        
        foreach (DataRow row in tables.Tables[0].Rows)
        {
          t_items = Convert.ToInt32(row["tItems"].ToString());
          retVal = row["tAmt"].ToString();
          if (retVal.Length > 0)
            t_amt = Convert.ToDouble(row["tAmt"].ToString());
          else
            t_amt = 0.0;
        }

        // Writes the totals to the catalog first, then refreshes the cache so the getters do not
        // query again.
        setTotals(name, t_items, t_amt);
        
        setItems(t_items);
        setAmount(t_amt);     
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "WorkFiles.reCalcValues");
      }
    }

    public void Close()
    {
    }
  }
}
