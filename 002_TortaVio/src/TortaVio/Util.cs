using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;

namespace TortaVio
{
	public class Util
	{
		#region Member variables and their accessors ....
		// define constants to be used within the class itself, and for derived class objects ....
		/// <summary>
		/// Buffer and chunk size used for every network and file read and write.
		/// </summary>
		public const int MAXREAD = 1023;
		public const int MAXCONNRETRY = 10;
		public const string uDelims = "\n\t\0 "; // Line feed, Tab, End-of-buffer, Space ...
		public static string FilePath   = "\\";
		public static string writerFileName = "\\";

		// define triggering events for thread synchronization ....
		public static AutoResetEvent initEvent;
		public static AutoResetEvent dWStatEvent;
		public static AutoResetEvent statusEvent;
		public static AutoResetEvent logEvent;
		public static AutoResetEvent fSyncEvent;
		public static AutoResetEvent fSentEvent;
		public static AutoResetEvent fFetchEvent;
		public static AutoResetEvent finishedEvent;
		public static AutoResetEvent availEvent;
		public static WaitHandle statusHandle;

		public static NetworkStream theN_Stream;
		public static StreamWriter writer;
		static StreamWriter xrefFile;

		static byte[] readbuffer;
		static int recCount = 0;
		public static int ffileSize = 0;
		public static string xfName = null;
		public static string fFileNm = null;	// Name of expected file to be fetched
		public static string fFileSz = null;	// Stated size of expected file to be fetched
		public static string theSiteName = null;
		public static string theDateTime = null;

		// Semaphore and locking of shared queue objects ....
		static object lockObject = new object();
		static ArrayList msg_Queue;
		public static ArrayList pendingMessages;
		static ArrayList cmd_Queue;
		public static ArrayList pendingCommands;
		static ArrayList rsp_Queue;
		public static ArrayList pendingResponses;
		private static string longString;

		private static int totBytesRead;

		public static event evStopCancelHandler StopCancelChanged;
		public static volatile bool StopCancelRequested = false;
		public static bool OnStopCancelChanged()
		{
			if (StopCancelChanged != null)
				StopCancel = StopCancelChanged();
			return StopCancel;
		}

		public static bool StopCancel
		{
			get {return _abortKill;}
			set {_abortKill = value;}
		}

		public static Thread dataWatcherThread;
		public static volatile bool dW_CloseRequested = false;
		public static bool dW_Running                 = false;
		public static Thread messageWriterThread;
		public static string sendCmd                  = "";
		public static string[] theUsers;

		public static FileStream fsWriteText;
		public static BinaryWriter bWriter = null;
		public static bool BinaryFile      = false;
		public static string _thisMsg      = "";
		public static string ps_Message    = "";
		public static int recsRd           = 0;
		public static bool reTry           = false;

		// Define network accessors ....
		public static IPHostEntry locHostEntry;
		public static IPHostEntry svrHostEntry;
		public static thisEnv tenv;

		public static string hhtsVerStr    = "UNKNOWN";
		static bool needSynch             = false;
		public static bool needFetch      = false;
		public static bool theRResult     = false;

		static volatile bool _abortKill   = false;
		/// <summary>
		/// Column 1 is the kind that decides routing in ReadIt. CMD goes to cmd_Queue and RSP to
		/// rsp_Queue. IMM is raised at once, except ERROR, which sets the error flag. MSG ends the
		/// current read.
		/// </summary>
		static string[,] serverRsp = new string[,]{{"JOIN",				 "RSP"},
											  {"SETTING",			 "RSP"},
											  {"RSP",				 "RSP"},
											  {"CMD",                "CMD"},
											  {"LISTUSERS",			 "MSG"},
											  {"ERROR",				 "IMM"},
											  {"DISCONNECT",		 "RSP"},
											  {"BROAD",				 "IMM"},
											  {"MAIL",				 "RSP"},
											  {"PENDING",			 "RSP"},
											  {"REFUSE",			 "MSG"},
											  {"RESULT",			 "RSP"},
											  {"XFERCOMPLETE",		 "MSG"},
											  {"DICTIONARYRECORD",   "RSP"},
											  {"ITEMFILERECORD",	 "RSP"},
											  {"ITEMRECORD",		 "RSP"},
											  {"PING",				 "RSP"},
											  {"CURRENT",			 "RSP"},
											  {"VERSION",			 "RSP"},
											  {"PROCESS_ERROR",      "IMM"},
											  {"EOL",                "EOL"}};

		private static evMsgHandler MsgAvailable;
		// define the handler called when a message becomes available ....
		public static event evMsgHandler messageAvailable
		{
			add     {MsgAvailable += value;}
			remove  {MsgAvailable -= value;}
		}

		private static bool _mA = false;
		public static bool ImmediateMsg
		{
			get {return _mA;}
			set 
			{ 
				// Setting true raises messageAvailable when a handler is attached; false does nothing.
				if (value)
					MsgAvailable?.Invoke(value); 
			}
		}

		public static AutoResetEvent TheRead;

		private static evDataHandler DataReadyToSend;
		// define the handler called when data becomes available ....
		public static event evDataHandler DataAvailableChanged
		{
			add     {DataReadyToSend += value;}
			remove  {DataReadyToSend -= value;}
		}

		public static bool drVal = false;
		public static void OnDataAvailableChanged(bool val)
		{
			if (BinaryFile == true)
				drVal = getUpdate(xfName);
			else
				drVal = ReadIt(ref _thisMsg);
		}

		private static bool _dA       = false;
		public static bool DataAvailable
		{
			get 
			{
				// The getter polls the stream each time, so it reports only what is buffered at
				// this moment.
				_dA = theN_Stream.DataAvailable;
				return _dA; 
			}
			set 
			{ 
				_dA = value;
				// Setting true raises DataReadyToSend, which UtilInit attaches and CloseAll removes.
				if (_dA) 
					DataReadyToSend?.Invoke(_dA); 
			}
		}

		private static evStatusHandler StatusChange;
		// define the event when the status flag has changed ....
		public static event evStatusHandler StatusFlagChanged
		{
			add     {StatusChange += value;}
			remove  {StatusChange -= value;}
		}

		private static int _prevStatusFlag = 0x10000000;
		private static bool OnOff        = false;
		/// <summary>
		/// Only single-bit deltas match a case, and only when the bit was switched on; a change of
		/// several bits at once signals nothing.
		/// </summary>
		public static void OnStatusFlagChanged(int theStatus, bool theSwitch)
		{
			if (theSwitch)
			{
				switch(theStatus)
				{
					case 1:      // LOGON_FLAG
						availEvent.Set();
						break;
					case 16:     // RECLOGQRY_FLAG  
						logEvent.Set();
						break;
					case 256:    // READFINISHED_FLAG
						if (ReadFinished != null)
							theRResult = ReadFinished(true);
						break;
					case 4096:   // SYNCHED_FLAG 
						fSyncEvent.Set();
						break;
					case 32768:  // READING_F2_FLAG
						fFetchEvent.Set();
						break;
					case 65536:  // SENT_F2_FLAG
						fSentEvent.Set();
						if (ReadFinished != null)
							theRResult = ReadFinished(true);
						break;
					case 64:     // EXIT_FLAG 
						finishedEvent.Set();
						break;
					case 0:
						initEvent.Set();
						break;
				}
			}
		}

		public static int Status
		{
			get 
			{ 
				_prevStatusFlag = tenv.opFlag;
				return tenv.opFlag; 
			}
			set 
			{
				// Only a real change is reported, so assigning the current value raises no event.
				if (tenv.opFlag != value)
				{
					tenv.opFlag = value;
					int delta;

					// Determine which bits changed
					if (tenv.opFlag == 0)
					{
						delta = tenv.opFlag;
						OnOff = true;
					}
					else
					{
						// _prevStatusFlag is refreshed only by the getter, and every "Status |="
						// or "^=" reads it first. OnOff is false if any changed bit was set
						// before. Example: 0x1 to 0x3 gives delta 0x2, on; 0x3 to 0x1 gives delta
						// 0x2, off.
						delta = _prevStatusFlag ^ tenv.opFlag;
						if ((_prevStatusFlag & delta) != 0)
							OnOff = false;
						else
							OnOff = true;
					}
					StatusChange?.Invoke(delta, OnOff);
				}
			}
		}

		public delegate bool ReadFinishedHandler(bool b);
		private static ReadFinishedHandler ReadFinished;

		// define the handler called when the read has finished ....
		public static event ReadFinishedHandler ReadFinishedChanged
		{
			add     {ReadFinished += value;}
			remove  {ReadFinished -= value;}
		}

		// define the handler called when the thread should be torn down ....
		private static evExitHandler TAgent;
		public static event evExitHandler ThreadExitFlagChanged
		{
			add     {TAgent += value;}
			remove  {TAgent -= value;}
		}

		public static void OnThreadExitFlagChanged(object sender, EventArgs evt)
		{
			CloseAll();
		}

		public static bool ThreadExitFlag
		{
			get {return false;}
			set { TAgent?.Invoke(null, null);}
		}

		public static string _errMsg = "";
		private static evErrHandler ErrHandler;
		// define the handler called when an error occurs ....
		public static event evErrHandler ErrorFlagChanged
		{
			add     {ErrHandler += value;}
			remove  {ErrHandler -= value;}
		}

		private static bool _eflag = false;
		public static bool errorFlag
		{
			get{ return _eflag;}
			set
			{
				_eflag = value;
				if (_eflag)
				{
					if (ErrHandler != null)
						ErrHandler(_eflag);
				}
			}
		}

		private static evProgChgHandler ProgChg;
		// Define the event when the transfer progress counter has changed ....
		public static event evProgChgHandler ProgressChanged
		{
			add     {ProgChg += value;}
			remove  {ProgChg -= value;}
		}

		public static void OnProgressChanged(string v)
		{
			if (ProgChg != null)
				ProgChg(v);
		}
		
		private static string _XfPC;
		public static string xferProgress
		{
			get {return _XfPC;}
			set
			{
				_XfPC = value;
				if (_XfPC != null)
				{
					if (ProgChg != null)
						ProgChg(_XfPC);
				}
			}
		}
		#endregion
				// Constructor class ....
		public Util()
		{
			dW_CloseRequested = false;
		}

		public static void UtilInit(ref thisEnv miniObject)
		{
			// Set up the buffer for reading and the events for synchronization purposes ....
			readbuffer        = new byte[MAXREAD];
			
			// Every event is created here before the watcher thread starts, so the watcher and the
			// Status handlers never see these fields unset during start-up. CloseAll sets them
			// back to null.
			initEvent   = new AutoResetEvent(false);
			dWStatEvent = new AutoResetEvent(false);     // Used for handshake between dataWatcher and this thread
			statusEvent = new AutoResetEvent(false);     // Used when status flag set by this object
			logEvent    = new AutoResetEvent(false);
			fSyncEvent  = new AutoResetEvent(false);     // Used to notify of file sync request processed
			fSentEvent  = new AutoResetEvent(false);     // Used to notify of file sync data sent
			fFetchEvent = new AutoResetEvent(false);     // Used to notify of file Fetch data has arrived
			finishedEvent  = new AutoResetEvent(false);  // Used to signal server has returned xferComplete
			availEvent  = new AutoResetEvent(false);     // Used to signal login accepted by server

			// These three subscriptions are undone in CloseAll. Calling UtilInit again after
			// CloseAll attaches them afresh, so each handler runs once per change.
			TAgent += new evExitHandler (OnThreadExitFlagChanged);
			DataReadyToSend += new evDataHandler(OnDataAvailableChanged);
			StatusChange += new Util.evStatusHandler(OnStatusFlagChanged);

			tenv = new thisEnv();
			// thisEnv is a struct, so tenv is a copy of the caller's value. The copy is written
			// back to miniObject once the endpoint, client and stream are filled in, so the caller
			// sees them.
			tenv = miniObject;
			_thisMsg = "";
			StopCancel = false;

			// Set up network variables ....
			IPEndPoint lep = tenv.locHostEndPoint;
			IPAddress thisaddr = lep.Address;
			int thisport = lep.Port;

			int ppnum    = tenv.pptPortNum;
			char[] firstchar;
			IPAddress svraddr;
			try
			{
				if (tenv.svrEndPoint == null)
				{
					// A server name whose first character is a digit is parsed as an IP literal.
					// Any other name is resolved through DNS, and the first address returned is
					// used. An empty name stops the connect and reports an error.
					firstchar = tenv.serverName.ToCharArray();
					if (firstchar.Length > 0)
					{
						if (Char.IsDigit(firstchar[0]) == true)
						{
							svraddr = IPAddress.Parse(tenv.serverName);
							tenv.svrEndPoint = new IPEndPoint(svraddr, ppnum);
						}
						else
						{
							svrHostEntry = Dns.Resolve(tenv.serverName);
							tenv.svrEndPoint = new IPEndPoint(svrHostEntry.AddressList[0], ppnum);
						}
					}
					else
					{
						_errMsg = "Values needed to login have not been provided";
						errorFlag = true;
						return;
					}
				}

				// Create client object, and its connection ....
				tenv.myClient = new TcpClient();
				// With lingering disabled, closing the client returns at once without waiting for
				// unsent data to drain.
				LingerOption loption = new LingerOption (false, 0); // Immediate release of connection
				tenv.myClient.LingerState = loption;
				tenv.myClient.Connect(tenv.svrEndPoint);
				theN_Stream   = tenv.myClient.GetStream();
			}
			catch (Exception e)
			{
				_errMsg = "$" + e.GetType() + "$ : \n  " + e.Message;
				errorFlag = true;
				return;
			}
			tenv.pptStream = theN_Stream;
			miniObject     = tenv;

			// Only one watcher thread is started. A repeat call while dW_Running is set keeps the
			// existing thread.
			if (dW_Running == false)
			{
				dW_CloseRequested = false;
				dataWatcherThread = new Thread(new ThreadStart (DataWatcher.dataWatcher));
				dataWatcherThread.Start();
				Thread.Sleep(3);  // YIELD();
			}

			// Establish collection points for pending server messages of various types ....
			if (msg_Queue != null)
				msg_Queue.Clear();
			else
				msg_Queue = new ArrayList();
			pendingMessages = msg_Queue;
			if (cmd_Queue != null)
				cmd_Queue.Clear();
			else
				cmd_Queue = new ArrayList();
			pendingCommands = cmd_Queue;
			if (rsp_Queue != null)
				rsp_Queue.Clear();
			else
				rsp_Queue = new ArrayList();
			pendingResponses = rsp_Queue;
		}

		// Define objects to control access to pending server message queues ....
		public static string getPending(ref ArrayList theList)
		{
			 // The list must hold at least one item; ArrayList indexing throws on an empty list.
			 // Items come out in arrival order.
			 string rtnval = (string)theList[0];
			 theList.RemoveAt(0); // Dequeue message from message list ....
			 return rtnval;
		}

		/// <summary>
		/// Matches on a substring anywhere in the item, not only the keyword. Only the first match
		/// is removed. A null or empty item, or no match, returns null and leaves the list
		/// unchanged.
		/// </summary>
		public static string getPending(ref ArrayList theList, string theItem)
		{
			int rmvIndex = 0;
			string rtnval = null;

			if (theItem != null && theItem.Length > 0)
			{
				foreach (string item in theList)
				{
					if (item.IndexOf(theItem) != -1)
					{
						rtnval = item;
						// Removing inside the foreach is followed at once by break, so the
						// enumerator is never advanced over the changed list.
						theList.RemoveAt(rmvIndex);  // Dequeue message from input list ....
						break;
					}
					rmvIndex++;
				}
			}
			return rtnval;
		}

		/// <summary>
		/// Same match rule as getPending, but the item stays in the list.
		/// </summary>
		public static string peekPending(ref ArrayList theList, string theItem)
		{
			string rtnval = null;

			if (theItem != null && theItem.Length > 0)
			{
				foreach (string item in theList)
				{
					if (item.IndexOf(theItem) != -1)
					{
						rtnval = item;
						break;
					}
				}
			}
			return rtnval;
		}

		/// <summary>
		/// Responses are drained before commands, and each is handled in arrival order through
		/// ProcessServerResponse.
		/// </summary>
		public static void checkQueues()
		{
			string thePend = null;
			if (pendingResponses.Count > 0)
			{
				do
				{
					thePend = getPending(ref pendingResponses);
					ProcessServerResponse(thePend);
				}while(pendingResponses.Count > 0);
			}
			thePend = null;
			if (pendingCommands.Count > 0)
			{
				do
				{
					thePend = getPending(ref pendingCommands);
					ProcessServerResponse(thePend);
				}while(pendingCommands.Count > 0);
			}
			if (pendingMessages.Count > 0)
				do
					ImmediateMsg = true;
				while(pendingMessages.Count > 0);
		}

		/// <summary>
		/// Returns true when a writer exists or was just created over the stream. AutoFlush pushes
		/// each Write straight onto the network.
		/// </summary>
		public static bool setWriter()
		{
			bool rtnval = false;
			if (theN_Stream != null)
			{
				try
				{
					if (writer == null)
					{
						writer = new StreamWriter(theN_Stream);
						writer.AutoFlush = true;
						rtnval = true;
					}
					else
						rtnval = true;
				}
				catch (Exception e)
				{
					_errMsg = "$" + e.GetType() + "$ : \n  " + e.Message;
					errorFlag = true;
				}
			}
			return rtnval;
		}

		/// <summary>
		/// Setting dW_CloseRequested only asks the watcher to stop; the stream and client are
		/// closed next without waiting for it to finish.
		/// </summary>
		public static void CloseAll()
		{
			if (dW_Running)
				dW_CloseRequested = true;

			// Release Events we've been using ....
			initEvent        = null;
			dWStatEvent      = null;
			statusEvent      = null;
			logEvent         = null;
			fSyncEvent       = null;
			fSentEvent       = null;
			fFetchEvent      = null;
			finishedEvent       = null;
			availEvent       = null;
			TheRead          = null;
			StopCancel = false;
			BinaryFile = false;

			// Flush any pending remains ....
			if (theN_Stream != null)
			{
				theN_Stream.Flush();
				theN_Stream.Close();
			}
			if (tenv.myClient != null)
			{
				tenv.myClient.Close();
				Thread.Sleep(25);
			}
			// Disconnect the client (and close the connection) ....
			theN_Stream    = null;
			tenv.pptStream = null;
			tenv.myClient  = null;
			writer         = null;

			// Remove event 'observers' ....
			TAgent          -= new Util.evExitHandler (OnThreadExitFlagChanged);
			StatusChange    -= new Util.evStatusHandler(OnStatusFlagChanged);
			DataReadyToSend -= new evDataHandler(OnDataAvailableChanged);

			dW_Running     = false;
		}

		/// <summary>
		/// The root always ends in a separator, so a base of "C:\data" does not accept
		/// "C:\database\x". A null or empty base means the current directory. The comparison
		/// ignores case.
		/// </summary>
		private static bool IsWithin(string basePath, string path)
		{
			string root = Path.GetFullPath((basePath != null && basePath.Length > 0) ? basePath : ".");
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the row of serverRsp whose keyword equals the text before the first '|', or -1.
		/// The match is exact and case-sensitive. serverRsp.Length counts both columns, so halving
		/// it gives the row count: 42 / 2 = 21.
		/// </summary>
		private static int IsSrvrMsg(ref string s)
		{
			int rtnval = 0;
			int itemCnt = serverRsp.Length/2;
			
			string[] theParts = s.Split('|');
			for (rtnval=0; rtnval<itemCnt; rtnval++)
				if (theParts[0] == serverRsp[rtnval,0]) break;
			if (rtnval >= itemCnt) rtnval = -1;
			return rtnval;
		}

		public static bool NetSendCommand(string cmdMessage)
		{
			bool rtnval = true;
			// The trailing '|' makes Split return at least two parts, so parts[1] exists for
			// HHTCOMMAND even when the message has no fields. "LOGIN" becomes "LOGIN|", which
			// splits into {"LOGIN", ""}.
			cmdMessage += "|";
			recsRd = 0;
			string[] parts = cmdMessage.Split('|');
			// Some client requests need special processing when sent ...
			switch(parts[0].ToUpper())
			{
				case "LOGIN":
					// Bit 0x20 is named SRVR_TARGET_FLAG where ProcessServerResponse clears it.
					Status |= 32;
					break;
				case "SYNCHRONIZE":    // indicate need to synch database ...
					// needSynch and needFetch are turned into the SYNCREQ (0x800) and READING_F1
					// (0x4000) bits when the server's CLEARTO* reply is processed.
					needSynch = true;
					break;
				case "QUERY":    // indicates that it will need to fetch the resulting file ....
					needFetch = true;
					break;
				case "GETUPDATE":    // indicates that it will need to fetch the resulting file ....
				case "GETHHTSUPDATE":    // indicates that it will need to fetch the resulting file ....
				case "BINARYFILE":    // indicates that it will need to fetch the resulting file ....
					needFetch = true;
					break;
				case "HHTCOMMAND":	   // GETHHTSUPDATE needs the resulting file fetched
					if (parts[1].StartsWith("GETHHTSUPDATE") == true)
						needFetch = true;
					break;
				case "RSP":
					switch(parts[0].ToUpper())
					{
						case "CLEARTOSEND":
						case "CLEARTOSENDBINARY":
							needFetch = true;
							break;
						case "CLEARTOFETCH":
						case "CLEARTOFETCHBINARY":
							needFetch = true;
							break;
						default:
							break;
					}
					break;
				case "DISCONNECT":    // indicates client wish to disconnect, break read loop and join ....
					if (dW_Running)
					{
						// The short sleep gives the watcher loop time to see the close request
						// before DISCONNECT is written.
						dW_CloseRequested = true;
						Thread.Sleep(50);
					}
					break;
				default:
					break;
			}

			try
			{
				if (theN_Stream != null && theN_Stream.CanWrite)
				{
					if (setWriter() == true)
					{
						writer.Write(cmdMessage.ToCharArray(), 0, cmdMessage.ToCharArray().Length);
						writer.Flush();
					}
				}
				else
					rtnval = false;
			}
			catch (Exception e)
			{
				rtnval = false;
				_errMsg = "$" + e.GetType() + "$ : \n  " + e.Message;
				errorFlag = true;
			}
			// The writer is dropped after every send, so the next setWriter builds a new one over
			// the current stream.
			writer = null;
			return rtnval;
		}

		/// <summary>
		/// fsize is used only in the progress text. Progress is reported as "bytesSent|total";
		/// after one full chunk of a 5000-byte file it reads "1023|5000". XFERCOMPLETE is sent only
		/// after all file data has been written.
		/// </summary>
		public static bool WriteIt(string fileName, long fsize, bool ascii)
		{
			bool callStatus            = false;
			long totBytesWrote         = 0;
			int howMuch                = 0;
			string toenter             = "";
			StreamReader AsciiFile     = null;
			FileStream BFile           = null;
			BinaryReader BinaryFile    = null;
			BinaryWriter binaryWriter  = null;
			char[] chunk               = new char[MAXREAD];
			byte[] bloob               = new byte[MAXREAD];

			if (theN_Stream.CanWrite)
			{
				xferProgress             = null;
				writerFileName           = fileName;
				if (ascii)
				{
					AsciiFile = new StreamReader(fileName, Encoding.ASCII, false, MAXREAD);
					writer    = new StreamWriter(theN_Stream);
				}
				else
				{
					BFile        = new FileStream (fileName, FileMode.Open, FileAccess.Read);
					BinaryFile   = new BinaryReader (BFile);
					binaryWriter = new BinaryWriter (theN_Stream);
				}

				try
				{
					if (ascii)
					{
						chunk.Initialize();
						while (AsciiFile.Peek() != -1)
						{

							if ((howMuch = AsciiFile.Read(chunk, 0, MAXREAD)) > 0)
							{
								totBytesWrote += howMuch;
								xferProgress = totBytesWrote.ToString() + "|" + fsize.ToString();
								bloob = Encoding.ASCII.GetBytes(chunk, 0, howMuch);
								IAsyncResult iares = theN_Stream.BeginWrite(bloob, 0, bloob.Length, null, null);
								iares.AsyncWaitHandle.WaitOne();
								theN_Stream.EndWrite(iares);
							}
							// A stop request is checked after each chunk, so at most one further
							// chunk is sent after it is raised.
							if (StopCancel)
								break;
						}
						AsciiFile.Close();
						AsciiFile = null;
						if (StopCancel)
							return false;
					}
					else
					{
						bloob.Initialize();
						while (BFile.Position < BFile.Length)
						{
							if ((howMuch = BinaryFile.Read(bloob, 0, MAXREAD)) > 0)
							{
								totBytesWrote += howMuch;
								binaryWriter.Write(bloob, 0, howMuch);
							}
						}
						BinaryFile.Close();
						BinaryFile = null;
					}
					toenter = "XFERCOMPLETE";
					callStatus = NetSendCommand(toenter);
					msg_Queue.Add(toenter);
				}
				catch (Exception e)
				{
					callStatus = false;
					_errMsg = "$" + e.GetType() + "$ : \n  " + e.Message;
					errorFlag = true;
				}
			}
			else
			{
				callStatus = false;
				_errMsg = "$ERROR$ : \n  The Network Stream is unwritable";
				errorFlag = true;
			}
			return callStatus;
		}

		/// <summary>
		/// drVal is filled in by OnDataAvailableChanged, which the DataAvailable setter reaches
		/// through DataReadyToSend.
		/// </summary>
		public static bool doRead(ref string theString)
		{
			if (DataAvailable)
			{
				theString = _thisMsg;
				return drVal;
			}
			return DataAvailable;
		}

		// Within a given message (i.e., after we have received the CLEARTOSEND or we have
		// sent the refuse CLEARTOFETCH), this function will be called to read that (server)
		// message.
		public static bool ReadIt(ref string rdstring)
		{
			int fSize = 0;                     // reported expected file size
			long totBytesWrote = 0;
			FileStream wr = null;
			bool callStatus = true;
			bool readFinished = false;
			bool mustExit = false;

			// Before we read, find out if this is a file transfer operation .....
			int rstatus = Status & 0x00004800;
			if (rstatus == 0) totBytesRead = 0;   // Within a transfer, this is the byte count across its reads

			lock (lockObject)
			{
				if (rdstring != "XFERCOMPLETE" && rstatus != 0)
				{
					xferProgress = null;
					// fFileSz must already hold a decimal size, normally set by a CLEARTO* reply;
					// Int32.Parse throws on null or non-numeric text.
					fSize        = Int32.Parse(fFileSz);
					try
					{
						// The target file must lie under the current directory. Otherwise the file
						// is not opened, wr stays null, and the data is read but not stored.
						if (!IsWithin(".", xfName))
							throw new IOException("Invalid file name: " + xfName);
						fsWriteText = new FileStream (xfName, (totBytesRead == 0) ? FileMode.Create : FileMode.Append, FileAccess.Write);
						wr          = fsWriteText;
					}
					catch (Exception eex)
					{
						_errMsg = "$" + eex.GetType() + "$ : ReadIt()\n  " + eex.Message;
						errorFlag = true;
					}
				}

				rdstring = "";
				longString = "";
				byte[] biggerbuf = new byte[MAXREAD];  // Allocate room so we can get the data we've received ...
				// Clear SERVER_MSG_FLAG so we handle this new request properly ....
				if ((Status & 0x00000100) != 0)
					 Status ^= 0x00000100; // SERVER_MSG_FLAG;

				if (callStatus = theN_Stream.CanRead)
				{
					// READ_READY is held for the whole read and cleared at the end, when
					// SERVER_MSG is set to show a message is ready.
					Status |= 0x00000080; // READ_READY_FLAG
					int numBytes = 0;
					int msgBytesRead = totBytesRead;
					int orgBytesRead = 0;
					int usefulBytes;
					bool ignoreit = false;

					try
					{
						do{
							numBytes = 0;
							longString = "";
							readFinished = false;

							if (StopCancelRequested == true)
							{
								StopCancelRequested = false;
								if (OnStopCancelChanged() == true)
									break;
							}

							// Have data in the read buffer, read from network stream ....
							Array.Clear(readbuffer, 0, MAXREAD);
							IAsyncResult ansynch = theN_Stream.BeginRead(readbuffer, 0, MAXREAD, null, null);
							ansynch.AsyncWaitHandle.WaitOne();
							numBytes = theN_Stream.EndRead(ansynch);

							if (rstatus != 0)
							{
								totBytesWrote += numBytes;
								xferProgress = totBytesWrote.ToString() + "|" + fSize.ToString();
							}
							if (StopCancel)
							{
								theN_Stream.Flush();
								break;
							}

							Array.Copy(readbuffer, 0, biggerbuf, 0, numBytes);
							// Leading and trailing newline, tab, NUL and space are trimmed so that
							// the keyword test in IsSrvrMsg sees the bare command.
							longString =  Encoding.ASCII.GetString(readbuffer, 0, numBytes).Trim(uDelims.ToCharArray());
							int srvrMsg = IsSrvrMsg(ref longString);

							// First, handle server messages that interrupt the transfer ('refuse', 'broadcast') 
							// Most server messages shouldn't show up here, but might as well get a head start ...
							if (srvrMsg != -1)
							{
								switch (serverRsp[srvrMsg,1])
								{
									case("CMD"):
										// Queued CMD and RSP lines are flagged so they are not
										// written into the file being received.
										ignoreit = true;
										cmd_Queue.Add(longString);
										break;
									case("RSP"):
										ignoreit = true;
										rsp_Queue.Add(longString);
										break;
									case("IMM"):
										if (serverRsp[srvrMsg,0] == "ERROR")
										{
											_errMsg = "      >> " + longString;
											errorFlag = true;
										}
										else
										{
											msg_Queue.Add(longString);
											rdstring = longString;
											readFinished = true;
											ImmediateMsg = true;
										}
										break;
									case("MSG"):
										readFinished = true;
										if (serverRsp[srvrMsg,0] == "ERROR")
										{
											_errMsg = "      >> " + longString;
											errorFlag = true;
										}
										else if (rstatus != 0 || longString != "XFERCOMPLETE")   // an XFERCOMPLETE after a completed transfer is not queued
											msg_Queue.Add(longString);
										break;
								}
							}
							else   // Not a server msg....must be file transfer data ....
							{
								recsRd ++;
								// orgBytesRead keeps the count before this chunk, so the bytes
								// still owed from it can be computed.
								orgBytesRead = msgBytesRead;
								msgBytesRead += numBytes;
							}

							if (readFinished == true)
								break;

							if (ignoreit == true)
								ignoreit = false;
							else
							{
								if (wr != null)
								{
									usefulBytes = numBytes;
									if (msgBytesRead >= fSize)
									{
										// Only the bytes still owed are counted as useful. With
										// fSize 2500 and reads of 1023, the third read starts at
										// 2046 and ends at 3069, so 2500 - 2046 = 454.
										usefulBytes = fSize - orgBytesRead;
									}

									totBytesRead += numBytes;
									if (wr != null)
										if (wr.CanWrite)
											wr.Write(biggerbuf, 0, usefulBytes);

									if (rstatus != 0)
										xferProgress = numBytes.ToString() + "|" + fSize.ToString();
								}

								// Last read has been reached ....
								if (totBytesRead >= fSize)
								{
									mustExit = true;
									break;
								}
								else if (theN_Stream.CanRead == false)
								{
									break;
								}
								Array.Clear(readbuffer, 0, MAXREAD);
								Array.Clear(biggerbuf,  0, MAXREAD);
							}
						}while (theN_Stream.DataAvailable == true);
					}
					catch (Exception e)
					{
						callStatus = false;
						_errMsg = "$" + e.GetType() + "$ : ReadIt()\n  " + e.Message;
						errorFlag = true;
					}

					// While reading terminated ...
					if (wr != null)
					{
						wr.Close();
						wr = null;
					}
					if (mustExit && rstatus != 0)
					{
						rdstring = "XFERCOMPLETE";
						ProcessServerResponse(rdstring);
					}
					else
						rdstring = longString;
				}
				else
				{
					callStatus = false;
					_errMsg = "ReadIt() : Can't read from stream";
					errorFlag = true;
				}

				// Clear the READING_FLAG value, opening dataWatcher() loop to resume ....
				if ((Status & 0x00000080) != 0)	 // READ_READY_FLAG
					Status ^= 0x00000080;
				// SERVER_MSG is set even after a failed read, so waiters on the watcher loop are
				// always released.
				Status |= 0x00000100;		 // SERVER_MSG_FLAG
			}
			return callStatus;
		}

		// Reads a binary file transfer from the network stream into the local file ....
		public static bool getUpdate(string fname)
		{
			bool callStatus = false;
			string fullName = FilePath + fname;
			int fSize = 0;
			long totBytesWrote = 0;
			BinaryWriter bw = null;
			BinaryReader br = null;
			bool mustExit = false;
			// Only a read started by a fetch (READING_F1, 0x4000) is handled; any other state
			// reports an unknown read op.
			int rstatus = Status & 0x00004000;   // READING_F1_FLAG

			lock (lockObject)
			{
				if (rstatus != 0)
				{
					xferProgress = null;
					fSize        = Int32.Parse(fFileSz);
					try
					{
						// The file must resolve under FilePath; fname is appended to FilePath
						// without a separator.
						if (!IsWithin(FilePath, fullName))
							throw new IOException("Invalid file name: " + fname);
						fsWriteText = new FileStream (fullName, FileMode.Create, FileAccess.Write);
						br          = new BinaryReader (theN_Stream);
						bw          = new BinaryWriter (fsWriteText);
					}
					catch (Exception eex)
					{
						callStatus = false;
						_errMsg = "$" + eex.GetType() + "$ : \n  " + eex.Message;
						errorFlag = true;
					}

					// Clear SERVER_MSG_FLAG so we handle this new request properly ....
					if ((Status & 0x00000100) != 0)
						Status ^= 0x00000100; // SERVER_MSG_FLAG;

					if (callStatus = theN_Stream.CanRead)
					{
						Status |= 0x00000080; // READ_READY_FLAG
						int numBytes = 0;
						int msgBytesRead = 0;
						int chunkSize = MAXREAD;

						try
						{
							do{
								chunkSize = Math.Min(MAXREAD, fSize - msgBytesRead);
								numBytes = 0;
								longString = "";

								Array.Clear(readbuffer, 0, MAXREAD);
								// BinaryReader.Read blocks until data arrives or the stream ends.
								numBytes = br.Read(readbuffer, 0, chunkSize);

								if (StopCancelRequested == true)
								{
									StopCancelRequested = false;
									if (OnStopCancelChanged() == true)
										break;
								}

								msgBytesRead += numBytes;
								totBytesWrote += numBytes;
								xferProgress = totBytesWrote.ToString() + "|" + fSize.ToString();
								OnProgressChanged(xferProgress);
								if (StopCancel)
									break;

								if (bw != null && bw.BaseStream.CanWrite)
									bw.Write(readbuffer, 0, numBytes);

								// Last read has been reached ....
								if (msgBytesRead >= fSize)
								{
									mustExit = true;
									break;
								}
							}while (theN_Stream.CanRead && msgBytesRead < fSize);

							br = null;
							bw.Close();
							if (mustExit && rstatus != 0)
							{
								// Completion is processed at once, which moves READING_F1 to
								// READING_F2 and fires fFetchEvent.
								_thisMsg = "XFERCOMPLETE";
								ProcessServerResponse(_thisMsg);
							}
						}
						catch (Exception e)
						{
							callStatus = false;
							_errMsg = "$" + e.GetType() + "$ : \n  " + e.Message;
							errorFlag = true;
							if (fsWriteText != null)
								fsWriteText.Close();
						}
					}
					else
					{
						_errMsg = "getUpdate() : Can't read from stream";
						errorFlag = true;
						if (fsWriteText != null)
							fsWriteText.Close();
					}
				}
				else
				{
					_errMsg = "getUpdate() : Unknown Read Op requested";
					errorFlag = true;
					if (fsWriteText != null)
						fsWriteText.Close();
				}

				// Clear the READING_FLAG value, opening dataWatcher() loop to resume ....
				if ((Status & 0x00000080) != 0)	 // READ_READY_FLAG
					Status ^= 0x00000080;
				Status |= 0x00000100;		 // SERVER_MSG_FLAG
			}
			return callStatus;
		}

		// This procedure will issue the proper response for each status message received from the server ...
		public static void ProcessServerResponse(string srvrResponse)
		{
			int strPos = 0;
			string slogAt = "";
			string[] opNames = {"FETCH", "SEND"};

			// SETTING and ITEMFILERECORD name the site query file "SITEQUERY" + site + ".csv".
			if (xfName == null)
				xfName = "SITEQUERY";

			string[] theParts;
			reTry = false;
			if (srvrResponse.StartsWith("ERROR"))
			{
				_errMsg = srvrResponse;
				errorFlag = true;
				return;
			}

			theParts = srvrResponse.Split('|');
			try
			{
				switch(theParts[0].ToUpper())
				{
					case "CMD":   // uses subsequent keyword to switch actions...
						switch (theParts[1].ToUpper())
						{
							case("SETDATETIME"):    // sets the HH clk date-time ...
									theDateTime = theParts[2];
                                    break;
							case("SETSTATIONNAME"): // sets the station ID string ...
									theSiteName = theParts[2];
									break;
						}
						break;
					case "CONNECT":
					case "JOIN":
                        // LOGON_FLAG fires availEvent through OnStatusFlagChanged when it is newly
                        // set alone.
                        Status |= 0x00000001;				// LOGON_FLAG;
						if ((Status & 0x00000004) != 0)
							Status ^= 0x00000004;
						Status |= 0x00000002;
						Status |= 0x00000200;               // RECONQRY_FLAG;
						break;

					case "SETTING":
						xfName = "SITEQUERY" + tenv.siteNumber + ".csv";
						if (!IsWithin(".", xfName))
							throw new IOException("Invalid file name: " + xfName);
						// Any previous query file is deleted so records from this SETTING start a
						// fresh file.
						if (File.Exists(xfName))
						{
							File.Delete(xfName);
							xrefFile = null;
						}
						switch (theParts[1].ToUpper())
						{
							case("ALT_ID"):             // This setting switches between inbound HHT sites, and server ...
								if ((Status & 0x00000020) != 0)
									Status ^= 0x00000020; // SRVR_TARGET_FLAG;
								Status |= 0x00000010;     // HHT_TARGET_FLAG;
								break;
							case("FTPSERVER"):
								break;
						}
						break;
					case "ITEMRECORD":
						switch (theParts[1].ToUpper())
						{
							case("ERROR"):
								_errMsg = "ProcessServerResponse(): " + theParts[2];
								errorFlag = true;
								break;
						}
						break;
						
					case "ITEMFILERECORD":
						bool escapeThis = false;
						int recordKnt = 0;
						switch (theParts[1].ToUpper())
						{
							case("ERROR"):
								_errMsg = "ProcessServerResponse(): " + theParts[2];
								errorFlag = true;
								escapeThis = true;
								break;
						}
						if (escapeThis == true)
							break;

						// Create the file where we'll write the payload as it is received ....
						if (xrefFile == null)
						{
							xfName = "SITEQUERY" + tenv.siteNumber + ".csv";
							if (!IsWithin(".", xfName))
								throw new IOException("Invalid file name: " + xfName);
							xrefFile = new StreamWriter(xfName);
						}

						slogAt = "";
						// The keyword field is skipped and each remaining field gets a trailing
						// comma: "ITEMFILERECORD|A|B" becomes "A,B,".
						foreach(string s in theParts)
						{
							if (((recordKnt++) != 0) && s != null)
								slogAt = slogAt + s + ",";
						}
						recCount++;
						xrefFile.WriteLine(slogAt);
						xrefFile.Flush();
						slogAt = "";
						break;

					case "LISTUSERS":
						string uList;

						uList = theParts[1];
						strPos = uList.IndexOf("--", 0, uList.Length);
						// A "--" after position 0 marks the end of a comma-separated list.
						// Otherwise, including when "--" leads the text, the whole field is split
						// on '-'.
						if (strPos > 0)
						{
							char[] delms = {','};
							string temp = uList.Substring(0, strPos);
							theUsers = temp.Split(delms);
						}
						else
						{
							char c = '-';
							theUsers = theParts[1].Split(c);
						}
						Status |= 0x00000400; // LISTREADY_FLAG;
						break;

					case "PING":
						if (theParts[1].ToUpper() == "ACKNOWLEDGED")
							Status |= 0x00000001;		// LOGON_FLAG;
						break;

					case "REFUSE":
						break;

					case "RESULT":
						// Check out the Result message ....
						switch (theParts[1].ToUpper())
						{
							case("FILECOMPLETE"):
								// Server is telling us the name of the file to be fetched, and its length ...
								xfName = theParts[2];
								break;
							case("ITEM RECORDS COMPLETE"):
								if (xrefFile != null)
								{
									xrefFile.Flush();
									xrefFile.Close();
									xrefFile = null;
								}
								break;
							case("NOMAIL"):
								MessageBox.Show("      >> Response : " + theParts[1], "ProcessServerResponse()");
								break;
						}
						break;

					case "DISCONNECT":
						if ((Status & 0x00000002) != 0)
							Status ^= 0x00000002;
						if ((Status & 0x00000200) != 0)		 // RECONQRY_FLAG
							Status ^= 0x00000200;			 // RECONQRY_FLAG
						if ((Status & 0x00000010) != 0)		 // HHT_TARGET_FLAG
							Status ^= 0x00000010;			 // HHT_TARGET_FLAG
						
						Status |= 0x00000040;				 // EXIT_FLAG;
						ThreadExitFlag = true;
						break;

					case "RSP":
						int BIN = 0;
						switch (theParts[1].ToUpper())
						{
							case("CLEARTOSEND"):
								if (theParts[2] != "" || (Status & 0x00002000) != 0)  // THIS_ALT_OP
									break;
								Status |= 0x00002000;  // THIS_ALT_OP
								break;

							case("CLEARTOSENDBINARY"):
							case("CLEARTOFETCHBINARY"):
							case("CLEARTOFETCH"):
								// BIN indexes opNames: a CLEARTOSEND* reply gives 1 ("SEND") and a
								// CLEARTOFETCH* reply gives 0 ("FETCH").
								if (theParts[1].StartsWith("CLEARTOSEND") == true)
									BIN = 1;
								else
									BIN = 0;
								
								// Names and sizes shorter than two characters are treated as
								// missing. A size field is therefore required to have at least two
								// digits.
								if (theParts[2].Length < 2)
								{
									_errMsg = "ProcessServerResponse(): Missing " + opNames[BIN] + " file name";
									errorFlag = true;
									break;
								}
								else
								{
									// Looking at a request to prepare to fetch or send a particular named file...
									xfName = theParts[2];
								}

								if (theParts[3].Length < 2)
								{
									_errMsg = "ProcessServerResponse(): Missing " + opNames[BIN] + " file size";
									errorFlag = true;
									break;
								}
								else
									fFileSz = theParts[3];
								
								if (theParts[1].ToUpper().EndsWith("BINARY") == true)
								{
									BinaryFile = true;
									// The reply is always CLEARTOSEND or CLEARTOSENDBINARY
									// followed by the file name, whichever request arrived.
									srvrResponse = "RSP|CLEARTOSENDBINARY|" + xfName;
								}
								else
									srvrResponse = "RSP|CLEARTOSEND|" + xfName;
								
								NetSendCommand(srvrResponse);

								// Each flag is set only if not already set, so a repeated reply
								// raises no second status change.
								if (needSynch && ((Status & 0x00000800) == 0))
								{
									Status |= 0x00000800;
									needSynch = false;
								}
								if (needFetch && ((Status & 0x00004000) == 0))
								{
									Status |= 0x00004000;
									needFetch = false;
								}
								break;
						}
						break;

						case "FILECOMPLETE":
						case "XFERCOMPLETE":
							// Each clear and each set is a separate Status assignment, so every
							// new bit is reported alone. That single-bit change is what lets
							// OnStatusFlagChanged fire fFetchEvent, fSyncEvent or fSentEvent.
							if ((Status & 0x00004000) != 0)
							{
								Status ^= 0x00004000; // READING_F1_FLAG
								Status |= 0x00008000; // READING_F2_FLAG
							}
							if ((Status & 0x00000800) != 0)
							{
								Status ^= 0x00000800; // SYNCREQ_FLAG
								Status |= 0x00001000; // SYNCHRO_FLAG
							}
							if ((Status & 0x00002000) != 0)
							{
								Status ^= 0x00002000; // THIS_ALT_OP
								Status |= 0x00010000; // SENT_F2_FLAG
							}
							if (BinaryFile)
								BinaryFile = false;
							break;

						case "VERSION":
							hhtsVerStr = theParts[1];
							break;
						case "CURRENT":
							needFetch = false;
							break;
						default:
							// Unknown replies set 0x10000000, the same value thisEnv.Clear gives
							// opFlag.
							Status |= 0x10000000;
							break;
				}
			}
			catch (Exception e)
			{
				_errMsg = "$" + e.GetType() + "$ : \n  " + e.Message;
				errorFlag = true;
			}
		}

		// Client action requesting a data file transfer operation ....
		public static bool FetchFile(string opType, string f2fName, string f2fSize)
		{
			bool callStatus = false;
			string fname = new String('\0', MAXREAD);
			string Command = opType + "|" + f2fName + "|" + f2fSize;

			// 0x0000800 is SYNCREQ_FLAG (0x800). While a sync is pending, the request is not sent
			// and the read below proceeds alone.
			if ((Status & 0x0000800) == 0) // SYNCREQ_FLAG
				callStatus = NetSendCommand(Command);

			Command = "FETCH|" + f2fName + "|" + f2fSize;

			// Now cue the dataWatcher so that it will fetch the response....
			fname = Command;
			if ((callStatus = doRead(ref fname)) == true)
				if ((Status & 0x00000100) != 0)	 // SERVER_MSG_FLAG
					if (fname.Length > 1)
						ProcessServerResponse((fname.Trim(uDelims.ToCharArray())));
			return callStatus;
		}

		public struct thisEnv
		{
			public string	siteNumber;
			public int		opFlag;
			public string	serverName;
			public int		pptPortNum;
			public IPEndPoint  locHostEndPoint; 
			public IPEndPoint  svrEndPoint;
			public TcpClient myClient;
			public NetworkStream pptStream;

			/// <summary>
			/// opFlag 0x10000000 matches the initial _prevStatusFlag, so the first change is
			/// measured against the same base.
			/// </summary>
			public void Clear()
			{
				this.siteNumber = null;
				this.opFlag = 0x10000000;
				this.serverName = null;
				this.pptPortNum = 0;
				this.locHostEndPoint = null;
				this.svrEndPoint = null;
				this.myClient = null;
				this.pptStream = null;
			}
		};

		/* Set of handlers for various events triggered ....*/
		public delegate string evProgChgHandler(string v);
		public delegate bool evMsgHandler(bool val);
		public delegate void evExitHandler(object sender, EventArgs e);
		public delegate void evDataHandler(bool val);
		public delegate void evStatusHandler(int e, bool f);
		public delegate bool evStopCancelHandler();
		public delegate void evErrHandler(bool bVal);
		public delegate bool rdDelegate(ref string s);
	}
}
