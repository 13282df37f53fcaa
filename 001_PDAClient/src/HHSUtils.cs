using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace PDAClient
{
    /// <summary>
    /// Storage, memory and file housekeeping, data locations and UPC rules shared by the forms and
    /// the database classes.
    /// </summary>
    public static class HHSUtils
    {
        /// <summary>
        /// Tolerance for comparing money and quantity values held as floating point.
        /// </summary>
        public const double EPSILON = 0.0001;

        /// <summary>
        /// Free storage kept in reserve on top of what an operation needs.
        /// </summary>
        public const ulong MINIMUM_FREE_STORAGE = 1024 * 1024;

        private static long RAMBaseline = 0;

        public static string GetDataPath()
        {
            return HHSUtils2.GetDataPath();
        }

        /// <summary>
        /// The location data had before it could be moved to the flash store.
        /// </summary>
        public static string GetOldDataPath()
        {
            return HHSConsts.DEFAULT_DATA_PATH;
        }

        /// <summary>
        /// Checks that the storage holding path (the data path when empty) has room for the
        /// larger of the two byte counts plus the reserve. Too little room is shown to the user
        /// and gives false.
        /// </summary>
        public static bool CheckStorageSpace(ulong storageNeeded, ulong memoryNeeded, string path)
        {
            if (string.IsNullOrEmpty(path))
                path = GetDataPath();
            try
            {
                ulong FreeBytesAvailable, TotalNumberOfBytes, TotalNumberOfFreeBytes;
                if (!HHSUtils2.GetDiskFreeSpaceEx(path, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
                    return true;
                ulong needed = Math.Max(storageNeeded, memoryNeeded) + MINIMUM_FREE_STORAGE;
                ExceptionLoggingService.Instance.WriteLog(4, "CheckStorageSpace>path='" + path + "' free=" + FreeBytesAvailable.ToString() + " needed=" + needed.ToString());
                if (FreeBytesAvailable < needed)
                {
                    HHSUtils2.ShowMessageBox("There is not enough storage space for this operation. " +
                        FormattedCount("{0:0} KB are needed, ", (long)(needed / 1024)) +
                        FormattedCount("{0:0} KB are free.", (long)(FreeBytesAvailable / 1024)) +
                        " Send or delete data, then try again.", IXTALIA.GetFormTitle("", "", ""));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "CheckStorageSpace>" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// A transaction keeps its rows twice until the commit, so it is only used when the data
        /// path has room for twice the rows (bytesPerEntry each) plus the reserve.
        /// </summary>
        public static bool RoomForTransaction(int entryCount, int bytesPerEntry)
        {
            try
            {
                ulong FreeBytesAvailable, TotalNumberOfBytes, TotalNumberOfFreeBytes;
                if (!HHSUtils2.GetDiskFreeSpaceEx(GetDataPath(), out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
                    return false;
                ulong needed = 2 * (ulong)Math.Max(entryCount, 0) * (ulong)Math.Max(bytesPerEntry, 0) + MINIMUM_FREE_STORAGE;
                return FreeBytesAvailable > needed;
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "RoomForTransaction>" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the temporary files that the database engine and the downloads leave in the
        /// data path. False when one of them could not be removed.
        /// </summary>
        public static bool RemoveTempFiles()
        {
            return HHSUtils2.RemoveTempFiles();
        }

        /// <summary>
        /// Deletes the JSON cache pages (jsoncache*.jso) a fetch leaves in the data path.
        /// </summary>
        public static void CleanupJsonFiles()
        {
            try
            {
                string path = GetDataPath();
                if (!Directory.Exists(path))
                    return;
                foreach (string file in Directory.GetFiles(path, "jsoncache*.jso"))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLoggingService.Instance.WriteLog(1, "CleanupJsonFiles>" + file + " " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "CleanupJsonFiles>" + ex.Message);
            }
        }

        /// <summary>
        /// Removes update packages (.cab) left in the install directory by an earlier download.
        /// </summary>
        public static void ClearSpaceForUpgrade()
        {
            try
            {
                if (!Directory.Exists(HHSConsts.INSTALL_PATH))
                    return;
                foreach (string file in Directory.GetFiles(HHSConsts.INSTALL_PATH, "*.cab"))
                {
                    File.Delete(file);
                    ExceptionLoggingService.Instance.WriteLog(2, "ClearSpaceForUpgrade>deleted " + file);
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "ClearSpaceForUpgrade>" + ex.Message);
            }
        }

        public static string FormattedCount(string format, long count)
        {
            return string.Format(format, count);
        }

        public static void SetRAMBaseline()
        {
            RAMBaseline = Process.GetCurrentProcess().WorkingSet64;
        }

        public static string ReportMemoryStatus()
        {
            Process process = Process.GetCurrentProcess();
            long workingSet = process.WorkingSet64;
            return "Memory: working set=" + (workingSet / 1024).ToString() + " KB"
                + " managed=" + (GC.GetTotalMemory(false) / 1024).ToString() + " KB"
                + (RAMBaseline > 0 ? " since baseline=" + ((workingSet - RAMBaseline) / 1024).ToString() + " KB" : "");
        }

        /// <summary>
        /// Restarts the program, the host's form of the device's warm boot.
        /// </summary>
        public static void WarmBoot()
        {
            ExceptionLoggingService.Instance.WriteLog(1, "WarmBoot");
            Application.Restart();
        }

        /// <summary>
        /// Expands a UPC-E code to the 11-digit UPC-A form the inventory holds (number system,
        /// manufacturer, product; no check digit). Six digits take number system 0, seven are
        /// number system plus code, eight also carry the check digit, which is dropped. Anything
        /// else is returned unchanged.
        /// </summary>
        public static string ConvertUPCEToUPCA(string upce)
        {
            if (string.IsNullOrEmpty(upce))
                return upce;
            string code = upce.Trim();
            foreach (char c in code)
            {
                if (c < '0' || c > '9')
                    return upce;
            }
            string numberSystem;
            switch (code.Length)
            {
                case 6:
                    numberSystem = "0";
                    break;
                case 7:
                case 8:
                    numberSystem = code.Substring(0, 1);
                    code = code.Substring(1, 6);
                    break;
                default:
                    return upce;
            }
            string converted;
            switch (code[5])
            {
                case '0':
                case '1':
                case '2':
                    converted = code.Substring(0, 2) + code.Substring(5, 1) + "0000" + code.Substring(2, 3);
                    break;
                case '3':
                    converted = code.Substring(0, 3) + "00000" + code.Substring(3, 2);
                    break;
                case '4':
                    converted = code.Substring(0, 4) + "00000" + code.Substring(4, 1);
                    break;
                default:
                    converted = code.Substring(0, 5) + "0000" + code.Substring(5, 1);
                    break;
            }
            return numberSystem + converted;
        }

        /// <summary>
        /// True when at least count characters of text are capitals or digits, which print wider
        /// than lower case.
        /// </summary>
        public static bool ContainsManyUpperCaseOrNumericChars(string text, int count)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            int found = 0;
            foreach (char c in text)
            {
                if (char.IsUpper(c) || char.IsDigit(c))
                {
                    if (++found >= count)
                        return true;
                }
            }
            return false;
        }
    }
}
