/*
 * Writes a leveled, indented, timestamped text log to a file in the log folder, keeping a bounded
 * number of earlier runs' logs. The first access to Instance builds the single object, whose
 * constructor rotates older OBNERIA*.log files through PurgeOldLogFiles and then starts an empty
 * OBNERIA0.log. Every line goes through WriteLog, which drops messages when logging is off or
 * their level exceeds HHSConsts.LOGLEVEL, and indents them by the depth set by paired BeginAction
 * and EndAction calls. LogSystemInfo writes a header of device and configuration facts once per
 * process, and Coverage logs each distinct message only the first time it is seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;

namespace PDAClient
{
    public class ExceptionLoggingService
    {
        private readonly string _logPath;
        /// <summary>
        /// Backing field for Instance; it stays null until the first access constructs the object.
        /// </summary>
        private static ExceptionLoggingService _instance;

        /// <summary>
        /// Log levels as callers name them; a line is written when its level is at most LOGLEVEL.
        /// </summary>
        public enum Severity { ERROR = 1, WARN = 2, INFO = 3, DEBUG = 4 };
        /// <summary>
        /// Another set of names on the same integer scale that WriteLog compares with
        /// HHSConsts.LOGLEVEL; Trivial and Trace both equal 4, so they are filtered alike.
        /// </summary>
        public enum SeverityType { Info = 2, Debug = 3, Trivial = 4, Trace = 4, Verbose = 5 };
        public static class SeverityNum
        {
            public const int MessageEntry = 3;
            public const int interfunctionData = 4;
        }
        public const int logevent_INFO = 3;
        public const int logevent_DEBUG = 4;

        /// <summary>
        /// The first read constructs the logger, which rotates old files and empties OBNERIA0.log;
        /// later reads return that same object.
        /// </summary>
        public static ExceptionLoggingService Instance
        {
            get
            {
                if (null == _instance)
                    _instance = new ExceptionLoggingService();

                return _instance;
            }
        }

        #region log all method calls - increase diagnostic capability
        /// <summary>
        /// Logged as-is at the end of LogSystemInfo when non-empty; WriteLog splits it at each
        /// newline, so every sentence lands on its own log line.
        /// </summary>
        private static string BuildChanges =   // Since high level changes occur in the middle of buildnum
   "OBNERIA-145. OBNERIA-149. OBNERIA-150. OBNERIA-152. OBNERIA-153. OBNERIA-155. OBNERIA-156. OBNERIA-162.\nAlternate mitigation for smaller dialogs. Except frmPickPackSize.\n" + 
   "OBNERIA-141. OBNERIA-142. OBNERIA-143.\n" +
   "Turned mitigation back on. Mitigate every other frmList display. Seems to work.\n" +
   "Turned off mitigation to see if it fixes frmList. It did but produced classic Send/Don't Send on frmEntry exit.\n" +
   "Changed back to disabling parent for simulations. Simulate frmList.\n" +
   "No simulation code for smaller dialgs: frmInv, frmInventory, frmPickPackSize, frmList.\n" +
   "Streamlined scanner code. No invokes.\n" +
   "Show frmEntry during constructor.\n" +
   "Added load events to frmInv, frmList and frmPickPackSize.\n" +
   "Logging to capture activities during frmInv load.\n" +
   "Prevented extra call to ProcessBarcode for pack size lost focus.\n" +
   "Reset scanner before calling main thread (instead of after).";
        #endregion

        #region ctor and log file open
        private ExceptionLoggingService()
        {
            // PurgeOldLogFiles must run first, since it moves the previous OBNERIA0.log aside and
            // returns the fixed file name that is appended to the folder here.
            _logPath = GetLogFolder() + PurgeOldLogFiles();
            _logPath = new Uri(_logPath).LocalPath;

            // Both branches leave an empty OBNERIA0.log, so each run starts a fresh file; the
            // delete matters when rotation could not rename the previous one.
            if (File.Exists(_logPath))
            {
                File.Delete(_logPath);
                using (FileStream fs = File.Create(_logPath)) { fs.Close(); }
            }
            else
                using (FileStream fs = File.Create(_logPath)) { fs.Close(); }
        }

        // once per process
        public void LogSystemInfo()
        {
            // A static flag makes repeat calls within the process return without writing.
            if (bSystemInfoLogged)
                return;

            int tmpInt;
            tmpInt = HHSUtils2.OSMajorVersion();
            string strOSVer = tmpInt.ToString();
            string strDevice;
            // Maps the OS major version to a fixed label; any version other than 5, 6 or 7 gets an
            // empty label.
            switch (tmpInt)
            {
                case 7:
                    strDevice = "(3200)";
                    break;
                case 6:
                    strDevice = "(3190)";
                    break;
                case 5:
                    strDevice = "(3090)";
                    break;
                default:
                    strDevice = "";
                    break;
            }
            string strDvc = strDevice;
            string strLogMsg = "OS major version=" + strOSVer + " " + strDvc;

            bSystemInfoLogged = true;            
            WriteLog(1, DateTime.Now.ToString());

            WriteLog(1, "Title=" + IXTALIA.GetFormTitle("", "", ""));
            WriteLog(1, "Version " + GetType().Assembly.GetName().Version + " created "
                + File.GetCreationTime(Assembly.GetExecutingAssembly().GetName().CodeBase).AddHours(7).ToString());
            WriteLog(1, strLogMsg);
            WriteLog(1, "Data location='" + HHSConsts.DATA_PATH + "'");
            // Warns only when the old data path differs from the current one and still holds data.
            if ( (HHSUtils.GetOldDataPath() != HHSUtils.GetDataPath()) &&
                (HHSUtils2.DirectoryDataBytes(HHSUtils.GetOldDataPath()) > 0) )
                WriteLog(1, "******OLD DATA PRESENT IN '" + HHSUtils.GetOldDataPath() + "'******");

            WriteLog(1, "FORM_MITIGATION=" + HHSConsts.FORM_MITIGATION.ToString());
            WriteLog(1, "MITIGATION_HIDE_PARENT=" + HHSConsts.MITIGATION_HIDE_PARENT.ToString());
            WriteLog(1, "MIVAZO_CONNECTIVITY_PATCH=" + HHSConsts.MIVAZO_CONNECTIVITY_PATCH.ToString());
            WriteLog(1, "Mode=" + HHSConsts.Mode);
            if (!string.IsNullOrEmpty(BuildChanges))
                WriteLog(1, BuildChanges);
        }

        /// <summary>
        /// Deletes all but the last LogGenerations files in CompareLogFileNames order, then renames
        /// the survivors so the last one becomes OBNERIA1.log. Example: 5 files with LogGenerations
        /// 3 deletes the first two and renames the rest to OBNERIA3, OBNERIA2 and OBNERIA1, which
        /// frees OBNERIA0.log for this run.
        /// </summary>
        private string PurgeOldLogFiles()
        {
            DirectoryInfo di = new DirectoryInfo(GetLogFolder());
            FileInfo[] fiList = di.GetFiles("OBNERIA*.log");
            Array.Sort(fiList, new CompareLogFileNames());
            // If there are no more files than LogGenerations, the bound is zero or negative and
            // nothing is deleted.
            for (int i = 0; i < fiList.Length - HHSConsts.LogGenerations; i++)
                fiList[i].Delete();
            // The start index can be negative when few files exist, hence the i >= 0 check; with 2
            // files and LogGenerations 3, i runs from -1 and the files at 0 and 1 become OBNERIA2
            // and OBNERIA1.
            for (int i = fiList.Length - HHSConsts.LogGenerations; i < fiList.Length; i++)
            {
                if (i >= 0)
                {
                    try
                    {
                        // A rename that throws is ignored, leaving that file under its old name to
                        // be sorted again on the next run.
                        fiList[i].MoveTo(GetLogFolder() + "\\OBNERIA" + (fiList.Length - i).ToString() + ".log"); // OBNERIA0.log is always the latest
                    }
                    catch (Exception)
                    {
                        // The file is locked or otherwise in work.
                    }
                }
            }
            return @"\OBNERIA0.log";
        }
        #endregion

        #region log text formatting or LOGLEVEL interpretation
        /// <summary>
        /// Only the keys matter; each message seen by Coverage is stored with the value 0 so it is
        /// logged once per process, at level 2.
        /// </summary>
        private Dictionary<string, int> _coverage = new Dictionary<string, int>();
        public void Coverage(string message)
        {
            if (!_coverage.ContainsKey(message))
            {
                WriteLog(2, "COVERAGE: " + message);
                _coverage.Add(message, 0);
            }
        }

        /// <summary>
        /// Used only to size the StringBuilder in WriteLog.
        /// </summary>
        static int LineTerminatorLen = Environment.NewLine.Length;
        static bool bSystemInfoLogged = false;
        /// <summary>
        /// Set when the type is initialized; WriteLog inserts a NEW DAY line at the first write
        /// after the date changes.
        /// </summary>
        static DateTime CurrentDate = DateTime.Today;

        /// <summary>
        /// Always writes at level 1 and deepens the indent; pair it with EndAction(string).
        /// </summary>
        public void BeginAction(string action)
        {
            WriteLog(1, action + ">>");
            IndentLevel++;
        }

        /// <summary>
        /// When filtered out, the indent is left alone, and EndAction with the same level is
        /// filtered by the same test, so the pair stays balanced.
        /// </summary>
        public void BeginAction(int logLevel, string action)
        {
            if (logLevel > HHSConsts.LOGLEVEL)
                return;
            WriteLog(logLevel, action + ">>");
            IndentLevel++;
        }

        public void EndAction(string action)
        {
            // Decrementing before writing aligns the closing line with its opening: Begin at depth
            // 0 writes "X>>" and moves to 1, End returns to 0 and writes "X<<" at 0.
            IndentLevel--;
            WriteLog(1, action + "<<");
        }

        public void EndAction(int logLevel, string action)
        {
            if (logLevel > HHSConsts.LOGLEVEL)
                return;
            IndentLevel--;
            WriteLog(logLevel, action + "<<");
        }

        private string errLogContents;
        private int IndentLevel;

        public void WriteLog(int loglevel, string message)
        {
            // Any failure here, including a null message or a locked file, silently drops the
            // line.
            try
            {
                if (!HHSConsts.Logging)
                    return;

                if (loglevel > HHSConsts.LOGLEVEL)
                    return;

                // Clamps the depth when more EndAction calls arrive than BeginAction calls.
                if (IndentLevel < 0)
                    IndentLevel = 0;

                bool FirstTimeDisplay = true;

                // fix up disparate line endings
                string normalized = message.Replace("\r\n", "\n").Replace("\r", "\n");

                // Lines will be split by NL characters
                var lines = normalized.Split('\n');  // look for actual control character

                // Capacity estimate only: the message length plus room for line terminators and
                // the indent.
                var sb = new StringBuilder(message.Length + lines.Length *
                    (LineTerminatorLen * 3) + 2 * IndentLevel);

                if (DateTime.Today != CurrentDate)
                {
                    CurrentDate = DateTime.Today;
                    sb.AppendLine("(NEW DAY " + CurrentDate.ToShortDateString() + ")");
                }

                // Two spaces per indent level, placed ahead of the timestamp.
                string ind = "".PadLeft(2 * IndentLevel);
                sb.Append(ind + DateTime.Now.ToString("HH:mm:ss") + ">");

                foreach (var line in lines)
                {
                    // Only the first line carries the timestamp; later lines of a multi-line
                    // message get just the indent, and only when the depth is above zero.
                    if (IndentLevel > 0 && !FirstTimeDisplay) sb.Append(ind);
                    sb.AppendLine(line);
                    FirstTimeDisplay = false;
                }
                // The file is opened and closed on every call, so each line is on disk as soon as
                // WriteLog returns.
                using (StreamWriter sw = File.AppendText(_logPath))
                {
                    sw.Write(sb.ToString());
                    sw.Flush();
                    sw.Close();                    
                }
                // Keeps the raw text of the last message actually written, which GetLogMsgs
                // returns; filtered messages leave it unchanged.
                errLogContents = message;
            }
            catch (Exception)
            {
                // some exception recording issue?  Need to get a hint of any multi-threading complaints it might be.
            }
        }

        public string GetLogMsgs()
        {
            return errLogContents;
        }

        #endregion

        #region supporting private methods
        /// <summary>
        /// Both the constructor and PurgeOldLogFiles build their paths on this folder.
        /// </summary>
        private string GetLogFolder()
        {
            return HHSUtils2.GetLogPath();
        }
        #endregion
    }
}
