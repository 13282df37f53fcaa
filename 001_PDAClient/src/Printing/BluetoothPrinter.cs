/*
 * Finds Bluetooth printers and opens an RFCOMM stream socket to one through Winsock calls into
 * WS2.dll, with bthutil.dll used to switch the radio on. A constructor loads the saved printer
 * address from settings and, if none is stored, shows a discovery form. DiscoverPrinter starts
 * Winsock and runs a Bluetooth device lookup. It keeps devices whose class of device marks a
 * printer and whose name passes the model filters, then either hands them to the form or connects
 * to one given address. MakeConnection fills the address and security buffers and connects, and
 * SendBytes then writes raw bytes. Winsock start state, the lookup handle and a count of open
 * sockets are static and shared by all instances, so Winsock is shut down only when no instance
 * still holds a connected socket.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Threading;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace PDAClient.Printing
{
  /// <summary>
  /// Implements the belt printer interface for a Bluetooth link. Each instance owns at most one
  /// socket and its own unmanaged buffers, while Winsock startup is shared across instances.
  /// </summary>
  public class BluetoothPrinter : PrintUtils.IBeltPrinter
  {
    #region Class objects
    /// <summary>
    /// Receives the data WSAStartup writes. Only wVersion and wHighVersion are read, to log the
    /// version and check it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class WSAData
    {
      public short wVersion;
      public short wHighVersion;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
      public Byte[] szDescription;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 129)]
      public Byte[] szSystemStatus;
      public short iMaxSockets;
      public short iMaxUdpDg;
      public IntPtr lpVendorInfo = IntPtr.Zero;
    }

    /// <summary>
    /// Carries no StructLayout attribute and is never marshalled; only sa_family is filled in, from
    /// a raw Int16 read.
    /// </summary>
    internal class sockaddr
    {
      public short sa_family;
      public Byte[] sa_data;
    }

    /// <summary>
    /// Bluetooth socket address passed to connect. The GUID bytes are written at offset 16 of the
    /// unmanaged copy, where serviceClassId falls in this layout after the family and the 8-byte
    /// btAddr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class SOCKADDR_BTH
    {
      public short sa_family;
      public long btAddr;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      public Byte[] serviceClassId;
      public int port;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class SOCKET_ADDRESS
    {
      public IntPtr lpSockaddr;
      public int iSockaddrLength;
    }

    /// <summary>
    /// The two 8-byte arrays hold the raw bytes of a SOCKET_ADDRESS (pointer plus length), which
    /// DiscoverPrinter copies out and re-reads as that type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class CSADDR_INFO
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
      public Byte[] bytesLocalAddr;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
      public Byte[] bytesRemoteAddr;
      public int iSocketType;
      public int iProtocol;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class BthInquiryResult
    {
      public long ba;
      public int cod;
      public short clock_offset;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public Byte[] bytesPageScanInfo;
    }

    /// <summary>
    /// Read from the lpBlob of each lookup result; ba is the device address used for pairing and
    /// connecting, and cod is tested against COD_PRINTER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class ActualBthInquiryResult
    {
      public long unknown = 0;
      public long ba = 0; // Actual Address found (not necessarily the address compared)
      public int cod = 0; // Class of Device
    }


    /// <summary>
    /// Unicode charset, so the instance name pointer is read back with PtrToStringUni. The same
    /// layout serves both as the lookup restriction and as the result buffer header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WSAQUERYSET
    {
      public int dwSize;
      public IntPtr szServiceInstanceName = IntPtr.Zero;
      public IntPtr lpServiceClassId = IntPtr.Zero;
      public IntPtr lpVersion = IntPtr.Zero;
      public IntPtr lpszComment = IntPtr.Zero;
      public int dwNameSpace;
      public IntPtr lpNSProviderId = IntPtr.Zero;
      public IntPtr lpszContext = IntPtr.Zero;
      public int dwNumberOfProtocols;
      public IntPtr lpafpProtocols = IntPtr.Zero;
      public IntPtr lpszQueryString = IntPtr.Zero;
      public int dwNumberOfCsAddrs;
      public IntPtr lpcsaBuffer = IntPtr.Zero;
      public int dwOutputFlags;
      public IntPtr lpBlob = IntPtr.Zero;
    }

    /// <summary>
    /// Passed with SO_BTH_SET_PIN; iLength gives how many bytes of caData count, and Cleanup sets
    /// it to 0 to clear them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class BTH_SOCKOPT_SECURITY
    {
      public Int32 iLength;
      public long btAddr;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      public Byte[] caData;
    }
    #endregion

    #region DLL Definitions
    [DllImport("WS2.dll")]
    private static extern int WSAGetLastError();

    [DllImport("WS2.dll")]
    private static extern int WSAStartup(
      short wVersionRequested,
      IntPtr lpWSAData);

    [DllImport("WS2.dll")]
    private static extern int WSACleanup();

    [DllImport("WS2.dll", CharSet = CharSet.Unicode)]
    private static extern int WSALookupServiceBegin(
      IntPtr qsRestrictions,
      int dwControlFlags,
      out IntPtr lphLookup);

    [DllImport("WS2.dll", CharSet = CharSet.Unicode)]
    private static extern int WSALookupServiceNext(
      IntPtr lphLookup,
      int dwFlags,
      ref int dwBufferLength,
      IntPtr results);

    [DllImport("WS2.dll")]
    private static extern int WSALookupServiceEnd(
      IntPtr lphLookup);

    [DllImport("WS2.dll")]
    private static extern int socket(
      int af,
      int type,
      int protocol);

    [DllImport("WS2.dll")]
    private static extern int getsockopt(
      int socket,
      int level,
      int optname,
      IntPtr optval,
      IntPtr optlen);

    [DllImport("WS2.dll")]
    private static extern int setsockopt(
      int socket,
      int level,
      int optname,
      IntPtr optval,
      int optlen);

    [DllImport("WS2.dll")]
    private static extern int closesocket(
      int socket);

    [DllImport("WS2.dll")]
    private static extern int connect(
      int socket,
      IntPtr name,
      int namelen);

    [DllImport("WS2.dll")]
    private static extern int send(
      int socket,
      IntPtr buffer,
      int bufferlen,
      int flags);

    [DllImport("WS2.dll")]
    private static extern int recv(
      int socket,
      IntPtr socketbuffer,
      int bufferlen,
      int flags);

    /// <summary>
    /// Reads the radio mode as one of the BTH_* values below, returning 0 on success.
    /// </summary>
    [DllImport("bthutil.dll")]
    private static extern int BthGetMode(out int dwMode);

    [DllImport("bthutil.dll")]
    private static extern int BthSetMode(int dwMode);   // Used 1 to set

    [DllImport("coredll.dll")]
    private static extern int CloseHandle(int handle);

    #endregion

    #region Constants
    private const int LUP_CONTAINERS = 0x0002;
    private const int LUP_NOCONTAINERS = 0x0004;
    private const int NS_BTH = 16;
    private const Int16 AF_BTH = 32;
    private const int SOCK_STREAM = 1;
    private const int BTHPROTO_RFCOMM = 3;
    private const int SO_BTH_SET_PIN = 0x0003;
    private const int SOL_RFCOMM = 3;
    private const int SO_BTH_AUTHENTICATE = 0x0001;
    private const int SO_BTH_ENCRYPT = 0x0002;
    private const int SO_BTH_GET_PAGE_TO = 26;
    private const int SO_BTH_SET_AUTHN_ENABLE = 34;
    private const int SO_BTH_SET_SECURITY_LEVEL = 44;
    private const int INVALID_SOCKET = -1;
    private const int LUP_RETURN_NAME = 0x00000010;
    private const int LUP_RETURN_ADDR = 0x00000100;
    private const int LUP_RETURN_BLOB = 0x00000200;
    private const int LUP_NEAREST = 0x00000008;
    private const int BTHNS_LUP_RESET_ITERATOR = 0x00010000;
    private const int BTHNS_LUP_NO_ADVANCE = 0x00020000;
    private const int COD_MAJOR_SERVICE_RENDERING = 0x00040000;
    private const int COD_IMAGING_DEVICE = 1536;
    private const int COD_MINOR_PRINTER = 128;
    /// <summary>
    /// All three bits must be present in a device's class for it to count as a printer: 0x40000 |
    /// 0x600 | 0x80 = 0x40680.
    /// </summary>
    private const int COD_PRINTER = COD_MAJOR_SERVICE_RENDERING|COD_IMAGING_DEVICE|COD_MINOR_PRINTER;


    /// <summary>
    /// Winsock constants 
    /// </summary>
    private const int WSA_NOT_ENOUGH_MEMORY = 8;
    private const int WSA_INVALID_PARAMETER = 87;
    private const int WSAEINTR = 10004;
    private const int WSAEFAULT = 10014;
    private const int WSAEINVAL = 10022;
    private const int WSAECONNABORTED = 10053;
    /// <summary>
    /// Returned by connect when the printer does not accept the connection; MakeConnection retries
    /// only on WSAEINTR, so this ends its attempts at once.
    /// </summary>
    private const int WSAECONNREFUSED = 10061;    // Cannot connect to printer
    private const int WSAEPROCLIM = 10067;
    private const int WSASYSNOTREADY = 10091;
    private const int WSAVERNOTSUPPORTED = 10092;
    private const int WSANOTINITIALISED = 10093;
    private const int WSAENOMORE = 10102;
    private const int WSA_E_NO_MORE = 10110;
    private const int WSASERVICE_NOT_FOUND = 10108;
    private const int WSANO_DATA = 11004;

    /// <summary>
    /// Values read and set through BthGetMode and BthSetMode; EnableBluetooth moves a radio at 0 to
    /// 1.
    /// </summary>
    private const int BTH_POWER_OFF = 0;  // Not Connectable or Discoverable
    private const int BTH_CONNECTABLE = 1;  // connectable but not discoverable
    private const int BTH_DISCOVERABLE = 2;   // discoverable and connectable
    #endregion

    #region Variables
    /// <summary>
    /// 0 only while this class has Winsock started; StartWinsock sets it and EndWinsock puts it
    /// back to -1.
    /// </summary>
    static private int startResult = -1;
    /// <summary>
    /// Number of instances holding a connected socket; changed through Interlocked and checked
    /// before shutting Winsock down.
    /// </summary>
    static private int openSockets = 0;
    /// <summary>
    /// The lookup restriction buffer and handle are static, so only one lookup can be active at a
    /// time; EndLookup frees and zeroes both.
    /// </summary>
    static private IntPtr pRestrictions = IntPtr.Zero;
    static private IntPtr valHandle = IntPtr.Zero;

    /// <summary>
    /// Replaced in Init by the filter for the configured model; an empty value accepts any name.
    /// </summary>
    private string filterName = "TM-P60";
    private System.Collections.Generic.List<string> filterOut = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Set by the constructor that takes a form, to the result of its discovery run.
    /// </summary>
    public bool bDiscoveryStatus;

    /// <summary>
    /// Saved or discovered printer address; 0 means no printer, which makes TryMakeConnection fail
    /// at once.
    /// </summary>
    private Int64 bthAddress = 0;
    private string bthSerialNo = "";
    /// <summary>
    /// Non-zero only during RediscoverPrinter; DiscoverPrinter then connects to the device with
    /// this address rather than listing devices.
    /// </summary>
    private Int64 filterAddress = 0;

    private string bthPrefix = "";

    private Guid serviceID = new Guid("00001101-0000-1000-8000-00805F9B34FB");

    /// <summary>
    /// Holds INVALID_SOCKET whenever no socket is open; SendBytes and Cleanup both check it.
    /// </summary>
    private Int32 socketNumber = INVALID_SOCKET;
    /// <summary>
    /// Makes sure each instance adds to openSockets at most once, however many times it reconnects.
    /// </summary>
    private bool socketCounted = false;
    private BTH_SOCKOPT_SECURITY sockoptSecurity = new BTH_SOCKOPT_SECURITY();
    private Int32 sockoptSecuritySize = Marshal.SizeOf(typeof(BTH_SOCKOPT_SECURITY));
    /// <summary>
    /// Unmanaged copies of the security option, the integer option value and the socket address;
    /// Reinit allocates them when zero and Cleanup frees and zeroes them.
    /// </summary>
    private IntPtr pSktSec = IntPtr.Zero;
    private IntPtr pSktOpt = IntPtr.Zero;
    private IntPtr pSktOptLen = IntPtr.Zero;

    private Int32 sockaddrSize = Marshal.SizeOf(typeof(SOCKADDR_BTH));
    private SOCKADDR_BTH socketAddress = new SOCKADDR_BTH();
    private IntPtr pSocketAddr = IntPtr.Zero;
    #endregion

    #region Constructors
    /// <summary>
    /// Loads the saved printer. If no address is stored, it shows the discovery form modally and
    /// then reads the settings again to pick up whatever printer was chosen there.
    /// </summary>
    public BluetoothPrinter()
    {
      Init();
      if (bthAddress == 0)       // No printer paired
      {
        frmBluetoothDiscovery btReqForm = new frmBluetoothDiscovery();
        btReqForm.BthPrinter = this;
        HHSUtils2.ShowDialog(btReqForm);
        var info = BluetoothUtils.GetCurrentBluetoothSettings(bthPrefix);
        bthAddress = HHSUtils2.TryConvertToInt64(info.Address, 0);
        bthSerialNo = info.SerialNo;
      }
    }

    /// <summary>
    /// Runs discovery straight away when a form is given, so devices appear in that form; with null
    /// only the settings are loaded.
    /// </summary>
    public BluetoothPrinter(frmBluetoothDiscovery btForm)
    {
      Init();
      if (btForm != null)
        bDiscoveryStatus = DiscoverPrinter(btForm);
    }

    /// <summary>
    /// The configured belt printer type drives the settings prefix and both name filters.
    /// TryConvertToInt64 with default 0 turns a missing or unparsable address into "no printer".
    /// </summary>
    private void Init()
    {
      string beltPrinter = DBInstance.MainDB.GetSetting("beltPrinter");
      bthPrefix = PrintUtils.ReturnBluetoothPrefix(PrintUtils.ReturnBeltPrinterType(beltPrinter));
      // Discovery lists the chosen model's printers: the names PrintUtils gives for it, without
      // the names it leaves out.
      filterName = PrintUtils.ReturnBluetoothFilter(PrintUtils.ReturnBeltPrinterType(beltPrinter));
      filterOut = PrintUtils.ReturnBluetoothFilterOut(PrintUtils.ReturnBeltPrinterType(beltPrinter));
      var info = BluetoothUtils.GetCurrentBluetoothSettings(bthPrefix);
      bthAddress = HHSUtils2.TryConvertToInt64(info.Address, 0);
      bthSerialNo = info.SerialNo;
      Reinit();
    }

    /// <summary>
    /// Allocates only the buffers that are currently zero, so it can run again after Cleanup has
    /// freed them, as TryMakeConnection does.
    /// </summary>
    private void Reinit()
    {
      if (pSktSec == IntPtr.Zero)
        pSktSec = HHSUtils2.HAllocateAndZeroMemory(sockoptSecuritySize);
      if (pSocketAddr == IntPtr.Zero)
        pSocketAddr = HHSUtils2.HAllocateAndZeroMemory(sockaddrSize);
    }

    /// <summary>
    /// Runs Cleanup so the socket and unmanaged buffers are released even if no caller did so.
    /// </summary>
    ~BluetoothPrinter()
    {
      Cleanup();
    }
      #endregion

    #region PrintUtils.IBeltPrinter implementation
    /// <summary>
    /// Empty virtual body, so on this class the call prints nothing; a subclass has to override it
    /// to produce output.
    /// </summary>
    public virtual void PrintLabel(string price, string description, string barcode)
    {
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Sets filterAddress and executes DiscoverPrinter.
    /// </summary>
    /// <param name="printerAddr"></param>
    public bool RediscoverPrinter(Int64 printerAddr)
    {
      // Runs without a form, so a device is not listed but connected to once its address matches.
      try
      {
        filterAddress = printerAddr;
        return DiscoverPrinter(null);
      }
      catch (Exception)
      {
        return false;
      }
      finally
      {
        // Runs after the return value is computed, so later discoveries go back to listing every
        // matching device.
        filterAddress = 0;
      }
    }

    /// <summary>
    /// Reports whether a Bluetooth lookup can be started, for example false when Bluetooth is
    /// disabled or no device answers.
    /// </summary>
    public static bool BluetoothAvailable()
    {
      // Remembers whether Winsock was already running; if it was (olds is 0) it is left running,
      // otherwise the start made here is undone.
      int olds = startResult;
      try
      {
        if (StartWinsock(false))
          return StartLookup(false);
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        EndLookup();
        if (olds != 0)
          EndWinsock();
      }
      return false;
    }


    /// <summary>
    /// Returns at once if Winsock is already started. Otherwise it requests version 2.2 and either
    /// throws or returns false on failure, depending on bThrowException.
    /// </summary>
    static private bool StartWinsock(bool bThrowException)
    {
      if (startResult == 0)
        return true;
      WSAData wsaData;
      Int32 wsaDataSize = Marshal.SizeOf(typeof(WSAData));
      IntPtr pWsaData = HHSUtils2.HAllocateAndZeroMemory(wsaDataSize);
      try
      {
        startResult = WSAStartup(0x0202, pWsaData);
        if (startResult != 0)
        {
          string strError = "Unknown error";
          switch (startResult)
          {
            case WSASYSNOTREADY:
              strError = "The network is not ready for communication.";
              break;
            case WSAVERNOTSUPPORTED:
              strError = "Winsock version 2.2 is not supported on this device.";
              break;
            case WSAEPROCLIM:
              strError = "The limit on Windows Sockets tasks has been reached.";
              break;
            case WSAEFAULT:
              strError = "Invalid parameter.";
              break;
            default:
              strError += " (" + startResult.ToString() + ")";
              break;
          }
          if (bThrowException)
            throw new Exception("Bluetooth startup error=" + strError);
          return false;
        }
        wsaData = (WSAData)Marshal.PtrToStructure(pWsaData, typeof(WSAData));
        // Splits each version word into its two bytes; a word of 0x0202 gives 2 and 2, which
        // passes the check below.
        int hVersion = wsaData.wVersion / 0x100;
        int lVersion = wsaData.wVersion & 0xFF;
        int hHighVersion = wsaData.wHighVersion / 0x100;
        int lHighVersion = wsaData.wHighVersion & 0xFF;
        ExceptionLoggingService.Instance.WriteLog(LogP.Debug, "WSAStartup version=" + hVersion.ToString() + "." + lVersion.ToString() + " highest=" + hHighVersion.ToString() + "." + lHighVersion.ToString());
        if (hVersion < 2 || lVersion < 2)
        {
          if (bThrowException)
            throw new Exception("Winsock version 2.2 is not supported on this device.");
          return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        Marshal.FreeHGlobal(pWsaData);
      }
    }

    /// <summary>
    /// Turns the radio on if needed and begins a device lookup in the Bluetooth namespace, leaving
    /// the handle in valHandle for WSALookupServiceNext. The caller must call EndLookup afterwards
    /// to free pRestrictions and end the handle.
    /// </summary>
    static private bool StartLookup(bool bShowMessages)
    {
      EnableBluetooth();

      int wsaQuerySize = Marshal.SizeOf(typeof(WSAQUERYSET));
      pRestrictions = Marshal.AllocHGlobal(wsaQuerySize);

      WSAQUERYSET wsaRestrictions = new WSAQUERYSET();
      // LUP_CONTAINERS asks for device entries rather than services on a device.
      int dwControlFlags = LUP_CONTAINERS;
      wsaRestrictions.dwSize = Marshal.SizeOf(typeof(WSAQUERYSET));
      wsaRestrictions.dwNameSpace = NS_BTH;
      wsaRestrictions.lpcsaBuffer = IntPtr.Zero;
      Marshal.StructureToPtr(wsaRestrictions, pRestrictions, false);

      Int32 lookupResult = WSALookupServiceBegin(pRestrictions, dwControlFlags, out valHandle);
      ExceptionLoggingService.Instance.WriteLog(LogP.Debug, "WSALookupServiceBegin<" + lookupResult.ToString() + " handle=" + valHandle.ToString() + " dwSize=" + wsaRestrictions.dwSize.ToString());
      if (lookupResult != 0)
      {
        string strError = "Unknown error";
        int winSockErrCode = WSAGetLastError();
        switch (winSockErrCode)
        {
          case WSA_INVALID_PARAMETER:
            // On OS major version 7 and later the message points to the control panel, and below 7
            // it says Bluetooth is absent. This case and the not-found case return false, while
            // the other errors throw.
            strError = HHSUtils2.OSMajorVersion() < 7 ? "Bluetooth is not available on this device." : "Be sure Bluetooth is enabled in the control panel then try again.";
            ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "StartLookup<"+strError);
            if (bShowMessages)
              MessageBox.Show(strError);
            return false;
          case WSA_NOT_ENOUGH_MEMORY:
            strError = "Not enough memory to complete the Bluetooth operation.";
            break;
          case WSAEINVAL:
            strError = "Invalid parameter in WSALookupServiceBegin call.";
            break;
          case WSANO_DATA:
            strError = "Host unreachable.";
            break;
          case WSANOTINITIALISED:
            strError = "Not initialized. Call WSAStartup first.";
            break;
          case WSASERVICE_NOT_FOUND:
            strError = "No Bluetooth devices detected. Be sure the printer is in range and the power is on.";
            ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "StartLookup<" + strError);
            if (bShowMessages)
              MessageBox.Show(strError);
            return false;
          default:
            strError += " (" + winSockErrCode.ToString() + ")";
            break;
        }
        ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "StartLookup<" + strError);
        throw new Exception("Bluetooth lookup error=" + strError);
      }
      return true;
    }

    /// <summary>
    /// Frees the restriction buffer and ends the lookup, zeroing both statics. It does nothing for
    /// parts already cleared, so repeated calls are harmless.
    /// </summary>
    static private void EndLookup()
    {
      if (pRestrictions != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(pRestrictions);
        pRestrictions = IntPtr.Zero;
      }
      if (valHandle != IntPtr.Zero)
      {
        int lookupResult = WSALookupServiceEnd(valHandle);
        valHandle = IntPtr.Zero;
        ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "WSALookupServiceEnd<" + lookupResult.ToString());
      }
    }

    /// <summary>
    /// Returns true after walking every device when no filterAddress is set, and with a
    /// filterAddress it returns MakeConnection's result when the device is found, or false
    /// otherwise. Any exception is reported and gives false. Cancellation through frmCentral is
    /// checked only when a form is given.
    /// </summary>
    public bool DiscoverPrinter(frmBluetoothDiscovery btForm)
    {
      // On a 32-bit device WSAQUERYSET marshals to 15 four-byte fields, 60 bytes, so the first
      // buffer is 1084 bytes.
      int initialPqSize = (Marshal.SizeOf(typeof(WSAQUERYSET)) + 1024);  // Try extra padding for bigger response
      IntPtr pqSet = HHSUtils2.HAllocateAndZeroMemory(initialPqSize);
      // Winsock is shut down in the finally block only if it was not running on entry and no
      // socket is still connected.
      int olds = startResult;

      ExceptionLoggingService.Instance.BeginAction("DiscoverPrinter");
      try
      {
        if (btForm != null && frmCentral.CancelBTDiscoveryInProgress)
        {
          ExceptionLoggingService.Instance.WriteLog(LogP.Warning, "Discovery cancelled<BeginAction");
          return false;
        }

        if (StartWinsock(true))
        {
          bool blnMoreSizeRequired;
          // Each pass runs a full lookup. A pass ends early, to be repeated with a bigger buffer,
          // when WSALookupServiceNext reports that it needs more than initialPqSize.
          do
          {
            if (btForm != null && frmCentral.CancelBTDiscoveryInProgress)
            {
              ExceptionLoggingService.Instance.WriteLog(LogP.Warning, "Discovery cancelled<StartWinsock");
              return false;
            }

            int pqSize = initialPqSize;
            if (!StartLookup(true))
              return false;

            int dwControlFlags;
            dwControlFlags = (LUP_RETURN_NAME | LUP_RETURN_ADDR | LUP_RETURN_BLOB);


            WSAQUERYSET wsaresults = new WSAQUERYSET();
            blnMoreSizeRequired = false;
            bool retriedInvalidParameter = false;

            ExceptionLoggingService.Instance.WriteLog(LogP.Debug,"pqSize=" + pqSize.ToString());
            while (true)
            {
              // The header is rebuilt before every call because the previous result overwrote the
              // buffer.
              wsaresults = new WSAQUERYSET();
              wsaresults.dwSize = Marshal.SizeOf(typeof(WSAQUERYSET));
              wsaresults.dwNameSpace = NS_BTH;
              wsaresults.lpBlob = IntPtr.Zero;
              Marshal.StructureToPtr(wsaresults, pqSet, false);

              // pqSize is passed by ref; on failure it can come back larger, giving the size the
              // call needs.
              Int32 lookupResult = WSALookupServiceNext(valHandle, dwControlFlags, ref pqSize, pqSet);
              Int32 winError = (lookupResult == 0) ? 0 : WSAGetLastError();
              if (btForm != null && frmCentral.CancelBTDiscoveryInProgress)
              {
                ExceptionLoggingService.Instance.WriteLog(LogP.Warning, "Discovery cancelled<WSALookupServiceNext");
                return false;
              }
              if (lookupResult == 0)
              {
                wsaresults = (WSAQUERYSET)Marshal.PtrToStructure(pqSet, typeof(WSAQUERYSET));
                if (wsaresults.szServiceInstanceName != IntPtr.Zero)
                {
                  string foundName = Marshal.PtrToStringUni(wsaresults.szServiceInstanceName);
                  ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "WSALookupServiceNext<szServiceInstanceName=" + foundName);
                  if (wsaresults.lpcsaBuffer != IntPtr.Zero)
                  {
                    CSADDR_INFO csInfo = (CSADDR_INFO)Marshal.PtrToStructure(wsaresults.lpcsaBuffer, typeof(CSADDR_INFO));
                    Int32 sockAddrSize = Marshal.SizeOf(typeof(SOCKET_ADDRESS));
                    IntPtr sockAddrBuf = HHSUtils2.HAllocateAndZeroMemory(sockAddrSize);
                    try
                    {
                      // bytesRemoteAddr holds the 8 bytes of a 32-bit SOCKET_ADDRESS; where a pointer is
                      // wider the rest of the buffer stays zero (length 0), so only the log line below
                      // is skipped.
                      Marshal.Copy(csInfo.bytesRemoteAddr, 0, sockAddrBuf, Math.Min(sockAddrSize, csInfo.bytesRemoteAddr.Length));
                      SOCKET_ADDRESS sockAddrTmp = (SOCKET_ADDRESS)Marshal.PtrToStructure(sockAddrBuf, typeof(SOCKET_ADDRESS));
                      // A length of 2 or less cannot hold more than the family field, so the
                      // address is not read.
                      if (sockAddrTmp.iSockaddrLength > 2)
                      {
                        sockaddr sockAddr = new sockaddr();
                        sockAddr.sa_family = Marshal.ReadInt16(sockAddrTmp.lpSockaddr);
                        if (sockAddr.sa_family == AF_BTH)
                        {
                          if (Marshal.SizeOf(typeof(SOCKADDR_BTH)) == sockAddrTmp.iSockaddrLength)
                          {
                            SOCKADDR_BTH sockAddrBth = (SOCKADDR_BTH)Marshal.PtrToStructure(sockAddrTmp.lpSockaddr, typeof(SOCKADDR_BTH));
                            ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "WSALookupServiceNext<RemoteAddr btAddr=" + sockAddrBth.btAddr.ToString("X"));
                          }
                        }
                      }
                      if (wsaresults.lpBlob != IntPtr.Zero)
                      {
                        ActualBthInquiryResult BthAddr = (ActualBthInquiryResult)Marshal.PtrToStructure(wsaresults.lpBlob, typeof(ActualBthInquiryResult));
                        ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "WSALookupServiceNext<blob ba=" + BthAddr.ba.ToString("X"));
                        ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "WSALookupServiceNext<blob cod=" + BthAddr.cod.ToString("X"));
                        // For example, a cod of 0x40680 or 0x5A0680 passes, while 0x40600 lacks
                        // the printer minor bit and is skipped.
                        if ((BthAddr.cod & COD_PRINTER) == COD_PRINTER)
                        {
                          // The name must contain filterName (or filterName must be empty) and
                          // must contain none of the filterOut strings.
                          if ((string.IsNullOrEmpty(filterName) || foundName.Contains(filterName)) && !filterOut.Exists(foundName.Contains))
                          {
                            ExceptionLoggingService.Instance.WriteLog(LogP.Info, "PRINTER FOUND>" + foundName);
                            if (filterAddress != 0)  // keep looking until we find the last one paired
                            {
                              if (filterAddress == BthAddr.ba)
                              {
                                bthAddress = BthAddr.ba;
                                return MakeConnection();
                              }
                            }
                            else
                              bthAddress = BthAddr.ba;
                            if (btForm != null)
                              btForm.AddDevice(bthAddress, foundName);
                          }
                        }
                      }
                    }
                    catch (Exception ex)
                    {
                      throw ex;
                    }
                    finally
                    {
                      Marshal.FreeHGlobal(sockAddrBuf);
                    }
                  }
                }
              }
              else
              {
                if (winError == WSAENOMORE || winError == WSA_E_NO_MORE)
                {
                  ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "WSALookupServiceNext<no more");
                  break;
                }
                // A first WSA_INVALID_PARAMETER is retried with a fresh buffer; a second one in the
                // same lookup is a failure like any other.
                if (winError != WSA_INVALID_PARAMETER || retriedInvalidParameter)
                {
                  // Example: if pqSize comes back as 1500 against 1084, the buffer is reallocated
                  // at 1500, the lookup is ended and the outer loop starts a new one; otherwise
                  // the error ends discovery with false.
                  if (pqSize > initialPqSize)
                  {
                    initialPqSize = pqSize;
                    Marshal.FreeHGlobal(pqSet);
                    pqSet = HHSUtils2.HAllocateAndZeroMemory(initialPqSize);
                    EndLookup();
                    blnMoreSizeRequired = true;
                    break;
                  }
                  return false;
                }
                retriedInvalidParameter = true;
              }
              // iterate for more BT devices
              Marshal.FreeHGlobal(pqSet);
              pqSet = HHSUtils2.HAllocateAndZeroMemory(initialPqSize);
            }
          } while (blnMoreSizeRequired);
          return filterAddress == 0;
        }
        return false;
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "DiscoverPrinter");
        return false;
      }
      finally
      {
        Marshal.FreeHGlobal(pqSet);
        EndLookup();
        if (olds != 0 && openSockets == 0)
          EndWinsock();
        ExceptionLoggingService.Instance.EndAction("DiscoverPrinter");
      }
    }

    /// <summary>
    /// Tries up to five times, pausing 500 ms between tries, but only while connect fails with
    /// WSAEINTR; any other error stops at once. On failure it shows a message naming the printer's
    /// serial number if one is known.
    /// </summary>
    public bool MakeConnection()
    {
      int connectResult;
      for (int i = 0; i < 5; ++i)
      {
        connectResult = TryMakeConnection();
        if (connectResult == 0)
          return true;
        if (connectResult != WSAEINTR)
          break;
        System.Threading.Thread.Sleep(500);
        ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "###############MakeConnection retry "+(i+1).ToString());
      }
      if (bthAddress != 0 && !String.IsNullOrEmpty(bthSerialNo))
        HHSUtils2.ShowMessageBox("Cannot connect to " + bthSerialNo + ". Be sure the printer is on and in range.");
      else
        HHSUtils2.ShowMessageBox("No printer paired.");
      return false;
    }

    /// <summary>
    /// Returns 0 when connected, the Winsock error from connect, or INVALID_SOCKET when no address
    /// is set, Winsock cannot start or an exception occurs. Reinit runs first so buffers freed by
    /// an earlier Cleanup are allocated again.
    /// </summary>
    private int TryMakeConnection()
    {
      int err = 0;
      try
      {
        Reinit();
        ExceptionLoggingService.Instance.BeginAction(LogP.Detail, "MakeConnection");
        ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "bthAddr=" + bthAddress.ToString("X"));

        if (bthAddress == 0)             // no printer defined
        {
          return err = INVALID_SOCKET;
        }

        byte[] g = serviceID.ToByteArray();
        if (!StartWinsock(false))
        {
          err = INVALID_SOCKET;
          return err;
        }

        int winError = WSAGetLastError();

        socketAddress.sa_family = AF_BTH;
        socketAddress.btAddr = bthAddress;
        Marshal.StructureToPtr(socketAddress, pSocketAddr, false);

        // Places the service GUID bytes into serviceClassId, 16 bytes from the start of the
        // address buffer.
        for (int j = 0; j < g.Length; j++)
        {
          Marshal.WriteByte(pSocketAddr, j + 16, g[j]);
        }

        // iLength 4 marks four bytes of caData as set; they are written at offset 16, where caData
        // starts.
        sockoptSecurity.btAddr = bthAddress;
        sockoptSecurity.iLength = 4;
        Marshal.StructureToPtr(sockoptSecurity, pSktSec, false);
        for (int j = 0; j < 4; j++)
        {
          Marshal.WriteByte(pSktSec, j + 16, (Byte)0x30);
        }

        socketNumber = socket(AF_BTH, SOCK_STREAM, BTHPROTO_RFCOMM);

        // Each option value below is written into the first byte of this zeroed int-sized buffer,
        // and the rest stays zero.
        pSktOpt = HHSUtils2.HAllocateAndZeroMemory(Marshal.SizeOf(typeof(int)));
        Marshal.WriteByte(pSktOpt, (byte)0x01);
        // Options are set in this order: security level 1, authentication enabled 1, encryption 0,
        // authenticate 1, then the PIN structure. Only the return codes of the later calls are
        // kept, and none of them is checked.
        setsockopt(
          socketNumber,
          SOL_RFCOMM,
          SO_BTH_SET_SECURITY_LEVEL,
          pSktOpt,
          Marshal.SizeOf(typeof(int)));

        Marshal.WriteByte(pSktOpt, (byte)0x01);
        setsockopt(
          socketNumber,
          SOL_RFCOMM,
          SO_BTH_SET_AUTHN_ENABLE,
          pSktOpt,
          Marshal.SizeOf(typeof(int)));

        Marshal.WriteByte(pSktOpt, (byte)0x00);
        int result;
        result = setsockopt(
          socketNumber,
          SOL_RFCOMM,
          SO_BTH_ENCRYPT,
          pSktOpt,
          Marshal.SizeOf(typeof(int)));

        Marshal.WriteByte(pSktOpt, (byte)0x01);
        result = setsockopt(
          socketNumber,
          SOL_RFCOMM,
          SO_BTH_AUTHENTICATE,
          pSktOpt,
          Marshal.SizeOf(typeof(int)));

        result = setsockopt(
          socketNumber,
          SOL_RFCOMM,
          SO_BTH_SET_PIN,
          pSktSec,
          sockoptSecuritySize);

        ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "socketNumber=" + socketNumber.ToString());

        // The size passed is the managed layout size of SOCKADDR_BTH, matching the buffer Reinit
        // allocated.
        result = connect(socketNumber, pSocketAddr, sockaddrSize);
        if (result != 0)
        {
          winError = WSAGetLastError();
          ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "###############MakeConnection>Bluetooth connect error=" + winError.ToString());
          return err = winError;
        }

        ExceptionLoggingService.Instance.WriteLog(LogP.Info, "MakeConnection succeeded");
        // Counts this instance as holding a socket, which keeps Winsock from being shut down by
        // DiscoverPrinter or by another instance's Cleanup.
        if (!socketCounted)
        {
          socketCounted = true;
          Interlocked.Increment(ref openSockets);
        }
        // Waits one second after a successful connect before returning success.
        System.Threading.Thread.Sleep(1000);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "DiscoverPrinter>MakeConnection");
        err = INVALID_SOCKET;
        return err;
      }
      finally
      {
        ExceptionLoggingService.Instance.EndAction(LogP.Detail, "MakeConnection");
      }
      return err;
    }

    /// <summary>
    /// Copies the bytes to unmanaged memory, sends them in one send call and frees the copy. It
    /// returns send's result, or 0 when no socket is open.
    /// </summary>
    public int SendBytes(ByteConverter bytes, bool bClear)
    {
      if (socketNumber != INVALID_SOCKET)
      {
        int cb = bytes.Length();
        IntPtr p = HHSUtils2.HAllocateMemoryAndCopyBytes(bytes.GetBytes(bClear));
        int cbSent = send(socketNumber, p, cb, 0);
        Marshal.FreeHGlobal(p);
        return cbSent;
      }
      return 0;
    }

    /// <summary>
    /// If a PIN was set, it first turns authentication off and clears the PIN (iLength 0), then
    /// closes the socket and takes this instance out of openSockets. Each buffer pointer is zeroed
    /// after freeing so a second call skips it, and Winsock ends only when no socket remains
    /// counted.
    /// </summary>
    public void Cleanup()
    {
      if (socketNumber != INVALID_SOCKET)
      {
        ExceptionLoggingService.Instance.WriteLog(LogP.Debug, "BluetoothPrinter.Cleanup socketNumber=" + socketNumber.ToString());
        if (sockoptSecurity.iLength > 0)
        {
          Marshal.WriteByte(pSktOpt, (byte)0x00);
          setsockopt(
            socketNumber,
            SOL_RFCOMM,
            SO_BTH_SET_AUTHN_ENABLE,
            pSktOpt,
            Marshal.SizeOf(typeof(int)));

          sockoptSecurity.iLength = 0;
          Marshal.StructureToPtr(sockoptSecurity, pSktSec, false);
          setsockopt(
            socketNumber,
            SOL_RFCOMM,
            SO_BTH_SET_PIN,
            pSktSec,
            sockoptSecuritySize);
        }
        closesocket(socketNumber);
        CloseHandle(socketNumber);
        socketNumber = INVALID_SOCKET;
        if (socketCounted)
        {
          socketCounted = false;
          Interlocked.Decrement(ref openSockets);
        }
      }
      if (pSktSec != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(pSktSec);
        pSktSec = IntPtr.Zero;
      }
      if (pSktOpt != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(pSktOpt);
        pSktOpt = IntPtr.Zero;
      }
      if (pSktOptLen != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(pSktOptLen);
        pSktOptLen = IntPtr.Zero;
      }
      if (pSocketAddr != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(pSocketAddr);
        pSocketAddr = IntPtr.Zero;
      }
      if (openSockets == 0)
        EndWinsock();
    }

    /// <summary>
    /// Calls WSACleanup only when this class started Winsock, then marks it as not started so the
    /// next StartWinsock calls WSAStartup again.
    /// </summary>
    static private void EndWinsock()
    {
      if (startResult == 0)
      {
        WSACleanup();
        startResult = -1;
      }
    }

    /// <summary>
    /// Only on OS major version above 6. A radio reported in mode 0 is set to connectable; failures
    /// and exceptions are only logged, so the lookup still goes ahead.
    /// </summary>
    static private void EnableBluetooth()
    {
      if (HHSUtils2.OSMajorVersion() > 6)
      {
        try
        {
          int pdwMode = 0;
          int res = BthGetMode(out pdwMode);
          if (res == 0)
          {
            ExceptionLoggingService.Instance.WriteLog(LogP.Detail,"EnableBluetooth>mode=" + pdwMode.ToString());
            if (pdwMode == 0)
            {
              int res2 = BthSetMode(BTH_CONNECTABLE);  // 0 if successful
              ExceptionLoggingService.Instance.WriteLog(LogP.Detail, "EnableBluetooth BthSetMode result (0=success)=" + res2.ToString());
            }
          }
          else
            ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "EnableBluetooth>BthGetMode failed, result=" + res.ToString());
        }
        catch (Exception ex)
        {
          ExceptionLoggingService.Instance.WriteLog(LogP.Normal, "EnableBluetooth exception='" + ex.Message + "'");
        }
      }
    }

    /// <summary>
    /// Writes each value and each subkey name under the given HKEY_LOCAL_MACHINE path to the debug
    /// log, or logs that the key does not exist.
    /// </summary>
    static private void LogRegistryEntry(string subkey)
    {
      RegistryKey key1 = Registry.LocalMachine.OpenSubKey(subkey);
      if (key1 != null)
      {
        string[] entry = key1.GetValueNames();
        string[] subKeys = key1.GetSubKeyNames();
        foreach (string val in entry)
          ExceptionLoggingService.Instance.WriteLog(LogP.Debug, "Registry>" + subkey + " " + val + "=" + key1.GetValue(val).ToString());
        foreach (string sub in subKeys)
          ExceptionLoggingService.Instance.WriteLog(LogP.Debug, "Registry>" + subkey + " subkey=" + sub);
        key1.Close();
      }
      else
        ExceptionLoggingService.Instance.WriteLog(LogP.Debug, "Registry>'" + subkey + "' does not exist");
    }
    #endregion
  }
}
