/*
 * Sends Basic-authenticated HTTP requests that download JSON into buffers, download a binary file
 * to a path, or post JSON, choosing per call between Mivazo request-state objects and an
 * HttpWebRequest callback chain according to HHSConsts.USE_MIVAZO. On the HttpWebRequest path the
 * caller creates the static allDone event, starts the request and blocks until a callback sets it.
 * A POST runs RequestStreamCallback then RespCallback, while a GET runs RespCallback and then
 * ReadCallback repeatedly until the body ends. The callbacks share the static ProgressBar, allDone
 * and PostReqState fields and the static WebRequestState.Continue flag, which they clear on any
 * exception and which callers read afterwards to pick their result. Two blocking helpers send one
 * request and return its response, or null on failure, with and without credentials.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using PDAClient.Models;

namespace PDAClient.REST
{
    public partial class FileXferREST
    {
        // Size of read buffer for file transfer operations
        public const int BUFFER_SIZE = 14480;

        // singleton instance
        private static FileXferREST _instance;
        // singleton progress bar ref
        public static clsProgressBar ProgressBar;
        // async wait handle
        public static ManualResetEvent allDone;

        public static FileXferREST Instance
        {
            get
            {
                // Creates the instance on the first read and returns that same object on every
                // later read.
                return _instance != null ? _instance : (_instance = new FileXferREST());
            }
        }

        /// <summary>
        /// Private, so the only way to get an instance is through Instance.
        /// </summary>
        private FileXferREST()
        {
        }

        /// <summary>
        /// Same dispatch as FetchBufferedData but without the log line; the mappings object is
        /// stored as the request state's jparse before the request starts.
        /// </summary>
        public List<string> FetchSiteMappings(string url, string username, string password, JsonSiteMappingModel jsonMappings)
        {
            // USE_MIVAZO selects the HTTP library. Both paths return an empty list when the request
            // fails or is aborted.
            return HHSConsts.USE_MIVAZO ? MivazoGetBuffers(url, username, password, jsonMappings) : AsyncGetBuffers(url, username, password, jsonMappings);
        }
        /// <summary>
        /// Blocking GET with an XML content type that returns the body as text pieces rather than
        /// rows: each entry is the UTF-8 decoding of one read of at most 8192 bytes. For example,
        /// reads of 8192, 8192 and 3616 bytes from a 20,000-byte body give three entries.
        /// </summary>
        private static ArrayList GetArrayList(string url, string username, string password)
        {
            List<string> items = new List<string>();
            byte[] buffer = new byte[8192];
            int read;
            HttpWebResponse webResponse = SendHTTPRequestWithCredentials(url, HttpMethods.GET, string.Empty, "application/xml", username, password);
            Stream s = webResponse.GetResponseStream();
            // The loop ends when Read returns 0 at end of stream; that last empty read adds no
            // entry.
            do
            {
                read = s.Read(buffer, 0, buffer.Length);

                if (read != 0)
                {
                    string itemFromBuffer = Encoding.UTF8.GetString(buffer, 0, read);
                    items.Add(itemFromBuffer);
                }
            }
            while (read > 0);

            // Copies the generic list into an ArrayList to match the return type.
            ArrayList rows = new ArrayList();
            rows.AddRange(items);

            s.Close();

            return rows;
        }

        /// <summary>
        /// Returns true only when the post was started and WebRequestState.Continue is still set
        /// afterwards; on the HttpWebRequest path that also requires an empty response body.
        /// </summary>
        public bool SendJsonData(string url, string username, string password, string json)
        {
            return HHSConsts.USE_MIVAZO ? MivazoPostJson(url, username, password, json) : AsyncPostJson(url, username, password, json);
        }

        /// <summary>
        /// The request state writes the downloaded bytes to outPath; a level 2 log entry is written
        /// before the transfer starts.
        /// </summary>
        public bool FetchBinaryFile(string url, string username, string password, string outPath)
        {
            ExceptionLoggingService.Instance.WriteLog(2, "FileXferREST.FetchBinaryFile");
            return HHSConsts.USE_MIVAZO ? MivazoGetFile(url, username, password, outPath) : AsyncGetFile(url, username, password, outPath);
        }

        /// <summary>
        /// logSiteNo is used only in the log line; the result is an empty list when the request
        /// fails or is aborted.
        /// </summary>
        public List<string> FetchBufferedData(string url, string username, string password, clsJsonParse jsonMappings, string logSiteNo)
        {
            ExceptionLoggingService.Instance.WriteLog(2, "FileXferREST.FetchBufferedData site=" + logSiteNo);
            return HHSConsts.USE_MIVAZO ? MivazoGetBuffers(url, username, password, jsonMappings) : AsyncGetBuffers(url, username, password, jsonMappings);
        }

        /// <summary>
        /// One step of the asynchronous read loop. Each completed read adds to bytesRead, reports
        /// progress, stores the chunk and starts the next read with this same method as its
        /// callback. When the body ends or Continue is cleared, it closes both streams, calls
        /// doneCB and releases the waiting caller.
        /// </summary>
        private static void ReadCallback(IAsyncResult asyncResult)
        {
            WebRequestState reqState = null;

            try
            {
                reqState = (WebRequestState)asyncResult.AsyncState;

                Stream responseStream = reqState.streamHttp;
                int read = responseStream.EndRead(asyncResult);

                // A zero-byte read means the body has ended. If Continue is false, the rest of the
                // body is dropped, but the streams are still closed and the caller is still
                // released.
                if (read > 0 && WebRequestState.Continue)
                {
                    // Progress for JSON is a count of buffers, rounded up. After 20,000 bytes with
                    // BUFFER_SIZE 14480 it is (20000 + 14479) / 14480 = 2, while a binary transfer
                    // reports 20000.
                    reqState.bytesRead += read;

                    // binary download is based upon raw number of bytes
                    // json download is based upon number of buffers read
                    if (reqState is WebRequestStateBinary)
                        reqState.progCB(reqState.bytesRead);
                    else
                        reqState.progCB((reqState.bytesRead + FileXferREST.BUFFER_SIZE - 1) / FileXferREST.BUFFER_SIZE);

                    // The next BeginRead fills the same bufferData array, so the chunk must be
                    // stored before that read starts.
                    reqState.StoreBuffer(read);

                    responseStream.BeginRead(reqState.bufferData, 0, FileXferREST.BUFFER_SIZE, new AsyncCallback(ReadCallback), reqState);
                }
                else
                {
                    // allDone is set last, so the blocked caller resumes only after the streams
                    // are closed and doneCB has run.
                    responseStream.Close();
                    reqState.response.Close();
                    reqState.doneCB();
                    allDone.Set();
                }
            }
            catch (Exception ex)
            {
                // Any failure clears Continue, so the caller returns an empty list or false.
                // Setting allDone keeps the caller from waiting forever.
                HandleWebException(ex, "ReadCallback", reqState);
                WebRequestState.Continue = false;
                // don't expect that this is needed though, because this should only occur during
                // GET, POST only reads in Resp callback (which will call CheckContinue)
                ProgressBar.CheckContinue();
                allDone.Set();
            }
        }

        /// <summary>
        /// Second stage of a POST, reached after BeginGetRequestStream. It asks the progress bar
        /// whether to go on; a true answer means the body is written and the response is requested.
        /// </summary>
        private static void RequestStreamCallback(IAsyncResult asyncResult)
        {
            WebRequestState reqState = null;
            bool userQuery = ProgressBar.CheckContinue();
            try
            {
                // When the user chose to stop and PostReqState is null, the method only releases
                // the waiting caller and leaves the request alone.
                if (!userQuery && FileXferREST.PostReqState == null) // FileXferREST.PostReqState averts a race condition with an aborted transfer
                {
                    ExceptionLoggingService.Instance.WriteLog(2, "RequestStreamCallback>allDone.set() after abort");
                    allDone.Set();
                    return;
                }
                // Clearing PostReqState marks that this stage has been reached. AsyncPostJson sets
                // the field only after the request starts, so this callback can also run while it
                // is still null.
                FileXferREST.PostReqState = null;
                reqState = (WebRequestState)asyncResult.AsyncState;

                // The request stream is taken and closed on both branches, but the body is written
                // only when continuing.
                reqState.streamHttp = reqState.request.EndGetRequestStream(asyncResult);
                if (userQuery)
                    reqState.streamHttp.Write(reqState.bufferData, 0, reqState.bufferData.Length);
                reqState.streamHttp.Close();

                if (userQuery)
                    reqState.request.BeginGetResponse(new AsyncCallback(RespCallback), reqState);
                else
                    allDone.Set(); // because user has elected abort during RequestStream processing
            }
            catch (Exception ex)
            {
                HandleWebException(ex, "RequestStreamCallback", reqState);
                WebRequestState.Continue = false;
                ProgressBar.CheckContinue();
                allDone.Set();
            }
        }

        /// <summary>
        /// Final stage of every request started with BeginGetResponse. It stores the response and
        /// its ContentLength on the state and then handles a POST and a GET differently.
        /// </summary>
        private static void RespCallback(IAsyncResult asyncResult)
        {
            WebRequestState reqState = null;
            try
            {
                reqState = (WebRequestState)asyncResult.AsyncState;

                HttpWebRequest req = reqState.request;
                HttpWebResponse resp = (HttpWebResponse)req.EndGetResponse(asyncResult);

                reqState.response = resp;

                reqState.totalBytes = resp.ContentLength;

                // a non-empty Post response is treated as an error
                if (reqState.method == HttpMethods.POST)
                {
                    // The whole POST response is read as text. Any non-empty text is thrown as an
                    // exception message, which the catch turns into a cleared Continue, so
                    // AsyncPostJson returns false.
                    Stream respStream = reqState.response.GetResponseStream();
                    StreamReader sr = new StreamReader(respStream);
                    string s = sr.ReadToEnd();
                    respStream.Close();
                    sr.Close();
                    if (!string.IsNullOrEmpty(s))
                        throw new Exception(s);
                    resp.Close();
                    allDone.Set();
                }
                else // GET
                {
                    // A GET is checked for a user abort before any of the body is read.
                    if (!ProgressBar.CheckContinue())
                    {
                        allDone.Set();
                        return;
                    }

                    // For JSON, the progress bar is told the status text and the expected number
                    // of packets. For example, a ContentLength of 30,000 gives (30000 + 14479) /
                    // 14480 = 3. A binary transfer only logs the status.
                    if (resp.StatusDescription != "")
                    {
                        ExceptionLoggingService.Instance.WriteLog(2, "FileXferREST.RespCallback StatusDescription>" + resp.StatusDescription);
                        if (!(reqState is WebRequestStateBinary))
                            reqState.respInfoCB(resp.StatusDescription, "packets", (resp.ContentLength + FileXferREST.BUFFER_SIZE - 1) / FileXferREST.BUFFER_SIZE);
                    }

                    // From here on, ReadCallback closes the streams and sets allDone.
                    if (WebRequestState.Continue)
                    {
                        Stream responseStream = reqState.response.GetResponseStream();
                        reqState.streamHttp = responseStream;
                        responseStream.BeginRead(reqState.bufferData, 0, FileXferREST.BUFFER_SIZE, new AsyncCallback(ReadCallback), reqState);
                    }
                    else
                    {
                        allDone.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                // Same failure handling as in the other callbacks: log the error, clear Continue,
                // check with the progress bar, then release the caller.
                HandleWebException(ex, "RespCallback", reqState);
                WebRequestState.Continue = false;
                ProgressBar.CheckContinue();
                allDone.Set();
            }
        }

        /// <summary>
        /// Encodes the body only for POST and hands the rest to the state's Start. It returns
        /// false, after logging, if either step throws. It does not attach the ProgressBar
        /// callbacks or use allDone.
        /// </summary>
        public static bool MivazoSendHTTPRequestWithCredentials(MivazoWebRequestStateJson reqstate, string url, HttpMethods method, string data, string contentType, string username, string password)
        {
            try
            {
                if (method == HttpMethods.POST)
                    reqstate.bufferData = Encoding.UTF8.GetBytes(data);
                reqstate.Start(method, url, contentType, username, password);
            }
            catch (Exception ex)
            {
                HandleWebException(ex, "MivazoSendHTTPRequestWithCredentials", reqstate);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Attaches the ProgressBar callbacks to the state, builds the request and starts the first
        /// asynchronous stage. ProgressBar must be assigned first; if it is null, this throws and
        /// the method returns false. A true result only means the request was started, and the
        /// outcome arrives through the callbacks.
        /// </summary>
        public static bool AsyncSendHTTPRequestWithCredentials(WebRequestState reqstate, string uri, HttpMethods method, string data, string contentType, string username, string password)
        {
            try
            {
                reqstate.method = method;
                // single instance
                reqstate.respInfoCB = ProgressBar.SetResponseInfo;
                reqstate.errorInfoCB = ProgressBar.SetErrorMessage;
                reqstate.progCB = ProgressBar.Progress;
                reqstate.doneCB = ProgressBar.Done;

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                // The Basic credential is "username:password" encoded with Encoding.Default and
                // then Base64.
                string s = username + ":" + password;
                string authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(s));

                // The HTTP verb is the enum member's name, so each HttpMethods name must be a
                // valid verb.
                req.Method = Enum.ToObject(typeof(HttpMethods), method).ToString();
                req.ContentType = contentType;
                // Timeout is 1,800,000 ms, which is 30 minutes. ReadWriteTimeout below is 300,000
                // ms, which is 5 minutes.
                req.Timeout = 1800000; // 30 Min

                req.Headers["Authorization"] = "Basic " + authInfo;

                req.Accept = contentType;
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10; // avoids "unable to read data from the transport connection" errors
                req.ReadWriteTimeout = 300000;
                // GET and DELETE send no body, and POST keeps its UTF-8 body on the state for
                // RequestStreamCallback. Any other method value gets neither a length nor a body.
                switch (method)
                {
                    case HttpMethods.GET:
                    case HttpMethods.DELETE:
                        req.ContentLength = 0;
                        break; // Header-only
                    case HttpMethods.POST:
                        reqstate.bufferData = Encoding.UTF8.GetBytes(data);
                        req.ContentLength = reqstate.bufferData.Length;
                        break;
                }

                reqstate.request = req;

                // A POST first gets the request stream so the body can be written; a GET goes
                // straight to the response.
                if (method == HttpMethods.POST)
                    // request stream += method POST
                    reqstate.request.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), reqstate);
                else
                    // response stream for GET, unless progress abort causes RespInfo callback skip
                    reqstate.request.BeginGetResponse(new AsyncCallback(RespCallback), reqstate);
            }
            catch (Exception ex)
            {
                HandleWebException(ex, "AsyncSendHTTPRequestWithCredentials", reqstate);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the finalized buffers only when the send succeeded and Continue is still set;
        /// otherwise it returns an empty list.
        /// </summary>
        private static List<string> MivazoGetBuffers(string url, string username, string password, clsJsonParse jparse)
        {
            MivazoWebRequestStateJson reqState = new MivazoWebRequestStateJson(BUFFER_SIZE);
            reqState.jparse = jparse;
            string contentType = reqState.ContentType();
            if (MivazoSendHTTPRequestWithCredentials(reqState, url, HttpMethods.GET, "", contentType, username, password))
            {
                ExceptionLoggingService.Instance.WriteLog(4, "MivazoGetBuffers>MivazoSendHTTPRequestWithCredentials succeeded");
                if (WebRequestState.Continue)
                {
                    return reqState.FinalizeBuffers();
                }
                else
                    return new List<string>();
            }
            else
                return new List<string>();
        }
        /// <summary>
        /// The caller's thread blocks here until the callback chain finishes.
        /// </summary>
        private static List<string> AsyncGetBuffers(string url, string username, string password, clsJsonParse jparse)
        {
            WebRequestStateJson reqState = new WebRequestStateJson(BUFFER_SIZE);
            string contentType = reqState.ContentType();
            reqState.jparse = jparse;
            // The event exists before the request starts, since its callbacks may finish first.
            allDone = new ManualResetEvent(false);
            if (AsyncSendHTTPRequestWithCredentials(reqState, url, HttpMethods.GET, "", contentType, username, password))
            {
                // allDone is one static field, so an overlapping transfer would replace it; these
                // transfers must run one after another. The event is closed and cleared after the
                // wait.
                allDone.WaitOne();
                allDone.Close(); allDone = null; //GC
                // An abort or error returns an empty list, even if some buffers were already
                // stored.
                if (WebRequestState.Continue)
                {
                    return reqState.FinalizeBuffers();
                }
                else
                    return new List<string>();
            }
            else
                return new List<string>();
        }

        /// <summary>
        /// FinalizeBuffers runs after any successful send, even when Continue was cleared; the
        /// return value reflects only Continue.
        /// </summary>
        private static bool MivazoGetFile(string url, string username, string password, string outPath)
        {
            MivazoWebRequestStateBinary reqState = new MivazoWebRequestStateBinary(BUFFER_SIZE, outPath);
            string contentType = reqState.ContentType();
            if (MivazoSendHTTPRequestWithCredentials(reqState, url, HttpMethods.GET, "", contentType, username, password))
            {
                ExceptionLoggingService.Instance.WriteLog(4, "MivazoGetFile>MivazoSendHTTPRequestWithCredentials succeeded");
                reqState.FinalizeBuffers();
                return WebRequestState.Continue ? true : false;
            }
            else
                return false;
        }
        /// <summary>
        /// As in MivazoGetFile, the binary state is finalized after the wait even when the transfer
        /// was aborted or failed, and the result is the Continue flag.
        /// </summary>
        private static bool AsyncGetFile(string url, string username, string password, string outPath)
        {
            WebRequestState reqState = new WebRequestStateBinary(BUFFER_SIZE, outPath);
            string contentType = reqState.ContentType();
            allDone = new ManualResetEvent(false);
            if (AsyncSendHTTPRequestWithCredentials(reqState, url, HttpMethods.GET, "", contentType, username, password))
            {
                allDone.WaitOne();
                allDone.Close(); allDone = null; //GC
                reqState.FinalizeBuffers();
                return WebRequestState.Continue ? true : false;
            }
            else
                return false;
        }

        // PostReqState is a way to indicate that a transfer has been aborted, order of callback is not certain
        // this is a bit of race-condition safeguard between ClsHelper.AbortTransfer and RequestStreamCallback        
        public static WebRequestState PostReqState = null;
        /// <summary>
        /// Uses the constructor without a buffer size, since a post only sends data. The result is
        /// true when the send succeeds and Continue remains set.
        /// </summary>
        private static bool MivazoPostJson(string url, string username, string password, string json)
        {
            MivazoWebRequestStateJson reqState = new MivazoWebRequestStateJson();
            string contentType = reqState.ContentType();
            return MivazoSendHTTPRequestWithCredentials(reqState, url, HttpMethods.POST, json, contentType, username, password) && WebRequestState.Continue;
        }
        /// <summary>
        /// Blocking JSON post: starts the request, records it in PostReqState, waits on allDone and
        /// then clears PostReqState.
        /// </summary>
        private static bool AsyncPostJson(string url, string username, string password, string json)
        {
            WebRequestState reqState = new WebRequestStateJson();
            string contentType = reqState.ContentType();
            allDone = new ManualResetEvent(false);
            if (AsyncSendHTTPRequestWithCredentials(reqState, url, HttpMethods.POST, json, contentType, username, password))
            {
                // Set only after the request has started; RequestStreamCallback clears it when it
                // proceeds.
                FileXferREST.PostReqState = reqState;
                allDone.WaitOne();
                allDone.Close(); allDone = null; //GC
                    FileXferREST.PostReqState = null;
                // True only when no callback cleared Continue, meaning no error, no abort and an
                // empty response body.
                if (WebRequestState.Continue)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Blocking request with Basic credentials and a 5-minute timeout. It returns the response,
        /// or null after logging any exception. A non-success status also lands in the catch,
        /// because GetResponse throws a WebException for it.
        /// </summary>
        public static HttpWebResponse SendHTTPRequestWithCredentials(string uri, HttpMethods method, string data, string contentType, string username, string password)
        {
            HttpWebResponse webResponse = null;

            try
            {
                WebRequest request = WebRequest.Create(uri);
                string s = username + ":" + password;
                string authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(s));

                request.Method = Enum.ToObject(typeof(HttpMethods), method).ToString();
                request.ContentType = contentType;
                request.Timeout = 300000;

                request.Headers["Authorization"] = "Basic " + authInfo;

                ((HttpWebRequest)request).Accept = contentType;
                ((HttpWebRequest)request).KeepAlive = false;
                ((HttpWebRequest)request).ProtocolVersion = HttpVersion.Version10; // avoids "unable to read data from the transport connection" errors
                // The default branch covers POST and every other method except GET and DELETE; the
                // body is written before GetResponse is called.
                switch (method)
                {
                    case HttpMethods.GET:
                    case HttpMethods.DELETE:
                        request.ContentLength = 0;
                        break; // Header-only
                    default:
                        byte[] buffer = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = buffer.Length; // details are in the actual data!

                        using (Stream stream = request.GetRequestStream())
                        {
                            stream.Write(buffer, 0, buffer.Length);
                        }
                        break;
                }
                // The as cast yields null if the response is not an HttpWebResponse.
                webResponse = request.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                // The log line holds the message, the inner exception and the stack trace at level
                // 1.
                string errMsg = string.Format("{0}; Inner Ex: {1}; Stack Trace: {2}", ex.Message, ex.InnerException, ex.StackTrace);
                ExceptionLoggingService.Instance.WriteLog(1, string.Format("From FileXferREST.SendHTTPRequestWithCredentials(): {0}", errMsg));
            }

            return webResponse;
        }

        /// <summary>
        /// Same as SendHTTPRequestWithCredentials but with no Authorization header; it records a
        /// coverage entry first and returns null on any exception.
        /// </summary>
        public static HttpWebResponse SendHTTPRequestNoCredentials(string uri, HttpMethods method, string data, string contentType)
        {
            ExceptionLoggingService.Instance.Coverage("FileXferREST.SendHTTPRequestNoCredentials");
            HttpWebResponse webResponse = null;

            try
            {
                WebRequest request = WebRequest.Create(uri);

                request.Method = Enum.ToObject(typeof(HttpMethods), method).ToString();
                request.ContentType = contentType;
                request.Timeout = 300000;

                ((HttpWebRequest)request).Accept = contentType;
                ((HttpWebRequest)request).KeepAlive = false;
                ((HttpWebRequest)request).ProtocolVersion = HttpVersion.Version10; // avoids "unable to read data from the transport connection" errors
                switch (method)
                {
                    case HttpMethods.GET:
                    case HttpMethods.DELETE:
                        request.ContentLength = 0;
                        break; // Header-only
                    default:
                        byte[] buffer = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = buffer.Length; // details are in the actual data!

                        using (Stream stream = request.GetRequestStream())
                        {
                            stream.Write(buffer, 0, buffer.Length);
                        }
                        break;
                }

                webResponse = request.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("{0}; Inner Ex: {1}; Stack Trace: {2}", ex.Message, ex.InnerException, ex.StackTrace);
                ExceptionLoggingService.Instance.WriteLog(1, string.Format("From FileXferREST.SendHTTPRequestNoCredentials(): {0}", errMsg));
            }

            return webResponse;
        }
    }
}
