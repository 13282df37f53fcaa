// The listening part the stand-in servers share (SocketServer, RestServer, PrinterServer): a listener on
// 127.0.0.1 whose every connection is served on a thread of its own until the server is disposed.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StubServers
{
	public abstract class TcpStubServer : IDisposable
	{
		readonly TcpListener listener;
		protected volatile bool stopping;

		protected TcpStubServer(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public virtual void Start()
		{
			listener.Start();
			Thread t = new Thread(AcceptLoop);
			t.IsBackground = true;
			t.Start();
		}

		public void Dispose()
		{
			stopping = true;
			listener.Stop();
		}

		void AcceptLoop()
		{
			while (!stopping)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				Thread t = new Thread(() => Serve(client));
				t.IsBackground = true;
				t.Start();
			}
		}

		protected abstract void Serve(TcpClient client);
	}
}
