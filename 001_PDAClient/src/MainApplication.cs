/*
 * Entry point for the handheld client. It stops a second copy from starting, picks the server mode
 * from the first command-line argument, prepares directories and logging, turns Wi-Fi off and runs
 * the main form until it closes. Each return yields 0, and bExitCalled is set once
 * Application.Exit has returned. The outer finally uses that flag with frmCentral.InstallingUpdate
 * to start an update install after the form loop ends. Exceptions other than thread aborts go to
 * IXTALIA.ExceptionHandler.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace PDAClient
{
    class MainApplication
    {
        /// <summary>
        /// These are native Windows CE functions from coredll.dll. SetLastError on CreateMutex lets
        /// Marshal.GetLastWin32Error read its error code afterwards.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateMutex(IntPtr Attr, bool Own, string Name);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool ReleaseMutex(IntPtr hMutex);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("coredll.dll")]
        public static extern int GetLastError();
        [DllImport("coredll.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("coredll.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        /// <summary>
        /// Win32 error code CreateMutex leaves when the named mutex already exists.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;
        private const int ERROR_INVALID_HANDLE = 6;
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        /// <summary>
        /// Read by the finally block in Main to decide whether an update may be installed.
        /// </summary>
        private static bool bExitCalled = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                frmCentral frmMain = null;
                try
                {
                    #region single instance checker

                    // The assembly name is used as the mutex name, so every running copy of the
                    // same program opens the same named mutex.
                    String myName = Assembly.GetExecutingAssembly().GetName().Name;
                    IntPtr mutex = CreateMutex(IntPtr.Zero, true, myName);
                    // ERROR_ALREADY_EXISTS here means another process had already created the
                    // mutex, so this copy brings that one forward and exits.
                    long rc = Marshal.GetLastWin32Error();
                    if (rc == ERROR_ALREADY_EXISTS)
                    {
                        ReleaseMutex(mutex);
                        // Looks up a window by this class name and, if one is found, brings it to
                        // the front before this copy quits.
                        IntPtr hWnd = FindWindow("#NETCF_AGL_BASE_", null);
                        if (hWnd.ToInt32() > 0)
                        {
                            SetForegroundWindow(hWnd);
                        }
                        Application.Exit();
                        bExitCalled = true;
                        return 0;
                    }

                    ReleaseMutex(mutex);

                    #endregion

                    #region set HHSConsts.Mode

                    DeviceInfo deviceInfo;
                    // With no arguments the client runs against production. A shortcut is expected
                    // to pass -d, -q or -p; any other first argument stops startup with a message.
                    if (args.Length == 0)
                    {
                        HHSConsts.BASE_REST_URL = HHSConsts.BASE_REST_URL_PRODUCTION;
                        HHSConsts.Mode = "";
                        HHSConsts.URL_FILE = HHSConsts.URL_FILE_PRODUCTION;
                        HHSConsts.MIVAZO_CONNECTIVITY_PATCH = false;
                    }
                    else
                    {
                        switch (args[0])
                        {
                            case @"-d":
                                HHSConsts.BASE_REST_URL = HHSConsts.BASE_REST_URL_LOCAL;
                                HHSConsts.Mode = "LOCAL";
                                HHSConsts.URL_FILE = HHSConsts.URL_FILE_LOCAL;
                                // The connectivity patch stays on only if it was already enabled
                                // and the OS major version is above 6. Production turns it off
                                // outright.
                                HHSConsts.MIVAZO_CONNECTIVITY_PATCH = HHSConsts.MIVAZO_CONNECTIVITY_PATCH &&
                                                             HHSUtils2.OSMajorVersion() > 6;
                                break;

                            case @"-q":
                                HHSConsts.BASE_REST_URL = HHSConsts.BASE_REST_URL_QA;
                                HHSConsts.Mode = "QA";
                                HHSConsts.URL_FILE = HHSConsts.URL_FILE_QA;
                                HHSConsts.MIVAZO_CONNECTIVITY_PATCH = HHSConsts.MIVAZO_CONNECTIVITY_PATCH &&
                                                             HHSUtils2.OSMajorVersion() > 6;
                                break;

                            case @"-p":
                                HHSConsts.BASE_REST_URL = HHSConsts.BASE_REST_URL_PRODUCTION;
                                HHSConsts.Mode = "";
                                HHSConsts.URL_FILE = HHSConsts.URL_FILE_PRODUCTION;
                                HHSConsts.MIVAZO_CONNECTIVITY_PATCH = false;
                                break;

                            default:
                                HHSUtils2.ShowMessageBox(
                                    "Shortcut not properly configured.", "Error");
                                Application.Exit();
                                bExitCalled = true;
                                return 0;
                        }
                    }

                    // LOCAL and QA raise LOGLEVEL to at least 4 but never lower a higher setting.
                    if (HHSConsts.Mode == "LOCAL")
                    {
                        if (HHSConsts.LOGLEVEL < 4)
                            HHSConsts.LOGLEVEL = 4;   // always verbose logging for local mode
                    }
                    else if (HHSConsts.Mode == "QA")
                    {
                        if (HHSConsts.LOGLEVEL < 4)
                            HHSConsts.LOGLEVEL = 4;   // always verbose logging for QA mode
                    }
                    #endregion

                    // The directories must exist before the first log write just below.
                    HHSUtils2.EnsureDataAndLogDirectories();

                    // above this there are no logs or exception reporting
                    ExceptionLoggingService.Instance.LogSystemInfo();

                    deviceInfo = DeviceInfo.GetInstance();

                    // turn off wifi
                    Wifi.DisableWifi();

                    frmMain = new frmCentral();
                    frmMain.Height = deviceInfo.GetScreenHeight();
                    // GetFormTitle reads the user site from the main database, so the database
                    // must be reachable at this point.
                    frmMain.Text = IXTALIA.GetFormTitle("IXTALIA HHS", "", "");
                    deviceInfo.Close();

                    // Blocks until the main form closes.
                    Application.Run(frmMain);
                    frmMain = null;
                    Application.Exit();
                    bExitCalled = true;
                    return 0;
                }
                catch (ThreadAbortException)
                {
                    frmMain = null;
                    try
                    {
                        Application.Exit();
                        bExitCalled = true;
                    }
                    catch
                    {
                        // ignore
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    // Startup and form-loop failures are reported and shown before exiting. A
                    // failing Application.Exit is ignored, so the method still returns.
                    IXTALIA.ExceptionHandler(ex, "Main");
                    frmMain = null;
                    try
                    {
                        Application.Exit();
                        bExitCalled = true;
                    }
                    catch
                    {
                        // ignore
                    }
                    return 0;
                }
            }
            finally
            {
                // The update installs only after a path that set bExitCalled, and only when the
                // form has flagged an update. The install therefore runs after the message loop
                // has finished.
                if (bExitCalled && frmCentral.InstallingUpdate)
                {
                    HHSUtils2.InstallUpdate();
                }
            }
        }
    }
}
