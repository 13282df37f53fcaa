namespace PDAClient
{
    public class VersionConstants
    { 
        /// <summary>
        /// This is the version string reported by the app.
        /// </summary>
        public const string Version = "1.5.2.3";
        public const string Copyright = "Copyright 2006-2018 Contoso Fieldware, Inc. All rights reserved.";
    }
}
