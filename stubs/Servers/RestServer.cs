// Stands in for the handheld's REST server (JSON over HTTP with Basic auth), the peer of 001_PDAClient's
// HHSUtils2 / FileXferREST: it listens on 127.0.0.1 and answers the addresses the program builds on its base
// URL (url.txt) from the data files that ship beside it (restdata/) and from its folder DIR, where it also
// keeps what it is sent.
//   DIR/users.txt          user:password[:site,site...] a line (no site list or * = every site); written from
//                          restdata/users.txt when missing
//   DIR/Deliveries/<site>/NNNN.json, DIR/Inventories/<site>/NNNN.json   the posted work tables, one file a post
//   DIR/Updates/<a.b.c.d>/  the files of each program version (Updates?version=, Updates/File?name=)
//   DIR/unavailable.txt    while it is there every request gets 503 Service Unavailable; a number in it
//                          counts the requests that still get it (the file goes when it reaches 0)
//   DIR/pace.txt           bytes per second the replies are sent at (a slow line); none = at once
//   DIR/requests.log       a line for each request and its answer
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StubServers
{
	public class RestServer : TcpStubServer
	{
		// The fields of each reply record, as the program's parsers (Models/JsonSiteMappingModel.cs) read them.
		static readonly Dictionary<string, string[]> replyFields = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ "SiteMappings", new[] { "site_no", "location_num", "site_name" } },
			{ "ItemGroups", new[] { "item_group_id", "name" } },
			{ "Inventory", new[] { "ID", "pksize", "UPC", "upc_pack_size", "Description", "UnitCost", "UnitList", "OpenQty", "dept", "subdept", "vendor_id", "vendor_item", "crv_id" } },
			{ "Vendors", new[] { "VendorId", "CompanyName" } },
			{ "Departments", new[] { "AccountId", "Name" } },
			{ "Subdepartments", new[] { "Id", "AccountId", "Name" } },
			{ "Expenses", new[] { "account_id", "name", "use_on_items" } },
			{ "Redemptions", new[] { "CrvID", "CrvName", "CrvAmount", "InventoryID", "Department", "Subdepartment" } },
			{ "VendorItems", new[] { "VendorId", "VendorItemID", "Id", "PackSize" } },
			{ "Updates", new[] { "Version", "FileSize", "FullFileName" } },
		};
		// The fields every posted record must have (Models/JsonDelivery.cs).
		static readonly Dictionary<string, string[]> postFields = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Deliveries", new[] { "line_id", "invoice_no", "upc_code", "pack_size", "unit_qty" } },
			{ "Inventories", new[] { "line_id", "ref_no", "upc_code", "pack_size", "unit_qty" } },
		};

		readonly string dir, data;
		readonly object fileLock = new object();

		class Request
		{
			public string method, path, query, version, user, password;
			public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public byte[] body = new byte[0];
		}

		class Reply
		{
			public int code = 200;
			public string contentType = "application/json; charset=utf-8";
			public byte[] body = new byte[0];
		}

		public RestServer(int port, string dir) : base(port)
		{
			this.dir = Path.GetFullPath(dir);
			data = Path.Combine(Path.GetDirectoryName(typeof(RestServer).Assembly.Location), "restdata");
		}

		public override void Start()
		{
			Directory.CreateDirectory(dir);
			string users = Path.Combine(dir, "users.txt");
			if (!File.Exists(users))
				File.Copy(Path.Combine(data, "users.txt"), users);
			base.Start();
		}

		// One request a connection (the program asks for none to be kept alive).
		protected override void Serve(TcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 60000;
				Request req = ReadRequest(stream);
				if (req == null)
					return;
				Reply reply;
				try
				{
					reply = Answer(req);
				}
				catch (Exception ex)
				{
					reply = Error(500, "An error has occurred: " + ex.Message);
				}
				Log(req.method + " " + req.path + (req.query.Length > 0 ? "?" + req.query : "") + " user=" + req.user
					+ " -> " + reply.code + " " + reply.body.Length + " bytes");
				WriteReply(stream, req, reply);
			}
			catch (IOException) { }          // the client went away (a cancelled transfer)
			catch (ObjectDisposedException) { }
			catch (SocketException) { }
			finally
			{
				client.Close();
			}
		}

		Request ReadRequest(NetworkStream stream)
		{
			// the head, byte by byte up to the empty line, so that nothing of the body is taken with it
			StringBuilder head = new StringBuilder();
			int b;
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				if ((b = stream.ReadByte()) < 0)
					return null;
				head.Append((char)b);
				if (head.Length > 65536)
					return null;
			}
			string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			string[] first = lines[0].Split(' ');
			if (first.Length < 3)
				return null;
			Request req = new Request();
			req.method = first[0].ToUpperInvariant();
			req.version = first[2];
			string target = first[1];
			int q = target.IndexOf('?');
			req.path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
			req.query = q < 0 ? "" : target.Substring(q + 1);
			for (int i = 1; i < lines.Length; i++)
			{
				int c = lines[i].IndexOf(':');
				if (c > 0)
					req.headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
			}
			string value;
			if (req.headers.TryGetValue("Authorization", out value) && value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					string pair = Encoding.Default.GetString(Convert.FromBase64String(value.Substring(6).Trim()));
					int c = pair.IndexOf(':');
					if (c >= 0)
					{
						req.user = pair.Substring(0, c);
						req.password = pair.Substring(c + 1);
					}
				}
				catch (FormatException) { }
			}
			if (req.headers.TryGetValue("Expect", out value) && value.ToLowerInvariant() == "100-continue")
			{
				byte[] cont = Encoding.ASCII.GetBytes(req.version + " 100 Continue\r\n\r\n");
				stream.Write(cont, 0, cont.Length);
			}
			long length = 0;
			if (req.headers.TryGetValue("Content-Length", out value))
				long.TryParse(value, out length);
			req.body = new byte[length];
			for (int at = 0, n; at < length; at += n)
				if ((n = stream.Read(req.body, at, (int)length - at)) <= 0)
					return null;
			return req;
		}

		void WriteReply(NetworkStream stream, Request req, Reply reply)
		{
			StringBuilder head = new StringBuilder();
			head.Append("HTTP/1.1 ").Append(reply.code).Append(' ').Append(Reason(reply.code)).Append("\r\n");
			head.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
			head.Append("Content-Type: ").Append(reply.contentType).Append("\r\n");
			head.Append("Content-Length: ").Append(reply.body.Length).Append("\r\n");
			if (reply.code == 401)
				head.Append("WWW-Authenticate: Basic realm=\"HHS\"\r\n");
			if (reply.code == 503)
				head.Append("Retry-After: 2\r\n");
			head.Append("Connection: close\r\n\r\n");
			byte[] h = Encoding.ASCII.GetBytes(head.ToString());
			stream.Write(h, 0, h.Length);
			if (req.method == "HEAD")
				return;
			int pace = ReadNumber("pace.txt", 0);
			if (pace <= 0)
			{
				stream.Write(reply.body, 0, reply.body.Length);
				return;
			}
			int piece = Math.Max(1, pace / 10);
			for (int at = 0; at < reply.body.Length; at += piece)
			{
				stream.Write(reply.body, at, Math.Min(piece, reply.body.Length - at));
				stream.Flush();
				Thread.Sleep(100);
			}
		}

		static string Reason(int code)
		{
			switch (code)
			{
				case 200: return "OK";
				case 400: return "Bad Request";
				case 401: return "Unauthorized";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 405: return "Method Not Allowed";
				case 503: return "Service Unavailable";
				default: return "Internal Server Error";
			}
		}

		Reply Answer(Request req)
		{
			if (Unavailable())
				return Error(503, "The service is unavailable. Please try again later.");
			string[] sites;
			if (!Authorized(req, out sites))
				return Error(401, "Authorization has been denied for this request.");

			string[] seg = req.path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			string resource = seg.Length > 0 ? seg[0] : "";
			Dictionary<string, string> query = ParseQuery(req.query);

			if (postFields.ContainsKey(resource))
			{
				if (req.method != "POST")
					return Error(405, "The requested resource does not support http method '" + req.method + "'.");
				if (seg.Length != 2)
					return NotFound(req);
				Reply denied = CheckSite(seg[1], sites);
				return denied != null ? denied : Post(req, postFields[resource], seg[0], seg[1]);
			}
			if (req.method != "GET" && req.method != "HEAD")
				return Error(405, "The requested resource does not support http method '" + req.method + "'.");
			if (resource.Equals("SiteMappings", StringComparison.OrdinalIgnoreCase) && seg.Length == 1)
			{
				List<Dictionary<string, object>> mine = new List<Dictionary<string, object>>();
				foreach (Dictionary<string, object> site in ReadRecords(Path.Combine(data, "sites.json")))
					if (sites == null || Array.IndexOf(sites, Text(site, "site_no")) >= 0)
						mine.Add(site);
				return Json(mine, replyFields[resource]);
			}
			if (resource.Equals("Updates", StringComparison.OrdinalIgnoreCase))
			{
				if (seg.Length == 1)
					return UpdateCheck(query);
				if (seg.Length == 2 && seg[1].Equals("File", StringComparison.OrdinalIgnoreCase))
					return UpdateFile(query);
				return NotFound(req);
			}
			if (replyFields.ContainsKey(resource) && seg.Length == 2)
			{
				Reply denied = CheckSite(seg[1], sites);
				if (denied != null)
					return denied;
				string siteDir = Path.Combine(data, seg[1]);
				string file = Path.Combine(siteDir, resource.ToLowerInvariant() + ".json");
				List<Dictionary<string, object>> records = ReadRecords(file);
				if (resource.Equals("Inventory", StringComparison.OrdinalIgnoreCase))
				{
					string error;
					records = SelectInventory(records, query, siteDir, seg[1], out error);
					if (error != null)
						return Error(400, error);
					if (records == null)
						return Error(404, "Item group '" + query["itemGroupId"] + "' was not found at site " + seg[1] + ".");
				}
				return Json(records, replyFields[resource]);
			}
			return NotFound(req);
		}

		Reply NotFound(Request req)
		{
			return Error(404, "No HTTP resource was found that matches the request URI '" + req.path + "'.");
		}

		// null when the site exists and the user may use it
		Reply CheckSite(string site, string[] sites)
		{
			bool known = false;
			foreach (Dictionary<string, object> s in ReadRecords(Path.Combine(data, "sites.json")))
				known |= Text(s, "site_no") == site;
			if (!known)
				return Error(404, "Site " + site + " was not found.");
			if (sites != null && Array.IndexOf(sites, site) < 0)
				return Error(403, "The user may not use site " + site + ".");
			return null;
		}

		// The items whose department.subdepartment lies in startDept..endDept, or that belong to itemGroupId;
		// null when the item group is not the site's.
		List<Dictionary<string, object>> SelectInventory(List<Dictionary<string, object>> items, Dictionary<string, string> query,
			string siteDir, string site, out string error)
		{
			error = null;
			List<Dictionary<string, object>> chosen = new List<Dictionary<string, object>>();
			string group;
			if (query.TryGetValue("itemGroupId", out group))
			{
				bool known = false;
				foreach (Dictionary<string, object> g in ReadRecords(Path.Combine(siteDir, "itemgroups.json")))
					known |= Text(g, "item_group_id") == group;
				if (!known)
					return null;
				foreach (Dictionary<string, object> item in items)
				{
					object groups;
					if (item.TryGetValue("item_groups", out groups) && groups is IEnumerable)
						foreach (object g in (IEnumerable)groups)
							if (Convert.ToString(g, CultureInfo.InvariantCulture) == group)
							{
								chosen.Add(item);
								break;
							}
				}
				return chosen;
			}
			decimal start = 0, end = decimal.MaxValue;
			string s, e;
			bool hasStart = query.TryGetValue("startDept", out s), hasEnd = query.TryGetValue("endDept", out e);
			if (hasStart && !decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out start)
				|| hasEnd && !decimal.TryParse(e, NumberStyles.Float, CultureInfo.InvariantCulture, out end))
			{
				error = "The department range '" + s + "' to '" + e + "' is not valid.";
				return chosen;
			}
			foreach (Dictionary<string, object> item in items)
			{
				decimal dept = Number(item, "dept") + Number(item, "subdept") / 100m;
				if (dept >= start && dept <= end)
					chosen.Add(item);
			}
			return chosen;
		}

		// Keeps the posted array of records as DIR/<kind>/<site>/NNNN.json; an empty reply is success.
		Reply Post(Request req, string[] required, string kind, string site)
		{
			string text = Encoding.UTF8.GetString(req.body);
			object parsed;
			try
			{
				parsed = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(text);
			}
			catch (Exception ex)
			{
				return Error(400, "The request is invalid: " + ex.Message);
			}
			object[] records = parsed as object[];
			if (records == null)
				return Error(400, "The request is invalid: an array of records is expected.");
			for (int i = 0; i < records.Length; i++)
			{
				Dictionary<string, object> rec = records[i] as Dictionary<string, object>;
				if (rec == null)
					return Error(400, "Record " + (i + 1) + " is not an object.");
				foreach (string field in required)
					if (!rec.ContainsKey(field) || rec[field] == null || Convert.ToString(rec[field], CultureInfo.InvariantCulture) == "")
						return Error(400, "Record " + (i + 1) + " has no " + field + ".");
			}
			lock (fileLock)
			{
				string folder = Path.Combine(Path.Combine(dir, char.ToUpperInvariant(kind[0]) + kind.Substring(1).ToLowerInvariant()), site);
				Directory.CreateDirectory(folder);
				int n = Directory.GetFiles(folder, "*.json").Length + 1;
				string path;
				while (File.Exists(path = Path.Combine(folder, n.ToString("0000") + ".json")))
					n++;
				File.WriteAllBytes(path, req.body);
			}
			return new Reply();
		}

		// The files of the newest version in DIR/Updates that is newer than ?version=a-b-c-d; [] when none is.
		Reply UpdateCheck(Dictionary<string, string> query)
		{
			string asked;
			int[] current;
			if (!query.TryGetValue("version", out asked) || (current = ParseVersion(asked)) == null)
				return Error(400, "The version '" + asked + "' is not valid.");
			string newest = null;
			int[] best = current;
			string updates = Path.Combine(dir, "Updates");
			if (Directory.Exists(updates))
				foreach (string folder in Directory.GetDirectories(updates))
				{
					int[] v = ParseVersion(Path.GetFileName(folder));
					if (v != null && CompareVersions(v, best) > 0 && Directory.GetFiles(folder).Length > 0)
					{
						best = v;
						newest = folder;
					}
				}
			List<Dictionary<string, object>> files = new List<Dictionary<string, object>>();
			if (newest != null)
			{
				string[] paths = Directory.GetFiles(newest);
				Array.Sort(paths, StringComparer.Ordinal);
				foreach (string path in paths)
				{
					Dictionary<string, object> f = new Dictionary<string, object>();
					f["Version"] = string.Join(".", Array.ConvertAll(best, x => x.ToString()));
					f["FileSize"] = new FileInfo(path).Length;
					f["FullFileName"] = Path.GetFileName(path);
					files.Add(f);
				}
			}
			return Json(files, replyFields["Updates"]);
		}

		// The bytes of ?name= from the newest version folder that holds it.
		Reply UpdateFile(Dictionary<string, string> query)
		{
			string name;
			if (!query.TryGetValue("name", out name) || name != Path.GetFileName(name) || name.Length == 0)
				return Error(400, "The file name '" + name + "' is not valid.");
			string found = null;
			int[] best = null;
			string updates = Path.Combine(dir, "Updates");
			if (Directory.Exists(updates))
				foreach (string folder in Directory.GetDirectories(updates))
				{
					int[] v = ParseVersion(Path.GetFileName(folder));
					if (v != null && File.Exists(Path.Combine(folder, name)) && (best == null || CompareVersions(v, best) > 0))
					{
						best = v;
						found = Path.Combine(folder, name);
					}
				}
			if (found == null)
				return Error(404, "The update file '" + name + "' was not found.");
			Reply reply = new Reply();
			reply.contentType = "application/octet-stream";
			reply.body = File.ReadAllBytes(found);
			return reply;
		}

		static int[] ParseVersion(string text)
		{
			string[] parts = (text ?? "").Split('.', '-');
			if (parts.Length != 4)
				return null;
			int[] v = new int[4];
			for (int i = 0; i < 4; i++)
				if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out v[i]))
					return null;
			return v;
		}

		static int CompareVersions(int[] a, int[] b)
		{
			for (int i = 0; i < 4; i++)
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			return 0;
		}

		// DIR/users.txt, read at each request; sites is null when the user may use every site.
		bool Authorized(Request req, out string[] sites)
		{
			sites = null;
			if (req.user == null)
				return false;
			string path = Path.Combine(dir, "users.txt");
			if (!File.Exists(path))
				return false;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				string[] p = line.Split(':');
				if (p.Length < 2 || p[0] != req.user || p[1] != req.password)
					continue;
				if (p.Length > 2 && p[2].Trim() != "" && p[2].Trim() != "*")
					sites = Array.ConvertAll(p[2].Split(','), x => x.Trim());
				return true;
			}
			return false;
		}

		// True while DIR/unavailable.txt is there; a count in it is used up one request at a time.
		bool Unavailable()
		{
			lock (fileLock)
			{
				string path = Path.Combine(dir, "unavailable.txt");
				if (!File.Exists(path))
					return false;
				string text = File.ReadAllText(path).Trim();
				int left;
				if (int.TryParse(text, out left))
				{
					if (left <= 1)
						File.Delete(path);
					else
						File.WriteAllText(path, (left - 1).ToString());
					return left > 0;
				}
				return true;
			}
		}

		int ReadNumber(string name, int otherwise)
		{
			string path = Path.Combine(dir, name);
			int n;
			if (File.Exists(path) && int.TryParse(File.ReadAllText(path).Trim(), out n))
				return n;
			return otherwise;
		}

		void Log(string line)
		{
			lock (fileLock)
				File.AppendAllText(Path.Combine(dir, "requests.log"), DateTime.Now.ToString("HH:mm:ss.fff") + " " + line + Environment.NewLine);
		}

		static Dictionary<string, string> ParseQuery(string query)
		{
			Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in query.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string k = eq < 0 ? pair : pair.Substring(0, eq);
				string v = eq < 0 ? "" : pair.Substring(eq + 1);
				d[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
			}
			return d;
		}

		// A data file: a JSON array of records; a missing file is an empty array.
		static List<Dictionary<string, object>> ReadRecords(string path)
		{
			List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
			if (!File.Exists(path))
				return records;
			object[] all = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path)) as object[];
			if (all != null)
				foreach (object o in all)
					if (o is Dictionary<string, object>)
						records.Add((Dictionary<string, object>)o);
			return records;
		}

		static string Text(Dictionary<string, object> record, string field)
		{
			object v;
			return record.TryGetValue(field, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
		}

		static decimal Number(Dictionary<string, object> record, string field)
		{
			decimal d;
			return decimal.TryParse(Text(record, field), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		// The records as the program reads them: an array without spaces or line breaks, each record with the
		// reply's fields in order (a missing one is null), the records joined by "},{".
		static Reply Json(List<Dictionary<string, object>> records, string[] fields)
		{
			StringBuilder sb = new StringBuilder("[");
			for (int r = 0; r < records.Count; r++)
			{
				sb.Append(r == 0 ? "{" : ",{");
				for (int f = 0; f < fields.Length; f++)
				{
					if (f > 0)
						sb.Append(',');
					Quote(sb, fields[f]);
					sb.Append(':');
					object v;
					records[r].TryGetValue(fields[f], out v);
					Value(sb, v);
				}
				sb.Append('}');
			}
			sb.Append(']');
			Reply reply = new Reply();
			reply.body = Encoding.UTF8.GetBytes(sb.ToString());
			return reply;
		}

		static Reply Error(int code, string message)
		{
			StringBuilder sb = new StringBuilder("{");
			Quote(sb, "Message");
			sb.Append(':');
			Quote(sb, message);
			sb.Append('}');
			Reply reply = new Reply();
			reply.code = code;
			reply.body = Encoding.UTF8.GetBytes(sb.ToString());
			return reply;
		}

		static void Value(StringBuilder sb, object v)
		{
			if (v == null)
				sb.Append("null");
			else if (v is bool)
				sb.Append((bool)v ? "true" : "false");
			else if (v is string)
				Quote(sb, (string)v);
			else if (v is IFormattable)
				sb.Append(((IFormattable)v).ToString(null, CultureInfo.InvariantCulture));
			else
				Quote(sb, v.ToString());
		}

		static void Quote(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				if (c == '"' || c == '\\')
					sb.Append('\\').Append(c);
				else if (c < ' ')
					sb.Append(' ');
				else
					sb.Append(c);
			}
			sb.Append('"');
		}
	}
}
