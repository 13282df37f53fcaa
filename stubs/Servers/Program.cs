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
				default:
					Console.Error.WriteLine("usage: StubServers socket PORT DIR");
					return 2;
			}
		}
	}
}
