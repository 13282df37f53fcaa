using System;
using System.IO;

namespace SBOCSPClient
{
    /// <summary>
    /// The OCSP client (TElOCSPClient-compatible) component designed to communicate with local OCSP responders.
    /// </summary>
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElFileOCSPClient : SBOCSPClient.TElOCSPClient
    {
        private TSBOCSPValidationNeededEvent FOnOCSPValidationNeeded;

        /// <summary>
        /// Returns True if the supplied location is supported.
        /// </summary>
        /// <param name="URI">The URI to check for support.</param>
        /// <returns>True if the supplied location is supported, otherwise False.</returns>
        public override bool SupportsLocation(string URI)
        {
            bool Result = false;
            return Result;
        }

        /// <summary>
        /// Passes the OCSP request to the <see cref="E:SBOCSPClient.TElFileOCSPClient.OnOCSPValidationNeeded"/> handler and processes the returned reply.
        /// </summary>
        /// <param name="ServerResult">The return value of the server.</param>
        /// <param name="Reply">The reply supplied by the handler.</param>
        /// <returns>The result code of the operation.</returns>
        public override int PerformRequest(ref short ServerResult, ref byte[] Reply)
        {
            TElFileOCSPClient _this = this;
            
            
            MemoryStream RequestStream = null, ResponseStream = null;
            byte[] Request = null;
            bool Handled = false;


            int result = 0;
            // Without a handler there is nothing to answer the request, so the call fails with a
            // distinct code before any stream is allocated.
            if (FOnOCSPValidationNeeded == null)
            {
                result = 79877;
                return result;
            }

            RequestStream = new MemoryStream();
            ResponseStream = new MemoryStream();
            try
            {
                // The request is built before the handler runs; a null request is written as zero
                // bytes, so the handler then sees an empty stream.
                _this.CreateRequest(ref Request);
                RequestStream.Write(Request, 0, Request != null ? Request.Length : 0);
                // Rewind so the handler reads the request from its start rather than from the end
                // left by Write.
                RequestStream.Position = 0;
                // Handled starts as true, so a handler that never touches the flag counts as
                // having answered; only an explicit false yields the not-handled code.
                Handled = true;
                FOnOCSPValidationNeeded(this, _this.URL, RequestStream, ResponseStream, ref Handled);

                if (!Handled)
                {
                    result = 79878;
                    return result;
                }

                // Reply is sized to exactly the bytes the handler wrote into the response stream,
                // whatever it held on entry.
                SBUtils.__Global.SetLength(ref Reply, (int) ResponseStream.Length);
                // An empty response is reported with its own code rather than passed to reply
                // processing.
                if (Reply == null || Reply.Length == 0)
                {
                    result = 79875;
                    return result;
                }

                // The handler leaves the position at the end of what it wrote; rewinding is needed
                // or Read would copy nothing.
                ResponseStream.Position = 0;
                ResponseStream.Read(Reply, 0, Reply != null ? Reply.Length : 0);
                result = _this.ProcessReply(Reply, ref ServerResult);
            }
            finally
            {
                // Both streams are freed on every path, including the early returns for unhandled
                // and empty replies.
                object temp1 = RequestStream;
                SBUtils.__Global.FreeAndNil(ref temp1);
                RequestStream = (MemoryStream) temp1;

                object temp2 = ResponseStream;
                SBUtils.__Global.FreeAndNil(ref temp2);
                ResponseStream = (MemoryStream) temp2;
            }

            return result;
        }

        /// <summary>
        /// Handlers are multicast; with several attached, each is called in turn with the same ref
        /// flag, and the value left by the last one decides.
        /// </summary>
        public event TSBOCSPValidationNeededEvent OnOCSPValidationNeeded
        {
            add
            {
                FOnOCSPValidationNeeded = Delegate.Combine(FOnOCSPValidationNeeded, value) as TSBOCSPValidationNeededEvent;
            }
            remove
            {
                FOnOCSPValidationNeeded = Delegate.Remove(FOnOCSPValidationNeeded, value) as TSBOCSPValidationNeededEvent;
            }
        }

        public TElFileOCSPClient(SBUtils.TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElFileOCSPClient()
        {
        }
    }
}
