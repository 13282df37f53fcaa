/*
 * Plain data holders for update information. UpdateFileInfo describes one file, UpdateFiles groups
 * a list of them with messages and a state, and ServerException holds the text fields of an
 * exception. Setting FullFileName splits it at its last dot into FileName and Ext, which are
 * read-only and always follow it.
 */
using System;
using System.Collections.Generic;

namespace PDAClient.Models
{

    public class UpdateFileInfo
    {
        private string _FullFileName;
        private string _FileName;
        private string _Ext;

        public UpdateFileInfo()
        {
        }
        public string Version { get; set; }
        public long FileSize { get; set; }

        public string FileSize_str
        {
            get { return FileSize.ToString(); }
            // The text is parsed as a 32-bit integer, so sizes beyond that range can't be set
            // through this property.
            set { FileSize = HHSUtils2.TryConvertToInt32(value); }
        }
        public string FullFileName
        {
            get { return _FullFileName; }
            set
            {
                _FullFileName = value;
                // Example: "app.v2.cab" gives last 6, FileName "app.v2" and Ext "cab"; null, empty
                // or a name with no dot sets both to empty.
                int last = !string.IsNullOrEmpty(value) ? value.LastIndexOf(".") : -1;
                if (last < 0)
                {
                    _FileName = "";
                    _Ext = "";
                }
                else
                {
                    _FileName = value.Substring(0, last);
                    _Ext = value.Substring(last+1);
                }
            }
        }
        public string FileName {get { return _FileName; } }
        public string Ext { get { return _Ext; } }
    }
    public class UpdateFiles
    {
        public string UpdateMessage;
        public string UpdateMessage2;
        public string MenuMessage;
        public UpdateState State;
        public List<UpdateFileInfo> UpdateFileList;

        public UpdateFiles()
        {
        }
    }

    public class ServerException
    {

        public ServerException()
        {
        }
        public string Message; 
        public string ExceptionMessage;
        public string ExceptionType;
        public string StackTrace;
    }
}
