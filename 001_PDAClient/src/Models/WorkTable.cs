namespace PDAClient.Models
{
  using System;

  public class WorkTableEntry
  {
    /// <summary>
    /// max length of device table name - HH does work tables with prefixes DSD and INV so allow 47 characters for name (letter I -- dash ---D-S-D-I-N-V-Dash ---> -- 50)
    /// </summary>
    public const int MaxWorkTableNameLength = 50;

    public int recordCount;
    public string jsonString;
    private string _Name = "";

    /// <summary>
    /// Name of the device table - used internally only so it does not need to be in safe sql format      
    /// </summary>
    public string Name
    {
      get { return _Name; }
      set
      {
        // A null value throws here, because Trim is called on it.
        _Name = value.Trim();
      }
    }

    /// <summary>
    /// do we allow user to add docs to this file
    /// </summary>
    public bool AllowNew { get; set; }

    /// <summary>
    /// type of file RecordTypes enum - DSD or INV
    /// </summary>
    public HHSConsts.RecordTypes fileType { get; set; }

    public int totalItems { get; set; }
    public float totalAmt { get; set; }
    public int siteNo { get; set; }
    public string fileDate { get; set; }

    public WorkTableEntry()
    {
    }

    /// <summary>
    /// recordCount, jsonString and OverrideAllowNew are not copied and keep their defaults.
    /// </summary>
    public WorkTableEntry(WorkTableEntry copy)
    {
      Name = copy.Name;
      fileType = copy.fileType;
      AllowNew = copy.AllowNew;
      totalItems = copy.totalItems;
      totalAmt = copy.totalAmt;
      siteNo = copy.siteNo;
      fileDate = copy.fileDate;
    }

    /// <summary>
    /// used on material pickup to overide setting based on file alias#
    /// </summary>
    public bool?  OverrideAllowNew { get; set; }


    /// <summary>
    /// The four character string that identifies record type and allow new in the table name
    /// </summary>
    public string fileTypeString
    {
      get { return (fileType == HHSConsts.RecordTypes.DSD ? "DSD" : "INV") + (AllowNew ? "1" : "0"); }
      set 
      {
        // Only the fourth character is read. Any value there other than "0" sets AllowNew, and a
        // string of three characters or fewer gives false. Any prefix other than "DSD" is taken as
        // INVENTORY.
        String allowNewString = value.Length > 3 ? value.Substring(3, 1) : "0";
        AllowNew = (allowNewString == "0" ? false : true);
        fileType = (value.StartsWith("DSD") ? HHSConsts.RecordTypes.DSD : HHSConsts.RecordTypes.INVENTORY);         
      }
    }

    /// <summary>
    /// We need this because we have to blow file type off name xp# which normally replace fileType line.
    /// this just returns "DSD" or "INV"
    /// </summary>
    public string fileTypePrefix
    {
      get { return (fileType == HHSConsts.RecordTypes.DSD ? "DSD" : "INV"); }
    }
  
    /// <summary>
    /// only used in material pickup to override the record type string
    /// </summary>
    public string overrideFileTypeString
    {
      // OverrideAllowNew wins when it is set. Otherwise it falls back to AllowNew, so the result
      // can differ from fileTypeString.
      get { return (fileType == HHSConsts.RecordTypes.DSD ? "DSD" : "INV") + ((OverrideAllowNew ?? AllowNew) ? "1" : "0"); }
    }

    /// <summary>
    /// The actual table name for the device table (always includes the three character type prefix)
    /// </summary>
    public string TableName
    {
      get
      {
        // The type prefix is added before the cut to MaxWorkTableNameLength, so the whole table
        // name, prefix included, never goes past 50 characters.
        string tempName = (fileType == HHSConsts.RecordTypes.DSD ? "DSD" : "INV") + FilterTableName();
        if (tempName.Length > MaxWorkTableNameLength)
        {
          tempName = tempName.Substring(0, MaxWorkTableNameLength);
        }
        return tempName;
      }
    }

    /// <summary>
    /// The table name from old non date format       
    /// </summary>
    public string TableNameLegacy
    {
      get
      {
        string tempName = (fileType == HHSConsts.RecordTypes.DSD ? "DSD" : "INV") + FilterTableNameLegacy();
        if (tempName.Length > MaxWorkTableNameLength)
        {
          tempName = tempName.Substring(0, MaxWorkTableNameLength);
        }
        return tempName;
      }
    }

    /// <summary>
    /// The name in the header table. 
    /// this is used for the import file name on the site.
    /// </summary>
    public string DSDHeaderName
    {
      get
      {
        return FilterTableName();
      }
    }

    public string totalItemsString
    {
      get { return totalItems.ToString(); }
      set
      {
        // The field is reset first, so an unparseable or null-free bad string leaves 0 rather than
        // the old value. The same pattern is used for totalAmt and siteNo.
        totalItems = 0;
        try 
        { 
          totalItems = Convert.ToInt32(value); 
        }
        catch (Exception) { }
      }
    }

    public string totalAmtString
    {
      get { return totalAmt.ToString(); }
      set
      {
        totalAmt = 0;
        try 
        { 
          totalAmt = Convert.ToSingle(value); 
        }
        catch (Exception) { }
      }
    }

    public string siteNoString
    {
      get { return siteNo.ToString(); }
      set
      {
        siteNo = 0;
        try 
        { 
          siteNo = Convert.ToInt32(value); 
        }
        catch (Exception) { }
      }
    }

    // convert digits 0-9 to chars uses ascii O=0 l = 1 Z=2 E=3 H=4 S=5 d=6 T=7 B=8 q=9
    private string CharsForNum(int num)
    {
      // Formats with at least two digits, so 7 becomes "07" and gives "OT". Values of 100 or more
      // give three or more characters, and a negative value puts '-' into the loop, where the
      // index goes out of range.
      char[] tempChars = num.ToString("00").ToCharArray();
      string tempStr = "";
      char[] chars = "OlZEHSdTBq".ToCharArray();
      Int32 zeroChar = Convert.ToInt32('0');
      foreach (char ch in tempChars)
      {
        int index = Convert.ToInt32(ch) - zeroChar;
        tempStr += chars[index];
      }
      return tempStr;
    }

    private string FilterTableName()
    {      
      // An empty or blank fileDate also falls back to the name-based form. The date form is used
      // only when fileDate parses.
      string tempFileDate = String.IsNullOrEmpty(fileDate) ? "" : fileDate.Trim();
      if (tempFileDate == "")
      {
        return FilterTableNameLegacy();
      }
      try
      {
        DateTime date = Convert.ToDateTime(tempFileDate);
        // The timestamp is encoded as letters so the name is a valid identifier made of letters
        // only. For example, 2019-03-05 14:07:09 gives "lq" "OE" "OS" "lH" "OT" "Oq", which is
        // twelve characters.
        string fileDate = CharsForNum(date.Year - 2000) + CharsForNum(date.Month) +
                                CharsForNum(date.Day) + CharsForNum(date.Hour) +
                                CharsForNum(date.Minute) + CharsForNum(date.Second);
        return fileDate;
      }
      catch (Exception)
      {        
       // If the date does not parse, the sanitized Name is used, so a bad fileDate never throws
       // out of TableName.
       return FilterTableNameLegacy();
      }
    }

    private string FilterTableNameLegacy()
    {
      System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");
      // Spaces, dashes and dots become underscores and quotes are dropped. The regex then strips
      // everything outside [a-zA-Z0-9_]. This runs on every call, so callers can put any text in
      // Name.
      string tempName = (re.Replace(Name.Trim().Replace(" ", "_").Replace("-", "_").Replace(".", "_").Replace("\"", ""), ""));
      if (tempName.Length > MaxWorkTableNameLength)
      {
        tempName = tempName.Substring(0, MaxWorkTableNameLength);
      }
      // "HEADER" is prefixed with an underscore, in any case, so the result never equals that
      // word.
      if (tempName.ToUpper() == "HEADER")
      {
        tempName = "_" + tempName;
      }
      if (tempName.ToUpper() == "ENTORY")
      {
        tempName = "_" + tempName;
      }
      return tempName;
    }
  }

  public class ExpenseModel : DepartmentModel
  {
    public Int32 use_on_items { get; set; }

    public string use_on_items_str
    {
      get { return use_on_items.ToString(); }
      set { use_on_items = HHSUtils2.TryConvertToInt32(value); }
    }

    public bool use_on_items_bool
    {
      // Any nonzero value counts as true. The setter always stores 1 or 0.
      get { return use_on_items == 0 ? false : true; }
      set { use_on_items = value ? 1 : 0; }
    }

    public ExpenseModel()
    {
    }
  }
}
