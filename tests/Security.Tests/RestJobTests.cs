using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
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
    /// The program's REST jobs (HHSUtils2 / FileXferREST) against the REST stand-in on 127.0.0.1,
    /// reported on a progress bar and message list the way frmCentral shows them (a form on its
    /// own UI thread, the job on the test's thread as on frmCentral's web thread). The jobs take
    /// the program's other HTTP path (HHSConsts.USE_MIVAZO = false, set here); the default path
    /// goes through the library's HTTPS client, whose licence check refuses.
    /// </summary>
    public class RestJobTests : IDisposable
    {
        readonly string root, serverDir, urlFile, baseURL;
        readonly RestServer server;
        readonly Thread ui;
        Form host;
        ListBox messages;
        clsProgressBar pBar;

        public RestJobTests()
        {
            root = Path.Combine(Path.GetTempPath(), "restjobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(HHSUtils2.FLASH_PATH);   // the handheld's flash store, where a dropped work table's database is compacted
            serverDir = Path.Combine(root, "server");
            server = new RestServer(0, serverDir);
            server.Start();
            baseURL = "http://127.0.0.1:" + server.Port + "/";
            // The program's own override of its base URL: the URL file beside its assembly.
            urlFile = Path.Combine(Path.GetDirectoryName(typeof(HHSUtils2).Assembly.Location), HHSConsts.URL_FILE);
            File.WriteAllText(urlFile, baseURL + "\n");
            HHSConsts.DATA_PATH = Path.Combine(root, "My Documents") + "/";
            HHSConsts.INSTALL_PATH = Path.Combine(root, "IXTALIA") + "/";
            HHSUtils2.EnsureDataAndLogDirectories();
            HHSConsts.userName = "v1001clerk";
            HHSConsts.pwd = "1234";
            HHSConsts.USE_MIVAZO = false;
            frmCentral.CancelWebOperationInProgress = false;

            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                host = new Form { Width = 240, Height = 320 };
                ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
                messages = new ListBox { Dock = DockStyle.Fill };
                host.Controls.Add(messages);
                host.Controls.Add(bar);
                pBar = new clsProgressBar(host, bar,
                    new clsProgressBar.ShowProgressBarCallback(show => bar.Visible = show),
                    new clsProgressBar.ProgressBarGetOrSetValueCallback((set, value) => { if (set) bar.Value = value; return bar.Value; }),
                    messages);
                host.Shown += (s, e) => shown.Set();
                Application.Run(host);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(30000), "the message list's form did not open");
            // as frmCentral does at the start of each web operation
            FileXferREST.ProgressBar = pBar;
            DBInstance.ProgressBar = pBar;
            DropWorkTables();
        }

        // Work tables left by an earlier test (their names are their creation second).
        static void DropWorkTables()
        {
            foreach (WorkTableEntry entry in DBInstance.MainDB.GetWorkTableEntries())
            {
                DBInstance.MainDB.DeleteWorkTable(entry);
                DBInstance.SiteDB(entry.siteNo).DeleteWorkTable(entry);
            }
        }

        public void Dispose()
        {
            DropWorkTables();
            DBInstance.ProgressBar = null;
            HHSConsts.USE_MIVAZO = true;
            File.Delete(urlFile);
            server.Dispose();
            host.Invoke(new MethodInvoker(host.Close));
            ui.Join(10000);
            try { Directory.Delete(serverDir, true); } catch (IOException) { }
            // The databases and the log stay where the first test of the process put them.
            if (Directory.GetFiles(root, "*.SDF", SearchOption.AllDirectories).Length == 0
                && Directory.GetFiles(root, "*.log", SearchOption.AllDirectories).Length == 0)
                try { Directory.Delete(root, true); } catch (IOException) { }
        }

        // The message list's text, its wrapped lines joined again.
        string Messages()
        {
            return (string)host.Invoke(new Func<string>(() => string.Join(" ", messages.Items.Cast<object>().Select(o => o.ToString().Trim()))));
        }

        static string[] Rows(SQLCEHHSDBUtils db, string sql)
        {
            return db.ExecuteQuery(sql).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)).ToArray();
        }

        string ServerFile(params string[] parts)
        {
            return Path.Combine(new[] { serverDir }.Concat(parts).ToArray());
        }

        [Fact]
        public void FetchSiteDataSavesMappingsItemGroupsAndTheSiteDataInTheDatabases()
        {
            Assert.Equal(2, HHSUtils2.FetchSiteMappings(pBar, baseURL));
            Assert.Equal("Harbor Road", DBInstance.MainDB.SiteName("2"));
            Assert.True(HHSUtils2.FetchItemGroups(1, pBar, baseURL));
            Assert.Equal(new[] { "", "101", "102" }, DBInstance.SiteDB(1).GetSortedItemGroups().Keys);

            // by department range 12.00 - 12.99: the water (two pack sizes) and the cola
            Assert.True(HHSUtils2.FetchAndSaveSitesData(1, pBar, true, 12.00f, 12.99f, "", "0101", baseURL), Messages());
            SQLCEHHSDBUtils site = DBInstance.SiteDB(1);
            Assert.Equal(new[] { "01234567890/1/0.99", "01234567890/24/21.99", "03600029145/1/1.25" }, Rows(site, "SELECT ID, pksize, UnitList FROM inventory ORDER BY ID, pksize"));
            Assert.Equal(new[] { 1, 24 }, site.GetSiteQueryItems("01234567890").Select(i => i.pksize));
            Assert.Equal(new[] { "V100", "V200", "V300" }, site.GetVendors().Select(v => v.vendor_id).OrderBy(v => v));
            Assert.Equal(new[] { 12, 14, 30 }, site.GetSortedDepartments().Keys);
            Assert.Equal(new[] { "Water", "Soda" }, site.GetDepartmentSubdepts("12").Select(s => s.name));
            Assert.Equal(new[] { 500 }, site.GetSortedExpenses().Keys);   // only the one used on items
            Assert.Equal(new[] { 1, 2 }, site.GetSortedRedemptions().Keys);
            Assert.Equal(24, site.FindVendorItem("SW-500", "V100").PackSize);
            SiteQueryInfo query = DBInstance.MainDB.GetSiteQueryInfo(1);
            Assert.False(query.useItemGroupID_bool);
            Assert.Equal(12.99f, query.eDept_float);

            // by item group: the group's items only, and the query remembers the group
            Assert.True(HHSUtils2.FetchAndSaveSitesData(1, pBar, false, 0, 0, "102", "0101", baseURL), Messages());
            Assert.Equal(new[] { "04900002891", "07800000340" }, Rows(site, "SELECT ID FROM inventory ORDER BY ID"));
            Assert.Equal("102", DBInstance.MainDB.GetSiteQueryInfo(1).ItemGroupID);
        }

        static Delivery DeliveryLine(SQLCEWorkTable table, string upc, string id, float qty)
        {
            Delivery d = new Delivery { line_id = table.NewLineID(), invoice_no = table.FilteredName(), upc_code = upc, description = "Spring Water 500ml", department = 12.01f,
                vendor_id = "V100", id = id, pack_size = 1, upc_pack_size_orig = 1, unit_cost = 0.45f, unit_list = 0.99f, unit_qty = qty,
                vendor_item = "", redemptionID = "", fileDate = table.FileDate() };
            return d;
        }

        [Fact]
        public void RefusedPostIsShownAndKeepsTheWorkTable()
        {
            HHSConsts.userName = "v3003night";   // may use site 2 only
            HHSConsts.pwd = "5678";
            SQLCEDeliveryWorkTable dsd = DBInstance.DeliveryWorkTable("B2002", true, "1");
            dsd.SaveDelivery(DeliveryLine(dsd, "01234567890", "01234567890", 2), false);

            Assert.False(HHSUtils2.PostScannedPackages(HHSConsts.RecordTypes.Delivery, 1, pBar));
            Assert.Contains("Error: 403 [The user may not use site 1.]", Messages());
            Assert.Contains(DBInstance.MainDB.GetWorkTableEntries(1), e => e.Name == "B2002");
            Assert.False(Directory.Exists(ServerFile("Deliveries")));
        }

        [Fact]
        public void CancelDuringADownloadStopsIt()
        {
            byte[] cab = new byte[300000];
            Directory.CreateDirectory(ServerFile("Updates", "2.0.0.0"));
            File.WriteAllBytes(ServerFile("Updates", "2.0.0.0", "PDAClient.cab"), cab);
            File.WriteAllText(ServerFile("pace.txt"), "60000");   // a slow line: five seconds for the file
            List<UpdateFileInfo> files = new List<UpdateFileInfo> { new UpdateFileInfo { FullFileName = "PDAClient.cab", FileSize = cab.Length, Version = "2.0.0.0" } };
            string outPath = HHSConsts.INSTALL_PATH + "PDAClient.cab";
            // frmCentral puts its status line in the message list before a transfer; progress is reported against it
            pBar.SetLongMessage("Downloading the update...", "msgDownload", true);

            int received = 0;
            Thread job = new Thread(() => received = HHSUtils2.FetchAndSaveBinaryFiles(files, pBar, baseURL));
            job.Start();
            DateTime deadline = DateTime.UtcNow.AddSeconds(20);
            while (!(File.Exists(outPath) && new FileInfo(outPath).Length > 0) && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            frmCentral.CancelWebOperationInProgress = true;   // what the Cancel button does
            Assert.True(job.Join(TimeSpan.FromSeconds(20)), "the download did not stop");

            Assert.Equal(-1, received);
            Assert.InRange(new FileInfo(outPath).Length, 1, cab.Length - 1);
        }

        [Fact]
        public void ServerErrorRepliesReachTheMessageList()
        {
            // A refused login: the server's message, and the login is marked for the credentials form.
            HHSConsts.pwd = "wrong";
            Assert.Equal(-1, HHSUtils2.FetchSiteMappings(pBar, baseURL));
            Assert.Contains("Error: 401 [Authorization has been denied for this request.]", Messages());
            Assert.True(frmCentral.LoginUnauthorized);

            // A busy server (503): shown on this path, and the person's next try goes through.
            HHSConsts.pwd = "1234";
            frmCentral.CancelWebOperationInProgress = false;
            File.WriteAllText(ServerFile("unavailable.txt"), "1");
            Assert.Equal(-1, HHSUtils2.FetchSiteMappings(pBar, baseURL));
            Assert.Contains("Error: 503 [The service is unavailable. Please try again later.]", Messages());
            frmCentral.CancelWebOperationInProgress = false;
            Assert.Equal(2, HHSUtils2.FetchSiteMappings(pBar, baseURL));
        }

        [Fact]
        public void DefaultPathShowsTheLicenceErrorAndFetchesNothing()
        {
            HHSConsts.USE_MIVAZO = true;
            Assert.Equal(-1, HHSUtils2.FetchSiteMappings(pBar, baseURL));
            Assert.Contains("The license key is not valid; the operation is refused", Messages());
            Assert.False(File.Exists(ServerFile("requests.log")));   // no request reached the server
        }
    }
}
