using System;
using System.Runtime.InteropServices;

namespace SBSimpleSSL
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElSimpleSSLClientError : SBUtils.ESecureBlackboxError
	{
		/// <summary>
		/// Only keeps the code and message; no text is added to the message.
		/// </summary>
		public EElSimpleSSLClientError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
