// Stands in for the Bluetooth label printers (Epson TM-P60, Zebra QLn200): the printer end of the
// RFCOMM link that the Bluetooth stand-in (stubs/ws2.c) maps to a TCP port on 127.0.0.1. It keeps
// every byte it receives, in the order received, at the end of its file; the handheld's label
// commands (ESC/POS, CPCL) can be read back from there.
using System;
using System.IO;
using System.Net.Sockets;

namespace StubServers
{
	public class PrinterServer : TcpStubServer
	{
		readonly string file;
		readonly object fileLock = new object();

		public PrinterServer(int port, string file) : base(port)
		{
			this.file = Path.GetFullPath(file);
		}

		// Each link appends what it receives; each piece is on disk before the next read.
		protected override void Serve(TcpClient client)
		{
			byte[] buf = new byte[4096];
			int n;
			try
			{
				using (client)
				using (NetworkStream stream = client.GetStream())
				{
					while ((n = stream.Read(buf, 0, buf.Length)) > 0)
					{
						lock (fileLock)
						{
							using (FileStream f = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
								f.Write(buf, 0, n);
						}
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}
	}
}
