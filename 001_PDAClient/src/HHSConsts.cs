/*
 * Holds the client's shared settings and process-wide state as static members: enums for transfer
 * method, database, record type and log level; feature switches; field-length limits; session
 * identity; scan-timing counters; REST base URLs and URL file names; display colours; and install
 * and data paths. Const members are fixed at compile time, while static fields can be changed at
 * run time and are shared by every caller, so a change made in one place is seen everywhere.
 * SCANNING is the only computed member and writes a log line each time it is read.
 */
using System;
using PDAClient.Models;
using System.Drawing;

namespace PDAClient
{
	public static class HHSConsts
	{
		public enum FileTransferMethodologies { REST, TCP, Test };
		public enum DBTypes { SQLite, SQLCE, Flatfile, Test };
		
		// The older callers name the same record types DSD, INVENTORY and OTHER (anything that is
		// not a delivery is an inventory).
		public enum RecordTypes { Delivery, Inventory, None, DSD = Delivery, INVENTORY = Inventory, OTHER = Inventory };
		/// <summary>
		/// Log levels for WriteLog: normal lines, detail lines, and the scan-timing lines gathered
		/// at the highest level.
		/// </summary>
		public enum DebugLevel { normal = 2, detail = 3, gath = 4 };
		public const string CRLF = "\r\n";


		public const int DBVERSION = 4;

		/// <summary>
		/// Mutable threshold shared by all callers; it is compared with levels such as the
		/// DebugLevel values.
		/// </summary>
		public static int LOGLEVEL = 3;
		public static bool FORM_MITIGATION = true;
		public const bool MITIGATION_HIDE_PARENT = false;
		public const bool DONT_MITIGATE_SMALL_FORMS = true;
		public const bool EXTRA_FORM_MITIGATION = false;
		public static bool USE_MIVAZO = true;
		public static bool MIVAZO_CONNECTIVITY_PATCH = false;
		public const bool USE_FLASH_FOR_LOGS = true;
		public const bool USE_FLASH_FOR_DATA = true;
		public const int LOST_FOCUS_TIMER_INTERVAL = 250;
		public const bool FOCUS_FIXES = true;
		public const bool STOP_SCANNER = false;
		public static bool ENABLE_EXTENDED_COST = true;
		public static bool USE_EXTENDED_COST = false;
		public static bool ENABLE_CALCULATION_MODES = false;
		public static bool ENABLE_EXTCOST_QTY_CALCULATION = false;
		public const bool PERSISTENT_CONNECTION = true;
		public static bool Logging = true;
		public static int LogGenerations = 10;

		//field lengths
		public const int IDLen = 19;
		/// <summary>
		/// Maximum character lengths for the matching text fields.
		/// </summary>
		public const int VendorIDLen = 10;
		public const int VendorItemLen = 12;
		public const int AcountIDLen = 16;
		public const int AcountNameLen = 25;
		public const int ItemGroupIDLen = 28;
		public const int ItemGroupNameLen = 35;
		public const int RedemptionsNameLen = 35;
		public const int DescriptionLen = 35;
		public const int VendorNameLen = 50;


		/// <summary>
		/// The initializer applies only to Mode; userName, pwd and currentLocationNumber start as
		/// null.
		/// </summary>
		public static string userName, pwd, currentLocationNumber, Mode = "";
		public const string DEFAULT_DATA_PATH = @"\My Documents\";
		public static bool ALTERNATE_SIMULATION = false;
		public static bool USING_FLASH_FOR_LOGS = false;
		public static bool USING_FLASH_FOR_DATA = false;

		public static int currentSerialNumber = 0;
		public static int currentSiteNumber = 0;
		public static int currentSiteID = 0;

		//global access to the main form
		public static frmCentral MainForm = null;

		public const bool SET_UPC_LOOKEDUP_DEBUGGING = false;
		public static bool SET_UPC_LOOKEDUP_DEBUGGING_1 = false;
		public static DateTime StartReadNotify = DateTime.Now;

		/// <summary>
		/// Timing totals and counters for the scan cycle, kept with the gath-level scan-timing log
		/// lines.
		/// </summary>
		public static int ScannerMilliseconds = 0;
		public static int SaveInventoryMilliseconds = 0;
		public static int DoLookupMilliseconds = 0;
		public static int DoSaveMilliseconds = 0;
		public static int LookupDisplayMilliseconds = 0;
		public static bool ScanBeeped = false;

		public static DateTime MarkScanCycle = DateTime.Now;
		public static DateTime ScanCycleEnded = DateTime.Now;

		public static int ScanCycleCount = 0;
		public static int TotalScanCycleMilliseconds = 0;

		public static bool CAPTURE_SEQUENCE = false;

		public static bool ReadNotifyPending = false;
		public static bool InScanCycle = false;

		/// <summary>
		/// True while a read notification is pending or a scan cycle is in progress; each read also
		/// writes both flags at log level 4.
		/// </summary>
		public static bool SCANNING
		{
			get
			{
				ExceptionLoggingService.Instance.WriteLog(4, "SCANNING ReadNotifyPending=" + ReadNotifyPending.ToString() + " InScanCycle=" + InScanCycle.ToString());
				return ReadNotifyPending || InScanCycle;
			}
		}

		public static string NO_CURRENT_WORK = "No Current Work";
		public static string URL_FILE = "url.txt";
		/// <summary>
		/// Production, QA and local file names, with matching base URLs below; URL_FILE and
		/// BASE_REST_URL hold the values currently in use and start equal to the production ones.
		/// </summary>
		public static string URL_FILE_PRODUCTION = "url.txt";
		public static string URL_FILE_QA = "urlqa.txt";
		public static string URL_FILE_LOCAL = "urldev.txt";

		public static string BASE_REST_URL = "https://api.vendor.example/HHS.WEB/api/";
		public static string BASE_REST_URL_LOCAL = "http://devhost.example/HHS.WEB/api/";
		public static string BASE_REST_URL_QA = "https://qa.vendor.example/HHS.WEB/api/";
		public static string BASE_REST_URL_PRODUCTION = "https://api.vendor.example/HHS.WEB/api/";
		/// <summary>
		/// Background and text colours for fields with missing data, normal fields and scanned
		/// fields.
		/// </summary>
		public static Color MISSING_DATA_COLOR = Color.Red;
		public static Color MISSING_DATA_TEXT_COLOR = Color.White;
		public static Color NORMAL_COLOR = Color.LightGray;
		public static Color NORMAL_TEXT_COLOR = Color.Black;
		public static Color BARSCAN_COLOR = Color.Gold;
		public static string VERSION_TXT_PATH = @"\Application\IXTALIA\version.txt";
		public static string AVAILABLE_TXT_PATH = @"\Application\IXTALIA\available.txt";
		public static string INSTALL_PATH = @"\Application\IXTALIA\";
		/// <summary>
		/// Mutable copy of DEFAULT_DATA_PATH that can be changed at run time.
		/// </summary>
		public static string DATA_PATH = @"\My Documents\";
		/// <summary>
		/// 503 is the HTTP status Service Unavailable.
		/// </summary>
		public static int RECOVERABLE_SERVER_ERROR = 503;
    /// <summary>
    /// Setting name and its two accepted values for whether new items may be added.
    /// </summary>
    public const string AllowNewItemsSettingName = "AllowNewItems";
    public const string AllowNewItemsSetting = "Allow";
    public const string DisallowNewItemsSetting = "Disallow";
	}

	
}
