using System;
using System.Runtime.InteropServices;

namespace SBHTTPSClient
{
	/// <summary>
	/// Header values a client sends with each request. Authorization goes out as given (e.g.
	/// "Basic " + base64 of "user:password"); ContentType goes out only with a request body.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElHTTPRequestParams
	{
		private string FAuthorization;
		private string FAccept;
		private string FContentType;

		public TElHTTPRequestParams()
		{
			FAuthorization = "";
			FAccept = "";
			FContentType = "";
		}

		public string Authorization
		{
			get { return FAuthorization; }
			set { FAuthorization = value; }
		}

		public string Accept
		{
			get { return FAccept; }
			set { FAccept = value; }
		}

		public string ContentType
		{
			get { return FContentType; }
			set { FContentType = value; }
		}
	}
}
