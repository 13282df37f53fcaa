using System;
using System.Runtime.InteropServices;

namespace SBHTTPAuth
{
	/// <summary>
	/// State of one authentication conversation: SSPI handles for NTLM, nonces and the request
	/// (URI, method number into HTTPCommandStrings, or a custom verb) for Digest.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	public struct AUTH_SEQ
	{
		public bool NewConversation;
		public bool HaveCredHandle;
		public bool HaveCtxtHandle;
		public bool UUEncodeData;
		public SBSSPI.SecHandle hCred;
		public SBSSPI.SecHandle hCtxt;
		public uint MaxToken;
		public string cNonce;
		public int cNonceCount;
		public string sNonce;
		public string RequestURI;
		public int RequestMethod;
		public string cRequest;
	}
}
