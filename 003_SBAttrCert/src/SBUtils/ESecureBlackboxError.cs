using System;

namespace SBUtils
{
	/// <summary>
	/// Base error class of the library.
	/// </summary>
	public class ESecureBlackboxError : Exception
	{
		private int FErrorCode;
		private int FSupplErrorCode;

		public ESecureBlackboxError(string AMessage) : base(AMessage)
		{
		}

		public ESecureBlackboxError(int AErrorCode, string AMessage) : base(AMessage)
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
			: base(AInsertErrorCodeToMessage ? AMessage + " (error code " + AErrorCode + ")" : AMessage)
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, params object[] Args)
			: base(string.Format(AMessageFormat, Args))
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AMessage)
		{
			FErrorCode = AErrorCode;
			FSupplErrorCode = ASupplErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, params object[] Args)
			: base(string.Format(AMessageFormat, Args))
		{
			FErrorCode = AErrorCode;
			FSupplErrorCode = ASupplErrorCode;
		}

		public int ErrorCode
		{
			get { return FErrorCode; }
		}

		public int SupplErrorCode
		{
			get { return FSupplErrorCode; }
		}
	}
}
