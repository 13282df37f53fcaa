// Logs in to a server of the older protocol, fetches one file and disconnects.
// Usage: TortaVioExample HOST PORT SITE FILE [FOLDER]
using System;
using System.Net;
using System.Threading;
using TortaVio;

class Program
{
	static int Main(string[] args)
	{
		string host = args[0], site = args[2], file = args[3];
		Util.FilePath = (args.Length > 4 ? args[4] : ".") + "/";   // where fetched files go

		Util.thisEnv env = new Util.thisEnv();
		env.serverName = host;
		env.pptPortNum = int.Parse(args[1]);
		env.siteNumber = site;
		env.locHostEndPoint = new IPEndPoint(IPAddress.Loopback, 0);
		try
		{
			Util.UtilInit(ref env);
			Util.NetSendCommand("LOGIN|example|" + site + "|LOC_HOST|" + host + "|1.0|secret");
			if (!Wait("SETTING"))
				return 1;
			Util.checkQueues();             // JOIN and SETTING|ALT_ID log us on
			Console.WriteLine("logged on: " + ((Util.Status & (int)states.LoggedOn) != 0));

			Util.NetSendCommand("BINARYFILE|" + file);
			if (!Wait("CLEARTOFETCHBINARY"))
				return 1;
			Util.checkQueues();             // answers the offer; the watcher then takes the file
			while ((Util.Status & (int)states.FileFetched) == 0 && !Util.errorFlag)
				Thread.Sleep(100);
			Console.WriteLine(Util.errorFlag ? Util._errMsg : "fetched " + Util.FilePath + Util.xfName);

			Util.NetSendCommand("DISCONNECT");
			return Util.errorFlag ? 1 : 0;
		}
		finally
		{
			Util.CloseAll();
		}
	}

	// Waits for the server's reply naming what, or for an error.
	static bool Wait(string what)
	{
		for (int i = 0; i < 100 && !Util.errorFlag; i++)
		{
			if (Util.peekPending(ref Util.pendingResponses, what) != null)
				return true;
			Thread.Sleep(100);
		}
		Console.Error.WriteLine(Util.errorFlag ? Util._errMsg : "no " + what + " from the server");
		return false;
	}
}
