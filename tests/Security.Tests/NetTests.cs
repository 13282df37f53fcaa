using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SBSASL;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// 003's network units: the SASL clients against the RFC examples; TElSocket directly, through
	/// an HTTP CONNECT proxy (plain and with Digest through SBHTTPAuth) and through SOCKS 5, each
	/// against small servers on 127.0.0.1 that the test starts.
	/// </summary>
	public class NetTests
	{
		static string Str(byte[] b) => Encoding.ASCII.GetString(b);

		/// <summary>
		/// A null challenge is sent as an empty array, so Step(c, null) also gives the client's
		/// initial response. Whatever the client puts in its out parameter is returned.
		/// </summary>
		static byte[] Step(TElSASLClient c, string challenge)
		{
			byte[] r;
			c.ProcessChallenge(challenge == null ? new byte[0] : Encoding.ASCII.GetBytes(challenge), out r);
			return r;
		}

		[Fact]
		public void SaslPlainSendsRfc4616Message()
		{
			var c = new TElSASLPlainClient { UserName = "tim", Password = "tanstaaftanstaaf" };
			// PLAIN with no authorization identity: an empty authzid, NUL, the user name, NUL, the
			// password.
			Assert.Equal("\0tim\0tanstaaftanstaaf", Str(Step(c, null)));
			Assert.True(c.Complete);
			// Once complete, a further step answers with an empty response.
			Assert.Empty(Step(c, null));
		}

		[Fact]
		public void SaslLoginAnswersUserThenPassword()
		{
			var c = new TElSASLLoginClient { UserName = "tim", Password = "tanstaaftanstaaf" };
			// LOGIN has no initial response. The name and the password are sent only when the
			// server prompts for them.
			Assert.Empty(Step(c, null));
			Assert.Equal("tim", Str(Step(c, "Username:")));
			Assert.False(c.Complete);
			Assert.Equal("tanstaaftanstaaf", Str(Step(c, "Password:")));
			Assert.True(c.Complete);
		}

		[Fact]
		public void SaslCramMd5MatchesRfc2195()
		{
			var c = new TElSASLCRAMMD5Client { UserName = "tim", Password = "tanstaaftanstaaf" };
			Assert.Empty(Step(c, null));
			// This is the RFC 2195 example: the user name, a space, then the hex HMAC-MD5 of the
			// challenge keyed with the password.
			Assert.Equal("tim b913a602c7eda7a495b4e6e7334d3890", Str(Step(c, "<1896.697170952@postoffice.reston.mci.net>")));
			Assert.True(c.Complete);
			// An empty server challenge is refused.
			var e = new TElSASLCRAMMD5Client { UserName = "tim", Password = "x" };
			// The first step is the empty initial response. The next null is an empty challenge,
			// which must raise the error.
			Step(e, null);
			Assert.Equal(47697, Assert.ThrowsAny<SBUtils.ESecureBlackboxError>(() => Step(e, null)).ErrorCode);
		}

		[Fact]
		public void SaslAnonymousSendsRfc4505Trace()
		{
			var c = new TElSASLAnonymousClient { AuthID = "sirhc" };
			Assert.Empty(Step(c, null));
			// The trace "sirhc" goes out as is; its Base64 form is compared here.
			Assert.Equal("c2lyaGM=", Convert.ToBase64String(Step(c, "")));
			Assert.True(c.Complete);
		}

		[Fact]
		public void SaslExternalSendsAuthzidOrEmpty()
		{
			// RFC 4422 appendix A.1: without an authorization identity the response is empty and
			// the exchange completes on the server's next (empty) challenge.
			var c = new TElSASLExternalClient();
			Assert.Empty(Step(c, null));
			Assert.False(c.Complete);
			// Step maps "" and null alike to an empty array, so this step is the server's empty
			// challenge.
			Assert.Empty(Step(c, ""));
			Assert.True(c.Complete);
			var f = new TElSASLExternalClient { AuthID = "fred" };
			Assert.Equal("fred", Str(Step(f, null)));
			Assert.True(f.Complete);
		}

		/// <summary>
		/// Gives lowercase hex of MD5 over UTF-8, the form every Digest hash below is compared in.
		/// </summary>
		static string Md5Hex(string s) =>
			string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

		[Fact]
		public void SaslDigestMd5MatchesRfc2831()
		{
			var c = new TElSASLDigestMD5Client { UserName = "chris", Password = "secret", RequestURI = "imap/elwood.innosoft.com", HTTPAuth = false };
			// The RFC's client nonce: a client that already holds the server nonce keeps its own
			// and counts on from it, so nc becomes 00000001.
			typeof(TElSASLDigestMD5Client).GetField("FSNonce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(c, "OA6MG9tEQGm2hh");
			// These private fields are set by reflection. Renaming either field breaks this test
			// at run time, not at compile time.
			typeof(TElSASLDigestMD5Client).GetField("FCNonce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(c, "OA6MHXh6VqTrRk");
			string r = Str(Step(c, "realm=\"elwood.innosoft.com\",nonce=\"OA6MG9tEQGm2hh\",qop=\"auth\",algorithm=md5-sess,charset=utf-8"));
			Assert.Contains("nc=00000001", r);
			Assert.Contains("qop=auth", r);
			// The response directive must come last and carry the RFC 2831 example value.
			Assert.EndsWith("response=d388dad90d4bbd760a152321f2143af7", r);
			Assert.True(c.Complete);
		}

		[Fact]
		public void SaslXOAuth2SendsBearerAndReportsServerStatus()
		{
			var c = new TElSASLXOAuth2Client { UserName = "someuser@example.com", AccessToken = "ya29.vF9dft4qmTc2Nvb3RlckBhdHRhdmlzdGEuY29tCg" };
			Assert.Equal("user=someuser@example.com\u0001auth=Bearer ya29.vF9dft4qmTc2Nvb3RlckBhdHRhdmlzdGEuY29tCg\u0001\u0001", Str(Step(c, null)));
			Assert.True(c.Complete);
			// A JSON challenge after completion is the server's failure report. It must raise an
			// error whose message carries the status.
			var e = Assert.ThrowsAny<SBUtils.ESecureBlackboxError>(() => Step(c, "{\"status\":\"401\",\"schemes\":\"Bearer\",\"scope\":\"https://mail.google.com/\"}"));
			Assert.Equal(47703, e.ErrorCode);
			Assert.Contains("401", e.Message);
		}

		/// <summary>
		/// The leading space or comma keeps a name from matching the tail of another. Without it,
		/// "nonce" would match inside "cnonce=". The quotes are optional, and a value stops at a
		/// quote or comma.
		/// </summary>
		static string Param(string header, string name) =>
			System.Text.RegularExpressions.Regex.Match(header, "[ ,]" + name + "=\"?([^\",]*)\"?").Groups[1].Value;

		[Fact]
		public void HttpDigestHeaderFollowsRfc2617()
		{
			const string realm = "testrealm@host.com", nonce = "dcd98b7102dd2f0e8b11d0f600bfb0c093";
			// RFC 2617 with qop=auth:
			// MD5(MD5(user:realm:password):nonce:nc:cnonce:auth:MD5(method:uri)).
			Func<string, string, string> response = (nc, cnonce) => Md5Hex(Md5Hex("Mufasa:" + realm + ":Circle Of Life") + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + Md5Hex("GET:/dir/index.html"));
			// Checks the formula against the RFC's own example before trusting it on the header.
			Assert.Equal("6629fae49393a05397450978507c4ef1", response("00000001", "0a4f113b"));
			var seq = new SBHTTPAuth.AUTH_SEQ { RequestURI = "/dir/index.html", RequestMethod = 2 };
			string header = null;
			bool more = false;
			// The server offers "auth,auth-int", and the response is checked as auth. The cnonce
			// is the client's own, so the expected response is recomputed from the cnonce found in
			// the header.
			Assert.True(SBHTTPAuth.__Global.AddAuthorizationHeader(ref header, "Digest", "realm=\"" + realm + "\", qop=\"auth,auth-int\", nonce=\"" + nonce + "\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"",
				"Mufasa", "Circle Of Life", ref more, false, ref seq));
			// One round is enough, so no further exchange is asked for.
			Assert.False(more);
			Assert.StartsWith("Authorization: Digest username=\"Mufasa\", realm=\"" + realm + "\"", header);
			Assert.Equal("/dir/index.html", Param(header, "uri"));
			Assert.Equal("5ccc069c403ebaf9f0171e9517f40e41", Param(header, "opaque"));
			Assert.Equal("00000001", Param(header, "nc"));
			Assert.Equal(response("00000001", Param(header, "cnonce")), Param(header, "response"));
		}

		[Fact]
		public void PunycodeConvertsOnlyInternationalNames()
		{
			Assert.Equal("xn--bcher-kva.example", SBPunycode.__Global.ToASCII("b\u00fccher.example"));
			Assert.Equal("b\u00fccher.example", SBPunycode.__Global.ToUnicode("xn--bcher-kva.example"));
			// Addresses pass through both conversions unchanged.
			Assert.Equal("127.0.0.1", SBPunycode.__Global.ToASCII("127.0.0.1"));
			Assert.Equal("::1", SBPunycode.__Global.ToUnicode("::1"));
		}

		// ---- small servers on 127.0.0.1, each serving one connection within a bounded time ----

		static TcpListener Listen()
		{
			// Port 0 lets the OS pick a free port; PortOf reads it back after Start.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			return l;
		}

		static int PortOf(TcpListener l) => ((IPEndPoint)l.LocalEndpoint).Port;

		static Task EchoServer(TcpListener l) => Task.Run(() =>
		{
			using (var c = l.AcceptTcpClient())
			{
				// A client that never sends makes the read fail after 5 s, so the task does not
				// hang.
				c.ReceiveTimeout = 5000;
				var s = c.GetStream();
				var buf = new byte[256];
				// A single read echoes whatever arrived first, up to 256 bytes. The test lines are
				// far shorter.
				int n = s.Read(buf, 0, buf.Length);
				s.Write(buf, 0, n);
				// The pause lets the client read the echo before the connection is closed.
				Thread.Sleep(200);
			}
			l.Stop();
		});

		static string ReadHeaders(NetworkStream s)
		{
			var sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0)
			{
				sb.Append((char)b);
				// Blank lines before a request are dropped, and the buffer is cleared while only
				// CR/LF has arrived. The method returns null if the stream ends before a blank
				// line.
				string t = sb.ToString().TrimStart('\r', '\n');
				if (t.Length > 0 && t.EndsWith("\r\n\r\n"))
					return t;
				if (t.Length == 0)
					sb.Clear();
			}
			return null;
		}

		/// <summary>
		/// An HTTP CONNECT proxy. With a password it first answers 407 with the RFC 2617 Digest
		/// challenge and then checks the client's Proxy-Authorization response itself.
		/// </summary>
		static Task ConnectProxy(TcpListener l, string user, string password) => Task.Run(() =>
		{
			using (var c = l.AcceptTcpClient())
			{
				c.ReceiveTimeout = 5000;
				var s = c.GetStream();
				string req = ReadHeaders(s);
				// The request line is "CONNECT host:port HTTP/1.1", so the second token is the
				// target.
				string target = req.Split(' ')[1];
				if (password != null)
				{
					const string realm = "testrealm@host.com", nonce = "dcd98b7102dd2f0e8b11d0f600bfb0c093";
					// A request without credentials gets the 407. The retry is read on the same
					// connection.
					if (!req.Contains("Proxy-Authorization:"))
					{
						var ch = Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Digest realm=\"" + realm +
							"\", qop=\"auth\", nonce=\"" + nonce + "\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"\r\nContent-Length: 0\r\n\r\n");
						s.Write(ch, 0, ch.Length);
						req = ReadHeaders(s);
					}
					// First throws if no Digest credentials came, which faults the task so the
					// test's Wait fails.
					string auth = req.Split(new[] { "\r\n" }, StringSplitOptions.None).First(h => h.StartsWith("Proxy-Authorization: Digest "));
					// Unlike Param, this takes the first match anywhere, so it is used only for
					// names that are not the tail of another directive.
					Func<string, string> p = n => System.Text.RegularExpressions.Regex.Match(auth, n + "=\"?([^\",]*)\"?").Groups[1].Value;
					// For a tunnel, A2 is the CONNECT method with the uri exactly as the client
					// sent it.
					string expected = Md5Hex(Md5Hex(user + ":" + realm + ":" + password) + ":" + nonce + ":" + p("nc") + ":" + p("cnonce") + ":auth:" + Md5Hex("CONNECT:" + p("uri")));
					// The uri in the credentials must equal the CONNECT target.
					if (p("username") != user || p("uri") != target || p("response") != expected)
					{
						var no = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n");
						s.Write(no, 0, no.Length);
						Thread.Sleep(200);
						return;
					}
				}
				using (var t = new TcpClient())
				{
					// Only the port of the target is used; the proxy always connects to loopback.
					t.Connect(IPAddress.Loopback, int.Parse(target.Split(':')[1]));
					// The 200 goes out only after the target is reached, so the client's first
					// data has somewhere to go.
					var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
					s.Write(ok, 0, ok.Length);
					Relay(s, t.GetStream());
				}
			}
			l.Stop();
		});

		/// <summary>
		/// A SOCKS 5 proxy (RFC 1928) that insists on user name and password (RFC 1929).
		/// </summary>
		static Task Socks5Proxy(TcpListener l, string user, string password) => Task.Run(() =>
		{
			using (var c = l.AcceptTcpClient())
			{
				c.ReceiveTimeout = 5000;
				var s = c.GetStream();
				var b = new byte[512];
				// Greeting: the version byte, then the count of methods that follow.
				ReadFull(s, b, 2);
				int methods = b[1];
				ReadFull(s, b, methods);
				// Method 2 is user name and password; 255 in the reply means no acceptable method.
				bool offersUserPass = Array.IndexOf(b, (byte)2, 0, methods) >= 0;
				s.Write(new byte[] { 5, (byte)(offersUserPass ? 2 : 255) }, 0, 2);
				if (!offersUserPass) return;
				// RFC 1929: version and name length, the name, the password length, then the
				// password.
				ReadFull(s, b, 2);
				string u = Encoding.ASCII.GetString(b, 0, ReadFull(s, b, b[1]));
				ReadFull(s, b, 1);
				string pw = Encoding.ASCII.GetString(b, 0, ReadFull(s, b, b[0]));
				bool ok = u == user && pw == password;
				// Status 0 is success; anything else fails the client's login.
				s.Write(new byte[] { 1, (byte)(ok ? 0 : 1) }, 0, 2);
				if (!ok) return;
				// VER, CMD, RSV, ATYP. Only CONNECT (1) to an IPv4 address (1) is served.
				ReadFull(s, b, 4);
				if (b[1] != 1 || b[3] != 1) return;
				// Four address bytes, then the port in network byte order; for example, 0x1F 0x90
				// gives 8080.
				ReadFull(s, b, 6);
				int port = b[4] << 8 | b[5];
				using (var t = new TcpClient())
				{
					t.Connect(new IPAddress(b.Take(4).ToArray()), port);
					s.Write(new byte[] { 5, 0, 0, 1, 127, 0, 0, 1, 0, 0 }, 0, 10);
					Relay(s, t.GetStream());
				}
			}
			l.Stop();
		});

		/// <summary>
		/// A stream Read may return fewer bytes than asked for, so this loops. It throws if the
		/// peer closes early.
		/// </summary>
		static int ReadFull(NetworkStream s, byte[] b, int n)
		{
			int got = 0;
			while (got < n)
			{
				int r = s.Read(b, got, n - got);
				if (r <= 0) throw new System.IO.EndOfStreamException();
				got += r;
			}
			return n;
		}

		/// <summary>
		/// Passes one message each way: client to target, then the target's answer back.
		/// </summary>
		static void Relay(NetworkStream client, NetworkStream target)
		{
			var buf = new byte[256];
			int n = client.Read(buf, 0, buf.Length);
			target.Write(buf, 0, n);
			// Bounds the wait for the target's answer to 5 s.
			target.ReadTimeout = 5000;
			n = target.Read(buf, 0, buf.Length);
			client.Write(buf, 0, n);
			Thread.Sleep(200);
		}

		/// <summary>
		/// Connects, sends a line and reads the echo back through the socket's own Send/Receive.
		/// </summary>
		static void AssertEcho(SBSocket.TElSocket sock, int echoPort, string text)
		{
			sock.Address = "127.0.0.1";
			sock.Port = echoPort;
			Assert.Equal(0, sock.Connect(5000));
			var data = Encoding.ASCII.GetBytes(text);
			int sent = 0;
			Assert.Equal(0, sock.Send(data, 0, data.Length, ref sent));
			Assert.Equal(data.Length, sent);
			var got = new byte[256];
			int received = 0, total = 0;
			var deadline = DateTime.UtcNow.AddSeconds(5);
			while (total < data.Length && DateTime.UtcNow < deadline)
			{
				// The echo may arrive in pieces. Polls in 500 ms slices until every byte is back
				// or 5 s pass.
				if (!sock.CanReceive(500)) continue;
				var part = new byte[256];
				Assert.Equal(0, sock.Receive(ref part, part.Length, ref received));
				Array.Copy(part, 0, got, total, received);
				total += received;
			}
			Assert.Equal(text, Encoding.ASCII.GetString(got, 0, total));
			sock.Close(true);
		}

		[Fact]
		public void SocketConnectsDirectly()
		{
			var echo = Listen();
			var server = EchoServer(echo);
			AssertEcho(new SBSocket.TElSocket(), PortOf(echo), "hello direct");
			Assert.True(server.Wait(5000));
		}

		/// <summary>
		/// A DNS server answering one A query with 127.0.0.1 (RFC 1035 message layout).
		/// </summary>
		static Task DnsServer(UdpClient u) => Task.Run(() =>
		{
			u.Client.ReceiveTimeout = 5000;
			var from = new IPEndPoint(IPAddress.Any, 0);
			byte[] q = u.Receive(ref from);
			int end = 12;
			while (q[end] != 0) end += q[end] + 1;
			end += 5;
			var r = new System.Collections.Generic.List<byte>();
			// The query's ID, then flags 0x8180 (a response with recursion desired and available,
			// no error), one question and one answer.
			r.AddRange(new byte[] { q[0], q[1], 0x81, 0x80, 0, 1, 0, 1, 0, 0, 0, 0 });
			r.AddRange(q.Skip(12).Take(end - 12));
			// The name is a pointer to offset 12, the question's name, followed by type A, class
			// IN, TTL 60, a 4-byte length and 127.0.0.1.
			r.AddRange(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 127, 0, 0, 1 });
			u.Send(r.ToArray(), r.Count, from);
			u.Close();
		});

		[Fact]
		public void SocketResolvesNameThroughItsDnsSettings()
		{
			var echo = Listen();
			var dns = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			var servers = Task.WhenAll(EchoServer(echo), DnsServer(dns));
			var sock = new SBSocket.TElSocket();
			sock.DNS.Enabled = true;
			sock.DNS.Port = (ushort)((IPEndPoint)dns.Client.LocalEndPoint).Port;
			sock.DNS.Servers.Add("127.0.0.1");
			sock.Address = "echo.test";
			sock.Port = PortOf(echo);
			Assert.Equal(0, sock.Connect(5000));
			// Shows that the address came from this DNS answer.
			Assert.Equal("127.0.0.1", sock.RemoteAddress);
			sock.Close(true);
			Assert.True(servers.Wait(5000));
		}

		[Fact]
		public void SocketConnectsThroughHttpConnectProxy()
		{
			var echo = Listen();
			var proxy = Listen();
			var servers = Task.WhenAll(EchoServer(echo), ConnectProxy(proxy, null, null));
			var sock = new SBSocket.TElSocket { UseWebTunneling = true, WebTunnelAddress = "127.0.0.1", WebTunnelPort = PortOf(proxy) };
			AssertEcho(sock, PortOf(echo), "hello tunnel");
			// ProxyResult holds the status code of the proxy's reply line.
			Assert.Equal(200, sock.ProxyResult);
			Assert.True(servers.Wait(5000));
		}

		[Fact]
		public void SocketAuthenticatesToProxyWithHttpDigest()
		{
			var echo = Listen();
			var proxy = Listen();
			var servers = Task.WhenAll(EchoServer(echo), ConnectProxy(proxy, "Mufasa", "Circle Of Life"));
			var sock = new SBSocket.TElSocket
			{
				UseWebTunneling = true, WebTunnelAddress = "127.0.0.1", WebTunnelPort = PortOf(proxy),
				WebTunnelAuthentication = 2, WebTunnelUserId = "Mufasa", WebTunnelPassword = "Circle Of Life"
			};
			AssertEcho(sock, PortOf(echo), "hello digest");
			Assert.True(servers.Wait(5000));
		}

		[Fact]
		public void SocketConnectsThroughSocks5WithPassword()
		{
			var echo = Listen();
			var proxy = Listen();
			var servers = Task.WhenAll(EchoServer(echo), Socks5Proxy(proxy, "u", "pw"));
			var sock = new SBSocket.TElSocket
			{
				UseSocks = true, SocksServer = "127.0.0.1", SocksPort = PortOf(proxy), SocksVersion = 1,
				SocksAuthentication = 1, SocksUserCode = "u", SocksPassword = "pw"
			};
			AssertEcho(sock, PortOf(echo), "hello socks");
			Assert.True(servers.Wait(5000));
		}

		[Fact]
		public void SaslPlainAsksItsHandlerForCredentials()
		{
			var c = new TElSASLPlainClient();
			// Every name other than "UserName" is answered with the password.
			c.OnGetValue += (string Name, out string Value) => Value = Name == "UserName" ? "tim" : "tanstaaftanstaaf";
			Assert.Equal("\0tim\0tanstaaftanstaaf", Str(Step(c, null)));
		}
	}
}
