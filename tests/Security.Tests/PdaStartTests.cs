using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PDAClient;
using PDAClient.Models;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The program's start: MainApplication.Main with -d on an STA thread (under Xvfb), the main
    /// window with its menus and its title from the database, File -> Exit.
    /// </summary>
    public class PdaStartTests
    {
        [Fact]
        public void MainOpensCentralWithTitleFromDatabaseAndFileExitCloses()
        {
            string root = Path.Combine(Path.GetTempPath(), "pdastart-" + Guid.NewGuid().ToString("N"));
            // The program's folders and its one-copy lock live in the test's own directory.
            Environment.SetEnvironmentVariable("COREDLL_SESSION_DIR", Path.Combine(root, "session"));
            Directory.CreateDirectory(Path.Combine(root, "session"));
            Directory.CreateDirectory(HHSUtils2.FLASH_PATH);   // the handheld's flash store, which a device always has
            HHSConsts.INSTALL_PATH = Path.Combine(root, "IXTALIA") + "/";
            HHSConsts.DATA_PATH = Path.Combine(root, "My Documents") + "/";
            HHSUtils2.EnsureDataAndLogDirectories();
            // The serial number the title shows comes from the main database's user_site row.
            UserSite user = DBInstance.MainDB.GetUserSite();
            user.serial_no = "4711";
            DBInstance.MainDB.SaveUserSite(user);

            int rc = -1;
            Exception error = null;
            Thread main = new Thread(() =>
            {
                try
                {
                    rc = (int)typeof(frmCentral).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-d" } });
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            main.SetApartmentState(ApartmentState.STA);
            main.IsBackground = true;
            main.Start();

            // frmCentral's Load handler announces the form in HHSConsts.MainForm.
            DateTime deadline = DateTime.UtcNow.AddSeconds(60);
            while (HHSConsts.MainForm == null && main.IsAlive && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            frmCentral form = HHSConsts.MainForm;
            Assert.True(form != null, "frmCentral did not load: " + error);

            string title = null;
            string[] menus = null;
            form.Invoke((MethodInvoker)delegate
            {
                title = form.Text;
                menus = form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text.Replace("&", "")).ToArray();
                MenuItem file = form.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == "File");
                file.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == "Exit").PerformClick();
            });

            Assert.True(main.Join(TimeSpan.FromSeconds(30)), "File -> Exit did not end the program");
            Assert.Null(error);
            Assert.Equal(0, rc);
            Assert.Equal("IXTALIA HHS - 4711 {{LOCAL}}", title);
            Assert.Equal(new[] { "File", "Send", "Fetch", "Help" }, menus);
            Assert.True(form.IsDisposed);
        }
    }
}
