/*
 * Holds one user/site record in fields and persists it to the user_site table through the shared
 * DBConnection. The record covers an ID, password, site number, serial number, IP, port and
 * change-list mode. getUserFromTable resets the fields, creates the table if it is missing and
 * loads its rows into the fields. saveUser drops and recreates the table before inserting the
 * current fields, so a successful save leaves exactly one row. Errors go to
 * IXTALIA.ExceptionHandler.
 */
using System;
using PDAClient;
using System.Data;

namespace PDAClient
{
  public class User
  {
    /// <summary>
    /// Number of rows read by the last load.
    /// </summary>
    private int         recordCnt = 0;
    private DBConnection dbconn;
    private DSDHeader.ChangeListTypes chgList = DSDHeader.ChangeListTypes.None;

    private string id;
    private string passwd;
    private string site_no;
    private string serial_no;
    private string IP;
    private string port_no;

    public User()
    {
      try
      {
        dbconn = DBConnection.GetInstance();
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.User");
      }

    }
    public void recreateDBTable()
    {
      try
      {
        String strSql = "";

        // Throughout this class, an isValidTable result of -1 means the table is missing. DROP
        // therefore runs only on an existing table.
        if (dbconn.isValidTable("user_site") != -1)
        {
          strSql = "DROP TABLE user_site";
          dbconn.DBCommand(strSql);
        }

        crUserSiteTable();
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.recreateDBTable");
      }
    }
    public void crDBTable()
    {
      try
      {
        if(dbconn.isValidTable("user_site") == -1)
        {
          crUserSiteTable();
        }
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.crDBTable");
      }
    }

    private void crUserSiteTable()
    {
      try
      {
        String strSql = "";

        // Every column is text except change_list, which holds the mode as 0 to 3.
        strSql = "CREATE TABLE user_site(ID nvarchar(25) not null, pword nvarchar(50), site_no nvarchar(20),serial_no nvarchar(20),IP nvarchar(20),Port_no nvarchar(5), change_list int) ";
        dbconn.DBCommand(strSql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.crUserSiteTable");
      }
    }

    /// <summary>
    /// Returns 0 for an empty table or after a handled error. In that case the fields keep the
    /// defaults set by clearRecord.
    /// </summary>
    public int getUserFromTable()
    {
      clearRecord();

      String strSql = "";
      int userCount = 0;

      try
      {
        strSql = "SELECT * FROM user_site ";
        userCount = getUserFromDB(strSql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.getUserFromTable");
      }
      
      return userCount;
    }
    private int getUserFromDB(string dynSQL)
    {
      try
      {
        crDBTable();

        DataSet users = new DataSet();
        users = dbconn.getDataSet(dynSQL);

        clearRecord();
        recordCnt = 0;

        // Each row overwrites the same fields while recordCnt counts all of them. With three rows,
        // the method returns 3 and the fields hold the third row.
        foreach (DataRow row in users.Tables[0].Rows)
        {
          setUserId(row["ID"].ToString());
          setUserPassword(row["pword"].ToString());
          setSiteNo(row["site_no"].ToString());
          setSerialNo(row["serial_no"].ToString());
          setIP(row["IP"].ToString());
          setPort(row["port_no"].ToString());
          // 1 maps to Always, 2 to Never and 3 to CostChange. Any other number maps to None.
          switch (Convert.ToInt32(row["change_list"]))
          {
            case 1:
              setChangeList(DSDHeader.ChangeListTypes.Always);
              break;
            case 2:
              setChangeList(DSDHeader.ChangeListTypes.Never);
              break;
            case 3:
              setChangeList(DSDHeader.ChangeListTypes.CostChange);
              break;
            default:
              setChangeList(DSDHeader.ChangeListTypes.None);
              break;
          }
          recordCnt++;
        }
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.getUserFromDB");
      }
      return recordCnt;
    }

    /// <summary>
    /// Sets site "1" and port "7727" as defaults. The change-list mode is left as it was.
    /// </summary>
    public void clearRecord()
    {
      try
      {
        setUserId("");
        setUserPassword("");
        setSiteNo("1");
        setSerialNo("");
        setIP("");
        setPort("7727");
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.clearRecord");
      }
    }

    /// <summary>
    /// Doubles single quotes so a value stays inside its quoted SQL literal; for example, it's
    /// becomes it''s. A null value becomes empty text.
    /// </summary>
    private static string sqlText(string value)
    {
      if (value == null)
        return "";
      return value.Replace("'", "''");
    }

    public void saveUser()
    {
      try
      {
        // Both branches end with an empty table, so the insert below replaces any earlier user.
        if (dbconn.isValidTable("user_site") == -1)
        {
          crUserSiteTable();
        }
        else
        {
          // delete all records
          recreateDBTable();
        }
        String sql = "INSERT INTO user_site ";
            sql +=    "(ID, pword , ";
            sql +=    " site_no, serial_no , ip , port_no, change_list ";
            sql +=    ") VALUES (";
            // Text fields are quoted and escaped. The change_list number is appended unquoted
            // after them.
            sql +=    "'" + sqlText(id) +
                      "','" + sqlText(passwd) +
                      "','"; //id, pword,
            sql +=    sqlText(site_no) +
                      "','" + sqlText(serial_no) +
                      "','" + sqlText(IP) +
                      "','" + sqlText(port_no) +
                      "',";
        // This is the reverse of the load mapping. None, and any mode not listed, store 0.
        int valChgLst = 0;
        switch (chgList)
        {
          case DSDHeader.ChangeListTypes.Always:
            valChgLst = 1;
            break;
          case DSDHeader.ChangeListTypes.Never:
            valChgLst = 2;
            break;
          case DSDHeader.ChangeListTypes.CostChange:
            valChgLst = 3;
            break;
        }
            sql +=    valChgLst.ToString() +
                    ")";
    
            dbconn.DBCommand(sql);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "User.saveUser");
      }
    }

    public void deleteUser() 
    {
    }

    /// <summary>
    /// The setters only assign; nothing reaches the database until saveUser runs.
    /// </summary>
    public void setUserId(string Uid) 
    { 
      id = Uid;
    }

    public void setUserPassword(string password) 
    { 
      passwd = password;
    }
    public void setSiteNo(string siteNo)
    {
      site_no = siteNo;
    }
    public void setSerialNo(string serialNo)
    {
      serial_no = serialNo;
    }
    public void setIP(string aIP)
    {
      IP = aIP;
    }
    public void setPort(string aPort)
    {
      port_no = aPort;
    }

    public void setChangeList(DSDHeader.ChangeListTypes valChgLst)
    {
      chgList = valChgLst;
    }

    public string getUserId() 
    { 
      return id;
    }
    public string getUserPassword() 
    { 
      return passwd;
    }
    public string getSiteNo()
    {
      return site_no;
    }
    public string getSerialNo()
    {
      return serial_no;
    }
    public string getIP()
    {
      return IP;
    }
    public string getPort()
    {
      return port_no;
    }
    public DSDHeader.ChangeListTypes getChangeList()
    {
      return chgList;
    }

    public void Close()
    {
    }
  }
}
