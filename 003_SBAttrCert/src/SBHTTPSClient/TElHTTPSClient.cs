using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SBUtils;
using SBHTTPSConstants;
using SBHTTPSCommon;
using SBSSLCommon;
using SBSimpleSSL;
using SBX509;

namespace SBHTTPSClient
{
	public delegate void TSBHTTPDocumentEvent(object Sender);

	public delegate void TSBHTTPDataEvent(object Sender, byte[] Buffer);

	public delegate void TSBHTTPProgressEvent(object Sender, long Total, long Current, ref bool Cancel);

	public delegate void TSBHTTPCertificateValidateEvent(object Sender, TElX509Certificate X509Certificate, ref bool Validate);

	public delegate void TSBHTTPErrorEvent(object Sender, int ErrorCode, bool Fatal, bool Remote);

	public delegate void TSBHTTPCloseConnectionEvent(object Sender, TSBCloseReason CloseReason);

	/// <summary>
	/// An HTTP/HTTPS client; the framework's HttpWebRequest carries the bytes. A request raises,
	/// in order: OnCertificateValidate (HTTPS, once per new connection), OnProgress while the body
	/// is sent, OnDocumentBegin once the reply's status line and headers are in (ServerStatusCode,
	/// ServerReasonPhrase, Date are set then), OnProgress(Total, 0), then for each chunk of the
	/// reply body OnData followed by OnProgress, and OnDocumentEnd when the body is complete.
	/// Setting Cancel in OnProgress drops the connection and ends the request without an error.
	/// Replies of every status are handed over the same way; only a failed transfer throws.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElHTTPSClient : TSBControlBase
	{
		private const int ReceiveChunkSize = 16384;

		// Callers switch suites by index 0..166.
		private const int CipherSuiteCount = 167;

		// Error codes of the client's own failures.
		private const int ERROR_HTTP_TRANSFER_FAILED = 1;
		private const int ERROR_HTTP_CERTIFICATE_REJECTED = 2;
		private const int ERROR_HTTP_NO_PROTOCOL_VERSION = 3;
		private const int ERROR_HTTP_SOCKS_NOT_SUPPORTED = 4;

		private TElHTTPRequestParams FRequestParameters;
		private object FCertStorage;
		private string FHTTPProxyHost;
		private string FHTTPProxyPassword;
		private int FHTTPProxyPort;
		private string FHTTPProxyUsername;
		private bool FUseHTTPProxy;
		private TSBHTTPVersion FHTTPVersion;
		private Stream FOutputStream;
		private TSBHTTPKeepAlivePolicy FKeepAlivePolicy;
		private int FSendBufferSize;
		private int FSocksAuthentication;
		private string FSocksPassword;
		private bool FSocksResolveAddress;
		private string FSocksServer;
		private string FSocksUserCode;
		private bool FUseSocks;
		private bool FSSLEnabled;
		private bool FUseCompression;
		private bool FUseWebTunneling;
		private short FVersions;
		private bool[] FCipherSuites;
		private string FWebTunnelAddress;
		private string FWebTunnelPassword;
		private int FWebTunnelPort;
		private string FWebTunnelUserId;

		private int FServerStatusCode;
		private string FServerReasonPhrase;
		private DateTime FDate;

		private HttpWebRequest FRequest;
		private ServicePoint FServicePoint;
		private string FConnectionGroup;
		private bool FCertificateRejected;

		protected internal TSBHTTPDocumentEvent FOnDocumentBegin;
		protected internal TSBHTTPDataEvent FOnData;
		protected internal TSBHTTPProgressEvent FOnProgress;
		protected internal TSBHTTPDocumentEvent FOnDocumentEnd;
		protected internal TSBHTTPCertificateValidateEvent FOnCertificateValidate;
		protected internal TSBHTTPErrorEvent FOnError;
		protected internal TSBHTTPCloseConnectionEvent FOnCloseConnection;

		public TElHTTPSClient() : base()
		{
			FRequestParameters = new TElHTTPRequestParams();
			FHTTPProxyHost = "";
			FHTTPProxyPassword = "";
			FHTTPProxyUsername = "";
			FHTTPVersion = TSBHTTPVersion.hvHTTP11;
			FKeepAlivePolicy = TSBHTTPKeepAlivePolicy.kapKeepAlivesEnabled;
			FSendBufferSize = 65535;
			FSocksPassword = "";
			FSocksUserCode = "";
			// TLS 1.0, 1.1 and 1.2 (see Versions).
			FVersions = 28;
			FCipherSuites = new bool[CipherSuiteCount];
			for (int i = 0; i < CipherSuiteCount; i++)
				FCipherSuites[i] = true;
			FServerReasonPhrase = "";
			FDate = DateTime.MinValue;
			// Kept connections are grouped per client, so Close ends only this client's ones.
			FConnectionGroup = "TElHTTPSClient-" + Guid.NewGuid().ToString("N");
		}

		public override void Destroy()
		{
			Close(true);
			base.Destroy();
		}

		/// <summary>
		/// Sends a GET for URL and hands the reply over through the events; returns the reply's
		/// status code (0 when no reply came).
		/// </summary>
		public int Get(string URL)
		{
			SBUtils.__Global.CheckLicenseKey();
			return DoRequest("GET", URL, null);
		}

		/// <summary>
		/// Sends Content as the body of a POST to URL (with RequestParameters.ContentType) and
		/// hands the reply over through the events; returns the reply's status code.
		/// </summary>
		public int Post(string URL, byte[] Content)
		{
			SBUtils.__Global.CheckLicenseKey();
			return DoRequest("POST", URL, (Content != null) ? Content : new byte[0]);
		}

		/// <summary>
		/// Drops the request in progress and the connections this client keeps open. Unless Silent,
		/// OnCloseConnection is raised when there was something to close.
		/// </summary>
		public void Close(bool Silent)
		{
			bool WasOpen = false;
			if (FRequest != null)
			{
				FRequest.Abort();
				FRequest = null;
				WasOpen = true;
			}
			if (FServicePoint != null)
			{
				FServicePoint.CloseConnectionGroup(FConnectionGroup);
				FServicePoint = null;
				WasOpen = true;
			}
			if (WasOpen && !Silent)
				DoCloseConnection(TSBCloseReason.crClose);
		}

		/// <summary>
		/// The request work behind Get and Post. Content null sends no body.
		/// </summary>
		protected int DoRequest(string Method, string URL, byte[] Content)
		{
			FServerStatusCode = 0;
			FServerReasonPhrase = "";
			FDate = DateTime.MinValue;
			FCertificateRejected = false;

			if (FUseSocks)
				throw new EElSimpleSSLClientError(ERROR_HTTP_SOCKS_NOT_SUPPORTED, "SOCKS proxies are not supported by this client");

			Uri Target = new Uri(URL);
			if (FSSLEnabled && (Target.Scheme == Uri.UriSchemeHttp))
			{
				// SSLEnabled runs a plain http URL over TLS on the same port.
				UriBuilder Builder = new UriBuilder(Target);
				Builder.Scheme = Uri.UriSchemeHttps;
				Builder.Port = Target.Port;
				Target = Builder.Uri;
			}
			bool Secure = (Target.Scheme == Uri.UriSchemeHttps);

			HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(Target);
			Request.Method = Method;
			Request.ProtocolVersion = (FHTTPVersion == TSBHTTPVersion.hvHTTP10) ? HttpVersion.Version10 : HttpVersion.Version11;
			Request.KeepAlive = (FKeepAlivePolicy != TSBHTTPKeepAlivePolicy.kapKeepAlivesDisabled);
			Request.ConnectionGroupName = FConnectionGroup;
			Request.Proxy = GetProxy();
			Request.ServicePoint.Expect100Continue = false;
			if (FUseCompression)
				Request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			if (!String.IsNullOrEmpty(FRequestParameters.Accept))
				Request.Accept = FRequestParameters.Accept;
			if (!String.IsNullOrEmpty(FRequestParameters.Authorization))
				Request.Headers[HttpRequestHeader.Authorization] = FRequestParameters.Authorization;
			if (Secure)
			{
				// The framework takes the protocol versions process-wide, so they are set before
				// each secure request.
				ServicePointManager.SecurityProtocol = GetSecurityProtocol();
				Request.ServerCertificateValidationCallback = ValidateServerCertificate;
			}
			FRequest = Request;

			HttpWebResponse Response = null;
			try
			{
				try
				{
					if (Content != null)
					{
						if (!String.IsNullOrEmpty(FRequestParameters.ContentType))
							Request.ContentType = FRequestParameters.ContentType;
						Request.ContentLength = Content.Length;
						if (!SendContent(Request, Content))
						{
							DoCloseConnection(TSBCloseReason.crAbort);
							return FServerStatusCode;
						}
					}
					Response = (HttpWebResponse)Request.GetResponse();
				}
				catch (WebException E)
				{
					// Error statuses come as an exception carrying the reply; they are replies
					// like any other.
					if (E.Response is HttpWebResponse)
						Response = (HttpWebResponse)E.Response;
					else
						throw;
				}

				FServicePoint = Request.ServicePoint;
				FServerStatusCode = (int)Response.StatusCode;
				FServerReasonPhrase = (Response.StatusDescription != null) ? Response.StatusDescription : "";
				FDate = ParseDate(Response.Headers["Date"]);
				DoDocumentBegin();

				if (ReceiveContent(Request, Response))
				{
					DoDocumentEnd();
					if (!Request.KeepAlive)
					{
						FServicePoint = null;
						DoCloseConnection(TSBCloseReason.crClose);
					}
				}
				else
				{
					FServicePoint = null;
					DoCloseConnection(TSBCloseReason.crAbort);
				}
				return FServerStatusCode;
			}
			catch (WebException E)
			{
				throw Fail(E, GetErrorCode(E), IsRemote(E));
			}
			finally
			{
				if (Response != null)
					Response.Close();
				FRequest = null;
			}
		}

		// Returns false when OnProgress cancelled the transfer; the request is aborted then.
		private bool SendContent(HttpWebRequest Request, byte[] Content)
		{
			int ChunkSize = (FSendBufferSize > 0) ? FSendBufferSize : Content.Length;
			long Sent = 0;
			bool Cancel = false;
			Stream Output = Request.GetRequestStream();
			while (Sent < Content.Length)
			{
				int Count = (int)Math.Min(ChunkSize, Content.Length - Sent);
				try
				{
					Output.Write(Content, (int)Sent, Count);
				}
				catch (IOException E)
				{
					throw Fail(E, GetErrorCode(E), true);
				}
				Sent += Count;
				DoProgress(Content.Length, Sent, ref Cancel);
				if (Cancel)
				{
					// Not closed: a request stream closed short of its length throws; the
					// abort drops it.
					Request.Abort();
					return false;
				}
			}
			Output.Close();
			return true;
		}

		// Returns false when OnProgress cancelled the transfer; the request is aborted then, so
		// the rest of the body is not read.
		private bool ReceiveContent(HttpWebRequest Request, HttpWebResponse Response)
		{
			// -1 when the reply does not give its length.
			long Total = Response.ContentLength;
			long Current = 0;
			bool Cancel = false;
			DoProgress(Total, Current, ref Cancel);
			if (Cancel)
			{
				Request.Abort();
				return false;
			}
			using (Stream Input = Response.GetResponseStream())
			{
				byte[] Buf = new byte[ReceiveChunkSize];
				int Count;
				while (true)
				{
					try
					{
						Count = Input.Read(Buf, 0, Buf.Length);
					}
					catch (IOException E)
					{
						throw Fail(E, GetErrorCode(E), true);
					}
					if (Count <= 0)
						break;
					byte[] Chunk = new byte[Count];
					System.Buffer.BlockCopy(Buf, 0, Chunk, 0, Count);
					if (FOutputStream != null)
						FOutputStream.Write(Chunk, 0, Count);
					DoData(Chunk);
					Current += Count;
					DoProgress(Total, Current, ref Cancel);
					if (Cancel)
					{
						Request.Abort();
						return false;
					}
				}
			}
			return true;
		}

		private bool ValidateServerCertificate(object Sender, X509Certificate Certificate, X509Chain Chain, SslPolicyErrors Errors)
		{
			// Without a handler only a certificate the system trusts for this host passes.
			bool Validate = (Errors == SslPolicyErrors.None);
			if (FOnCertificateValidate != null)
			{
				TElX509Certificate Cert = new TElX509Certificate((TSBComponentBase)null);
				try
				{
					if (Certificate != null)
						Cert.AssignEncoded(Certificate.GetRawCertData());
					FOnCertificateValidate(this, Cert, ref Validate);
				}
				finally
				{
					Cert.Free();
				}
			}
			if (!Validate)
				FCertificateRejected = true;
			return Validate;
		}

		private Exception Fail(Exception E, int Code, bool Remote)
		{
			string Message = E.Message;
			if (FCertificateRejected)
			{
				Code = ERROR_HTTP_CERTIFICATE_REJECTED;
				Message = "The server certificate was not accepted";
				Remote = false;
			}
			FServicePoint = null;
			DoError(Code, true, Remote);
			DoCloseConnection(TSBCloseReason.crError);
			return new EElSimpleSSLClientError(Code, Message);
		}

		// The socket's error code when the failure came from the socket, otherwise the client's
		// own transfer error.
		private static int GetErrorCode(Exception E)
		{
			for (Exception Inner = E; Inner != null; Inner = Inner.InnerException)
			{
				if (Inner is SocketException)
					return ((SocketException)Inner).ErrorCode;
			}
			return ERROR_HTTP_TRANSFER_FAILED;
		}

		// The peer broke off the connection, as against a local failure (no route, refused, TLS).
		private static bool IsRemote(WebException E)
		{
			return (E.Status == WebExceptionStatus.ConnectionClosed) || (E.Status == WebExceptionStatus.ReceiveFailure) ||
				(E.Status == WebExceptionStatus.KeepAliveFailure);
		}

		private IWebProxy GetProxy()
		{
			if (FUseWebTunneling)
				return MakeProxy(FWebTunnelAddress, FWebTunnelPort, FWebTunnelUserId, FWebTunnelPassword);
			if (FUseHTTPProxy)
				return MakeProxy(FHTTPProxyHost, FHTTPProxyPort, FHTTPProxyUsername, FHTTPProxyPassword);
			// Direct, whatever the system's proxy settings say.
			return null;
		}

		private static IWebProxy MakeProxy(string Host, int Port, string User, string Password)
		{
			WebProxy Proxy = new WebProxy(Host, Port);
			if (!String.IsNullOrEmpty(User))
				Proxy.Credentials = new NetworkCredential(User, Password);
			return Proxy;
		}

		// Versions bits: 0x01 SSL 2 (the framework has none; ignored), 0x02 SSL 3, 0x04 TLS 1.0,
		// 0x08 TLS 1.1, 0x10 TLS 1.2.
		private SecurityProtocolType GetSecurityProtocol()
		{
			SecurityProtocolType Result = 0;
#pragma warning disable 618
			if ((FVersions & 0x02) != 0)
				Result |= SecurityProtocolType.Ssl3;
#pragma warning restore 618
			if ((FVersions & 0x04) != 0)
				Result |= SecurityProtocolType.Tls;
			if ((FVersions & 0x08) != 0)
				Result |= SecurityProtocolType.Tls11;
			if ((FVersions & 0x10) != 0)
				Result |= SecurityProtocolType.Tls12;
			if (Result == 0)
				throw new EElSimpleSSLClientError(ERROR_HTTP_NO_PROTOCOL_VERSION, "No SSL/TLS version is enabled in Versions");
			return Result;
		}

		// The reply's Date header (RFC 1123) in UTC; DateTime.MinValue when it has none.
		private static DateTime ParseDate(string Value)
		{
			DateTime Result;
			if (String.IsNullOrEmpty(Value))
				return DateTime.MinValue;
			DateTimeStyles Styles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
			if (DateTime.TryParseExact(Value.Trim(), "r", CultureInfo.InvariantCulture, Styles, out Result) ||
				DateTime.TryParse(Value, CultureInfo.InvariantCulture, Styles, out Result))
				return Result;
			return DateTime.MinValue;
		}

		private void DoDocumentBegin()
		{
			if (FOnDocumentBegin != null)
				FOnDocumentBegin(this);
		}

		private void DoDocumentEnd()
		{
			if (FOnDocumentEnd != null)
				FOnDocumentEnd(this);
		}

		private void DoData(byte[] Buffer)
		{
			if (FOnData != null)
				FOnData(this, Buffer);
		}

		private void DoProgress(long Total, long Current, ref bool Cancel)
		{
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cancel);
		}

		private void DoError(int ErrorCode, bool Fatal, bool Remote)
		{
			if (FOnError != null)
				FOnError(this, ErrorCode, Fatal, Remote);
		}

		private void DoCloseConnection(TSBCloseReason CloseReason)
		{
			if (FOnCloseConnection != null)
				FOnCloseConnection(this, CloseReason);
		}

		public TElHTTPRequestParams RequestParameters
		{
			get { return FRequestParameters; }
		}

		public int ServerStatusCode
		{
			get { return FServerStatusCode; }
		}

		public string ServerReasonPhrase
		{
			get { return FServerReasonPhrase; }
		}

		/// <summary>
		/// The reply's Date header in UTC; DateTime.MinValue when the reply had none.
		/// </summary>
		public DateTime Date
		{
			get { return FDate; }
		}

		/// <summary>
		/// Kept for the certificate store unit (SBCustomCertStorage), which is not built yet; no
		/// client certificate is sent.
		/// </summary>
		public object CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		public string HTTPProxyHost
		{
			get { return FHTTPProxyHost; }
			set { FHTTPProxyHost = value; }
		}

		public string HTTPProxyPassword
		{
			get { return FHTTPProxyPassword; }
			set { FHTTPProxyPassword = value; }
		}

		public int HTTPProxyPort
		{
			get { return FHTTPProxyPort; }
			set { FHTTPProxyPort = value; }
		}

		public string HTTPProxyUsername
		{
			get { return FHTTPProxyUsername; }
			set { FHTTPProxyUsername = value; }
		}

		public bool UseHTTPProxy
		{
			get { return FUseHTTPProxy; }
			set { FUseHTTPProxy = value; }
		}

		public TSBHTTPVersion HTTPVersion
		{
			get { return FHTTPVersion; }
			set { FHTTPVersion = value; }
		}

		/// <summary>
		/// When set, the reply body is also written here (OnData is raised as well).
		/// </summary>
		public Stream OutputStream
		{
			get { return FOutputStream; }
			set { FOutputStream = value; }
		}

		public TSBHTTPKeepAlivePolicy KeepAlivePolicy
		{
			get { return FKeepAlivePolicy; }
			set { FKeepAlivePolicy = value; }
		}

		/// <summary>
		/// The size of the pieces a request body is written in; OnProgress follows each piece.
		/// </summary>
		public int SendBufferSize
		{
			get { return FSendBufferSize; }
			set { FSendBufferSize = value; }
		}

		public int SocksAuthentication
		{
			get { return FSocksAuthentication; }
			set { FSocksAuthentication = value; }
		}

		public string SocksPassword
		{
			get { return FSocksPassword; }
			set { FSocksPassword = value; }
		}

		public bool SocksResolveAddress
		{
			get { return FSocksResolveAddress; }
			set { FSocksResolveAddress = value; }
		}

		public string SocksServer
		{
			get { return FSocksServer; }
			set { FSocksServer = value; }
		}

		public string SocksUserCode
		{
			get { return FSocksUserCode; }
			set { FSocksUserCode = value; }
		}

		/// <summary>
		/// The framework's HTTP classes carry no SOCKS proxy: with UseSocks set a request fails.
		/// </summary>
		public bool UseSocks
		{
			get { return FUseSocks; }
			set { FUseSocks = value; }
		}

		/// <summary>
		/// https URLs always go over TLS; SSLEnabled also runs http URLs over TLS.
		/// </summary>
		public bool SSLEnabled
		{
			get { return FSSLEnabled; }
			set { FSSLEnabled = value; }
		}

		/// <summary>
		/// Asks for gzip/deflate replies and hands over the decompressed body.
		/// </summary>
		public bool UseCompression
		{
			get { return FUseCompression; }
			set { FUseCompression = value; }
		}

		/// <summary>
		/// SSL/TLS versions allowed, as bits (see GetSecurityProtocol): 28 is TLS 1.0 to 1.2.
		/// </summary>
		public short Versions
		{
			get { return FVersions; }
			set { FVersions = value; }
		}

		/// <summary>
		/// Which cipher suites are allowed, by index. The framework negotiates suites by the
		/// system's own settings, so these are kept but not applied.
		/// </summary>
		public bool[] CipherSuites
		{
			get { return FCipherSuites; }
		}

		/// <summary>
		/// Requests go through the tunnelling proxy at WebTunnelAddress:WebTunnelPort (CONNECT
		/// for https); it comes before the HTTP proxy when both are set.
		/// </summary>
		public bool UseWebTunneling
		{
			get { return FUseWebTunneling; }
			set { FUseWebTunneling = value; }
		}

		public string WebTunnelAddress
		{
			get { return FWebTunnelAddress; }
			set { FWebTunnelAddress = value; }
		}

		public string WebTunnelPassword
		{
			get { return FWebTunnelPassword; }
			set { FWebTunnelPassword = value; }
		}

		public int WebTunnelPort
		{
			get { return FWebTunnelPort; }
			set { FWebTunnelPort = value; }
		}

		public string WebTunnelUserId
		{
			get { return FWebTunnelUserId; }
			set { FWebTunnelUserId = value; }
		}

		public event TSBHTTPDocumentEvent OnDocumentBegin
		{
			add { FOnDocumentBegin = System.Delegate.Combine(FOnDocumentBegin, value) as TSBHTTPDocumentEvent; }
			remove { FOnDocumentBegin = System.Delegate.Remove(FOnDocumentBegin, value) as TSBHTTPDocumentEvent; }
		}

		public event TSBHTTPDataEvent OnData
		{
			add { FOnData = System.Delegate.Combine(FOnData, value) as TSBHTTPDataEvent; }
			remove { FOnData = System.Delegate.Remove(FOnData, value) as TSBHTTPDataEvent; }
		}

		public event TSBHTTPProgressEvent OnProgress
		{
			add { FOnProgress = System.Delegate.Combine(FOnProgress, value) as TSBHTTPProgressEvent; }
			remove { FOnProgress = System.Delegate.Remove(FOnProgress, value) as TSBHTTPProgressEvent; }
		}

		public event TSBHTTPDocumentEvent OnDocumentEnd
		{
			add { FOnDocumentEnd = System.Delegate.Combine(FOnDocumentEnd, value) as TSBHTTPDocumentEvent; }
			remove { FOnDocumentEnd = System.Delegate.Remove(FOnDocumentEnd, value) as TSBHTTPDocumentEvent; }
		}

		public event TSBHTTPCertificateValidateEvent OnCertificateValidate
		{
			add { FOnCertificateValidate = System.Delegate.Combine(FOnCertificateValidate, value) as TSBHTTPCertificateValidateEvent; }
			remove { FOnCertificateValidate = System.Delegate.Remove(FOnCertificateValidate, value) as TSBHTTPCertificateValidateEvent; }
		}

		public event TSBHTTPErrorEvent OnError
		{
			add { FOnError = System.Delegate.Combine(FOnError, value) as TSBHTTPErrorEvent; }
			remove { FOnError = System.Delegate.Remove(FOnError, value) as TSBHTTPErrorEvent; }
		}

		public event TSBHTTPCloseConnectionEvent OnCloseConnection
		{
			add { FOnCloseConnection = System.Delegate.Combine(FOnCloseConnection, value) as TSBHTTPCloseConnectionEvent; }
			remove { FOnCloseConnection = System.Delegate.Remove(FOnCloseConnection, value) as TSBHTTPCloseConnectionEvent; }
		}
	}
}
