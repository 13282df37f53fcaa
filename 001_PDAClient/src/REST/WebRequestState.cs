using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;

// adapted from MSDN - show how to use asynchronous web requests for MFCs
namespace PDAClient.REST
{
    // Abstract interface to buffers and streams for web messaging
    public abstract class WebRequestStateInterface
    {
        // Adds to the buffers, this should handle all inputs, from binary to ascii to json to xml
        // buffsize indicates the number of bytes to read/write from this point.
        public abstract void StoreBuffer(int bytesRead);

        // Write the messages to a string, this is done, because for large files and binary, we don't really want to parse it all this way.  
        // Very large json return messages may be broken down into several sets of buffers.
        public abstract List<string> FinalizeBuffers();

        // The content type to map the request to
        public abstract string ContentType();
    }

    // Adapted from MSDN for use with the HttpWebRequest, manages the state of the HttpWeb
    // Has the interface for the interactions and statemanagement into binary/json etc, all those options
    public class WebRequestState : WebRequestStateInterface
    {
        // stores/maintains the request/response objects that may be modified as needed (or moved)
        protected HttpWebRequest _request;
        protected int _bufalloc;
        protected HttpWebResponse _response;

        // Don't want to move this token between threads either, v1.0.0.5
        // recurrent requests are terminated if specified
        public static bool Continue;

        public static bool LoginUnauthorized;

        // proper property acces for the _responses
        public HttpWebRequest request { get { return _request; } set { _request = value; } }
        public HttpWebResponse response { get { return _response; } set { _response = value; } }

        public HttpMethods method;

        public int bytesRead;
        public long totalBytes;
        public double progIncrement;

        // These are public, we use this to handle the buffer storage in external functions.
        public Stream streamHttp = null;
        // read/write stream
        public byte[] bufferData;
        public string postResponse;  // string read/write
        public ResponseInfoDelegate respInfoCB;
        public ErrorInfoDelegate errorInfoCB;
        public ProgressDelegate progCB;
        public DoneDelegate doneCB;

        #region WebRequestState constructors

        public WebRequestState()
        {
            // These flags are static, so creating any new state resets them for every request in
            // progress.
            Continue = true;
            LoginUnauthorized = false;
            bytesRead = 0;
            streamHttp = null;
        }

        public WebRequestState(int buffSize)
        {
            Continue = true;
            LoginUnauthorized = false;
            bytesRead = 0;
            // Reads fill this buffer and StoreBuffer then takes its first bytesRead bytes, so a
            // read must never be larger than buffSize.
            bufferData = new byte[buffSize];
            _bufalloc = buffSize;
            streamHttp = null;
        }
        #endregion
        //https://msdn.microsoft.com/en-us/library/debx8sh9.aspx

        public override void StoreBuffer(int bytesRead)
        {
            // The base holds no storage, so each content type must override these three members.
            throw new NotSupportedException();
        }

        public override List<string> FinalizeBuffers()
        {
            throw new NotSupportedException();
        }

        public override string ContentType()
        {
            throw new NotSupportedException();
        }
    }

    // This version is the basic Json version that simply stores the buffers into the list, when complete
    // And will call a cb function, that will be provided if the option is STORE, if the option is JSON PARSE
    // then all these buffers will be added to a Json Parser that is stored as a temporary table to be spanned, when then is complete
    // the table will be optimally stored.
    public class WebRequestStateJson : WebRequestState
    {
        public List<string> ls;
        public clsJsonParse jparse;

        // Stores the s:r:i:n:g:####,s:r:i:n:g:##,s#,s#,s#,s#},s:r:i:n:g:####,s:r:i:n:g:##,s#,s#,s#,s#}]
        private string _bufferOverflow = "";

        // Parses strings and binary -1 files, large data sets may need to be partitioned to limit the ram utilized.

        public WebRequestStateJson()
        {
        }

        public WebRequestStateJson(int buffSize) : base(buffSize)
        {
            ls = new List<string>();
        }

        public override void StoreBuffer(int bytesRead)
        {
            // Join all these strings with a byte to string cast.
            string input = _bufferOverflow + Encoding.UTF8.GetString(bufferData, 0, bytesRead);
            // The answer ends here, either with a closed array or with an empty array, so
            // everything carried so far is emitted and nothing stays behind.
            if (input.EndsWith("}]") || (input == "[]"))
            {
                if (jparse != null) // this should be faster than the action delegator, since there is 1 action to be done.
                    jparse.CacheBuffer(jparse.ReplaceRawFieldNames(input));
                else
                    ls.Add(input);
                _bufferOverflow = "";
            }
            else
            {
                // Cut at the last record boundary so only whole records are emitted. For
                // "[{a},{b},{c" the index lands on the brace after b: "[{a},{b}" is emitted and
                // "{c" is carried over, and the comma between them is dropped.
                int idxBreak = input.LastIndexOf("},{");
                if (idxBreak >= 0)
                {
                    // Before we copy it, we need to properly terminate the json.. {...},{"mu...  
                    if (jparse != null)
                        jparse.CacheBuffer(jparse.ReplaceRawFieldNames(input.Substring(0, idxBreak + 1)));
                    else
                        ls.Add(input.Substring(0, idxBreak + 1));
                    // Skip the "}," so the carried text starts at the opening brace of the
                    // unfinished record.
                    _bufferOverflow = input.Substring(idxBreak + 2);
                }
                else
                    _bufferOverflow = input;
            }
        }

        /// <summary>
        /// Whatever is left after the last boundary is appended here, so the last entry may not end
        /// with "}]".
        /// </summary>
        public override List<string> FinalizeBuffers()
        {
            if (_bufferOverflow.Length > 0)
            {
                if (jparse != null)
                    ls.Add(jparse.ReplaceRawFieldNames(_bufferOverflow));
                else
                    ls.Add(_bufferOverflow);
                _bufferOverflow = "";
            }
            // The list returned is the same instance the chunks were added to, not a copy.
            return ls;
        }

        public override string ContentType()
        {
            return "application/json";
        }
    }

    public class MivazoWebRequestStateBinary : MivazoWebRequestStateJson
    {
        // storage for binary data
        private FileStream _fileStream;

        public MivazoWebRequestStateBinary(int buffSize, string outPath) : base(buffSize)
        {
            // Any earlier file at this path is removed and a new empty one is created before the
            // write stream is opened, so every download starts from zero bytes.
            if (File.Exists(outPath))
                File.Delete(outPath);
            using (_fileStream = File.Create(outPath))
            {
                _fileStream.Close();
            }
            // This stream stays open until FinalizeBuffers closes it.
            _fileStream = File.OpenWrite(outPath);
            bTotalAlreadySet = true;
        }

        public override void StoreBuffer(int bytesRead)
        {
            // writes the buffer to the file
            _fileStream.Write(bufferData, 0, bytesRead);
            // Flushing after each chunk keeps the file on disk in step with the bytes received so
            // far.
            _fileStream.Flush();
        }

        public override List<string> FinalizeBuffers()
        {
            // Setting the stream to null lets a second call return without touching a closed
            // stream. Binary answers return no strings.
            if (_fileStream != null)
            {
                _fileStream.Close();
                _fileStream = null;
            }
            return null;
        }

        public override string ContentType()
        {
            return "application/octet-stream";
        }
    }

    // Stores data from web requests to a file
    public class WebRequestStateBinary : WebRequestState
    {
        // storage for binary data
        private FileStream _fileStream;

        /// <summary>
        /// Any earlier file at this path is removed and a new empty one is created before the write
        /// stream is opened, so every download starts from zero bytes.
        /// </summary>
        public WebRequestStateBinary(int buffSize, string outPath) : base(buffSize)
        {
            if (File.Exists(outPath))
                File.Delete(outPath);
            using (_fileStream = File.Create(outPath))
            {
                _fileStream.Close();
            }
            _fileStream = File.OpenWrite(outPath);
        }

        public override void StoreBuffer(int bytesRead)
        {
            // writes the buffer to the file
            _fileStream.Write(bufferData, 0, bytesRead);
            // Flushing after each chunk keeps the file on disk in step with the bytes received so
            // far.
            _fileStream.Flush();
        }

        public override List<string> FinalizeBuffers()
        {
            // Setting the stream to null lets a second call return without touching a closed
            // stream. Binary answers return no strings.
            if (_fileStream != null)
            {
                _fileStream.Close();
                _fileStream = null;
            }
            return null;
        }

        public override string ContentType()
        {
            return "application/octet-stream";
        }
    }
}
