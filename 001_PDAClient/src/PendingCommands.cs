/*
 * Queues, dispatches and tracks commands that a handheld client sends to a server through
 * TortaVio.Util, keeping state in three static string hashtables: pending commands, results and
 * status. Each change to a table raises Redraw. CheckCommandPresent loops while ProcessCommands is
 * set. On each pass it copies one table entry into the static rc, removes it and dispatches on the
 * first letter of the key. A command method sends its text with NetSendCommand and subscribes a
 * ReadFinished_ handler to TortaVio.Util.ReadFinishedChanged; the handler unsubscribes itself,
 * reads the reply through ReadServerCommand and may chain the next step.
 * PendingCommandsExecute_Check starts a Pause thread whose confirmation or timeout callbacks
 * record the result and raise the static events.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;          //provides public and protected methods
using System.Net;
using System.Net.Sockets;

using Symbol.Barcode;
using OpenNETCF.Win32;

using TortaVio;

/// <summary>
/// The command tables, rc, fileName, Processing and most events are static, so every instance
/// shares them; per-instance state is the connection environment, the flags and the Pause timer
/// objects.
/// </summary>
public class PendingCommands : IDisposable
{
    #region Declarations

    public static string locHostName = "localhost";
    public static string serverName = "192.168.125.57";
    public static string serverName2 = "appserver.example";
    public static int opFlag = 0;
    /// <summary>
    /// Port of the localhost endpoint that ConnectToServer builds and hands to TortaVio; the value
    /// is passed through as is, zero included.
    /// </summary>
    public static int locHostPPTPort = 0;
    public static int serverPPTPort = 7727;
    #endregion

    #region PDADebug
    // -----------------------------------------
    public void TraceWr(string str)
    { 
    }
    #endregion


    #region Events
    //=============
    public delegate void PDACommandConfirmedEventHandler(object sender, PendingCommandsEventArgs e);
    /// <summary>
    /// Each static event here has a static On... raiser that checks for subscribers first, so
    /// raising with no subscriber does nothing; handlers run on whichever thread calls the raiser.
    /// </summary>
    public static event PDACommandConfirmedEventHandler PDACommandConfirmed;
    public static void OnPDACommandConfirmed(object sender, PendingCommandsEventArgs e) { 
        if (PDACommandConfirmed != null) {
            PDACommandConfirmed(sender, e);
        }
    }
    /// <summary>
    /// The raiser returns false when nobody is subscribed, and ReadFinished_QUERY treats false as a
    /// reason to cancel, so a handler must be attached before a query download can go ahead.
    /// </summary>
    public delegate bool PDADropInventoryEventHandler(string siteNumber);
    public static event PDADropInventoryEventHandler PDADropInventory;
    public static bool OnPDADropInventory(string siteNumber) {
        bool result = false;
        if (PDADropInventory != null) {
            result = PDADropInventory(siteNumber);
        }
        return result;
    }
    /// <summary>
    /// With no subscriber the raiser returns false, meaning "do not process";
    /// ReadFinished_HHTCOMMAND invokes the event itself instead of using this raiser.
    /// </summary>
    public delegate bool PDAProcessUpdateEventHandler();
    public static event PDAProcessUpdateEventHandler PDAProcessUpdate;
    public static bool OnPDAProcessUpdate() {
        if (PDAProcessUpdate != null) {
            return PDAProcessUpdate();
        }
        return false;
    }
    /// <summary>
    /// Raised by ReadFinished_HHTCOMMAND when a CLEARTOFETCHBINARY reply arrives but update
    /// processing was declined, instead of fetching files.
    /// </summary>
    public delegate void PDAUpdateMessageEventHandler();
    public static event PDAUpdateMessageEventHandler PDAUpdateMessage;
    public static void OnPDAUpdateMessage() {
        if (PDAUpdateMessage != null) {
            PDAUpdateMessage();
        }
    }
    /// <summary>
    /// Raised by ReadFinished_HHTCOMMAND when the reply read holds "CURRENT", just before
    /// Processing is turned back on.
    /// </summary>
    public delegate void PDACurrentMessageEventHandler();
    public static event PDACurrentMessageEventHandler PDACurrentMessage;
    public static void OnPDACurrentMessage() {
        if (PDACurrentMessage != null) {
            PDACurrentMessage();
        }
    }
    /// <summary>
    /// Raised for HHTCOMMAND confirmations with text of the form "result|command|param", followed
    /// by PDAProgressComm.
    /// </summary>
    public delegate void PDAHHTCOMMANDConfirmedEventHandler(object sender, PendingCommandsEventArgs e);
    public static event PDAHHTCOMMANDConfirmedEventHandler PDAHHTCOMMANDConfirmed;
    public static void OnPDAHHTCOMMANDConfirmed(object sender, PendingCommandsEventArgs e) {
        if (PDAHHTCOMMANDConfirmed != null) {
            PDAHHTCOMMANDConfirmed(sender, e);
        }
    }
    /// <summary>
    /// Raised for SENDDATAFILE confirmations before the sent file is deleted; the args carry the
    /// full command key.
    /// </summary>
    public delegate void PDASENDDATAFILEConfirmedEventHandler(object sender, PendingCommandsEventArgs e);
    public static event PDASENDDATAFILEConfirmedEventHandler PDASENDDATAFILEConfirmed;
    public static void OnPDASENDDATAFILEConfirmed(object sender, PendingCommandsEventArgs e) {
        if (PDASENDDATAFILEConfirmed != null) {
            PDASENDDATAFILEConfirmed(sender, e);
        }
    }
    /// <summary>
    /// Fed by PercentChanged with a whole percentage and the static fileName of the transfer in
    /// progress.
    /// </summary>
    public delegate void PDASENDDATAFILEUpdateEventHandler(int percent, string fileName);
    public static event PDASENDDATAFILEUpdateEventHandler PDASENDDATAFILEUpdate;
    public static void OnPDASENDDATAFILEUpdate(int percent, string fileName) {
      if (PDASENDDATAFILEUpdate != null) {
        PDASENDDATAFILEUpdate(percent, fileName);
      }
    }    public delegate void PDARedirectEventHandler(string strServer);
    /// <summary>
    /// Raised by ReadFinished_LOGIN with the text of a SERVERIP reply, after which the login
    /// sequence stops and returns false.
    /// </summary>
    public static event PDARedirectEventHandler PDARedirect;
    public static void OnPDARedirect(string strServer)
    {
        if (PDARedirect != null)
        {
            PDARedirect(strServer);
        }
    }
    /// <summary>
    /// PDARequestAbortResult keeps the last answer and is reset to false on each call, so without a
    /// subscriber a pending cancel request never aborts; the callers only ask when
    /// TortaVio.Util.StopCancelRequested is set.
    /// </summary>
    public delegate bool PDARequestAbortEventHandler();
    public static event PDARequestAbortEventHandler PDARequestAbort;
    public static bool PDARequestAbortResult;
    public static bool OnPDARequestAbort() {
        PDARequestAbortResult = false;
        if (PDARequestAbort != null) {
            PDARequestAbortResult = PDARequestAbort();
        }
        return PDARequestAbortResult;
    }
    /// <summary>
    /// The handler's own return value is discarded and the raiser returns false in every case;
    /// ReadFinished_QUERY passes that false back as its result after setting StopCancel.
    /// </summary>
    public delegate bool PDAQueryAbortEventHandler();
    public static event PDAQueryAbortEventHandler PDAQueryAbort;
    public static bool OnPDAQueryAbort() {
        if (PDAQueryAbort != null) {
            PDAQueryAbort();
        }
        return false;
    }
    /// <summary>
    /// Raised once per polling pass by CheckCommandPresent_Online with whether the device reported
    /// AC power.
    /// </summary>
    public delegate void PDAOnlineEventHandler(object sender, DeviceEventArgs e);
    public static event PDAOnlineEventHandler PDAOnline;
    public static void OnPDAOnline(object sender, DeviceEventArgs e) {
        if (PDAOnline != null) {
            PDAOnline(sender, e);
        }
    }
    /// <summary>
    /// Raised on a pending communications error, a failed TortaVio init, and after too many missed
    /// FILECOMPLETE replies.
    /// </summary>
    public delegate void PDADeinitializeEventHandler();
    public static event PDADeinitializeEventHandler PDADeinitialize;
    public static void OnPDADeinitialize() {
        if (PDADeinitialize != null) {
            PDADeinitialize();
        }
    }
    public delegate void PDAProgressEventHandler(int progress, string desc);
    public static event PDAProgressEventHandler PDAProgress;
    public static void OnPDAProgress(int progress, string desc) {
        if (PDAProgress != null) {
            PDAProgress(progress, desc);
        }
    }
    public delegate void PDALoginTerminateEventHandler();
    public event PDALoginTerminateEventHandler PDALoginTerminate;
    public void OnPDALoginTerminate() {
        if (PDALoginTerminate != null) {
            PDALoginTerminate();
        }
    }
    /// <summary>
    /// Unlike most events here this one is per instance, so a listener must attach to the same
    /// PendingCommands object that ran the command; it fires after the result was set to "Timeout".
    /// </summary>
    public delegate void PDATimerEventHandler(string command);
    public event PDATimerEventHandler PDATimerExceeded;
    public void OnPDATimerExceeded(string command) {
        if (PDATimerExceeded != null) {
            PDATimerExceeded(command);
        }
    }
    /// <summary>
    /// Raised after each QUERY or HHTCOMMAND confirmation has been reported.
    /// </summary>
    public delegate void PDAProgressCommEventHandler();
    public static event PDAProgressCommEventHandler PDAProgressComm;
    public static void OnPDAProgressComm() {
        if (PDAProgressComm != null) {
            PDAProgressComm();
        }
    }
    /// <summary>
    /// Raised with null sender and args after every change made through the table helpers, from
    /// whichever thread made the change, so a UI handler must marshal itself.
    /// </summary>
    public delegate void RedrawEventHandler(object sender, EventArgs e);
    public static event RedrawEventHandler Redraw;
    public static void OnRedraw(object sender, EventArgs e) {
        if (Redraw != null) {
            Redraw(sender, e);
        }
    }
    #endregion

    #region Structs
    //========
    [StructLayout(LayoutKind.Sequential)]
    public struct ReturnedCommands
    {
        /// <summary>
        /// key is the hashtable key and command its stored value; the static rc of this type holds
        /// the command currently being worked on.
        /// </summary>
        public string key;
        public string command;
    }
    /// <summary>
    /// Only cmdSuccess, cmdFail, cmdTimeout and cmdProcess map to text in ReturnResultsString; the
    /// rest give an empty string, and PendingCommandsExecute_Check starts a timer only for
    /// cmdSuccess.
    /// </summary>
    public enum cmdResults
    {
        cmdNotFound = 0,
        cmdFound = 1,
        cmdExit = 2,
        cmdSuccess = 3,
        cmdFail = 4,
        cmdTimeout = 5,
        cmdProcess = 6,
        cmdAddTime = 7
    }
    /// <summary>
    /// Fills the power status struct; CheckCommandPresent_Online reads ACLineStatus and treats 1 as
    /// running on AC.
    /// </summary>
    [DllImport("coredll.dll")]
    public extern static Boolean GetSystemPowerStatusEx(out SYSTEM_POWER_STATUS_EX lpSystemPowerStatus, bool fUpdate);
    [DllImport("coredll.dll")]
    public extern static void SystemIdleTimerReset();
    [DllImport("coredll.dll")]
    public static extern int SystemParametersInfo(int uiAction, int uiParam, string pvParam, int fWinIni);

    /// <summary>
    /// Receives the free-space figures written by GetDiskFreeSpaceEx in OnTestDiskSpace; it is
    /// recreated on every call.
    /// </summary>
    private DISKSPACE dsksp;
    private DOUBLEDISKSPACE d_dsksp;
    [DllImport("coredll.dll")]
    public extern static bool GetDiskFreeSpaceEx(string lpDirectoryName,
        out ulong lpFreeBytesAvailable,
        out ulong lpTotalNumberOfBytes,
        out ulong lpTotalNumberOfFreeBytes);
    #endregion

    #region Constants
    //===========
    public const string uDelims = "\n" + "\t" + "\0" + " ";
    const int SPI_GETPLATFORMTYPE = 0x0101;
    const int SPI_GETOEMINFO = 0x0102;
    #endregion

    #region Variables
    //===========
    private string nullString = "";
    /// <summary>
    /// Created in the constructor and passed by ref to TortaVio.Util.UtilInit by ConnectToServer;
    /// PendingCommandsExecute_QUERY reads its siteNumber when building the query text.
    /// </summary>
    public TortaVio.Util.thisEnv tEnv;
    /// <summary>
    /// Set after the first successful ConnectToServer and never cleared in this class, so later
    /// logins on the same instance skip reconnecting.
    /// </summary>
    public bool tEnvFlag = false;
    /// <summary>
    /// Copied into tEnv on connect and used for the query CSV name and the database name in
    /// OnTestDiskSpace, where it must parse as an integer.
    /// </summary>
    public string siteNumber = "1";

    public static System.Net.IPHostEntry svrHostEntry;
    public static System.Net.IPHostEntry locHostEntry;
    public static string locHostIPAddr;
    public static string serverIPAddr;
    public static int locEndPort;
    public static IPEndPoint locHostEndPoint;
    public static IPEndPoint svrEndPoint;

    /// <summary>
    /// Replaced by each PendingCommandsExecute_Check call; Dispose unhooks only the most recent
    /// instance, so earlier Pause objects keep their handlers.
    /// </summary>
    public Pause pauseThread;
    /// <summary>
    /// Seconds used as the Pause timeout when timeOut is empty; pauseThreadCycle is passed as the
    /// Pause cycle in milliseconds.
    /// </summary>
    public double pauseThreadLimit = 30; 
    public int pauseThreadCycle = 1000;
    public int progress;

    /// <summary>
    /// Each Flag_ is written through ref by ReadServerCommand with the outcome of the last read for
    /// that command; ReadFinished_LOGIN relies on Flag_JOIN staying true once set so later passes
    /// skip the JOIN read.
    /// </summary>
    public bool Flag_CURRENT = false;
    public bool Flag_JOIN = false;
    public bool Flag_SETTING_ALT_ID = false;
    public bool Flag_RSP = false;
    public bool Flag_SETTING_FTPSERVER = false;
    public bool Flag_VERSION = false;
    public bool Flag_FILECOMPLETE = false;
    /// <summary>
    /// Counts FILECOMPLETE reads that found nothing, reset to 0 when the data file is written; with
    /// Fail_FILECOMPLETE at 5, the handler re-arms on misses one to five and deinitializes on the
    /// sixth.
    /// </summary>
    public int Cntr_FILECOMPLETE = 0;
    public int Fail_FILECOMPLETE = 5;
    public bool Flag_XFERCOMPLETE = false;
    /// <summary>
    /// These two are passed as ReadServerCommand's processMessage argument: true hands the reply to
    /// TortaVio.Util.ProcessServerResponse, false only dequeues it.
    /// </summary>
    public bool Flag_ProcessMessage = true;
    public bool Flag_DoNotProcessMessage = false;

    public static System.IO.FileStream fsWriteText;
    public static int recsRd = 0;

    public static NetworkStream theN_Stream;

    private OpenNETCF.Win32.RegistryKey saveRegistryKey = null;
    private int saveRegistryKey_BattSuspendTimeout = 0;
    private int saveRegistryKey_ACSuspendTimeout = 0;
    /// <summary>
    /// Power status buffer, reset and refilled on every loop pass before the AC line state is read.
    /// </summary>
    SYSTEM_POWER_STATUS_EX bs;
    public string h_Str;
    /// <summary>
    /// Last message pulled by ReadServerCommand; the ReadFinished handlers inspect it after their
    /// read, so any later read overwrites what they see.
    /// </summary>
    string theMessage;
    /// <summary>
    /// Full path of the data file taken from rc.command for SENDDATAFILE; SplitFilename derives
    /// path and the static fileName from it.
    /// </summary>
    public string completePath = "";
    public string path = "";
    private double limit = 6.0;    // number of seconds to wait for a response
    private int cycle = 2000;       // milliseconds to wait between looking for a response
    /// <summary>
    /// Handlers read rc when their callback fires, not when the command was sent, so dispatching
    /// another command before a reply arrives changes which key they record; ReadFinished_LOGIN
    /// also overwrites rc to chain HHTCOMMAND.
    /// </summary>
    public static ReturnedCommands rc;
    /// <summary>
    /// Returns false on every call.
    /// </summary>
    public static bool isFalcon()
    {
        bool isFalconOs = false;       // disable check for Falcon - 07/16/07
        return isFalconOs;
    }
    /// <summary>
    /// Thread running pauseThread.Wait; a new one is started per check and none is joined or
    /// stopped here.
    /// </summary>
    public System.Threading.Thread CommandTimer;

    public string timeOut = "30";

    #endregion

    #region Methods...

    /// <summary>
    /// pause becomes the idle wait in seconds and wait the polling step in milliseconds; if
    /// creating the environment throws, the error is reported and tEnv stays null.
    /// </summary>
    public PendingCommands(double pause, int wait)
    {
        try
        {
            limit = pause;
            cycle = wait;
            tEnv = new TortaVio.Util.thisEnv();
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommands");
        }
    }
    /// <summary>
    /// If no check has run yet pauseThread is null, so the first unhook throws and the exception
    /// handler reports it.
    /// </summary>
    public virtual void Dispose()
    {
        try
        {
            CheckSuspendRestore();
            pauseThread.TimerExceeded -= new Pause.TimerEventHandler(PendingCommandsExecute_ErrorTimeExceeded);
            pauseThread.CommandConfirmed -= new Pause.CommandConfirmedHandler(CommandConfirmed);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.Dispose");
        }
    }
    /// <summary>
    /// Parses "done|total" and reports the whole percentage, e.g. "512|2048" gives 512*100/2048 =
    /// 25; the long cast keeps done*100 from overflowing int for large byte counts.
    /// </summary>
    public string PercentChanged(string val)
    {
        try
        {
            if (val != null)
            {
                string[] parts = val.Split('|');
                int done = int.Parse(parts[0]);
                int total = int.Parse(parts[1]);
                // A zero total sends no update, which avoids dividing by zero; text without a '|'
                // or with non-numbers throws and is reported.
                if (total != 0)
                {
                    OnPDASENDDATAFILEUpdate((int)((long)done * 100 / total), fileName);
                }
            }
            else
            {
                // A null value reports 0 percent, and the input is returned unchanged either way.
                OnPDASENDDATAFILEUpdate(0, fileName);
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PercentChanged");
        }
        return val;
    }
    public void PendingCommands_SendClearToSend()
    {
        try
        {
            // The boolean result of NetSendCommand is not checked here.
            TortaVio.Util.NetSendCommand("CLEARTOSEND");
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.SendClearTosend");
        }
    }


    /// <summary>
    /// Volatile so the loop in CheckCommandPresent sees a stop requested from another thread;
    /// dispatch errors also clear it, and nothing in this class sets it back to true.
    /// </summary>
    public static volatile bool ProcessCommands = true;
    public void StopProcessingCommands()
    {
        ProcessCommands = false;
    }
    /// <summary>
    /// CheckCommandPresent executes queued commands only while this is true; SENDDATAFILE clears it
    /// and, in this class, only ReadFinished_HHTCOMMAND sets it again.
    /// </summary>
    public static bool Processing = false;
    /// <summary>
    /// Shared with PercentChanged and the HHTCOMMAND and QUERY handlers, so the percent events name
    /// whichever file was set last.
    /// </summary>
    public static string fileName = "";
    public static int fileSize = 0;
    /// <summary>
    /// Non-generic Hashtables keyed by command strings; their enumeration order is not the order in
    /// which entries were added.
    /// </summary>
    public static Hashtable HashCommands = new Hashtable();
    public static Hashtable HashResults = new Hashtable();
    public static Hashtable HashStatus = new Hashtable();
    /// <summary>
    /// Pass counter for the polling loop, reset to 0 once it passes 10000.
    /// </summary>
    public static int cmdCount = 0;
    /// <summary>
    /// Cleared when a SENDDATAFILE starts and set when the FILECOMPLETE handler finishes, including
    /// after a reported exception.
    /// </summary>
    public static bool sendDataFileFlag = false;
    /// <summary>
    /// Removing first lets the add replace an existing key instead of failing on a duplicate; the
    /// Redraw comes from HashCommandsAdd.
    /// </summary>
    public void HashCommandSet(string key, string keyValue)
    {
        try
        {
            HashCommands.Remove(key);
            HashCommandsAdd(key, keyValue);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashCommandSet");
        }
    }
    /// <summary>
    /// HashResultsAdd already removes the key itself, so this gives the same replace-on-duplicate
    /// result.
    /// </summary>
    public void HashResultsSet(string key, string keyValue)
    {
        try
        {
            HashResults.Remove(key);
            HashResultsAdd(key, keyValue);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashResultsSet");
        }
    }
    public void HashStatusSet(string key, string keyValue)
    {
        try
        {
            HashStatus.Remove(key);
            HashStatusAdd(key, keyValue);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashStatusSet");
        }
    }
    /// <summary>
    /// Adds without removing, so a key already queued makes Hashtable.Add throw; that is reported
    /// and the earlier command stays in the queue.
    /// </summary>
    public void AddCommandToQueue(string key, string keyValue)
    {
        try
        {
            HashCommandsAdd(key, keyValue);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.AddCommandToQueue");
        }
    }
    public static void HashCommandsAdd(string key, string keyValue)
    {
        try
        {
            HashCommands.Add(key, keyValue);
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashCommandsAdd");
        }
    }
    public static void HashCommandsRemove(string key)
    {
        try
        {
            HashCommands.Remove(key);
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashCommandsRemove");
        }
    }
    /// <summary>
    /// Removes before adding, so a result is replaced, never duplicated; results are plain strings
    /// such as "Started", "Success", "Failed" or "Timeout".
    /// </summary>
    public static void HashResultsAdd(string key, string keyValue)
    {
        try
        {
            HashResults.Remove(key);
            HashResults.Add(key, keyValue);
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashResultsAdd");
        }
    }
    public static void HashResultsRemove(string key)
    {
        try
        {
            HashResults.Remove(key);
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashResultsRemove");
        }
    }
    public static void HashStatusAdd(string key, string keyValue)
    {
        try
        {
            HashStatus.Remove(key);
            HashStatus.Add(key, keyValue);
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashStatusAdd");
        }
    }
    public static void HashStatusRemove(string key)
    {
        try
        {
            HashStatus.Remove(key);
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashStatusRemove");
        }
    }
    /// <summary>
    /// Walks every entry and leaves rc holding the last one enumerated, which follows hash order,
    /// not arrival order; an empty table leaves rc unchanged.
    /// </summary>
    public void ReturnTopOfCommandQueue()
    {
        try
        {
            IDictionaryEnumerator Enumerator;
            try
            {
                Enumerator = HashCommands.GetEnumerator();
            }
            catch (InvalidOperationException)
            {
                // The inner catches rethrow the same exception, so a table changed during
                // enumeration ends in the outer handler that reports it.
                throw;
            }
            try
            {
                while (Enumerator.MoveNext())
                {
                    try
                    {
                        rc.key = (string)Enumerator.Key;
                    }
                    catch (InvalidOperationException)
                    {
                        throw;
                    }
                    try
                    {
                        rc.command = (string)Enumerator.Value;
                    }
                    catch (InvalidOperationException)
                    {
                        throw;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                throw;
            }

        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReturnTopOfCommandQueue");
        }
    }
    /// <summary>
    /// Linear scan for an exact key; returns "" rather than null when the key is missing.
    /// </summary>
    public string HashCommandsGet(string command)
    {
        string result = "";
        try
        {
            IDictionaryEnumerator Enumerator = HashCommands.GetEnumerator();
            while (Enumerator.MoveNext())
            {
                if ((string)Enumerator.Key == command)
                {
                    result = (string)Enumerator.Value;
                    break;
                }
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashCommandsGet");
        }
        return result;
    }
    /// <summary>
    /// Returns true when the table is empty, and also when reading the count throws.
    /// </summary>
    public bool HashCommandsZero()
    {
        bool result = false;
        try
        {
            result = (HashCommands.Count > 0 ? false : true);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashCommandsZero");
            result = true;
        }
        return result;
    }
    /// <summary>
    /// Reads and consumes a result: the entry is removed once found, so a second call for the same
    /// key returns "".
    /// </summary>
    public string HashResultsGet(string command)
    {
        string result = "";
        try
        {
            IDictionaryEnumerator Enumerator = HashResults.GetEnumerator();
            while (Enumerator.MoveNext())
            {
                if ((string)Enumerator.Key == command)
                {
                    string temp = (string)Enumerator.Value;
                    // The loop breaks right after this removal, so the enumerator is never
                    // advanced over the changed table.
                    HashResultsRemove((string)Enumerator.Key);
                    result = temp;
                    break;
                }
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashResultsGet");
        }
        return result;
    }
    /// <summary>
    /// Substring match on keys: "Success" when any key contains the text, "" otherwise; an empty
    /// search string matches any key at position 0.
    /// </summary>
    public string HashCommandsSearch(string command)
    {
        string result = "";
        try
        {
            IDictionaryEnumerator Enumerator = HashCommands.GetEnumerator();
            while (Enumerator.MoveNext())
            {
                string temp = (string)Enumerator.Key;
                if (temp.IndexOf(command, 0, temp.Length) != -1)
                {
                    result = "Success";
                    break;
                }
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashCommandsSearch");
        }
        return result;
    }
    /// <summary>
    /// Because SENDDATAFILE results are stored under "key|command", a search for part of the key
    /// finds them without the full path.
    /// </summary>
    public string HashResultsSearch(string command)
    {
        string result = "";
        try
        {
            IDictionaryEnumerator Enumerator = HashResults.GetEnumerator();
            while (Enumerator.MoveNext())
            {
                string temp = (string)Enumerator.Key;
                if (temp.IndexOf(command, 0, temp.Length) != -1)
                {
                    result = "Success";
                    break;
                }
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HashResultsSearch");
        }
        return result;
    }

    /// <summary>
    /// The body is empty, so the calls from the polling loop have no effect.
    /// </summary>
    public void CheckSuspend(int seconds)
    {
        try
        {
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CheckSuspend");
        }
    }
    /// <summary>
    /// The body is empty, so the calls from Dispose and from the end of the loop have no effect.
    /// </summary>
    public void CheckSuspendRestore()
    {
        try
        {
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CheckSuspendRestore");
        }
    }

    /// <summary>
    /// Refreshes the power status, records "Checking" under Device, raises PDAOnline and returns
    /// whether AC power is present; a failure returns false, i.e. treated as battery.
    /// </summary>
    public bool CheckCommandPresent_Online()
    {
        bool isConnected = false;
        try
        {
            GetSystemPowerStatusEx(out bs, true);
            DeviceEventArgs online = new DeviceEventArgs((int)bs.ACLineStatus == 1 ? true : false);

            HashStatusAdd("Device", "Checking");
            OnPDAOnline(this, online);

            isConnected = ((int)bs.ACLineStatus == 1 ? true : false); // on AC
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CheckCommandPresent.Online");
            isConnected = false;
        }
        return isConnected;
    }
    /// <summary>
    /// Each pass refreshes power state and raises Redraw, then either runs one command or idles;
    /// idle passes call DoEvents and block for limit seconds in cycle steps, e.g. 6 s with 2000 ms
    /// gives about three sleeps.
    /// </summary>
    public void CheckCommandPresent()
    {
        try
        {
            while (ProcessCommands)
            {
                if (cmdCount++ > 10000)
                {
                    cmdCount = 0;  // slow reset
                }
                bs = new SYSTEM_POWER_STATUS_EX();
                // 0 is passed when on AC and 1800 seconds when on battery.
                CheckSuspend(CheckCommandPresent_Online() ? 0 : 1800); // on AC ? 0 = do not turn off : on battery ? 1800 = standby (30 minutes)
                OnRedraw(null, null);
                // Commands wait while Processing is false, so a queue can grow without running
                // until a reply handler turns Processing back on.
                if (HashCommands.Count > 0 && Processing)
                {
                    PendingCommandsExecute();
                }
                else
                {
                    Application.DoEvents();
                    Sleep(limit, cycle, false);
                }
            }
            CheckSuspendRestore();
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CheckCommandPresent");
        }
    }
    /// <summary>
    /// Consumes the result through HashResultsGet, so a result can be read only once.
    /// </summary>
    public string CheckResults(string key)
    {
        string result = HashResultsGet(key); // remove key from list
        return result;
    }
    /// <summary>
    /// Removes the table entry directly, so no Redraw is raised, unlike HashResultsRemove.
    /// </summary>
    public void DeleteResults(string key)
    {
        try
        {
            HashResults.Remove(key);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.DeleteResults");
        }
    }
    /// <summary>
    /// Closes every existing connection and polls every 100 ms until the reader thread stops. There
    /// is no limit on that wait. The environment is then reset and TortaVio is initialised against a
    /// localhost endpoint. An init failure is shown and raises deinitialize.
    /// </summary>
    private bool ConnectToServer(ref TortaVio.Util.thisEnv tEnv)
    {
        bool result = false;
        TortaVio.Util.CloseAll();    // close all current connections to the IXTALIA Server
        do
        {
            System.Threading.Thread.Sleep(100);
        } while (TortaVio.Util.dW_Running);
        try
        {
            tEnv.siteNumber = siteNumber;
            tEnv.opFlag = 0;
            tEnv.pptStream = null;

            // Dns.Resolve on "localhost" and the first returned address form the endpoint TortaVio
            // init receives.
            tEnv.locHostEndPoint = new IPEndPoint(Dns.Resolve("localhost").AddressList[0], locHostPPTPort);
            try
            {
                // UtilInit takes the environment by ref; the stream is read from TortaVio.Util
                // afterwards, so it reflects what init opened.
                TortaVio.Util.UtilInit(ref tEnv);   // send init to TortaVio.dll
                tEnv.pptStream = TortaVio.Util.theN_Stream;
                result = true;      // successful connection
            }
            catch (Exception err)
            {
		System.Windows.Forms.MessageBox.Show("Unable to init communications DLL\n"+err.Message);
                OnPDADeinitialize();
                result = false;      // failure connecting
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ConnectToServer");
            result = false;          // failure connecting
        }
        return result;
    }

    /// <summary>
    /// Records TortaVio's current date-time text under SETDATETIME and returns it; a failure
    /// returns "".
    /// </summary>
    public string ReturnDateTimeString()
    {
        string timeString = "";
        try
        {
            HashStatusAdd("SETDATETIME", TortaVio.Util.theDateTime);
            timeString = TortaVio.Util.theDateTime;
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReturnDateStampString");
            timeString = "";
        }
        return timeString;
    }

    /// <summary>
    /// Cascade handlers fire on the next read completion: each unsubscribes itself, reruns
    /// ReadFinished_LOGIN as if the read succeeded and returns its flag; the val argument is
    /// ignored.
    /// </summary>
    public bool ReadFinished_Cascade_LOGIN_JOIN(bool val)
    {
        try
        {
            ReadFinished_LOGIN_JOIN(false);
            ReadFinished_LOGIN(true);
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Cascade.Login.Join");
        }
        return Flag_JOIN;
    }
    public bool ReadFinished_Cascade_LOGIN_SETTING_ALT_ID(bool val)
    {
        try
        {
            ReadFinished_LOGIN_SETTING_ALT_ID(false);
            ReadFinished_LOGIN(true);
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Cascade.Login.Setting.Alt.ID");
        }
        return Flag_SETTING_ALT_ID;
    }
    public bool ReadFinished_Cascade_LOGIN_SETTING_FTPSERVER(bool val)
    {
        try
        {
            ReadFinished_LOGIN_SETTING_FTPSERVER(false);
            ReadFinished_LOGIN(true);
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Cascade.Login.Setting.FTPServer");
        }
        return Flag_SETTING_FTPSERVER;
    }
    public bool ReadFinished_Cascade_LOGIN_VERSION(bool val)
    {
        try
        {
            ReadFinished_LOGIN_VERSION(false);
            ReadFinished_LOGIN(true);
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Cascade.Login.Version");
        }
        return Flag_VERSION;
    }
    /// <summary>
    /// Subscribes the JOIN cascade for true and unsubscribes it for false; each add is a separate
    /// subscription, so two adds need two removals, and true is always returned.
    /// </summary>
    public bool ReadFinished_LOGIN_JOIN(bool val)
    {
        try
        {
            if (val)
            {
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_JOIN);
            }
            else
            {
                TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_JOIN);
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Login.Join");
        }
        return true;
    }
    public bool ReadFinished_LOGIN_SETTING_ALT_ID(bool val)
    {
        try
        {
            if (val)
            {
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_SETTING_ALT_ID);
            }
            else
            {
                TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_SETTING_ALT_ID);
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Login.Setting.Alt.ID");
        }
        return true;
    }
    public bool ReadFinished_LOGIN_SETTING_FTPSERVER(bool val)
    {
        try
        {
            if (val)
            {
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_SETTING_FTPSERVER);
            }
            else
            {
                TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_SETTING_FTPSERVER);
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Login.Setting.FTPSetver");
        }
        return true;
    }
    public bool ReadFinished_LOGIN_VERSION(bool val)
    {
        try
        {
            if (val)
            {
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_VERSION);
            }
            else
            {
                TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_Cascade_LOGIN_VERSION);
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Login.Version");
        }
        return true;
    }
    /// <summary>
    /// Reads a pending RSP reply for JOIN into Flag_JOIN, passing it to TortaVio for processing.
    /// </summary>
    public bool ReadFinished_LOGIN_JOIN()
    {
        return ReadServerCommand("JOIN", "RSP", ref Flag_JOIN, Flag_ProcessMessage);
    }
    /// <summary>
    /// Reads a SETTING reply; the FTPSERVER variant reads the same command name into a different
    /// flag.
    /// </summary>
    public bool ReadFinished_LOGIN_SETTING_ALT_ID()
    {
        return ReadServerCommand("SETTING", "RSP", ref Flag_SETTING_ALT_ID, Flag_ProcessMessage);
    }
    public bool ReadFinished_LOGIN_SETTING_FTPSERVER()
    {
        return ReadServerCommand("SETTING", "RSP", ref Flag_SETTING_FTPSERVER, Flag_ProcessMessage);
    }
    public bool ReadFinished_LOGIN_VERSION()
    {
        return ReadServerCommand("VERSION", "RSP", ref Flag_VERSION, Flag_ProcessMessage);
    }
    /// <summary>
    /// Writes its outcome into Flag_SETTING_ALT_ID, so each login pass resets the alt-id flag to
    /// whether a SERVERIP reply was read.
    /// </summary>
    public bool ReadFinished_LOGIN_SERVERIP()
    {
       return ReadServerCommand("SERVERIP", "RSP", ref Flag_SETTING_ALT_ID, Flag_ProcessMessage);
    }
    /// <summary>
    /// Login state machine run on each read completion: abort check, failure on val false, redirect
    /// on SERVERIP, then JOIN and alt-id checks that re-arm a cascade handler until each reply
    /// arrives; once both are seen it records Success for rc.key and chains HHTCOMMAND
    /// GETHHTSUPDATE.
    /// </summary>
    public bool ReadFinished_LOGIN(bool val)
    {
        try
        {
            TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_LOGIN);
            if (TortaVio.Util.StopCancelRequested &&
                OnPDARequestAbort())
            {
                return false;
            }
            if (!val)
            {
                // could not send data to server - - - - - - - FAILURE
                return false;
            }

            // A SERVERIP reply with text ends the login and passes that text to PDARedirect; the
            // reply had already been processed by TortaVio during the read.
            if (ReadFinished_LOGIN_SERVERIP()
                && theMessage != "")
            {
                OnPDARedirect(theMessage);
                return false;
            }

            // ---------- single command checks
            if (!Flag_JOIN &&
                !ReadFinished_LOGIN_JOIN())             // JOIN the rite sitenumber
                return ReadFinished_LOGIN_JOIN(val);    // recursion
            // When no reply is ready yet, the call with val subscribes the cascade and returns
            // true, so the next read completion comes back through this method.
            if (!Flag_SETTING_ALT_ID &&
                !ReadFinished_LOGIN_SETTING_ALT_ID())   // check the alt.id
                return ReadFinished_LOGIN_SETTING_ALT_ID(val);    // recursion

            // rc.key is still LOGIN at this point; rc is then rewritten so
            // PendingCommandsExecute_HHTCOMMAND's key check passes.
            HashResultsSet(rc.key, "Success");
            rc.key = "HHTCOMMAND";
            rc.command = "HHTCOMMAND|GETHHTSUPDATE";
            PendingCommandsExecute_HHTCOMMAND();

        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Login");
        }
        return true;
    }
    /// <summary>
    /// Handles the HHTCOMMAND reply: reads an RSP, then a CURRENT message; a CLEARTOFETCHBINARY
    /// reply either fetches the listed files or, when processing is declined, raises
    /// PDAUpdateMessage; most paths end with Processing set true.
    /// </summary>
    public bool ReadFinished_HHTCOMMAND(bool val)
    {
        try
        {
            #region Events
            // ---------- Events
            TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_HHTCOMMAND);
            if (!val)
            {
                // HHTCOMMAND - - - - - FLOW DIRECT EXIT
                return false;
            }
            if (TortaVio.Util.errorFlag)
            {
                OnPDADeinitialize();
                // Assigning false to errorFlag and returning it clears the pending error and
                // reports failure in one statement; the other handlers use the same form.
                return TortaVio.Util.errorFlag = false;
            }
            #endregion

            // processUpdate decides both whether replies are handed to TortaVio for processing and
            // whether listed files are fetched.
            bool processUpdate = (PDAProcessUpdate() ? Flag_ProcessMessage : Flag_DoNotProcessMessage);

            // The CURRENT read is tried only when no RSP reply was found; if neither is found the
            // method returns false and leaves Processing unchanged.
            if (!ReadServerCommand("RSP", "RSP", ref Flag_RSP, processUpdate) &&
                !ReadServerCommand("CURRENT", "CURRENT", ref Flag_CURRENT, processUpdate))
            {
                // HHTCOMMAND - - FLOW EXIT
                return false;
            }
            // ---------------------

            if (theMessage.IndexOf("RSP|CLEARTOFETCHBINARY") != -1)
            {
                if (!processUpdate)
                {
                    OnPDAUpdateMessage();
                    Processing = true;
                    // processing-HHTCOMMAND -SendRequest !processUpdate
                    // - - -- FLOW EXIT
                }

                else
                {
                    cmdResults ret = cmdResults.cmdSuccess;
                    string[] response2 = theMessage.Split('|');
                    string fList = "";
                    string[] fNames;
                    string[] fSizes;
                    // With more than three fields the message carries names and sizes as parallel
                    // ';' lists in fields 2 and 3, for example
                    // "RSP|CLEARTOFETCHBINARY|a.cab;b.cab|100;200". Otherwise the single name and
                    // size come from the values TortaVio already holds. The two lists must have the
                    // same length, or indexing fSizes throws.
                    if (response2.GetLength(0) > 3)
                    {
                        fNames = response2[2].Split(';');
                        fSizes = response2[3].Split(';');
                    }
                    else
                    {
                        fNames = new string[] { TortaVio.Util.xfName };
                        fSizes = new string[] { TortaVio.Util.fFileSz };
                    }
                    for (int i = 0; i < fNames.GetLength(0); i++)
                    {
                        // Each file updates the shared statics before getUpdate so TortaVio and
                        // PercentChanged use that file's name and size; a size that does not parse
                        // throws and ends the loop before update.txt is written.
                        fileName = fNames[i];
                        fileSize = Convert.ToInt32(fSizes[i]);
                        TortaVio.Util.xfName = fNames[i];
                        TortaVio.Util.fFileSz = fSizes[i];
                        // Builds one "name|size" line per file, e.g. "a.cab|100\n" then
                        // "b.cab|200\n".
                        fList = fList + fileName + "|" + TortaVio.Util.fFileSz + "\n";
                        TortaVio.Util.getUpdate(TortaVio.Util.xfName);         /// GET THE FILE !!!!

                        // Starts a separate Pause timer per file under rc.key; pauseThread and
                        // CommandTimer end up holding the last file's timer.
                        PendingCommandsExecute_Check(ref ret, rc.key, fileName); // FECH THE DRIVER !!
                    }
                    // ---------- write the update.txt
                    string updatePath = "\\Application\\IXTALIA\\update.txt";
                    // The list file is deleted and recreated, so it holds only the files of this
                    // reply.
                    if (System.IO.File.Exists(updatePath))
                    {
                        System.IO.File.Delete(updatePath);
                    }
                    StreamWriter sw = System.IO.File.CreateText(updatePath);
                    sw.WriteLine(fList);
                    sw.Close();
                }
            }
            else if (theMessage.IndexOf("CURRENT") != -1)
            {
                OnPDACurrentMessage();
                Processing = true;
                return processUpdate;
            }
            // --------------------------------------

        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.HHTCOMMAND");
        }
        Processing = true;
        return true;
    }

    /// <summary>
    /// Returns true when space is short: with fileSize 1,090,000, fSize becomes 1,000,000 and the
    /// need 90,000 + 2,190,000 = 2,280,000; 2,000,000 free plus a 500,000-byte site database gives
    /// 2,500,000, so false.
    /// </summary>
    private bool OnTestDiskSpace(int fileSize)
    {
        dsksp = new DISKSPACE();
        d_dsksp = new DOUBLEDISKSPACE();
        bool success = GetDiskFreeSpaceEx(nullString,
                                          out dsksp.lpFreeBytesAvailableToCaller,
                                          out dsksp.lpTotalNumberOfBytes,
                                          out dsksp.lpTotalNumberOfFreeBytes);
        double fSize = Convert.ToDouble(fileSize);
        // Files under 90000 bytes add nothing beyond the fixed 90000-byte allowance.
        fSize = (fileSize < 90000) ? 0 : fSize - 90000;
        // The site number is padded to three digits, e.g. "7" gives HHSDB007.SDF; its size counts
        // as available space.
        string siteDatabaseName = "\\my documents\\HHSDB" + String.Format("{0:#000}", Convert.ToInt32(siteNumber)) + ".SDF";
        double fDatabaseSize = 0;
        if (System.IO.File.Exists(siteDatabaseName))
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(siteDatabaseName);
            fDatabaseSize = fDatabaseSize + fi.Length;
        }
        return ((System.Convert.ToDouble(dsksp.lpFreeBytesAvailableToCaller) + fDatabaseSize) < (System.Convert.ToDouble(90000) + (fSize * 2.19))) ? true : false;
    }

    /// <summary>
    /// Handles the QUERY reply: abort, failure and error checks, then an RSP read, a disk-space
    /// test and the drop-inventory handler before the file is fetched and Success is recorded under
    /// rc.key.
    /// </summary>
    public bool ReadFinished_QUERY(bool val)
    {
        try
        {
            #region Events
            // --------- Events - - -- - - --- -------------------------
            TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_QUERY);
            if (TortaVio.Util.StopCancelRequested &&
                OnPDARequestAbort())
            {
                return false;
            }
            if (!val)
            {
                // HHTCOMMAND GETHHTSUPDATE - - - - FLOW DIRECT EXIT
                return false;
            }
            if (TortaVio.Util.errorFlag)
            {
                OnPDADeinitialize();
                return TortaVio.Util.errorFlag = false;
            }
            //---------------------------------

            #endregion

            //  VERY IMPORTANT - for PCC only version control
            TortaVio.Util.needFetch = true;
            if (!ReadServerCommand("RSP", "RSP", ref Flag_RSP, Flag_ProcessMessage))
            {
                // QUERY - - - FLOW EXIT
                return false;
            }
            fileName = TortaVio.Util.xfName;
            fileSize = Convert.ToInt32(TortaVio.Util.fFileSz);
            // The disk test runs before PDADropInventory, so a device short of space never drops
            // its inventory.
            if (OnTestDiskSpace(fileSize))
            {
                TortaVio.Util.StopCancel = true;
                return OnPDAQueryAbort();
            }
            if (!OnPDADropInventory(siteNumber))
            {
                TortaVio.Util.StopCancel = true;
                return OnPDAQueryAbort();
            }
            // Errors from getUpdate are swallowed here, so Success is recorded even if the fetch
            // threw.
            try
            {
                TortaVio.Util.getUpdate(TortaVio.Util.xfName);
            }
            catch (System.Exception)
            {
            }
            HashResultsSet(rc.key, "Success");
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.Query");
        }
        // QUERY - - - SUCCESSFUL EXI
        return true;
    }
    /// <summary>
    /// Runs when the server answers the DATAFILE announcement; on an RSP reply it writes the data
    /// file, otherwise no further handler is attached and the send stops.
    /// </summary>
    public bool ReadFinished_SENDDATAFILE_CLEARTOSEND(bool val)
    {
        try
        {
            #region Events
            // --------- Events - - -- - - --- -------------------------
            TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_SENDDATAFILE_CLEARTOSEND);
            if (!val)
            {
                // QUERY - - - FLOW DIRECT EXIT
                return false;
            }
            if (TortaVio.Util.errorFlag)
            {
                OnPDADeinitialize();
                return TortaVio.Util.errorFlag = false;
            }
            //---------------------------------
            #endregion

            if (!ReadServerCommand("RSP", "RSP", ref Flag_RSP, Flag_ProcessMessage))
            {
                // QUERY - - - FLOW EXIT
                return false;
            }
            else
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(completePath);
                // The FILECOMPLETE handler is subscribed before WriteIt starts, so it is already
                // attached whenever that write's completion is reported.
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_SENDDATAFILE_FILECOMPLETE);
                TortaVio.Util.WriteIt(completePath, fi.Length, true);         // write the data file
                Cntr_FILECOMPLETE = 0;

            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.SendDataFile.ClearToSend");
        }
        // QUERY - - - SUCCESSFUL EXI
        return true;
    }
    /// <summary>
    /// Waits for the FILECOMPLETE reply; each miss re-subscribes itself until the counter passes
    /// Fail_FILECOMPLETE, and a hit records "xfer okay" under "key|command".
    /// </summary>
    public bool ReadFinished_SENDDATAFILE_FILECOMPLETE(bool val)
    {
        try
        {
            #region Events
            // --------- Events - - -- - - --- -------------------------
            TortaVio.Util.ReadFinishedChanged -= new TortaVio.Util.ReadFinishedHandler(ReadFinished_SENDDATAFILE_FILECOMPLETE);
            if (!val)
            {
                // QUERY - - - FLOW DIRECT EXIT
                return false;
            }
            if (TortaVio.Util.errorFlag)
            {
                OnPDADeinitialize();
                return TortaVio.Util.errorFlag = false;
            }
            //---------------------------------
            #endregion

            if (!ReadServerCommand("FILECOMPLETE", "RSP", ref Flag_FILECOMPLETE, Flag_ProcessMessage))
            {
                // QUERY - - - FLOW EXIT
                if ((++Cntr_FILECOMPLETE) > Fail_FILECOMPLETE)
                {
                    OnPDADeinitialize();
                    return TortaVio.Util.errorFlag = false;
                }
                else
                {
                    TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_SENDDATAFILE_FILECOMPLETE);
                    return false;
                }

            }
            else
            {
                // The key matches the one SENDDATAFILE recorded "Started" under, so this replaces
                // that entry.
                HashResultsAdd(rc.key + "|" + rc.command, "xfer okay");
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadFinished.SendDataFile.XferComplete");
        }
        // SENDDATAFILE - - - - - SUCCESSFUL EXIT
        return sendDataFileFlag = true;
    }
    /// <summary>
    /// This is the shared response reader. It stores the result in the caller's flag and also
    /// returns it. The "RSP" type reads from pendingResponses, the "IMM" type checks
    /// pendingMessages, and any other type reads from pendingMessages. If a communications error
    /// is pending, it deinitializes, clears errorFlag and returns false. A queue with nothing
    /// matching returns false. An empty message is reported as a failure of the command.
    /// </summary>
    public bool ReadServerCommand(string command, string type, ref bool flag, bool processMessage)
    {
        try
        {
            #region Error
            if (TortaVio.Util.errorFlag)
            {
                OnPDADeinitialize();
                return TortaVio.Util.errorFlag = false;
            }
            #endregion

            // --------- Any messages or responses?
            if (TortaVio.Util.pendingResponses.Count <= 0 && type == "RSP")
            {
                return flag = false;
            }
            if (TortaVio.Util.pendingMessages.Count <= 0 && type == "IMM")
            {
                return flag = false;
            }

            // The "CURRENT" type first looks in the response queue for a message equal to
            // "CURRENT". If none is found it falls through and reads again, this time from
            // pendingMessages.
            if (type == "CURRENT")
            {
                theMessage = TortaVio.Util.getPending(ref TortaVio.Util.pendingResponses, command);
                if (theMessage != null && theMessage == type)
                {
                    return flag = true;
                }
            }
            // --------- Get it!
            theMessage = (type == "RSP" ? TortaVio.Util.getPending(ref TortaVio.Util.pendingResponses, command)
                                        : TortaVio.Util.getPending(ref TortaVio.Util.pendingMessages, command));
            // Null means no queued message matched the command.
            if (theMessage == null)
            {
                return flag = false;
            }
            if (theMessage.Length <= 0)
            {
                // An empty message shows a box and records Failed under the command; the caller's
                // flag is left unchanged.
                return CommandFailed(command, "Receive queue message length zero\n" + command + " FAILURE!");
            }
            // -------- Handle it!
            if (processMessage)
            {
                // Leading and trailing newline, tab, NUL and space are trimmed only for
                // processing; theMessage keeps them.
                TortaVio.Util.ProcessServerResponse(theMessage.Trim(uDelims.ToCharArray()));
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadServerCommand");
        }
        // The exception path also ends here, so a reported exception makes the caller see true.
        return flag = true;
    }
    /// <summary>
    /// Connects once per instance; a failed connect records Failed under the command, while an
    /// exception is reported and still marks the instance connected.
    /// </summary>
    public bool ReadServerConnect(string command)
    {
        try
        {
            if (tEnvFlag)
            {
                return true;
            }
            if (!ConnectToServer(ref tEnv))
            {
                HashResultsSet(command, "Failed");
                System.EventArgs a = new System.EventArgs();
                return false;
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReadServerConnect");
        }
        return tEnvFlag = true;
    }
    /// <summary>
    /// Always returns false, so callers can return its result directly after the box is closed.
    /// </summary>
    public bool CommandFailed(string command, string msg)
    {
        try
        {
            MessageBox.Show(msg, command);
            HashResultsSet(command, "Failed");
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CommandFailed");
        }
        return false;
    }
    /// <summary>
    /// Records TortaVio's site name under SETSTATIONNAME and returns it, also after a reported
    /// failure.
    /// </summary>
    public string ReturnStationName()
    {
        try
        {
            HashStatusAdd("SETSTATIONNAME", TortaVio.Util.theSiteName);
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReturnStationName");
        }
        return TortaVio.Util.theSiteName;
    }
    /// <summary>
    /// These strings become HashResults values and the first field of confirmation text;
    /// CommandConfirmed compares against "Fail" and "Timeout".
    /// </summary>
    public string ReturnResultsString(cmdResults result)
    {
        string resultString = "";
        try
        {
            switch (result)
            {
                case cmdResults.cmdSuccess:
                    resultString = "Success";
                    break;
                case cmdResults.cmdFail:
                    resultString = "Fail";
                    break;
                case cmdResults.cmdTimeout:
                    resultString = "Timeout";
                    break;
                case cmdResults.cmdProcess:
                    resultString = "Processing";
                    break;
                default:
                    resultString = "";
                    break;
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ReturnResultsString");
            resultString = "";
        }
        return resultString;
    }

    /// <summary>
    /// Shows which login parameter was empty and always returns false.
    /// </summary>
    public bool PendingCommandsExecute_LOGIN_Null(string param)
    {
        try
        {
            MessageBox.Show("Error during login:\n" +
                                    "     " + param + "= null \n" +
                                    "     cannot process login");
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.Login.Null");
        }
        return false;
    }
    /// <summary>
    /// Runs only when rc.key is exactly HHTCOMMAND; rc.command is sent verbatim and the reply
    /// handler is subscribed only after the send reports success.
    /// </summary>
    public bool PendingCommandsExecute_HHTCOMMAND()
    {
        string rspBuffer = new string('\0', 1023);
        string key = "HHTCOMMAND";
        try
        {
            if (rc.key != key)
            {
                return false;
            }
            HashResultsAdd(key, "Started");
            if (TortaVio.Util.NetSendCommand(rc.command))  // start a request thread which should terminate when connection is lost
            {
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_HHTCOMMAND);
            }
            else
            {
                return false;
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.HHTCommand");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Sequence: key check, non-empty command, "Started" result, abort check, one-time connect,
    /// send, then subscription of ReadFinished_LOGIN; any exception returns false without being
    /// reported.
    /// </summary>
    public bool PendingCommandsExecute_LOGIN()
    {
        string rspBuffer = new string('\0', 1023);
        string key = "LOGIN";
        try
        {
            System.EventArgs a = new System.EventArgs();
            if (rc.key != key)
            {
                return false;
            }
            if (rc.command == "")
            {
                return PendingCommandsExecute_LOGIN_Null("Login command");
            }
            HashResultsAdd(key, "Started");

            if (TortaVio.Util.StopCancelRequested &&
                OnPDARequestAbort())
            {
                return false;
            }
            if (!ReadServerConnect(key))
            {
                return CommandFailed(key, ": Could not connect to server \nFAILURE - Logon()!");
            }
            if (TortaVio.Util.NetSendCommand(rc.command))  // start a request thread which should terminate when connection is lost
            {
                TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_LOGIN);
            }
            else
            {
                return false;
            }
        }
        catch (System.Exception)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Clears the whole status table, records and sends the query, then deletes any old CSV and
    /// starts the timer; it returns true after a reported exception too.
    /// </summary>
    public bool PendingCommandsExecute_QUERY()
    {
        cmdResults result = cmdResults.cmdFail;
        string key = "QUERY";
        try
        {
            if (rc.key != key)
            {
                return false;
            }
            HashResultsAdd(key, "Started");
            HashStatus.Clear();
            // Text has the form "QUERY|site|t_inv|SELECT|command", e.g. site "3" and command "X"
            // give "QUERY|3|t_inv|SELECT|X"; the site comes from tEnv, while the CSV name uses the
            // siteNumber field.
            string cmd = key + "|" + tEnv.siteNumber + "|t_inv|SELECT|" + rc.command;
            HashStatusAdd(key, cmd);
            try
            {
                if (TortaVio.Util.NetSendCommand(cmd))  // start a request thread which should terminate when connection is lost
                {
                    TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_QUERY);
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            result = cmdResults.cmdSuccess;
            // A relative name, so it resolves against the process's current directory.
            string completePathCSV = "SITEQUERY" + siteNumber + ".csv";
            // Remove old
            try
            {
                if (System.IO.File.Exists(completePathCSV))
                {
                    System.IO.File.Delete(completePathCSV);
                }
            }
            catch (System.Exception) { }
            PendingCommandsExecute_Check(ref result, key, completePathCSV);
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.Query");
        }
        return true;
    }
    /// <summary>
    /// Deletes the file if it exists; failures are reported.
    /// </summary>
    public void PendingCommandsExecute_QUERY_FileDelete(cmdResults result, string completePath)
    {
        try
        {
            if (System.IO.File.Exists(completePath))
            {
                System.IO.File.Delete(completePath);
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.QUERY.FileDelete");
        }
    }
    /// <summary>
    /// Treats rc.command as the file's full path, splits it and waits for the file to appear; the
    /// wait's outcome is not checked, so it returns true and records "Parsed".
    /// </summary>
    public bool PendingCommandsExecute_SENDDATAFILE_FileRetrieve()
    {
        try
        {
            path = "";
            fileName = "";
            completePath = rc.command;
            SplitFilename();
            WaitForFile(limit, cycle);
            HashResultsAdd(rc.key + "|" + rc.command, "Parsed");
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.SendDataFile.FileRetrieve");
        }
        return true;
    }
    /// <summary>
    /// Announces the file as "DATAFILE|fileName|length", e.g. "\Temp\data.txt" of 1234 bytes gives
    /// "DATAFILE|\data.txt|1234"; a missing file or a throwing send returns false.
    /// </summary>
    public bool PendingCommandsExecute_SENDDATAFILE_FileTransfer(ref cmdResults result)
    {
        bool testForTransfer = true;
        try
        {
            string msg = "DATAFILE|";
            long theLen = 0;
            if (path == null)
            { /* relative path */
                path = ".\\";
            }
            if (System.IO.File.Exists(rc.command))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(rc.command);
                theLen = fi.Length;
                msg += fileName + "|" + theLen.ToString();
                try
                {
                    #region Events
                    // The CLEARTOSEND handler is subscribed before the announcement is sent so the
                    // server's answer is caught.
                    TortaVio.Util.ReadFinishedChanged += new TortaVio.Util.ReadFinishedHandler(ReadFinished_SENDDATAFILE_CLEARTOSEND);
                    TortaVio.Util.NetSendCommand(msg);
                    #endregion
                }
                catch (System.Exception)
                {
                    testForTransfer = false;
                }
            } // ---------- file exists
            else
            {
                testForTransfer = false;
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.SendDataFile.FileTransfer");
            testForTransfer = false;
        }
        return testForTransfer;
    }
    /// <summary>
    /// Called after a SENDDATAFILE confirmation with the sent file's path.
    /// </summary>
    public void PendingCommandsExecute_SENDDATAFILE_FileDelete(cmdResults result, string completePath)
    {
        try
        {
            if (System.IO.File.Exists(completePath))
            {
                System.IO.File.Delete(completePath);
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendItingCommands.PendingCommandsExecute.SendDataFile.FileDelete");
        }
    }
    /// <summary>
    /// Clearing Processing stops CheckCommandPresent from running further commands until a reply
    /// handler sets it again; the timer is keyed "key|command" with the file path as its parameter.
    /// </summary>
    public bool PendingCommandsExecute_SENDDATAFILE()
    {
        try
        {
            cmdResults result = cmdResults.cmdFail;

            sendDataFileFlag = false;
            Processing = false;
            // --------------- Process of SendDataFile
            HashResultsAdd(rc.key + "|" + rc.command, "Started");
            if (!PendingCommandsExecute_SENDDATAFILE_FileRetrieve())
            {
                #region Events
                // Cannot Retrieve own DataFile
                return false;
                #endregion
            }
            if (!PendingCommandsExecute_SENDDATAFILE_FileTransfer(ref result))
            {
                #region Events
                // Cannot Transfer own DataFile
                return false;
                #endregion
            }
            result = cmdResults.cmdSuccess;
            if (!PendingCommandsExecute_Check(ref result, rc.key + "|" + rc.command, completePath))
            {
                return false;
            }
        }
        catch (System.Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.SendDataFile");
        }
        return true;
    }

    /// <summary>
    /// The dispatch groups return cmdFound for a listed key and cmdNotFound otherwise, and the
    /// caller ignores that value; only HHTCOMMAND, LOGIN, QUERY and SENDDATAFILE run any code.
    /// </summary>
    private cmdResults ProcessCommandsA_C()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            switch (rc.key)
            {

                case "BINARYFILE":
                    break;

                case "CHAT":


                    break;

                case "COMMANDFILE":
                    break;

                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsA-C");

        }
        return RESULT;
    }
    private cmdResults ProcessCommandsD_E()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            switch (rc.key)
            {
                case "DATAFILE":
                    break;

                case "DICTIONARYITEM":
                    break;

                case "DISCONNECT":
                    break;

                case "ERROR":
                    break;

                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsD-E");
        }
        return RESULT;
    }
    private cmdResults ProcessCommandsF_G()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            switch (rc.key)
            {
                case "FETCHEMAIL":
                    break;

                case "FETCHPENDING":
                    break;

                case "FTPSYNCHRONIZE":
                    break;

                case "GETHOSTFILE":
                    break;

                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsF-G");
        }
        return RESULT;
    }
    private cmdResults ProcessCommandsH_I()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            switch (rc.key)
            {
                case "HHTCOMMAND":
                    PendingCommandsExecute_HHTCOMMAND();
                    break;

                case "HHTCLIENTVERSION":
                    break;
                case "ITEMLOOKUP":
                    break;

                case "ITEMSQUERY":
                    break;

                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsH-I");
        }
        return RESULT;
    }
    private cmdResults ProcessCommandsJ_N()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            switch (rc.key)
            {
                case "LINEDROP":
                    break;

                case "LOGIN":
                    PendingCommandsExecute_LOGIN();
                    break;

                case "LOGINTEST":
                    break;

                case "LOGITONSERVER":
                    break;

                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsJ-N");
        }
        return RESULT;
    }
    private cmdResults ProcessCommandsO_R()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            switch (rc.key)
            {
                case "QOHQUERY":
                    break;

                case "QUERY":
                    PendingCommandsExecute_QUERY();
                    break;

                case "REQUESTUSERS":
                    break;
                // Keys of the form "RSP|..." start with R, so they land in this group.
                case "RSP|CLEARTOSEND":
                    break;
                case "RSP|CLEARTOSENDBINARY":
                    break;
                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsO-R");
        }
        return RESULT;
    }
    private cmdResults ProcessCommandsS_Z()
    {
        cmdResults RESULT = cmdResults.cmdFound;
        try
        {
            string key = rc.key;
            // Any key containing SENDDATAFILE runs the send, e.g. "SENDDATAFILE_2", letting
            // several sends wait in the table under distinct keys.
            if (rc.key.IndexOf("SENDDATAFILE", 0, rc.key.Length) != -1)
            {
                key = "SENDDATAFILE";
            }
            switch (key)
            {
                case "SECTION":
                    break;

                case "SENDCOMPLETE":
                    break;

                case "SENDDATAFILE":
                    PendingCommandsExecute_SENDDATAFILE();
                    break;

                case "SYNCHRONIZE":
                    break;

                case "VITEMLOOKUP":
                    break;

                case "XFERCOMPLETE":
                    break;

                default:
                    RESULT = cmdResults.cmdNotFound;
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsS-Z");
        }
        return RESULT;
    }


    /// <summary>
    /// Returns true for every command, so the check in PendingCommandsExecute never stops a
    /// dispatch.
    /// </summary>
    public bool PendingCommandsExecute_Online(string cmd)
    {
        return true;
    }

    /// <summary>
    /// Removes the command before running it, so a failing command is not retried; only the first
    /// letter is upper-cased, and the groups match rc.key as stored, so a lower-case key reaches a
    /// group but matches no case.
    /// </summary>
    public void PendingCommandsExecute()
    {
        try
        {

            ReturnTopOfCommandQueue();
            HashCommandsRemove(rc.key);

            string first1 = rc.key.ToUpper();
            if (!PendingCommandsExecute_Online(first1))
            {
                return;
            }
            // An empty key makes Substring throw, which lands in the catch below and stops the
            // loop.
            string firstLetter = first1.Substring(0, 1);
            switch (firstLetter)
            {
                case "A":
                case "B":
                case "C":
                    ProcessCommandsA_C();
                    break;
                case "D":
                case "E":
                    ProcessCommandsD_E();
                    break;
                case "F":
                case "G":
                    ProcessCommandsF_G();
                    break;
                case "H":
                case "I":
                    ProcessCommandsH_I();
                    break;
                case "J":
                case "K":
                case "L":
                case "M":
                case "N":
                    ProcessCommandsJ_N();
                    break;
                case "O":
                case "P":
                case "Q":
                case "R":
                    ProcessCommandsO_R();
                    break;
                case "S":
                case "T":
                case "U":
                case "V":
                case "W":
                case "X":
                case "Y":
                case "Z":
                    ProcessCommandsS_Z();
                    break;
                default:
                    {
                        // unrecognized command - - - - - -- -- - 
                        MessageBox.Show("Unable to process pending hashtable command: \n" +
                                        " First letter of command must be alpha" + "\n" +
                                        "     Key = " + rc.key + "\n" +
                                        "     Cmd = " + rc.command);
                        // A key not starting with a letter stops the polling loop after the
                        // message is shown.
                        ProcessCommands = false;    // stop ixtalia GlobalCommands.cs
                    }
                    break;
            }
        }
        catch (Exception fail)
        {
            // pending commands exception 
            MessageBox.Show("Error processing pending hashtable command:\n" +
                                        "     Key = " + rc.key + "\n" +
                                        "     Cmd = " + rc.command + "\n" +
                fail.Message);
            ProcessCommands = false;
        }

    }

    /// <summary>
    /// Starts a timer only for cmdSuccess; the timeout is timeOut in seconds or pauseThreadLimit
    /// when empty, and the result is true whenever that test passes, even if starting the timer
    /// throws.
    /// </summary>
    public bool PendingCommandsExecute_Check(ref cmdResults result, string command, string param)
    {
        try
        {
            if (result != cmdResults.cmdSuccess)
            {
                return false;       // userknow error
            }
            pauseThread = new Pause((timeOut != "" ? Convert.ToDouble(timeOut) : pauseThreadLimit), pauseThreadCycle, false, command, param);
            pauseThread.TimerExceeded += new Pause.TimerEventHandler(PendingCommandsExecute_ErrorTimeExceeded);
            pauseThread.CommandConfirmed += new Pause.CommandConfirmedHandler(CommandConfirmed);
            CommandTimer = new System.Threading.Thread(new System.Threading.ThreadStart(pauseThread.Wait));
            CommandTimer.Start();
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.ProcessCommandsExecute.Check");
        }
        return true;
    }
    /// <summary>
    /// Deletes the sent file whatever the result, after the confirmation event has been raised.
    /// </summary>
    public void CommandConfirmed_SENDDATAFILE(cmdResults result, string command, string param, PendingCommandsEventArgs e)
    {
        try
        {
            OnPDASENDDATAFILEConfirmed(this, e);
            PendingCommandsExecute_SENDDATAFILE_FileDelete(result, param);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CommandConfirmed.SendDataFile");
        }
    }
    /// <summary>
    /// Sends text such as "Success|QUERY|SITEQUERY3.csv" to listeners, then signals progress.
    /// </summary>
    public void CommandConfirmed_QUERY(cmdResults result, string command, string param, PendingCommandsEventArgs e)
    {
        try
        {
            OnPDACommandConfirmed(this, new PendingCommandsEventArgs(ReturnResultsString(result) + "|" + command + "|" + param));
            OnPDAProgressComm();
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CommandConfirmed.Query");
        }
    }
    public void CommandConfirmed_HHTCOMMAND(cmdResults result, string command, string param, PendingCommandsEventArgs e)
    {
        try
        {
            OnPDAHHTCOMMANDConfirmed(this, new PendingCommandsEventArgs(ReturnResultsString(result) + "|" + command + "|" + param));
            OnPDAProgressComm();
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CommandConfirmed.HHTCommand");
        }
    }
    /// <summary>
    /// Shows a box for Fail or Timeout, records the result under the full command key, then routes
    /// on the first '|' field; e.g. "SENDDATAFILE|\Temp\a.txt" routes to SENDDATAFILE.
    /// </summary>
    public void CommandConfirmed(cmdResults result, string command, string param)
    {
        try
        {
            string sresult = ReturnResultsString(result);
            if (sresult == "Fail" || sresult == "Timeout")
            {
                MessageBox.Show("Unable to process command: " + command + "\n Command " + sresult, "IXTALIA Command failure");
            }
            // For HHTCOMMAND with several files, each confirmation overwrites the same
            // "HHTCOMMAND" result.
            HashResultsSet(command, ReturnResultsString(result));
            PendingCommandsEventArgs e = new PendingCommandsEventArgs(command);
            string[] commandArray = command.Split('|');
            string commandKey = (commandArray[0].IndexOf("SENDDATAFILE") != -1) ? "SENDDATAFILE" : commandArray[0];
            switch (commandKey)
            {
                case "SENDDATAFILE":
                    CommandConfirmed_SENDDATAFILE(result, command, param, e);
                    break;

                case "QUERY":
                    CommandConfirmed_QUERY(result, command, param, e);
                    break;
                case "HHTCOMMAND":
                    CommandConfirmed_HHTCOMMAND(result, command, param, e);
                    break;
                default:
                    MessageBox.Show("Unrecognized command returned from\n" +
                                    " PendingCommands background processing" + "\n" +
                                    " Command: " + commandArray[0]);
                    break;
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.CommandConfirmed");
        }


    }
    /// <summary>
    /// Records "Timeout" under the command key, then raises the per-instance timeout event.
    /// </summary>
    public void PendingCommandsExecute_ErrorTimeExceeded(string command)
    {
        try
        {
            HashResultsSet(command, ReturnResultsString(cmdResults.cmdTimeout));
            OnPDATimerExceeded(command);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsExecute.ErrorTimeExceeded");
        }
    }

    /// <summary>
    /// Bit flags that can be combined; hashAll has every low bit set, so it selects all three
    /// tables.
    /// </summary>
    public enum hashTables
    {
        hashCommands = 0x1,
        hashResults = 0x2,
        hashStatus = 0x4,
        hashAll = 0xffff
    }

    /// <summary>
    /// Clears each selected table, e.g. hashCommands|hashStatus (0x5) clears commands and status
    /// but keeps results, then raises one Redraw.
    /// </summary>
    public void PendingCommandsClear(hashTables mode)
    {
        // clear the pending commands, results and statuses
        try
        {
            if ((mode & hashTables.hashCommands) == hashTables.hashCommands)
            {
                HashCommands.Clear();
            }
            if ((mode & hashTables.hashResults) == hashTables.hashResults)
            {
                HashResults.Clear();
            }
            if ((mode & hashTables.hashStatus) == hashTables.hashStatus)
            {
                HashStatus.Clear();
            }
            OnRedraw(null, null);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.PendingCommandsClear");
        }
    }
    /// <summary>
    /// Splits at the last backslash and keeps it on the name: "\Temp\data.txt" gives path "\Temp"
    /// and "\data.txt"; "data.txt" or "\data.txt" give path "." and the whole string.
    /// </summary>
    public void SplitFilename()
    {
        try
        {
            int j = 0;

            // Starting at 1 means a backslash at index 0 never counts, so j stays 0 for a
            // root-level path.
            for (int i = 1; i < completePath.Length; i++)
            {
                if (completePath[i] == '\\')
                {
                    j = i;
                }
            }

            path = (j != 0) ? completePath.Substring(0, j) : ".";
            fileName = completePath.Substring(j, completePath.Length - j);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.SplitFilename");
        }
    }
    /// <summary>
    /// Checks up to three times and sleeps timeWait seconds after each miss, so a missing file
    /// costs up to 3 * timeWait, e.g. 18 s with a limit of 6.
    /// </summary>
    public bool WaitForFile(double timeWait, double timeCheck)
    {
        bool result = false;
        try
        {
            for (int i = 3; i > 0; i--)
            {
                if (!System.IO.File.Exists(completePath))
                {
                    Sleep(timeWait, (int)timeCheck, false);
                }
                else
                {
                    result = true;
                    break;
                }
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.WaitForFile");
        }
        return result;
    }

    /// <summary>
    /// Switches between the wait cursor and the default cursor.
    /// </summary>
    public void HourGlass(bool curState)
    {
        try
        {
            Cursor.Current = (curState ? Cursors.WaitCursor : Cursors.Default);
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.HourGlass");
        }
    }

    /// <summary>
    /// Blocks the calling thread until timeWait seconds pass, checking every timeCheck ms, so it
    /// can overrun by up to one step: 6 s with 4000 ms steps takes about 8 s.
    /// </summary>
    public void Sleep(double timeWait, int timeCheck, bool flagHourGlass)
    {
        try
        {
            DateTime now = new DateTime();
            DateTime theTime = new DateTime();
            if (flagHourGlass)
            {
                HourGlass(true);
            }
            now = System.DateTime.Now;
            theTime = now;
            theTime = theTime.AddSeconds(timeWait);
            while (System.DateTime.Now < theTime)
            {
                System.Threading.Thread.Sleep(timeCheck);
            }
            if (flagHourGlass)
            {
                HourGlass(false);
            }
        }
        catch (Exception fail)
        {
            PDAClient.IXTALIA.ExceptionHandler(fail, "PendingCommands.Sleep");
        }
    }
    #endregion
}
