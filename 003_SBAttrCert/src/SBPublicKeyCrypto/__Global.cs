/*
 * Error message texts, scheme name constants and default XML element names for key parameters,
 * plus Base64 and minimal XML helpers. ParseXmlString removes comments with pc, uses pd to read
 * the root element and check its local name, then calls pd repeatedly on the root's content; each
 * child whose local name matches an entry of ParamNames is Base64-decoded by
 * ConvertFromBase64String into the result slot with the same index. ConvertToBase64String is the
 * encoding counterpart and drops leading zero bytes before encoding.
 */
using System;
using SBUtils;
using SBConstants;
using SBStringList;
using SBStrUtils;
using SBX509;
using SBCryptoProvBuiltIn;
using SBAlgorithmIdentifier;
using SBHMAC;
using SBRC4;
using SBRandom;
using SBCryptoProvManager;
using SBPublicKeyCrypto;
using SBDSA;
using SBMath;
using SBCryptoProv;
using SBEncoding;
using SBCryptoProvDefault;

namespace SBPublicKeyCrypto
{
	using TSByteArray = System.Byte[];

	/// <summary>
	/// Defines routines that support the public key cryptography units.
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// Message texts passed to EElPublicKeyCryptoError; the two "{0}" entries are format
		/// strings that expect one argument.
		/// </summary>
		internal const string SUnsupportedOperation = "Unsupported operation";
		internal const string SBufferTooSmall = "Output buffer is too small";
		internal const string SInternalError = "Internal error";
		internal const string SUnsupportedAlgorithm = "Unsupported algorithm: {0}";
		internal const string SUnsupportedAlgorithmInt = "Unsupported algorithm: {0}";
		internal const string SNotASigningAlgorithm = "Algorithm does not support signing";
		internal const string SFailedBase64Encode = "Encode to Base64 failed.";
		internal const string SFailedBase64Decode = "Decode from Base64 failed.";
		internal const string SInvalidPEM = "Invalid PEM data";
		internal const string SInvalidXML = "Invalid XML string";
		internal const string SPEMWriteError = "PEM write error";
		internal const string SInvalidKeyMaterialType = "Invalid key material type";
		internal const string SInvalidPublicKey = "Invalid public key";
		internal const string SInvalidSecretKey = "Invalid secret key";
		internal const string SInvalidPassphrase = "Invalid passphrase";
		
		internal const string SInputTooLong = "Input is too long";
		internal const string SPublicKeyNotFound = "Public key not found";
		internal const string SSecretKeyNotFound = "Secret key not found";
		internal const string SBadKeyMaterial = "Bad key material";
		internal const string SOnlyDetachedSigningSupported = "Only detached signatures are supported";
		internal const string SInvalidBase64Encoding = "Invalid Base64 encoding";
		internal const string SUnsupportedKeyMaterial = "Unsupported key material";
		internal const string SAsyncOperationFailed = "Async operation failed";
		internal const string SAsyncOperationPending = "Async operation pending";
		internal const string SNoAsyncOperationPending = "No async operation pending";
		internal const string SIncorrectFunctionCall = "Incorrect function call";
		internal const string SInvalidKeyParameters = "Invalid key parameters";
		internal const string SInvalidAlgorithmIdentifier = "Invalid algorithm identifier";

		/// <summary>
		/// Byte-array constants naming the "pkcs#1", "oaep" and "pss" schemes.
		/// </summary>
		internal static readonly SBConstants.TByteArrayConst SB_ALGSCHEME_PKCS1 = (SBConstants.TByteArrayConst)"pkcs#1";

		internal static readonly SBConstants.TByteArrayConst SB_ALGSCHEME_OAEP = (SBConstants.TByteArrayConst)"oaep";

		internal static readonly SBConstants.TByteArrayConst SB_ALGSCHEME_PSS = (SBConstants.TByteArrayConst)"pss";

		internal static int SB_PKC_BUFFER_SIZE = 65536;

		
		// default values of XML names for params
		public static readonly string[] xmlRSAParamNames = new string[]{"Modulus", "Exponent", "D", "P", "Q", "DP", "DQ", "InverseQ"};
		
		/// <summary>
		/// Order matters: ParseXmlString returns values at the index of the matching name, so for
		/// this array result[0] holds P and result[4] holds X.
		/// </summary>
		public static readonly string[] xmlDSAParamNames = new string[]{"P", "Q", "G", "Y", "X"};
		
		public static readonly string[] xmlDHParamNames = new string[]{"P", "G", "Y", "X", "Generator", "Public"};
		
		public static readonly string[] xmlElGamalParamNames = new string[]{"P", "G", "Y", "X", "Generator", "Public"};


		/// <summary>
		/// Drops leading zero bytes before encoding: {0,0,1} is encoded as {1}. An empty or
		/// all-zero buffer gives "" rather than an encoded zero.
		/// </summary>
		internal static string ConvertToBase64String(byte[] Buf)
		{
			string result = "";
			
			byte[] tmp = null;
			int len;
			int i;
			byte[] nBuf = null;
			
			len = 0;
			while (len < SBUtils.__Global.ArrayLength(Buf) && Buf[len] == 0)
				len++;
			if (len > 0)
			{
				i = len;
				len = SBUtils.__Global.ArrayLength(Buf) - len;
				SBUtils.__Global.SetLength(ref tmp, len);
				if (len > 0)
				{
					SBUtils.__Global.SBMove(Buf, i, tmp, 0, len);
				}
			}
			else
			{
				// With no leading zeros the whole buffer is copied, so the caller's array is never
				// touched by the release at the end.
				tmp = SBUtils.__Global.CloneArray(Buf);
			}
			
			if (SBUtils.__Global.ArrayLength(tmp) == 0)
			{
				result = "";
				return result;
			}
			
			i = 0;
			// Two-pass encode: the first call runs with an unallocated output and i = 0, and the
			// value it leaves in i is used to size nBuf; only the second call's result is checked,
			// and nBuf is trimmed again to the length that call reports.
			SBEncoding.__Global.Base64Encode(tmp, ref nBuf, ref i, false);
			SBUtils.__Global.SetLength(ref nBuf, i);

			if (!SBEncoding.__Global.Base64Encode(tmp, ref nBuf, ref i, false))
			{
				throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SFailedBase64Encode);
			}
			
			SBUtils.__Global.SetLength(ref nBuf, i);
			result = SBUtils.__Global.StringOfBytes(nBuf);
			SBUtils.__Global.ReleaseArrays(ref tmp, ref nBuf);
			
			return result;
		}
		
		/// <summary>
		/// Null or empty input gives an empty array instead of an exception.
		/// </summary>
		internal static byte[] ConvertFromBase64String(string S)
		{
			byte[] result = default(byte[]);
			
			byte[] Arr = default(byte[]);
			int i;
			int tmp, nLen;
			
			if (string.IsNullOrEmpty(S))
			{
				SBUtils.__Global.SetLength(ref result, 0);
				return result;
			}
			
			SBUtils.__Global.SetLength(ref Arr, S.Length);
			i = 0;
			// Keeps only characters whose byte value is above 32 and which are not whitespace, so
			// line breaks and indentation inside XML text are removed before decoding.
			for (tmp = 0; tmp <= S.Length - 1; tmp++)
			{
				if ((((byte) S[tmp]) > 32) && (!char.IsWhiteSpace(S[tmp])))
				{
					Arr[i] = (byte) S[tmp];
					i++;
				}
			}
			SBUtils.__Global.SetLength(ref Arr, i);
			nLen = 0;
			// Same two-pass pattern as encoding: the first call sizes result through nLen; the
			// second call must return 0 or the input is rejected as invalid Base64.
			SBEncoding.__Global.Base64Decode(Arr, ref result, ref nLen);
			SBUtils.__Global.SetLength(ref result, nLen);
			
			if (SBEncoding.__Global.Base64Decode(Arr, ref result, ref nLen) != 0)
			{
				throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SFailedBase64Decode);
			}
			
			SBUtils.__Global.SetLength(ref result, nLen);
			
			SBUtils.__Global.ReleaseArray(ref Arr);
			
			return result;
		}

		/// <summary>
		/// Example: "&lt;RSAKeyValue&gt;&lt;Exponent&gt;AQAB&lt;/Exponent&gt;&lt;/RSAKeyValue&gt;"
		/// with KeyValueName "RSAKeyValue" and the RSA names fills slot 1 with {1,0,1} and leaves
		/// every other slot null. Unknown child names are skipped, and a repeated name overwrites
		/// the earlier value.
		/// </summary>
		internal static byte[][] ParseXmlString(string Str, string KeyValueName, string[] ParamNames)
		{
			byte[][] result = default(byte[][]);
			
			string cStr;
			string LocalName = null;
			int CurPos, tmp;
			
			cStr = pc(Str);
			CurPos = 0;
			// After this call cStr holds only the root element's inner text, so the loop below
			// walks its children starting again from position 0.
			cStr = pd(cStr, ref LocalName, ref CurPos);
			if (LocalName != KeyValueName)
			{
				throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
			}
			
			SBUtils.__Global.SetLength(ref result, SBUtils.__Global.ArrayLength(ParamNames));
			
			CurPos = 0;
			// pd moves CurPos to Length - 1 or beyond once no further '<' is found, which ends
			// this loop.
			while (CurPos < cStr.Length - 1)
			{
				Str = pd(cStr, ref LocalName, ref CurPos);
				for (tmp = 0; tmp <= SBUtils.__Global.ArrayLength(ParamNames) - 1; tmp++)
				{
					if (LocalName == ParamNames[tmp])
					{
						result[tmp] = ConvertFromBase64String(Str);
						break;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Removes every "&lt;!--...--&gt;" block by always taking the first "&lt;!--" and the
		/// first "--&gt;" in the current text: "a&lt;!--x--&gt;b" becomes "ab". A "--&gt;" that is
		/// missing or that comes before the "&lt;!--" is rejected.
		/// </summary>
		private static string pc(string Str)
		{
			string result = default(string);
			
			int StartPos, EndPos;
			result = Str;
			StartPos = SBStrUtils.__Global.StringIndexOf(result, "<!--");
			while (StartPos >= 0)
			{
				EndPos = SBStrUtils.__Global.StringIndexOf(result, "-->");
				if (EndPos < 0 || EndPos < StartPos)
				{
					throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
				}

				// EndPos + 3 skips the three characters of "-->".
				result = SBStrUtils.__Global.StringSubstring(result, 0, StartPos - 0) + SBStrUtils.__Global.StringSubstring(result, EndPos + 3);
				StartPos = SBStrUtils.__Global.StringIndexOf(result, "<!--");
			}
			
			return result;
		}
		
		/// <summary>
		/// Reads the next element at or after CurPos, returns its inner text and sets LocalName to
		/// the tag name without any "prefix:" part. It then moves CurPos past the element. Example:
		/// for "&lt;P&gt;xy&lt;/P&gt;" and CurPos 0 it returns "xy", sets LocalName to "P" and sets
		/// CurPos to 9.
		/// </summary>
		private static string pd(string Str, ref string LocalName, ref int CurPos)
		{
			string result = default(string);
			
			int StartPos;
			int EndPos;
			string StartTag;
			
			StartPos = CurPos;
			while ((StartPos < Str.Length - 1) && (Str[StartPos] != '<'))
				StartPos++;
			
			// No '<' before the last character: empty name and text are returned, and the caller
			// treats this as the end of input.
			if ((StartPos >= Str.Length - 1))
			{
				CurPos = StartPos;
				LocalName = "";
				result = "";
				return result;
			}
			
			StartPos++;
			CurPos = StartPos;
			
			EndPos = -1;
			// The tag name runs until a control or space character, '>' or '/'. A ':' inside it
			// marks the prefix, so "ds:Modulus" yields LocalName "Modulus", and a second ':' is
			// rejected.
			while ((StartPos < Str.Length - 1) && (((char) Str[StartPos]) > 32) && (Str[StartPos] != '>') && (Str[StartPos] != '/'))
			{
				StartPos++;
				if (Str[StartPos] == ':')
				{
					if (EndPos >= 0)
					{
						throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
					}
					EndPos = StartPos;
				}
			}
			if (StartPos == CurPos)
			{
				throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
			}
			
			StartTag = SBStrUtils.__Global.StringSubstring(Str, CurPos, StartPos - CurPos);
			if (EndPos >= 0)
			{
				LocalName = SBStrUtils.__Global.StringSubstring(Str, EndPos + 1, StartPos - EndPos - 1);
			}
			else LocalName = StartTag;
			
			// Attributes are skipped without being read, up to the '>' or '/' that closes the
			// start tag.
			while ((StartPos < Str.Length - 1) && (Str[StartPos] != '>') && (Str[StartPos] != '/'))
				StartPos++;
			if ((StartPos >= Str.Length - 1))
			{
				throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
			}
			
			// A self-closing "<X/>" has empty content and CurPos moves just past the '>'.
			if (Str[StartPos] == '/')
			{
				StartPos++;
				if (StartPos >= Str.Length - 1 || Str[StartPos] != '>')
				{
					throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
				}
				result = "";
				CurPos = StartPos + 1;
				return result;
			}
			
			// The closing tag is searched for from the start of the string using the full prefixed
			// name. If the first match lies before the start tag's end, the XML is rejected.
			EndPos = SBStrUtils.__Global.StringIndexOf(Str, "</" + StartTag + ">");
			if (EndPos < StartPos)
			{
				throw new EElPublicKeyCryptoError(SBPublicKeyCrypto.__Global.SInvalidXML);
			}
			
			result = SBStrUtils.__Global.StringSubstring(Str, StartPos + 1, EndPos - StartPos - 1);
			// Skips the closing tag: the tag name plus the three characters of "</" and ">".
			CurPos = EndPos + StartTag.Length + 3;

			return result;
		}
	} // End of Global
} // End of namespace SBPublicKeyCrypto
