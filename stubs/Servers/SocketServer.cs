// Stands in for the socket server of the older handheld protocol (port 7727), the peer of 002_TortaVio's
// Util: it listens on 127.0.0.1, answers what the client sends, serves files from its folder and keeps
// the files it is sent there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StubServers
{
	public class SocketServer : TcpStubServer
	{
		public const int Chunk = 1023;   // the client's MAXREAD: files go out in pieces of this size
		public const int Gap = 100;      // ms before each write, so that the client takes each message by itself
		static readonly char[] trim = "\r\n\t\0 ".ToCharArray();

		readonly string dir;
		readonly List<string> users = new List<string>();

		class Session
		{
			public NetworkStream stream;
			public string user, site = "";
			public string upName;        // a DATAFILE being received: its name, bytes still owed and file
			public long upLeft;
			public FileStream upFile;
		}

		public SocketServer(int port, string dir) : base(port)
		{
			this.dir = Path.GetFullPath(dir);
		}

		// Each read is one message of the client (it writes one per send), except the body of a DATAFILE,
		// which is taken by its stated size.
		protected override void Serve(TcpClient client)
		{
			Session s = new Session();
			byte[] buf = new byte[8192];
			int n;
			try
			{
				client.NoDelay = true;    // each write leaves at once, as its own segment
				s.stream = client.GetStream();
				while (!stopping && (n = s.stream.Read(buf, 0, buf.Length)) > 0)
				{
					int at = (s.upFile != null) ? Receive(s, buf, n) : 0;
					if (at < n && !Handle(s, Encoding.ASCII.GetString(buf, at, n - at)))
						break;
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				if (s.upFile != null)
					s.upFile.Close();
				if (s.user != null)
					lock (users) users.Remove(s.user);
				client.Close();
			}
		}

		int Receive(Session s, byte[] buf, int n)
		{
			int take = (int)Math.Min(s.upLeft, n);
			s.upFile.Write(buf, 0, take);
			s.upLeft -= take;
			if (s.upLeft == 0)
			{
				s.upFile.Close();
				s.upFile = null;
			}
			return take;
		}

		// Returns false when the client is done.
		bool Handle(Session s, string text)
		{
			string msg = text.Trim(trim);
			if (msg.EndsWith("|"))    // the client ends every message with '|'
				msg = msg.Substring(0, msg.Length - 1);
			if (msg.Length == 0)
				return true;
			string[] p = msg.Split('|');
			string arg = p.Length > 1 ? p[1] : "";
			switch (p[0].ToUpper())
			{
				case "LOGIN":          // LOGIN|user|site|LOC_HOST|host|version|password
					if (arg.Length == 0 || p.Length < 3 || p[2].Length == 0)
					{
						Send(s, "ERROR|LOGIN needs a user and a site");
						break;
					}
					s.user = arg;
					s.site = p[2];
					lock (users) users.Add(s.user);
					Send(s, "JOIN|" + s.user + "|" + s.site);
					Send(s, "SETTING|ALT_ID|" + s.site);
					Send(s, "CMD|SETDATETIME|" + DateTime.Now.ToString("yyyyMMddHHmmss"));
					break;
				case "HHTCOMMAND":     // HHTCOMMAND|GETHHTSUPDATE: the update files (*.cab) held here, else CURRENT
					if (arg.ToUpper() != "GETHHTSUPDATE")
						Send(s, "ERROR|Unknown HHTCOMMAND " + arg);
					else
					{
						string[] cabs = Directory.GetFiles(dir, "*.cab");
						for (int i = 0; i < cabs.Length; i++)
							cabs[i] = Path.GetFileName(cabs[i]);
						if (cabs.Length == 0)
							Send(s, "CURRENT");
						else
							Offer(s, "CLEARTOFETCHBINARY", cabs);
					}
					break;
				case "QUERY":          // QUERY|site|table|SELECT|sql: the site's query file
					Offer(s, "CLEARTOFETCHBINARY", "SITEQUERY" + arg + ".csv");
					break;
				case "BINARYFILE":     // BINARYFILE|name[|size]
					Offer(s, "CLEARTOFETCHBINARY", arg);
					break;
				case "GETUPDATE":      // GETUPDATE|name[|size]: sent as text
					Offer(s, "CLEARTOFETCH", arg);
					break;
				case "RSP":            // RSP|CLEARTOSEND[BINARY]|name[;name]: the client takes the offered files
					if (arg.ToUpper().StartsWith("CLEARTOSEND") && p.Length > 2)
						SendFiles(s, p[2].Split(';'));
					break;
				case "ITEMSQUERY":     // ITEMSQUERY[|site]: a record for each line of the site's query file
					string site = arg.Length > 0 ? arg : s.site;
					string path = Path.Combine(dir, "SITEQUERY" + site + ".csv");
					if (!File.Exists(path))
					{
						Send(s, "ITEMFILERECORD|ERROR|No records for site " + site);
						break;
					}
					foreach (string line in File.ReadAllLines(path))
						if (line.Length > 0)
							Send(s, "ITEMFILERECORD|" + line.Replace(',', '|'));
					Send(s, "RESULT|ITEM RECORDS COMPLETE");
					break;
				case "DATAFILE":       // DATAFILE|name|size: the body follows, then XFERCOMPLETE
					s.upName = Path.GetFileName(arg);
					s.upLeft = long.Parse(p[2]);
					s.upFile = File.Create(Path.Combine(dir, s.upName));
					if (s.upLeft == 0)
					{
						s.upFile.Close();
						s.upFile = null;
					}
					Send(s, "RSP|CLEARTOSEND|");
					break;
				case "XFERCOMPLETE":
					if (s.upName != null)
						Send(s, "RESULT|FILECOMPLETE|" + s.upName);
					s.upName = null;
					break;
				case "REQUESTUSERS":
					string list;
					lock (users) list = string.Join(",", users.ToArray());
					Send(s, "LISTUSERS|" + list + "--");
					break;
				case "PING":
					Send(s, "PING|ACKNOWLEDGED");
					break;
				case "DISCONNECT":
					Send(s, "DISCONNECT");
					return false;
				default:
					Send(s, "ERROR|Unknown command " + p[0]);
					break;
			}
			return true;
		}

		// RSP|how|name[;name]|size[;size], or an ERROR when a file is not here.
		void Offer(Session s, string how, params string[] names)
		{
			string[] sizes = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				FileInfo fi = new FileInfo(Path.Combine(dir, Path.GetFileName(names[i])));
				if (!fi.Exists)
				{
					Send(s, "ERROR|No such file " + names[i]);
					return;
				}
				sizes[i] = fi.Length.ToString();
			}
			Send(s, "RSP|" + how + "|" + string.Join(";", names) + "|" + string.Join(";", sizes));
		}

		// The files one after the other in pieces, then XFERCOMPLETE straight after the last piece.
		void SendFiles(Session s, string[] names)
		{
			foreach (string name in names)
			{
				byte[] body = File.ReadAllBytes(Path.Combine(dir, Path.GetFileName(name)));
				for (int at = 0; at < body.Length; at += Chunk)
				{
					Thread.Sleep(Gap);
					s.stream.Write(body, at, Math.Min(Chunk, body.Length - at));
				}
			}
			Write(s, "XFERCOMPLETE");
		}

		void Send(Session s, string message)
		{
			Thread.Sleep(Gap);
			Write(s, message);
		}

		void Write(Session s, string message)
		{
			byte[] b = Encoding.ASCII.GetBytes(message);
			s.stream.Write(b, 0, b.Length);
		}
	}
}
