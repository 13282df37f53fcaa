/*
 * Central error reporting and window-title helpers shared by the client. ExceptionHandler logs an
 * exception in stages and folds SQL CE error details into both a log text and a user message. It
 * then records the exception through SQLCEHHSDBUtils.ReportException and shows a blocking message
 * box; if any of that throws, a shorter box is shown instead. The title builders read the serial
 * number from the main database's user site when none is passed, so they need DBInstance.MainDB to
 * be usable.
 */
using System;
using System.Data.SqlServerCe;

namespace PDAClient
{
    public class IXTALIA
    {
        private static string sUpgradePath = @"\application\IXTALIA\";
        private static string sBackupPath = @"\application\IXTALIA\Backup\";

        /// <summary>
        /// Both path properties are backed by static fields, so a value set here is seen by every
        /// later reader in the process.
        /// </summary>
        public static string UpgradePath
        {
            get { return sUpgradePath; }
            set { sUpgradePath = value; }
        }

        public static string BackupPath
        {
            get { return sBackupPath; }
            set { sBackupPath = value; }
        }

        /// <summary>
        /// A null ex is logged at Error level and then ignored. Otherwise the steps run in this
        /// order: verbose logging, then reporting to the database, then the message box, which
        /// blocks until dismissed.
        /// </summary>
        public static void ExceptionHandler(Exception ex, string location)
        {
            try
            {
                #region ExceptionHandler()
                // IXTALIA module for exeption handling and logging the error
                ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Error, "ExceptionHandler>" + location + " " + (ex == null ? "null exception" : String.IsNullOrEmpty(ex.Message) ? "empty message" : ex.Message));
                if (ex == null)
                {
                    return;
                }
                string strInnerException = ex.InnerException != null ? "\nInner exception: " + ex.InnerException : "";

                string errorLogMsg = "";        // put sqlmsg and sqlerror here
                string serrorMsg = "";          // put sqlerror message here
                string strMsg = String.IsNullOrEmpty(ex.Message) ? "" : "\n" + ex.Message;         // exception message
                SqlCeException sqlEx;
                bool defMsg = false;

                ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Verbose, "ExceptionHandler msg=>'" + strMsg + "'");
                ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Verbose, "ExceptionHandler innerex=>'" + strInnerException + "'");

                if (ex is SqlCeException)           // check for SQL Error
                {
                    sqlEx = (SqlCeException)ex;
                    // Each SqlCeError message goes unchanged into serrorMsg for the log.
                    // errorLogMsg is cut at its first '[' after each append, so a message 'Table
                    // missing [ x ]' leaves only 'Table missing ' in the user text. i is never 0
                    // here because the text always starts with the header.
                    if (sqlEx.Errors != null && sqlEx.Errors.Count > 0)
                    {
                        serrorMsg = "\nSql errors:";
                        errorLogMsg = "\nDatabase error:";

                        foreach (SqlCeError sqle in sqlEx.Errors)
                        {
                            errorLogMsg += "\n" + sqle.Message;       // skip the SQLCE stuff for user message
                            serrorMsg += "\n" + sqle.Message;       // just put original error details into the sqlerror messages
                            int i = errorLogMsg.IndexOf("[");                 // remove SQLCE library cruft from user message
                            if (i > 0)
                                errorLogMsg = errorLogMsg.Substring(0, i);
                        }
                    }
                }

                // When the exception has no message of its own, the trimmed SQL text becomes the
                // message. defMsg then drops the 'Error: ' prefix, because that text already opens
                // with the 'Database error:' header.
                if (String.IsNullOrEmpty(strMsg) && !String.IsNullOrEmpty(errorLogMsg))
                {
                    defMsg = true;
                    strMsg = errorLogMsg;       // use SQL error log message if no other message
                }
                // Log-only text: it adds the inner exception, the raw SQL errors and the messages
                // buffered by ExceptionLoggingService.
                string strExceptionText = "Exception: " + GetFormTitle("IXTALIA: " + ex.GetType().FullName, "", "") +  strMsg + strInnerException + serrorMsg +
                                          "\nLocation: " + location + 
                                          "\nLog info: " + ExceptionLoggingService.Instance.GetLogMsgs();

                string strUserMessage = String.IsNullOrEmpty(strMsg) ? "Error" : (defMsg ? "" : "Error: ") + strMsg;
                strUserMessage += "\n\nLocation: " + location;

                // The serial number is left out when it is zero or negative.
                if (HHSConsts.currentSerialNumber > 0)
                {
                    strUserMessage += "\nSerial Number: " + HHSConsts.currentSerialNumber;
                }
                strUserMessage += "\nHHS Version: " + ExceptionLoggingService.Instance.GetType().Assembly.GetName().Version;
                strUserMessage += "\nDate: " + DateTime.Now;
                strUserMessage += "\nOS: " + HHSUtils2.OSMajorVersion();
                strUserMessage += "\n\nPlease see the log for further details.";
                
                ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Verbose, "ExceptionHandler>'" + strExceptionText + "'");     // log entire message

                // write to error log here
                ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Verbose, "ExceptionHandler>calling ReportException");
                SQLCEHHSDBUtils.ReportException(location, ex, true);

                // message box with the exception here
                ExceptionLoggingService.Instance.WriteLog((int)ExceptException.Verbose, "ExceptionHandler>showing message box");
                HHSUtils2.ShowMessageBox(strUserMessage, GetFormTitle("IXTALIA: " + ex.GetType().FullName, "", ""));
                #endregion ExceptionHandler()
            }
            catch (Exception ex2)           // something wrong with exception handler itself, must be logic error
            {
                #region nested exceptions handling
                HHSUtils2.ShowMessageBox(
                    "Exception Handler generated an exception!\n" + ex2.Message +
                    "\n\nCalling Location: " + location
                    , GetFormTitle("IXTALIA: " + ex2.GetType().FullName, "", "")
                    );
                #endregion nested exceptions handling
            }
        }

        /// <summary>
        /// An empty formName becomes 'IXTALIA HHS' and an empty serialNo is read from the user
        /// site. So ('', '') with a stored serial of 1234 yields 'IXTALIA HHS - 1234'; with no
        /// stored serial it yields just 'IXTALIA HHS'.
        /// </summary>
        public static string GetFormTitleNoSite(string formName, string serialNo)
        {
            string result = formName == "" ? "IXTALIA HHS" : formName;
            if (serialNo == "")
            {
                PDAClient.Models.UserSite UserSite = DBInstance.MainDB.GetUserSite();
                serialNo = UserSite.serial_no == null ? "" : UserSite.serial_no;
            }
            if (serialNo != "")
                result = result + " - " + serialNo;

            return result;
        }

        public static string GetFormTitle(string formName, string serialNo, string siteNo)
        {
            string result = formName == "" ? "IXTALIA HHS" : formName;
            if (serialNo == "") 
            {
                PDAClient.Models.UserSite UserSite = DBInstance.MainDB.GetUserSite();
                serialNo = UserSite.serial_no == null ? "" : UserSite.serial_no;
            }
            // A site location found for siteNo replaces the raw number in the title; otherwise
            // siteNo is used as passed.
            string sloc = DBInstance.MainDB.SiteLocation(siteNo);
            if (!String.IsNullOrEmpty(sloc))
            {
                siteNo = sloc;
            }
            // Site text appears only together with a serial number. For example, ('Delivery',
            // '55', '3') with no site location and Mode 'QA' gives 'Delivery - 55 Site #3 {{QA}}';
            // the braces stay doubled because the string is not interpolated.
            if (serialNo != "")
                result = result + " - " + serialNo + (siteNo == "" ? "" : " Site #" + siteNo);
            // The mode tag is skipped when formName was empty, even though result then holds the
            // default title.
            if (!String.IsNullOrEmpty(formName) && !String.IsNullOrEmpty(HHSConsts.Mode))
            {
                result = result + " {{" + HHSConsts.Mode + "}}";
            }
            return result;
        }
    }
}
