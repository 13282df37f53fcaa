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
			TcpStubServer server;
			string started;    // {0} the port, {1} the folder or file
			switch (kind)
			{
				case "socket":    // socket PORT DIR
					server = new SocketServer(int.Parse(args[1]), args[2]);
					started = "socket server on 127.0.0.1:{0} serving {1}";
					break;
				case "rest":      // rest PORT DIR
					server = new RestServer(int.Parse(args[1]), args[2]);
					started = "REST server on http://127.0.0.1:{0}/ keeping its files in {1}";
					break;
				case "printer":   // printer PORT FILE
					server = new PrinterServer(int.Parse(args[1]), args[2]);
					started = "printer on 127.0.0.1:{0} keeping what it receives in {1}";
					break;
				default:
					Console.Error.WriteLine("usage: StubServers socket PORT DIR | rest PORT DIR | printer PORT FILE");
					return 2;
			}
			server.Start();
			Console.WriteLine(started, server.Port, args[2]);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
