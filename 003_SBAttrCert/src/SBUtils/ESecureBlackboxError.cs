using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// The library's base error class. ErrorCode and SupplErrorCode keep the codes the thrower
	/// gives; the format forms build the message with String.Format ({0}, {1}).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class ESecureBlackboxError : Exception
	{
		/// <summary>
		/// Codes that a constructor does not set stay 0.
		/// </summary>
		private int FErrorCode;
		private int FSupplErrorCode;

		public ESecureBlackboxError(string AMessage) : base(AMessage)
		{
		}

		public ESecureBlackboxError(int AErrorCode, string AMessage) : base(AMessage)
		{
			FErrorCode = AErrorCode;
		}

		/// <summary>
		/// string.Format throws FormatException when the format names an index beyond Args.
		/// </summary>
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

		/// <summary>
		/// With the flag set, (5, "Bad", true) gives the message "Bad (error code 5)".
		/// </summary>
		public ESecureBlackboxError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
			: base(AInsertErrorCodeToMessage ? AMessage + " (error code " + AErrorCode.ToString() + ")" : AMessage)
		{
			FErrorCode = AErrorCode;
		}

		/// <summary>
		/// For matching argument types, C# prefers these typed overloads over the params forms.
		/// </summary>
		public ESecureBlackboxError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(String.Format(AMessageFormat, Param1))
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

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, string Param1)
			: base(String.Format(AMessageFormat, Param1))
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, int Param1)
			: base(String.Format(AMessageFormat, Param1))
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(String.Format(AMessageFormat, Param1, Param2))
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(String.Format(AMessageFormat, Param1, Param2))
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(String.Format(AMessageFormat, Param1, Param2))
		{
			FErrorCode = AErrorCode;
		}

		public ESecureBlackboxError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(String.Format(AMessageFormat, Param1, Param2))
		{
			FErrorCode = AErrorCode;
		}

		/// <summary>
		/// Message-first forms; Fake only tells these apart from the code-first ones and is not kept.
		/// </summary>
		public ESecureBlackboxError(string Message, int Code, int Fake = 0) : base(Message)
		{
			FErrorCode = Code;
		}

		public ESecureBlackboxError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0)
			: base(InsertCodeToErrorMessage ? Message + " (error code " + Code.ToString() + ")" : Message)
		{
			FErrorCode = Code;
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
