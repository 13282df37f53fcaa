// Stand-in servers for the hosts the handheld talks to; the first argument picks which one runs.
using System;
using System.Threading;

namespace StubServers
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string kind = args.Length > 0 ? args[0] : "";
			switch (kind)
			{
				case "socket":    // socket PORT DIR
					SocketServer socket = new SocketServer(int.Parse(args[1]), args[2]);
					socket.Start();
					Console.WriteLine("socket server on 127.0.0.1:" + socket.Port + " serving " + args[2]);
					Thread.Sleep(Timeout.Infinite);
					return 0;
				case "rest":      // rest PORT DIR
					RestServer rest = new RestServer(int.Parse(args[1]), args[2]);
					rest.Start();
					Console.WriteLine("REST server on http://127.0.0.1:" + rest.Port + "/ keeping its files in " + args[2]);
					Thread.Sleep(Timeout.Infinite);
					return 0;
				case "printer":   // printer PORT FILE
					PrinterServer printer = new PrinterServer(int.Parse(args[1]), args[2]);
					printer.Start();
					Console.WriteLine("printer on 127.0.0.1:" + printer.Port + " keeping what it receives in " + args[2]);
					Thread.Sleep(Timeout.Infinite);
					return 0;
				default:
					Console.Error.WriteLine("usage: StubServers socket PORT DIR | rest PORT DIR | printer PORT FILE");
					return 2;
			}
		}
	}
}
