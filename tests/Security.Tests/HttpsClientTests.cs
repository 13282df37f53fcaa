using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SBHTTPSClient;
using SBSimpleSSL;
using SBSSLCommon;
using SBUtils;
using Xunit;

namespace Security.Tests
{
	// The client's request work behind the licence check, against a server on 127.0.0.1.
	public class HttpsClientTests
	{
		// Reaches the request work that Get and Post run after CheckLicenseKey.
		private class UnguardedClient : TElHTTPSClient
		{
			public int Request(string Method, string URL, byte[] Content)
			{
				return DoRequest(Method, URL, Content);
			}
		}

		private class Received
		{
			public string RequestLine;
			public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public byte[] Body;
		}

		// Serves each connection once: reads the request, lets the handler write the reply, closes.
		private sealed class TestServer : IDisposable
		{
			private readonly TcpListener FListener = new TcpListener(IPAddress.Loopback, 0);
			private readonly X509Certificate2 FCertificate;
			private readonly Action<Received, Stream> FHandler;
			public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();

			public TestServer(Action<Received, Stream> Handler, X509Certificate2 Certificate = null)
			{
				FHandler = Handler;
				FCertificate = Certificate;
				FListener.Start();
				Task.Run(() => AcceptLoop());
			}

			public string Url(string Path)
			{
				return (FCertificate != null ? "https" : "http") + "://127.0.0.1:" + ((IPEndPoint)FListener.LocalEndpoint).Port + Path;
			}

			private void AcceptLoop()
			{
				while (true)
				{
					TcpClient Conn;
					try { Conn = FListener.AcceptTcpClient(); }
					catch (Exception) { return; }
					Task.Run(() => Serve(Conn));
				}
			}

			private void Serve(TcpClient Conn)
			{
				try
				{
					using (Conn)
					{
						Conn.ReceiveTimeout = 10000;
						Stream S = Conn.GetStream();
						if (FCertificate != null)
						{
							SslStream Ssl = new SslStream(S);
							Ssl.AuthenticateAsServer(FCertificate);
							S = Ssl;
						}
						Received R = ReadRequest(S);
						Requests.Enqueue(R);
						FHandler(R, S);
						S.Flush();
					}
				}
				catch (Exception)
				{
					// A client that cancels or rejects the certificate breaks the connection.
				}
			}

			private static Received ReadRequest(Stream S)
			{
				Received R = new Received();
				List<byte> Head = new List<byte>();
				while (Head.Count < 4 || Head[Head.Count - 4] != '\r' || Head[Head.Count - 3] != '\n' || Head[Head.Count - 2] != '\r' || Head[Head.Count - 1] != '\n')
				{
					int B = S.ReadByte();
					if (B < 0)
						throw new IOException("closed");
					Head.Add((byte)B);
				}
				string[] Lines = Encoding.ASCII.GetString(Head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				R.RequestLine = Lines[0];
				foreach (string Line in Lines.Skip(1))
				{
					int Colon = Line.IndexOf(':');
					R.Headers[Line.Substring(0, Colon).Trim()] = Line.Substring(Colon + 1).Trim();
				}
				string Length;
				R.Body = new byte[R.Headers.TryGetValue("Content-Length", out Length) ? int.Parse(Length) : 0];
				for (int Done = 0; Done < R.Body.Length; )
				{
					int N = S.Read(R.Body, Done, R.Body.Length - Done);
					if (N <= 0)
						throw new IOException("closed");
					Done += N;
				}
				return R;
			}

			public void Dispose()
			{
				FListener.Stop();
			}
		}

		private static void Reply(Stream S, string Status, byte[] Body, string ExtraHeaders = "")
		{
			byte[] Head = Encoding.ASCII.GetBytes("HTTP/1.1 " + Status + "\r\nContent-Length: " + Body.Length +
				"\r\nConnection: close\r\n" + ExtraHeaders + "\r\n");
			S.Write(Head, 0, Head.Length);
			S.Write(Body, 0, Body.Length);
		}

		// What the client hands over through its events.
		private class Recorder
		{
			public readonly MemoryStream Data = new MemoryStream();
			public int Chunks;
			public int StatusAtBegin = -1;
			public string ReasonAtBegin;
			public DateTime DateAtBegin;
			public long LastTotal = -2, LastCurrent = -2;
			public int Ends;
			public List<TSBCloseReason> Closes = new List<TSBCloseReason>();
			public List<int> Errors = new List<int>();
			public int CertificatesAsked;
			public long CancelAfter = long.MaxValue;

			public Recorder(TElHTTPSClient C)
			{
				C.OnDocumentBegin += S => { StatusAtBegin = C.ServerStatusCode; ReasonAtBegin = C.ServerReasonPhrase; DateAtBegin = C.Date; };
				C.OnData += (S, B) => { Data.Write(B, 0, B.Length); Chunks++; };
				C.OnProgress += (object S, long Total, long Current, ref bool Cancel) =>
				{
					LastTotal = Total;
					LastCurrent = Current;
					if (StatusAtBegin > 0 && Current >= CancelAfter)
						Cancel = true;
				};
				C.OnDocumentEnd += S => Ends++;
				C.OnCloseConnection += (S, Reason) => Closes.Add(Reason);
				C.OnError += (S, Code, Fatal, Remote) => { if (Fatal) Errors.Add(Code); };
			}
		}

		private static byte[] Pattern(int Size)
		{
			byte[] B = new byte[Size];
			for (int i = 0; i < Size; i++)
				B[i] = (byte)(i * 7 + i / 251);
			return B;
		}

		private static UnguardedClient NewClient()
		{
			UnguardedClient C = new UnguardedClient();
			C.KeepAlivePolicy = SBHTTPSCommon.TSBHTTPKeepAlivePolicy.kapKeepAlivesDisabled;
			return C;
		}

		[Fact]
		public void GetAndPost_AreRefusedForWantOfALicence()
		{
			using (TestServer Server = new TestServer((R, S) => Reply(S, "200 OK", new byte[0])))
			using (TElHTTPSClient C = new TElHTTPSClient())
			{
				SBUtils.__Global.SetLicenseKey("a key that was set");
				Assert.Throws<ESecureBlackboxError>(() => C.Get(Server.Url("/x")));
				Assert.Throws<ESecureBlackboxError>(() => C.Post(Server.Url("/x"), new byte[] { 1 }));
				Thread.Sleep(100);
				Assert.Empty(Server.Requests);
			}
		}

		[Fact]
		public void Get_HandsOverBodyInChunksWithStatusDateAndSendsBasicAuth()
		{
			byte[] Body = Pattern(100000);
			using (TestServer Server = new TestServer((R, S) => Reply(S, "200 OK", Body, "Date: Tue, 15 Nov 1994 08:12:31 GMT\r\n")))
			using (UnguardedClient C = NewClient())
			{
				Recorder Rec = new Recorder(C);
				C.RequestParameters.Authorization = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes("user:pass"));
				C.RequestParameters.Accept = "application/json";

				Assert.Equal(200, C.Request("GET", Server.Url("/api/items?site=3"), null));

				Received R = Server.Requests.Single();
				Assert.Equal("GET /api/items?site=3 HTTP/1.1", R.RequestLine);
				Assert.Equal("Basic dXNlcjpwYXNz", R.Headers["Authorization"]);
				Assert.Equal("application/json", R.Headers["Accept"]);
				Assert.Equal(200, Rec.StatusAtBegin);
				Assert.Equal("OK", Rec.ReasonAtBegin);
				Assert.Equal(new DateTime(1994, 11, 15, 8, 12, 31, DateTimeKind.Utc), Rec.DateAtBegin);
				Assert.Equal(DateTimeKind.Utc, Rec.DateAtBegin.Kind);
				Assert.Equal(Body, Rec.Data.ToArray());
				Assert.True(Rec.Chunks > 1);
				Assert.Equal(Body.Length, Rec.LastTotal);
				Assert.Equal(Body.Length, Rec.LastCurrent);
				Assert.Equal(1, Rec.Ends);
				Assert.Equal(new[] { TSBCloseReason.crClose }, Rec.Closes.ToArray());
			}
		}

		[Fact]
		public void Post_SendsBodyWithContentTypeAndHandsOverTheReply()
		{
			byte[] Json = Encoding.UTF8.GetBytes("[{\"upc\":\"012345678905\",\"qty\":3}]");
			using (TestServer Server = new TestServer((R, S) => Reply(S, "201 Created", Encoding.ASCII.GetBytes("stored " + R.Body.Length))))
			using (UnguardedClient C = NewClient())
			{
				Recorder Rec = new Recorder(C);
				C.RequestParameters.ContentType = "application/json";
				C.SendBufferSize = 8;

				Assert.Equal(201, C.Request("POST", Server.Url("/api/deliveries"), Json));

				Received R = Server.Requests.Single();
				Assert.StartsWith("POST /api/deliveries ", R.RequestLine);
				Assert.Equal("application/json", R.Headers["Content-Type"]);
				Assert.Equal(Json, R.Body);
				Assert.Equal("Created", C.ServerReasonPhrase);
				Assert.Equal("stored " + Json.Length, Encoding.ASCII.GetString(Rec.Data.ToArray()));
				Assert.Equal(DateTime.MinValue, C.Date);
			}
		}

		[Fact]
		public void UseCompression_HandsOverTheBodyDecompressed()
		{
			byte[] Body = Pattern(30000);
			MemoryStream Packed = new MemoryStream();
			using (System.IO.Compression.GZipStream Gz = new System.IO.Compression.GZipStream(Packed, System.IO.Compression.CompressionMode.Compress, true))
				Gz.Write(Body, 0, Body.Length);
			using (TestServer Server = new TestServer((R, S) => Reply(S, "200 OK", Packed.ToArray(),
				"Content-Encoding: gzip\r\nDate: Sun, 06 Nov 1994 08:49:37 GMT\r\n")))
			using (UnguardedClient C = NewClient())
			{
				Recorder Rec = new Recorder(C);
				C.UseCompression = true;

				Assert.Equal(200, C.Request("GET", Server.Url("/api/vendors"), null));

				Assert.Contains("gzip", Server.Requests.Single().Headers["Accept-Encoding"]);
				Assert.Equal(Body, Rec.Data.ToArray());
				Assert.Equal(new DateTime(1994, 11, 6, 8, 49, 37, DateTimeKind.Utc), C.Date);
			}
		}

		[Fact]
		public void ErrorStatus_IsHandedOverAsAReplyNotThrown()
		{
			byte[] Body = Encoding.UTF8.GetBytes("{\"Message\":\"busy\"}");
			using (TestServer Server = new TestServer((R, S) => Reply(S, "503 Service Unavailable", Body)))
			using (UnguardedClient C = NewClient())
			{
				Recorder Rec = new Recorder(C);

				Assert.Equal(503, C.Request("GET", Server.Url("/api/sites"), null));

				Assert.Equal(503, Rec.StatusAtBegin);
				Assert.Equal("Service Unavailable", C.ServerReasonPhrase);
				Assert.Equal(Body, Rec.Data.ToArray());
				Assert.Equal(1, Rec.Ends);
				Assert.Empty(Rec.Errors);
			}
		}

		[Fact]
		public void Cancel_InProgressStopsTheTransferWithoutError()
		{
			byte[] Body = Pattern(4 * 1024 * 1024);
			using (TestServer Server = new TestServer((R, S) => Reply(S, "200 OK", Body)))
			using (UnguardedClient C = NewClient())
			{
				Recorder Rec = new Recorder(C);
				Rec.CancelAfter = 1;

				Assert.Equal(200, C.Request("GET", Server.Url("/update.cab"), null));

				Assert.True(Rec.Data.Length > 0 && Rec.Data.Length < Body.Length);
				Assert.Equal(0, Rec.Ends);
				Assert.Equal(new[] { TSBCloseReason.crAbort }, Rec.Closes.ToArray());
				Assert.Empty(Rec.Errors);
			}
		}

		[Fact]
		public void FailedConnection_RaisesOnErrorAndThrowsTheClientError()
		{
			TcpListener Closed = new TcpListener(IPAddress.Loopback, 0);
			Closed.Start();
			int Port = ((IPEndPoint)Closed.LocalEndpoint).Port;
			Closed.Stop();
			using (UnguardedClient C = NewClient())
			{
				Recorder Rec = new Recorder(C);

				Assert.Throws<EElSimpleSSLClientError>(() => C.Request("GET", "http://127.0.0.1:" + Port + "/", null));

				Assert.Single(Rec.Errors);
				Assert.Equal(new[] { TSBCloseReason.crError }, Rec.Closes.ToArray());
				Assert.Equal(-1, Rec.StatusAtBegin);
			}
		}

		[Fact]
		public void Https_AsksOnCertificateValidateAndHonoursItsAnswer()
		{
			X509Certificate2 Cert = new X509Certificate2(Convert.FromBase64String(TestPfx), "test");
			byte[] Body = Encoding.ASCII.GetBytes("secret");
			using (TestServer Server = new TestServer((R, S) => Reply(S, "200 OK", Body), Cert))
			{
				foreach (bool Accept in new[] { false, true })
				{
					using (UnguardedClient C = NewClient())
					{
						Recorder Rec = new Recorder(C);
						C.OnCertificateValidate += (object S, SBX509.TElX509Certificate X, ref bool Validate) =>
						{
							Rec.CertificatesAsked++;
							Validate = Accept;
						};
						if (Accept)
						{
							Assert.Equal(200, C.Request("GET", Server.Url("/"), null));
							Assert.Equal(Body, Rec.Data.ToArray());
						}
						else
						{
							Assert.Throws<EElSimpleSSLClientError>(() => C.Request("GET", Server.Url("/"), null));
							Assert.Equal(0, Rec.Data.Length);
						}
						Assert.Equal(1, Rec.CertificatesAsked);
					}
				}
			}
		}

		// A self-signed test certificate for CN=127.0.0.1 with its key (PKCS#12, password "test").
		private const string TestPfx =
			"MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcB" +
			"MBwGCiqGSIb3DQEMAQYwDgQILlMkg4PYyOkCAggAgIIDaFBrKRV8EJV4qWd6+O0xiXLQZuOM6r1IcX1iMn/WBLVmh83QzjzU5lfv" +
			"9hlXTWDkWNJB/IKJefGBXbd2Uk3VUIivrGNiASW6R56H98tN4Od2goirrL4ZU4EDkPjzMarUwYTHRil77ShbFMgQiKjeQYkxRanM" +
			"bDvp2NpJ51Zhh0xxHFR1QXuttaq3qrcyvpkA68DZQeSEjNIyRVkc4wXqb+VLxXJzdcgOrUkY6DeTKMuAWj5IBhTQjvH0DJPBTxkO" +
			"CtbFghL4hAfDNKLS5xSOdjaqUuz+94D9iRqlz39YMPaMjIP0+R23BEfh0wrPfF9NQUe+C64JPNZX29UNbYlGjTq/a1YotZaonvDo" +
			"9djWrhCoV8+pfx3/YJJBNZu00c6HiIXoXZsQGeeCgvqL1Z0gazb00IuAVj734CnCzY7KdfTFSbe5W28ZpJb5GRo4MBfT8w1azc6H" +
			"7+GxzuvBGsBm0Xxeg3IYtMgGeCQsLPZs8kqJskN1Sm1TIffoXN5e4gRQAAT9RuQ0w6o9PYdTmCMkDT9Wv8yKeI6Ao8YlaY2e4ybE" +
			"R+litMbczA8uEzTxhKPJpP7L8L9qUST4I011CH9t+f3SZGF5nSl5v4NLxM5gvDzjzgYD2eWKarERV+TGvOODGCgqRLLtY3FeAc+0" +
			"NgwiPdJp2rSsv/txmUugue+Sb1pBqya854gCcL9NHZJVklFVuxOhzNR8B3itS5jIRCOXlflxqdcb7qgtyic21wX0OCK33p90VFC1" +
			"xJ4AXjScHGGdNfuzUrEjHVxCMy7bbBiCE8IYuCvH/hevI6z4K/+mT9GnAPQ8KJzjamX+Qbbugjy5mZ1COJN72sicfboWPXSYKTxh" +
			"eKuYZbWvwDtCG7SoJ2QIKoNy5kpuKqaJ/irHE9NpQCKmMR/2e6Ue0BzAtoJfCPihiCbl38nlq5B+gXpXBVFIDF6kcTS0g8izUu2z" +
			"OeV/jOR4wG+UGQro4q1ciiTCWHUF/58BqPE+5Bfdw8gSxjnUHAa7+MEOE2slPCuykJZJ0SCMVuS/Z0lndrpK7RHD/h3tgNFD8r2E" +
			"HIkRrnBHRB3pvL4BirBwko5VVvJ6a+LM9JuOq+ArG/9qpLs2ogFeE8bThhJy8G15Tz2rfbFV8SULIXae2xOqX3tpAT4AnxtCQo4E" +
			"BgRHRr4qMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4E" +
			"CNsfepQefjYZAgIIAASCBMid6GlUpPZZgej7t8T32BsUCnES0/xx2x0i/rYEKh5GBHrQOm7AGy/CLNA/HxQPtxQ3zPN+Vh/+Muw7" +
			"+HIOWG9ZZP6fVIeRT9ardGRxhTBoMNKJ2pRW+StA+avNAGm1Wh38gqewzLbQR8A9q2tJUfvwXALb4oBopddhkfsG+Yk+oBBQRx1g" +
			"3wCrVGfXSG4lrU22mvx/vw/kpD0pA8A7fXzhU8IVLeIKX+57/l4NRLjRXRw67JDnQTr9RD0lq/+i51aFjTE0kZElnHJQuYNiETBO" +
			"w4+f6gYJxxOnJBNt6T9ekmKs2HY866wWoG2WvxBKRJbn7tMTln2YEpjosyoP9In+X+zd/quiUMsEfYeszeTZ68n37Ce+BonxkZhy" +
			"6PVBSEkQh2RFuVoNvrUG7JlfZXdDi1iqBnxT0H74ZRMKkO89nM+IFXOLCmnZi2uq0CGgr3jLxvdMt4QllRGspLhn4Zl9TM/bNGv+" +
			"L4bQaVPtkCu8QJKy5IE86MqyFJKSv9j7mS81Udq9hJG75AX/dDCP+9QGvbvdh1nC3pP5FSCD0yJGL97ZdoB+yR5ZQ02cVmj5ACn3" +
			"5DL/v5SPmP5tMXS7rMrAMWNw31QDSGw+3WH+tHfcaysX2NyntOxLF7K7Quu03VjU6vG5eQ65t1c63Ubh0/BZTx+vWpNerDTXVJUa" +
			"qnzJlMAxEHwF0mKSeGmhd5kzzoTo373kpKoUToyBqBLYMBWa/0+eBUW4wi4zGS7cLW2L10iLs0xkCdXgCZi9P6gqhAabPyQiikDd" +
			"7gyIrDYTZl0wBNoG35n2r+P8qew016iFGwcw6avnh9XxMp0U+BiJyfXmxhkAWSUZtye8WWX//hpXRjTTOPAq55DMmYHHQagtecFV" +
			"IVYviNQE+N2UXO2hIa9xLotOBmXgMUyH8DO5OK3jAp1drDrW2BqBDg8jqaLuztIn4emn0+r9dmZdAyIfKaPFo37EubCtnlK2E+Gj" +
			"tNh/FiamIqP/j4xkGF0PAHpktQzfbNxmJ4SNrxAECfl+eaP/5j6qXtpGTwtbRZZipMv3qU3MUbes2AHDqROYiLFj/2aSDvqEH+xC" +
			"h8NWoFRcmVv4XhqcdHGTMVA7ksVKW96Cjzzb7iF2nq0Aqdytm8S/VgJvQ7e3WGBV4dPbkiKTMUzVCceKWgYxVMvKx8rmRA5vX5zx" +
			"IIpDj8w1wLpGbzTvQNewDLNtQxDE3w8/ib1J2zqWBzBkZtTVIcjazh7o+bNGy94hMCs1X64yQWXzvxDAaj0PWV7r1mvZ+Fhh+QQJ" +
			"Y2SJme/R5DZP2WO41DxOjTXTkOolDjimxaFNtuZQxvQZUbtqjFD55YmSXJBczoutfuHdbHf8HwHGQl3eF6Yv8hN35BP7D/imMsrn" +
			"ZIbzfKD4DeSXvbAHfj3hYbsHpe5CzZgdaugfeTTMohuwMhDiy9xfiZvtGgvy3G//nQRw30sfyYzCShfqc6ByK7u6FguPXt+G5sWT" +
			"VQ6vWDSYlRyWdPTulzjMl8M92ySa8nO2a0sbA9Ghz6KKsMDzZLycarZGaa6iyNUpaLd3T7sMBF4AxarKDzoPCFzvXKDjNdMixYBu" +
			"0Mre9OZGx7D+MQToN7Y7GEyNJ7As9smgMOATO7ktLdo8c2rad4H8NtkxJTAjBgkqhkiG9w0BCRUxFgQUtxNyQ6W5dFBniVIecvdP" +
			"C/ulMkYwMTAhMAkGBSsOAwIaBQAEFALUPdDVQWfsqLuxloWtaG6Liqn9BAic4rP61DpmogICCAA=";
	}
}
