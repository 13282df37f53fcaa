using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PDAClient;
using PDAClient.Printing;
using StubServers;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The handheld's devices on their stand-ins: price labels on each printer the settings offer
    /// (read back from what the printer stand-ins keep), the Zebra settings command, Bluetooth
    /// discovery and pairing in frmBluetoothDiscovery, a scan reaching a form's lookup.
    /// </summary>
    public class DeviceJobTests
    {
        const long EpsonAddress = 0x0001B0A1B2C3, ZebraAddress = 0x00225883D4E5, OtherEpsonAddress = 0x0001B0F6E7D8;

        static readonly object setupLock = new object();

        // The program's folders and its main database in a temp directory (unless another test of
        // this run has already set them up: the database handle is the process's), the folders
        // made again if that test has removed them.
        static string TempDir(string name)
        {
            lock (setupLock)
            {
                // The check and the assignments below run under the lock, so tests running in
                // parallel redirect the paths only once per process and all share one root.
                if (HHSConsts.DATA_PATH == HHSConsts.DEFAULT_DATA_PATH)
                {
                    string root = Path.Combine(Path.GetTempPath(), "pdadevices-" + Guid.NewGuid().ToString("N"));
                    Environment.SetEnvironmentVariable("COREDLL_SESSION_DIR", Path.Combine(root, "session"));
                    Directory.CreateDirectory(Path.Combine(root, "session"));
                    HHSConsts.INSTALL_PATH = Path.Combine(root, "IXTALIA") + "/";
                    HHSConsts.DATA_PATH = Path.Combine(root, "My Documents") + "/";
                }
                HHSUtils2.EnsureDataAndLogDirectories();
            }
            // Each test gets its own folder, so printer and feed files of tests running in
            // parallel don't mix.
            string dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs a job of the program on its own thread, so that a message box it may open ends the
        // test (as a timeout) instead of blocking it.
        static void RunBounded(Action job, int seconds)
        {
            Exception error = null;
            // Exceptions are kept and asserted on the calling thread. An exception left unhandled
            // on a thread of its own would end the whole test process instead of failing this
            // test.
            Thread t = new Thread(() => { try { job(); } catch (Exception ex) { error = ex; } });
            // STA is needed for the forms and message boxes the job may open.
            t.SetApartmentState(ApartmentState.STA);
            // A background thread still stuck on a message box does not keep the test process
            // alive.
            t.IsBackground = true;
            t.Start();
            Assert.True(t.Join(TimeSpan.FromSeconds(seconds)), "the job did not end (a message box?)");
            Assert.Null(error);
        }

        static string WaitForFile(string file, string last)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            string text = "";
            while (DateTime.UtcNow < deadline)
            {
                // ISO-8859-1 maps each byte to exactly one char, so ESC/POS control bytes compare
                // as written in the expected strings.
                text = File.Exists(file) ? Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(file)) : "";
                if (text.EndsWith(last))
                    break;
                Thread.Sleep(100);
            }
            return text;
        }

        // Bluetooth printers in range: one printer stand-in each, listed for the Bluetooth stand-in.
        static PrinterServer[] BluetoothPrinters(string dir, params object[] addressAndName)
        {
            // The arguments come in address and name pairs. An odd last argument is dropped by the
            // integer division.
            PrinterServer[] printers = new PrinterServer[addressAndName.Length / 2];
            StringBuilder devices = new StringBuilder();
            for (int i = 0; i < printers.Length; i++)
            {
                printers[i] = new PrinterServer(0, Path.Combine(dir, "printer" + i + ".prn"));
                printers[i].Start();
                devices.AppendFormat("{0:X12} {1} {2}\n", addressAndName[2 * i], printers[i].Port, addressAndName[2 * i + 1]);
            }
            // Each call overwrites the list, so only this test's printers are in range.
            File.WriteAllText(Path.Combine(dir, "bth-devices"), devices.ToString());
            Environment.SetEnvironmentVariable("BTH_DEVICES", Path.Combine(dir, "bth-devices"));
            return printers;
        }

        // As HHS Settings saves them: the printer, the label type, the paired printer of that model.
        static void ChoosePrinter(string beltPrinter, string labelType, long address, string name)
        {
            DBInstance.MainDB.SaveSetting("beltPrinter", beltPrinter);
            DBInstance.MainDB.SaveSetting("labelType", labelType);
            string prefix = PrintUtils.ReturnBluetoothPrefix(PrintUtils.ReturnBeltPrinterType(beltPrinter));
            // An empty prefix means the printer type has no Bluetooth pairing to save.
            if (prefix != "")
                BluetoothUtils.SaveCurrentBluetoothSettings(new BluetoothPairingInfo { Address = address.ToString(), Name = name }, prefix);
            PrintUtils.SetCurrentPrinterEnumVal();
        }

        // As frmVerify's and frmEntry's Print do it.
        static void PrintLabel(string price, string description, string upc)
        {
            RunBounded(() => new PrintUtils.BeltPrinterFactory().NewBeltPrinter().PrintLabel(price, description, upc), 60);
        }

        [Fact]
        public void EpsonTMP60BluetoothLabelCarriesPriceDescriptionAndUpcaBarcode()
        {
            string dir = TempDir("epson");
            PrinterServer[] printers = BluetoothPrinters(dir, EpsonAddress, "EPSON TM-P60_A1B2C3");
            try
            {
                ChoosePrinter("Epson TM-P60 Bluetooth", "gap", EpsonAddress, "EPSON TM-P60_A1B2C3");
                PrintLabel("2.49", "Cola 12oz", "01234567890");

                // The barcode's trailing bytes end the Epson job.
                string printed = WaitForFile(Path.Combine(dir, "printer0.prn"), "\x1C(L\x02\x00\x42\x31");
                // ESC/POS: emulation, the price, the description, then an UPC-A barcode (GS k 65 11) of the 11 digits
                Assert.StartsWith("\x1B=\x02\x10\x14\x08\x01\x03\x14\x01\x06\x02\x08", printed);
                // ESC d 1 feeds one line after the price.
                Assert.Contains("2.49\x1B\x64\x01", printed);
                Assert.Contains("Cola 12oz", printed);
                Assert.Contains("\x1Dk\x41\x0B" + "01234567890\x1C(L", printed);
            }
            finally
            {
                foreach (PrinterServer p in printers) p.Dispose();
            }
        }

        // This thread's message loop as its SynchronizationContext, kept while the thread's forms
        // are made. Mono's WindowsFormsSynchronizationContext (which the forms install when let)
        // posts to the first UI thread of the process, which an earlier test's window may have ended.
        class ThreadContext : SynchronizationContext
        {
            /// <summary>
            /// The control's handle is made on the thread that constructs it, so Post and Send run
            /// their callbacks on that thread. Install therefore has to be called on the form's
            /// thread.
            /// </summary>
            readonly Control marshal = new Control();

            public ThreadContext() { marshal.CreateControl(); }

            public static void Install()
            {
                SynchronizationContext.SetSynchronizationContext(new ThreadContext());
                // Without this, the forms would replace the context set above. The setting is
                // process-wide, so each test that calls Install sets it back to true in its
                // finally.
                WindowsFormsSynchronizationContext.AutoInstall = false;
            }
            public override void Post(SendOrPostCallback d, object state) { marshal.BeginInvoke(d, state); }
            public override void Send(SendOrPostCallback d, object state) { marshal.Invoke(d, state); }
        }

        static T Field<T>(object form, string name)
        {
            // Private instance fields only. GetField returns null for a wrong name, so the call
            // throws.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void WaitOn(Form form, Func<bool> done, string what)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(30);
            bool ok = false;
            while (!ok && DateTime.UtcNow < deadline)
            {
                if (form.IsHandleCreated && !form.IsDisposed)
                    form.Invoke((MethodInvoker)delegate { ok = done(); });
                if (!ok)
                    Thread.Sleep(100);
            }
            Assert.True(ok, what);
        }

        // HHS Settings' discovery form for the chosen printer: Discover, then Pair on the entry at
        // pairIndex once discovery has ended with count entries; returns what it listed.
        static string[] DiscoverAndPair(string beltPrinter, int count, int pairIndex)
        {
            ChoosePrinter(beltPrinter, "bar", 0, "");
            frmBluetoothDiscovery form = null;
            Thread ui = new Thread(() => { form = new frmBluetoothDiscovery(); HHSUtils2.ShowDialog(form); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Up to 30 s (300 × 100 ms) for the form's handle.
            for (int i = 0; i < 300 && (form == null || !form.IsHandleCreated); i++)
                Thread.Sleep(100);
            Assert.NotNull(form);

            form.Invoke((MethodInvoker)delegate { Field<Button>(form, "cmdDiscover").PerformClick(); });
            // The Discover button showing again is taken as the end of discovery.
            WaitOn(form, () => Field<Button>(form, "cmdDiscover").Visible && form.listboxSerialNumbers.Items.Count == count, "discovery did not end with " + count + " printers");
            string[] found = null;
            form.Invoke((MethodInvoker)delegate
            {
                found = form.listboxSerialNumbers.Items.Cast<BluetoothPairingInfo>().Select(p => p.Display).ToArray();
                form.listboxSerialNumbers.SelectedIndex = pairIndex;
                Field<Button>(form, "cmdPair").PerformClick();
            });
            // Pair has to close the dialog, which ends the ui thread's ShowDialog.
            Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "Pair did not close the form");
            return found;
        }

        /// <summary>
        /// Epson TM-P60: Discover lists the TM-P60 printers in range (not the Zebra), Pair saves the
        /// chosen one, and the next label goes to it.
        /// </summary>
        [Fact]
        public void DiscoveryListsTMP60PrintersAndPairingSendsTheNextLabelToThePairedOne()
        {
            string dir = TempDir("discovery");
            PrinterServer[] printers = BluetoothPrinters(dir, EpsonAddress, "EPSON TM-P60_A1B2C3",
                ZebraAddress, "QLN200 XXQLJ123456", OtherEpsonAddress, "EPSON TM-P60_F6E7D8");
            try
            {
                // TM-P60 entries are listed by the part after the underscore. Index 1 is the
                // second Epson, which is printer2, since the Zebra at printer1 is left out.
                Assert.Equal(new[] { "A1B2C3", "F6E7D8" }, DiscoverAndPair("Epson TM-P60 Bluetooth", 2, 1));
                BluetoothPairingInfo paired = BluetoothUtils.GetCurrentBluetoothSettings(PrintUtils.EpsonP60Prefix);
                Assert.Equal(OtherEpsonAddress.ToString(), paired.Address);
                Assert.Equal("EPSON TM-P60_F6E7D8", paired.Name);

                PrintLabel("0.99", "Gum", "01234567890");
                Assert.Contains("Gum", WaitForFile(Path.Combine(dir, "printer2.prn"), "\x1C(L\x02\x00\x42\x31"));
                // Nothing was sent to the first Epson, so its file was never made.
                Assert.False(File.Exists(Path.Combine(dir, "printer0.prn")));
            }
            finally
            {
                foreach (PrinterServer p in printers) p.Dispose();
            }
        }

        /// <summary>
        /// Zebra QLn200 (offered in LOCAL mode): Discover lists the printers without the Epson ones,
        /// and the paired printer gets the CPCL label built from price, description and barcode.
        /// </summary>
        [Fact]
        public void ZebraQLn200DiscoveryLeavesOutEpsonAndThePairedPrinterGetsTheCpclLabel()
        {
            string dir = TempDir("qln200");
            PrinterServer[] printers = BluetoothPrinters(dir, EpsonAddress, "EPSON TM-P60_A1B2C3", ZebraAddress, "QLN200 XXQLJ123456");
            try
            {
                Assert.Equal(new[] { "QLN200 XXQLJ123456" }, DiscoverAndPair("Zebra QLn200 Bluetooth", 1, 0));
                PrintLabel("2.49", "Cola 12oz", "01234567890");

                // The check digit is added before the CPCL goes out. For 01234567890, the odd
                // places give 0+2+4+6+8+0=20, times 3 is 60. The even places give 1+3+5+7+9=25,
                // for a total of 85. The check digit is (10-5)%10=5, giving 012345678905.
                Assert.Equal("! 0 200 200 241 1\r\nRIGHT\r\nTEXT 4 3 0 0 2.49\r\nLEFT\r\nTEXT 5 0 0 90 Cola 12oz\r\n"
                    + "CENTER\r\nBARCODE-TEXT 0 2 5\r\nBARCODE UPCA 1 1 50 0 137 012345678905\r\nFORM\r\nPRINT\r\n",
                    WaitForFile(Path.Combine(dir, "printer1.prn"), "PRINT\r\n"));
                Assert.False(File.Exists(Path.Combine(dir, "printer0.prn")));
            }
            finally
            {
                foreach (PrinterServer p in printers) p.Dispose();
            }
        }

        /// <summary>
        /// A scan on the handheld's scanner (the stand-in's feed) reaches frmList's Find on an
        /// inventory work table through BarcodeScannerFacade and SymbolBarcodeScanner, as frmEntry
        /// opens it.
        /// </summary>
        [Fact]
        public void ScanFindsTheScannedUpcInFrmList()
        {
            string dir = TempDir("scan");
            string feed = Path.Combine(dir, "scanner.feed");
            File.WriteAllText(feed, "");
            Environment.SetEnvironmentVariable("SYMBOL_SCANNER_FEED", feed);
            // The time in the name gives each run its own work table in the shared database.
            SQLCEInventoryWorkTable table = DBInstance.InventoryWorkTable("SCAN" + DateTime.Now.ToString("HHmmssfff"), true, "101");
            table.SaveInventory(new PDAClient.Models.Inventory { line_id = table.NewLineID(), ref_no = "SCAN", upc_code = "01234567890", description = "Cola 12oz" }, false);
            table.SaveInventory(new PDAClient.Models.Inventory { line_id = table.NewLineID(), ref_no = "SCAN", upc_code = "04000000001", description = "Gum" }, false);

            frmList form = null;
            BarcodeScanner scanner = null;
            Thread ui = new Thread(() =>
            {
                // Installed before the scanner and the form are made on this thread.
                ThreadContext.Install();
                scanner = BarcodeScannerFacade.GetBarcodeScanner();
                form = new frmList(table, scanner);
                HHSUtils2.ShowDialog(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            try
            {
                for (int i = 0; i < 300 && (form == null || !form.IsHandleCreated); i++)
                    Thread.Sleep(100);
                Assert.NotNull(form);
                Assert.IsType<PDAClient.SymbolScanner.SymbolBarcodeScanner>(scanner);
                WaitOn(form, () => Field<Label>(form, "lblTitle").Text == "Scan Item to Find", "frmList did not load");

                // UPC-A with its check digit, which the program's scanner code drops (as the work table keeps UPCs)
                File.AppendAllText(feed, "UPCA|040000000013\n");
                string[] found = null;
                WaitOn(form, () =>
                {
                    DataView view = Field<DataGrid>(form, "dtGridUPC").DataSource as DataView;
                    found = view == null ? null : view.Cast<DataRowView>().Select(r => r["UPC"] + " " + r["Descrip"]).ToArray();
                    // found may be filled before Find has ended. The title changing to Items Found
                    // marks the end.
                    return found != null && Field<Label>(form, "lblTitle").Text == "Items Found";
                }, "the scan did not reach frmList's Find");
                Assert.Equal("04000000001", Field<TextBox>(form, "txtFindUPC").Text);
                Assert.Equal(new[] { "04000000001 Gum" }, found);
                form.Invoke((MethodInvoker)form.Close);
                Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "frmList did not close");
            }
            finally
            {
                // Only after a failure: closes the dialog so the background thread can end.
                // BeginInvoke keeps finally from blocking on a hung form.
                if (ui.IsAlive && form != null && form.IsHandleCreated)
                    form.BeginInvoke((MethodInvoker)form.Close);
                // Releases the facade's scanner before the next test opens one.
                BarcodeScannerFacade.CloseScanner();
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        const string Item = "[{\"ID\":\"07310000401\",\"pksize\":\"1\",\"UPC\":\"07310000401\",\"upc_pack_size\":\"1\","
            + "\"Description\":\"Sparkling Water 1L\",\"UnitCost\":\"0.80\",\"UnitList\":\"1.79\",\"OpenQty\":\"4\",\"dept\":\"5\","
            + "\"subdept\":\"1\",\"vendor_id\":\"V1\",\"crv_id\":\"\"}]";

        // A fetched site, its inventory and its department, saved as Fetch -> Site Data saves what
        // the server sends.
        static void FetchedSiteWithItem(int site, string json)
        {
            PDAClient.Models.JsonSiteMappingModel sites = new PDAClient.Models.JsonSiteMappingModel();
            // The field count is needed later by CacheBuffers.
            int fields = sites.SetUpRawFieldList();
            sites.CacheBuffer(sites.ReplaceRawFieldNames("[{\"site_no\":\"" + site + "\",\"location_num\":\"" + site + "\",\"site_name\":\"Devices\"}]"));
            sites.CacheBuffers(new System.Collections.Generic.List<string>(), fields, true);
            DBInstance.MainDB.SaveSiteMappingData(sites);
            PDAClient.Models.JsonSiteInventory items = new PDAClient.Models.JsonSiteInventory();
            fields = items.SetUpRawFieldList();
            items.CacheBuffer(items.ReplaceRawFieldNames(json));
            items.CacheBuffers(new System.Collections.Generic.List<string>(), fields, true);
            Assert.True(DBInstance.SiteDB(site).SaveSiteQueryData(items));
            PDAClient.Models.JsonDepartments departments = new PDAClient.Models.JsonDepartments();
            fields = departments.SetUpRawFieldList();
            departments.CacheBuffer(departments.ReplaceRawFieldNames("[{\"AccountId\":\"5\",\"Name\":\"Beverages\"}]"));
            departments.CacheBuffers(new System.Collections.Generic.List<string>(), fields, true);
            Assert.True(DBInstance.SiteDB(site).SaveDepartmentsData(departments));
            PDAClient.Models.SiteQueryInfo query = DBInstance.MainDB.GetSiteQueryInfo(site);
            // Points the site's query at the site just saved.
            query.siteno_int = site;
            DBInstance.MainDB.SaveSiteQueryInfo(query);
            DBInstance.MainDB.SetSiteDataFetched(site, true);
        }

        /// <summary>
        /// Verify Code: a scan reaches frmVerify's lookup in the site's inventory (through
        /// BarcodeScannerFacade and SymbolBarcodeScanner), and its Print button prints the looked-up
        /// price and description on the paired Zebra QLn200.
        /// </summary>
        [Fact]
        public void ScanInVerifyCodeLooksUpTheItemAndPrintPrintsItsLabel()
        {
            string dir = TempDir("verify");
            string feed = Path.Combine(dir, "scanner.feed");
            File.WriteAllText(feed, "");
            Environment.SetEnvironmentVariable("SYMBOL_SCANNER_FEED", feed);
            FetchedSiteWithItem(733, Item);
            PrinterServer[] printers = BluetoothPrinters(dir, ZebraAddress, "QLN200 XXQLJ123456");
            ChoosePrinter("Zebra QLn200 Bluetooth", "gap", ZebraAddress, "QLN200 XXQLJ123456");

            frmVerify form = null;
            Thread ui = new Thread(() =>
            {
                ThreadContext.Install();
                form = new frmVerify("733");
                HHSUtils2.ShowDialog(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            try
            {
                for (int i = 0; i < 300 && (form == null || !form.IsHandleCreated); i++)
                    Thread.Sleep(100);
                Assert.NotNull(form);
                WaitOn(form, () => form.Visible, "frmVerify did not show");

                File.AppendAllText(feed, "UPCA|073100004018\n");
                string[] shown = null;
                WaitOn(form, () =>
                {
                    shown = new[] { form.txtUPC.Text, Field<TextBox>(form, "txtDesc").Text, Field<TextBox>(form, "txtList").Text };
                    // A description showing marks the end of the lookup.
                    return shown[1] != "";
                }, "the scan did not reach frmVerify's lookup");
                // The scanned check digit is dropped again, and the price shown is the item's
                // UnitList.
                Assert.Equal(new[] { "07310000401", "Sparkling Water 1L", "1.79" }, shown);

                // BeginInvoke, not Invoke: Print runs on the form's thread and may block there.
                // The test thread has to stay free to read the printer file.
                form.BeginInvoke((MethodInvoker)delegate { Field<Button>(form, "btnPrint").PerformClick(); });
                Assert.Equal("! 0 200 200 241 1\r\nRIGHT\r\nTEXT 4 3 0 0 1.79\r\nLEFT\r\nTEXT 5 0 0 90 Sparkling Water 1L\r\n"
                    + "CENTER\r\nBARCODE-TEXT 0 2 5\r\nBARCODE UPCA 1 1 50 0 137 073100004018\r\nFORM\r\nPRINT\r\n",
                    WaitForFile(Path.Combine(dir, "printer0.prn"), "PRINT\r\n"));
                form.BeginInvoke((MethodInvoker)form.Close);
                Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "frmVerify did not close");
            }
            finally
            {
                if (ui.IsAlive && form != null && form.IsHandleCreated)
                    form.BeginInvoke((MethodInvoker)form.Close);
                BarcodeScannerFacade.CloseScanner();
                WindowsFormsSynchronizationContext.AutoInstall = true;
                foreach (PrinterServer p in printers) p.Dispose();
            }
        }

        /// <summary>
        /// New Inventory's entry screen: a scan reaches frmEntry's lookup, and Print saves the line
        /// with its quantity and prints the item's label on the paired Epson TM-P60.
        /// </summary>
        [Fact]
        public void ScanInFrmEntryThenPrintSavesTheLineAndPrintsItsLabel()
        {
            string dir = TempDir("entry");
            string feed = Path.Combine(dir, "scanner.feed");
            File.WriteAllText(feed, "");
            Environment.SetEnvironmentVariable("SYMBOL_SCANNER_FEED", feed);
            FetchedSiteWithItem(733, Item);
            // The time in the count name gives each run its own work table.
            string count = "C" + DateTime.Now.ToString("HHmmssfff");
            SQLCEInventoryWorkTable table = DBInstance.InventoryWorkTable(count, true, "733");
            PrinterServer[] printers = BluetoothPrinters(dir, EpsonAddress, "EPSON TM-P60_A1B2C3");
            ChoosePrinter("Epson TM-P60 Bluetooth", "gap", EpsonAddress, "EPSON TM-P60_A1B2C3");

            frmEntry form = null;
            Thread ui = new Thread(() =>
            {
                ThreadContext.Install();
                form = new frmEntry(null, "733", count, "0", "", PDAClient.Models.DSDHeaderModel.ChangeListTypes.None,
                    PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.None, HHSConsts.RecordTypes.Inventory, 0, 1, 1);
                HHSUtils2.ShowDialog(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            try
            {
                for (int i = 0; i < 300 && (form == null || !form.IsHandleCreated); i++)
                    Thread.Sleep(100);
                Assert.NotNull(form);
                WaitOn(form, () => form.Visible, "frmEntry did not show");

                File.AppendAllText(feed, "UPCA|073100004018\n");
                WaitOn(form, () => Field<TextBox>(form, "txtDesc").Text == "Sparkling Water 1L", "the scan did not reach frmEntry's lookup");
                form.BeginInvoke((MethodInvoker)delegate
                {
                    // The quantity is set before Print, which saves the line with it.
                    Field<TextBox>(form, "txtQty").Text = "3";
                    Field<Button>(form, "btnPrint").PerformClick();
                });

                string printed = WaitForFile(Path.Combine(dir, "printer0.prn"), "\x1C(L\x02\x00\x42\x31");
                Assert.Contains("1.79\x1B\x64\x01", printed);
                Assert.Contains("Sparkling Water 1L", printed);
                Assert.Contains("\x1Dk\x41\x0B" + "07310000401\x1C(L", printed);
                // Single also asserts that exactly one line was saved.
                DataRow line = table.GetInventoryView().Tables[0].Rows.Cast<DataRow>().Single();
                Assert.Equal("07310000401", line["UPC"]);
                Assert.Equal(3.0, Convert.ToDouble(line["Qty"]));
                form.BeginInvoke((MethodInvoker)form.Close);
                Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "frmEntry did not close");
            }
            finally
            {
                if (ui.IsAlive && form != null && form.IsHandleCreated)
                    form.BeginInvoke((MethodInvoker)form.Close);
                BarcodeScannerFacade.CloseScanner();
                WindowsFormsSynchronizationContext.AutoInstall = true;
                foreach (PrinterServer p in printers) p.Dispose();
            }
        }

        /// <summary>
        /// The serial Zebra QLn220 label and the settings command (PrintUtils.SendCommandToPrinter,
        /// as HHS Settings sends the label type) on COM1, a pty of socat's that keeps the bytes.
        /// Mono's SerialPort needs the modem lines of the pty kept by stubs/ttysignals.c, which is
        /// preloaded, so the printing runs in a child run of this test.
        /// </summary>
        [Fact]
        public void ZebraQLn220SerialLabelAndSettingsCommandReachThePort()
        {
            // The same test runs twice. With DEVICEJOB_SERIAL_DIR set, it is the child run and
            // prints. Without it, it is the parent, which starts socat and the child. The return
            // below keeps the child from starting a child of its own.
            string child = Environment.GetEnvironmentVariable("DEVICEJOB_SERIAL_DIR");
            if (!string.IsNullOrEmpty(child))
            {
                TempDir("serial");
                // The child is a new process, so TempDir sets up its own folders and database.
                Directory.SetCurrentDirectory(child);    // COM1 is opened where the program runs
                ChoosePrinter("Zebra QLn220", "bar", 0, "");
                PrintLabel("10.00", "Sparkling Water", "4006381333");
                bool sent = false;
                RunBounded(() => sent = PrintUtils.SendCommandToPrinter("! U1 setvar \"media.sense_mode\" \"bar\"\r\n"), 30);
                Assert.True(sent);
                return;
            }

            string dir = TempDir("serial");
            string file = Path.Combine(dir, "COM1.out");
            string testDll = typeof(DeviceJobTests).Assembly.Location;
            string runner = Environment.GetCommandLineArgs().FirstOrDefault(a => a.EndsWith("xunit.console.exe"))
                ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe");
            // -u copies one way, from the pty to the file. raw and echo=0 keep the bytes
            // unchanged. Running in dir makes the COM1 link appear where the child opens it.
            using (Process socat = Process.Start(new ProcessStartInfo("socat", "-u PTY,link=COM1,raw,echo=0 OPEN:COM1.out,creat,append")
                { WorkingDirectory = dir, UseShellExecute = false }))
            {
                try
                {
                    // Waits up to 5 s (50 × 100 ms) for socat to create the COM1 link.
                    for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "COM1")); i++)
                        Thread.Sleep(100);
                    // -method limits the child to this one test.
                    ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + runner + "\" \"" + testDll + "\" -method "
                        + typeof(DeviceJobTests).FullName + "." + nameof(ZebraQLn220SerialLabelAndSettingsCommandReachThePort))
                        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                    psi.EnvironmentVariables["DEVICEJOB_SERIAL_DIR"] = dir;
                    // The preloaded library is expected next to the test assembly.
                    psi.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Path.GetDirectoryName(testDll), "libttysignals.so");
                    using (Process run = Process.Start(psi))
                    {
                        StringBuilder output = new StringBuilder();
                        // The handlers run on other threads, hence the lock. The output becomes
                        // the failure message.
                        run.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                        run.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                        run.BeginOutputReadLine();
                        run.BeginErrorReadLine();
                        // Two minutes at most. A hung child is killed, so the assertion fails
                        // instead of waiting.
                        bool ended = run.WaitForExit(120000);
                        if (!ended)
                            run.Kill();
                        lock (output)
                            Assert.True(ended && run.ExitCode == 0, output.ToString());
                    }
                    // A 10-digit code goes out as BARCODE 128 rather than UPCA, with one digit
                    // more than was printed. The settings command follows the label in the same
                    // byte stream, in the order sent.
                    Assert.Equal("! 0 200 200 241 1\r\nRIGHT\r\nTEXT 4 3 0 0 10.00\r\nLEFT\r\nTEXT 5 0 0 90 Sparkling Water\r\n"
                        + "CENTER\r\nBARCODE-TEXT 0 2 5\r\nBARCODE 128 1 1 50 0 137 40063813339\r\nFORM\r\nPRINT\r\n"
                        + "! U1 setvar \"media.sense_mode\" \"bar\"\r\n",
                        WaitForFile(file, "\"bar\"\r\n"));
                }
                finally
                {
                    // socat keeps running on the pty until killed.
                    if (!socat.HasExited)
                        socat.Kill();
                }
            }
        }

        /// <summary>
        /// HHS Settings: the Epson takes bar labels only, and the Bluetooth Zebra picked after it
        /// offers plain ("gap") labels again.
        /// </summary>
        [Fact]
        public void HhsSettingsOffersGapLabelsAgainForTheBluetoothZebraAfterTheEpson()
        {
            // Only the database and folders are needed here; the folder made for the test is not
            // used.
            TempDir("settings");
            using (PrinterPickerForm form = new PrinterPickerForm())
            {
                ListBox printers = Field<ListBox>(form, "listBoxBeltPrinters");
                // The list is filled directly, in the order the indexes below select.
                printers.Items.AddRange(new object[] { "Epson TM-P60 Bluetooth", "Zebra QLn200 Bluetooth" });
                printers.SelectedIndex = 0;
                Assert.False(Field<RadioButton>(form, "radbtnGap").Enabled);
                printers.SelectedIndex = 1;
                Assert.True(Field<RadioButton>(form, "radbtnGap").Enabled);
            }
        }
    }
}
