using System;
using System.Runtime.InteropServices;

namespace SBSymmetricCrypto
{
	/// <summary>
	/// Raised by symmetric ciphers and key materials.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElSymmetricCryptoError : SBCryptoProv.EElCryptoProviderError
	{
		/// <summary>
		/// Every constructor passes its arguments unchanged to EElCryptoProviderError; the
		/// overloads only mirror its forms.
		/// </summary>
		public EElSymmetricCryptoError(string AMessage) : base(AMessage)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// The format overloads are picked by the argument types. A string and an int in the same
		/// position select different constructors, and so does their order.
		/// </summary>
		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSymmetricCryptoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		/// <summary>
		/// Message-first forms. Fake is passed on only so that the matching base constructor is
		/// chosen.
		/// </summary>
		public EElSymmetricCryptoError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElSymmetricCryptoError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
