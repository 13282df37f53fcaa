using System;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBEncoding
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const int BASE64_DECODE_OK = 0;
		public const int BASE64_DECODE_INVALID_CHARACTER = 1;
		public const int BASE64_DECODE_WRONG_DATA_SIZE = 2;
		public const int BASE64_DECODE_NOT_ENOUGH_SPACE = 3;

		/// <summary>
		/// Base64 of the input; with WrapLines a CRLF follows every 64 characters.
		/// </summary>
		public static string Base64EncodeArray(byte[] InBuf, bool WrapLines)
		{
			if (InBuf == null || InBuf.Length == 0)
				return "";
			string S = Convert.ToBase64String(InBuf);
			if (!WrapLines)
				return S;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < S.Length; i += 64)
			{
				if (i > 0)
					sb.Append("\r\n");
				sb.Append(S, i, Math.Min(64, S.Length - i));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes the Base64 text of InBuf into OutBuf. When OutBuf holds fewer than the needed
		/// bytes, OutSize is set to the size needed and false comes back; otherwise OutSize is the
		/// size written.
		/// </summary>
		public static bool Base64Encode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize, bool WrapLines)
		{
			byte[] Text = Encoding.ASCII.GetBytes(Base64EncodeArray(InBuf, WrapLines));
			return SBUtils.__Global.CopyOut(Text, ref OutBuf, ref OutSize);
		}

		/// <summary>
		/// Decodes Base64 text (whitespace is skipped); an error comes back as an exception with
		/// the decoding result code in its ErrorCode.
		/// </summary>
		public static byte[] Base64DecodeArray(string S)
		{
			byte[] Result;
			int Code = DecodeText(S, out Result);
			if (Code != BASE64_DECODE_OK)
				throw new ESecureBlackboxError(Code, "Invalid Base64 data");
			return Result;
		}

		/// <summary>
		/// Decodes Base64 text given as single bytes into OutBuf. Returns BASE64_DECODE_OK, or
		/// BASE64_DECODE_NOT_ENOUGH_SPACE with OutSize set to the size needed, or an error code.
		/// </summary>
		public static int Base64Decode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize)
		{
			return DecodeInto(SBUtils.__Global.StringOfBytes(InBuf), ref OutBuf, ref OutSize);
		}

		/// <summary>
		/// As Base64Decode, for Base64 text given in UTF-16LE.
		/// </summary>
		public static int Base64UnicodeDecode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize)
		{
			return DecodeInto(SBUtils.__Global.WideStringOf(InBuf), ref OutBuf, ref OutSize);
		}

		private static int DecodeInto(string S, ref byte[] OutBuf, ref int OutSize)
		{
			byte[] Data;
			int Code = DecodeText(S, out Data);
			if (Code != BASE64_DECODE_OK)
				return Code;
			return SBUtils.__Global.CopyOut(Data, ref OutBuf, ref OutSize) ? BASE64_DECODE_OK : BASE64_DECODE_NOT_ENOUGH_SPACE;
		}

		private static int DecodeText(string S, out byte[] Data)
		{
			Data = new byte[0];
			if (S == null)
				return BASE64_DECODE_OK;
			StringBuilder sb = new StringBuilder(S.Length);
			foreach (char c in S)
			{
				if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\0')
					continue;
				if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '='))
					return BASE64_DECODE_INVALID_CHARACTER;
				sb.Append(c);
			}
			if (sb.Length % 4 != 0)
				return BASE64_DECODE_WRONG_DATA_SIZE;
			try
			{
				Data = Convert.FromBase64String(sb.ToString());
			}
			catch (FormatException)
			{
				return BASE64_DECODE_INVALID_CHARACTER;
			}
			return BASE64_DECODE_OK;
		}

		/// <summary>
		/// Bytes of a hex string (two digits per byte, either case, whitespace skipped); text with
		/// other characters or an odd number of digits throws.
		/// </summary>
		public static byte[] Base16DecodeString(string S)
		{
			StringBuilder Digits = new StringBuilder();
			foreach (char c in S ?? "")
				if (!char.IsWhiteSpace(c))
					Digits.Append(c);
			if (Digits.Length % 2 != 0)
				throw new ESecureBlackboxError("Invalid hex string");
			byte[] Result = new byte[Digits.Length / 2];
			for (int i = 0; i < Result.Length; i++)
			{
				int Hi = HexValue(Digits[2 * i]), Lo = HexValue(Digits[2 * i + 1]);
				if (Hi < 0 || Lo < 0)
					throw new ESecureBlackboxError("Invalid hex string");
				Result[i] = (byte)((Hi << 4) | Lo);
			}
			return Result;
		}

		private static int HexValue(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1;
		}
	}
}
