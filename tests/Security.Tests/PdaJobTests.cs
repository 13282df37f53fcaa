using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PDAClient;
using PDAClient.Models;
using PDAClient.REST;
using StubServers;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The jobs of the main window as a person does them: the program is started by its Main (-d)
    /// on its own UI thread, a site's data is saved through the program's JSON parsing and
    /// SQLCEHHSDBUtils save methods from the JSON text below (as a fetch leaves it), then menus,
    /// keys and buttons drive frmCentral and the forms it opens; Fetch and Send reach the REST stand-in.
    /// </summary>
    public class PdaJobTests : IDisposable
    {
        const int Site = 7;
        // Site 1 (0101) is the REST stand-in's, fetched or sent to by the tests of those jobs.
        const string Sites = "[{\"site_no\":7,\"location_num\":\"0707\",\"site_name\":\"Test Market\"},{\"site_no\":1,\"location_num\":\"0101\",\"site_name\":\"Main Street Market\"}]";
        // UPCs as the inventory holds them: UPC-A without its check digit; the gum is UPC-E 04963406.
        const string Inventory = "[{\"ID\":\"01234567890\",\"pksize\":1,\"UPC\":\"01234567890\",\"upc_pack_size\":1,\"Description\":\"Spring Water\",\"UnitCost\":0.45,\"UnitList\":0.99,\"OpenQty\":48,\"dept\":12,\"subdept\":1,\"vendor_id\":\"V100\",\"vendor_item\":\"SW\",\"crv_id\":\"\"},"
            + "{\"ID\":\"01234567890\",\"pksize\":24,\"UPC\":\"01234567890\",\"upc_pack_size\":24,\"Description\":\"Spring Water 24pk\",\"UnitCost\":10.80,\"UnitList\":21.99,\"OpenQty\":2,\"dept\":12,\"subdept\":1,\"vendor_id\":\"V100\",\"vendor_item\":\"SW\",\"crv_id\":\"\"},"
            + "{\"ID\":\"03600029145\",\"pksize\":1,\"UPC\":\"03600029145\",\"upc_pack_size\":1,\"Description\":\"Cola Can\",\"UnitCost\":0.38,\"UnitList\":1.25,\"OpenQty\":96,\"dept\":12,\"subdept\":2,\"vendor_id\":\"V100\",\"vendor_item\":\"CL\",\"crv_id\":\"\"},"
            + "{\"ID\":\"04900000634\",\"pksize\":1,\"UPC\":\"04900000634\",\"upc_pack_size\":1,\"Description\":\"Gum Pack\",\"UnitCost\":0.50,\"UnitList\":1.00,\"OpenQty\":12,\"dept\":14,\"subdept\":1,\"vendor_id\":\"V300\",\"vendor_item\":\"GM\",\"crv_id\":\"\"}]";
        const string Vendors = "[{\"VendorId\":\"V100\",\"CompanyName\":\"Clearwater Beverage\"},{\"VendorId\":\"V300\",\"CompanyName\":\"Crunch Foods\"}]";
        const string Departments = "[{\"AccountId\":12,\"Name\":\"Beverages\"},{\"AccountId\":14,\"Name\":\"Snacks\"}]";
        const string Subdepartments = "[{\"Id\":1,\"AccountId\":12,\"Name\":\"Water\"},{\"Id\":2,\"AccountId\":12,\"Name\":\"Soda\"},{\"Id\":1,\"AccountId\":14,\"Name\":\"Candy\"}]";

        readonly Thread main;
        readonly frmCentral central;
        RestServer rest;
        string restDir, urlFile;

        public PdaJobTests()
        {
            string root = Path.Combine(Path.GetTempPath(), "pdajobs-" + Guid.NewGuid().ToString("N"));
            // The one-copy lock of this start lives in the test's own directory.
            Environment.SetEnvironmentVariable("COREDLL_SESSION_DIR", Path.Combine(root, "session"));
            Directory.CreateDirectory(Path.Combine(root, "session"));
            Directory.CreateDirectory(HHSUtils2.FLASH_PATH);   // the handheld's flash store, which a device always has
            // The database handle is the process's: its folder is set here only if no test did,
            // and the data path (where frmPickSite reads the files) is kept on the site database's folder.
            if (HHSConsts.DATA_PATH == HHSConsts.DEFAULT_DATA_PATH)
            {
                HHSConsts.INSTALL_PATH = Path.Combine(root, "IXTALIA") + "/";
                HHSConsts.DATA_PATH = Path.Combine(root, "My Documents") + "/";
            }
            HHSConsts.VERSION_TXT_PATH = HHSConsts.INSTALL_PATH + "version.txt";
            HHSConsts.AVAILABLE_TXT_PATH = HHSConsts.INSTALL_PATH + "available.txt";
            File.Delete(HHSConsts.VERSION_TXT_PATH);   // no update offered or downloaded to an earlier test
            File.Delete(HHSConsts.AVAILABLE_TXT_PATH);
            HHSUtils2.EnsureDataAndLogDirectories();
            string dataPath = Path.GetDirectoryName(DBInstance.SiteDB(Site).connectionString.Replace("Data Source='", "").TrimEnd('\'').Replace('\\', '/')) + "/";
            HHSConsts.DATA_PATH = dataPath;
            HHSUtils2.EnsureDataAndLogDirectories();
            foreach (WorkTableEntry entry in DBInstance.MainDB.GetWorkTableEntries())
            {
                DBInstance.MainDB.DeleteWorkTable(entry);
                DBInstance.SiteDB(entry.siteNo).DeleteWorkTable(entry);
            }
            // As a new process has them: no progress bar of an earlier start's window, and (after the
            // parsing below made reply states) the web layer's Continue flag not yet set.
            DBInstance.ProgressBar = null;
            FetchedSite();
            DBInstance.MainDB.SaveSetting("AllowNewItems", "Allow");

            HHSConsts.MainForm = null;
            WebRequestState.Continue = false;
            main = new Thread(() =>
            {
                // Mono posts every Windows Forms synchronization context's work to one control of
                // the process, made on the first UI thread; a start has it on its own UI thread,
                // as in a new process (else the web thread's transfers wait for a thread that has ended).
                Control poster = new Control();
                poster.CreateControl();
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, poster);
                typeof(frmCentral).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-d" } });
            });
            main.SetApartmentState(ApartmentState.STA);
            main.IsBackground = true;
            main.Start();
            for (int i = 0; i < 600 && HHSConsts.MainForm == null; i++)
                Thread.Sleep(100);
            central = HHSConsts.MainForm;
            Assert.NotNull(central);
            HHSConsts.DATA_PATH = dataPath;     // Main moves it to the flash folder when there is one
            Thread.Sleep(500);
        }

        public void Dispose()
        {
            // Dialogs a failed step left open are closed first, innermost first.
            for (int i = 0; i < 10 && central != null && !central.IsDisposed; i++)
            {
                Form top = On(() => Application.OpenForms.Cast<Form>().LastOrDefault());
                if (top == null)
                    break;
                if (top is Form && top.GetType().Name == "MessageBoxForm")
                    On(() => top.DialogResult = DialogResult.Cancel);
                central.BeginInvoke(new MethodInvoker(top.Close));
                Thread.Sleep(500);
                if (top == central)
                    break;
            }
            main.Join(30000);
            if (rest != null)
            {
                rest.Dispose();
                File.Delete(urlFile);
                HHSConsts.USE_MIVAZO = true;
            }
        }

        // The REST stand-in, the program pointed at it by its URL file, on the program's other
        // HTTP path (the default one is refused at the licence check).
        void StartRestServer()
        {
            restDir = Path.Combine(Path.GetTempPath(), "pdarest-" + Guid.NewGuid().ToString("N"));
            rest = new RestServer(0, restDir);
            rest.Start();
            urlFile = Path.Combine(Path.GetDirectoryName(typeof(HHSUtils2).Assembly.Location), HHSConsts.URL_FILE);
            File.WriteAllText(urlFile, "http://127.0.0.1:" + rest.Port + "/\n");
            HHSConsts.USE_MIVAZO = false;
        }

        string[] Messages() { return On(() => frmCentral.listboxMessage.Items.Cast<object>().Select(o => o.ToString().Trim()).ToArray()); }

        // Waits until the web operation a menu started (it is running once the menu handler
        // has run) has ended.
        void WaitForWebOperation()
        {
            for (int i = 0; i < 600 && frmCentral.WebOperationRunning; i++)
                Thread.Sleep(100);
            Thread.Sleep(500);
        }

        // What Fetch -> Site Data leaves behind: each reply parsed as FetchJson does it and saved.
        static void FetchedSite()
        {
            foreach (string other in DBInstance.MainDB.SiteNumberStrings(true))
                DBInstance.MainDB.SetSiteDataFetched(int.Parse(other), false);
            Parse(new JsonSiteMappingModel(), m => m.SetUpRawFieldList(), Sites, m => DBInstance.MainDB.SaveSiteMappingData(m) == 2);
            SQLCEHHSDBUtils db = DBInstance.SiteDB(Site);
            Parse(new JsonSiteInventory(), m => m.SetUpRawFieldList(), Inventory, db.SaveSiteQueryData);
            Parse(new JsonVendors(), m => m.SetUpRawFieldList(), Vendors, db.SaveVendorData);
            Parse(new JsonDepartments(), m => m.SetUpRawFieldList(), Departments, db.SaveDepartmentsData);
            Parse(new JsonSubdepartments(), m => m.SetUpRawFieldList(), Subdepartments, db.SaveSubdepartmentsData);
            SiteQueryInfo query = DBInstance.MainDB.GetSiteQueryInfo(Site);
            query.siteno_int = Site;
            DBInstance.MainDB.SaveSiteQueryInfo(query);
            DBInstance.MainDB.SetSiteDataFetched(Site, true);
            UserSite user = DBInstance.MainDB.GetUserSite();
            user.site_no_int = Site;
            DBInstance.MainDB.SaveUserSite(user);
            DBInstance.MainDB.SetCurrentSiteNumber(Site.ToString());
        }

        static void Parse<T>(T model, Func<T, int> fields, string json, Func<T, bool> save) where T : clsJsonParse
        {
            int fieldCount = fields(model);
            WebRequestStateJson reply = new WebRequestStateJson(json.Length * 4) { jparse = model };
            int n = Encoding.UTF8.GetBytes(json, 0, json.Length, reply.bufferData, 0);
            reply.StoreBuffer(n);
            foreach (string tail in reply.FinalizeBuffers())
                model.CacheBuffer(tail);
            model.CacheBuffers(new List<string>(), fieldCount, true);
            Assert.True(save(model));
        }

        #region driving the forms

        T On<T>(Func<T> f) { return (T)central.Invoke(f); }
        void On(Action a) { central.Invoke(a); }

        // Starts what a click starts without waiting for the dialog it opens.
        void Click(Control control)
        {
            control.BeginInvoke(new MethodInvoker(() => ((Button)control).PerformClick()));   // on the thread of the control's form
            Thread.Sleep(500);
        }

        void Menu(string top, string item)
        {
            central.BeginInvoke(new MethodInvoker(() => central.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == top)
                .MenuItems.Cast<MenuItem>().First(m => m.Text == item).PerformClick()));
            Thread.Sleep(500);
        }

        Form Wait(Func<Form, bool> which, string what)
        {
            for (int i = 0; i < 150; i++)
            {
                Form form = On(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && which(f)));
                if (form != null)
                {
                    Thread.Sleep(400);  // its Load and first timers
                    return form;
                }
                Thread.Sleep(100);
            }
            throw new Exception(what + " did not open; open: " + On(() => string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.Name + "/" + f.Text))));
        }

        T Wait<T>() where T : Form { return (T)Wait(f => f is T, typeof(T).Name); }

        // The text of the message box that opens, answered with the given button.
        string Answer(DialogResult answer)
        {
            Form box = Wait(f => f.GetType().Name == "MessageBoxForm", "a message box");
            string text = On(() => box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box) as string);
            On(() => { box.DialogResult = answer; box.Close(); });
            Thread.Sleep(300);
            return text;
        }

        static Control Field(Form form, string name)
        {
            return (Control)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        string Text(Form form, string name) { return On(() => Field(form, name).Text); }

        // Keys as the keyboard gives them, into the focused control (queued: a key may open a dialog).
        void Type(string keys)
        {
            foreach (char c in keys)
                central.BeginInvoke(new MethodInvoker(() => OpenNETCF.Win32.Core.SendKeyboardKey((byte)c)));
            Thread.Sleep(800);
        }

        void TypeInto(Form form, string name, string keys)
        {
            On(() => Field(form, name).Focus());
            Thread.Sleep(600);  // the field selects its text when it gets the focus
            Type(keys);
        }

        #endregion

        [Fact]
        public void NewDeliveryEntersFindsAndEditsLinesAndEditReopensIt()
        {
            Menu("File", "New Delivery");
            frmInv inv = Wait<frmInv>();
            On(() =>
            {
                inv.txtInvoice.Text = "INV100";
                inv.txtTotalAmt.Text = "25.00";
                inv.cboVendor.SelectedValue = "V100";
            });
            Assert.Equal(Site, On(() => inv.cboSite.SelectedValue));
            Click(Field(inv, "btnOk"));

            frmEntry entry = Wait<frmEntry>();
            TypeInto(entry, "txtUPC", "01234567890\r");
            Form packs = Wait<frmPickPackSize>();
            Assert.Equal(new[] { "1", "24" }, On(() => ((ListBox)Field(packs, "lstPackSize")).Items.Cast<object>().Select(o => o.ToString()).ToArray()));
            Type("24\r");
            Assert.Equal(new[] { "Spring Water 24pk", "10.8000", "21.99", "50.8867" },
                new[] { Text(entry, "txtDesc"), Text(entry, "txtCost"), Text(entry, "txtList"), Text(entry, "txtMgn") });
            Type("3\r");
            Click(Field(entry, "btnSave"));
            TypeInto(entry, "txtUPC", "03600029145\r");
            Type("2\r");
            Click(Field(entry, "btnSave"));
            Assert.Equal("33.16", Text(entry, "txtCurTot"));

            Click(Field(entry, "btnFind"));
            frmList list = Wait<frmList>();
            On(() => ((DataGrid)Field(list, "dtGridUPC")).CurrentRowIndex = 1);
            Click(Field(list, "btnEdit"));
            Assert.Equal(new[] { "03600029145", "2.00" }, new[] { Text(entry, "txtUPC"), Text(entry, "txtQty") });
            TypeInto(entry, "txtQty", "5\r");
            Click(Field(entry, "btnSave"));
            Assert.Equal(new[] { "34.30", "2" }, new[] { Text(entry, "txtCurTot"), Text(entry, "txtItemCount") });
            Click(Field(entry, "btnClose"));

            WorkTableEntry work = DBInstance.MainDB.GetWorkTableEntries().Single();
            Assert.Equal(new object[] { "INV100", HHSConsts.RecordTypes.Delivery, Site }, new object[] { work.Name, work.fileType, work.siteNo });
            DSDHeaderModel header = DBInstance.DeliveryWorkTable(work.TableName, Site.ToString()).GetDSDHeader();
            Assert.Equal(new[] { "25", "V100" }, new[] { header.vendorAmtString, header.vendorId });

            // Edit on the main window opens the delivery again with its count and amount.
            Assert.Equal(new[] { "DSD (0707) INV100" }, On(() => central.listboxWork.Items.Cast<object>().Select(o => o.ToString()).ToArray()));
            Click(Field(central, "btnEdit"));
            entry = Wait<frmEntry>();
            Assert.Equal(new[] { "2", "34.30", "25.00", "V100" },
                new[] { Text(entry, "txtItemCount"), Text(entry, "txtCurTot"), Text(entry, "txtInvTotal"), Text(entry, "txtVendor") });

            // A line the database fails to save (its table moved aside) is reported and stays on the form.
            TypeInto(entry, "txtUPC", "04900000634\r");
            Type("1\r");
            SiteSql("ALTER TABLE \"" + work.TableName + "\" RENAME TO aside");
            Click(Field(entry, "btnSave"));
            Answer(DialogResult.OK);
            SiteSql("ALTER TABLE aside RENAME TO \"" + work.TableName + "\"");
            Assert.Equal("04900000634", Text(entry, "txtUPC"));
        }

        static void SiteSql(string sql)
        {
            using (var db = new System.Data.SqlServerCe.SqlCeConnection(DBInstance.SiteDB(Site).connectionString))
            {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void NewInventoryCountsAnItemByItsUpcEAndRefusesAnUnknownOne()
        {
            Menu("File", "New Inventory");
            frmInventory inv = Wait<frmInventory>();
            On(() =>
            {
                Field(inv, "txtInv").Text = "COUNT1";
                ((CheckBox)Field(inv, "chkAllowNew")).Checked = false;
            });
            Click(Field(inv, "btnOk"));
            frmEntry entry = Wait<frmEntry>();

            TypeInto(entry, "txtUPC", "04963406\r");
            Assert.Equal("Gum Pack", Text(entry, "txtDesc"));
            Type("7\r");
            Click(Field(entry, "btnSave"));
            Assert.Equal(new[] { "3.50", "1" }, new[] { Text(entry, "txtCurTot"), Text(entry, "txtItemCount") });

            TypeInto(entry, "txtUPC", "99999999999\r");
            Assert.Equal("Item not found in fetched inventory and currently new items are not allowed.", Answer(DialogResult.OK));
            Assert.Equal("", Text(entry, "txtDesc"));
            Click(Field(entry, "btnClose"));

            WorkTableEntry work = DBInstance.MainDB.GetWorkTableEntries().Single();
            Assert.Equal(new object[] { "COUNT1", HHSConsts.RecordTypes.Inventory, 1 }, new object[] { work.Name, work.fileType, work.totalItems });
            Assert.Equal(new[] { "INV (0707) COUNT1" }, On(() => central.listboxWork.Items.Cast<object>().Select(o => o.ToString()).ToArray()));
        }

        [Fact]
        public void VerifyCodeShowsPriceCostAndMarginOfAUpc()
        {
            Menu("File", "Verify Code");
            frmVerify verify = Wait<frmVerify>();
            TypeInto(verify, "txtUPC", "01234567890\r");
            Form packs = Wait<frmPickPackSize>();
            Type("24\r");
            Assert.Equal(new[] { "Spring Water 24pk", "21.99", "24" }, new[] { Text(verify, "txtDesc"), Text(verify, "txtList"), Text(verify, "txtSize") });
            // the cost as the site inventory holds it, and the margin frmVerify computes from it
            TypeInto(verify, "txtUPC", "03600029145\r");
            Assert.Equal(new[] { "Cola Can", "0.380", "1.25", "69.6" }, new[] { Text(verify, "txtDesc"), Text(verify, "txtCost"), Text(verify, "txtList"), Text(verify, "txtMgn") });

            TypeInto(verify, "txtUPC", "99999999999\r");
            Assert.Equal(new[] { "ITEM NOT FOUND", "" }, new[] { Text(verify, "txtDesc"), Text(verify, "txtList") });
            Click(Field(verify, "btnClose"));
        }

        // The login (and for a fetch the department range) in frmCredentials, the site (if any)
        // typed into Site #, then its Fetch/Send button.
        void LogIn(string site, bool deptRange)
        {
            frmCredentials login = Wait<frmCredentials>();
            login.Invoke((MethodInvoker)(() =>
            {
                Field(login, "txtUserName").Text = "v1001clerk";
                Field(login, "txtPassword").Text = "1234";
                if (deptRange)
                {
                    ((RadioButton)Field(login, "optUseDeptRange")).Checked = true;
                    Field(login, "txtStartDept").Text = "12";
                    Field(login, "txtEndDept").Text = "12.99";
                }
            }));
            if (site != null)
                TypeInto(login, "cboSiteNumber", site);
            Click(Field(login, "cmdFetchSend"));
        }

        [Fact]
        public void FetchSiteDataLogsInAndSavesTheSiteTheFirstTimeAfterAStart()
        {
            StartRestServer();
            Menu("Fetch", "Site Data");
            LogIn("0101", true);
            WaitForWebOperation();

            Assert.DoesNotContain(Messages(), m => m.Contains("Cancelled."));
            Assert.Equal(new[] { "01234567890/1", "01234567890/24", "03600029145/1" }, DBInstance.SiteDB(1).ExecuteQuery("SELECT ID, pksize FROM inventory ORDER BY ID, pksize").Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + "/" + r[1]));
            Assert.True(DBInstance.MainDB.SiteHasInventory("1"));
        }

        [Fact]
        public void SendDeliveriesPostsTheDeliveriesTheFirstTimeAfterAStartAndDropsThem()
        {
            StartRestServer();
            SQLCEDeliveryWorkTable dsd = DBInstance.DeliveryWorkTable("A1001", true, "1");
            dsd.SaveDelivery(new Delivery { line_id = dsd.NewLineID(), invoice_no = dsd.FilteredName(), upc_code = "01234567890", description = "Spring Water 500ml", department = 12.01f,
                vendor_id = "V100", id = "01234567890", pack_size = 1, upc_pack_size_orig = 1, unit_cost = 0.45f, unit_list = 0.99f, unit_qty = 6,
                vendor_item = "", redemptionID = "", fileDate = dsd.FileDate() }, false);
            SQLCEInventoryWorkTable inv = DBInstance.InventoryWorkTable("C7", true, "1");
            inv.SaveInventory(new Inventory { line_id = inv.NewLineID(), ref_no = "C7", upc_code = "03600029145", description = "Cola 12oz Can", department = 12.02f,
                vendor_id = "V100", id = "03600029145", pack_size = 1, upc_pack_size_orig = 1, unit_cost = 0.38f, unit_list = 1.25f, unit_qty = 40,
                redemptionID = "", fileDate = inv.FileDate() }, false);

            Menu("Send", "Deliveries");
            LogIn("0101", false);
            WaitForWebOperation();

            Assert.Contains(Messages(), m => m.Contains("Upload for site complete."));
            string posted = File.ReadAllText(Path.Combine(restDir, "Deliveries", "1", "0001.json"));
            Assert.Contains("\"upc_code\":\"01234567890\"", posted);
            Assert.Contains("\"unit_qty\":6", posted);
            // the inventory waits for its own Send
            Assert.Equal(new[] { "C7" }, DBInstance.MainDB.GetWorkTableEntries(1).Select(e => e.Name));
            Assert.False(Directory.Exists(Path.Combine(restDir, "Inventories")));
        }

        [Fact]
        public void AfterAFetchTheUpdateCheckAsksWithTheProgramsVersionAndDownloadsTheNewerUpdate()
        {
            StartRestServer();
            byte[] cab = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();
            Directory.CreateDirectory(Path.Combine(restDir, "Updates", "1.6.0.0"));
            File.WriteAllBytes(Path.Combine(restDir, "Updates", "1.6.0.0", "PDAClient.cab"), cab);

            Menu("Fetch", "Site Data");
            LogIn("0101", true);
            Assert.Equal("Version 1.6.0.0 is available for download. Would you like to download it now?", Answer(DialogResult.Yes));
            Assert.Equal("Version 1.6.0.0 is available for installation. Would you like to install it now?", Answer(DialogResult.No));
            WaitForWebOperation();

            Assert.Contains("GET /Updates?version=1-5-2-3 ", File.ReadAllText(Path.Combine(restDir, "requests.log")));
            Assert.Equal(cab, File.ReadAllBytes(HHSConsts.INSTALL_PATH + "PDAClient.cab"));
            Assert.Equal(new[] { "• Update 1.6.0.0 downloaded.", "• 2 item group(s) downloaded.", "Status: Reading... 1/1 items 100.0%", "• List of 2 site name(s) fetched." }, Messages());
        }

        [Fact]
        public void DeleteFetchedDropsTheSiteOnlyAfterConfirmationAndTheMessageListSaysSo()
        {
            Assert.DoesNotContain(Messages(), m => m.Contains("No fetched inventory."));
            for (int i = 0; i < 2; i++)
            {
                Menu("File", "Delete Fetched");
                frmPickSite pick = Wait<frmPickSite>();
                Assert.StartsWith("S# 0707 - ", On(() => pick.lstPackSize.Items[0].ToString()));
                // Picking a site closes the list.
                central.BeginInvoke(new MethodInvoker(() => pick.lstPackSize.SelectedIndex = 0));
                Assert.Equal("Are you sure you want to delete site 0707's inventory from the HHS?", Answer(i == 0 ? DialogResult.No : DialogResult.Yes));
                Assert.Equal(i == 0, DBInstance.MainDB.SiteHasInventory(Site.ToString()));
            }
            Assert.Equal(0, DBInstance.SiteDB(Site).GetSiteQueryItems("01234567890").Count);
            string[] messages = Messages();
            Assert.Contains(messages, m => m.Contains("No fetched inventory."));
            Assert.Contains(messages, m => m.EndsWith("Site 0707's inventory deleted."));

            Menu("File", "New Delivery");
            Assert.Equal("A site inventory must be fetched before work can proceed.", Answer(DialogResult.OK));
        }

        [Fact]
        public void HhsSettingsSavesPrinterAndLabelTypeForThePrintingCode()
        {
            Menu("File", "HHS Settings");
            Form settings = Wait<PrinterPickerForm>();
            On(() =>
            {
                ListBox printers = (ListBox)Field(settings, "listBoxBeltPrinters");
                printers.SelectedIndex = printers.Items.IndexOf("Zebra QLn220");
                ((RadioButton)Field(settings, "radbtnGap")).Checked = true;
            });
            Click(Field(settings, "btnSaveSelectedVal"));
            Assert.Equal("Printer is now set to print gap type labels", Answer(DialogResult.OK));
            Assert.Equal(PrintUtils.BeltPrinterType.ZebraQLn220, PrintUtils.printerChoice);
            Assert.Equal("gap", DBInstance.MainDB.GetSetting("labelType"));

            Menu("File", "HHS Settings");
            settings = Wait<PrinterPickerForm>();
            Assert.Equal("Zebra QLn220", On(() => ((ListBox)Field(settings, "listBoxBeltPrinters")).Text));
            Assert.True(On(() => ((RadioButton)Field(settings, "radbtnGap")).Checked));
            Click(Field(settings, "btnCancel"));
            DBInstance.MainDB.SaveSetting("beltPrinter", "None");
            PrintUtils.SetCurrentPrinterEnumVal();
        }

        [Fact]
        public void DownloadUpdateWhenTheServerHasNoUpdateLeftEndsItsWebOperation()
        {
            StartRestServer();
            Directory.CreateDirectory(Path.Combine(restDir, "Updates", "1.6.0.0"));
            File.WriteAllBytes(Path.Combine(restDir, "Updates", "1.6.0.0", "PDAClient.cab"), new byte[100]);
            Menu("Fetch", "Site Data");
            LogIn("0101", true);
            Answer(DialogResult.No);
            WaitForWebOperation();
            Directory.Delete(Path.Combine(restDir, "Updates"), true);

            Menu("Fetch", "Download Update");
            LogIn(null, false);
            WaitForWebOperation();
            Assert.False(frmCentral.WebOperationRunning);
        }
    }
}
