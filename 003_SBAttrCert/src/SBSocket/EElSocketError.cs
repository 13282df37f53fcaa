using System;
using System.Runtime.InteropServices;

namespace SBSocket
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElSocketError : SBUtils.ESecureBlackboxError
	{
		public EElSocketError(string AMessage) : base(AMessage)
		{
		}

		/// <summary>
		/// Fake is passed through unchanged to the base error.
		/// </summary>
		public EElSocketError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
	}
}
