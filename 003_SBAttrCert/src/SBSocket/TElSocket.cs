/*
 * Wraps a .NET Socket in a numbered state machine that creates, binds, listens, accepts and
 * connects stream or datagram sockets, either directly or through a SOCKS server or an HTTP
 * CONNECT tunnel. Connect picks the route. SocksConnect and HTTPConnect point
 * FRemoteAddress/FRemotePort at the proxy, call AsyncConnect, restore the target and then run the
 * proxy handshake through SocksSendReceive. Bytes that the handshake read past the proxy reply go
 * into FBuffer through ReturnData, and Receive and CanReceive serve that buffer before they touch
 * the socket. Receive and Send share per-second bandwidth windows and throughput counters for
 * buffer tuning, and the connect, bind, listen, accept, send and receive calls check FState first,
 * throwing EElSocketError on a state they do not accept.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBConstants;
using SBUtils;
using SBStringList;

namespace SBSocket
{
    /// <summary>
    /// Holds one native socket and its connection settings. FState records the lifecycle as the
    /// code sets it: 0 with no socket, 1 while a socket is being created or a connect is being
    /// started, 2 once created, 3 once bound, 4 once connected or accepted, 5 once listening, and 6
    /// while a connect started by StartAsyncConnect waits for its callback.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElSocket : TSBControlBase
    {
	    /// <summary>
	    /// Native handle, null in state 0. Close clears this field before it closes the old handle.
	    /// Accept(int) replaces the listening handle with the accepted connection.
	    /// </summary>
	    protected internal Socket FSocket;
		/// <summary>
		/// Error code that OnSocketConnectCallback stores when EndConnect fails. AsyncConnect
		/// clears it before each BeginConnect and copies it into LastNetError after the wait.
		/// </summary>
		protected internal int FLastAsyncError;

        // If True then will try to create IPv6 sockets
        protected internal bool FUseIPv6;
        /// <summary>
        /// Describes the live handle, whereas FUseIPv6 is only a preference. Init sets it when it
        /// creates an IPv6 socket, SendTo sets it when the OS picked an IPv6 local endpoint, and
        /// Close clears it. The connect calls reject IPv4 targets while it is set.
        /// </summary>
        protected internal bool FUsingIPv6;

        /// <summary>
        /// Written by IntSetUseNagle and by the UseNagle property, which ApplySettings sets.
        /// </summary>
        protected internal bool FUseNagle;

        /// <summary>
        /// When true, Receive and Send periodically move FAutoRecvBufferSize and
        /// FAutoSendBufferSize between FMinBufferSize and FMaxBufferSize. Each move is derived from
        /// FBuffersAdjustStep, which the constructor sets to 0.15.
        /// </summary>
        protected internal bool FAutoAdjustBuffersSize;
        /// <summary>
        /// Lower bound for shrinking an auto-tuned size. The constructor sets it to 8192.
        /// </summary>
        protected internal int FMinBufferSize;
        /// <summary>
        /// Upper bound for growing an auto-tuned size, and the starting size when auto-adjust is on
        /// and no explicit size is set. The constructor sets it to 524288.
        /// </summary>
        protected internal int FMaxBufferSize;
        /// <summary>
        /// Fraction of the current size used for one resize step, before Clp2 is applied.
        /// </summary>
        protected internal double FBuffersAdjustStep;
        /// <summary>
        /// Milliseconds accumulated by timed Send calls since the last resize. Once it exceeds
        /// 1000, the next Send divides FTotalSentSize by it to get bytes per millisecond.
        /// </summary>
        protected internal int FTotalSentTime;
        /// <summary>
        /// Receive-side counterpart of FTotalSentTime. It is compared against 1000 ms at the start
        /// of each Receive.
        /// </summary>
        protected internal int FTotalRecvTime;
        /// <summary>
        /// Tick count of the previous timed Receive, held as int. Each successful Receive adds the
        /// tick difference to FTotalRecvTime, so idle time between calls counts as receive time.
        /// </summary>
        protected internal int FLastRecvTime;
        /// <summary>
        /// Tick count of the previous timed Send, used the same way as FLastRecvTime.
        /// </summary>
        protected internal int FLastSentTime;
        /// <summary>
        /// Bytes sent since the last resize. It is the numerator of the throughput check in Send.
        /// </summary>
        protected internal int FTotalSentSize;
        /// <summary>
        /// Bytes received since the last resize. It is the numerator of the throughput check in
        /// Receive.
        /// </summary>
        protected internal int FTotalRecvSize;
        /// <summary>
        /// Send throughput from the previous check, in bytes per millisecond. While it is 0 the
        /// check only records a value and does not resize.
        /// </summary>
        protected internal int FLastSendSpeed;
        /// <summary>
        /// Receive throughput from the previous check. 0 means no earlier measurement exists.
        /// </summary>
        protected internal int FLastRecvSpeed;

        /// <summary>
        /// Current receive size chosen for auto-tuning. Init and the listening Accept overload seed
        /// it from RecvBufferSize or FMaxBufferSize, and Receive moves it.
        /// </summary>
        protected internal int FAutoRecvBufferSize;
        /// <summary>
        /// Current send size chosen for auto-tuning. It is seeded like FAutoRecvBufferSize and
        /// moved by Send.
        /// </summary>
        protected internal int FAutoSendBufferSize;

        // RecvBufferSize could be set by developer to override FAutoAdjustBuffersSize behavior
        protected internal int FRecvBufferSize;
        // SendBufferSize could be set by developer to override FAutoAdjustBuffersSize behavior
        protected internal int FSendBufferSize;
        // Specifies socket type to use
        protected internal int FSktType;

        /// <summary>
        /// OnSocketConnectCallback also writes this field on a thread-pool thread. For that reason
        /// StartAsyncConnect reads and updates it under the monitor of this object after
        /// BeginConnect.
        /// </summary>
        protected internal int FState;

        /// <summary>
        /// Resolver settings owned by this socket. The connect paths, SOCKS client-side resolution,
        /// Bind's outgoing IPv6 check and IPFromHost resolve names through it. Its key and resolve
        /// events are forwarded by the Handle* methods.
        /// </summary>
        protected internal TElDNSSettings FDNS;

        /// <summary>
        /// The DNSKeyNeeded event for device resolver.
        /// </summary>
	    protected internal SBDNSSECTypes.TSBDNSKeyNeededEvent FOnDNSKeyNeeded;
		/// <summary>
		/// The DNSKeyValidate event for device resolver.
		/// </summary>
		protected internal SBDNSSECTypes.TSBDNSKeyValidateEvent FOnDNSKeyValidate;
		/// <summary>
		/// The DNSResolve event for device resolver.
		/// </summary>
		protected internal TSBDNSResolveEvent FOnDNSResolve;

        // Remote IP address
        protected internal string FRemoteAddress;
        // Remote IP port
        protected internal int FRemotePort;

        // Local IP address
        protected internal string FBoundAddress;
        // Local IP port
        protected internal int FBoundPort;

        // Limit of incoming data speed
        protected internal int FIncomingSpeedLimit;
        // Limit of outgoing data speed
        protected internal int FOutgoingSpeedLimit;
        // Receive and send implementation
        protected internal int FBandwidthPolicy;

        /// <summary>
        /// Start tick of the current one-second send window. Send opens a new window, resetting
        /// FblLastSentSize, once 1000 ms have passed since it. DoAfterConnect starts it at connect
        /// time.
        /// </summary>
        protected internal uint FblLastSentTime;
        /// <summary>
        /// Start tick of the current one-second receive window, handled like FblLastSentTime by
        /// Receive and CanReceive.
        /// </summary>
        protected internal uint FblLastRecvTime;

        /// <summary>
        /// Bytes sent in the current window. The bytes still allowed in this window are
        /// FOutgoingSpeedLimit minus this value.
        /// </summary>
        protected internal int FblLastSentSize;
        /// <summary>
        /// Bytes received in the current window. The bytes still allowed are FIncomingSpeedLimit
        /// minus this value.
        /// </summary>
        protected internal int FblLastRecvSize;

	    /// <summary>
	    /// Manual-reset event that Init creates for stream sockets. OnSocketConnectCallback sets it
	    /// when BeginConnect completes, and AsyncConnect waits on it and resets it, so each
	    /// blocking connect waits for its own signal.
	    /// </summary>
	    protected internal ManualResetEvent FOpDoneFlag;

        /// <summary>
        /// Interface, port and port range for outgoing connects. Bind uses it when Outgoing is
        /// true, and the connect paths use it when LocalIntfAddress is non-empty. The instance is
        /// owned here and freed in Destroy.
        /// </summary>
        protected internal TElClientSocketBinding FLocalBinding;
        /// <summary>
        /// Interface, port and port range used by Bind when Outgoing is false. It is owned here and
        /// freed in Destroy.
        /// </summary>
        protected internal TElClientSocketBinding FListenBinding;
        /// <summary>
        /// Read-ahead buffer whose unread bytes are FBuffer[FBufStart..FBufLen). Receive fills it
        /// from the socket when the request fits. ReturnData and AppendData put proxy leftovers
        /// into it, and Init and Close drop its contents by zeroing both indexes.
        /// </summary>
        protected internal byte[] FBuffer;
        /// <summary>
        /// Index of the next unread byte. It returns to 0 when the buffer empties or new data is
        /// inserted.
        /// </summary>
        protected internal int FBufStart;
        /// <summary>
        /// End of the valid bytes in FBuffer. Data is waiting whenever this is greater than
        /// FBufStart.
        /// </summary>
        protected internal int FBufLen;
        /// <summary>
        /// Set by Close when it finds state 1 with no native handle.
        /// </summary>
        protected internal bool CloseRequest;

        // SOCKS stuff
        protected internal int FSocksAuthentication;
        /// <summary>
        /// Password sent in the SOCKS5 username/password sub-negotiation. Its length goes into a
        /// single byte.
        /// </summary>
        protected internal string FSocksPassword;
        /// <summary>
        /// Port of the SOCKS server. SocksConnect connects here before the handshake.
        /// </summary>
        protected internal int FSocksPort;
        /// <summary>
        /// When true and the target is not a literal IP address, the host name itself goes into the
        /// SOCKS request. Otherwise the client resolves it through FDNS first.
        /// </summary>
        protected internal bool FSocksResolveAddress;
        /// <summary>
        /// Host of the SOCKS server. SocksConnect puts it into FRemoteAddress for the duration of
        /// its AsyncConnect.
        /// </summary>
        protected internal string FSocksServer;
        /// <summary>
        /// User name for SOCKS5 authentication and user id field of a SOCKS4 request.
        /// </summary>
        protected internal string FSocksUserCode;
        /// <summary>
        /// A value of 1 makes SocksConnect run the SOCKS5 handshake, and any other value makes it
        /// send a SOCKS4 request. The constructor sets 1.
        /// </summary>
        protected internal int FSocksVersion;
        /// <summary>
        /// Makes Connect route through SocksConnect. Setting it to true clears FUseWebTunneling.
        /// </summary>
        protected internal bool FUseSocks;
        /// <summary>
        /// Passed to FDNS when the client resolves the target of a SOCKS5 request itself.
        /// </summary>
        protected internal bool FSocksUseIPv6;

        // Web Tunneling stuff
        // If True then will use web tunneling to connect
        protected internal bool FUseWebTunneling;
        /// <summary>
        /// Proxy host, stored in Punycode ASCII form by SetWebTunnelAddress. HTTPConnect connects
        /// here instead of to the target.
        /// </summary>
        protected internal string FWebTunnelAddress;
        // Specifies Web tunneling authentication method
        protected internal int FWebTunnelAuthentication;
        /// <summary>
        /// Password for Basic, Digest or NTLM tunnel authentication. Credentials are sent only when
        /// both it and the user id are non-empty.
        /// </summary>
        protected internal string FWebTunnelPassword;
        /// <summary>
        /// Proxy port. HTTPConnect places it in FRemotePort during the proxy connect.
        /// </summary>
        protected internal int FWebTunnelPort;
        /// <summary>
        /// User id for tunnel authentication.
        /// </summary>
        protected internal string FWebTunnelUserId;
        // Additional Web tunneling headers
        protected internal TElStringList FWebTunnelRequestHeaders;
        /// <summary>
        /// Header lines of the proxy reply, added by HTTPHeaders_Remove. HTTPConnect clears the
        /// list at the start of each call.
        /// </summary>
        protected internal TElStringList FWebTunnelResponseHeaders;
        /// <summary>
        /// Body text that followed the blank line of the proxy reply.
        /// </summary>
        protected internal string FWebTunnelResponseBody;
        /// <summary>
        /// Byte length of that body. HTTPConnect subtracts it from Content-Length to know how many
        /// more body bytes to read.
        /// </summary>
        protected internal int FWebTunnelResponseBodyLen;

        /// <summary>
        /// Status code of the last CONNECT reply, e.g. 200 or 407. Connect and AsyncConnect reset
        /// it to 0.
        /// </summary>
        protected internal int FProxyResult;
        /// <summary>
        /// Makes ShutdownSocket run the native Shutdown at most once until a graceful Close clears
        /// the flag.
        /// </summary>
        protected internal bool FShuttingDown;

        /// <summary>
        /// The last known network error code.
        /// </summary>
        public int LastNetError;


		#region Property implementations 
		/// <summary>
		/// Records the size in FAutoSendBufferSize. That is the value the tuning step in Send
		/// starts from and moves.
		/// </summary>
		protected internal void SetSocketSendBufferSize(int Value)
        {
            FAutoSendBufferSize = Value;
        }

        /// <summary>
        /// Records the size in FAutoRecvBufferSize, the value moved by the tuning step in Receive.
        /// </summary>
        protected internal void SetSocketRecvBufferSize(int Value)
        {
            FAutoRecvBufferSize = Value;
        }

        #endregion // Property Implementations

        /// <summary>
        /// Joins FWebTunnelRequestHeaders into one block with CRLF after every line. For example,
        /// the lines "User-agent: x" and "A: b" give "User-agent: x\r\nA: b\r\n", and an empty list
        /// gives "". HTTPConnect places the block after the Host line and before the terminating
        /// blank line.
        /// </summary>
        protected internal string GetRequestHeaders()
        {
            string s = "";
            for (int i = 0, loopTo = FWebTunnelRequestHeaders.Count - 1; i <= loopTo; i++)
                s = s + FWebTunnelRequestHeaders[i] + "\r\n";
            return s;
        }

        /// <summary>
        /// Finishes a connect that StartAsyncConnect found already complete. It sets state 4,
        /// clears LastNetError, records the local address and port the OS chose, and starts the
        /// bandwidth windows through DoAfterConnect. FSocket must be connected, because
        /// LocalEndPoint is cast to IPEndPoint.
        /// </summary>
        protected internal void FinishAsyncConnect()
        {
            FState = 4;
            LastNetError = 0;
            FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
            FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
            DoAfterConnect();
        }


        /// <summary>
        /// Procedure executed after connection is established.
        /// </summary>
        protected internal virtual void DoAfterConnect()
        {
            // Both windows start now with zero bytes counted, so the first second after connecting
            // gets the full speed limit in each direction.
            FblLastSentTime = FblLastRecvTime = SBUtils.__Global.GetTickCount();
            FblLastSentSize = 0;
            FblLastRecvSize = 0;
        }

        /// <summary>
        /// Opens an HTTP CONNECT tunnel. It connects to the proxy, sends CONNECT host:port with the
        /// configured headers and optional Basic, Digest or NTLM credentials, and parses the status
        /// line, headers and body of the reply. It returns 0 for an accepted reply and 96269 for a
        /// failed exchange, another HTTP version or a rejected status. After a successful proxy
        /// connect, a nonzero result closes the socket forcibly. For Digest, the built header is
        /// returned in NextHeader so that Connect can call again with it.
        /// </summary>
        protected internal int HTTPConnect(int Timeout, ref string NextHeader)
        {
            int result;
            int Count = 0;
            byte[] Buf = null;
            byte[] Dump;
            string S;
            ushort P;
            string U;
            byte[] UTF8User = null;
            byte[] Request;
            string Req;
            IPAddress IP;
            bool B;
            byte[] Resp = null;
            int Len, Offs, I, Sz, I2;
            string AuthUri = null;
            string Authenticate = null;
            SBHTTPAuth.AUTH_SEQ AuthSeq = default(SBHTTPAuth.AUTH_SEQ);
            FWebTunnelResponseHeaders.Clear();
            FWebTunnelResponseBody = "";
            // Saves the target and points the connect fields at the proxy. The finally block after
            // AsyncConnect restores them even if the connect throws.
            S = FRemoteAddress;
            P = (ushort)FRemotePort;
            FRemoteAddress = FWebTunnelAddress;
            FRemotePort = FWebTunnelPort;

            bool exit = false;
            // For every method except Basic, including no authentication, an auth sequence is
            // prepared and exit starts as true. A 2xx reply, or any non-2xx reply when no
            // authentication is set, clears exit. So only Digest and NTLM can loop again to answer
            // a Proxy-Authenticate challenge. AddAuthorizationHeader also receives exit by
            // reference.
            if (FWebTunnelAuthentication != 1/*tunnelBasic*/)
            {
                SBHTTPAuth.__Global.AuthInit(ref AuthSeq);
                // The Request-URI is the authority form of the target. For example, host h and
                // port 443 give "h:443".
                AuthSeq.RequestURI = string.Format("{0}:{1}", S, P);
                AuthSeq.RequestMethod = 8;
                AuthUri = "";
                exit = true;
            }
            try
            {
                // Size of the reply buffer. SocksSendReceive below reads at most 2048 bytes of the
                // proxy reply into it.
                Len = 2048;
                result = AsyncConnect(Timeout);
            }
            finally
            {
                FRemoteAddress = S;
                FRemotePort = P;
            }
            SBUtils.__Global.SetLength(ref Buf, Len);
            try
            {
                // The handshake runs only if the proxy connect reached state 4. Otherwise result
                // keeps AsyncConnect's error, and the finally block only ends the auth sequence.
                if (FState == 4)
                {
                    do
                    {
                        // Credentials are added only when a method is set and both the user id and
                        // the password are non-empty. Otherwise the plain CONNECT request in the
                        // else branch is built.
                        if (0 != FWebTunnelAuthentication && !SBStrUtils.__Global.StringIsEmpty(FWebTunnelUserId) && !SBStrUtils.__Global.StringIsEmpty(FWebTunnelPassword))
                        {
                            if (FWebTunnelAuthentication == 1/*tunnelBasic*/)
                            {
                                // Encodes "user:password" as Base64. UTF8User is sized from the
                                // Len that the first Base64Encode call leaves, and a second call
                                // then fills it. For example, "u:p" (3 bytes) becomes 4 Base64
                                // characters.
                                U = string.Format("{0}:{1}", FWebTunnelUserId, FWebTunnelPassword);
                                Len = 0;
                                SBEncoding.__Global.Base64Encode(Encoding.ASCII.GetBytes(U), ref UTF8User, ref Len, false);
                                SBUtils.__Global.SetLength(ref UTF8User, Len);
                                if (Len > 0)
                                {
                                    SBEncoding.__Global.Base64Encode(Encoding.ASCII.GetBytes(U), ref UTF8User, ref Len, false);
                                    SBUtils.__Global.SetLength(ref UTF8User, Len);
                                }

                                // I hope it will never ever happen that IP equals IPv6
                                B = false;
                                try
                                {
                                    // A literal IPv6 target must be bracketed in the CONNECT and
                                    // Host lines, e.g. ::1 and port 443 become [::1]:443. A host
                                    // name fails to parse and an IPv4 literal parses as IPv4, so
                                    // both stay unbracketed.
                                    IP = IPAddress.Parse(S);
                                    if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                        B = true;
                                }
                                catch (FormatException)
                                {
                                }
                                if (B)
                                {
                                    // Basic request: the CONNECT line and Host header, then the
                                    // user headers, then Proxy-Authorization with the Base64
                                    // credentials, then the blank line that ends the request.
                                    Req = string.Format("CONNECT [{0}]:{1} HTTP/1.1\r\nHost: [{0}]:{1}\r\n" + GetRequestHeaders() + "Proxy-Authorization: Basic {2}\r\n\r\n", S, P.ToString(), Encoding.ASCII.GetString(UTF8User, 0, UTF8User.Length));
                                }
                                else
                                {
                                    Req = string.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n" + GetRequestHeaders() + "Proxy-Authorization: Basic {2}\r\n\r\n", S, P.ToString(), Encoding.ASCII.GetString(UTF8User, 0, UTF8User.Length));
                                }
                            }
                            else
                            {
                                if (FWebTunnelAuthentication == 2/*tunnelDigest*/)
                                {
                                    // On the first pass AuthUri is empty, so the header passed in
                                    // through NextHeader is reused; it is empty on Connect's first
                                    // call. After a challenge, AuthUri holds the
                                    // Proxy-Authenticate parameters, a new Digest header is built,
                                    // and it is also handed back in NextHeader.
                                    if (AuthUri?.Length > 0)
                                    {
                                        SBHTTPAuth.__Global.AddAuthorizationHeader(ref Authenticate, "Digest", AuthUri, FWebTunnelUserId, FWebTunnelPassword, ref exit, true, ref AuthSeq);
                                        NextHeader = Authenticate;
                                    }
                                    else
                                    {
                                        Authenticate = NextHeader;
                                    }
                                }
                                else if (FWebTunnelAuthentication == 3/*tunnelNTLM*/)
                                {
                                    // NTLM builds a header on every pass. AuthSeq is passed by
                                    // reference and keeps its state from pass to pass, and the
                                    // first pass has an empty AuthUri.
                                    SBHTTPAuth.__Global.AddAuthorizationHeader(ref Authenticate, "NTLM", AuthUri, FWebTunnelUserId, FWebTunnelPassword, ref exit, true, ref AuthSeq);
                                }

                                // I hope it will never ever happen that IP equals IPv6
                                B = false;
                                try
                                {
                                    // Same bracketing rule for IPv6 literals as in the Basic
                                    // branch.
                                    IP = IPAddress.Parse(S);
                                    if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                        B = true;
                                }
                                catch (FormatException)
                                {
                                }
                                if (B)
                                {
                                    // Digest and NTLM requests add Proxy-Connection: keep-alive
                                    // and place the header text in Authenticate just before the
                                    // blank line.
                                    Req = string.Format("CONNECT [{0}]:{1} HTTP/1.1\r\nHost: [{0}]:{1}\r\nProxy-Connection: keep-alive\r\n" + GetRequestHeaders() + "{2}\r\n\r\n", S, P.ToString(), Authenticate);
                                }
                                else
                                {
                                    Req = string.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\nProxy-Connection: keep-alive\r\n" + GetRequestHeaders() + "{2}\r\n\r\n", S, P.ToString(), Authenticate);
                                }
                            }
                        }
                        else
                        {
                            // I hope it will never ever happen that IP equals IPv6
                            B = false;
                            try
                            {
                                // Same bracketing rule, used for the request without credentials.
                                IP = IPAddress.Parse(S);
                                if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                    B = true;
                            }
                            catch (FormatException)
                            {
                            }
                            if (B)
                            {
                                // Request without credentials. The bracketed IPv6 form also
                                // carries the keep-alive header.
                                Req = string.Format("CONNECT [{0}]:{1} HTTP/1.1\r\nHost: [{0}]:{1}\r\nProxy-Connection: keep-alive\r\n" + GetRequestHeaders() + "\r\n", S, P.ToString());
                            }
                            else
                            {
                                Req = string.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n" + GetRequestHeaders() + "\r\n", S, P.ToString());
                            }
                        }
                        // The request bytes are copied to the start of Buf, and Count is their
                        // length. Buf serves as both the send buffer and the receive buffer below.
                        Request = Encoding.ASCII.GetBytes(Req);
                        byte[] request = Request;
                        int request_Length;
                        if (request != null)
                            request_Length = request.Length;
                        else
                            request_Length = 0;
                        Count = request_Length;
                        SBUtils.__Global.SBMove(Request, 0, Buf, 0, Count);
                        Sz = 0;
                        I = 0;
                        if (!SocksSendReceive(Timeout, ref Buf, Count, out Sz, ref Buf, 2048, out I, true))
                        {
                            result = 96269;
                        }
                        if (Sz < 12)
                        {
                            result = 96269;
                        }
                        // Returning here skips the status checks. The finally block still ends the
                        // auth sequence and closes the socket.
                        if (result == 96269)
                        {
                            return result;
                        }
                        int U1 = 0, U2 = 0, U3 = 0;
                        try
                        {
                            // Reads the status line at fixed positions. For "HTTP/1.1 407 ...",
                            // byte 5 is '1', byte 7 is '1' and bytes 9–11 are "407", giving U1=1,
                            // U2=1 and U3=407. Digits that fail to parse leave the zeros, unless
                            // the handler rethrows, and the zeros then fail the version test.
                            U1 = int.Parse(Encoding.ASCII.GetString(Buf, 5, 1));
                            U2 = int.Parse(Encoding.ASCII.GetString(Buf, 7, 1));
                            U3 = int.Parse(Encoding.ASCII.GetString(Buf, 9, 3));
                        }
                        catch (Exception exc)
                        {
                            if (SBUtils.__Global.DefaultExceptionHandler(exc))
                                throw;
                        }
                        // Only HTTP/1.0 and 1.1 are accepted. The status code is judged separately
                        // below.
                        if (1 == U1 && (0 == U2 || 1 == U2))
                        {
                            result = 0;
                        }
                        else
                        {
                            result = 96269;
                        }
                        // Integer division maps 200–299 to 2, so any success status ends the loop
                        // after this pass.
                        if (U3 / 100 == 2)
                            exit = false;
                        Offs = HTTPHeader_ContentLength(Buf);
                        if (Offs > 0)
                        {
                            HTTPHeaders_Remove(Buf, I);
                            Dump = HttpGetBytes(Timeout, Offs - FWebTunnelResponseBodyLen);
                            int dump_Length;
                            if (Dump != null)
                                dump_Length = Dump.Length;
                            else
                                dump_Length = 0;
                            if (dump_Length > 0)
                            {
                                SBUtils.__Global.SetLength(ref Buf, I);
                                Buf = SBUtils.__Global.SBConcatArrays(Buf, Dump);
                                int sz = I;
                                int dump1_Length;
                                if (Dump != null)
                                    dump1_Length = Dump.Length;
                                else
                                    dump1_Length = 0;
                                I = sz + dump1_Length;
                            }
                        }
                        // prepare to read more data on next cycle and stream response to WebTunnelBody offchance service send us some
                        FProxyResult = U3;
                        HTTPHeaders_Remove(Buf, I);
                        // A non-2xx reply fails unless the loop should continue, which requires
                        // exit to still be true and an auth method to be set. Failing also
                        // discards any read-ahead data.
                        if (U3 / 100 != 2 && (!exit || FWebTunnelAuthentication == 0))
                        {
                            result = 96269;
                            FBufLen = 0;
                            FBufStart = 0;
                            exit = false;
                        }

                        if (result == 0)
                        {
                            // Takes the challenge parameters for the next Digest or NTLM pass.
                            // Without a Proxy-Authenticate header the result is an empty string.
                            AuthUri = HTTPHeader_WWWAuthenticate(Buf);

                            // if proxy connection succeded - set up stream
                            if ((U3 / 100) == 2)
                            {
                                SBUtils.__Global.SetLength(ref Resp, I);
                                SBUtils.__Global.SBMove(Buf, 0, Resp, 0, I);
                                I2 = SBStrUtils.__Global.SBPos(SBConstants.__Global.CRLFCRLFByteArray, Resp, 0);
                                if (I2 >= 0 && I2 < I - 4 - 1)
                                {
                                    ReturnData(Buf, I2 + 4, I - (I2 + 4 - 0)); // CRLF CRLF *, (header1, header2)
                                }
                                else
                                {
                                    I2 = SBStrUtils.__Global.SBPos(SBConstants.__Global.LFLFByteArray, Resp, 0);
                                    if (I2 >= 0 && I2 < I - 2 - 1)
                                    {
                                        ReturnData(Buf, I2 + 2, I - (I2 + 2 - 0)); // LF LF *, (header1, header2)
                                    }
                                }
                            }
                        }
                    } while (exit);
                }
            }
            finally
            {
                // Only non-Basic methods created an auth sequence, so only they end one. Any
                // failure after the proxy connect closes the socket forcibly.
                if (FWebTunnelAuthentication != 1/*tunnelBasic*/)
                    SBHTTPAuth.__Global.AuthTerm(ref AuthSeq);
                if (FState == 4 && result != 0)
                    Close(true);
            }
            return result;
        }

        protected internal void DoSetUseNagle(bool Value)
        {
            try
            {
                if (FSktType == 0 && FState >= 2)
                {
                    // do nothing
                }
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
            }
        }

        /// <summary>
        /// PollRemainingDataForShutdown switches to non-blocking mode first. In that mode
        /// Socket.Receive either returns at once or throws a SocketException instead of waiting.
        /// </summary>
        protected internal void SetNonBlocking()
        {
            FSocket.Blocking = false;
        }

        /// <summary>
        /// Pushes DataLen bytes from Data[Start..] in front of the unread buffered bytes, so the
        /// next Receive returns them first. For example, with "XY" unread and Data "abc", FBuffer
        /// becomes "abcXY" with FBufStart 0 and FBufLen 5. The array is resized to exactly the
        /// bytes held.
        /// </summary>
        protected internal void ReturnData(byte[] Data, int Start, int DataLen)
        {
            // need to return data written to stream data 'Data[dataStart]'
            // of length 'DataLen'
            SBUtils.__Global.SetLength(ref FBuffer, DataLen + (FBufLen - FBufStart));
            SBUtils.__Global.SBMove(FBuffer, FBufStart, FBuffer, DataLen, FBufLen - FBufStart);
            SBUtils.__Global.SBMove(Data, Start, FBuffer, 0, DataLen);
            FBufStart = 0;
            FBufLen = FBuffer != null ? FBuffer.Length : 0;
        }

        /// <summary>
        /// Keeps the unread bytes at the front and adds DataLen bytes from Data[Start..] after
        /// them. For example, "XY" unread plus "abc" gives "XYabc", with FBufStart 0 and FBufLen
        /// equal to the new array length.
        /// </summary>
        protected internal void AppendData(byte[] Data, int Start, int DataLen)
        {
            // need to return data written to stream data 'Data[dataStart]'
            // of length 'DataLen'
            SBUtils.__Global.SetLength(ref FBuffer, DataLen + (FBufLen - FBufStart));
            SBUtils.__Global.SBMove(FBuffer, FBufStart, FBuffer, 0, FBufLen - FBufStart);
            SBUtils.__Global.SBMove(Data, Start, FBuffer, FBufLen - FBufStart, DataLen);
            FBufStart = 0;
            FBufLen = FBuffer != null ? FBuffer.Length : 0;
        }

        /// <summary>
        /// Connects to FSocksServer:FSocksPort, then runs a SOCKS5 (FSocksVersion 1) or SOCKS4
        /// CONNECT for the saved target. If the proxy connect fails, its error is returned.
        /// Otherwise the result is 96264 when the handshake breaks off, the reply code byte for
        /// SOCKS5, or 0 for a SOCKS4 grant. A nonzero result closes the socket gracefully. Bytes
        /// read past the SOCKS reply go to ReturnData.
        /// </summary>
        protected internal int SocksConnect(int Timeout)
        {
            int result;
            byte[] addr;
            string HostName;
            ushort Port;
            byte[] data = null;
            IPAddress IP;
            byte[] ipdata = null;
            int count, i, j;
            try
            {
                // The target is kept as ASCII bytes in addr. These bytes restore FRemoteAddress
                // and also serve as the host name in a domain-type request.
                addr = Encoding.ASCII.GetBytes(FRemoteAddress);
                HostName = FRemoteAddress;
                Port = (ushort)FRemotePort;
                FRemoteAddress = FSocksServer;
                FRemotePort = FSocksPort;
                try
                {
                    result = AsyncConnect(Timeout);
                }
                finally
                {
                    FRemoteAddress = SBUtils.__Global.StringOfBytes(addr);
                    FRemotePort = Port;
                }

                // connected to socks server
                if (State == 4)
                {
                    result = 96264;
                    // One 1024-byte array is used for every request and reply of the handshake.
                    // Each SocksSendReceive overwrites it with the reply.
                    count = 1024;
                    SBUtils.__Global.SetLength(ref data, count);
                    try
                    {
                        if (FSocksVersion == 1)
                        {
                            //SocksVersion == 5
                            i = 4;
                            // Greeting: i holds its length, 4 bytes when user/password
                            // authentication is configured and 3 bytes for no authentication. The
                            // bytes themselves come from the integer written by
                            // PlaceIntToByteArray.
                            if (FSocksAuthentication == 1/*(1) ssaUserAndPassword*/)
                                SBUtils.__Global.PlaceIntToByteArray(ref data, 0, 33554949U);
                            else if (FSocksAuthentication == 0/*(0) ssaNoAuthentification*/)
                            {
                                SBUtils.__Global.PlaceIntToByteArray(ref data, 0, 261U);
                                i = 3;
                            }

                            if (!SocksSendReceive(Timeout, ref data, i, out j, ref data, count, out j))
                            {
                                return result;
                            }

                            // The server's choice returns in data[0..1]. 5 followed by 255 ends
                            // the handshake with 96264.
                            if (data[0] == 5 && data[1] == 255)
                            {
                                return result;
                            }

                            // Method 2 starts the username/password exchange: version 1, user
                            // length, user bytes, password length, password bytes. For example,
                            // user "ab" and password "xyz" give 1,2,'a','b',3,'x','y','z', and i =
                            // 3 + 2 + 3 = 8 bytes. Each length is stored in one byte.
                            if (data[0] == 5 && data[1] == 2)
                            {
                                string SS = FSocksUserCode;
                                string SS2 = FSocksPassword;

                                j = SS != null ? SS.Length : 0;

                                data[0] = 1;
                                data[1] = (byte)j;
                                if (j > 0)
                                    SBUtils.__Global.SBMove(Encoding.ASCII.GetBytes(FSocksUserCode), 0, data, 2, j);
                                i = SS2 != null ? SS2.Length : 0;

                                data[0 + j + 2] = (byte)i;
                                if (i > 0)
                                    SBUtils.__Global.SBMove(Encoding.ASCII.GetBytes(FSocksPassword), 0, data, 0 + j + 3, i);
                                i = i + j + 3;
                                if (!SocksSendReceive(Timeout, ref data, i, out j, ref data, count, out j))
                                {
                                    return result;
                                }

                                // authentication rejected
                                if (data[1] != 0)
                                {
                                    return result;
                                }
                            }

                            // j is the offset of the port field: 8 after a 4-byte header and a
                            // 4-byte IPv4 address, 20 for a 16-byte IPv6 address, or 5 plus the
                            // name length for a domain name.
                            j = 8;
                            IP = null;
                            try
                            {
                                IP = IPAddress.Parse(HostName);
                            }
                            catch (FormatException)
                            {
                            }
                            if (null == IP)
                            {
                                // not a valid internetwork address
                                if (FSocksResolveAddress)
                                {
                                    // SOCKS will resolve address by itself
                                    // copy host name to DATA buffer
                                    j = addr != null ? addr.Length : 0;
                                    // Domain-type request: byte 3 is 3, byte 4 is the name length,
                                    // and the name starts at byte 5. For example, a 9-character
                                    // name puts the port at offset 14.
                                    SBUtils.__Global.SBMove(addr, 0, data, 5, j);
                                    data[4] = (byte)j;

                                    data[2] = 0;
                                    data[3] = 3;
                                    j = 5 + j;
                                }
                                else
                                {
                                    // resolve address on client side first
                                    try
                                    {
                                        // A resolution error ends the handshake with 96264, unless
                                        // DefaultExceptionHandler rethrows it.
                                        IP = FDNS.ResolveHostName(HostName, FSocksUseIPv6);
                                        IP.GetAddressBytes().CopyTo(data, 4);
                                        if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                            j = j + 12;
                                    }
                                    catch (Exception exc)
                                    {
                                        if (SBUtils.__Global.DefaultExceptionHandler(exc))
                                            throw;
                                        return result;
                                    }
                                    data[2] = 0;
                                    if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                        data[3] = 4;
                                    else
                                        data[3] = 1;
                                }
                            }
                            else
                            {
                                // valid ip address received
                                // copy binary value to DATA buffer
                                IP.GetAddressBytes().CopyTo(data, 4);
                                if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                    j = j + 12;
                                data[2] = 0;
                                if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                    data[3] = 4;
                                else
                                    data[3] = 1;
                            }
                            // Request header: version 5, command 1 (CONNECT), reserved byte 2 set
                            // to 0, and byte 3 holding the address type chosen above.
                            data[0] = 5;
                            data[1] = 1;

                            //store port into data buffer
                            data[0 + j] = (byte)((Port >> 8) & 0xFF);
                            // The port is stored big-endian. For example, 8443 (0x20FB) becomes
                            // 0x20 then 0xFB. After this j is the total request length.
                            data[0 + j + 1] = (byte)(Port & 0xFF);
                            j = j + 2;

                            // The same j then receives the number of bytes read, which the
                            // reply-length check below compares against.
                            if (!SocksSendReceive(Timeout, ref data, j, out j, ref data, count, out j))
                            {
                                return result;
                            }

                            // The reply code byte becomes the result, so 0 means the server
                            // granted the connect.
                            result = data[1];

                            // Reply length by address type: type 1 gives 4 + 4 + 2 = 10 bytes,
                            // type 3 gives 4 + length byte + name + 2, and type 4 gives 4 + 16 + 2
                            // = 22. An unknown type returns at once.
                            switch (data[3])
                            {
                                case 1:
                                    {
                                        i = 10;
                                        break;
                                    }

                                case 3:
                                    {
                                        i = 4 + (1 + data[4]) + 2; /* ver + reserv + RESPONSE + ATYP + IP + Port */
                                        break;
                                    }

                                case 4:
                                    {
                                        i = 22; /* ver + reserv + RESPONSE + ATYP + IP6 + Port */
                                        break;
                                    }

                                default:
                                    {
                                        i = -1;
                                        break;
                                    }
                            }

                            if (i == -1)
                            {
                                return result;
                            }

                            // Anything read past the reply is tunnel data. For example, 15 bytes
                            // read with a 10-byte reply return 5 bytes to the read-ahead buffer.
                            if (i < j)
                            {
                                ReturnData(data, i, j - i);
                            }
                        }
                        else
                        {
                            //SocksVersion == 4
                            // SOCKS4 CONNECT request
                            data[0] = 4;
                            // SOCKS4 request layout: version 4, command 1, port big-endian in
                            // bytes 2–3, IPv4 address in bytes 4–7, then the user id and a zero
                            // byte starting at byte 8. i is the length so far; for example, user
                            // "bob" gives 8 + 3 + 1 = 12.
                            data[1] = 1;
                            data[2] = (byte)((Port >> 8) & 0xFF);
                            data[3] = (byte)(Port & 0xFF);
                            string SUserCode = this.FSocksUserCode;
                            j = SUserCode != null ? SUserCode.Length : 0;
                            if (j > 0)
                                SBUtils.__Global.SBMove(Encoding.ASCII.GetBytes(FSocksUserCode), 0, data, 8, j);
                            i = j + 8 + 1;
                            data[0 + i - 1] = 0;
                            // The SOCKS4 address field holds only IPv4, so a literal IPv6 address
                            // is handled like a host name.
                            IP = null;
                            try
                            {
                                IP = IPAddress.Parse(HostName);
                                if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                                    IP = null;
                            }
                            catch (FormatException)
                            {
                            }
                            if (null == IP)
                            {
                                // looks like host name
                                if (FSocksResolveAddress)
                                {
                                    // use remote (SOCKS) address resolution
                                    // copy host name into Data
                                    j = addr != null ? addr.Length : 0;
                                    // Remote resolution: a fixed value goes into bytes 4–7, and
                                    // the zero-terminated host name follows the user id, so i
                                    // grows by the name length plus 1.
                                    SBUtils.__Global.PlaceIntToByteArray(ref data, 4, 4278190080U);
                                    SBUtils.__Global.SBMove(addr, 0, data, 0 + i, j);
                                    i = i + j + 1;
                                    data[0 + i - 1] = 0;
                                }
                                else
                                {
                                    // resolve address before trying to connect
                                    IP = FDNS.ResolveHostName(HostName, false);
                                    if (IP == null)
                                    {
                                        return result;
                                    }
                                    ipdata = IP.GetAddressBytes();
                                    byte[] ipdata1 = ipdata;
                                    int ipdata1_start = 0;
                                    byte[] data1 = data;
                                    int data1_start = 4;
                                    byte[] ipdata1_start_ = ipdata;
                                    int ipdata1_length;
                                    if (ipdata1_start_ != null)
                                        ipdata1_length = ipdata1_start_.Length;
                                    else
                                        ipdata1_length = 0;
                                    SBUtils.__Global.SBMove(ipdata1, ipdata1_start, data1, data1_start, ipdata1_length);
                                }
                            }
                            else
                                SBUtils.__Global.PlaceIntToByteArray(ref data, 4, (uint)IP.Address);

                            // send CONNECT request

                            if (!SocksSendReceive(Timeout, ref data, i, out j, ref data, count, out j))
                            {
                                return result;
                            }
                            // all data received succesfully
                            if (data[1] == 90)
                                result = 0;
                            else
                            {
                                return result;
                            }
                            // A SOCKS4 reply is 8 bytes and is granted when byte 1 is 90. Bytes
                            // read beyond those 8 go to the read-ahead buffer.
                            if (result == 0)
                            {
                                // check remaining data
                                if (j > 8)
                                {
                                    ReturnData(data, 8, j - 8);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Closing gracefully here also runs Close's drain with its default 60000
                        // ms limit.
                        if (result != 0 && State == 4)
                            Close(false);
                    }
                }
            }
            finally
            {
                // Releases the handshake arrays on every path, including the early returns.
                SBUtils.__Global.ReleaseArray(ref data);
                SBUtils.__Global.ReleaseArray(ref ipdata);
            }
            return result;
        }

        /// <summary>
        /// Creates the native socket for the current type and family: SocketType 0 gives a stream
        /// socket plus the connect event, and 1 gives a datagram socket. Only states 0 and 2 are
        /// accepted. On success the state is 2 and the result 0; on failure the state is 0 and the
        /// result is the error. The auto-tuned sizes are then seeded from the explicit sizes, or
        /// from FMaxBufferSize when auto-adjust is on.
        /// </summary>
        protected internal int Init(bool UseIPv6)
        {
            int result = 0;
            if (FState != 0 && FState != 2)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", FState, "Init"), 96258, 0);
            }
            // Drops read-ahead data left from an earlier connection.
            FBufStart = 0;
            FBufLen = 0;
            if (FState == 0)
            {
                FState = 1;
                // An existing handle is kept as it is, and only the state moves on to 2.
                if (FSocket == null)
                {
                    result = 0;
                    try
                    {
                        if (FSktType == 0)
                        {
                            if (UseIPv6)
                                FSocket = new Socket(AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, ProtocolType.IP);
                            else
                                FSocket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.IP);
                            FOpDoneFlag = new ManualResetEvent(false);
                            try
                            {
                            }
                            catch (Exception exc)
                            {
                                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                                    throw;
                            }
                        }
                        else if (FSktType == 1)
                        {
                            if (UseIPv6)
                                FSocket = new Socket(AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Dgram, ProtocolType.IP);
                            else
                                FSocket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, ProtocolType.IP);
                        }
                        if (UseIPv6)
                            FUsingIPv6 = true;
                    }
                    catch (SocketException E)
                    {
                        // A socket creation error becomes both LastNetError and the result, and
                        // the state goes back to 0.
                        LastNetError = __Global.GetSocketExceptionErrorCode(E);
                        result = LastNetError;
                        FState = 0;
                    }
                    catch (Exception exc)
                    {
                        if (SBUtils.__Global.DefaultExceptionHandler(exc))
                            throw;
                        LastNetError = -1;
                        result = -1;
                        FState = 0;
                    }
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                result = 0;
            }
            // Success leaves state 2. The buffer sizing below runs whatever the result.
            if (result == 0)
                FState = 2;
            DoSetUseNagle(false);
            // An explicit SendBufferSize wins. Otherwise, when auto-adjust is on, tuning starts
            // from the maximum.
            if (FSendBufferSize > 0)
                SetSocketSendBufferSize(FSendBufferSize);
            else if (FAutoAdjustBuffersSize)
                SetSocketSendBufferSize(FMaxBufferSize);
            if (FRecvBufferSize > 0)
                SetSocketRecvBufferSize(FRecvBufferSize);
            else if (FAutoAdjustBuffersSize)
                SetSocketRecvBufferSize(FMaxBufferSize);
            return result;
        }

        /// <summary>
        /// Sends sendBufSize bytes once the socket is writable, then reads into readBuf. It stops
        /// after the first chunk, or, with NeedDoubleCRLF, once CRLFCRLF or LFLF appears in what
        /// was read. Timeout is in milliseconds and covers both phases, with 0 meaning no limit.
        /// The result is false on timeout, poll error or failed Send/Receive. The request goes out
        /// in a single Send call, so wasSent can be less than sendBufSize.
        /// </summary>
        protected internal bool SocksSendReceive(int Timeout, ref byte[] sendBuf, int sendBufSize, out int wasSent, ref byte[] readBuf, int readBufSize, out int wasRead, bool NeedDoubleCRLF = false)
        {
            bool result;
            int PollRes, i;
            uint StartTime, TickCount;
            int EffTimeout;
            int received = 0;
            byte[] buf = null;
            wasSent = 0;
            wasRead = 0;
            StartTime = SBUtils.__Global.GetTickCount();
            while (true)
            {
                // Poll takes microseconds, so the remaining milliseconds are multiplied by 1000.
                // For example, a 5000 ms timeout with 1200 ms gone gives 3800000 µs. -1 makes Poll
                // wait indefinitely.
                TickCount = SBUtils.__Global.TickDiff(StartTime, SBUtils.__Global.GetTickCount());
                if (Timeout > 0 && (int)TickCount >= Timeout)
                {
                    result = false;
                    return result;
                }
                if (Timeout == 0)
                    EffTimeout = -1;
                else
                    EffTimeout = (Timeout - (int)TickCount) * 1000;
                PollRes = -1;
                try
                {
                    if (FSocket.Poll(EffTimeout, SelectMode.SelectWrite))
                        PollRes = 1;
                    else
                        PollRes = 0;
                }
                catch (SocketException Exp)
                {
                    LastNetError = __Global.GetSocketExceptionErrorCode(Exp);
                    PollRes = -1;
                }
                catch (Exception exc)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(exc))
                        throw;
                    PollRes = -1;
                }
                // When writable, the request is sent once and the loop ends. A poll timeout (0)
                // loops back to the elapsed-time check, and an error (-1) fails the call.
                if (0 != PollRes && -1 != PollRes)
                {
                    if (0 != Send(sendBuf, 0, sendBufSize, ref wasSent))
                    {
                        result = false;
                        return result;
                    }
                    break;
                }
                if (PollRes == -1)
                {
                    result = false;
                    return result;
                }
            }
            i = 0;
            // readBuf is cleared before reading. Callers pass the same array as sendBuf, so the
            // request bytes are gone from here on.
            SBUtils.__Global.FillChar(readBuf, readBufSize, (byte)0, 0);
            wasRead = 0;
            while (true)
            {
                TickCount = SBUtils.__Global.TickDiff(StartTime, SBUtils.__Global.GetTickCount());
                if (Timeout > 0 && (int)TickCount >= Timeout)
                {
                    result = false;
                    return result;
                }
                if (Timeout == 0)
                    EffTimeout = -1;
                else
                    EffTimeout = (Timeout - (int)TickCount) * 1000;
                PollRes = -1;
                try
                {
                    if (FSocket.Poll(EffTimeout, SelectMode.SelectRead))
                        PollRes = 1;
                    else
                        PollRes = 0;
                }
                catch (SocketException Exp)
                {
                    LastNetError = __Global.GetSocketExceptionErrorCode(Exp);
                    PollRes = -1;
                }
                if (0 != PollRes && -1 != PollRes)
                {
                    // Each read goes to a temporary array and is then appended to readBuf at
                    // offset i. readBufSize shrinks by the amount read, so later reads ask for at
                    // most the space that is left.
                    SBUtils.__Global.SetLength(ref buf, readBufSize);
                    if (0 != Receive(ref buf, readBufSize, ref received))
                    {
                        result = false;
                        return result;
                    }
                    SBUtils.__Global.SBMove(buf, 0, readBuf, i, received);
                    i = i + received;
                    wasRead += received;
                    readBufSize -= received;
                    if (NeedDoubleCRLF)
                    {
                        // After every chunk the whole prefix read so far is scanned again for the
                        // terminator. For example, with wasRead 10, offsets 0 to 6 are tested for
                        // the 4-byte CRLFCRLF.
                        for (int loopTo = wasRead - 4, loopTo1 = 0; loopTo1 <= loopTo; loopTo1++)
                        {
                            if (SBUtils.__Global.CompareMem(readBuf, loopTo1, (byte[])SBConstants.__Global.CRLFCRLFByteArray, 0, SBUtils.__Global.ConstLength(SBConstants.__Global.CRLFCRLFByteArray)))
                            {
                                result = true;
                                return result;
                            }
                        }

                        for (int loopTo2 = wasRead - 2, loopTo3 = 0; loopTo3 <= loopTo2; loopTo3++)
                        {
                            if (SBUtils.__Global.CompareMem(readBuf, loopTo3, (byte[])SBConstants.__Global.LFLFByteArray, 0, SBUtils.__Global.ConstLength(SBConstants.__Global.LFLFByteArray)))
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                        return result;
                    }
                }
                else if (PollRes == -1)
                {
                    result = false;
                    return result;
                }
            }
        }

        /// <summary>
        /// Completion callback for BeginConnect, run on a pool thread with this socket as
        /// AsyncState. It finishes the connect, then under the socket's monitor sets state 4 or
        /// stores the error, and signals FOpDoneFlag to wake AsyncConnect. All exceptions are
        /// swallowed; one thrown before the signal leaves the event unset.
        /// </summary>
        protected internal void OnSocketConnectCallback(IAsyncResult ar)
        {
            bool ok = false;
            int err = -1;
            TElSocket O = default(TElSocket);
            try
            {
                O = ar.AsyncState as TElSocket;
                if (O == null)
                    return;
                try
                {
                    if (O.FSocket != null)
                    {
                        O.FSocket.EndConnect(ar);
                        ok = true;
                    }
                }
                catch (SocketException E)
                {
                    err = __Global.GetSocketExceptionErrorCode(E);
                }
                // StartAsyncConnect takes the same lock while it chooses between states 4 and 6,
                // so the two cannot interleave their FState updates.
                Monitor.Enter(O);
                try
                {
                    if (ok)
                    {
                        O.FState = 4;
                    }
                    else
                    {
                        O.FLastAsyncError = err;
                    }

                    // Signal
                    FOpDoneFlag.Set();
                }
                finally
                {
                    Monitor.Exit(O);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drains and discards incoming data after a shutdown. It reads up to 8192 bytes at a time
        /// in non-blocking mode until a 0-byte read, an error code other than 10035, or until
        /// Timeout milliseconds have accumulated; 0 means no limit. Code 10035, whether returned or
        /// thrown, costs a 200 ms sleep before the next try.
        /// </summary>
        protected internal void PollRemainingDataForShutdown(int Timeout)
        {
            int PollRes;
            DateTime T1;
            int DataLen;
            byte[] Data = null;
            PollRes = 0;
            DataLen = 8192;
            SBUtils.__Global.SetLength(ref Data, DataLen);
            SetNonBlocking();
            try
            {
                while (PollRes < Timeout || Timeout == 0)
                {
                    T1 = DateTime.Now;
                    try
                    {
                        int ir;
                        ir = InternalReceive(ref Data, DataLen);
                        if (ir == 0)
                            break;
                        if (ir == -1)
                        {
                            int LastNetError = this.LastNetError;
                            if (LastNetError == 10035)
                            {
                                // wait for data within the given timeout
                                Thread.Sleep(200);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (SocketException E)
                    {
                        if (__Global.GetSocketExceptionErrorCode(E) == 10035)
                        {
                            // wait for data within the given timeout
                            Thread.Sleep(200);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception exc)
                    {
                        if (SBUtils.__Global.DefaultExceptionHandler(exc))
                            throw;
                        break;
                    }
                    // Each pass is timed and rounded up, so sleeps count toward Timeout. For
                    // example, a 200 ms sleep adds about 201.
                    PollRes += (int)Math.Round((DateTime.Now - T1).TotalMilliseconds + 0.5);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref Data);
            }
        }

        /// <summary>
        /// Passes the resolver's key request to OnDNSKeyNeeded with this socket as sender. Without
        /// a handler, Key and ReleaseKey stay as the resolver passed them.
        /// </summary>
        protected internal void HandleDNSKeyNeeded(object Sender, string Owner, ushort KeyTag, byte Algorithm, ref SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool ReleaseKey)
        {
            if (FOnDNSKeyNeeded != null)
            {
                FOnDNSKeyNeeded(this, Owner, KeyTag, Algorithm, ref Key, ref ReleaseKey);
            }
        }

        /// <summary>
        /// Passes key validation to OnDNSKeyValidate. Without a handler it throws EElSocketError
        /// 42832, so resolver key validation depends on that event being handled.
        /// </summary>
        protected internal void HandleDNSKeyValidate(object Sender, SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool Valid)
        {
            if (FOnDNSKeyValidate != null)
            {
                FOnDNSKeyValidate(this, Key, ref Valid);
            }
            else
            {
                throw new EElSocketError("DNS key validation handler is not assigned. Please handle the OnDNSKeyValidate event and implement proper key validation code there.", 42832, 0);
            }
        }

        /// <summary>
        /// Re-raises the resolver's result notification as OnDNSResolve, with this socket as
        /// sender.
        /// </summary>
        protected internal void HandleDNSResolve(object Sender, string HostName, SBDNSSECTypes.TElDNSResourceRecordSet Response, int ResolveResult, byte SecurityStatus)
        {
            if (FOnDNSResolve != null)
            {
                FOnDNSResolve(this, HostName, Response, ResolveResult, SecurityStatus);
            }
        }

        /// <summary>
        /// The owned FLocalBinding instance stays in place and takes the new settings through
        /// Assign, so earlier references to it still reach the live binding.
        /// </summary>
        protected internal void SetLocalBinding(TElClientSocketBinding value)
        {
            FLocalBinding.Assign(value);
        }

        /// <summary>
        /// Same pattern for the listen binding used by Bind(false).
        /// </summary>
        protected internal void SetListenBinding(TElClientSocketBinding value)
        {
            FListenBinding.Assign(value);
        }

        /// <summary>
        /// Reverse-resolves BoundAddress only in states 3 and 4, where a bound address has been
        /// recorded. Other states return "".
        /// </summary>
        protected internal string GetLocalHostName()
        {
            string result = "";
            if (State == 3 || State == 4)
            {
                IPHostEntry Hst = Dns.GetHostByAddress(BoundAddress);
                if (Hst != null)
                {
                    result = Hst.HostName;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the flag, then passes it to DoSetUseNagle.
        /// </summary>
        protected internal void IntSetUseNagle(bool Value)
        {
            FUseNagle = Value;
            DoSetUseNagle(Value);
        }

        /// <summary>
        /// Asks for at most the bytes already queued on the socket. For example, DataLen 8192 with
        /// 300 available requests 300, and with nothing available the requested size becomes 0.
        /// </summary>
        protected internal int InternalReceive(ref byte[] Data, int DataLen)
        {
            int result;
            DataLen = (int)SBUtils.__Global.Min((long)FSocket.Available, (long)DataLen);
            result = FSocket.Receive(Data, DataLen, SocketFlags.None);
            return result;
        }

        /// <summary>
        /// Allowed only in states 0, 2 and 3. The trimmed name is stored in Punycode ASCII form,
        /// which GetAddress turns back into Unicode.
        /// </summary>
        protected internal void SetAddress(string Value)
        {
            int checkState = FState;
            if (checkState != 0 && checkState != 2 && checkState != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", FState, "SetAddress"), 96258, 0);
            }
            FRemoteAddress = SBPunycode.__Global.ToASCII(SBStrUtils.__Global.StringTrim(Value));
        }

        protected internal string GetAddress()
        {
            string result;
            result = SBPunycode.__Global.ToUnicode(FRemoteAddress);
            return result;
        }

        /// <summary>
        /// The owned header list is kept and takes the new lines through Assign.
        /// </summary>
        protected internal void SetWebTunnelRequestHeaders(TElStringList Value)
        {
            FWebTunnelRequestHeaders.Assign(Value);
        }

        /// <summary>
        /// Stored in Punycode ASCII form, without the trimming that SetAddress applies.
        /// </summary>
        protected internal void SetWebTunnelAddress(string Value)
        {
            FWebTunnelAddress = SBPunycode.__Global.ToASCII(Value);
        }

        protected internal string GetWebTunnelAddress()
        {
            string result;
            result = SBPunycode.__Global.ToUnicode(FWebTunnelAddress);
            return result;
        }

        /// <summary>
        /// Same state rule as SetAddress: the remote port can change only in states 0, 2 and 3.
        /// </summary>
        protected internal void SetPort(int Value)
        {
            int checkState = FState;
            if (checkState != 0 && checkState != 2 && checkState != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", FState, "SetPort"), 96258, 0);
            }
            FRemotePort = Value;
        }

        /// <summary>
        /// UseSocks and UseWebTunneling exclude each other: setting one to true clears the other
        /// through its property. Clearing does not recurse, because only a true value touches the
        /// other setting.
        /// </summary>
        protected internal void SetUseSocks(bool Value)
        {
            FUseSocks = Value;
            if (Value)
            {
                UseWebTunneling = false;
            }
        }

        protected internal void SetUseWebTunneling(bool Value)
        {
            FUseWebTunneling = Value;
            if (Value)
            {
                UseSocks = false;
            }
        }

        /// <summary>
        /// The type can change only while the state is 0, because Init reads it to choose a stream
        /// or datagram handle. Setting the current value again is allowed in any state.
        /// </summary>
        protected internal void SetSocketType(int Value)
        {
            if (FSktType != Value)
            {
                if (FState != 0)
                {
                    throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State.ToString(), "SetSocketType"), 96258, 0);
                }
                FSktType = Value;
            }
        }

        /// <summary>
        /// The Listen* accessors read and write the owned FListenBinding directly. Bind uses those
        /// values when Outgoing is false.
        /// </summary>
        protected internal int GetListenPort()
        {
            int result;
            result = FListenBinding.Port;
            return result;
        }

        protected internal void SetListenPort(int Value)
        {
            FListenBinding.Port = Value;
        }

        protected internal int GetListenPortRangeFrom()
        {
            int result;
            result = FListenBinding.PortRangeFrom;
            return result;
        }

        protected internal void SetListenPortRangeFrom(int Value)
        {
            FListenBinding.PortRangeFrom = Value;
        }

        protected internal int GetListenPortRangeTo()
        {
            int result;
            result = FListenBinding.PortRangeTo;
            return result;
        }

        protected internal void SetListenPortRangeTo(int Value)
        {
            FListenBinding.PortRangeTo = Value;
        }

        protected internal string GetListenAddress()
        {
            string result;
            result = FListenBinding.LocalIntfAddress;
            return result;
        }

        protected internal void SetListenAddress(string Value)
        {
            FListenBinding.LocalIntfAddress = Value;
        }

        /// <summary>
        /// Behind SOCKS or a web tunnel the connected peer is the proxy, so "" is returned.
        /// Otherwise the result is the peer IP of the connected handle, which must exist.
        /// </summary>
        protected internal string GetRemoteAddress()
        {
            string result;
            if (FUseSocks || FUseWebTunneling)
            {
                result = "";
                return result;
            }
            result = ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
            return result;
        }

        /// <summary>
        /// The owned resolver settings object is kept, so the event handlers wired in the
        /// constructor stay attached.
        /// </summary>
        protected internal void SetDNS(TElDNSSettings ASettings)
        {
            FDNS.Assign(ASettings);
        }

        /// <summary>
        /// Sets the defaults: no socket, state 0, stream type, a 16384-byte read-ahead buffer, the
        /// SOCKS5 path, bandwidth policy 1, tuning between 8192 and 524288 bytes with step 0.15,
        /// and a default user-agent line in the tunnel headers.
        /// </summary>
        public TElSocket(Component Owner)
            : base()
        {
            __Global.SupportsIPv6Initialize();
            FSocket = null;
            FUseIPv6 = false;
            FUsingIPv6 = false;
            FSktType = 0;
            FState = 0;
            SBUtils.__Global.SetLength(ref FBuffer, 16384);
            FSocksVersion = 1;
            FProxyResult = 0;
            FShuttingDown = false;
            FLocalBinding = new TElClientSocketBinding();
            FListenBinding = new TElClientSocketBinding();
            LastNetError = 0;
            FDNS = new TElDNSSettings();
            // Resolver events are routed to this socket's handlers, which re-raise them with this
            // socket as sender.
            FDNS.OnKeyNeeded += HandleDNSKeyNeeded;
            FDNS.OnKeyValidate += HandleDNSKeyValidate;
            FDNS.OnResolve += HandleDNSResolve;
            FBandwidthPolicy = 1;
            FWebTunnelRequestHeaders = new TElStringList();
            FWebTunnelRequestHeaders.Add("User-agent: SecureBlackbox");
            FWebTunnelResponseHeaders = new TElStringList();
            FWebTunnelResponseBody = "";
            FWebTunnelResponseBodyLen = 0;
            FMinBufferSize = 8192;
            FMaxBufferSize = 524288;
            FBuffersAdjustStep = 0.15;
            FAutoRecvBufferSize = 0;
            FAutoSendBufferSize = 0;
            FRecvBufferSize = 0;
            FSendBufferSize = 0;
        }

        public TElSocket()
            : this(null)
        {
        }

        /// <summary>
        /// Closes gracefully through Close(false), which drains for up to 60000 ms. It then frees
        /// the owned bindings, resolver settings and header lists and releases the read-ahead
        /// buffer before the base teardown. FreeAndNil takes an object reference, so each field
        /// passes through TempObj and is assigned back.
        /// </summary>
        public override void Destroy()
        {
            Close(false);
            object TempObj = FLocalBinding;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FLocalBinding = (TElClientSocketBinding)TempObj;
            TempObj = FListenBinding;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FListenBinding = (TElClientSocketBinding)TempObj;
            TempObj = FDNS;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FDNS = (TElDNSSettings)TempObj;
            TempObj = FWebTunnelRequestHeaders;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FWebTunnelRequestHeaders = (TElStringList)TempObj;
            TempObj = FWebTunnelResponseHeaders;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FWebTunnelResponseHeaders = (TElStringList)TempObj;
            SBUtils.__Global.ReleaseArray(ref FBuffer);
            base.Destroy();
        }

        public void ShutdownSocket()
        {
            ShutdownSocket(TElShutdownDirection.sdSendAndReceive);
        }

        /// <summary>
        /// Maps the direction to SocketShutdown, with Both for any value other than send or
        /// receive. The shutdown runs once; later calls do nothing until a graceful Close resets
        /// FShuttingDown. Without a socket the call does nothing.
        /// </summary>
        public void ShutdownSocket(TElShutdownDirection Direction)
        {
            if (FSocket != null && !FShuttingDown)
            {
                FShuttingDown = true;
                try
                {
                    SocketShutdown T_Direction;
                    if (Direction == TElShutdownDirection.sdReceive)
                        T_Direction = SocketShutdown.Receive;
                    else if (Direction == TElShutdownDirection.sdSend)
                        T_Direction = SocketShutdown.Send;
                    else
                        T_Direction = SocketShutdown.Both;
                    FSocket.Shutdown(T_Direction);
                }
                catch (Exception exc)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(exc))
                        throw;
                }
            }
        }

        /// <summary>
        /// Uses a 60000 ms drain limit.
        /// </summary>
        public void Close(bool Forced)
        {
            Close(Forced, 60000);
        }

        /// <summary>
        /// Shuts down both directions rather than only sending.
        /// </summary>
        public void Close(bool Forced, int Timeout)
        {
            Close(Forced, Timeout, false);
        }

        /// <summary>
        /// Forced skips shutdown and draining. Otherwise it shuts down sending only (Gradually) or
        /// both directions, and drains incoming data for up to Timeout ms. The handle is then
        /// closed, leaving state 0 and FUsingIPv6 false. LastNetError is reset in every case.
        /// </summary>
        public void Close(bool Forced, int Timeout, bool Gradually)
        {
            Socket S;
            if (FSocket != null)
            {
                FBufStart = 0;
                FBufLen = 0;
                if (!Forced)
                {
                    if (Gradually)
                        ShutdownSocket(TElShutdownDirection.sdSend);
                    else
                        ShutdownSocket(TElShutdownDirection.sdSendAndReceive);

                    try
                    {
                        PollRemainingDataForShutdown(Timeout);
                    }
                    catch (Exception exc)
                    {
                        if (SBUtils.__Global.DefaultExceptionHandler(exc))
                            throw;
                    }
                    FShuttingDown = false;

                }
                S = FSocket;
                FSocket = null;
                S.Close();
                FUsingIPv6 = false;
                FState = 0;
            }
            else if (FState == 1)
            {
                // State 1 without a handle only records CloseRequest and resets the state.
                CloseRequest = true;
                FState = 0;
            }
            LastNetError = 0;
        }

        /// <summary>
        /// Starts a non-blocking connect and returns without waiting. The result is 0 with state 6
        /// while the callback is pending, 0 with state 4 if the callback already finished, or an
        /// error code. It resolves the target, creates a socket whose family matches if none
        /// exists, and binds first when a local interface is configured. AsyncConnectEx then polls
        /// for the outcome.
        /// </summary>
        public int StartAsyncConnect()
        {
            if (State != 0 && State != 2 && State != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "StartAsyncConnect"), 96258, 0);
            }
            IPAddress IP;
            int res;
            // An existing handle fixes the family. Otherwise FUseIPv6 applies only when the OS
            // supports IPv6; for example, FUseIPv6 true on a system without IPv6 gives false.
            bool UseIPv6 = (FSocket != null) ? FUsingIPv6 : ((__Global.OSSupportsIPv6 == true) ? FUseIPv6 : (bool?)false).GetValueOrDefault();
            IP = FDNS.ResolveHostName(FRemoteAddress, UseIPv6);
            if (IP == null)
            {
                throw new EElSocketError("Invalid address", 96260, 0);
            }
            // An IPv4 answer makes a new socket IPv4. With an existing IPv6 handle the call throws
            // 96262.
            if (IP.AddressFamily == AddressFamily.InterNetwork)
            {
                if (!FUsingIPv6)
                    UseIPv6 = false;
                else
                    throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", 96262, 0);
            }
            if (FSocket == null)
            {
                // SocketType is forced to 0, so Init makes a stream socket.
                SocketType = 0;
                if (Init(UseIPv6) != 0)
                    throw new EElSocketError("Not a socket", 96259, 0);
            }
            res = 0;
            string LocalIntfAddress = FLocalBinding.LocalIntfAddress;
            // Binds only when a local interface address is configured and the socket is not
            // already bound (state 3).
            if ((LocalIntfAddress != null ? LocalIntfAddress.Length : 0) != 0 && FState != 3)
            {
                res = Bind(true, FLocalBinding.ReuseAddress);
            }
            if (res != 0)
            {
                return res;
            }
            if (State != 2 && State != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "StartAsyncConnect"), 96258, 0);
            }
            LastNetError = 0;
            try
            {
                // State 1 marks the call in progress. res and LastNetError are preset to -1 and
                // 10035, so a BeginConnect that returns normally is handled by the 10035 branch
                // below.
                FState = 1;
                res = -1;
                LastNetError = 10035;
                FSocket.BeginConnect(new IPEndPoint(IP, Port), OnSocketConnectCallback, this);
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                res = LastNetError;
                FState = 2;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                res = -1;
                FState = 2;
            }
            if (res != 0)
            {
                // Under the lock shared with the callback: codes other than 10035, 10056 and 10036
                // fail with state 2, and 10056 counts as connected. Otherwise the state becomes 6,
                // unless the callback has already set 4.
                Monitor.Enter(this);
                int err;
                err = LastNetError;
                if (err != 10035 && err != 10056 && err != 10036)
                {
                    FState = 2;
                    res = err;
                }
                else if (err == 10056)
                {
                    FState = 4;
                }
                else
                {
                    if (FState != 4)
                    {
                        FState = 6;
                        res = 0;
                    }
                }
                Monitor.Exit(this);
            }
            else
            {
                FState = 4;
            }
            // A connect that finished during this call is completed here. Any outcome other than
            // pending reports LastNetError.
            if (FState == 4)
            {
                FinishAsyncConnect();
            }
            else if (FState != 6)
            {
                res = LastNetError;
            }
            return res;
        }

        /// <summary>
        /// Blocking connect with timeout. It prepares the socket like StartAsyncConnect, calls
        /// BeginConnect, and waits on FOpDoneFlag for up to Timeout ms, with 0 meaning no limit. It
        /// returns 0 with state 4 and the local endpoint recorded, 10060 when the wait times out,
        /// or the callback's error. SocksConnect and HTTPConnect use it to reach the proxy.
        /// </summary>
        public int AsyncConnect(int Timeout)
        {
            bool SignalReceived;
            IPAddress IP;
            int res;
            FProxyResult = 0;
            if (FState != 0 && FState != 2 && FState != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "AsyncConnect"), 96258, 0);
            }
            bool UseIPv6 = (FSocket != null) ? FUsingIPv6 : ((__Global.OSSupportsIPv6 == true) ? FUseIPv6 : (bool?)false).GetValueOrDefault();
            // The address is trimmed before resolving.
            IP = FDNS.ResolveHostName(FRemoteAddress.Trim(), UseIPv6);
            if (IP == null)
            {
                throw new EElSocketError("Invalid address", 96260, 0);
            }
            if (IP.AddressFamily == AddressFamily.InterNetwork)
            {
                if (!FUsingIPv6)
                    UseIPv6 = false;
                else
                    throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", 96262, 0);
            }
            if (FSocket == null)
            {
                SocketType = 0;
                if (Init(UseIPv6) != 0)
                    throw new EElSocketError("Not a socket", 96259, 0);
            }
            string LocalIntfAddress = FLocalBinding.LocalIntfAddress;
            if ((LocalIntfAddress != null ? LocalIntfAddress.Length : 0) != 0 && FState != 3)
            {
                res = Bind(true, FLocalBinding.ReuseAddress);
            }
            else
            {
                res = 0;
            }
            if (res != 0)
            {
                return res;
            }
            try
            {
                // Clearing the slot first keeps a code from an earlier attempt from being
                // reported.
                FLastAsyncError = 0;
                FSocket.BeginConnect(new IPEndPoint(IP, Port), OnSocketConnectCallback, this);
                if (Timeout == 0)
                    SignalReceived = FOpDoneFlag.WaitOne();
                else
                    SignalReceived = FOpDoneFlag.WaitOne(Timeout, false);
                // Resetting right after waking makes the next connect wait for its own signal.
                // Without a signal, a SocketException carrying 10060 goes to the handler below and
                // becomes the result.
                FOpDoneFlag.Reset();
                if (!SignalReceived)
                {
                    throw new SocketException(10060);
                }
                // State 4 comes from the callback. Otherwise the error the callback stored becomes
                // the result.
                if (FState == 4)
                {
                    FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
                    FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
                    LastNetError = 0;
                    res = 0;
                }
                else
                {
                    LastNetError = FLastAsyncError;
                    res = LastNetError;
                }
            }
            catch (SocketException E)
            {
                LastNetError = E.ErrorCode;
                res = E.ErrorCode;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                res = -1;
            }
            if (0 == res)
            {
                FState = 4;
            }
            if (FState == 4)
            {
                DoAfterConnect();
            }

            return res;
        }

        public static void FinalizeWinSock()
        {
        }

        public static void InitializeWinSock()
        {
        }

        /// <summary>
        /// Resolves through FDNS and returns the address as text. A null answer makes ToString
        /// throw NullReferenceException.
        /// </summary>
        public string IPFromHost(string Host, bool UseIPv6)
        {
            string result = "";
            IPAddress tmpres = FDNS.ResolveHostName(Host, UseIPv6);
            result = tmpres.ToString();
            return result;
        }

        /// <summary>
        /// Reads up to DataLen bytes into Data, sets Received, and returns 0 or a socket error
        /// code. It requires state 4. Buffered bytes are served first without touching the socket.
        /// Otherwise the bandwidth window caps the request. A request that fits FBuffer is read
        /// into FBuffer and copied out by a recursive call; a larger one reads straight into Data,
        /// limited to what the socket already holds.
        /// </summary>
        public int Receive(ref byte[] Data, int DataLen, ref int Received)
        {
            int result;
            int effSize, effTime, ec;
            int C;
            uint StartTime, FinTime;
            if (State != 4)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Receive"), 96258, 0);
            }
            // Tuning check once more than 1000 ms of receive time has accumulated, with C in bytes
            // per ms. If C held or rose since the last check, the size shrinks while above the
            // minimum; otherwise it grows while below the maximum. The step is Clp2 of the rounded
            // size × step; for example, 65536 × 0.15 rounds to 9830 before Clp2. The totals
            // restart only when a size changes.
            if (FAutoAdjustBuffersSize && FTotalRecvTime > 1000)
            {
                C = FTotalRecvSize / FTotalRecvTime;
                if (FLastRecvSpeed > 0)
                {
                    if (C >= FLastRecvSpeed && FAutoRecvBufferSize > FMinBufferSize)
                    {
                        SetSocketRecvBufferSize(FAutoRecvBufferSize - __Global.Clp2((int)Math.Round(FAutoRecvBufferSize * FBuffersAdjustStep)));
                        FTotalRecvSize = 0;
                        FTotalRecvTime = 0;
                    }
                    else if (FAutoRecvBufferSize < FMaxBufferSize)
                    {
                        SetSocketRecvBufferSize(FAutoRecvBufferSize + __Global.Clp2((int)Math.Round(FAutoRecvBufferSize * FBuffersAdjustStep)));
                        FTotalRecvSize = 0;
                        FTotalRecvTime = 0;
                    }
                }
                FLastRecvSpeed = C;
                // Sets the timing reference if no receive has been timed yet.
                if (FLastRecvTime == 0)
                    FLastRecvTime = (int)SBUtils.__Global.GetTickCount();
            }
            // Serves from read-ahead. For example, 100 buffered bytes and DataLen 40 return 40 and
            // advance FBufStart by 40. When all remaining bytes fit, both indexes return to 0.
            if (FBufLen > FBufStart)
            {
                if (FBufLen - FBufStart > DataLen)
                    Received = DataLen;
                else
                    Received = FBufLen - FBufStart;
                SBUtils.__Global.SBMove(FBuffer, FBufStart, Data, 0, Received);
                if (Received < FBufLen - FBufStart)
                {
                    FBufStart = FBufStart + Received;
                }
                else
                {
                    FBufStart = 0;
                    FBufLen = 0;
                }
                result = 0;
            }
            else
            {
                if (FIncomingSpeedLimit > 0)
                {
                    // ok, let's wait for data in proper ammount
                    if (FBandwidthPolicy == 1)
                    {
                        // Policy 1 caps each second. Once 1000 ms have passed since the window
                        // started, a new window allows min(DataLen, limit). Otherwise the quota
                        // left is used; for example, limit 10000 with 8000 taken and DataLen 4096
                        // gives 2000. An empty quota sleeps 100 ms and checks again, so the call
                        // can block until the window ends.
                        effSize = 0;
                        StartTime = SBUtils.__Global.GetTickCount();
                        while (true)
                        {
                            if (SBUtils.__Global.TickDiff(FblLastRecvTime, StartTime) >= 1000)
                            {
                                FblLastRecvSize = 0;
                                effSize = (int)SBUtils.__Global.Min((long)DataLen, (long)FIncomingSpeedLimit);
                                FblLastRecvTime = StartTime;
                                break;

                            }
                            effSize = (int)SBUtils.__Global.Min((long)DataLen, (long)(FIncomingSpeedLimit - FblLastRecvSize));
                            if (effSize <= 0)
                            {
                                Thread.Sleep(100);
                                StartTime = SBUtils.__Global.GetTickCount();
                            }
                            else
                            {
                                break;

                            }
                        }
                    }
                    else
                    {
                        // Other policy values do not throttle.
                        effSize = DataLen;
                    }
                }
                else
                {
                    effSize = DataLen;
                }
                try
                {
                    // A request larger than the read-ahead buffer bypasses it and reads into Data,
                    // never asking for more than Available.
                    if (effSize > (FBuffer != null ? FBuffer.Length : 0))
                    {
                        effSize = (int)SBUtils.__Global.Min((long)FSocket.Available, (long)effSize);
                        ec = InternalReceive(ref Data, effSize);
                        FblLastRecvSize = FblLastRecvSize + ec;
                    }
                    else
                    {
                        // Without a speed limit the whole buffer is requested, so later calls can
                        // be served from it. With a limit, only effSize bytes are read.
                        if (FIncomingSpeedLimit == 0)
                        {
                            effSize = FBuffer != null ? FBuffer.Length : 0;
                        }
                        ec = InternalReceive(ref FBuffer, effSize);
                        FblLastRecvSize = FblLastRecvSize + ec;
                        // The buffer now holds ec bytes from index 0, since FBufStart is 0
                        // whenever the buffer is empty. The recursive call copies out up to
                        // DataLen of them. The return that follows skips the timing update below,
                        // so this read is timed once, by the nested call.
                        FBufLen = ec;
                        if (FBufLen > 0)
                        {
                            Receive(ref Data, DataLen, ref Received);
                        }
                        else
                        {
                            Received = 0;
                        }
                        return 0;
                    }
                }
                catch (SocketException E)
                {
                    Received = 0;
                    LastNetError = __Global.GetSocketExceptionErrorCode(E);
                    ec = -1;
                }
                catch (Exception exc)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(exc))
                        throw;
                    Received = 0;
                    ec = -1;
                }
                // -1 marks a caught exception. The recorded LastNetError becomes the result.
                if (ec == -1)
                {
                    Received = 0;
                    result = LastNetError;
                }
                else
                {
                    Received = ec;
                    result = 0;
                }
            }

            // Adds this call's duration and size to the totals used by the tuning check. Because
            // effTime is measured from the previous timed receive, time spent between calls counts
            // too.
            if (FAutoAdjustBuffersSize && result == 0)
            {
                FinTime = SBUtils.__Global.GetTickCount();
                effTime = (int)SBUtils.__Global.TickDiff((uint)FLastRecvTime, FinTime);
                FLastRecvTime = (int)FinTime;
                FTotalRecvTime = FTotalRecvTime + effTime;
                FTotalRecvSize = FTotalRecvSize + Received;
            }
            return result;
        }

        /// <summary>
        /// Sends up to Len bytes from Data[Start..] with a single Socket.Send and reports the count
        /// in Sent. It returns 0 or an error code and requires state 4. The bandwidth window and
        /// the buffer tuning work as in Receive, but here the window is applied before the tuning
        /// check. SocksWrite loops over this call until all bytes are sent.
        /// </summary>
        public int Send(byte[] Data, int Start, int Len, ref int Sent)
        {
            int result;
            uint StartTime;
            int C, Effsize, effTime, SL, TL;
            if (State != 4)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Send"), 96258, 0);
            }
            SL = Len;
            if (FOutgoingSpeedLimit > 0)
            {
                if (FBandwidthPolicy == 1)
                {
                    Effsize = 0;
                    StartTime = SBUtils.__Global.GetTickCount();
                    while (true)
                    {
                        // New window once 1000 ms have passed. For example, limit 4096 with 4096
                        // already sent in this window sleeps in 100 ms steps until the window
                        // expires, then allows up to 4096 bytes.
                        if (SBUtils.__Global.TickDiff(FblLastSentTime, StartTime) >= 1000)
                        {
                            FblLastSentSize = 0;
                            Effsize = (int)SBUtils.__Global.Min((long)SL, (long)FOutgoingSpeedLimit);
                            FblLastSentTime = StartTime;
                            break;
                        }
                        Effsize = (int)SBUtils.__Global.Min((long)SL, (long)(FOutgoingSpeedLimit - FblLastSentSize));
                        if (Effsize <= 0)
                        {
                            Thread.Sleep(100);
                            StartTime = SBUtils.__Global.GetTickCount();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    Effsize = SL;
                }
            }
            else
            {
                Effsize = SL;
            }
            if (FAutoAdjustBuffersSize && FTotalSentTime > 1000)
            {
                C = FTotalSentSize / FTotalSentTime;
                if (FLastSendSpeed > 0)
                {
                    if (C >= FLastSendSpeed && FAutoSendBufferSize > FMinBufferSize)
                    {
                        SetSocketSendBufferSize(FAutoSendBufferSize - __Global.Clp2((int)Math.Round(FAutoSendBufferSize * FBuffersAdjustStep)));
                        FTotalSentSize = 0;
                        FTotalSentTime = 0;
                    }
                    else if (FAutoSendBufferSize < FMaxBufferSize)
                    {
                        SetSocketSendBufferSize(FAutoSendBufferSize + __Global.Clp2((int)Math.Round(FAutoSendBufferSize * FBuffersAdjustStep)));
                        FTotalSentSize = 0;
                        FTotalSentTime = 0;
                    }
                }
                FLastSendSpeed = C;
                if (FLastSentTime == 0)
                    FLastSentTime = (int)SBUtils.__Global.GetTickCount();
            }
            try
            {
                TL = FSocket.Send(Data, Start, Effsize, SocketFlags.None);
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                TL = -1;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                TL = -1;
            }
            if (TL == -1)
            {
                Sent = 0;
                result = LastNetError;
            }
            else
            {
                Sent = TL;
                // Only bytes actually sent count against the current window.
                FblLastSentSize += Sent;
                result = 0;
            }
            // Same timing bookkeeping as in Receive, fed by the bytes sent.
            if (FAutoAdjustBuffersSize && result == 0)
            {
                StartTime = SBUtils.__Global.GetTickCount();
                effTime = (int)SBUtils.__Global.TickDiff((uint)FLastSentTime, StartTime);
                FLastSentTime = (int)StartTime;
                FTotalSentTime = FTotalSentTime + effTime;
                FTotalSentSize = FTotalSentSize + Sent;
            }
            return result;
        }

        /// <summary>
        /// A connected socket reads through Receive and reports the configured remote address and
        /// port. A bound socket (state 3) receives one datagram and reports its sender, starting
        /// from the any-address of the socket's own family. Other states throw 96258.
        /// </summary>
        public int ReceiveFrom(ref byte[] Data, int DataLen, ref int Received, ref string RemoteAddress, ref ushort RemotePort)
        {
            int result;
            IPEndPoint RemoteEndPoint;
            EndPoint _RemoteEndPoint;
            if (State == 4)
            {
                result = Receive(ref Data, DataLen, ref Received);
                RemoteAddress = FRemoteAddress;
                RemotePort = (ushort)FRemotePort;
            }
            else if (State == 3)
            {
                if (FSocket.AddressFamily == AddressFamily.InterNetworkV6)
                    RemoteEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
                else
                    RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                _RemoteEndPoint = RemoteEndPoint;
                try
                {
                    Received = FSocket.ReceiveFrom(Data, DataLen, SocketFlags.None, ref _RemoteEndPoint);
                    RemoteEndPoint = (IPEndPoint)_RemoteEndPoint;
                    RemotePort = (ushort)RemoteEndPoint.Port;
                    RemoteAddress = RemoteEndPoint.Address.ToString();
                    result = 0;
                }
                catch (SocketException E)
                {
                    Received = 0;
                    LastNetError = __Global.GetSocketExceptionErrorCode(E);
                    result = LastNetError;
                }
            }
            else
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "ReceiveFrom"), 96258, 0);
            }
            return result;
        }

        /// <summary>
        /// Sends a datagram to RemoteAddress:RemotePort, or delegates to Send when connected. From
        /// state 0 or 2 it binds to the configured local interface if one is set. It creates the
        /// socket from state 0 with a family matching the resolved address, and rejects a family
        /// mismatch on an existing handle with 96262. After sending from state 2, the local
        /// endpoint the OS picked is recorded.
        /// </summary>
        public int SendTo(byte[] Data, int Start, int Len, ref int Sent, string RemoteAddress, ushort RemotePort)
        {
            int result;
            IPEndPoint RemoteEndPoint;
            IPAddress IP;
            string Tmp_RemoteAddress;
            if (State == 4)
            {
                result = Send(Data, Start, Len, ref Sent);
                return result;
            }
            if (State != 2 && State != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State.ToString(), "SendTo"), 96258, 0);
            }
            if (FLocalBinding.LocalIntfAddress?.Length > 0)
            {
                Tmp_RemoteAddress = FRemoteAddress;
                try
                {
                    result = Bind(true);
                    if (result != 0)
                    {
                        Sent = 0;
                        result = LastNetError;
                        return result;
                    }
                }
                finally
                {
                    FRemoteAddress = Tmp_RemoteAddress;
                }
            }
            if (State == 0)
            {
                // A new socket is IPv6 only when the answer is IPv6, the OS supports IPv6 and
                // FUseIPv6 is set. Every other case gives IPv4.
                IP = FDNS.ResolveHostName(RemoteAddress, (__Global.OSSupportsIPv6 == true) ? FUseIPv6 : false);
                if (IP == null)
                {
                    throw new EElSocketError("Invalid address", 96260, 0);
                }
                if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (Init((__Global.OSSupportsIPv6 == true) ? FUseIPv6 : false) != 0)
                        throw new EElSocketError("Not a socket", 96259, 0);
                }
                else if (Init(false) != 0)
                    throw new EElSocketError("Not a socket", 96259, 0);
            }
            else
            {
                IP = __Global.ResolveHostName(RemoteAddress, FUsingIPv6);
                if (IP == null)
                {
                    throw new EElSocketError("Invalid address", 96260, 0);
                }
                if (FUsingIPv6 && IP.AddressFamily == AddressFamily.InterNetwork || !FUsingIPv6 && IP.AddressFamily == AddressFamily.InterNetworkV6)
                    throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", 96262, 0);
            }
            RemoteEndPoint = new IPEndPoint(IP, RemotePort);
            try
            {
                Sent = FSocket.SendTo(Data, Start, Len, SocketFlags.None, RemoteEndPoint);
                // State 2 means the handle was not bound explicitly, so the OS-chosen endpoint is
                // captured after the first send.
                if (FState == 2 && FSocket.LocalEndPoint != null)
                {
                    FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
                    FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
                    if (((IPEndPoint)FSocket.LocalEndPoint).Address.AddressFamily == AddressFamily.InterNetworkV6)
                        FUsingIPv6 = true;
                }
                result = 0;
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                result = LastNetError;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Copies tuning, fixed buffer sizes and the Nagle flag from a settings object through the
        /// properties.
        /// </summary>
        public void ApplySettings(TElSocketSettings Settings)
        {
            AutoAdjustBuffersSize = Settings.AutoAdjustBuffersSize;
            MinBufferSize = Settings.MinBufferSize;
            MaxBufferSize = Settings.MaxBufferSize;
            BuffersAdjustStep = Settings.BuffersAdjustStep;
            RecvBufferSize = Settings.RecvBufferSize;
            SendBufferSize = Settings.SendBufferSize;
            UseNagle = Settings.UseNagle;
        }

        /// <summary>
        /// Chooses the route: SOCKS, web tunnel or direct AsyncConnect. Each takes Timeout in
        /// milliseconds and returns 0 or an error code. A failed tunnel attempt that produced a
        /// Digest header in offs is retried once with that header.
        /// </summary>
        public int Connect(int Timeout)
        {
            int result;
            string offs = "";
            FProxyResult = 0;
            if (FUseSocks)
            {
                result = SocksConnect(Timeout);
            }
            else if (FUseWebTunneling)
            {
                offs = "";
                result = HTTPConnect(Timeout, ref offs);
                if (result != 0 && (offs?.Length > 0))
                    result = HTTPConnect(Timeout, ref offs);
            }
            else
            {
                result = AsyncConnect(Timeout);
            }

            return result;
        }

        /// <summary>
        /// Returns true at once when read-ahead bytes are buffered. Otherwise it polls for
        /// readability for WaitTime ms, converted to µs; -1 waits indefinitely. With WaitTime 0 it
        /// first returns false if the current receive window's quota is used up. Stream sockets
        /// must be connected.
        /// </summary>
        public bool CanReceive(int WaitTime = 0)
        {
            bool result;
            uint StartTime;
            if (FBufLen > FBufStart)
            {
                result = true;
                return result;
            }

            if (State != 4 && FSktType == 0)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "CanReceive"), 96258, 0);
            }

            if (FIncomingSpeedLimit > 0)
            {
                StartTime = SBUtils.__Global.GetTickCount();
                if (FBandwidthPolicy == 1 && WaitTime == 0 && SBUtils.__Global.TickDiff(FblLastRecvTime, StartTime) < 1000 && FblLastRecvSize >= FIncomingSpeedLimit)
                {
                    result = false;
                    return result;
                }
            }
            try
            {
                if (WaitTime != -1)
                    WaitTime *= 1000;
                result = FSocket.Poll(WaitTime, SelectMode.SelectRead);
            }
            catch (SocketException E)
            {
                LastNetError = E.ErrorCode;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Polls for writability for WaitTime ms, converted to µs. With WaitTime 0 it first returns
        /// false if the send quota of the current window is used up. A poll failure is recorded in
        /// LastNetError and reported as true.
        /// </summary>
        public bool CanSend(int WaitTime = 0)
        {
            bool result;
            uint StartTime;
            if (State != 4 && FSktType == 0)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "CanSend"), 96258, 0);
            }
            if (FOutgoingSpeedLimit > 0)
            {
                StartTime = SBUtils.__Global.GetTickCount();
                if (FBandwidthPolicy == 1 && WaitTime == 0 && SBUtils.__Global.TickDiff(FblLastSentTime, StartTime) < 1000 && FblLastSentSize >= FOutgoingSpeedLimit)
                {
                    result = false;
                    return result;
                }
            }
            try
            {
                if (WaitTime != -1)
                    WaitTime *= 1000;
                result = FSocket.Poll(WaitTime, SelectMode.SelectWrite);
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                result = true;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Polls the listening handle for a pending connection. WaitTime is in ms as in CanReceive,
        /// and -1 waits indefinitely.
        /// </summary>
        public bool CanAccept(int WaitTime = 0)
        {
            bool result;
            try
            {
                if (WaitTime != -1)
                    WaitTime *= 1000;
                result = FSocket.Poll(WaitTime, SelectMode.SelectRead);
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                result = false;
            }
            return result;
        }

        public int Bind()
        {
            int result;
            result = Bind(false);
            return result;
        }

        public int Bind(bool Outgoing)
        {
            int result;
            result = Bind(Outgoing, false);
            return result;
        }

        /// <summary>
        /// Binds to the interface and port of the outgoing or the listen binding. An empty
        /// interface means the any-address of the preferred family; a named one is resolved and its
        /// family decides. From state 0 the socket is created first. Success sets state 3 and
        /// records the bound endpoint; a socket error is returned as its code.
        /// </summary>
        public int Bind(bool Outgoing, bool ReuseAddress)
        {
            int result;
            if (FState != 0 && FState != 2)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Bind"), 96258, 0);
            }
            IPAddress LIP, RIP;
            string LocalAddress;
            int Prt;
            bool UseIPv6;
            if (Outgoing)
            {
                LocalAddress = FLocalBinding.LocalIntfAddress;
            }
            else
            {
                LocalAddress = FListenBinding.LocalIntfAddress;
            }
            if ((LocalAddress != null ? LocalAddress.Length : 0) == 0)
            {
                UseIPv6 = (__Global.OSSupportsIPv6 == true) ? FUseIPv6 : false;
                if (UseIPv6)
                {
                    LIP = IPAddress.IPv6Any;
                }
                else
                {
                    LIP = IPAddress.Any;
                }
            }
            else
            {
                try
                {
                    LIP = __Global.ResolveHostName(LocalAddress, FUseIPv6);
                }
                catch (Exception exc)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(exc))
                        throw;
                    throw new EElSocketError("Invalid address", 96260, 0);
                }
                UseIPv6 = LIP.AddressFamily == AddressFamily.InterNetworkV6;
            }
            if (FState == 0)
            {
                // For an outgoing IPv6 setup the target is resolved so the new socket's family
                // matches it. An IPv4 target with no local interface falls back to the IPv4
                // any-address.
                if (Outgoing && UseIPv6)
                {
                    RIP = FDNS.ResolveHostName(FRemoteAddress, true);
                    if (RIP != null)
                    {
                        UseIPv6 = RIP.AddressFamily == AddressFamily.InterNetworkV6;
                        if (!UseIPv6 && (LocalAddress != null ? LocalAddress.Length : 0) == 0)
                        {
                            LIP = IPAddress.Any;
                        }
                    }
                    else
                    {
                        throw new EElSocketError("Invalid address", 96260, 0);
                    }
                }
                if (Init(UseIPv6) != 0)
                    throw new EElSocketError("Not a socket", 96259, 0);
            }
            try
            {
                if (!Outgoing)
                {
                    // Port choice: a nonzero Port is used alone. Port 0 with no range is passed as
                    // 0, which lets the OS pick. Otherwise scanning starts at PortRangeFrom, or at
                    // 1 if that is 0.
                    if (FListenBinding.Port != 0 || FListenBinding.PortRangeFrom == 0 && FListenBinding.PortRangeTo == 0)
                    {
                        Prt = FListenBinding.Port;
                    }
                    else
                    {
                        Prt = (int)SBUtils.__Global.Max((long)FListenBinding.PortRangeFrom, 1L);
                    }
                }
                else if (FLocalBinding.Port != 0 || FLocalBinding.PortRangeFrom == 0 && FLocalBinding.PortRangeTo == 0)
                {
                    Prt = FLocalBinding.Port;
                }
                else
                {
                    Prt = (int)SBUtils.__Global.Max((long)FLocalBinding.PortRangeFrom, 1L);
                }
                // Sets the ReuseAddress socket option to 1 or 0 before binding, following the
                // argument.
                if (ReuseAddress)
                {
                    FSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                }
                else
                {
                    FSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 0);
                }
                result = 0;
                while (true)
                {
                    try
                    {
                        FSocket.Bind(new IPEndPoint(LIP, Prt));
                        break;
                    }
                    catch (SocketException E)
                    {
                        // On an in-use error with a range configured, the next port is tried. For
                        // example, range 5000–5002 tries 5000, 5001 and 5002 and then rethrows.
                        // PortRangeTo 0 or below lets scanning run up to 65535. Any other error is
                        // rethrown to the outer handler.
                        if (__Global.GetSocketExceptionErrorCode(E) == 10048)
                        {
                            if (!Outgoing)
                            {
                                if (FListenBinding.Port != 0 || FListenBinding.PortRangeFrom == 0 && FListenBinding.PortRangeTo == 0)
                                {
                                    throw;
                                }
                                Prt = Prt + 1;
                                if (FListenBinding.PortRangeTo <= 0 && Prt > 65535 || FListenBinding.PortRangeTo > 0 && Prt > FListenBinding.PortRangeTo)
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                if (FLocalBinding.Port != 0 || FLocalBinding.PortRangeFrom == 0 && FLocalBinding.PortRangeTo == 0)
                                {
                                    throw;
                                }
                                Prt = Prt + 1;
                                if (FLocalBinding.PortRangeTo <= 0 && Prt > 65535 || FLocalBinding.PortRangeTo > 0 && Prt > FLocalBinding.PortRangeTo)
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
                FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
                result = 0;
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                result = LastNetError;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                result = -1;
            }
            if (result == 0)
            {
                FState = 3;
            }
            return result;
        }

        /// <summary>
        /// Requires state 3, calls Listen with the largest backlog value, and moves to state 5.
        /// </summary>
        public int Listen()
        {
            if (State != 3)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Listen"), 96258, 0);
            }
            try
            {
                FSocket.Listen(int.MaxValue);
                FState = 5;
                return 0;
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                return LastNetError;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                return -1;
            }
        }

        /// <summary>
        /// Waits in a blocking Accept, then closes the listening handle and keeps the accepted
        /// connection in this object. The result is state 4 with both endpoints recorded.
        /// </summary>
        public int Accept(int Timeout)
        {
            int result;
            Socket S;
            if (State != 5)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Accept"), 96258, 0);
            }
            try
            {
                S = FSocket.Accept();
                if (S == null)
                    throw new Exception("");
                FSocket.Close();
                FSocket = S;
                FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
                FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
                FRemoteAddress = ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
                FRemotePort = ((IPEndPoint)FSocket.RemoteEndPoint).Port;
                result = 0;
            }
            catch (SocketException E)
            {
                LastNetError = __Global.GetSocketExceptionErrorCode(E);
                result = LastNetError;
            }
            catch (Exception exc)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(exc))
                    throw;
                LastNetError = -1;
                result = -1;
            }
            if (result == 0)
            {
                FState = 4;
            }
            return result;
        }

        /// <summary>
        /// Polls for up to Timeout ms (× 1000 for Poll's microseconds). When a connection is
        /// pending, it wraps the connection in a new TElSocket in state 4 that copies the IPv6
        /// flags, the endpoints and the buffer sizing. Socket stays null if nothing arrived, and
        /// this listener keeps listening.
        /// </summary>
        public void Accept(int Timeout, ref TElSocket Socket)
        {
            Socket S;
            Socket = null;
            if (State != 5)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Accept"), 96258, 0);
            }
            if (FSocket.Poll(Timeout * 1000, SelectMode.SelectRead))
            {
                S = FSocket.Accept();
                if (S == null)
                    throw new Exception("");
                Socket = new TElSocket();
                Socket.FState = 4;
                Socket.FSocket = S;
                Socket.FUseIPv6 = FUseIPv6;
                Socket.FUsingIPv6 = FUsingIPv6;
                Socket.FBoundAddress = ((IPEndPoint)S.LocalEndPoint).Address.ToString();
                Socket.FBoundPort = ((IPEndPoint)S.LocalEndPoint).Port;
                Socket.FRemoteAddress = ((IPEndPoint)S.RemoteEndPoint).Address.ToString();
                Socket.FRemotePort = ((IPEndPoint)S.RemoteEndPoint).Port;
            }
            if (Socket != null)
            {
                if (FSendBufferSize > 0)
                    Socket.SetSocketSendBufferSize(FSendBufferSize);
                else if (FAutoAdjustBuffersSize)
                    Socket.SetSocketSendBufferSize(FMaxBufferSize);
                if (FRecvBufferSize > 0)
                    Socket.SetSocketRecvBufferSize(FRecvBufferSize);
                else if (FAutoAdjustBuffersSize)
                    Socket.SetSocketRecvBufferSize(FMaxBufferSize);
            }
        }

        /// <summary>
        /// Starts a non-blocking connect and waits for it with Socket.Select, while also watching
        /// SecondarySocket, whose readiness is reported through SecEvent. It returns 0 once the
        /// callback set state 4, LastNetError after closing when the socket lands in the error set,
        /// -1 when the event asks to abort, and 10060 when the state is not 4 after the loop.
        /// </summary>
        public int AsyncConnectEx(int Timeout, TElSocket SecondarySocket, bool SecSend, bool SecRecv, TElSocketSecondaryEvent SecEvent)
        {
            int result;
            bool Abort;
            int NetError, PollRes, ErrorCode;
            ArrayList Set1, Set2, Set3;
            int TimeElapsed;
            DateTime StartTime;
            if (!SBStrUtils.__Global.StringIsEmpty(FLocalBinding.LocalIntfAddress) && FState != 3)
            {
                result = Bind(true, FLocalBinding.ReuseAddress);
            }
            else
            {
                result = 0;
            }
            if (result != 0)
            {
                return result;
            }
            StartAsyncConnect();
            Set2 = new ArrayList();
            Set3 = new ArrayList();
            Set1 = new ArrayList();
            TimeElapsed = 0;
            while (State == 6 && (TimeElapsed < Timeout || Timeout == 0))
            {
                Set2.Clear();
                Set3.Clear();
                Set1.Clear();
                // Select trims each list to the sockets that are ready: Set2 for read, Set3 for
                // write, Set1 for error. The primary socket is watched for write and error, and
                // the secondary for error plus write (SecSend) or read (SecRecv). ErrorCode holds
                // the Select timeout in µs, or -1 for no limit.
                Set3.Add(FSocket);
                if (SecSend)
                    Set3.Add(SecondarySocket.FSocket);
                if (SecRecv)
                    Set2.Add(SecondarySocket.FSocket);
                Set1.Add(FSocket);
                Set1.Add(SecondarySocket.FSocket);
                if (Timeout != 0)
                    ErrorCode = (Timeout - TimeElapsed) * 1000;
                else
                    ErrorCode = -1;
                StartTime = DateTime.Now;
                PollRes = -1;
                try
                {
                    Socket.Select(Set2, Set3, Set1, ErrorCode);
                    PollRes = Set2.Count + Set3.Count + Set1.Count;
                }
                catch (SocketException E)
                {
                    LastNetError = __Global.GetSocketExceptionErrorCode(E);
                    PollRes = -1;
                }
                catch (Exception exc)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(exc))
                        throw;
                    PollRes = -1;
                }
                if (PollRes > 0)
                {
                    Abort = false;
                    if (SocketInSet(FSocket, Set1))
                    {
                        result = LastNetError;
                        FState = 2;
                        Close(true);
                        return result;
                    }
                    if (SocketInSet(SecondarySocket.FSocket, Set2) || SocketInSet(SecondarySocket.FSocket, Set3))
                    {
                        // NetError is 0 when the secondary socket is only readable and 2 when it
                        // is writable, whether or not it is also readable.
                        NetError = 0;
                        if (SocketInSet(SecondarySocket.FSocket, Set2))
                            NetError = 0;
                        if (SocketInSet(SecondarySocket.FSocket, Set3))
                        {
                            if (NetError == 0)
                                NetError = 2;
                            else
                                NetError = 1;
                        }
                        Abort = false;
                        if (SecEvent != null)
                            SecEvent(this, SecondarySocket, NetError, ref Abort);
                    }
                    // If the primary socket is writable, the loop starts over. It ends once the
                    // callback has moved the state off 6.
                    if (SocketInSet(FSocket, Set3))
                    {
                        TimeElapsed += (int)Math.Round((DateTime.Now - StartTime).TotalMilliseconds + 0.5);
                        continue;
                    }
                    if (Abort)
                    {
                        FState = 2;
                        Close(true);
                        result = -1;
                        return result;
                    }
                }
                else if (PollRes == -1)
                {
                    FState = 2;
                    result = LastNetError;
                    return result;
                }
                // Adds this pass's rounded-up duration toward Timeout.
                TimeElapsed += (int)Math.Round((DateTime.Now - StartTime).TotalMilliseconds + 0.5);
            }
            // A state other than 4 after the loop, including when StartAsyncConnect failed and the
            // loop never ran, is reported as 10060 with state 2.
            if (State != 4)
            {
                FState = 2;
                LastNetError = 10060;
                result = 10060;
            }
            else
            {
                result = 0;
            }
            if (FState == 4)
            {
                DoAfterConnect();
            }
            return result;
        }

		public string LocalHostName
		{
			get
			{
                string result;
                result = GetLocalHostName();
                return result;
            }
        }

        /// <summary>
        /// Empty when SOCKS or web tunnelling is on. Otherwise reads the live peer endpoint.
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                string result;
                result = GetRemoteAddress();
                return result;
            }
        }

        /// <summary>
        /// HTTP status of the last CONNECT reply, or 0 when no tunnel reply was parsed since the
        /// last reset.
        /// </summary>
        public int ProxyResult
        {
            get
            {
                return FProxyResult;
            }
        }

        /// <summary>
        /// Writes go through SetSocketType, which throws when the type changes outside state 0.
        /// </summary>
        public int SocketType
        {
            get
            {
                return FSktType;
            }
            set
            {
                SetSocketType(value);
            }
        }

        public int State
        {
            get
            {
                return FState;
            }
        }

        public bool UsingIPv6
        {
            get
            {
                return FUsingIPv6;
            }
        }

        public int BoundPort
        {
            get
            {
                return FBoundPort;
            }
        }

        public string BoundAddress
        {
            get
            {
                return FBoundAddress;
            }
        }

        public Socket NativeSocket
        {
            get
            {
                return FSocket;
            }
        }

        /// <summary>
        /// Reads return the Unicode form of the stored ASCII target. Writes are checked against the
        /// state and converted to Punycode.
        /// </summary>
        public string Address
        {
            get
            {
                string result;
                result = GetAddress();
                return result;
            }
            set
            {
                SetAddress(value);
            }
        }

        /// <summary>
        /// Writes are checked like Address writes, allowed only in states 0, 2 and 3.
        /// </summary>
        public int Port
        {
            get
            {
                return FRemotePort;
            }
            set
            {
                SetPort(value);
            }
        }

        public int ListenPort
        {
            get
            {
                int result;
                result = GetListenPort();
                return result;
            }
            set
            {
                SetListenPort(value);
            }
        }

        public int ListenPortRangeFrom
        {
            get
            {
                int result;
                result = GetListenPortRangeFrom();
                return result;
            }
            set
            {
                SetListenPortRangeFrom(value);
            }
        }

        public int ListenPortRangeTo
        {
            get
            {
                int result;
                result = GetListenPortRangeTo();
                return result;
            }
            set
            {
                SetListenPortRangeTo(value);
            }
        }

        public string ListenAddress
        {
            get
            {
                string result;
                result = GetListenAddress();
                return result;
            }
            set
            {
                SetListenAddress(value);
            }
        }

        /// <summary>
        /// Writes copy into the owned binding through SetListenBinding.
        /// </summary>
        public TElClientSocketBinding ListenBinding
        {
            get
            {
                return FListenBinding;
            }
            set
            {
                SetListenBinding(value);
            }
        }

        public TElClientSocketBinding OutgoingLocalBinding
        {
            get
            {
                return FLocalBinding;
            }
            set
            {
                SetLocalBinding(value);
            }
        }

        /// <summary>
        /// Bytes per one-second window that Receive may read. 0 turns throttling off.
        /// </summary>
        public int IncomingSpeedLimit
        {
            get
            {
                return FIncomingSpeedLimit;
            }
            set
            {
                FIncomingSpeedLimit = value;
            }
        }

        /// <summary>
        /// Bytes per one-second window that Send may write. 0 turns throttling off.
        /// </summary>
        public int OutgoingSpeedLimit
        {
            get
            {
                return FOutgoingSpeedLimit;
            }
            set
            {
                FOutgoingSpeedLimit = value;
            }
        }

        public int SocksAuthentication
        {
            get
            {
                return FSocksAuthentication;
            }
            set
            {
                FSocksAuthentication = value;
            }
        }

        public string SocksPassword
        {
            get
            {
                return FSocksPassword;
            }
            set
            {
                FSocksPassword = value;
            }
        }

        public int SocksPort
        {
            get
            {
                return FSocksPort;
            }
            set
            {
                FSocksPort = value;
            }
        }

        public bool SocksResolveAddress
        {
            get
            {
                return FSocksResolveAddress;
            }
            set
            {
                FSocksResolveAddress = value;
            }
        }

        public string SocksServer
        {
            get
            {
                return FSocksServer;
            }
            set
            {
                FSocksServer = value;
            }
        }

        public bool SocksUseIPv6
        {
            get
            {
                return FSocksUseIPv6;
            }
            set
            {
                FSocksUseIPv6 = value;
            }
        }

        public string SocksUserCode
        {
            get
            {
                return FSocksUserCode;
            }
            set
            {
                FSocksUserCode = value;
            }
        }

        public int SocksVersion
        {
            get
            {
                return FSocksVersion;
            }
            set
            {
                FSocksVersion = value;
            }
        }

        /// <summary>
        /// Writes go through SetUseSocks, which turns off web tunnelling when set to true.
        /// </summary>
        public bool UseSocks
        {
            get
            {
                return FUseSocks;
            }
            set
            {
                SetUseSocks(value);
            }
        }

        public bool UseIPv6
        {
            get
            {
                return FUseIPv6;
            }
            set
            {
                FUseIPv6 = value;
            }
        }

        public bool UseNagle
        {
            get
            {
                return FUseNagle;
            }
            set
            {
                FUseNagle = value;
            }
        }

        /// <summary>
        /// Writes go through SetUseWebTunneling, which turns off SOCKS when set to true.
        /// </summary>
        public bool UseWebTunneling
        {
            get
            {
                return FUseWebTunneling;
            }
            set
            {
                SetUseWebTunneling(value);
            }
        }

        /// <summary>
        /// Reads convert the stored ASCII host back to Unicode.
        /// </summary>
        public string WebTunnelAddress
        {
            get
            {
                string result;
                result = GetWebTunnelAddress();
                return result;
            }
            set
            {
                SetWebTunnelAddress(value);
            }
        }

        public int WebTunnelAuthentication
        {
            get
            {
                return FWebTunnelAuthentication;
            }
            set
            {
                FWebTunnelAuthentication = value;
            }
        }

        public string WebTunnelPassword
        {
            get
            {
                return FWebTunnelPassword;
            }
            set
            {
                FWebTunnelPassword = value;
            }
        }

        public int WebTunnelPort
        {
            get
            {
                return FWebTunnelPort;
            }
            set
            {
                FWebTunnelPort = value;
            }
        }

        public string WebTunnelUserId
        {
            get
            {
                return FWebTunnelUserId;
            }
            set
            {
                FWebTunnelUserId = value;
            }
        }

        public TElStringList WebTunnelRequestHeaders
        {
            get
            {
                return FWebTunnelRequestHeaders;
            }
            set
            {
                SetWebTunnelRequestHeaders(value);
            }
        }

        /// <summary>
        /// Filled while HTTPConnect parses the proxy reply.
        /// </summary>
        public TElStringList WebTunnelResponseHeaders
        {
            get
            {
                return FWebTunnelResponseHeaders;
            }
        }

        public string WebTunnelResponseBody
        {
            get
            {
                return FWebTunnelResponseBody;
            }
        }

        public bool AutoAdjustBuffersSize
        {
            get
            {
                return FAutoAdjustBuffersSize;
            }
            set
            {
                FAutoAdjustBuffersSize = value;
            }
        }

        public int MinBufferSize
        {
            get
            {
                return FMinBufferSize;
            }
            set
            {
                FMinBufferSize = value;
            }
        }

        public int MaxBufferSize
        {
            get
            {
                return FMaxBufferSize;
            }
            set
            {
                FMaxBufferSize = value;
            }
        }

        public double BuffersAdjustStep
        {
            get
            {
                return FBuffersAdjustStep;
            }
            set
            {
                FBuffersAdjustStep = value;
            }
        }

        /// <summary>
        /// A value above 0 overrides auto-tuning as the starting send size in Init and Accept.
        /// </summary>
        public int SendBufferSize
        {
            get
            {
                return FSendBufferSize;
            }
            set
            {
                FSendBufferSize = value;
            }
        }

        /// <summary>
        /// A value above 0 overrides auto-tuning as the starting receive size in Init and Accept.
        /// </summary>
        public int RecvBufferSize
        {
            get
            {
                return FRecvBufferSize;
            }
            set
            {
                FRecvBufferSize = value;
            }
        }

        public TElDNSSettings DNS
        {
            get
            {
                return FDNS;
            }
            set
            {
                SetDNS(value);
            }
        }


        #region Event OnDNSKeyNeeded implementation
        /// <summary>
        /// The combined delegate is kept in FOnDNSKeyNeeded, which HandleDNSKeyNeeded invokes when
        /// the resolver needs a key.
        /// </summary>
        public event SBDNSSECTypes.TSBDNSKeyNeededEvent OnDNSKeyNeeded
        {
            add
            {
                FOnDNSKeyNeeded = Delegate.Combine(FOnDNSKeyNeeded, value) as SBDNSSECTypes.TSBDNSKeyNeededEvent;
            }
            remove
            {
                FOnDNSKeyNeeded = Delegate.Remove(FOnDNSKeyNeeded, value) as SBDNSSECTypes.TSBDNSKeyNeededEvent;
            }
        }


        #endregion

        #region Event OnDNSKeyValidate implementation
        /// <summary>
        /// Stored in FOnDNSKeyValidate. HandleDNSKeyValidate throws when this event has no handler.
        /// </summary>
        public event SBDNSSECTypes.TSBDNSKeyValidateEvent OnDNSKeyValidate
        {
            add
            {
                FOnDNSKeyValidate = Delegate.Combine(FOnDNSKeyValidate, value) as SBDNSSECTypes.TSBDNSKeyValidateEvent;
            }
            remove
            {
                FOnDNSKeyValidate = Delegate.Remove(FOnDNSKeyValidate, value) as SBDNSSECTypes.TSBDNSKeyValidateEvent;
            }
        }

        #endregion
        #region Event OnDNSResolve implementation
        /// <summary>
        /// Stored in FOnDNSResolve and raised by HandleDNSResolve after each resolver answer.
        /// </summary>
        public event TSBDNSResolveEvent OnDNSResolve
        {
            add
            {
                FOnDNSResolve = Delegate.Combine(FOnDNSResolve, value) as TSBDNSResolveEvent;
            }
            remove
            {
                FOnDNSResolve = Delegate.Remove(FOnDNSResolve, value) as TSBDNSResolveEvent;
            }
        }

        #endregion


        /// <summary>
        /// Uses ArrayList.Contains. Socket does not define value equality, so this compares
        /// references to the exact handles passed to Select.
        /// </summary>
        private bool SocketInSet(Socket ASocket, ArrayList ASet)
        {
            bool result;
            result = ASet.Contains(ASocket);
            return result;
        }

        /// <summary>
        /// Returns the Proxy-Authenticate challenge without its scheme word, up to the CR. It drops
        /// through the 19-character header name plus one space, then through the next space. For
        /// example, "Proxy-Authenticate: Digest realm=\"p\", nonce=\"n\"\r\n" gives "realm=\"p\",
        /// nonce=\"n\"". A missing header gives "".
        /// </summary>
        private string HTTPHeader_WWWAuthenticate(byte[] Buf)
        {
            string result;
            string H, U = "";
            int P;
            H = SBUtils.__Global.StringOfBytes(Buf);
            P = SBStrUtils.__Global.StringIndexOf(H, "Proxy-Authenticate:");
            if (P >= 0)
            {
                H = SBStrUtils.__Global.StringRemove(H, 0, P + 19 + 1);
                P = SBStrUtils.__Global.StringIndexOf(H, ' ');
                H = SBStrUtils.__Global.StringRemove(H, 0, P + 1);
                for (int loopTo = (H != null ? H.Length : 0) - 1, loopTo1 = 0; loopTo1 <= loopTo; loopTo1++)
                {
                    if (H[loopTo1] == '\r')
                        break;
                    else
                    {
                        U = U + new string(H[loopTo1], 1);
                    }
                }
            }
            result = U;
            return result;
        }

        /// <summary>
        /// Returns the Content-Length value, or -1 when the header is missing or not numeric. It
        /// drops through the 15-character name plus one space, cuts at the next CRLF and trims, so
        /// "Content-Length: 42\r\n" gives 42.
        /// </summary>
        private int HTTPHeader_ContentLength(byte[] Buf)
        {
            string H, U = "";
            H = SBUtils.__Global.StringOfBytes(Buf);
            int i = SBStrUtils.__Global.StringIndexOf(H, "Content-Length:");
            if (i >= 0)
            {
                H = SBStrUtils.__Global.StringRemove(H, 0, i + 15 + 1);
                i = SBStrUtils.__Global.StringIndexOf(H, "\r\n");
                H = SBStrUtils.__Global.StringRemove(H, i, (H != null ? H.Length : 0) - i + 0);
                for (int loopTo = (H != null ? H.Length : 0) - 1, loopTo1 = 0; loopTo1 <= loopTo; loopTo1++)
                {
                    if (H[loopTo1] == '\r')
                        break;
                    else
                    {
                        U = U + new string(H[loopTo1], 1);
                    }
                }
            }
            int ret = SBStrUtils.__Global.StrToIntDef(SBStrUtils.__Global.StringTrim(U), -1);
            return ret;
        }

        /// <summary>
        /// Parses a copy of the first Size bytes of Buf and leaves Buf unchanged. Text after the
        /// first CRLFCRLF becomes FWebTunnelResponseBody, with its length in
        /// FWebTunnelResponseBodyLen. The header block after the status line is split at each CRLF
        /// and added line by line to FWebTunnelResponseHeaders. Without a CRLFCRLF nothing is
        /// recorded.
        /// </summary>
        private void HTTPHeaders_Remove(byte[] Buf, int Size)
        {
            byte[] HTTPHeaders = null;
            byte[] Body;
            SBUtils.__Global.SetLength(ref HTTPHeaders, Size);
            SBUtils.__Global.SBMove(Buf, 0, HTTPHeaders, 0, Size);
            int i = SBStrUtils.__Global.SBPos(SBConstants.__Global.CRLFCRLFByteArray, HTTPHeaders, 0);
            if (i < 0)
                return;
            Body = SBStrUtils.__Global.SBCopy(HTTPHeaders, i + SBUtils.__Global.ConstLength(SBConstants.__Global.CRLFCRLFByteArray), (HTTPHeaders != null ? HTTPHeaders.Length : 0) - (i + SBUtils.__Global.ConstLength(SBConstants.__Global.CRLFCRLFByteArray)));
            FWebTunnelResponseBody = SBUtils.__Global.StringOfBytes(Body);
            FWebTunnelResponseBodyLen = Body != null ? Body.Length : 0;
            SBUtils.__Global.SetLength(ref HTTPHeaders, i);
            int CRLFByteArray_Clientlen = SBUtils.__Global.ConstLength(SBConstants.__Global.CRLFByteArray);
            int I = SBStrUtils.__Global.SBPos(SBConstants.__Global.CRLFByteArray, HTTPHeaders, 0) + 1;
            string S;
            do
            {
                int II = I;
                I = SBStrUtils.__Global.SBPos(SBConstants.__Global.CRLFByteArray, HTTPHeaders, I);
                if (I == -1)
                {
                    S = SBUtils.__Global.StringOfBytes(SBStrUtils.__Global.SBCopy(HTTPHeaders, II, i - II));
                }
                else
                {
                    S = SBUtils.__Global.StringOfBytes(SBStrUtils.__Global.SBCopy(HTTPHeaders, II, I - II));
                    I += CRLFByteArray_Clientlen;
                }
                FWebTunnelResponseHeaders.Add(S);
            } while (I != -1);
            SBUtils.__Global.ReleaseArray(ref Body);
        }

        /// <summary>
        /// Collects bytes from Receive in reads of up to 8192 until at least Count bytes have
        /// arrived or Timeout ms of measured time have passed, with 0 meaning no limit. The last
        /// read can overshoot Count. Reads that fail or return nothing still use up time.
        /// </summary>
        private byte[] HttpGetBytes(int Timeout, int Count)
        {
            DateTime Start;
            int len, i, l;
            int bytesRead = 0;
            byte[] buf = null;
            byte[] ret = null;
            SBUtils.__Global.SetLength(ref ret, 0);
            len = 0;
            l = 0;
            i = 8192;
            SBUtils.__Global.SetLength(ref buf, i);
            try
            {
                while ((len < Timeout || Timeout == 0) && l < Count)
                {
                    Start = DateTime.Now;
                    int ir = Receive(ref buf, i, ref bytesRead);
                    if (ir == 0 && bytesRead > 0)
                    {
                        l += bytesRead;
                        int j = ret != null ? ret.Length : 0;
                        SBUtils.__Global.SetLength(ref ret, j + bytesRead);
                        SBUtils.__Global.SBMove(buf, 0, ret, j, bytesRead);
                    }
                    len += (int)Math.Round((DateTime.Now - Start).TotalMilliseconds + 0.5);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref buf);
            }
            return ret;
        }

        /// <summary>
        /// Throws EElSocketError with the given code.
        /// </summary>
        private void RaiseSocksException(int Code)
        {
            throw new EElSocketError("Socks negotiation failed", Code, 0);
        }

        /// <summary>
        /// Reads exactly Count bytes, waiting up to Timeout ms for each chunk (0 waits without
        /// limit). A wait that ends without data sets ErrCode to 10060, and a 0-byte read sets
        /// 10054 and stops. If ReportErrorOnFailure is set, a failure throws with ReportErrorCode,
        /// or with ErrCode when that is 0. On failure without throwing, the returned array keeps
        /// its full Count length with only the bytes read filled in.
        /// </summary>
        private byte[] SocksRead(int Count, ref int ErrCode, bool ReportErrorOnFailure, int ReportErrorCode, int Timeout)
        {
            byte[] result;
            int readLen, bytesRead = 0;
            int localTimeout;
            byte[] buf = null;
            byte[] Data = null;
            try
            {
                ErrCode = 0;
                if (Timeout == 0)
                    localTimeout = -1;
                else
                    localTimeout = Timeout;
                SBUtils.__Global.SetLength(ref Data, Count);
                readLen = 0;
                while (true)
                {
                    if (Count <= 0)
                        break;
                    if (CanReceive(localTimeout))
                    {
                        SBUtils.__Global.SetLength(ref buf, Count);
                        ErrCode = Receive(ref buf, Count, ref bytesRead);
                        if (ErrCode == 0)
                        {
                            SBUtils.__Global.SBMove(buf, 0, Data, readLen, bytesRead);
                        }
                    }
                    else
                    {
                        ErrCode = 10060;
                    }

                    if (ErrCode == 0)
                    {
                        if (bytesRead == 0)
                        {
                            ErrCode = 10054;
                            break;
                        }

                        readLen = readLen + bytesRead;
                        Count = Count - bytesRead;
                    }
                    else
                    {
                        break;
                    }
                }

                if (ErrCode != 0 && ReportErrorOnFailure)
                {
                    if (ReportErrorCode == 0)
                        ReportErrorCode = ErrCode;
                    RaiseSocksException(ReportErrorCode);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref buf);
            }
            result = Data;
            return result;
        }

        /// <summary>
        /// Reads single bytes until a zero terminator and returns them without it. For example,
        /// bytes 'a','b',0 give "ab". At 256 bytes without a terminator it stops and sets Err to
        /// -1. A read error throws when ReportErrorOnFailure is set, using the same code rule as
        /// SocksRead.
        /// </summary>
        private byte[] SocksReadString(ref int ErrCode, bool ReportErrorOnFailure, int ReportErrorCode, ref int Err, int Timeout)
        {
            byte[] result;
            byte[] readTmp = null;
            SBUtils.__Global.SetLength(ref readTmp, 0);
            int resultLen;
            byte[] Data = default(byte[]);
            SBUtils.__Global.SetLength(ref Data, 256);
            resultLen = 0;
            while (true)
            {
                readTmp = SocksRead(1, ref ErrCode, false, 0, Timeout);
                if (ErrCode == 0)
                {
                    if (readTmp[0] != 0)
                    {
                        Data[resultLen] = readTmp[0];
                        resultLen++;
                        if (resultLen >= 256)
                        {
                            Err = -1;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            if (ErrCode == 0)
            {
                SBUtils.__Global.SetLength(ref Data, resultLen);
            }
            else if (ReportErrorOnFailure)
            {
                if (ReportErrorCode == 0)
                {
                    ReportErrorCode = ErrCode;
                }
                RaiseSocksException(ReportErrorCode);
            }
            SBUtils.__Global.ReleaseArray(ref readTmp);
            result = Data;
            return result;
        }

        /// <summary>
        /// Sends Count bytes from the start of Buffer. It waits up to Timeout ms for writability
        /// before each Send (0 waits without limit) and advances past what was sent. An unwritable
        /// socket gives 10060. The final code is returned, or thrown when ReportErrorOnFailure is
        /// set.
        /// </summary>
        private int SocksWrite(byte[] Buffer, int Count, bool ReportErrorOnFailure, int ReportErrorCode, int Timeout)
        {
            int result;
            int written;
            int sent = 0;
            int localTimeout;
            int Err = 0;
            if (Timeout == 0)
                localTimeout = -1;
            else
                localTimeout = Timeout;
            written = 0;
            while (true)
            {
                if (Count <= 0)
                    break;
                if (CanSend(localTimeout))
                {
                    Err = Send(Buffer, written, Count, ref sent);
                }
                else
                {
                    Err = 10060;
                }
                if (Err != 0)
                    break;

                written = written + sent;
                Count = Count - sent;
            }
            if (Err != 0 && ReportErrorOnFailure)
            {
                if (ReportErrorCode == 0)
                {
                    ReportErrorCode = Err;
                }
                RaiseSocksException(ReportErrorCode);
            }
            result = Err;
            return result;
        }

        /// <summary>
        /// Writes an 8-byte reply with byte 1 set to 90 on success or 91 on failure. 90 is the
        /// value SocksConnect accepts as a SOCKS4 grant. A send failure throws 96264.
        /// </summary>
        private void RespondClient(bool Success, int Timeout)
        {
            byte[] Response = null;
            SBUtils.__Global.SetLength(ref Response, 8);
            byte[] Response_Client = Response;
            int Response_Clientstart = 0;
            byte[] Response_Clientlen_Client = Response;
            int Response_Clientlen_Clientlen;
            if (Response_Clientlen_Client != null)
                Response_Clientlen_Clientlen = Response_Clientlen_Client.Length;
            else
                Response_Clientlen_Clientlen = 0;
            SBUtils.__Global.FillChar(Response_Client, Response_Clientstart, (byte)Response_Clientlen_Clientlen, 0);
            if (Success)
            {
                Response[1] = 90;
            }
            else
            {
                Response[1] = 91;
            }
            SocksWrite(Response, Response != null ? Response.Length : 0, true, 96264, Timeout);
            SBUtils.__Global.ReleaseArray(ref Response);
        }

        /// <summary>
        /// Writes a 10-byte reply: version 5, the given code, and address type 1 in byte 3.
        /// SocksConnect reads that type as a 10-byte reply. A send failure throws 96264.
        /// </summary>
        private void SendSocksResponse(byte Code, int Timeout)
        {
            byte[] Response = null;
            SBUtils.__Global.SetLength(ref Response, 10);
            byte[] Response_Client = Response;
            int Response_Clientstart = 0;
            byte[] Response_Clientlen_Client = Response;
            int Response_Clientlen_Clientlen;
            if (Response_Clientlen_Client != null)
                Response_Clientlen_Clientlen = Response_Clientlen_Client.Length;
            else
                Response_Clientlen_Clientlen = 0;
            SBUtils.__Global.FillChar(Response_Client, Response_Clientstart, (byte)Response_Clientlen_Clientlen, 0);
            Response[0] = 5;
            Response[1] = Code;
            Response[3] = 1;
            SocksWrite(Response, Response != null ? Response.Length : 0, true, 96264, Timeout);
            SBUtils.__Global.ReleaseArray(ref Response);
        }

        /// <summary>
        /// Appends V by growing the array one element, e.g. [1, 2] becomes [1, 2, V]. A null array
        /// becomes a one-element array.
        /// </summary>
        private void INTERNALAddIntegerToArray(int V, ref int[] AuthMethods)
        {
            int Len;
            Len = AuthMethods != null ? AuthMethods.Length : 0;
            SBUtils.__Global.SetLength(ref AuthMethods, Len + 1);
            AuthMethods[Len] = V;
        }
    }
}
