using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using PDAClient.Models;

namespace PDAClient.REST
{
    public partial class FileXferREST
    {
        public const int HTTP_UNAUTHORIZED = 401;

        /// <summary>
        /// Reports a failed transfer: the log gets the details, the progress bar (through the
        /// request's errorInfoCB, else FileXferREST.ProgressBar) the status code and the server's
        /// own message when its reply is a JSON error ({"Message": ...}). A 401 marks the login
        /// as refused, so the credentials form opens on the password next time.
        /// </summary>
        public static void HandleWebException(Exception ex, string location, WebRequestState reqState)
        {
            int code = 0;
            string desc = ex.Message;
            WebException wex = ex as WebException;
            if (wex != null && wex.Response is HttpWebResponse)
            {
                HttpWebResponse resp = (HttpWebResponse)wex.Response;
                code = (int)resp.StatusCode;
                desc = resp.StatusDescription;
                string body = "";
                try
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        body = sr.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    // no body to read
                }
                string serverMessage = ServerMessage(body);
                if (!string.IsNullOrEmpty(serverMessage))
                    desc = serverMessage;
                resp.Close();
            }
            else if (ex is SBUtils.ESecureBlackboxError)
            {
                code = ((SBUtils.ESecureBlackboxError)ex).ErrorCode;
            }
            else if (ex.Message.StartsWith("{"))
            {
                // a POST reply with a body (RespCallback raises it as the message)
                string serverMessage = ServerMessage(ex.Message);
                if (!string.IsNullOrEmpty(serverMessage))
                    desc = serverMessage;
            }

            if (code == HTTP_UNAUTHORIZED)
                WebRequestState.LoginUnauthorized = true;

            ExceptionLoggingService.Instance.WriteLog(1, "FileXferREST." + location + " error code=" + code + " '" + desc + "'"
                + (ex.InnerException != null ? " inner='" + ex.InnerException.Message + "'" : ""));

            WebRequestState.Continue = false;
            if (reqState != null && reqState.errorInfoCB != null)
                reqState.errorInfoCB(code, desc);
            else if (ProgressBar != null)
                ProgressBar.SetErrorMessage(code, desc);
        }

        /// <summary>
        /// The Message of a JSON error reply, or null when the text is not one.
        /// </summary>
        private static string ServerMessage(string body)
        {
            if (string.IsNullOrEmpty(body) || !body.TrimStart().StartsWith("{"))
                return null;
            // The parser counts each buffer as progress (DBInstance.ProgressInc); an error reply is
            // not, and the bar may not have its range yet (Progress then divides by zero).
            clsProgressBar bar = DBInstance.ProgressBar;
            DBInstance.ProgressBar = null;
            try
            {
                JsonServerException jse = new JsonServerException();
                List<string> jsonbodies = new List<string>();
                jsonbodies.Add(body.Trim());
                jse.ParseBuffers(jsonbodies, 0, true);
                ServerException se = jse.GetEntry();
                return se == null ? null : se.Message;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                DBInstance.ProgressBar = bar;
            }
        }
    }
}
