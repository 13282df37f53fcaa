/*
 * Sends one GET or POST over the SecureBlackbox HTTPS client with Basic authorization and collects
 * the reply through the client's events, reporting to the shared progress bar. Start drives the
 * request and retries, while OnDocumentBegin records the status code that OnProgress, OnData and
 * Start then branch on. GET bodies are handed to StoreBuffer chunk by chunk after a one-time
 * free-space check, and POST replies are appended into bufferData. A status the server marks
 * recoverable is retried on the same client after a pause, and any other non-200 status stops the
 * progress bar and ends in an EElSimpleSSLClientError.
 */
namespace PDAClient.REST
{
    using SBHTTPSClient;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;
    using SBUtils;
    using PDAClient.Models;
    using SBHTTPSCommon;
    using SBSimpleSSL;
    using SBSSLCommon;
    using SBX509;
    using SBHTTPSConstants;
    using System.Threading;

    public class MivazoWebRequestStateJson : WebRequestStateJson
    {
        /// <summary>
        /// Static, so every instance shares it, and each Init overwrites it with
        /// FileXferREST.ProgressBar.
        /// </summary>
        private static clsProgressBar ProgressBar;

        /// <summary>
        /// One client per instance, built in Init and closed, freed and set to null when Start
        /// finishes without a retry pending.
        /// </summary>
        private TElHTTPSClient HTTPSClient;
        private string authinfo;
        private bool bCancelled = false;
        /// <summary>
        /// Stays 0 until OnDocumentBegin sees a reason phrase, so the checks for "statusCode &gt;
        /// 0" mean a response status has been recorded.
        /// </summary>
        int statusCode;
        /// <summary>
        /// When true, OnDocumentBegin skips the response-info callback. Start sets it before a POST
        /// and clears it after a recoverable error.
        /// </summary>
        protected bool bTotalAlreadySet;

        public MivazoWebRequestStateJson()
        {
            Init();
        }

        public MivazoWebRequestStateJson(int buffSize)
            : base(buffSize)
        {
            Init();
        }

        /// <summary>
        /// Makes at most five attempts, because the count is lowered before each one. When the
        /// recoverable status comes back on all five, attempts one to four each sleep 2 seconds,
        /// and the fifth closes the client and throws from the finally block.
        /// </summary>
        public void Start(HttpMethods httpMethod, string uri, string contentType, string username, string password)
        {
            int maxRetries = 5;
            // The body is cloned for POST because OnData writes the reply into bufferData. Each
            // retry therefore resends the original bytes.
            byte[] postBody = (httpMethod == HttpMethods.POST && bufferData != null) ? (byte[])bufferData.Clone() : bufferData;
            var startTotalBytes = totalBytes;
            while (maxRetries > 0)
            {
                maxRetries--;
                ExceptionLoggingService.Instance.WriteLog(4, "Start>retries left=" + maxRetries);

                try
                {

                    authinfo = username + ":" + password;
                    authinfo = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(authinfo));

                    HTTPSClient.RequestParameters.Authorization = "Basic " + authinfo;
                    HTTPSClient.RequestParameters.Accept = contentType;

                    method = httpMethod;
                    if (method == HttpMethods.GET)
                    {
                        ExceptionLoggingService.Instance.WriteLog(4, "Start>");
                        int res = HTTPSClient.Get(uri);
                        ExceptionLoggingService.Instance.WriteLog(4, "Start result=" + res);
                    }
                    else if (method == HttpMethods.POST)
                    {
                        ExceptionLoggingService.Instance.WriteLog(4, "Start>");
                        bTotalAlreadySet = true;
                        HTTPSClient.RequestParameters.ContentType = contentType;
                        // Restores the starting count so each attempt's reply is appended from the
                        // same offset as the first.
                        totalBytes = startTotalBytes;
                        int res = HTTPSClient.Post(uri, postBody);
                        ExceptionLoggingService.Instance.WriteLog(2, "Start result=" + res);
                    }
                    // doneCB runs only for non-POST requests that were not cancelled, and not
                    // while another retry is still pending.
                    if (!bCancelled && method != HttpMethods.POST)
                    {
                        if (statusCode != HHSConsts.RECOVERABLE_SERVER_ERROR || maxRetries <= 0)
                            doneCB();
                    }
                }
                catch (Exception ex)
                {
                    // A failure after OnProgress cancelled the transfer is swallowed. Any other
                    // failure stops the progress bar and is rethrown after the finally block runs.
                    if (!bCancelled)
                    {
                        WebRequestState.Continue = false;
                        ProgressBar.CheckContinue();
                        throw ex;
                    }
                }
                finally
                {
                    string status_desc = HTTPSClient.ServerReasonPhrase;
                    ExceptionLoggingService.Instance.WriteLog(4, "Start closing>");
                    // The client is kept open only when a retry will follow. Otherwise it is
                    // released here.
                    if (statusCode != HHSConsts.RECOVERABLE_SERVER_ERROR || maxRetries <= 0)
                    {
                        HTTPSClient.Close(true);
                        HTTPSClient.Free();
                        HTTPSClient.Dispose(); // Dispose calls Free();
                        HTTPSClient = null;
                    }
                    ExceptionLoggingService.Instance.WriteLog(2, "Start<status code=" + statusCode + " " + status_desc);


                    ExceptionLoggingService.Instance.WriteLog(2, HHSUtils.ReportMemoryStatus());
                    // Raises an error for any recorded status other than 200, unless a retry is
                    // still pending.
                    if (statusCode > 0 && statusCode != 200 && (statusCode != HHSConsts.RECOVERABLE_SERVER_ERROR || maxRetries <= 0))
                    {
                        if (String.IsNullOrEmpty(status_desc))
                        {
                            status_desc = "Web error";
                        }
                        string orig_status_desc = status_desc;
                        // For a POST with reply bytes, the body is decoded as UTF-8 only to log
                        // it. A body starting with "{" is parsed as a server exception, and its
                        // message is logged when present. The exception still carries the reason
                        // phrase.
                        if (method == HttpMethods.POST && totalBytes > 0)
                        {
                            status_desc = System.Text.Encoding.UTF8.GetString(bufferData, 0, (int)totalBytes);
                            if (status_desc.StartsWith("{"))
                            {
                                // Here we have an error message in Json format
                                List<string> jsonbodies = new List<string>();
                                JsonServerException jse = new JsonServerException();
                                jsonbodies.Add(status_desc);
                                jse.ParseBuffers(jsonbodies, 0, true);
                                ServerException se = jse.GetEntry();
                                ExceptionLoggingService.Instance.WriteLog(1, "Web error:\n" + (String.IsNullOrEmpty(se.Message) ? orig_status_desc : se.Message));
                            }
                            else
                            {
                                ExceptionLoggingService.Instance.WriteLog(1, "Web error:\n" + status_desc);
                            }
                            status_desc = orig_status_desc;
                        }
                        // Throws only if nothing has stopped the transfer yet, so the progress bar
                        // is stopped once.
                        if (WebRequestState.Continue)
                        {
                            EElSimpleSSLClientError e = new EElSimpleSSLClientError(statusCode, status_desc);
                            WebRequestState.Continue = false;
                            ProgressBar.CheckContinue();
                            throw e;
                        }
                    }
                    else if (bCancelled)
                    {
                        WebRequestState.Continue = false;
                        ProgressBar.CheckContinue();
                    }
                }
                // Any status other than the recoverable one ends the loop, and this includes 200.
                if (statusCode == HHSConsts.RECOVERABLE_SERVER_ERROR)
                {
                    if (maxRetries > 0)
                    {
                        Thread.Sleep(2000);
                    }
                    bTotalAlreadySet = false;
                }
                else
                {
                    break;
                }
            }// end of while
        }

        /// <summary>
        /// Sets the license once, points the callbacks at the shared progress bar and wires the
        /// client's events to the handlers below. Every later step depends on the client built
        /// here.
        /// </summary>
        private void Init()
        {
            SetLicenseKey();

            ProgressBar = FileXferREST.ProgressBar;

            HTTPSClient = new TElHTTPSClient();

            HTTPSClient.CertStorage = null;

            HTTPSClient.HTTPProxyHost = "";
            HTTPSClient.HTTPProxyPassword = "";
            HTTPSClient.HTTPProxyPort = 3128;
            HTTPSClient.HTTPProxyUsername = "";
            HTTPSClient.HTTPVersion = TSBHTTPVersion.hvHTTP11;
            HTTPSClient.OutputStream = null;
            HTTPSClient.KeepAlivePolicy = TSBHTTPKeepAlivePolicy.kapKeepAlivesDisabled;
            HTTPSClient.SendBufferSize = 65535;

            HTTPSClient.SocksAuthentication = 0;
            HTTPSClient.SocksPassword = "";
            HTTPSClient.SocksResolveAddress = false;
            HTTPSClient.SocksServer = null;
            HTTPSClient.SocksUserCode = "";

            HTTPSClient.SSLEnabled = false;
            HTTPSClient.UseCompression = false;
            HTTPSClient.UseHTTPProxy = false;

            HTTPSClient.UseSocks = false;
            HTTPSClient.UseWebTunneling = false;
            HTTPSClient.Versions = 28;

            HTTPSClient.WebTunnelAddress = null;
            HTTPSClient.WebTunnelPassword = null;
            HTTPSClient.WebTunnelPort = 3128;

            HTTPSClient.WebTunnelUserId = null;

            // Turns on cipher suite indexes 0 to 166 and sets bits 0x01 and 0x02 in Versions on
            // top of the value assigned above.
            if (HHSConsts.MIVAZO_CONNECTIVITY_PATCH)
            {
                for (short i = 0; i <= 166; i++)
                {
                    HTTPSClient.CipherSuites[i] = true;
                }
                HTTPSClient.CipherSuites[11] = true;
                HTTPSClient.CipherSuites[4] = true;
                HTTPSClient.CipherSuites[12] = true;
                HTTPSClient.CipherSuites[9] = true;
                HTTPSClient.Versions |= 0x01 | 0x02;
                ExceptionLoggingService.Instance.WriteLog(4, $"MIVAZO_CONNECTIVITY_PATCH executed Versions={HTTPSClient.Versions}");
            }

            HTTPSClient.OnCertificateValidate += OnCertificateValidate;
            HTTPSClient.OnDocumentBegin += OnDocumentBegin;
            HTTPSClient.OnData += OnData;
            HTTPSClient.OnProgress += OnProgress;
            HTTPSClient.OnDocumentEnd += OnDocumentEnd;
            HTTPSClient.OnError += OnError;
            HTTPSClient.OnCloseConnection += OnCloseConnection;

            respInfoCB = new ResponseInfoDelegate(ProgressBar.SetResponseInfo);
            errorInfoCB = new ErrorInfoDelegate(ProgressBar.SetErrorMessage);
            progCB = new ProgressDelegate(ProgressBar.Progress);
            doneCB = new DoneDelegate(ProgressBar.Done);
        }

        private void OnCloseConnection(object Sender, TSBCloseReason CloseReason)
        {
            ExceptionLoggingService.Instance.WriteLog(2, "Mivazo OnCloseConnection CloseReason=" + CloseReason);
        }

        private void OnError(object Sender, int ErrorCode, bool Fatal, bool Remote)
        {
            ExceptionLoggingService.Instance.WriteLog(2, "Mivazo OnError ErrorCode=" + ErrorCode + " Fatal=" + Fatal + " Remote=" + Remote);
        }

        static bool licenseKeySet = false;
        /// <summary>
        /// The static flag makes the license call run only on the first use in the process.
        /// </summary>
        public static void SetLicenseKey()
        {
            if (!licenseKeySet)
            {
                licenseKeySet = true;
                SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
            }
        }

        /// <summary>
        /// Passes the server's Date value to HHSUtils2.AdjustSytemDateTime before anything else.
        /// The status is recorded only when a reason phrase arrived.
        /// </summary>
        void OnDocumentBegin(object Sender)
        {
            ExceptionLoggingService.Instance.WriteLog(4, "OnDocumentBegin>" + HTTPSClient.ServerStatusCode + ": " + HTTPSClient.ServerReasonPhrase + " date=" + HTTPSClient.Date + " now=" + DateTime.UtcNow);
            HHSUtils2.AdjustSytemDateTime(HTTPSClient.Date);
            if (HTTPSClient.ServerReasonPhrase != "")
            {
                // A 500 is always shown as "Internal Server Error", whatever phrase the server
                // sent.
                string stat = HTTPSClient.ServerStatusCode == 500 ? "Internal Server Error" : HTTPSClient.ServerReasonPhrase;
                statusCode = HTTPSClient.ServerStatusCode;
                if (!bTotalAlreadySet)
                {
                    if (statusCode != HHSConsts.RECOVERABLE_SERVER_ERROR)
                    {
                        respInfoCB(stat, "bytes", totalBytes);
                    }
                    else
                    {
                        // For example, a phrase of "Busy" becomes "Busy. Please wait.", sent with
                        // an empty unit and a count of 0.
                        if (!stat.EndsWith("."))
                        {
                            stat += ".";
                        }
                        respInfoCB(stat + " Please wait.", "", 0);
                    }
                }
                // Arms the free-space check for the first progress event of this document.
                bDoMemoryCheck = true;
            }
        }

        bool bDoMemoryCheck = false;
        /// <summary>
        /// Runs at most once per document, only for a GET with status 200 and a known Total. The
        /// flag is cleared before the check. The overhead is 1,048,576 + 157,286.4 = 1,205,862.4
        /// bytes, so a Total of 10,000,000 asks for 11,205,862 bytes on the data path, passed as
        /// both arguments.
        /// </summary>
        private bool MemoryCheck(long Current, long Total)
        {
            bool bFreeSpace = true;
            // do a memory check on a get
            if (method == HttpMethods.GET && statusCode == 200 && Total > 0 && bDoMemoryCheck)
            {
                double applicationOverheadStorage = (1024 * 1024) + (0.15 * (double)(1024 * 1024));
                double holdtotalBytes_ = Total + applicationOverheadStorage;
                bDoMemoryCheck = false;
                try
                {
                    ExceptionLoggingService.Instance.BeginAction("Mivazo MemoryCheck");
                    bFreeSpace = HHSUtils.CheckStorageSpace((ulong)holdtotalBytes_, (ulong)holdtotalBytes_, HHSUtils2.GetDataPath());
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    ExceptionLoggingService.Instance.EndAction("Mivazo MemoryCheck " + bFreeSpace);
                }
            }
            return bFreeSpace;
        }

        void OnProgress(object Sender, long Total, long Current, ref bool Cancel)
        {
            ExceptionLoggingService.Instance.WriteLog(4, "OnProgress>" + Current + " of " + Total + " status code=" + statusCode);
            // CheckContinue is evaluated first, so the memory check is skipped once the user has
            // stopped. A stop or a lack of space cancels the transfer in the else branch.
            if (ProgressBar.CheckContinue() && MemoryCheck(Current, Total))
            {
                if (method == HttpMethods.GET)
                {
                    totalBytes = Total;
                }

                if (statusCode > 0)
                {
                    if (statusCode != 200)
                    {
                        if (statusCode != HHSConsts.RECOVERABLE_SERVER_ERROR)
                        {
                            // A GET with an error status is cancelled at once. A POST is cancelled
                            // only when Current reaches Total.
                            if (method == HttpMethods.GET || (method == HttpMethods.POST && Current == Total))
                            {
                                bCancelled = true;
                                Cancel = true;
                            }
                        }
                    }
                    else
                    {
                        if (method == HttpMethods.GET)
                        {
                            progCB((int)Current);
                        }
                    }
                }
            }
            else
            {
                bCancelled = true;
                Cancel = true;
            }
        }

        /// <summary>
        /// POST reply chunks are appended at totalBytes. The buffer is reallocated to twice the new
        /// total when it would overflow. For example, with an empty buffer, a 300-byte chunk
        /// allocates 600 bytes. A following 400-byte chunk lands at offset 300, and because the
        /// total of 700 exceeds 600, it reallocates to 1400 and copies the old bytes.
        /// </summary>
        void OnData(object Sender, byte[] Buffer)
        {
            // Add data to the buffer
            if (method == HttpMethods.POST)
            {
                if (Buffer.Length > 0)
                {
                    int curloc = (int)totalBytes;
                    totalBytes += Buffer.Length;
                    if (totalBytes > _bufalloc)
                    {
                        byte[] newBufferData = new byte[2 * totalBytes];
                        if (_bufalloc > 0)
                        {
                            this.bufferData.CopyTo(newBufferData, 0);
                        }
                        _bufalloc = (int)(2 * totalBytes);
                        this.bufferData = newBufferData;
                    }
                    Buffer.CopyTo(this.bufferData, curloc);
                }
            }
            else
            {
                // GET chunks are kept only for status 200 while the transfer continues. Each chunk
                // is copied to offset 0 of a buffer that grows only to the largest chunk, and it
                // is passed on through StoreBuffer with its length.
                if (statusCode == 200 && ProgressBar.CheckContinue())
                {
                    if (Buffer.Length > 0)
                    {
                        if (Buffer.Length > _bufalloc)
                        {
                            // Increase the size of the buffer
                            _bufalloc = Buffer.Length;
                            bufferData = new byte[_bufalloc];
                        }
                        Buffer.CopyTo(bufferData, 0);
                        StoreBuffer(Buffer.Length);
                    }
                }
            }
        }

        void OnDocumentEnd(object Sender)
        {
            ExceptionLoggingService.Instance.WriteLog(4, "OnDocumentEnd");
            // Clears the flag so no free-space check runs after the body has ended.
            bDoMemoryCheck = false;
        }

        void OnCertificateValidate(object Sender, TElX509Certificate X509Certificate, ref bool Validate)
        {
            // Validate comes in as the client's own chain and host name check, and is kept.
        }

        public override string ContentType()
        {
            return "application/json";
        }
    }
}
