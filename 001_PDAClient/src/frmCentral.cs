/*
 * Drives the main screen of a handheld scanning client. It lists pending delivery and inventory
 * work, opens entry forms, and runs site fetch, upload and update operations on a worker thread.
 * Each web operation builds a progress helper over the shared bar and message list, publishes it
 * through static ProgressBar properties, and prompts for credentials; its outer finally then
 * clears WebOperationRunning and the database progress reference. Cancellation goes through the
 * static CancelWebOperationInProgress flag and, on close, through signalling and aborting the
 * thread; the private FormClosing flag makes worker steps return quietly. VersionCheck compares
 * two local version files and drives the update menu and install-on-close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PDAClient.Models;
using PDAClient.REST;
using System.Data.SqlServerCe;

namespace PDAClient
{
    /// <summary>
    /// Central driving form for PDA
    /// </summary>
    public partial class frmCentral : System.Windows.Forms.Form
    {
        /// <summary>
        /// Delegates passed to Invoke so worker-thread code can run form methods on the UI thread.
        /// VoidCallback carries Close and populateTransactionListBoxWithWorkTables,
        /// SetUpdateMenuTextCallback carries SetUpdateMenuText, and SetBooleanCallback carries
        /// EnableUpdateMenu.
        /// </summary>
        private delegate void VoidCallback();
        private delegate void SetBooleanCallback(bool val);
        private delegate void SetUpdateMenuTextCallback(string text);
        private delegate bool BooleanCallback();

        private const string MAIN_SITE = "-1";
        /// <summary>
        /// Menu text that means no update is known. SetUpdateMenuText compares against it to decide
        /// whether the update item stays in the Fetch menu, and the update-check login dialog uses
        /// it as its title.
        /// </summary>
        private const string MenuTextCheckForUpdate = "Check For Update";
        /// <summary>
        /// Set just before the form is closed to install an update. Form1_Closing skips its exit
        /// question while it is true, and mnuUpdate_Click ignores further clicks once it is set.
        /// </summary>
        public static bool InstallingUpdate = false;

        #region Variables

        /// <summary>
        /// Running counter for the numbered line that DeleteFetchedSite appends. It is incremented
        /// before being formatted, so the first deletion in a session shows as "1." and the second
        /// as "2.".
        /// </summary>
        public static int lstMessageCount = 0;
        /// <summary>
        /// Copied from DBInstance.MainDB in the constructor. It is static so static helpers such as
        /// SiteInInventorySites can reach it without an instance.
        /// </summary>
        public static SQLCEHHSMainDB MainDB = null;
        public static string startDept = String.Empty;
        public static string endDept = String.Empty;
        public static string sSite = String.Empty;
        public static string ssSite = String.Empty;
        public static bool itemLoading = false;
        public static int typeProgress = 0;
        public static bool UpdateProcess = false;
        /// <summary>
        /// The first member is set to 1, so the four members take the values 1 to 4 in declaration
        /// order.
        /// </summary>
        public enum ProgressStates { ProgressDSD = 1, ProgressINV, ProgressQRY, ProgressUPD };
        /// <summary>
        /// Record type of the upload about to run. The Send menu handlers set it before starting
        /// PostScannedData, which passes it to the login dialog and the upload call; GetSiteData
        /// and the online branch of VersionCheck reset it to None.
        /// </summary>
        public static HHSConsts.RecordTypes sendRecordType = HHSConsts.RecordTypes.None;
        public static bool AbortRequest = false;
        /// <summary>
        /// True from the moment a fetch, send or update handler starts the worker until that
        /// worker's final cleanup. The Send handlers refuse to start while it is set, and
        /// AutoconnectRemoteDisplay keeps waiting while it is true.
        /// </summary>
        public static bool WebOperationRunning = false;
        public static Hashtable HashVendorItemMapping = new Hashtable();

        #endregion
        #region Declarations

        // Menu
        System.Windows.Forms.MainMenu mainMenu1;
        System.Windows.Forms.MenuItem mnuDelivery;
        System.Windows.Forms.MenuItem mnuInv;
        System.Windows.Forms.MenuItem mnuInvMaint;
        System.Windows.Forms.MenuItem MainMenu;
        System.Windows.Forms.MenuItem mnuSetup;
        System.Windows.Forms.MenuItem mnuSetupInv;
        System.Windows.Forms.MenuItem mnuHelp;
        System.Windows.Forms.MenuItem mnuAbout;
        System.Windows.Forms.MenuItem mnuReset;
        System.Windows.Forms.MenuItem mnuSendDSD;
        System.Windows.Forms.MenuItem mnuSendINV;
        System.Windows.Forms.Button btnEdit;
        System.Windows.Forms.MenuItem mnuExit;
        System.Windows.Forms.Label labelMessages;
        /// <summary>
        /// Created at load time by DynamicallyCreateMessageListBox rather than by
        /// InitializeComponent, so it is null until frmCentral_Load has run. Worker methods,
        /// MessageEntry helpers and the progress helper all write to this one list.
        /// </summary>
        public static System.Windows.Forms.ListBox listboxMessage;

        // Working Variables
        #region Working Variables
        public static bool CancelWebOperationInProgress;
        /// <summary>
        /// Set by EndBluetoothDiscovery just before it aborts BTDiscoveryThread.
        /// </summary>
        public static bool CancelBTDiscoveryInProgress;
        /// <summary>
        /// When true, the next fetch or upload login dialog opens with focus on the password field.
        /// PostScannedData and GetSiteData clear it right after building their dialog, so it
        /// affects only one prompt.
        /// </summary>
        public static bool LoginUnauthorized = false;
        public static bool UpdateMenuItemSelectable;
        /// <summary>
        /// Set by btnEdit_Click from the selected work entry's AllowNew value just before the entry
        /// form opens; the constructor starts it at true.
        /// </summary>
        public static bool AllowNewItems;

        private DeviceInfo devIn;
        /// <summary>
        /// Placeholder line added to the transaction list when the work table is empty.
        /// btnEdit_Click returns without doing anything while this text is in the list.
        /// </summary>
        public string ncWork = "No Current Work";
        public Hashtable HashFilenames = new Hashtable();

        public String SiteNbr = String.Empty;

        public int showDesc; // 1 = Show Item description, 2 = Show List description.
        public int qtyOne; // 1 = Pre-populate qty field with 1.
        public int showList; // 1 = Show Item description, 2 = Show List description.
        public int intSiteName; // Holds site name The 1st one
        public int numFiles; // Holds number of files downloaded
        public int statuses;
        public string Username = String.Empty;
        public bool DisplayUpdateMessage = true;
        /// <summary>
        /// Set true just before a site data download and back to false only when that download
        /// succeeds. After a failed fetch, the next GetSiteData therefore prefills department range
        /// and item group from the stored query info.
        /// </summary>
        bool ReuseFetchCreds = false;

        public bool progressBar1Flag = false;
        public int progressBar1Value = 0;
        public string progressBar1Text = String.Empty;

        public int ProgressChangedIncrement = 1000;

        public bool DisplayUpdateAvailable = false;
        public bool DisplayCurrent = false;

        // Local variables
        public UserSite usersite = null;
        public int ProgressChangedIndex = 0;
        public string timeOut = String.Empty;
        #endregion Working Variables
        #region Controls

        public System.Windows.Forms.ListBox listboxWork;
        System.Windows.Forms.MenuItem mnuVerifyCode;
        public static bool ResetConnectionFetchForm;
        System.Windows.Forms.MenuItem mnuRemoteDisplay;
        System.Windows.Forms.Label lblXactionList;
        System.Windows.Forms.MenuItem mnuSend;
        private System.Windows.Forms.ProgressBar progBar;
        private Panel panelTransactionList;
        private Button btnCancel;
        private System.Windows.Forms.MenuItem menuItemDesignatePrinter;
        /// <summary>
        /// The worker started by the most recent fetch, send or update handler. Each handler
        /// replaces it with a new thread, and EndWebOperation aborts whichever one it holds when
        /// the form closes.
        /// </summary>
        private Thread WebOperationThread;
        /// <summary>
        /// Assigned outside this form; EndBluetoothDiscovery aborts it during close.
        /// </summary>
        public static Thread BTDiscoveryThread;

        /// <summary>
        /// Maps each transaction-list display string to its work entry.
        /// populateTransactionListBoxWithWorkTables rebuilds it from the database, and
        /// btnEdit_Click uses the selected list text as the key, so keys and list lines must be
        /// built the same way.
        /// </summary>
        public Dictionary<string, WorkTableEntry> WorkTableEntries = new Dictionary<string, WorkTableEntry>();

        /// <summary>
        /// Set when a worker catches ThreadAbortException. The worker's finally blocks then skip
        /// all screen restoration, and each starting handler resets it to false before the next
        /// run.
        /// </summary>
        public bool AbortingWebOperation;
        /// <summary>
        /// Set only at the end of Form1_Closing, after the worker and discovery threads were ended
        /// and the scanner closed. Nearly every worker step checks it and returns, and
        /// RefreshMessageListBox does nothing once it is set.
        /// </summary>
        private bool FormClosing;

        private MenuItem mnuUpdate;
        /// <summary>
        /// One-shot timer started when a close is cancelled; its tick turns itself off and
        /// re-enables the form after 10 ms.
        /// </summary>
        private System.Windows.Forms.Timer timerReenable;
        /// <summary>
        /// Started by the Cancel button when a POST request state exists; after 5000 ms, five
        /// seconds, its tick aborts that request if it is still recorded.
        /// </summary>
        private System.Windows.Forms.Timer timerAbortPost;
        #endregion Controls

        #endregion Declarations

        /// <summary>
        /// Enabled state of each top-level menu, stored by position while the progress bar is
        /// shown, so ShowProgressBar can give back exactly the states that were active before the
        /// operation.
        /// </summary>
        ArrayList aryMenuEnables = new ArrayList(4);

        /// <summary>
        /// Constructor for Central Form
        /// </summary>
        public frmCentral()
        {
            // Opens a logged action tagged with the assembly version and the executable's adjusted
            // creation time; frmCentral_Closed ends the same action name.
            ExceptionLoggingService.Instance.BeginAction("frmCentral>" + GetType().Assembly.GetName().Version +
                           " " + File.GetCreationTime(Assembly.GetExecutingAssembly().GetName().CodeBase).AddHours(7).ToString());
            this.FormClosing = false;
            try
            {
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                // Caches the shared main database in the static field used by the other static
                // helpers.
                MainDB = DBInstance.MainDB;
                devIn = DeviceInfo.GetInstance();

                WindowState = FormWindowState.Maximized;

                // Startup values for shared flags; the update item is not selectable, no
                // connection-form reset is pending and new items are allowed.
                UpdateMenuItemSelectable = false;
                ResetConnectionFetchForm = false;
                AllowNewItems = true;

                listboxWork.Focus();

            }
            catch (System.Exception ex)
            {
                // Any failure during setup is reported through the shared handler and the
                // constructor still returns, leaving the form with whatever was initialised.
                IXTALIA.ExceptionHandler(ex, "frmCentral");
            }
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Application.Exit follows the base dispose, so any disposal of this form, not only
            // the Exit menu, ends the application.
            base.Dispose(disposing);
            Application.Exit();
        }

        /// <summary>
        /// Turns a location string into a site number string. If the location lookup for "STORE A"
        /// returns 105 the result is "105"; if it returns 0 or a negative number the input "STORE
        /// A" is returned unchanged.
        /// </summary>
        public static string GetSiteNumberFromLocation(string Value)
        {
            int siteNumber = DBInstance.MainDB.LocationSiteNumber(Value);
            if (siteNumber <= 0) return Value;
            return siteNumber.ToString();
        }

        /// <summary>
        /// Binds a vendor combo to the site's vendors, sorted by the database layer. An empty site
        /// number or "0" leaves the combo untouched. DataSource is cleared first so the display and
        /// value member names are set while no list is bound, and only then is the new list
        /// attached.
        /// </summary>
        public static void SetupSiteVendorCombo(string siteNum, ComboBox comboBox)
        {
            if ((siteNum != "") && (siteNum != "0"))
            {
                comboBox.DataSource = null;
                comboBox.DisplayMember = "DisplayVendor";
                comboBox.ValueMember = "vendor_id";
                comboBox.DataSource = DBInstance.SiteDB(siteNum).GetSortedVendors().Values.ToList();
            }
        }

        /// <summary>
        /// True only when the site has an expense account with the converted number and that
        /// account is flagged for use on items. For Acc "405" the key 405 is looked up in the
        /// sorted expense list; an empty site number returns false without touching the database.
        /// </summary>
        public static bool IsExpenseAccountUseOnItems(string siteNo, string Acc)
        {
            bool retVal = false;
            if (siteNo != String.Empty)
            {
                SortedList<int, ExpenseModel> SortedExpAccounts = DBInstance.SiteDB(siteNo).GetSortedExpenses();
                int acc = HHSUtils2.TryConvertToInt32(Acc);
                return SortedExpAccounts.ContainsKey(acc) && SortedExpAccounts[acc].use_on_items_bool;
            }
            else
            {
                return retVal;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmCentral));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MainMenu = new System.Windows.Forms.MenuItem();
            this.mnuDelivery = new System.Windows.Forms.MenuItem();
            this.mnuInv = new System.Windows.Forms.MenuItem();
            this.mnuInvMaint = new System.Windows.Forms.MenuItem();
            this.mnuVerifyCode = new System.Windows.Forms.MenuItem();
            this.menuItemDesignatePrinter = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.mnuSend = new System.Windows.Forms.MenuItem();
            this.mnuSendDSD = new System.Windows.Forms.MenuItem();
            this.mnuSendINV = new System.Windows.Forms.MenuItem();
            this.mnuSetup = new System.Windows.Forms.MenuItem();
            this.mnuSetupInv = new System.Windows.Forms.MenuItem();
            this.mnuUpdate = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.mnuRemoteDisplay = new System.Windows.Forms.MenuItem();
            this.mnuReset = new System.Windows.Forms.MenuItem();
            this.listboxWork = new System.Windows.Forms.ListBox();
            this.lblXactionList = new System.Windows.Forms.Label();
            this.labelMessages = new System.Windows.Forms.Label();
            this.btnEdit = new System.Windows.Forms.Button();
            this.progBar = new System.Windows.Forms.ProgressBar();
            this.panelTransactionList = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.timerAbortPost = new System.Windows.Forms.Timer();
            this.timerReenable = new System.Windows.Forms.Timer();
            this.panelTransactionList.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MainMenu);
            // Top-level order is File, Send, Fetch, Help; ShowProgressBar saves and restores their
            // enabled states by this position.
            this.mainMenu1.MenuItems.Add(this.mnuSend);
            this.mainMenu1.MenuItems.Add(this.mnuSetup);
            this.mainMenu1.MenuItems.Add(this.mnuHelp);
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.mnuDelivery);
            this.MainMenu.MenuItems.Add(this.mnuInv);
            this.MainMenu.MenuItems.Add(this.mnuInvMaint);
            this.MainMenu.MenuItems.Add(this.mnuVerifyCode);
            this.MainMenu.MenuItems.Add(this.menuItemDesignatePrinter);
            this.MainMenu.MenuItems.Add(this.mnuExit);
            this.MainMenu.Text = "File";
            // 
            // mnuDelivery
            // 
            this.mnuDelivery.Text = "New Delivery";
            this.mnuDelivery.Click += new System.EventHandler(this.mnuDelivery_Click);
            // 
            // mnuInv
            // 
            this.mnuInv.Text = "New Inventory";
            this.mnuInv.Click += new System.EventHandler(this.mnuInv_Click);
            // 
            // mnuInvMaint
            // 
            this.mnuInvMaint.Text = "Delete Fetched";
            this.mnuInvMaint.Click += new System.EventHandler(this.mnuInvMaint_Click);
            // 
            // mnuVerifyCode
            // 
            this.mnuVerifyCode.Text = "Verify Code";
            this.mnuVerifyCode.Click += new System.EventHandler(this.mnuVerifyCode_Click);
            // 
            // menuItemDesignatePrinter
            // 
            this.menuItemDesignatePrinter.Text = "HHS Settings";
            this.menuItemDesignatePrinter.Click += new System.EventHandler(this.menuItemDesignatePrinter_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuSend
            // 
            this.mnuSend.MenuItems.Add(this.mnuSendDSD);
            this.mnuSend.MenuItems.Add(this.mnuSendINV);
            this.mnuSend.Text = "Send";
            // 
            // mnuSendDSD
            // 
            this.mnuSendDSD.Text = "Deliveries";
            this.mnuSendDSD.Click += new System.EventHandler(this.mnuSendDSD_Click);
            // 
            // mnuSendINV
            // 
            this.mnuSendINV.Text = "Inventories";
            this.mnuSendINV.Click += new System.EventHandler(this.mnuSendINV_Click);
            // 
            // mnuSetup
            // 
            this.mnuSetup.MenuItems.Add(this.mnuSetupInv);
            // The update item starts in the Fetch menu; SetUpdateMenuText removes it whenever its
            // text returns to the check-for-update constant and adds it back for an install or
            // download offer.
            this.mnuSetup.MenuItems.Add(this.mnuUpdate);
            this.mnuSetup.Text = "Fetch";
            // 
            // mnuSetupInv
            // 
            this.mnuSetupInv.Text = "Site Data";
            this.mnuSetupInv.Click += new System.EventHandler(this.mnuSetupInv_Click);
            // 
            // mnuUpdate
            // 
            this.mnuUpdate.Text = MenuTextCheckForUpdate;
            this.mnuUpdate.Click += new System.EventHandler(this.mnuUpdate_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.MenuItems.Add(this.mnuAbout);
            this.mnuHelp.MenuItems.Add(this.mnuRemoteDisplay);
            this.mnuHelp.MenuItems.Add(this.mnuReset);
            this.mnuHelp.Text = "Help";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // mnuRemoteDisplay
            // 
            this.mnuRemoteDisplay.Text = "Remote Display";
            this.mnuRemoteDisplay.Click += new System.EventHandler(this.mnuRemoteDisplay_Click);
            // 
            // mnuReset
            // 
            this.mnuReset.Text = "Warm Boot";
            this.mnuReset.Click += new System.EventHandler(this.WarmBootDevice_Click);
            // 
            // listboxWork
            // 
            this.listboxWork.Location = new System.Drawing.Point(8, 16);
            this.listboxWork.Name = "listboxWork";
            this.listboxWork.Size = new System.Drawing.Size(304, 66);
            this.listboxWork.TabIndex = 1;
            // 
            // lblXactionList
            // 
            this.lblXactionList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblXactionList.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblXactionList.Location = new System.Drawing.Point(8, 0);
            this.lblXactionList.Name = "lblXactionList";
            this.lblXactionList.Size = new System.Drawing.Size(112, 16);
            this.lblXactionList.Text = "Transaction List";
            // 
            // labelMessages
            // 
            this.labelMessages.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelMessages.ForeColor = System.Drawing.Color.Maroon;
            this.labelMessages.Location = new System.Drawing.Point(8, 144);
            this.labelMessages.Name = "labelMessages";
            this.labelMessages.Size = new System.Drawing.Size(64, 16);
            this.labelMessages.Text = "Messages";
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(248, 128);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(56, 24);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.Text = "Edit";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            this.btnEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnEdit_KeyDown);
            // 
            // progBar
            // 
            this.progBar.Location = new System.Drawing.Point(8, 119);
            this.progBar.Name = "progBar";
            this.progBar.Size = new System.Drawing.Size(304, 18);
            // Hidden until ShowProgressBar(true) moves it to the top of the screen.
            this.progBar.Visible = false;
            // 
            // panelTransactionList
            // 
            this.panelTransactionList.Controls.Add(this.listboxWork);
            this.panelTransactionList.Controls.Add(this.lblXactionList);
            this.panelTransactionList.Location = new System.Drawing.Point(0, 32);
            this.panelTransactionList.Name = "panelTransactionList";
            this.panelTransactionList.Size = new System.Drawing.Size(322, 86);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(133, 124);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 24);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            // Shown only in progress mode, where it replaces the Edit button.
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // timerAbortPost
            // 
            this.timerAbortPost.Interval = 5000;
            this.timerAbortPost.Tick += new System.EventHandler(this.timerAbortPost_Tick);
            // 
            // timerReenable
            // 
            this.timerReenable.Interval = 10;
            this.timerReenable.Tick += new System.EventHandler(this.timerReenable_Tick);
            // 
            // frmCentral
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(322, 938);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panelTransactionList);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.labelMessages);
            this.Controls.Add(this.progBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "frmCentral";
            this.Text = "IXTALIA - Site# ";
            // Load builds the message and work lists, Closing may cancel the close, and Closed
            // ends the logged action opened in the constructor.
            this.Load += new System.EventHandler(this.frmCentral_Load);
            this.Closed += new System.EventHandler(this.frmCentral_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.panelTransactionList.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private void frmCentral_Load(object sender, System.EventArgs e)
        {
            try
            {
                // FORM_MITIGATION stays on only if it was already on and the OS major version is
                // 7. On any other OS it is turned off, so the entry, verify, about and printer
                // forms open through ShowDialog instead of SimulateDialog.
                HHSConsts.FORM_MITIGATION = HHSConsts.FORM_MITIGATION && HHSUtils2.OSMajorVersion() == 7;

                // added on 04/23/22 to force right-click enabling to allow USB ActiveSync functions.
                UpdateRegistry();

                // The registry settings are written first, then, outside LOCAL and QA modes, a
                // separate thread waits until the device is idle and then opens the remote
                // display.
                if (HHSConsts.Mode != "LOCAL" && HHSConsts.Mode != "QA")
                {
                    // If site code is running let's go ahead and start up the remote display utility
                    ThreadStart start = new ThreadStart(AutoconnectRemoteDisplay);
                    Thread autoRemoteThread = new Thread(start);
                    autoRemoteThread.Start();
                }

                // Publishes this form as the shared main form; Form1_Closing sets it back to null.
                HHSConsts.MainForm = this;

                // Dynamically create the messages box
                DynamicallyCreateMessageListBox();
                // Must follow the dynamic creation of listboxMessage, which it writes to. Clearing
                // plus an offline version check means the message list and update menu reflect the
                // local version files from startup.
                RefreshMessageListBox(true, true);

                // Repopulate the left side list with current inventory.
                populateTransactionListBoxWithWorkTables();

                // Set printer type
                PrintUtils.SetCurrentPrinterEnumVal();

                // The same cleanup also runs at the end of every upload and after a fetch.
                HHSUtils.CleanupJsonFiles();

                // Set baseline for resetting out of memory.
                HHSUtils.SetRAMBaseline();

                // A failed storage check at startup closes the form at once; outside LOCAL and QA
                // modes Form1_Closing still asks for confirmation first.
                if (!HHSUtils.CheckStorageSpace(0, 0, ""))
                {
                    Close();
                }

            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.Load");
            }
        }

        /// <summary>
        /// Writes the same four Windows CE Services values under three keys: the local-machine
        /// SOFTWARE path, a local-machine root path and the current-user SOFTWARE path.
        /// CreateSubKey opens a key that already exists, so each start overwrites the same values,
        /// and a block is skipped only when its key cannot be opened or created.
        /// </summary>
        private void UpdateRegistry()
        {
            RegistryKey localmachinedevkey = Registry.LocalMachine;
            RegistryKey CESettings = localmachinedevkey.CreateSubKey("SOFTWARE\\Microsoft\\Windows CE Services");
            if (CESettings != null)
            {
                CESettings.SetValue("GuestOnly", 1, RegistryValueKind.DWord);
                CESettings.SetValue("ExcludeExts", "lnk,tmp,cdb,mdb,sdf,SDF", RegistryValueKind.String);
                CESettings.SetValue("FileSyncPath", "\\profiles", RegistryValueKind.String);
                CESettings.SetValue("NoSubfolderIn", "\\profiles\\", RegistryValueKind.String);
            }

            RegistryKey localmachinexpkey = Registry.LocalMachine;
            RegistryKey XPCESettings = localmachinexpkey.CreateSubKey("Windows CE Services");
            if (XPCESettings != null)
            {
                XPCESettings.SetValue("GuestOnly", 1, RegistryValueKind.DWord);
                XPCESettings.SetValue("ExcludeExts", "lnk,tmp,cdb,mdb,sdf,SDF", RegistryValueKind.String);
                XPCESettings.SetValue("FileSyncPath", "\\profiles", RegistryValueKind.String);
                XPCESettings.SetValue("NoSubfolderIn", "\\profiles\\", RegistryValueKind.String);
            }

            RegistryKey currentuserdevkey = Registry.CurrentUser;
            RegistryKey CUCESettings = currentuserdevkey.CreateSubKey("SOFTWARE\\Microsoft\\Windows CE Services");
            if (CUCESettings != null)
            {
                CUCESettings.SetValue("GuestOnly", 1, RegistryValueKind.DWord);
                CUCESettings.SetValue("ExcludeExts", "lnk,tmp,cdb,mdb,sdf,SDF", RegistryValueKind.String);
                CUCESettings.SetValue("FileSyncPath", "\\profiles", RegistryValueKind.String);
                CUCESettings.SetValue("NoSubfolderIn", "\\profiles\\", RegistryValueKind.String);
            }
        }

        // Create the message box at runtime so it won't show up in the forms designer.
        private void DynamicallyCreateMessageListBox()
        {
            try
            {
                // Placed at y 161, just below the "Messages" label at y 144; ShowProgressBar later
                // moves both up by 72 pixels and makes this list 72 pixels taller.
                listboxMessage = new System.Windows.Forms.ListBox();
                listboxMessage.Location = new System.Drawing.Point(8, 161);
                listboxMessage.Size = new System.Drawing.Size(304, 98);
                this.Controls.Add(listboxMessage);
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral_Load_listboxMessage");
            }
        }

        /// <summary>
        /// bClear empties the whole list. Otherwise only the entries tagged "updatemenu", "noinv"
        /// and "stranded" are removed, so they can be re-added below without duplicates while
        /// progress and result messages survive. bVersionCheck re-runs the offline version check
        /// and shows its menu message.
        /// </summary>
        public void RefreshMessageListBox(bool bClear, bool bVersionCheck )
        {
            if (FormClosing)
                return;

            try
            {
                if (bClear)
                {
                    MessageEntry.ClearEntries(listboxMessage);
                }
                else
                {
                    MessageEntry.RemoveEntry(listboxMessage, "updatemenu" );
                    MessageEntry.RemoveEntry(listboxMessage, "noinv"); // "No inventory's fetched."
                    MessageEntry.RemoveEntry(listboxMessage, "stranded"); // "Data has been relocated..."
                }

                // The stranded-data check runs once per form instance: the flag is cleared before
                // testing, so later refreshes skip it even if the first test threw.
                if (bCheckForStrandedData)
                {
                    bCheckForStrandedData = false;
                    if (HHSUtils2.StrandedDataPresent())
                    {
                        MessageEntry.SetLongMessage(null, listboxMessage, "Data has been relocated. But there is data in '\\My Documents' that is not being referenced. See '\\My Documents\\DataLocation.txt' for more information. Exit the program before moving data.", "stranded", true);
                    }
                }
                //// Determine if the site has fetch information present else say 
                //// site has no information fetched.
                if (MainDB.SiteNumberStrings(true).Count == 0)
                {
                    // Shown at the top when no site has fetched data, and removed again by the
                    // next non-clearing refresh before being re-evaluated.
                    MessageEntry noinv = new MessageEntry("noinv", "No fetched inventory.", false);
                    noinv.TopEntry(listboxMessage);
                }

                if (bVersionCheck)
                {
                    // With bLoggedIn and bAccessWeb both false, VersionCheck reads only the local
                    // version files; an up-to-date result has an empty MenuMessage and adds
                    // nothing.
                    UpdateFiles updateOnLoad = VersionCheck(false, false, null);
                    if (updateOnLoad != null && updateOnLoad.MenuMessage != "")
                    {
                        MessageEntry.SetLongMessage(null, listboxMessage, updateOnLoad.MenuMessage, "updatemenu", true);
                    }
                }

            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.RefreshMessageListBox");
            }
        }

        /// <summary>
        /// Builds the text used both as a list line and as the WorkTableEntries key: prefix,
        /// location in parentheses, then work name. An empty usersite is replaced by the site's
        /// location when one exists, else the site number is shown. Example: ("DSD", "", "42",
        /// "1001") with no location for site 42 gives "DSD (42) 1001".
        /// </summary>
        string CreateWorkItemsEntry(string tmpType, string usersite, string siteNo, string wname)
        {
            if (usersite == null || usersite == "")
            {
                if (siteNo != "" && !String.IsNullOrEmpty(DBInstance.MainDB.SiteLocation(siteNo)))
                {
                    usersite = DBInstance.MainDB.SiteLocation(siteNo);
                }
            }

            return tmpType + " (" + (usersite != String.Empty ? usersite : siteNo) + ") " + wname;
        }

        // Repoulate the transaction listbox.
        private void populateTransactionListBoxWithWorkTables()
        {
            ////
            // When populated that means there are transactions.
            ////
            mnuSend.Enabled = false;
            // The Send items all start disabled and are re-enabled only by entries of the matching
            // type, so an empty work table leaves the whole Send menu greyed out.
            mnuSendDSD.Enabled = false;
            mnuSendINV.Enabled = false;
            // Rebuilt from scratch on every call, so entries removed from the database also
            // disappear from the lookup used by Edit.
            WorkTableEntries.Clear();
            try
            {
                // After the loop the first line is selected, or the ncWork placeholder is added
                // when the database returned no entries.
                List<WorkTableEntry> workEntries = DBInstance.MainDB.GetWorkTableEntries();
                // Clear the listbox because it already has items in it.
                listboxWork.Items.Clear();

                string usersite;
                string hashEntry;
                foreach (WorkTableEntry entry in workEntries)
                {
                    usersite = entry.siteNoString;
                    mnuSend.Enabled = true;
                    // The location name found here is passed on as usersite, so
                    // CreateWorkItemsEntry does not look it up a second time.
                    if (!String.IsNullOrEmpty(DBInstance.MainDB.SiteLocation(entry.siteNoString)))
                    {
                        usersite = DBInstance.MainDB.SiteLocation(entry.siteNoString);
                    }
                    hashEntry = CreateWorkItemsEntry(entry.fileTypePrefix, usersite, entry.siteNoString, entry.Name);
                    // this might overwrite but no harm done
                    WorkTableEntries[hashEntry] = entry;

                    // Two entries that produce the same display string share one list line, and
                    // the dictionary keeps the later entry.
                    if (!listboxWork.Items.Contains(hashEntry))
                    {
                        listboxWork.Items.Add(hashEntry);
                    }

                    switch (entry.fileType)
                    {
                        case HHSConsts.RecordTypes.Delivery:
                            mnuSendDSD.Enabled = true;
                            break;
                        case HHSConsts.RecordTypes.Inventory:
                        // Any type other than Delivery, including Inventory and unknown values,
                        // enables the Inventories send item.
                        default:
                            mnuSendINV.Enabled = true;
                            break;
                    }

                    // Recomputed for each entry so the parent Send menu is enabled as soon as any
                    // child item is.
                    mnuSend.Enabled = mnuSendDSD.Enabled || mnuSendINV.Enabled;
                }

                ////
                // Check to See if items were modified on the Send Menu item.
                ////
                if (listboxWork.Items.Count > 0)
                    listboxWork.SelectedIndex = 0;
                else
                    listboxWork.Items.Add(ncWork);
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.populateTransactionListBoxWithWorkTables");
            }
        }

        /// <summary>
        /// Opens the scanning entry form for a new or existing delivery or inventory. If the form
        /// flags itself as closing during construction it is never shown. clicked picks the first
        /// focus: the UPC box when true, the type combo when false. The form runs through
        /// SimulateDialog when FORM_MITIGATION is on, through ShowDialog otherwise, and
        /// ExtraFormMitigation is applied to it either way afterwards.
        /// </summary>
        private void openfrmUPC(string invNbr, string invTotalAmt, string invVendor, HHSConsts.RecordTypes recordType,
                        int qtyOne, int showDesc, int showList, 
                        DSDHeaderModel.ChangeListTypes chgList, 
                        DSDHeaderModel.TrackRedemptionTypes tRedeem, 
                        int siteNo,bool clicked)
        {
            try
            {
                do
                {
                    frmEntry frm = new frmEntry(this, siteNo.ToString(), invNbr, invTotalAmt, invVendor, chgList,
                                                tRedeem, recordType, qtyOne, showDesc, showList);
                    if (!frm.closingWindowNoValidationMsg)
                    {
                        frm.Height = devIn.GetScreenHeight();
                        if (clicked)
                        {
                            frm.txtUPC.Focus();
                        }
                        else
                        {
                            frm.comboType.Focus();
                        }

                        if (HHSConsts.FORM_MITIGATION)
                        {
                            HHSUtils2.SimulateDialog(this, frm);
                        }
                        else
                        {
                            HHSUtils2.ShowDialog(frm);
                        }
                    }
                    frm = (frmEntry)HHSUtils2.ExtraFormMitigation(frm);
                }
                while (false);
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.openfrmUPC");
            }
        }

        /// <summary>
        /// Starts a new delivery. Temporary files are removed and storage checked first, and at
        /// least one site must have fetched data. The header form's details and cancel flag are
        /// read inside the using block, before the form is disposed, and the entry form opens only
        /// when neither the flag nor the dialog result says cancel.
        /// </summary>
        private void mnuDelivery_Click(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.BeginAction("frmCentral.mnuDelivery_Click");
            try
            {

                HHSUtils.RemoveTempFiles();
                if (!HHSUtils.CheckStorageSpace(0, 0, ""))
                    return;
                //// Determine if the site has fetch information present else say 
                //// site has no information fetched.
                if (MainDB.SiteNumberStrings(true).Count == 0)
                {
                    HHSUtils2.ShowMessageBox("A site inventory must be fetched before work can proceed.", IXTALIA.GetFormTitle("", "", ""));
                    return;
                }
                DialogResult res;
                DeliveryDetails delDetails;
                bool cancelled;
                using (frmInv frm = new frmInv())
                {
                    frm.Text = IXTALIA.GetFormTitle("New Delivery", "", "");
                    // Flips the shared ALTERNATE_SIMULATION flag on every New Delivery click,
                    // before the header dialog is shown.
                    HHSConsts.ALTERNATE_SIMULATION = !HHSConsts.ALTERNATE_SIMULATION;
                    res = HHSUtils2.ShowDialog(frm);
                    delDetails = frm.GetDeliveryDetails();
                    cancelled = frm.cancelled;
                }
                if (!cancelled && res != DialogResult.Cancel)
                {
                    OpenNewDelivery(delDetails);
                }
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.mnuDelivery_Click");
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("frmCentral.mnuDelivery_Click");
            }
        }

        /// <summary>
        /// Public so callers outside this form can start a delivery from already collected details.
        /// The work list is refreshed first so it reflects the database before the entry form
        /// opens; qtyOne, showDesc and showList are passed as 0 and the focus choice comes from the
        /// details.
        /// </summary>
        public void OpenNewDelivery(DeliveryDetails deliveryDetails)
        {
            if (!deliveryDetails.Canceled)
            {
                populateTransactionListBoxWithWorkTables();
                openfrmUPC(deliveryDetails.InvoiceNumber, deliveryDetails.InvoiceTotalAmmount, deliveryDetails.Vendor,
                           HHSConsts.RecordTypes.Delivery, 0, 0, 0, deliveryDetails.ChangeListType,
                           deliveryDetails.TrackRedemption, deliveryDetails.SiteNumber,deliveryDetails.Clicked);
            }
        }

        /// <summary>
        /// Get-or-set callback for the progress helper: with bSet true it writes the value, and in
        /// every case it returns the bar's current value, so a call with bSet false is a plain
        /// read.
        /// </summary>
        private int SetProgressValue(bool bSet, int value)
        {
            if (bSet)
            {
                progBar.Value = value;
            }
            return progBar.Value;
        }

        /// <summary>
        /// Switches the screen between work mode and progress mode. Nothing happens when the bar's
        /// visibility already equals bShow, so the 72-pixel moves are never applied twice. Showing
        /// saves and disables each top-level menu, hides the transaction panel and Edit, shows
        /// Cancel at y 56 and the bar at y 32, and moves the messages label and list up 72 while
        /// making the list 72 taller; hiding undoes each step.
        /// </summary>
        private void ShowProgressBar(bool bShow)
        {
            this.Refresh();
            if (progBar.Visible != bShow)
            {
                if (bShow)
                {
                    int i = 0;
                    foreach (MenuItem menuitem in this.mainMenu1.MenuItems)
                    {
                        // Reuses the slots saved by an earlier show and grows the list only on the
                        // first show.
                        if (i < aryMenuEnables.Count)
                        {
                            aryMenuEnables[i] = menuitem.Enabled;
                        }
                        else
                        {
                            aryMenuEnables.Add(menuitem.Enabled);
                        }
                        menuitem.Enabled = false;
                        i++;
                    }

                    this.panelTransactionList.Visible = false;
                    this.btnEdit.Visible = false;
                    this.btnCancel.Top = 56;
                    this.btnCancel.Visible = true;

                    this.labelMessages.Top -= 72;
                    listboxMessage.Top -= 72;
                    listboxMessage.Height += 72;
                    this.progBar.Top = 32;
                    this.progBar.Visible = true;
                    this.progBar.Refresh();
                }
                else
                {
                    int i = 0;
                    foreach (MenuItem menuitem in this.mainMenu1.MenuItems)
                    {
                        // Restores by position from the list filled by the matching show call.
                        menuitem.Enabled = (bool)aryMenuEnables[i];
                        i++;
                    }

                    this.panelTransactionList.Visible = true;
                    this.btnEdit.Visible = true;
                    this.btnCancel.Visible = false;

                    this.labelMessages.Top += 72;
                    listboxMessage.Top += 72;
                    listboxMessage.Height -= 72;
                    this.progBar.Visible = false;
                }
                this.labelMessages.Refresh();
                listboxMessage.Refresh();

                this.Refresh();
            }
        }

        /// <summary>
        /// Only requests cancellation; the worker notices the flag at its next check. When a POST
        /// request state is recorded, the five-second abort timer starts so the request is aborted
        /// if it is still pending then.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(1, "Cancel clicked");
            MessageEntry cancelMsg = new MessageEntry("msgCancel", "Cancelling...", false);
            cancelMsg.TopEntry(listboxMessage);
            btnCancel.Visible = false;
            Refresh();

            // Flag for cancel

            CancelWebOperationInProgress = true; // flag for thread

            // Deal hanging requests
            if( FileXferREST.PostReqState != null ) timerAbortPost.Enabled = true;
        }

        //
        /// <summary>
        /// Collect the site credentials that will be used for the site, site mapping and/or user.
        /// 
        /// This will either return true if the user successfully logs in and *a* site is available, or it will return false.
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="mappings"></param>
        /// <returns></returns>
        private bool EnsureSiteSelection( Credentials credentials, List<SiteMappingModel> mappings)
        {
            // With no stored site number, location_guess is matched case-insensitively: an exact
            // location number selects at once, while display-text containment selects only when
            // exactly one mapping contains it. Example: " ab " becomes "AB"; if two displays
            // contain "AB" and no location number equals it, nothing is selected, SiteNumber takes
            // the first hit's number, and the site dialog opens for confirmation.
            ExceptionLoggingService.Instance.BeginAction("EnsureSiteSelection");
            SiteMappingModel availableSite = null;
            MessageEntry enterSiteRiteNow = new MessageEntry("verifyMessage", "Please verify your site selection", false);
            bool selected = false;
            string loc_try;
            int siteCountFound;

            // A number below 1 means no site is stored yet.
            if (credentials.SiteNumber < 1)
            {
                if (!String.IsNullOrEmpty(credentials.location_guess.Trim()))
                {
                    loc_try = credentials.location_guess.Trim().ToUpper();
                    siteCountFound = 0;
                    foreach (SiteMappingModel sm in mappings)
                    {
                        string sm_num = sm.location_num.ToUpper();
                        string sm_disp = sm.display_location_station.ToUpper();
                        if (sm_num == loc_try)
                        {
                            availableSite = sm;
                            selected = true;
                            break;
                        }
                        else if (sm_disp.Contains(loc_try))
                        {
                            if (availableSite == null)
                            {
                                availableSite = sm;
                            }
                            siteCountFound++;
                        }
                    }

                    // we allow an exact/equals match, but we need to verify if we only get one hit on a contains match.
                    selected = selected || siteCountFound == 1;

                    if (selected)
                    {
                        // An automatic choice is written back to the saved credentials so the next
                        // login starts from it.
                        credentials.SiteNumber = availableSite.site_no;
                        frmCredentials.SaveCredentials(credentials);
                    }
                }
            }
            else
            {
                // make sure a site is currently available
                SortedList<string, int> SortedSites = DBInstance.MainDB.GetSortedLocationSiteNumbers();
                // With a stored site number, the site counts as available when the first
                // space-separated word of location_guess, for example "105" from "105 MAIN", is a
                // key in the database's sorted location list.
                selected = SortedSites.ContainsKey(credentials.location_guess.Split(' ')[0]);
            }

            if (!selected)
            {
                // Without a selection, the first containment hit is preset in the dialog; without
                // any hit the prompt asks for a pick from the list.
                if (availableSite != null)
                {
                    // use the first one found
                    credentials.SiteNumber = availableSite.site_no;
                }
                else
                {
                    enterSiteRiteNow.msg = "Please select a site from the list";
                }
                if (FormClosing)
                {
                    ExceptionLoggingService.Instance.EndAction("EnsureSiteSelection form closing");
                    return false;
                }

                enterSiteRiteNow.TopEntry(listboxMessage);
                // The dialog opens on the site field with the prompt text; anything but OK ends
                // with "No site selected." and false.
                frmCredentials loginform = new frmCredentials(this, credentials, enterSiteRiteNow.msg, frmCredentials.InitialFocus.Site, sendRecordType);
                DialogResult loginResult = HHSUtils2.ShowDialog(loginform);
                if (loginResult != DialogResult.OK) {
                    enterSiteRiteNow.msg = "No site selected.";
                    enterSiteRiteNow.TopEntry(listboxMessage);
                    ExceptionLoggingService.Instance.EndAction("EnsureSiteSelection false");
                    return false;
                }
                else
                {
                    enterSiteRiteNow.msg = HHSUtils2.SiteMessage("Site selected.", credentials.location_guess);
                    enterSiteRiteNow.TopEntry(listboxMessage);
                }
            }

            ExceptionLoggingService.Instance.EndAction("EnsureSiteSelection true");
            // True does not promise a site number, so PostScannedData also requires SiteNumber
            // above 0 and GetSiteData checks it before fetching item groups.
            return true;
        }

        /// <summary>
        /// Worker behind Send Deliveries and Send Inventories, run on WebOperationThread. It
        /// prefills credentials from the stored user site and query info, shows the login, confirms
        /// a site, uploads the record type held in sendRecordType, and then runs an online version
        /// check that may download or schedule an install. The outer finally always clears the
        /// running flag and the database progress reference, and closes the form on the UI thread
        /// when an install was accepted.
        /// </summary>
        private void PostScannedData ()
        {
            ExceptionLoggingService.Instance.BeginAction("PostScannedData");
            // Make sure there is enough space to proceed
            HHSUtils.CheckStorageSpace(0, 0, "");
            clsProgressBar progressBar = new clsProgressBar (this, this.progBar,
                                     new clsProgressBar.ShowProgressBarCallback(ShowProgressBar),
                                     new clsProgressBar.ProgressBarGetOrSetValueCallback(SetProgressValue),
                                     listboxMessage);
            bool bInstallUpdate = false;
            // The transfer and database layers report into the same helper during the upload; only
            // the database reference is cleared again in the outer finally.
            FileXferREST.ProgressBar = progressBar;
            DBInstance.ProgressBar = progressBar; 
            try  
            {
                if (FormClosing)
                    return;
                Credentials credentials = new Credentials();

                usersite = DBInstance.MainDB.GetUserSite();
                credentials.UserName = usersite.ID;
                credentials.Password = usersite.pword;
                credentials.SiteNumber = usersite.site_no_int;
                credentials.location_guess = usersite.location_guess;
                credentials.ig_guess = usersite.ig_guess;

                SiteQueryInfo siteQueryInfo = DBInstance.MainDB.GetSiteQueryInfo(usersite.site_no_int);
                // Stored department bounds are copied only when positive, so zero or negative
                // stored values leave the Credentials defaults.
                if (siteQueryInfo.sDept_float > 0)
                    credentials.StartDept = siteQueryInfo.sDept_float;
                if (siteQueryInfo.eDept_float > 0)
                    credentials.EndDept = siteQueryInfo.eDept_float;
                credentials.ItemGroupID = siteQueryInfo.ItemGroupID;
                credentials.UseItemGroupID = siteQueryInfo.useItemGroupID_bool;

                // GetParms is false for uploads, while GetSiteData sets it to true.
                credentials.GetParms = false;

                if (FormClosing)
                    return;

                // The dialog focuses the password field after an unauthorized login and the site
                // field otherwise; the flag is cleared at once so only this dialog is affected.
                frmCredentials frmLogin = new frmCredentials(this, credentials, "", 
                                                LoginUnauthorized ? frmCredentials.InitialFocus.Password : frmCredentials.InitialFocus.Site,
                                                sendRecordType);
                LoginUnauthorized = false;

                try
                {
                    DialogResult diag_result = HHSUtils2.ShowDialog(frmLogin);
                    if (diag_result == DialogResult.OK)
                    {
                        List<SiteMappingModel> siteMappings = DBInstance.MainDB.GetSiteMappings();
                        if (FormClosing)
                            return;
                        if (this.EnsureSiteSelection(credentials, siteMappings) && (credentials.SiteNumber > 0))
                        {
                            MessageEntry msgPost = new MessageEntry("msgPost",
                                HHSUtils2.SiteMessage(sendRecordType == HHSConsts.RecordTypes.Delivery ? "Uploading deliveries for site " : "Uploading scanned inventories for site ", credentials.location_guess),
                                                      false);
                            // The upload message is built before this check but shown only after
                            // it, so an empty mapping list returns without any message.
                            if (siteMappings.Count == 0)
                            {
                                return;
                            }

                            if (FormClosing)
                                return;
                            progressBar.SetRange(0, 100);
                            progressBar.Show(true);

                            MessageEntry.ClearEntries(listboxMessage);
                            msgPost.TopEntry(listboxMessage);

                            // The entered credentials are copied both into the shared HHSConsts
                            // fields and into usersite before the upload starts.
                            HHSConsts.currentSerialNumber = credentials.SerialNumber;
                            HHSConsts.userName = credentials.UserName;
                            HHSConsts.pwd = credentials.Password;

                            usersite.ID = credentials.UserName;
                            usersite.pword = credentials.Password;
                            usersite.serial_no = credentials.SerialNumber.ToString();
                            usersite.site_no_int = credentials.SiteNumber;
                            usersite.location_guess = credentials.location_guess;
                            usersite.ig_guess = credentials.ig_guess;

                            // Uploads the chosen record type for the site, reporting through the
                            // progress helper; true means the upload completed.
                            if (HHSUtils2.PostScannedPackages(sendRecordType, usersite.site_no_int , progressBar))
                            {
                                MessageEntry msgPostComplete = new MessageEntry("msgPostComplete", 
                                    HHSUtils2.SiteMessage("Upload for site complete.", credentials.location_guess),
                                                                                false);

                                // The site is marked as having fetched data after a successful
                                // upload.
                                DBInstance.MainDB.SetSiteDataFetched(usersite.site_no_int, true);

                                MessageEntry.RemoveEntry(listboxMessage, "msgPost");
                                MessageEntry.RemoveEntry(listboxMessage, "msgCancel");
                                msgPostComplete.TopEntry(listboxMessage);

                                // The bar is set to 100 before the follow-up version check, which
                                // runs as logged in (bLoggedIn true) and so shows no second login
                                // dialog.
                                progressBar.Value = 100;
                                UpdateFiles updateAfterPost = VersionCheck(true, false, progressBar);
                                if (updateAfterPost != null)
                                {
                                    MessageEntry.RemoveEntry(listboxMessage, "msgCancel");
                                    // Only Downloadable or Installable results ask the user.
                                    // Installable only sets bInstallUpdate, which the outer
                                    // finally acts on after cleanup; Downloadable starts
                                    // DownloadUpdate on this same worker thread.
                                    if (updateAfterPost.State == UpdateState.Downloadable || updateAfterPost.State == UpdateState.Installable)
                                    {
                                        if (MessageBox.Show(updateAfterPost.UpdateMessage2,"New Version",MessageBoxButtons.YesNo,MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                        {
                                            if (updateAfterPost.State == UpdateState.Installable)
                                            {
                                                bInstallUpdate = true;
                                            }
                                            else if (updateAfterPost.State == UpdateState.Downloadable)
                                            {
                                                this.DownloadUpdate(updateAfterPost);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (!FormClosing)
                            {
                                // A failed upload with the cancel flag set was stopped by the user
                                // and is reported as "Cancelled." without a message box; otherwise
                                // an error line and box are shown.
                                if (CancelWebOperationInProgress)
                                {
                                    MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                                    msgCancel.TopEntry(listboxMessage);
                                    return;
                                }

                                MessageEntry msgErr = new MessageEntry("msgError", "Unable to complete the upload.", false);
                                msgErr.TopEntry(listboxMessage);
                                MessageBox.Show("Unable to complete the upload.");
                            }
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // Marks the abort so the finally below skips screen work while the form is
                    // being torn down.
                    ExceptionLoggingService.Instance.WriteLog(1, "PostScannedData>AbortingWebOperation>true");
                    AbortingWebOperation = true;
                    return;
                }
                catch (Exception ex)
                {
                    if (!FormClosing)
                    {
                        IXTALIA.ExceptionHandler(ex, "PostScannedData");

                        MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                        msgCancel.TopEntry(listboxMessage);
                    }
                }

                finally
                {
                    // Restores the screen: hides the bar, disposes the login form, re-enables and
                    // foregrounds the form, refreshes messages without a version check and
                    // rebuilds the work list through Invoke when running on the worker.
                    if (!FormClosing && !AbortingWebOperation)
                    {
                        try
                        {
                            InvokableForm foreground = new InvokableForm(this);
                            progressBar.Show(false);
                            frmLogin.Dispose();
                            foreground.Enabled = true;
                            foreground.Foreground();
                            RefreshMessageListBox(false, false);
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new VoidCallback (this.populateTransactionListBoxWithWorkTables));
                            }
                            else
                            {
                                this.populateTransactionListBoxWithWorkTables();
                            }
                        }
                        catch (Exception)
                        {
                            // might be closing  - ignore
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!FormClosing)
                {
                    IXTALIA.ExceptionHandler(ex, "PostScannedData");
                }
            }
            finally
            {
                // Runs after every path, including early returns and an abort, so the running flag
                // never stays set.
                HHSUtils.CleanupJsonFiles();
                WebOperationRunning = false;
                DBInstance.ProgressBar = null;
                // InstallingUpdate is set before Close so Form1_Closing skips the exit question;
                // Close goes through Invoke when called from the worker.
                if (bInstallUpdate)
                {
                    ExceptionLoggingService.Instance.EndAction("PostScannedData installing update");
                    InstallingUpdate = true;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new VoidCallback (this.Close));
                    }
                    else
                    {
                        this.Close();
                    }
                }
                else
                    ExceptionLoggingService.Instance.EndAction("PostScannedData");
            }
        }

        // Fetch the site list, item groups and site data
        private void GetSiteData()
        {
            // Worker behind Fetch > Site Data. It logs in with fetch parameters, downloads the
            // site list, confirms a site, downloads item groups, resolves an item group or
            // department range, drops the site's old query data, downloads the new site data and
            // then runs an online version check. A failed step reports and returns; the finally
            // blocks restore the screen and clear shared state as in PostScannedData.
            ExceptionLoggingService.Instance.BeginAction("GetSiteData");
            bool bInstallUpdate = false;
            // Make sure there is enough space to proceed
            HHSUtils.CheckStorageSpace(0, 0, "");

            try
            {
                clsProgressBar progressBar = new clsProgressBar(this, this.progBar,
                                             new clsProgressBar.ShowProgressBarCallback(ShowProgressBar),
                                             new clsProgressBar.ProgressBarGetOrSetValueCallback(SetProgressValue),
                                             listboxMessage);

                FileXferREST.ProgressBar = progressBar;
                DBInstance.ProgressBar = progressBar; 

                string baseURL = HHSUtils2.ReadUrlFile(HHSConsts.URL_FILE, HHSConsts.BASE_REST_URL);
                // Resets the shared send type to None before logging in, as the online branch of
                // VersionCheck also does.
                sendRecordType = HHSConsts.RecordTypes.None;

                // Failing to remove temporary files only warns; the fetch continues.
                if (!HHSUtils.RemoveTempFiles())
                {
                    HHSUtils2.ShowMessageBox("Unable to remove all temporary files. If the Fetch fails, Warm Boot the device and try again.", IXTALIA.GetFormTitle("", "", ""));
                }
                if (!HHSUtils.CheckStorageSpace(0, 0, ""))
                    return;
                if (this.FormClosing)
                    return;
                Credentials credentials = new Credentials();
                usersite = DBInstance.MainDB.GetUserSite();
                credentials.UserName = usersite.ID;
                credentials.Password = usersite.pword;
                credentials.SiteNumber = usersite.site_no_int;
                credentials.location_guess = usersite.location_guess;
                credentials.ig_guess = usersite.ig_guess;

                SiteQueryInfo siteQueryInfo = DBInstance.MainDB.GetSiteQueryInfo(usersite.site_no_int);
                // Item-group use starts off, and the stored department range and item group are
                // copied only when the previous fetch did not complete.
                credentials.UseItemGroupID = false;

                if (ReuseFetchCreds)
                {
                    if (siteQueryInfo.sDept_float > 0)
                        credentials.StartDept = siteQueryInfo.sDept_float;
                    if (siteQueryInfo.eDept_float > 0)
                        credentials.EndDept = siteQueryInfo.eDept_float;
                    credentials.UseItemGroupID = siteQueryInfo.useItemGroupID_bool;
                    credentials.ItemGroupID = siteQueryInfo.ItemGroupID;
                }
                credentials.GetParms = true;

                if (this.FormClosing)
                    return;
                // Focus goes to the user name field unless the previous login was unauthorized.
                frmCredentials frmLogin = new frmCredentials(this, credentials, "",
                                                LoginUnauthorized ? frmCredentials.InitialFocus.Password : frmCredentials.InitialFocus.UserName,
                                                HHSConsts.RecordTypes.None);
                LoginUnauthorized = false;

                //Prompt user for login info
                try
                {
                    DialogResult diag_result = HHSUtils2.ShowDialog(frmLogin);
                    if (diag_result == DialogResult.OK)
                    {
                        if (this.FormClosing)
                            return;

                        MessageEntry updatesite = new MessageEntry("msgFetchSiteMappings", "Fetching the list of site names...", false);
                        HHSConsts.currentSerialNumber = credentials.SerialNumber;
                        HHSConsts.userName = credentials.UserName;
                        HHSConsts.pwd = credentials.Password;

                        progressBar.SetRange(0, 10);
                        progressBar.SetSubrange(0, 0.05);
                        progressBar.Show(true);
                        MessageEntry.ClearEntries(listboxMessage);
                        updatesite.TopEntry(listboxMessage);

                        // Result as used here: negative is a failed download, zero means the login
                        // sees no sites, and a positive value is the count, e.g. 3 gives "List of
                        // 3 site name(s) fetched.".
                        int mapping_result = HHSUtils2.FetchSiteMappings(progressBar, baseURL);
                        if (mapping_result >= 0)
                        {
                            if (this.FormClosing)
                                return;
                            if (mapping_result == 0)
                            {
                                MessageEntry login_problem = new MessageEntry("msgFetchSiteMappings", "Verify your User Name/Password.", true);
                                updatesite.msg = ("No sites available for this login.");
                                updatesite.TopEntry(listboxMessage);
                                login_problem.TopEntry(listboxMessage);
                                if (!this.FormClosing)
                                {
                                    MessageBox.Show(updatesite.msg + "\n" + login_problem.msg);
                                }

                                return;
                            }

                            updatesite.msg = HHSUtils.FormattedCount("List of {0:0} site name(s) fetched.", mapping_result);
                            updatesite.TopEntry(listboxMessage);

                            // May open the site dialog; a refusal ends the fetch with nothing
                            // downloaded beyond the site list.
                            if (!this.EnsureSiteSelection(credentials, DBInstance.MainDB.GetSiteMappings()))
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (FormClosing)
                                return;

                            if (CancelWebOperationInProgress)
                            {
                                MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                                msgCancel.TopEntry(listboxMessage);
                                return;
                            }

                            updatesite.msg = "Unable to download the site list.";
                            updatesite.TopEntry(listboxMessage);
                            MessageBox.Show(updatesite.msg);
                            return;
                        }

                        if (credentials.SiteNumber > 0)
                        {
                            if (this.FormClosing)
                                return;

                            MessageEntry updateItemGroups = new MessageEntry("msgFetchItemGroups", 
                                HHSUtils2.SiteMessage("Fetching item groups for site ", credentials.location_guess),
                                                  false);
                            HHSConsts.currentSerialNumber = credentials.SerialNumber;
                            HHSConsts.userName = credentials.UserName;
                            HHSConsts.pwd = credentials.Password;

                            progressBar.Show(true);
                            updateItemGroups.TopEntry(listboxMessage);
                            if (HHSUtils2.FetchItemGroups(credentials.SiteNumber, progressBar, baseURL))
                            {
                                if (this.FormClosing)
                                    return;

                                bool selected = true;

                                SortedList<string, ItemGroupModel> groups = DBInstance.SiteDB(credentials.SiteNumber).GetSortedItemGroups();
                                // Without a department range an item group is required. A list
                                // holding only the built-in entry stops with a message; a stored
                                // or typed group is resolved; with neither, selected stays false
                                // and no site data is fetched. With a department range the group
                                // count is only reported.
                                if (!credentials.UseDeptRange)
                                {
                                    selected = false;
                                    if (groups.Count <= 1) // always has '-all-'
                                    {
                                        selected = false;
                                        updateItemGroups.msg = "No item groups available in this site.";
                                        updateItemGroups.TopEntry(listboxMessage);
                                        MessageBox.Show(updateItemGroups.msg);
                                    }
                                    else if (!String.IsNullOrEmpty(credentials.ItemGroupID) || !String.IsNullOrEmpty(credentials.ig_guess))
                                    {
                                        // Count minus one is reported, so a list of 5 entries
                                        // shows "4 item group(s) downloaded.".
                                        updateItemGroups.msg = HHSUtils.FormattedCount("{0:0} item group(s) downloaded.", groups.Count - 1);
                                        updateItemGroups.TopEntry(listboxMessage);

                                        // A stored ItemGroupID that is an exact key is accepted
                                        // without any dialog.
                                        selected = !String.IsNullOrEmpty(credentials.ItemGroupID) && groups.ContainsKey(credentials.ItemGroupID);
                                        if (!selected)
                                        {
                                            ItemGroupModel selectableItemGroup = null;
                                            MessageEntry enterSiteRiteNow = new MessageEntry("verifyIGMessage", "Please verify your item group selection", false);

                                            bool properlyCased = false;
                                            // Matches the stored ItemGroupID, or the typed guess
                                            // when none is stored, upper-cased. An exact match
                                            // wins outright; otherwise the first prefix match
                                            // outranks any earlier containment match. Example:
                                            // text "DAI" against "ADAIR" then "DAIRY", visited in
                                            // that order: ADAIR becomes the candidate by
                                            // containment, then DAIRY replaces it as a prefix
                                            // match.
                                            string userType = String.IsNullOrEmpty(credentials.ItemGroupID)
                                                                  ? credentials.ig_guess.ToUpper()
                                                                  : credentials.ItemGroupID.ToUpper();
                                            foreach (ItemGroupModel theItemGroup in groups.Values)
                                            {
                                                string jsonItemGroup = theItemGroup.item_group_id.ToUpper();
                                                if (jsonItemGroup == userType)
                                                {
                                                    selected = true;
                                                    credentials.ItemGroupID = theItemGroup.item_group_id;
                                                    break;

                                                }
                                                else if (!properlyCased && jsonItemGroup.StartsWith(userType))
                                                {
                                                    properlyCased = true;
                                                    selectableItemGroup = theItemGroup;
                                                }
                                                else if (selectableItemGroup == null && jsonItemGroup.Contains(userType))
                                                {
                                                    selectableItemGroup = theItemGroup;
                                                }
                                            }

                                            if (!selected)
                                            {
                                                // The candidate is preset in the dialog, which opens
                                                // on the item-group field; the user may also switch
                                                // to a department range there.
                                                if (selectableItemGroup != null)
                                                {
                                                    credentials.ItemGroupID = selectableItemGroup.item_group_id;
                                                }
                                                else
                                                {
                                                    enterSiteRiteNow.msg = "Please select an item group from the list";
                                                }
                                                if (FormClosing)
                                                    return;

                                                enterSiteRiteNow.TopEntry(listboxMessage);

                                                ExceptionLoggingService.Instance.BeginAction("Verifying item group selection");
                                                frmLogin = new frmCredentials(this, credentials, enterSiteRiteNow.msg, frmCredentials.InitialFocus.ItemGroup, HHSConsts.RecordTypes.None);
                                                DialogResult restrictVerify = HHSUtils2.ShowDialog(frmLogin);
                                                if (restrictVerify != DialogResult.OK) {
                                                    enterSiteRiteNow.msg = "No item group selected.";
                                                    enterSiteRiteNow.TopEntry(listboxMessage);
                                                    ExceptionLoggingService.Instance.EndAction(enterSiteRiteNow.msg);
                                                    return;
                                                }
                                                else if (credentials.UseDeptRange)
                                                {
                                                    enterSiteRiteNow.msg = "Department range selected.";
                                                    enterSiteRiteNow.TopEntry(listboxMessage);
                                                }
                                                else
                                                {
                                                    enterSiteRiteNow.msg = "Item group \"" + credentials.ItemGroupID + "\" selected.";
                                                    enterSiteRiteNow.TopEntry(listboxMessage);
                                                }
                                                ExceptionLoggingService.Instance.EndAction(enterSiteRiteNow.msg);
                                                // Any OK from the dialog counts as a selection,
                                                // whether an item group or a department range was
                                                // chosen.
                                                selected = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    updateItemGroups.msg = HHSUtils.FormattedCount("{0:0} item group(s) downloaded.", groups.Count-1);
                                    updateItemGroups.TopEntry(listboxMessage);
                                }

                                if (selected)
                                {
                                    if (FormClosing)
                                        return;

                                    usersite.ID = credentials.UserName;
                                    usersite.pword = credentials.Password;
                                    usersite.serial_no = credentials.SerialNumber.ToString();
                                    usersite.site_no_int = credentials.SiteNumber;
                                    usersite.location_guess = credentials.location_guess;
                                    usersite.ig_guess = credentials.ig_guess;
                                    progressBar.Show(true);
                                    // The site's previous query data is dropped before the
                                    // download starts, so after a failed download the old data is
                                    // already gone.
                                    DropInventory(usersite.site_no);
                                    ReuseFetchCreds = true;

                                    if (HHSUtils2.FetchAndSaveSitesData(usersite.site_no_int, progressBar, 
                                                           credentials.UseDeptRange, credentials.StartDept, credentials.EndDept, credentials.ItemGroupID,
                                                           credentials.location_guess, baseURL))
                                    {
                                        // Only a successful download marks the site fetched and
                                        // stops the stored criteria from being reused.
                                        DBInstance.MainDB.SetSiteDataFetched(usersite.site_no_int, true);

                                        MessageEntry.RemoveEntry(listboxMessage, "msgCancel");

                                        ReuseFetchCreds = false;

                                        // Logged-in check without a second prompt; a MustPost
                                        // result is shown as a lasting message instead of a
                                        // question.
                                        UpdateFiles ufiles = VersionCheck(true, false, progressBar);
                                        if (ufiles != null)
                                        {
                                            MessageEntry.RemoveEntry(listboxMessage, "msgCancel");
                                            if (ufiles.State == UpdateState.Downloadable || ufiles.State == UpdateState.Installable)
                                            {
                                                if (MessageBox.Show(ufiles.UpdateMessage2, "New Version", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                                {

                                                    if (ufiles.State == UpdateState.Installable)
                                                    {
                                                        bInstallUpdate = true;
                                                    }
                                                    else if (ufiles.State == UpdateState.Downloadable)
                                                    {
                                                        this.DownloadUpdate(ufiles);
                                                    }
                                                }
                                            }
                                            else if (ufiles.State == UpdateState.MustPost)
                                            {
                                                progressBar.SetLongMessage(ufiles.UpdateMessage, "msgCheckUpdate", true);

                                            }
                                        }
                                    }
                                    else if (!FormClosing)
                                    {
                                        if (CancelWebOperationInProgress)
                                        {
                                            MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                                            msgCancel.TopEntry(listboxMessage);
                                            return;
                                        }

                                        MessageEntry msgErr = new MessageEntry("msgError", "Unable to complete the site fetch.", false);
                                        msgErr.TopEntry(listboxMessage);
                                        MessageBox.Show("Unable to complete the site fetch.");
                                    }
                                }
                            }
                            else if (!FormClosing)
                            {
                                if (CancelWebOperationInProgress)
                                {
                                    MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                                    msgCancel.TopEntry(listboxMessage);
                                    return;
                                }
                                MessageBox.Show("Unable to fetch the item group list.");
                            }
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // Marks the abort so the finally below skips screen work.
                    AbortingWebOperation = true;
                    return;
                }
                catch (System.Exception ex)
                {
                    if (!FormClosing)
                    {
                        IXTALIA.ExceptionHandler(ex, "GetSiteData");
                        MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                        msgCancel.TopEntry(listboxMessage);
                    }
                }
                finally
                {
                    // Here the JSON cleanup runs only when the form is not closing and no abort
                    // happened, unlike PostScannedData, which runs it in its outer finally.
                    if (!FormClosing && !AbortingWebOperation)
                    {
                        try
                        {
                            InvokableForm foreground = new InvokableForm(this);
                            progressBar.Show(false);
                            foreground.Enabled = true;
                            foreground.Foreground();

                            RefreshMessageListBox(false, false);
                            HHSUtils.CleanupJsonFiles();
                        }
                        catch (Exception)
                        {
                            // might be closing  - ignore
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!FormClosing)
                {
                    IXTALIA.ExceptionHandler(ex, "GetSiteData");
                }

            }
            finally
            {
                WebOperationRunning = false;
                DBInstance.ProgressBar = null;
                if (bInstallUpdate)
                {
                    ExceptionLoggingService.Instance.EndAction("GetSiteData installing update");
                    InstallingUpdate = true;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new VoidCallback (this.Close));
                    }
                    else
                    {
                        this.Close();
                    }
                }
                else
                    ExceptionLoggingService.Instance.EndAction("GetSiteData");

            }
        }

        // Collect site data
        private void mnuSetupInv_Click (object sender, System.EventArgs e)
        {
            // Resets the cancel flags, then starts GetSiteData on a new worker;
            // WebOperationRunning and AbortingWebOperation are set before Start so the worker
            // never sees values from the previous run.
            CancelWebOperationInProgress = false;
            WebRequestState.Continue = true;

            WebOperationThread = new Thread(new ThreadStart(GetSiteData));
            WebOperationRunning = true;
            AbortingWebOperation = false;
            WebOperationThread.Start();
        }

        /// <summary>
        /// Enter on the Edit button acts like a click, marshalled through Invoke; other keys pass
        /// through unhandled.
        /// </summary>
        private void btnEdit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.Handled = true;
                    this.Invoke(new System.EventHandler(btnEdit_Click));
                }
                else
                {
                    e.Handled = false;
                }
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.btnEdit.KeyDown");
            }
        }

        /// <summary>
        /// Any database exception is reported and treated as "no inventory", so callers see false.
        /// </summary>
        public static bool SiteInInventorySites(String siteNo)
        {
            bool inInventory = false;
            try
            {
                inInventory = MainDB.SiteHasInventory(siteNo);
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.SiteInInventorySites");
            }
            return inInventory;
        }

        /// <summary>
        /// Resumes the selected work: finds its entry by the displayed text, makes its site
        /// current, requires that site's inventory to be loaded, and reopens the entry form with
        /// UPC focus. Deliveries take vendor amount, vendor, change list and redemption from the
        /// saved header; inventories keep "0", an empty vendor and None types. The wait cursor is
        /// reset in finally, even on early returns.
        /// </summary>
        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (listboxWork.Items.Contains(ncWork))
                {
                    return;
                }
                Cursor.Current = Cursors.WaitCursor;
                string liststring = ((object)listboxWork.Text).ToString();
                if (liststring == String.Empty)
                {
                    return;
                }

                string invVendor;
                string siteNoString = WorkTableEntries[liststring].siteNoString;
                int siteNo =  WorkTableEntries[liststring].siteNo;
                HHSConsts.RecordTypes recordType =  WorkTableEntries[liststring].fileType;
                string invNbr = WorkTableEntries[liststring].Name;
                string invTotalAmt = "0";
                invVendor = "";
                DSDHeaderModel.ChangeListTypes chgList = DSDHeaderModel.ChangeListTypes.None;
                DSDHeaderModel.TrackRedemptionTypes tRedeem = DSDHeaderModel.TrackRedemptionTypes.None;
                // The current site is set before the inventory check and before the header is
                // read.
                DBInstance.MainDB.SetCurrentSiteNumber(siteNoString);

                bool  bFound = SiteInInventorySites(siteNoString);

                if (!bFound)
                {
                    // A site without a location leaves the name in the message empty.
                    string lastState = String.Empty;
                    if (DBInstance.MainDB.SiteLocation( siteNoString) != null)
                        lastState = DBInstance.MainDB.SiteLocation(siteNoString );
                    string notFoundMsg = String.Format(
                        "Site {0} inventory has not been loaded. Fetch site {0}'s inventory then continue.", lastState);
                    HHSUtils2.ShowMessageBox(notFoundMsg, IXTALIA.GetFormTitle( "", "", ""));
                    return;
                }
                // if working on a delivery, get the saved key header information
                if (recordType == HHSConsts.RecordTypes.Delivery)
                {
                    DSDHeaderModel header = DBInstance.DeliveryWorkTable(
                                                WorkTableEntries[liststring].TableName,
                                                WorkTableEntries[liststring].siteNoString).GetDSDHeader();
                    invTotalAmt = header.vendorAmtString;
                    invVendor = header.vendorId;
                    chgList = header.changeListEnum;
                    tRedeem = header.trackRedemEnum;
                }
                // Falls back to allowing new items when the text is no longer a key in the
                // dictionary.
                AllowNewItems = WorkTableEntries.ContainsKey(((object) listboxWork.Text).ToString()) ? WorkTableEntries[((object) listboxWork.Text).ToString()].AllowNew : true;

                HHSUtils.CheckStorageSpace(0, 0, "");
                openfrmUPC(invNbr, invTotalAmt, invVendor, recordType,
                           0, 0, 0, chgList,
                           tRedeem, siteNo,true);
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.btnEdit.Click");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void mnuVerifyCode_Click(object sender, System.EventArgs e)
        {
            try
            {
                usersite = DBInstance.MainDB.GetUserSite();
                // The verify form is built for the stored user site; a form that flags itself as
                // closing during construction is not shown.
                frmVerify frm = new frmVerify(usersite.site_no);
                if (!frm.bClosing)
                {
                    frm.Height = devIn.GetScreenHeight();

                    if (HHSConsts.FORM_MITIGATION)
                    {
                        HHSUtils2.SimulateDialog(this, frm);
                    }
                    else
                    {
                        HHSUtils2.ShowDialog(frm);
                    }

                }
                frm = null;
                ExceptionLoggingService.Instance.WriteLog(5, "Verify form nulled");
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.mnuVerifyCode_Click");
            }
        }

        /// <summary>
        /// Starts a new inventory with the same storage and fetched-site checks as a new delivery.
        /// The entry form opens with ChangeListTypes.Always, NoTracking and UPC focus, after the
        /// work list is refreshed.
        /// </summary>
        private void mnuInv_Click(object sender, System.EventArgs e)
        {
            try
            {
                do
                {
                    HHSUtils.RemoveTempFiles();
                    if (!HHSUtils.CheckStorageSpace(0, 0, ""))
                        return;
                    //// Determine if the site has fetch information present else say 
                    //// site has no information fetched.
                    if (MainDB.SiteNumberStrings(true).Count == 0)
                    {
                        HHSUtils2.ShowMessageBox("A site inventory must be fetched before work can proceed.", IXTALIA.GetFormTitle("", "", ""));
                        return;
                    }

                    string strWork;
                    DialogResult res;
                    int siteNo;

                    using (frmInventory frmInv = new frmInventory())
                    {
                        frmInv.Text = IXTALIA.GetFormTitle("New Inventory", "", "");
                        res = HHSUtils2.ShowDialog(frmInv);
                        strWork = frmInv.InvoiceNumber;
                        siteNo = frmInv.SiteNumber;
                    }

                    if (res != DialogResult.Cancel)
                    {
                        populateTransactionListBoxWithWorkTables();
                        openfrmUPC(strWork,"","",HHSConsts.RecordTypes.Inventory,
                            0,0,0,
                            DSDHeaderModel.ChangeListTypes.Always,
                            DSDHeaderModel.TrackRedemptionTypes.NoTracking,
                            siteNo,true);
                    }

                }
                while (false);
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.mnuInv.Click");
            }
            finally
            {
                ExceptionLoggingService.Instance.WriteLog(3, "frmCentral.mnuInv_Click<");
            }
        }

        /// <summary>
        /// Always returns true; a failed drop reaches the caller as an exception.
        /// </summary>
        public static bool DropInventory(String siteNbr)
        {
            DBInstance.SiteDB(siteNbr).DropSiteQueryData(DBInstance.MainDB);
            return true;
        }

        /// <summary>
        /// An empty site picker means nothing has been fetched, so only a message is shown;
        /// otherwise the picked text goes to DeleteFetchedSite.
        /// </summary>
        private void mnuInvMaint_Click(object sender, System.EventArgs e)
        {
            try
            {
                string provided = null;
                using (frmPickSite frm = new frmPickSite()) 
                {
                    frm.Text = "Delete Fetched Site Data";
                    if (frm.lstPackSize.Items.Count == 0)
                    {
                        HHSUtils2.ShowMessageBox("A site inventory must be fetched before work can proceed.", IXTALIA.GetFormTitle("", "", ""));
                        return;
                    }
                    HHSUtils2.ShowDialog(frm);
                    provided = frm.Selected;
                }
                if (!String.IsNullOrEmpty(provided))
                {
                    DeleteFetchedSite(provided);
                }
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.mnuInvMaint.Click");
            }
        }

        /// <summary>
        /// Expects picker text whose part before the first dash holds at least two space-separated
        /// words. Example: "Site 12 - North" splits on '-' to "Site 12 ", then on spaces to "Site",
        /// "12" and "", so "12" is used in the prompt and the lookup. The question defaults to No.
        /// </summary>
        public void DeleteFetchedSite(String selectedSite)
        {
            try
            {
                if (selectedSite == String.Empty)
                {
                    return;
                }

                String[] splitSiteMapping = selectedSite.Split(("-").ToCharArray());
                String[] splitLocation = splitSiteMapping[0].Split((" ").ToCharArray());
                DialogResult dr = System.Windows.Forms.MessageBox.Show("Are you sure you want to delete site " + splitLocation[1] + "'s inventory from the HHS?", IXTALIA.GetFormTitle("", "", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (dr != DialogResult.Yes)
                {
                    return;
                }

                // The location word is mapped to a site number, or passed through unchanged, its
                // data dropped, and the messages rebuilt with a version check.
                DropInventory(GetSiteNumberFromLocation( splitLocation[1]));
                RefreshMessageListBox(true,true);

                // Items.Add returns the new line's index, which TopIndex uses to scroll it into
                // view.
                listboxMessage.TopIndex = listboxMessage.Items.Add(Convert.ToString(lstMessageCount = lstMessageCount + 1) + ". Site " + splitLocation[1] + "'s inventory deleted.");
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.DeleteFetchedSite");
            }
        }

        // Send inventory
        private void mnuSendINV_Click(object sender, System.EventArgs e)
        {
            // Ignored while another web operation runs. sendRecordType is set before the worker
            // starts because PostScannedData reads it.
            ExceptionLoggingService.Instance.WriteLog(1, "mnuSendINV_Click");
            if (WebOperationRunning)
            {
                return;
            }

            sendRecordType = HHSConsts.RecordTypes.Inventory;
            CancelWebOperationInProgress = false;
            WebRequestState.Continue = true;

            WebOperationThread = new Thread(new ThreadStart(PostScannedData));
            WebOperationRunning = true;
            AbortingWebOperation = false;
            ExceptionLoggingService.Instance.WriteLog(1, "mnuSendINV_Click>Starting");
            WebOperationThread.Start();
        }

        private void mnuAbout_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Shown through the simulated dialog when FORM_MITIGATION is on, otherwise as a
                // normal dialog.
                frmAbout frm = new frmAbout();
                frm.Text = "About HHS";
                if (HHSConsts.FORM_MITIGATION)
                {
                    HHSUtils2.SimulateDialog(this, frm);
                }
                else
                {
                    HHSUtils2.ShowDialog(frm);
                }
                frm = null;
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.mnuAbout.Click");
            }
        }

        private void mnuSendDSD_Click(object sender, System.EventArgs e)
        {
            // Same start sequence as the inventory send, with the delivery record type.
            ExceptionLoggingService.Instance.WriteLog(1, "mnuSendDSD_Click");
            if (WebOperationRunning)
            {
                return;
            }

            sendRecordType = HHSConsts.RecordTypes.Delivery;
            CancelWebOperationInProgress = false;
            WebRequestState.Continue = true;

            WebOperationThread = new Thread(new ThreadStart(PostScannedData));
            WebOperationRunning = true;
            AbortingWebOperation = false;
            ExceptionLoggingService.Instance.WriteLog(1, "mnuSendDSD_Click>Starting");
            WebOperationThread.Start();
        }

        /// <summary>
        /// Makes RefreshMessageListBox check for stranded data only on its first call.
        /// </summary>
        private bool bCheckForStrandedData = true;

        /// <summary>
        /// Sets the cancel flag, then aborts the discovery thread if one exists. Returns false only
        /// when Abort throws something other than ThreadAbortException, which makes Form1_Closing
        /// cancel the close.
        /// </summary>
        public bool EndBluetoothDiscovery()
        {
            CancelBTDiscoveryInProgress = true;

            if (BTDiscoveryThread != null)
            {
                try
                {
                    ExceptionLoggingService.Instance.WriteLog(3, "Aborting discovery operation.");
                    if (BTDiscoveryThread != null)
                        BTDiscoveryThread.Abort();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    ExceptionLoggingService.Instance.WriteLog(3, "Discovery abort signalled.");
                }
                catch (System.Exception e)
                {
                    ExceptionLoggingService.Instance.WriteLog(3, "ERROR aborting discovery='" + e.Message + "'");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///  Try to stop any web operations still in progress. Abort them if possible.
        /// Return false if unable to abort them.
        /// </summary>
        /// <returns></returns>
        public bool EndWebOperation()
        {
            // Sets the cancel flag first so worker code that is still running sees it.
            CancelWebOperationInProgress = true;

            if (WebOperationThread != null)
            {
                try
                {
                    // Signals and closes the transfer wait handle so a worker blocked on it wakes
                    // before the thread is aborted; a failure here returns false and the close is
                    // cancelled.
                    if (FileXferREST.allDone != null)
                    {
                        ExceptionLoggingService.Instance.WriteLog(3, "EndWebOperation>allDone.Set");
                        FileXferREST.allDone.Set();
                        FileXferREST.allDone.Close();
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionLoggingService.Instance.WriteLog(1, "EndWebOperation error=" + e.Message);
                    return false;
                }

                try
                {
                    ExceptionLoggingService.Instance.WriteLog(3, "Aborting web operation.");
                    if (WebOperationThread != null)
                        WebOperationThread.Abort();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    ExceptionLoggingService.Instance.WriteLog(3, "Web operation abort signalled.");
                }
                catch (System.Exception e)
                {
                    ExceptionLoggingService.Instance.WriteLog(3, "ERROR aborting web operation='" + e.Message + "'");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Order matters: optional confirmation, then ending the web operation, then Bluetooth
        /// discovery, then the scanner, and only then FormClosing. A failure at any step cancels
        /// the close.
        /// </summary>
        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ExceptionLoggingService.Instance.BeginAction("Form1_Closing");
                // The exit question is skipped while installing an update and in LOCAL or QA mode.
                if (!InstallingUpdate && HHSConsts.Mode != "LOCAL" && HHSConsts.Mode != "QA")
                {
                    DialogResult question = System.Windows.Forms.MessageBox.Show("Are you sure you want to exit HHS?", IXTALIA.GetFormTitle("", "", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (question == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                if (!EndWebOperation())
                {
                    e.Cancel = true;
                    MessageBox.Show("Unable to close the application. Web operation in progress.");
                    return;
                }
                if (!EndBluetoothDiscovery())
                {
                    e.Cancel = true;
                    MessageBox.Show("Unable to close the application. Bluetooth operation in progress.");
                    return;
                }

                // The scanner is closed only after both background operations have been ended.
                BarcodeScannerFacade.CloseScanner();

                HHSConsts.MainForm = null;
                FormClosing = true;
                return;
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmCentral.Closing");
                e.Cancel = true;
                return;
            }
            finally
            {
                // Every cancel path, including an exception, re-enables the form shortly
                // afterwards through the timer.
                if (e.Cancel)
                {
                    timerReenable.Enabled = true;
                }

                ExceptionLoggingService.Instance.WriteLog(1, "Form1_Closing<cancel=" + e.Cancel.ToString());
                ExceptionLoggingService.Instance.EndAction("Form1_Closing");
            }
        }

        private void mnuExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        public void WarmBootDevice_Click(object sender, System.EventArgs e)
        {
            // The question defaults to No, so only an explicit Yes warm boots.
            DialogResult question = System.Windows.Forms.MessageBox.Show("Are you sure you want to Warm Boot HHS?", IXTALIA.GetFormTitle("", "", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (question == DialogResult.Yes)
            {
                HHSUtils.WarmBoot();
            }
        }
        private void frmCentral_Closed(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.EndAction("frmCentral");
        }

        private void menuItemDesignatePrinter_Click (object sender, EventArgs e)
        {
            PrinterPickerForm printerPickerForm = new PrinterPickerForm();
            if (HHSConsts.FORM_MITIGATION)
            {
                HHSUtils2.SimulateDialog(this, printerPickerForm);
            }
            else
            {
                HHSUtils2.ShowDialog(printerPickerForm);
            }
            printerPickerForm = null;
        }

        /// <summary>
        /// CreateProcess from the Windows CE core library; it fills the ProcessInfo object with the
        /// new process's handles and ids.
        /// </summary>
        [DllImport ("CoreDll.DLL", SetLastError=true)]
        private static extern int CreateProcess(String imageName,
            string cmdLine, IntPtr lpProcessAttributes, 
            IntPtr lpThreadAttributes,
            int boolInheritHandles, int dwCreationFlags,
            IntPtr lpEnvironment, IntPtr lpszCurrentDir,
            IntPtr lpsiStartInfo,
            ProcessInfo pi);

        /// <summary>
        /// Sequential layout keeps the fields in declared order for the native call: two handles,
        /// then process and thread ids.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int ProcessId;
            public int ThreadId;
        }

        [DllImport("coredll.dll", SetLastError=true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll", SetLastError=true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("coredll.dll", SetLastError=true)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("coredll.dll")]
        public static extern int SystemParametersInfo (int uiAction, int uiParam, string pvParam, int fWinIni);

        /// <summary>
        /// Brings an already open remote display window to the front, trying two window titles in
        /// turn; only when neither is found does it log and launch the display program with "-c".
        /// </summary>
        private void mnuRemoteDisplay_Click (object sender, System.EventArgs e)
        {
            IntPtr hwndRemote = FindWindow(null, "CE Remote Display");
            if (hwndRemote != IntPtr.Zero)
            {
                ShowWindow(hwndRemote, 5);
                SetForegroundWindow(hwndRemote);
                return;
            }

            hwndRemote = FindWindow(null, "Remote Display Control");
            if (hwndRemote != IntPtr.Zero)
            {
                ShowWindow(hwndRemote, 5);
                SetForegroundWindow(hwndRemote);
                return;
            }

            // Logs the window handle and the last Win32 error, which FindWindow records because
            // SetLastError is true.
            ExceptionLoggingService.Instance.WriteLog(3, "mnuRemoteDisplay_Click>Can't find remote display window, running cerdisp.exe: " + 
                                    ((Int32)hwndRemote).ToString() + ":" + System.Runtime.InteropServices.Marshal.GetLastWin32Error().ToString());
            frmCentral.ProcessInfo pi = new ProcessInfo();
            CreateProcess(@"\Windows\Programs\cerdisp.exe","-c",IntPtr.Zero,IntPtr.Zero,0,0,IntPtr.Zero,IntPtr.Zero,IntPtr.Zero,pi);
        }

        /// <summary>
        /// Runs on its own thread. It sleeps 10 seconds per loop until no web operation or
        /// simulated dialog is running, then looks up the PPP_PEER host name; a failed lookup ends
        /// the thread through the empty catch without opening anything.
        /// </summary>
        private void AutoconnectRemoteDisplay ()
        {
            try
            {
                do
                {
                    Thread.Sleep(10000);
                }
                while (WebOperationRunning || HHSUtils2.SimulatingDialog);
                Dns.GetHostEntry("PPP_PEER");
                ExceptionLoggingService.Instance.WriteLog(3, "AutoconnectRemoteDisplay displaying...");
                // Invoke puts the menu handler on the UI thread, since this method runs on a
                // separate thread.
                this.Invoke(new EventHandler(this.mnuRemoteDisplay_Click));
            }
            catch 
            {}
        }

        //
        // Code below deals with the update process
        //

        private void mnuUpdate_Click(object sender, EventArgs e)
        {
            // once we've begun to install, we just wait for the close.
            if (InstallingUpdate)
                return;

            // Just to make sure the form is closing
            if (FormClosing)
                return;

            // The menu text is read before VersionCheck, which may rewrite it.
            string menutitle = mnuUpdate.Text;
            // Offline check; a null result means an error was already reported.
            UpdateFiles updateInfo = VersionCheck(false, false, null);
            if (updateInfo == null)
                return;
            // Pending work blocks any install, so only the explanation is shown.
            if (updateInfo.State == UpdateState.MustPost)
            {
                RefreshMessageListBox(true, false);
                MessageBox.Show(updateInfo.UpdateMessage);
                return;
            }
            // For an Install offer that is still valid, the form closes to install; if the offer
            // is gone, the user can go on to an online check or stop.
            if (menutitle.StartsWith("Install"))
            {
                if (updateInfo.State == UpdateState.Installable)
                {
                    InstallingUpdate = true;
                    this.Close();
                    return;
                }
                if (MessageBox.Show("Installation is no longer available. Would you like to check for a new update?", 
                    "Check For Update?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    RefreshMessageListBox(true, false);
                    return;
                }
            }
            // Starts the logged-in version check on the worker thread with fresh cancel flags.
            CancelWebOperationInProgress = false;
            WebRequestState.Continue = true;

            WebOperationThread = new Thread(new ThreadStart(VersionCheckWithLogin));
            WebOperationRunning = true;
            AbortingWebOperation = false;
            WebOperationThread.Start();
        }

        /// <summary>
        /// Worker behind the update item: shows progress, runs an online version check with a login
        /// prompt, then downloads or shows the result.
        /// </summary>
        private void VersionCheckWithLogin()
        {
            // Captured before the check: when the menu already offered "Download", the click
            // itself is the consent and the download starts without another question.
            string menutitle = mnuUpdate.Text;
            clsProgressBar progressBar = new clsProgressBar(this, this.progBar,
                                             new clsProgressBar.ShowProgressBarCallback(ShowProgressBar),
                                             new clsProgressBar.ProgressBarGetOrSetValueCallback(SetProgressValue),
                                             listboxMessage);
            FileXferREST.ProgressBar = progressBar;
            DBInstance.ProgressBar = progressBar; 


            progressBar.Show(true);
            UpdateFiles updateInfo = VersionCheck(false, true, progressBar);

            if (updateInfo != null)
            {
                if (updateInfo.State == UpdateState.Downloadable && !menutitle.StartsWith("Download"))
                {
                    if (MessageBox.Show(updateInfo.UpdateMessage2,"Download?",MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes)
                    {
                        DownloadUpdate(updateInfo);
                    }
                }
                else if (updateInfo.State == UpdateState.Downloadable)
                {
                    DownloadUpdate(updateInfo);
                }
                else if (updateInfo.UpdateMessage != "")
                {
                    MessageBox.Show(updateInfo.UpdateMessage);
                }
                RefreshMessageListBox(false, false);
            }
            progressBar.Show(false);
            DBInstance.ProgressBar = null;
            WebOperationRunning = false;
            return;
        }

        /// <summary>
        /// Three modes: bLoggedIn true queries the server directly, bLoggedIn false with bAccessWeb
        /// true first verifies a login by fetching the site list, and both false uses only the
        /// local version files. It returns the update state and messages, updates the update menu
        /// item, and returns null on error, cancel or a failed login.
        /// </summary>
        private UpdateFiles VersionCheck(bool bLoggedIn, bool bAccessWeb, clsProgressBar pBar)
        {
            ExceptionLoggingService.Instance.BeginAction("VersionCheck>" + 
                "logged in="+bLoggedIn.ToString()+ " access web="+bAccessWeb.ToString()+
                (pBar == null?" pbar is null":""));
            // Remembers whether the bar was already visible on entry, so the login cleanup below
            // hides it only when this call showed it.
            bool bOnProgressBar = pBar != null && pBar.Visible;
            HHSUtils.CheckStorageSpace(0, 0, "");

            try
            {
                Version version = this.GetType().Assembly.GetName().Version;
                int currentMajor = version.Major;
                int currentMinor = version.Minor;
                int currentBuild = version.Build;
                int currentRevision = version.Revision;

                string current = currentMajor.ToString() + "-" + currentMinor.ToString() + "-" + currentBuild.ToString() + "-" + currentRevision.ToString();
                string secondary = "";
                string update = "";
                // Get current client version
                HHSUtils2.EnsureIXTALIAInstallDirectory();

                // The local version file is compared with this string next; a non-empty result is
                // treated below as an installable version, and the four parts go by ref so the
                // same variables feed the later comparisons.
                ExceptionLoggingService.Instance.WriteLog(5, "Current version="+current);

                // Compare the versions and take appropriate action
                update = HHSUtils2.FileVersionCompare(HHSConsts.VERSION_TXT_PATH, current, ref currentMajor, ref currentMinor, ref currentBuild, ref currentRevision);

                if (!bLoggedIn)
                {
                    if (bAccessWeb)
                    {
                        FileXferREST.ProgressBar = pBar;
                        DBInstance.ProgressBar = pBar;
                        sendRecordType = HHSConsts.RecordTypes.None;

                        Credentials credentials = new Credentials();
                        usersite = DBInstance.MainDB.GetUserSite();

                        credentials.UserName = usersite.ID;
                        credentials.Password = usersite.pword;
                        credentials.SiteNumber = usersite.site_no_int;
                        credentials.location_guess = usersite.location_guess;
                        credentials.ig_guess = usersite.ig_guess;

                        credentials.GetParms = false;
                        // LoginOnly is set for this prompt, together with GetParms false.
                        credentials.LoginOnly = true;

                        SiteQueryInfo siteQueryInfo = DBInstance.MainDB.GetSiteQueryInfo(usersite.site_no_int);
                        if (siteQueryInfo.sDept_float > 0)
                            credentials.StartDept = siteQueryInfo.sDept_float;
                        if (siteQueryInfo.eDept_float > 0)
                            credentials.EndDept = siteQueryInfo.eDept_float;

                        credentials.ItemGroupID = siteQueryInfo.ItemGroupID;
                        credentials.UseItemGroupID = siteQueryInfo.useItemGroupID_bool;


                        if (this.FormClosing)
                        {
                            ExceptionLoggingService.Instance.EndAction("VersionCheck form closing");
                            return null;
                        }

                        frmCredentials frmLogin = new frmCredentials(this, credentials, "", frmCredentials.InitialFocus.UserName, HHSConsts.RecordTypes.None);
                        frmLogin.Text = MenuTextCheckForUpdate;
                        LoginUnauthorized = false;

                        try
                        {
                            //Prompt user for login info
                            DialogResult diag_result = HHSUtils2.ShowDialog(frmLogin);
                            if (diag_result == DialogResult.OK)
                            {
                                if (this.FormClosing)
                                {
                                    ExceptionLoggingService.Instance.EndAction("VersionCheck form closing");
                                    return null;
                                }
                                MessageEntry updatesite = new MessageEntry("msgFetchSiteMappings", "Verifying site access...", false);
                                HHSConsts.currentSerialNumber = credentials.SerialNumber;
                                HHSConsts.userName = credentials.UserName;
                                HHSConsts.pwd = credentials.Password;

                                string baseURL = HHSUtils2.ReadUrlFile(HHSConsts.URL_FILE, HHSConsts.BASE_REST_URL);
                                pBar.SetRange(0, 10);
                                pBar.SetSubrange(0, 0.05);
                                pBar.Show(true);
                                MessageEntry.ClearEntries(listboxMessage);
                                updatesite.TopEntry(listboxMessage);

                                // The login is verified by fetching the site list, with the same
                                // result values as in GetSiteData.
                                int mapping_result = HHSUtils2.FetchSiteMappings(pBar, baseURL);
                                if (mapping_result >= 0)
                                {
                                    if (FormClosing)
                                    {
                                        ExceptionLoggingService.Instance.EndAction("VersionCheck form closing");
                                        return null;
                                    }
                                    if (mapping_result == 0)
                                    {
                                        MessageEntry login_problem = new MessageEntry("msgFetchSiteMappings", "Verify your User Name/Password.", true);
                                        updatesite.msg = ("No sites available for this login.");
                                        updatesite.TopEntry(listboxMessage);
                                        login_problem.TopEntry(listboxMessage);
                                        RefreshMessageListBox(false, false);
                                        if (!FormClosing)
                                            MessageBox.Show(updatesite.msg + "\n" + login_problem.msg);
                                        ExceptionLoggingService.Instance.EndAction("VersionCheck " + updatesite.msg);
                                        return null;
                                    }
                                    MessageEntry.RemoveEntry(listboxMessage, "msgFetchSiteMappings");
                                    // A successful verification switches to the logged-in path, so
                                    // the server is asked for updates below.
                                    bLoggedIn = true;
                                }
                                else
                                {
                                    if (FormClosing)
                                    {
                                        ExceptionLoggingService.Instance.EndAction("VersionCheck form closing");
                                        return null;
                                    }
                                    if (CancelWebOperationInProgress)
                                    {
                                        MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                                        msgCancel.TopEntry(listboxMessage);
                                        RefreshMessageListBox(false, false);
                                        ExceptionLoggingService.Instance.EndAction("VersionCheck cancelled");
                                        return null;
                                    }

                                    updatesite.msg = ("Unable to verify site access.");
                                    updatesite.TopEntry(listboxMessage);
                                    MessageBox.Show(updatesite.msg);
                                    RefreshMessageListBox(false, false);
                                    ExceptionLoggingService.Instance.EndAction("VersionCheck " + updatesite.msg);
                                    return null;
                                }
                            }
                            else
                            {
                                ExceptionLoggingService.Instance.EndAction("VersionCheck");
                                return null;
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            AbortingWebOperation = true;
                            ExceptionLoggingService.Instance.EndAction("VersionCheck aborting");
                            return null;
                        }
                        catch (System.Exception ex)
                        {
                            if (!FormClosing)
                            {
                                IXTALIA.ExceptionHandler(ex, "VersionCheck");
                                MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                                msgCancel.TopEntry(listboxMessage);
                                RefreshMessageListBox(false, false);
                            }
                            ExceptionLoggingService.Instance.EndAction("VersionCheck error");
                            return null;
                        }
                        finally
                        {
                            if (!FormClosing && !AbortingWebOperation)
                            {
                                try
                                {
                                    InvokableForm foreground = new InvokableForm(this);
                                    // The bar is hidden only when it was not visible on entry.
                                    if (pBar != null && !bOnProgressBar)
                                    {
                                        pBar.Show(false);
                                    }
                                    frmLogin.Dispose();
                                    foreground.Enabled = true;
                                    foreground.Foreground();

                                    DBInstance.ProgressBar = null;
                                }
                                catch (Exception)
                                {
                                    // might be closing  - ignore
                                }
                            }
                        }
                    }
                }

                // Default result used when the server is not asked.
                UpdateFiles updateInfo = new UpdateFiles();
                updateInfo.UpdateMessage = "";
                updateInfo.UpdateMessage2 = "";
                updateInfo.MenuMessage = "";
                updateInfo.State = UpdateState.UpToDate;
                updateInfo.UpdateFileList = new List<UpdateFileInfo>();

                if (bLoggedIn)
                {
                    // A null server result ends the check with null.
                    updateInfo = HHSUtils2.CheckForUpdate(pBar, currentMajor, currentMinor, currentBuild, currentRevision);
                    if (updateInfo == null)
                    {
                        ExceptionLoggingService.Instance.EndAction("VersionCheck");
                        return null;
                    }

                    if (updateInfo.UpdateFileList.Count > 0)
                    {
                        // The first listed file's version is stored in the available-version file.
                        HHSUtils2.WriteStringToFile(HHSConsts.AVAILABLE_TXT_PATH, updateInfo.UpdateFileList[0].Version);
                    }
                }

                // IF there was something downloaded, then we disregard the file and set update to ""
                secondary = HHSUtils2.FileVersionCompare(HHSConsts.AVAILABLE_TXT_PATH, update != "" ? update : current, ref currentMajor, ref currentMinor, ref currentBuild, ref currentRevision);
                // A non-empty second comparison clears the install result. Example: if the
                // available-version comparison returns "1-0-0-3", update becomes empty and the
                // result is Downloadable for 1.0.0.3.
                if (secondary != "") update = "";

                //Now compare the host version to the most recent downloaded version or to the latest install version and take
                //appropriate action.
                //
                // *IF* there is an install version greater than our current version, it needs an install
                // *ELSE* if there is an update version greater than our current version, it needs to be downloaded
                // *ELSE* we're up to date
                string newMenutitle = "";

                // An installable version with pending work becomes MustPost; the menu still reads
                // "Install Update" but is disabled below.
                if (update != "")
                {
                    List<WorkTableEntry> workEntries = DBInstance.MainDB.GetWorkTableEntries();

                    if (workEntries.Count > 0)
                    {
                        updateInfo.UpdateMessage = "Send scanned information before installing the new version.";
                        updateInfo.UpdateMessage2 = updateInfo.UpdateMessage;
                        updateInfo.State = UpdateState.MustPost;
                        newMenutitle = "Install Update";
                        updateInfo.MenuMessage = "Send scanned information before installing the new version.";
                    }
                    else
                    {
                        updateInfo.UpdateMessage = "Version " + update.Replace("-", ".") + " is available for installation.";
                        updateInfo.UpdateMessage2 = updateInfo.UpdateMessage + " Would you like to install it now?";
                        updateInfo.State = UpdateState.Installable;
                        newMenutitle = "Install Update";
                        updateInfo.MenuMessage = "Select 'Fetch' then 'Install Update' to update this program.";
                    }
                }
                else if (secondary != "")
                {
                    updateInfo.UpdateMessage = "Version " + secondary.Replace("-", ".") + " is available for download.";
                    updateInfo.UpdateMessage2 = updateInfo.UpdateMessage + " Would you like to download it now?";
                    updateInfo.State = UpdateState.Downloadable;
                    newMenutitle = "Download Update";
                    updateInfo.MenuMessage = "Select 'Fetch' then '"+newMenutitle+"' to get the latest update.";
                }
                else
                {
                    updateInfo.UpdateMessage = "Program up to date.";
                    updateInfo.UpdateMessage2 = updateInfo.UpdateMessage;
                    updateInfo.State = UpdateState.UpToDate;
                    newMenutitle = MenuTextCheckForUpdate;
                    updateInfo.MenuMessage = "";
                }

                // Every branch sets a title, so the menu is always updated and disabled only for
                // MustPost; Invoke is used when running on the worker.
                if (newMenutitle != "")
                {
                    bool menutitleEnable = updateInfo.State != UpdateState.MustPost;
                    if (this.InvokeRequired)
                    {
                        SetUpdateMenuTextCallback d = new SetUpdateMenuTextCallback(this.SetUpdateMenuText);
                        this.Invoke(d, new object[] { newMenutitle });
                        SetBooleanCallback enableCallback = new SetBooleanCallback(this.EnableUpdateMenu);
                        this.Invoke(enableCallback, new object[] { menutitleEnable });
                    }
                    else
                    {
                        this.SetUpdateMenuText(newMenutitle);
                        this.EnableUpdateMenu(menutitleEnable);
                    }
                }

                if (bLoggedIn && updateInfo.UpdateMessage != "")
                {
                    // A lasting message is added only for logged-in checks; offline checks leave
                    // the list to the caller.
                    MessageEntry.SetLongMessage(null, listboxMessage, updateInfo.UpdateMessage, "msgCheckUpdate", true);
                }
                ExceptionLoggingService.Instance.EndAction("VersionCheck " + (updateInfo == null ? "null" : updateInfo.State.ToString()));
                return updateInfo;
            }
            catch (System.Exception ex)
            {
                if (!FormClosing)
                {
                    IXTALIA.ExceptionHandler(ex, "VersionCheck");
                    this.RefreshMessageListBox(false, false);
                }
                ExceptionLoggingService.Instance.EndAction("VersionCheck error");
                return null;
            }

        }
        /// <summary>
        /// Removes the update item from the Fetch menu when its text is the check-for-update
        /// constant and adds it back for any other text, checking membership first so it is never
        /// removed or added twice.
        /// </summary>
        private void SetUpdateMenuText(string text)
        {
            mnuUpdate.Text = text;
            if (text == frmCentral.MenuTextCheckForUpdate)
            {
                if (this.mnuSetup.MenuItems.Contains(this.mnuUpdate))
                {
                    this.mnuSetup.MenuItems.Remove(this.mnuUpdate);
                }
            }
            else
            {
                if (!this.mnuSetup.MenuItems.Contains(this.mnuUpdate))
                {
                    this.mnuSetup.MenuItems.Add(mnuUpdate);
                }
            }
        }
        private void EnableUpdateMenu(bool enable)
        {
            mnuUpdate.Enabled = enable;
        }

        /// <summary>
        /// Does nothing for a null or empty file list. Otherwise it records the target version,
        /// frees space, checks free storage against the bytes still needed, downloads the files
        /// and, on success, writes the version file and offers an install.
        /// </summary>
        private void DownloadUpdate(UpdateFiles ufiles)
        {
            if (ufiles == null || ufiles.UpdateFileList == null ||ufiles.UpdateFileList.Count == 0)
            {
                return;
            }

            ExceptionLoggingService.Instance.BeginAction("DownloadUpdate");
            bool bInstallUpdate = false;
            try
            {
                clsProgressBar progressBar = new clsProgressBar(this, this.progBar,
                                             new clsProgressBar.ShowProgressBarCallback(ShowProgressBar),
                                             new clsProgressBar.ProgressBarGetOrSetValueCallback(SetProgressValue),
                                             listboxMessage);

                string baseURL = HHSUtils2.ReadUrlFile(HHSConsts.URL_FILE, HHSConsts.BASE_REST_URL);

                FileXferREST.ProgressBar = progressBar;
                DBInstance.ProgressBar = progressBar; 

                // Target version from the first listed file, with dashes turned into dots.
                string availableVersion = ufiles.UpdateFileList[0].Version.Replace("-", ".");
                bool bSaveAvailableVersion = false;
                MessageEntry progressMessage = new MessageEntry("msgCheckUpdate", "Please wait...", false);
                progressMessage.TopEntry(listboxMessage);

                if (this.FormClosing)
                    return;
                HHSUtils2.EnsureIXTALIAInstallDirectory();
                HHSUtils.ClearSpaceForUpgrade();
                // The available-version file is written before anything is downloaded.
                HHSUtils2.WriteStringToFile(HHSConsts.AVAILABLE_TXT_PATH, availableVersion);

                ExceptionLoggingService.Instance.WriteLog(1, "Available version=" + availableVersion);

                if (!HHSUtils.RemoveTempFiles())
                {
                    HHSUtils2.ShowMessageBox("Unable to remove all temp files. If the download fails, Warm Boot the device and try again.", IXTALIA.GetFormTitle("", "", ""));
                }

                // Each file's size is added to a running total, and an existing file's length is
                // then subtracted from that total, with a floor at 0. Example: file A of 100 bytes
                // with 30 on disk gives 70; a new file B of 50 bytes gives 120.
                UInt64 bytesNeeded = 0;
                DirectoryInfo targetDirectory = new DirectoryInfo (HHSConsts.INSTALL_PATH);
                FileInfo[] fileInfos = targetDirectory.GetFiles();
                Dictionary<String, FileInfo> existingFiles = new Dictionary<String, FileInfo>();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    if (!existingFiles.ContainsKey (fileInfo.Name))
                        existingFiles.Add (fileInfo.Name, fileInfo);
                }
                foreach (UpdateFileInfo updateFileInfo in ufiles.UpdateFileList)
                {
                    bytesNeeded += (UInt64) updateFileInfo.FileSize;
                    if (existingFiles.ContainsKey (updateFileInfo.FileName))
                    {
                        Int64 needed = (Int64)bytesNeeded;
                        needed -= existingFiles[updateFileInfo.FileName].Length;
                        bytesNeeded = (UInt64) (needed > 0 ? needed : 0);
                    }
                }

                if (!HHSUtils.CheckStorageSpace(bytesNeeded, 0, HHSConsts.INSTALL_PATH))
                    return;

                try
                {
                    progressBar.SetRange(0, 100);
                    progressBar.Show(true);

                    progressMessage.continuation = false;
                    progressMessage.msg =  "Downloading update " + availableVersion + "...";
                    progressMessage.TopEntry(listboxMessage);

                    // A positive count of received bytes counts as success.
                    int received = HHSUtils2.FetchAndSaveBinaryFiles(ufiles.UpdateFileList, progressBar, baseURL);
                    if (received > 0)
                    {
                        if (FormClosing)
                            return;
                        bSaveAvailableVersion = true;
                        // Writing the version file turns the download into an installable update
                        // for the offline recheck that follows.
                        HHSUtils2.WriteStringToFile(HHSConsts.VERSION_TXT_PATH, availableVersion);
                        progressBar.SetLongMessage("Update " + availableVersion + " downloaded.", "msgCheckUpdate", true);

                        ExceptionLoggingService.Instance.WriteLog(1, "Downloaded " + received.ToString() + " bytes");

                        // Check version again after message shown
                        ufiles = VersionCheck(false, false, null);
                        // The offline recheck offers installation; MustPost shows a lasting
                        // message instead.
                        if (ufiles.State == UpdateState.Installable && ufiles.UpdateMessage2 != "")
                        {
                            if (MessageBox.Show(ufiles.UpdateMessage2,"Install?",MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes)
                            {
                                bInstallUpdate = true;
                            }
                        }
                        else if (ufiles.State == UpdateState.MustPost)
                        {
                            progressBar.SetLongMessage(ufiles.UpdateMessage, "msgCheckUpdate", false);
                        }
                    }
                    else if (!FormClosing)
                    {
                        // A failed download with the cancel flag set is reported as "Cancelled."
                        // only.
                        if (CancelWebOperationInProgress)
                        {
                            MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                            msgCancel.TopEntry(listboxMessage);
                            return;
                        }

                        progressMessage.msg = "Unable to download the update.";
                        progressMessage.TopEntry(listboxMessage);
                        MessageBox.Show(progressMessage.msg);
                        return;
                    }
                }
                catch (ThreadAbortException)
                {
                    AbortingWebOperation = true;
                    return;
                }
                catch (System.Exception ex)
                {
                    if (!FormClosing)
                    {
                        IXTALIA.ExceptionHandler(ex, "DownloadUpdate");
                        MessageEntry msgCancel = new MessageEntry("msgCancel", "Cancelled.", false);
                        msgCancel.TopEntry(listboxMessage);
                    }
                }
                finally
                {
                    try
                    {
                        if (!AbortingWebOperation)
                        {
                            // Without a successful download, space is cleared again and the
                            // available-version file rewritten with the target version.
                            if (!bSaveAvailableVersion)
                            {
                                HHSUtils.ClearSpaceForUpgrade();
                                HHSUtils2.WriteStringToFile(HHSConsts.AVAILABLE_TXT_PATH, availableVersion);
                            }
                            if (!FormClosing)
                                progressBar.Show(false);
                        }
                    }
                    catch (Exception)
                    {
                        // might be closing  - ignore
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!FormClosing)
                    IXTALIA.ExceptionHandler(ex, "DownloadUpdate");
            }
            finally
            {
                WebOperationRunning = false;
                DBInstance.ProgressBar = null;
                // An accepted install closes the form on the UI thread after the flags are
                // cleared.
                if (bInstallUpdate)
                {
                    InstallingUpdate = true;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new VoidCallback (this.Close));
                    }
                    else
                    {
                        this.Close();
                    }
                }
                ExceptionLoggingService.Instance.EndAction("DownloadUpdate" + (InstallingUpdate ? " installing":""));
            }
        }

        /// <summary>
        /// One-shot tick: switches itself off, aborts the recorded POST request if it is still set,
        /// logs any exception, and clears the recorded state so a later Cancel does not start the
        /// timer again.
        /// </summary>
        private void timerAbortPost_Tick(object sender, EventArgs e)
        {
            // this is in case exception occurred after PostReqState was declared but before it was initialized
            // Seems to work properly.
            timerAbortPost.Enabled = false;
            if (FileXferREST.PostReqState != null)
            {
                ExceptionLoggingService.Instance.WriteLog(3,"timerAbortPost_Tick aborting POST async thread...");
                try
                {
                    if (FileXferREST.PostReqState.request != null)
                        FileXferREST.PostReqState.request.Abort ();
                }
                catch (ThreadAbortException e1)
                {
                    ExceptionLoggingService.Instance.WriteLog(3,"timerAbortPost_Tick ThreadAbortException='"+e1.Message+"'");
                }
                catch (Exception e2)
                {
                    ExceptionLoggingService.Instance.WriteLog(3,"timerAbortPost_Tick attempt to abort Exception='"+e2.Message+"'");
                }
                FileXferREST.PostReqState = null;
                ExceptionLoggingService.Instance.WriteLog(3,"timerAbortPost_Tick<");
            }
        }

        /// <summary>
        /// One-shot tick: switches itself off, then re-enables and repaints the form after a
        /// cancelled close.
        /// </summary>
        private void timerReenable_Tick(object sender, EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(5, "timerReenable_Tick");
            timerReenable.Enabled = false;
            this.Enabled = true;
            Refresh();
        }


    } // End Class
} // End Namespace
