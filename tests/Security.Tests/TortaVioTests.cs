using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using StubServers;
using TortaVio;
using Xunit;

namespace Security.Tests
{
	// 002_TortaVio against the socket stand-in. Util is all static state, so these run one after another,
	// each ending with CloseAll; other tests that drive Util join the "TortaVio.Util" collection.
	[Collection("TortaVio.Util")]
	public class TortaVioTests : IDisposable
	{
		const string Site = "0909090";
		readonly string dir = Path.Combine(Path.GetTempPath(), "tv-" + Guid.NewGuid().ToString("N"));
		readonly SocketServer server;

		public TortaVioTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "client"));
			server = new SocketServer(0, dir);
			server.Start();
			Util.FilePath = Path.Combine(dir, "client") + "/";
			Util.errorFlag = false;
			Util.BinaryFile = false;
			Util.xfName = null;
		}

		public void Dispose()
		{
			Util.CloseAll();
			if (Util.dataWatcherThread != null)
				Util.dataWatcherThread.Join(2000);
			server.Dispose();
			Directory.Delete(dir, true);
		}

		// The status bits, read without the Status getter (which moves the base of the next change).
		static int Flags { get { return Util.tenv.opFlag; } }

		static void Until(Func<bool> done, string what)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(8);
			while (!done())
			{
				Assert.True(DateTime.UtcNow < end, what + " timed out; error: " + Util._errMsg);
				Thread.Sleep(20);
			}
		}

		static bool Pending(string item)
		{
			return Util.peekPending(ref Util.pendingResponses, item) != null;
		}

		void Login()
		{
			Util.thisEnv env = new Util.thisEnv();
			env.siteNumber = Site;
			env.serverName = "127.0.0.1";
			env.pptPortNum = server.Port;
			env.locHostEndPoint = new IPEndPoint(IPAddress.Loopback, 0);
			Util.UtilInit(ref env);
			Util.dataWatcherThread.IsBackground = true;   // a stuck watcher must not hold the test run open
			Assert.True(Util.NetSendCommand("LOGIN|tester|" + Site + "|LOC_HOST|127.0.0.1|1.0|secret"));
			Until(() => Util.peekPending(ref Util.pendingCommands, "SETDATETIME") != null, "login replies");
		}

		// Offers name, takes the offer (RSP|CLEARTOSEND...) and waits until the file is in.
		static void Fetch(string command, string offer)
		{
			Assert.True(Util.NetSendCommand(command));
			Until(() => Pending(offer), offer);
			Util.checkQueues();
		}

		// Logs on and announces name (DATAFILE); the server clears it to be sent.
		void ClearToSend(string name, long size)
		{
			Login();
			Util.checkQueues();
			Assert.True(Util.NetSendCommand("DATAFILE|" + name + "|" + size));
			Until(() => Pending("RSP|CLEARTOSEND|"), "clear to send");
			Util.checkQueues();
		}

		static bool Arrived(string name, byte[] body)
		{
			FileInfo f = new FileInfo(Util.FilePath + name);
			return f.Exists && f.Length == body.Length;
		}

		[Fact]
		public void LoginRepliesTurnOnAvailableAndLoggedOn()
		{
			Login();
			Assert.True(Pending("JOIN|tester|" + Site) && Pending("SETTING|ALT_ID"));
			Util.checkQueues();
			Assert.Equal((int)(states.Available | states.LoggedOn), Flags & (int)(states.Available | states.LoggedOn | states.LoggingOn));
			Assert.False(Util.errorFlag, Util._errMsg);
		}

		[Fact]
		public void RepliesGoToTheirQueuesAndCheckQueuesHandlesThemAll()
		{
			int seen = 0, raised = 0;
			Util.evStatusHandler onStatus = (d, on) => { if (on) seen |= d; };
			Util.evMsgHandler onMessage = v => { raised++; Util.ProcessServerResponse(Util.getPending(ref Util.pendingMessages)); return true; };
			Util.StatusFlagChanged += onStatus;
			Util.messageAvailable += onMessage;
			try
			{
				Login();
				Util.NetSendCommand("REQUESTUSERS");
				Until(() => Util.pendingMessages.Count == 1, "LISTUSERS");
				Util.NetSendCommand("REQUESTUSERS");
				Until(() => Util.pendingMessages.Count == 2, "second LISTUSERS");
				Util.NetSendCommand("HHTCOMMAND|GETHHTSUPDATE");
				Assert.True(Util.needFetch);
				Until(() => Pending("CURRENT"), "CURRENT");
				Util.checkQueues();
				Assert.Equal(0, Util.pendingResponses.Count + Util.pendingCommands.Count + Util.pendingMessages.Count);
				Assert.Equal(2, raised);
				Assert.False(Util.needFetch);                             // CURRENT: nothing to fetch
				Assert.Contains("tester", Util.theUsers);
				Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Util.theDateTime.Substring(0, 8));
				Assert.Equal((int)(states.Available | states.GotUsers), seen & (int)(states.Available | states.GotUsers));
			}
			finally
			{
				Util.StatusFlagChanged -= onStatus;
				Util.messageAvailable -= onMessage;
			}
		}

		[Fact]
		public void TextFetchKeepsEveryPieceAndTheLastNewline()
		{
			string name = "tv" + Guid.NewGuid().ToString("N") + ".txt";   // a text fetch lands in the current folder
			StringBuilder text = new StringBuilder();
			for (int i = 0; text.Length < 2500; i++)
				text.Append("line " + i + " of the text fetch\n");
			File.WriteAllText(Path.Combine(dir, name), text.ToString());
			try
			{
				Login();
				Fetch("GETUPDATE|" + name, "RSP|CLEARTOFETCH|");
				Until(() => (Flags & (int)states.FileFetched) != 0, "text fetch");
				Assert.Equal(text.ToString(), File.ReadAllText(name));
				Assert.False(Util.errorFlag, Util._errMsg);
			}
			finally
			{
				File.Delete(name);
			}
		}

		[Fact]
		public void BinaryFetchTakesTheStatedBytesAndFetchFileHandsOnTheReplyRead()
		{
			byte[] body = new byte[700];
			new Random(7).NextBytes(body);
			File.WriteAllBytes(Path.Combine(dir, "data.bin"), body);
			bool asked = false;
			Util.ReadFinishedHandler onRead = null;
			onRead = v =>
			{
				// Runs on the watcher just after it read the JOIN; the SETTING behind it waits unread.
				Util.ReadFinishedChanged -= onRead;
				for (int i = 0; i < 300 && !Util.DataAvailable; i++)
					Thread.Sleep(10);
				asked = Util.FetchFile("BINARYFILE", "data.bin", "0");
				return true;
			};
			Util.ReadFinishedChanged += onRead;
			Login();
			Assert.True(asked);
			Assert.True((Flags & (int)states.Available) != 0);              // FetchFile handled the JOIN
			Until(() => Pending("RSP|CLEARTOFETCHBINARY|data.bin|700"), "binary offer");
			Util.checkQueues();
			Until(() => (Flags & (int)states.FileFetched) != 0, "binary fetch");
			Assert.Equal(body, File.ReadAllBytes(Util.FilePath + "data.bin"));
		}

		[Fact]
		public void AServerErrorRaisesTheErrorFlagAndOffersNothing()
		{
			bool raised = false;
			Util.evErrHandler onError = v => raised = v;
			Util.ErrorFlagChanged += onError;
			try
			{
				Login();
				Assert.True(Util.NetSendCommand("BINARYFILE|nosuch.bin"));
				Until(() => Util.errorFlag, "server error");
				Assert.True(raised);
				Assert.Contains("ERROR|No such file nosuch.bin", Util._errMsg);
				Assert.False(Pending("CLEARTOFETCH"));
			}
			finally
			{
				Util.ErrorFlagChanged -= onError;
			}
		}

		[Fact]
		public void ItemRecordsGoIntoTheSiteQueryFile()
		{
			string csv = "SITEQUERY" + Site + ".csv";
			File.WriteAllLines(Path.Combine(dir, csv), new[] { "ID,UPC,Description", "1,0001,Milk", "2,0002,Bread" });
			try
			{
				Login();
				Assert.True(Util.NetSendCommand("ITEMSQUERY|" + Site));
				Until(() => Pending("RESULT|ITEM RECORDS COMPLETE"), "item records");
				Util.checkQueues();
				Assert.False(Util.errorFlag, Util._errMsg);
				Assert.Equal(csv, Util.xfName);
				Assert.Equal(new[] { "ID,UPC,Description,", "1,0001,Milk,", "2,0002,Bread," }, File.ReadAllLines(csv));
			}
			finally
			{
				File.Delete(csv);
			}
		}

		[Fact]
		public void SendFileArrivesWholeAndIsReportedComplete()
		{
			string local = Util.FilePath + "INV0001.txt";
			StringBuilder text = new StringBuilder();
			for (int i = 0; text.Length < 1500; i++)
				text.Append("1234567890123," + i + ",2.50\n");
			File.WriteAllText(local, text.ToString());
			long size = new FileInfo(local).Length;
			ClearToSend("INV0001.txt", size);
			Assert.True((Flags & (int)states.SendingFile) != 0);
			Assert.True(Util.WriteIt(local, size, true));
			Assert.Equal("XFERCOMPLETE", Util.pendingMessages[Util.pendingMessages.Count - 1]);
			Until(() => Pending("RESULT|FILECOMPLETE|INV0001.txt"), "file complete");
			Assert.Equal(text.ToString(), File.ReadAllText(Path.Combine(dir, "INV0001.txt")));
		}

		[Fact]
		public void ACancelledTextSendDoesNotReportSuccess()
		{
			string local = Util.FilePath + "INV0002.txt";
			File.WriteAllText(local, new string('7', 3 * Util.MAXREAD));
			Util.evProgChgHandler onProgress = v => { Util.StopCancel = true; return v; };   // as PendingCommands stops a job
			ClearToSend("INV0002.txt", 3 * Util.MAXREAD);
			Util.ProgressChanged += onProgress;
			try
			{
				Assert.False(Util.WriteIt(local, 3 * Util.MAXREAD, true));
				Assert.DoesNotContain("XFERCOMPLETE", Util.pendingMessages.ToArray());   // nothing to mark it sent
			}
			finally
			{
				Util.ProgressChanged -= onProgress;
			}
		}

		[Fact]
		public void BinarySendArrivesWholeWhateverItsBytes()
		{
			// It starts with a 4-byte UTF-8 sequence and ends with a lone 0xC3 after one full piece.
			byte[] body = Encoding.ASCII.GetBytes(new string('b', Util.MAXREAD + 1));
			new byte[] { 0xF0, 0x9F, 0x98, 0x80 }.CopyTo(body, 0);
			body[Util.MAXREAD] = 0xC3;
			File.WriteAllBytes(Util.FilePath + "PIC0001.bin", body);
			ClearToSend("PIC0001.bin", body.Length);
			Assert.True(Util.WriteIt(Util.FilePath + "PIC0001.bin", body.Length, false));
			Until(() => Pending("RESULT|FILECOMPLETE|PIC0001.bin"), "file complete");
			Assert.Equal(body, File.ReadAllBytes(Path.Combine(dir, "PIC0001.bin")));
		}

		[Fact]
		public void StopCancelRequestedStopsAFetchAndTheNextSessionFetches()
		{
			byte[] body = new byte[5 * Util.MAXREAD];
			new Random(3).NextBytes(body);
			File.WriteAllBytes(Path.Combine(dir, "big.bin"), body);
			Util.evStopCancelHandler agree = () => true;
			Util.evProgChgHandler onProgress = v => { Util.StopCancelRequested = true; return v; };   // as frmProgress's Cancel
			Util.StopCancelChanged += agree;
			Util.ProgressChanged += onProgress;
			try
			{
				Login();
				Fetch("BINARYFILE|big.bin", "RSP|CLEARTOFETCHBINARY|big.bin");
				Until(() => Util.StopCancel, "cancel");
				Assert.True((Flags & (int)states.FileFetched) == 0);
				Assert.True(new FileInfo(Util.FilePath + "big.bin").Length < body.Length);
			}
			finally
			{
				Util.StopCancelChanged -= agree;
				Util.ProgressChanged -= onProgress;
				Util.StopCancelRequested = false;
			}
			Util.CloseAll();                          // as ConnectToServer: close, then log on anew
			Util.dataWatcherThread.Join(2000);
			Login();
			Fetch("BINARYFILE|big.bin", "RSP|CLEARTOFETCHBINARY|big.bin");
			Until(() => (Flags & (int)states.FileFetched) != 0, "fetch after the cancel");
			Assert.Equal(body, File.ReadAllBytes(Util.FilePath + "big.bin"));
		}

		[Fact]
		public void TwoFetchesInARowThroughTheQueueBothArriveWhole()
		{
			byte[] one = new byte[1500], two = new byte[2500];
			new Random(1).NextBytes(one);
			new Random(2).NextBytes(two);
			File.WriteAllBytes(Path.Combine(dir, "one.bin"), one);
			File.WriteAllBytes(Path.Combine(dir, "two.bin"), two);
			Util.evMsgHandler onMessage = v => { Util.ProcessServerResponse(Util.getPending(ref Util.pendingMessages)); return true; };
			Util.messageAvailable += onMessage;
			try
			{
				Login();
				Fetch("BINARYFILE|one.bin", "RSP|CLEARTOFETCHBINARY|one.bin");
				Until(() => Arrived("one.bin", one), "first fetch");
				Fetch("BINARYFILE|two.bin", "RSP|CLEARTOFETCHBINARY|two.bin");   // the queue is handled with the offer
				Until(() => Arrived("two.bin", two), "second fetch");
				Assert.Equal(one, File.ReadAllBytes(Util.FilePath + "one.bin"));
				Assert.Equal(two, File.ReadAllBytes(Util.FilePath + "two.bin"));
			}
			finally
			{
				Util.messageAvailable -= onMessage;
			}
		}

		[Fact]
		public void DisconnectStopsTheWatcherAndWhatIsLeftIsHandledAfterCloseAll()
		{
			Login();
			Assert.True(Util.NetSendCommand("DISCONNECT"));
			Until(() => !Util.dataWatcherThread.IsAlive, "watcher stop");
			string reply = "";
			Assert.True(Util.ReadIt(ref reply));     // the watcher is gone: the caller reads the server's answer
			Assert.Equal("DISCONNECT", reply);
			Util.CloseAll();
			Util.checkQueues();                      // JOIN, SETTING and DISCONNECT, with no handler left
			Util.DataAvailable = true;               // a late poll of the watcher
			Util.ImmediateMsg = true;
			Assert.False(Util.errorFlag, Util._errMsg);
			Assert.Equal((int)states.LoggedOff, Flags & (int)(states.LoggedOff | states.LoggedOn));
		}
	}
}
