using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PDAClient.Models;
using PDAClient.REST;

namespace PDAClient
{
    /// <summary>
    /// The REST jobs (site mappings, item groups, site data, posting work tables, update check,
    /// download and install), dialogs, text helpers, paths and conversions.
    /// REST addresses are built from the base URL (ReadUrlFile): SiteMappings,
    /// ItemGroups/{site}, Inventory/{site}?startDept=&amp;endDept= or ?itemGroupId=,
    /// Vendors/{site}, Departments/{site}, Subdepartments/{site}, Expenses/{site},
    /// Redemptions/{site}, VendorItems/{site}, Deliveries/{site} and Inventories/{site} (POST),
    /// Updates?version=a-b-c-d and Updates/File?name={file}.
    /// </summary>
    public static class HHSUtils2
    {
        [DllImport("coredll.dll")]
        public static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

        [DllImport("coredll.dll")]
        private static extern bool MessageBeep(UInt32 uType);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int CreateProcess(String imageName,
            string cmdLine, IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            int boolInheritHandles, int dwCreationFlags,
            IntPtr lpEnvironment, IntPtr lpszCurrentDir,
            IntPtr lpsiStartInfo,
            frmCentral.ProcessInfo pi);

        /// <summary>
        /// The device's persistent flash store; data and logs move there when it exists.
        /// </summary>
        public const string FLASH_PATH = @"\Application\";

        /// <summary>
        /// Server time further off than this is written to the log.
        /// </summary>
        public const int MAX_CLOCK_SKEW_MINUTES = 5;

        // Set by EnsureDataAndLogDirectories; until then logs go to the data path.
        private static string LogPath = null;

        #region conversions
        /// <summary>
        /// Text that does not parse (null, "", "abc", "1.5") gives defaultValue.
        /// </summary>
        public static int TryConvertToInt32(string value, int defaultValue = 0)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        public static long TryConvertToInt64(string value, long defaultValue = 0)
        {
            long result;
            if (value != null && long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Decimal text, thousands separators allowed ("1,234.5"); anything else gives
        /// defaultValue.
        /// </summary>
        public static float TryConvertToSingle(string value, float defaultValue = 0)
        {
            float result;
            if (value != null && float.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        public static double TryConvertToDouble(string value, double defaultValue = 0)
        {
            double result;
            if (value != null && double.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }
        #endregion

        #region paths and files
        public static string GetDataPath()
        {
            return HHSConsts.DATA_PATH;
        }

        /// <summary>
        /// The log folder as a full path (ExceptionLoggingService turns it into a URI).
        /// </summary>
        public static string GetLogPath()
        {
            return Path.GetFullPath(LogPath != null ? LogPath : HHSConsts.DATA_PATH);
        }

        /// <summary>
        /// Moves data and logs to the flash store when the device has one (USE_FLASH_FOR_DATA,
        /// USE_FLASH_FOR_LOGS), then creates both folders. Runs before the first log line.
        /// </summary>
        public static void EnsureDataAndLogDirectories()
        {
            bool flash = Directory.Exists(FLASH_PATH);
            if (HHSConsts.USE_FLASH_FOR_DATA && flash)
            {
                HHSConsts.DATA_PATH = HHSConsts.INSTALL_PATH + @"Data\";
                HHSConsts.USING_FLASH_FOR_DATA = true;
            }
            if (HHSConsts.USE_FLASH_FOR_LOGS && flash)
            {
                LogPath = HHSConsts.INSTALL_PATH + @"Logs\";
                HHSConsts.USING_FLASH_FOR_LOGS = true;
            }
            else
                LogPath = HHSConsts.DATA_PATH;
            if (!Directory.Exists(HHSConsts.DATA_PATH))
                Directory.CreateDirectory(HHSConsts.DATA_PATH);
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);
            if (StrandedDataPresent())
            {
                WriteStringToFile(HHSUtils.GetOldDataPath() + "DataLocation.txt",
                    "The program now keeps its data in '" + HHSConsts.DATA_PATH + "'. The databases in '"
                    + HHSUtils.GetOldDataPath() + "' are no longer used.");
            }
        }

        public static void EnsureIXTALIAInstallDirectory()
        {
            if (!Directory.Exists(HHSConsts.INSTALL_PATH))
                Directory.CreateDirectory(HHSConsts.INSTALL_PATH);
        }

        /// <summary>
        /// Bytes held by the database files (*.SDF) of a folder; 0 when it does not exist.
        /// </summary>
        public static long DirectoryDataBytes(string path)
        {
            long bytes = 0;
            if (!Directory.Exists(path))
                return 0;
            foreach (string file in Directory.GetFiles(path, "*.SDF"))
                bytes += new FileInfo(file).Length;
            return bytes;
        }

        /// <summary>
        /// True when data was moved to the flash store but databases remain in the old folder.
        /// </summary>
        public static bool StrandedDataPresent()
        {
            return HHSUtils.GetOldDataPath() != GetDataPath() && DirectoryDataBytes(HHSUtils.GetOldDataPath()) > 0;
        }

        /// <summary>
        /// Deletes the engine's temporary files (*.TMP, "temp") in the data path. False when one
        /// could not be removed.
        /// </summary>
        public static bool RemoveTempFiles()
        {
            bool bOk = true;
            string path = GetDataPath();
            if (!Directory.Exists(path))
                return true;
            List<string> files = new List<string>(Directory.GetFiles(path, "*.TMP"));
            if (File.Exists(path + "temp"))
                files.Add(path + "temp");
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    bOk = false;
                    ExceptionLoggingService.Instance.WriteLog(1, "RemoveTempFiles>" + file + " " + ex.Message);
                }
            }
            return bOk;
        }

        public static void WriteStringToFile(string path, string text)
        {
            using (StreamWriter sw = new StreamWriter(path, false))
            {
                sw.WriteLine(text);
            }
        }

        /// <summary>
        /// Reads the base URL from the first non-empty line of fileName in the program's folder,
        /// falling back to defaultURL. The result always ends with '/'.
        /// </summary>
        public static string ReadUrlFile(string fileName, string defaultURL)
        {
            string url = defaultURL;
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        if (line.Trim() != "")
                        {
                            url = line.Trim();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "ReadUrlFile>" + fileName + " " + ex.Message);
            }
            if (!url.EndsWith("/"))
                url += "/";
            ExceptionLoggingService.Instance.WriteLog(2, "ReadUrlFile<" + url);
            return url;
        }

        /// <summary>
        /// Reads a version (a.b.c.d or a-b-c-d) from the file at path. When it is newer than the
        /// version in the ref arguments, they are set to it and it is returned as a-b-c-d;
        /// otherwise (or without a file) the result is "".
        /// </summary>
        public static string FileVersionCompare(string path, string current, ref int major, ref int minor, ref int build, ref int revision)
        {
            if (!File.Exists(path))
                return "";
            string text = "";
            using (StreamReader sr = new StreamReader(path))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Trim() != "")
                    {
                        text = line.Trim();
                        break;
                    }
                }
            }
            string[] parts = text.Split('.', '-');
            if (parts.Length != 4)
                return "";
            int[] v = new int[4];
            for (int i = 0; i < 4; i++)
                v[i] = TryConvertToInt32(parts[i]);
            int[] c = new int[] { major, minor, build, revision };
            int cmp = 0;
            for (int i = 0; i < 4 && cmp == 0; i++)
                cmp = v[i].CompareTo(c[i]);
            ExceptionLoggingService.Instance.WriteLog(2, "FileVersionCompare>" + path + " '" + text + "' against " + current + " =" + cmp);
            if (cmp <= 0)
                return "";
            major = v[0];
            minor = v[1];
            build = v[2];
            revision = v[3];
            return v[0] + "-" + v[1] + "-" + v[2] + "-" + v[3];
        }
        #endregion

        #region device
        public static int OSMajorVersion()
        {
            return Environment.OSVersion.Version.Major;
        }

        public static void DoIXTALIABeep(uint uType)
        {
            try
            {
                MessageBeep(uType);
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(4, "DoIXTALIABeep>" + ex.Message);
            }
        }

        /// <summary>
        /// Compares the server's clock (from a reply's Date header) with the local one and logs a
        /// difference of more than MAX_CLOCK_SKEW_MINUTES. The host keeps its own clock.
        /// </summary>
        public static void AdjustSytemDateTime(DateTime serverDateTime)
        {
            if (serverDateTime == DateTime.MinValue)
                return;
            DateTime serverUtc = serverDateTime.Kind == DateTimeKind.Local ? serverDateTime.ToUniversalTime() : serverDateTime;
            TimeSpan skew = serverUtc - DateTime.UtcNow;
            if (Math.Abs(skew.TotalMinutes) > MAX_CLOCK_SKEW_MINUTES)
                ExceptionLoggingService.Instance.WriteLog(1, "AdjustSytemDateTime>clock differs from the server by " + skew.ToString());
        }

        /// <summary>
        /// Memory for native calls, zeroed; the caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr HAllocateAndZeroMemory(int size)
        {
            IntPtr p = Marshal.AllocHGlobal(size);
            Marshal.Copy(new byte[size], 0, p, size);
            return p;
        }

        public static IntPtr HAllocateMemoryAndCopyBytes(byte[] bytes)
        {
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            return p;
        }

        /// <summary>
        /// Starts the device installer on each downloaded update package (.cab) in the install
        /// directory. Called after the main form has closed.
        /// </summary>
        public static void InstallUpdate()
        {
            try
            {
                if (!Directory.Exists(HHSConsts.INSTALL_PATH))
                    return;
                foreach (string cab in Directory.GetFiles(HHSConsts.INSTALL_PATH, "*.cab"))
                {
                    frmCentral.ProcessInfo pi = new frmCentral.ProcessInfo();
                    ExceptionLoggingService.Instance.WriteLog(1, "InstallUpdate>" + cab);
                    CreateProcess("wceload.exe", "/noaskdest /noui \"" + cab + "\"", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "InstallUpdate>" + ex.Message);
            }
        }
        #endregion

        #region dialogs
        private static bool _simulatingDialog = false;

        /// <summary>
        /// True while a dialog shown by SimulateDialog is open.
        /// </summary>
        public static bool SimulatingDialog
        {
            get { return _simulatingDialog; }
        }

        public static DialogResult ShowMessageBox(string msg)
        {
            return ShowMessageBox(msg, "");
        }

        public static DialogResult ShowMessageBox(string msg, string caption)
        {
            ExceptionLoggingService.Instance.WriteLog(2, "ShowMessageBox>" + msg);
            return MessageBox.Show(msg, caption);
        }

        public static DialogResult ShowDialog(Form frm)
        {
            ExceptionLoggingService.Instance.BeginAction(3, "ShowDialog " + frm.GetType().Name);
            DialogResult res = DialogResult.None;
            try
            {
                res = frm.ShowDialog();
                // The host's modal loop makes the active form the owner of a dialog or message box
                // and leaves them undisposed; the finalizer thread would unlink them later and lay
                // out a collected owner, which ends the program. They are unlinked here.
                foreach (Form owned in frm.OwnedForms)
                    owned.Dispose();
                frm.Owner = null;
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction(3, "ShowDialog " + frm.GetType().Name + " " + res.ToString());
            }
            return res;
        }

        /// <summary>
        /// Shows dlg without a modal loop: the parent is disabled (and hidden with
        /// MITIGATION_HIDE_PARENT) until the dialog's close handler calls CloseSimulatedDialog.
        /// </summary>
        public static void SimulateDialog(Form parent, Form dlg)
        {
            ExceptionLoggingService.Instance.WriteLog(3, "SimulateDialog " + dlg.GetType().Name);
            _simulatingDialog = true;
            if (parent != null)
            {
                parent.Enabled = false;
                if (HHSConsts.MITIGATION_HIDE_PARENT)
                    parent.Hide();
            }
            dlg.Show();
            dlg.BringToFront();
        }

        public static void CloseSimulatedDialog(Form parent)
        {
            ExceptionLoggingService.Instance.WriteLog(3, "CloseSimulatedDialog");
            _simulatingDialog = false;
            if (parent != null && !parent.IsDisposed)
            {
                parent.Enabled = true;
                if (!parent.Visible)
                    parent.Show();
                parent.Activate();
            }
        }

        /// <summary>
        /// With EXTRA_FORM_MITIGATION a form that has already closed is disposed and dropped;
        /// otherwise the form is returned as it is.
        /// </summary>
        public static Form ExtraFormMitigation(Form frm)
        {
            if (HHSConsts.EXTRA_FORM_MITIGATION && frm != null && !frm.Visible)
            {
                frm.Dispose();
                return null;
            }
            return frm;
        }

        /// <summary>
        /// Enter moves on to the next control like Tab; Ctrl+V and Shift+Insert (paste) are
        /// swallowed.
        /// </summary>
        public static void SimulateTabPreventPaste(Form form, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                form.SelectNextControl(form.ActiveControl, !e.Shift, true, true, true);
                e.Handled = true;
            }
            else if ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The text the box will hold once the pressed key is applied to the current selection.
        /// </summary>
        public static string PreviewText(TextBox box, KeyPressEventArgs e)
        {
            string text = box.Text;
            int start = Math.Min(box.SelectionStart, text.Length);
            int length = Math.Min(box.SelectionLength, text.Length - start);
            if (e.KeyChar == '\b')
            {
                if (length > 0)
                    return text.Remove(start, length);
                return start > 0 ? text.Remove(start - 1, 1) : text;
            }
            if (char.IsControl(e.KeyChar))
                return text;
            return text.Remove(start, length).Insert(start, e.KeyChar.ToString());
        }

        public static string SiteMessage(string message, string location)
        {
            return string.IsNullOrEmpty(location) ? message : message + " " + location;
        }
        #endregion

        #region text wrapping
        /// <summary>
        /// Label line layout: each character takes CharWidth + CharSpacing dots of LineWidth;
        /// WordWrap breaks at spaces.
        /// </summary>
        public class PrintLabelWrap
        {
            public uint CharWidth;
            public uint CharSpacing;
            public int LineWidth;
            public bool WordWrap;

            public PrintLabelWrap(uint charWidth, uint charSpacing, int lineWidth, bool wordWrap)
            {
                CharWidth = charWidth;
                CharSpacing = charSpacing;
                LineWidth = lineWidth;
                WordWrap = wordWrap;
            }

            public int CharsPerLine
            {
                get { return Math.Max(1, LineWidth / (int)Math.Max(1, CharWidth + CharSpacing)); }
            }
        }

        public static List<string> WrapText(PrintLabelWrap plw, string text)
        {
            int perLine = plw.CharsPerLine;
            return WrapLines(text, delegate(string s) { return s.Length <= perLine; }, plw.WordWrap);
        }

        /// <summary>
        /// Splits text into the lines that fit the control's client width in its font.
        /// </summary>
        public static List<string> WrapText(Control ctl, string text)
        {
            int width = ctl.ClientSize.Width - 4;
            using (Graphics g = ctl.CreateGraphics())
            {
                Font font = ctl.Font;
                return WrapLines(text, delegate(string s) { return width <= 0 || g.MeasureString(s, font).Width <= width; }, true);
            }
        }

        private delegate bool FitsDelegate(string line);

        private static List<string> WrapLines(string text, FitsDelegate fits, bool wordWrap)
        {
            List<string> lines = new List<string>();
            if (text == null)
                text = "";
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string rest = paragraph;
                while (rest.Length > 0 && !fits(rest))
                {
                    int len = 1;
                    while (len < rest.Length && fits(rest.Substring(0, len + 1)))
                        len++;
                    int cut = len;
                    if (wordWrap)
                    {
                        int space = rest.LastIndexOf(' ', len);
                        if (space > 0)
                            cut = space;
                    }
                    lines.Add(rest.Substring(0, cut).TrimEnd());
                    rest = rest.Substring(cut).TrimStart();
                }
                lines.Add(rest);
            }
            return lines;
        }
        #endregion

        #region REST
        /// <summary>
        /// Fetches a JSON array into jparse: the pages StoreBuffer cached, then the tail that
        /// FinalizeBuffers returned. False when the transfer failed or was cancelled.
        /// </summary>
        private static bool FetchJson(string url, clsJsonParse jparse, int fieldCnt, string logSiteNo)
        {
            ExceptionLoggingService.Instance.WriteLog(2, "FetchJson>" + url);
            List<string> buffers = FileXferREST.Instance.FetchBufferedData(url, HHSConsts.userName, HHSConsts.pwd, jparse, logSiteNo);
            if (!WebRequestState.Continue)
            {
                jparse.CloseCache();
                return false;
            }
            foreach (string buffer in buffers)
                jparse.CacheBuffer(buffer);
            jparse.CacheBuffers(new List<string>(), fieldCnt, true);
            ExceptionLoggingService.Instance.WriteLog(2, "FetchJson<" + jparse.EntryCount + " entries");
            return true;
        }

        /// <summary>
        /// Fetches the sites the login may use into the main database: their count, or -1 when
        /// the fetch failed or was cancelled.
        /// </summary>
        public static int FetchSiteMappings(clsProgressBar pBar, string baseURL)
        {
            ExceptionLoggingService.Instance.BeginAction("FetchSiteMappings");
            int result = -1;
            try
            {
                FileXferREST.ProgressBar = pBar;
                DBInstance.ProgressBar = pBar;
                JsonSiteMappingModel mappings = new JsonSiteMappingModel();
                int fieldCnt = mappings.SetUpRawFieldList();
                if (FetchJson(baseURL + "SiteMappings", mappings, fieldCnt, ""))
                    result = DBInstance.MainDB.SaveSiteMappingData(mappings);
                else
                    mappings.CloseCache();
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("FetchSiteMappings " + result);
            }
            return result;
        }

        public static bool FetchItemGroups(int siteNo, clsProgressBar pBar, string baseURL)
        {
            ExceptionLoggingService.Instance.BeginAction("FetchItemGroups site=" + siteNo);
            bool bOk = false;
            try
            {
                FileXferREST.ProgressBar = pBar;
                DBInstance.ProgressBar = pBar;
                JsonItemGroups groups = new JsonItemGroups();
                int fieldCnt = groups.SetUpRawFieldList();
                if (FetchJson(baseURL + "ItemGroups/" + siteNo, groups, fieldCnt, siteNo.ToString()))
                {
                    bOk = DBInstance.SiteDB(siteNo).SaveItemGroupsData(groups);
                    groups.CloseCache();
                }
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("FetchItemGroups " + bOk);
            }
            return bOk;
        }

        /// <summary>
        /// Fetches and saves a site's inventory (by department range or item group), vendors,
        /// departments, sub-departments, expenses, item groups, redemptions and vendor items, then
        /// records the query. Stops at the first failure.
        /// </summary>
        public static bool FetchAndSaveSitesData(int siteNo, clsProgressBar pBar, bool useDeptRange, float startDept, float endDept,
                                                 string itemGroupID, string location, string baseURL)
        {
            ExceptionLoggingService.Instance.BeginAction("FetchAndSaveSitesData site=" + siteNo);
            bool bOk = false;
            try
            {
                FileXferREST.ProgressBar = pBar;
                DBInstance.ProgressBar = pBar;
                SQLCEHHSDBUtils siteDB = DBInstance.SiteDB(siteNo);
                string site = siteNo.ToString();
                string query = useDeptRange
                    ? "?startDept=" + startDept.ToString("0.00", CultureInfo.InvariantCulture) + "&endDept=" + endDept.ToString("0.00", CultureInfo.InvariantCulture)
                    : "?itemGroupId=" + Uri.EscapeDataString(itemGroupID == null ? "" : itemGroupID);

                JsonSiteInventory inventory = new JsonSiteInventory();
                if (!FetchJson(baseURL + "Inventory/" + site + query, inventory, inventory.SetUpRawFieldList(), site) || !siteDB.SaveSiteQueryData(inventory))
                    return false;
                JsonVendors vendors = new JsonVendors();
                if (!FetchJson(baseURL + "Vendors/" + site, vendors, vendors.SetUpRawFieldList(), site) || !siteDB.SaveVendorData(vendors))
                    return false;
                JsonDepartments depts = new JsonDepartments();
                if (!FetchJson(baseURL + "Departments/" + site, depts, depts.SetUpRawFieldList(), site) || !siteDB.SaveDepartmentsData(depts))
                    return false;
                JsonSubdepartments subdepts = new JsonSubdepartments();
                if (!FetchJson(baseURL + "Subdepartments/" + site, subdepts, subdepts.SetUpRawFieldList(), site) || !siteDB.SaveSubdepartmentsData(subdepts))
                    return false;
                JsonExpenses expenses = new JsonExpenses();
                if (!FetchJson(baseURL + "Expenses/" + site, expenses, expenses.SetUpRawFieldList(), site) || !siteDB.SaveExpensesData(expenses))
                    return false;
                JsonItemGroups groups = new JsonItemGroups();
                if (!FetchJson(baseURL + "ItemGroups/" + site, groups, groups.SetUpRawFieldList(), site) || !siteDB.SaveItemGroupsData(groups))
                    return false;
                JsonRedemptions redemptions = new JsonRedemptions();
                if (!FetchJson(baseURL + "Redemptions/" + site, redemptions, redemptions.SetUpRawFieldList(), site) || !siteDB.SaveRedemptionsData(redemptions))
                    return false;
                JsonVendorItems vendorItems = new JsonVendorItems();
                if (!FetchJson(baseURL + "VendorItems/" + site, vendorItems, vendorItems.SetUpRawFieldList(), site) || !siteDB.SaveVendorItemsData(vendorItems))
                    return false;

                SiteQueryInfo sqinfo = DBInstance.MainDB.GetSiteQueryInfo(siteNo);
                sqinfo.siteno_int = siteNo;
                if (useDeptRange)
                {
                    sqinfo.sDept_float = startDept;
                    sqinfo.eDept_float = endDept;
                }
                sqinfo.useItemGroupID_bool = !useDeptRange;
                sqinfo.ItemGroupID = useDeptRange ? "" : itemGroupID;
                DBInstance.MainDB.SaveSiteQueryInfo(sqinfo);
                bOk = true;
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("FetchAndSaveSitesData " + bOk);
            }
            return bOk;
        }

        /// <summary>
        /// Posts each work table of the site that has the given type as JSON and deletes it once
        /// the server took it. False at the first table the server did not take.
        /// </summary>
        public static bool PostScannedPackages(HHSConsts.RecordTypes recordType, int siteNo, clsProgressBar pBar)
        {
            ExceptionLoggingService.Instance.BeginAction("PostScannedPackages " + (recordType == HHSConsts.RecordTypes.Delivery ? "DSD" : "INV") + " site=" + siteNo);
            bool bOk = true;
            try
            {
                FileXferREST.ProgressBar = pBar;
                DBInstance.ProgressBar = pBar;
                string baseURL = ReadUrlFile(HHSConsts.URL_FILE, HHSConsts.BASE_REST_URL);
                string site = siteNo.ToString();
                foreach (WorkTableEntry entry in DBInstance.MainDB.GetWorkTableEntries(siteNo))
                {
                    if (entry.fileType != recordType)
                        continue;
                    SQLCEWorkTable workTable;
                    string url;
                    if (recordType == HHSConsts.RecordTypes.Delivery)
                    {
                        SQLCEDeliveryWorkTable deliveries = DBInstance.DeliveryWorkTable(entry.TableName, site);
                        List<Delivery> items = deliveries.GetDeliveryItems(true);
                        entry.recordCount = items.Count;
                        entry.jsonString = new JsonDelivery(items).JsonString();
                        workTable = deliveries;
                        url = baseURL + "Deliveries/" + site;
                    }
                    else
                    {
                        SQLCEInventoryWorkTable inventories = DBInstance.InventoryWorkTable(entry.TableName, site);
                        List<Inventory> items = inventories.GetInventoryItems();
                        entry.recordCount = items.Count;
                        entry.jsonString = new JsonInventory(items).JsonString();
                        workTable = inventories;
                        url = baseURL + "Inventories/" + site;
                    }
                    ExceptionLoggingService.Instance.WriteLog(2, "PostScannedPackages>" + entry.TableName + " records=" + entry.recordCount);
                    if (!FileXferREST.Instance.SendJsonData(url, HHSConsts.userName, HHSConsts.pwd, entry.jsonString))
                    {
                        bOk = false;
                        break;
                    }
                    workTable.DeleteWorkTable();
                }
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("PostScannedPackages " + bOk);
            }
            return bOk;
        }

        /// <summary>
        /// Asks the server which update files belong to the newest version; null when the
        /// request failed or was cancelled.
        /// </summary>
        public static UpdateFiles CheckForUpdate(clsProgressBar pBar, int major, int minor, int build, int revision)
        {
            ExceptionLoggingService.Instance.BeginAction("CheckForUpdate");
            UpdateFiles updateFiles = null;
            try
            {
                if (pBar != null)
                    FileXferREST.ProgressBar = pBar;
                string baseURL = ReadUrlFile(HHSConsts.URL_FILE, HHSConsts.BASE_REST_URL);
                JsonUpdateFileInfo info = new JsonUpdateFileInfo();
                int fieldCnt = info.SetUpRawFieldList();
                if (!FetchJson(baseURL + "Updates?version=" + major + "-" + minor + "-" + build + "-" + revision, info, fieldCnt, ""))
                    return null;
                updateFiles = new UpdateFiles();
                updateFiles.UpdateMessage = "";
                updateFiles.UpdateMessage2 = "";
                updateFiles.MenuMessage = "";
                updateFiles.State = UpdateState.UpToDate;
                updateFiles.UpdateFileList = new List<UpdateFileInfo>();
                // Reading the entries counts them on the bar, as the save methods do theirs.
                DBInstance.ProgressRecordCount(info.EntryCount, "items", "Reading...");
                for (int i = 0; i < info.EntryCount; i++)
                    updateFiles.UpdateFileList.Add(info.GetEntry(i, false));
                info.CloseCache();
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("CheckForUpdate " + (updateFiles == null ? "failed" : updateFiles.UpdateFileList.Count.ToString()));
            }
            return updateFiles;
        }

        /// <summary>
        /// Downloads the update files into the install directory: the bytes received, or -1 when
        /// a download failed or was cancelled.
        /// </summary>
        public static int FetchAndSaveBinaryFiles(List<UpdateFileInfo> files, clsProgressBar pBar, string baseURL)
        {
            ExceptionLoggingService.Instance.BeginAction("FetchAndSaveBinaryFiles");
            int received = 0;
            try
            {
                FileXferREST.ProgressBar = pBar;
                EnsureIXTALIAInstallDirectory();
                foreach (UpdateFileInfo file in files)
                {
                    string outPath = HHSConsts.INSTALL_PATH + file.FullFileName;
                    pBar.SetResponseInfo("Downloading " + file.FullFileName, "bytes", file.FileSize);
                    if (!FileXferREST.Instance.FetchBinaryFile(baseURL + "Updates/File?name=" + Uri.EscapeDataString(file.FullFileName),
                                                               HHSConsts.userName, HHSConsts.pwd, outPath))
                    {
                        received = -1;
                        break;
                    }
                    received += (int)new FileInfo(outPath).Length;
                }
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("FetchAndSaveBinaryFiles " + received);
            }
            return received;
        }
        #endregion
    }
}
