using System;
using System.Windows.Forms;
using PDAClient.Models;

namespace PDAClient
{
    /// <summary>
    /// Members of the main form that the classes of the older socket version (frmLogin,
    /// frmConnectionFetch, frmProgress, InvFile, InvHeader, DBConnection) use. Where the main form
    /// holds the same thing under a newer name, the old name reads and writes that one.
    /// </summary>
    public partial class frmCentral
    {
        /// <summary>Commands and replies of the socket protocol, shared by its forms.</summary>
        public static PendingCommands pc;

        /// <summary>The command a login is redirected to once it has succeeded.</summary>
        public static string loginRedirect = String.Empty;

        /// <summary>Kind of transfer the login was started for (a ProgressStates value).</summary>
        public static int typeRecord = 0;

        /// <summary>Version of the database layout written into the inventory header.</summary>
        public static string versionDB = HHSConsts.DBVERSION.ToString();

        /// <summary>Progress window of a socket transfer, when one is open.</summary>
        public static frmProgress ProgressBar = null;

        /// <summary>The message list of the main form.</summary>
        public static ListBox lstMessage
        {
            get { return listboxMessage; }
        }

        /// <summary>Start of the department range to fetch.</summary>
        public static string sDept
        {
            get { return startDept; }
            set { startDept = value; }
        }

        /// <summary>End of the department range to fetch.</summary>
        public static string eDept
        {
            get { return endDept; }
            set { endDept = value; }
        }

        /// <summary>
        /// True when the site has work files to send of the kind the login is for (typeRecord:
        /// ProgressDSD deliveries, ProgressINV inventories); other kinds need none.
        /// </summary>
        public static bool chkTables(int recordType, string siteNbr)
        {
            HHSConsts.RecordTypes fileType;
            if (recordType == (int)ProgressStates.ProgressDSD)
                fileType = HHSConsts.RecordTypes.Delivery;
            else if (recordType == (int)ProgressStates.ProgressINV)
                fileType = HHSConsts.RecordTypes.Inventory;
            else
                return true;

            int siteno = HHSUtils2.TryConvertToInt32(siteNbr);
            foreach (WorkTableEntry entry in DBInstance.MainDB.GetWorkTableEntries())
            {
                if (entry.siteNo == siteno && entry.fileType == fileType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks whether a running transfer should stop; a yes is kept in AbortRequest.
        /// </summary>
        public bool RequestAbort()
        {
            DialogResult res = MessageBox.Show("Cancel the transfer?", IXTALIA.GetFormTitle("", "", ""),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            AbortRequest = (res == DialogResult.Yes);
            return AbortRequest;
        }
    }
}
