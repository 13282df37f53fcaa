using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using SBUtils;

namespace SBPEM
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElPEMError : ESecureBlackboxError
	{
		public EElPEMError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}

	/// <summary>
	/// PEM blocks: "-----BEGIN label-----", optional RFC 1421 headers, Base64 body, "-----END
	/// label-----". Encrypted blocks use OpenSSL's traditional scheme: Proc-Type 4,ENCRYPTED and
	/// DEK-Info cipher,IV; the key is MD5-derived from the passphrase and the first 8 IV bytes.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const int PEM_DECODE_RESULT_OK = 0;
		public const int PEM_DECODE_RESULT_INVALID_FORMAT = 7425;
		public const int PEM_DECODE_RESULT_INVALID_PASSPHRASE = 7426;
		public const int PEM_DECODE_RESULT_NOT_ENOUGH_SPACE = 7427;
		public const int PEM_DECODE_RESULT_UNKNOWN_CIPHER = 7428;

		private const string BeginMark = "-----BEGIN ";
		private const string EndMark = "-----END ";
		private const string Dashes = "-----";

		/// <summary>
		/// Writes InBuf as a PEM block with the given label into OutBuf, encrypted with
		/// DES-EDE3-CBC under Passphrase when Encrypt is set. When OutBuf holds fewer than the
		/// needed bytes, OutSize is set to the size needed and false comes back.
		/// </summary>
		public static bool Encode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize, string Header, bool Encrypt, string Passphrase)
		{
			StringBuilder sb = new StringBuilder();
			byte[] Data = InBuf ?? new byte[0];
			sb.Append(BeginMark).Append(Header).Append(Dashes).Append('\n');
			if (Encrypt)
			{
				byte[] IV = new byte[8];
				SBRandom.__Global.SBRndGenerate(IV, 0, IV.Length);
				using (SymmetricAlgorithm Alg = TripleDES.Create())
				{
					Alg.Key = DeriveKey(Passphrase, IV, 24);
					Alg.IV = IV;
					Data = Crypt(Alg, Data, true);
				}
				sb.Append("Proc-Type: 4,ENCRYPTED\n");
				sb.Append("DEK-Info: DES-EDE3-CBC,").Append(SBUtils.__Global.BinaryToString(IV)).Append("\n\n");
			}
			string Body = Convert.ToBase64String(Data);
			for (int i = 0; i < Body.Length; i += 64)
				sb.Append(Body, i, Math.Min(64, Body.Length - i)).Append('\n');
			sb.Append(EndMark).Append(Header).Append(Dashes).Append('\n');
			byte[] Text = SBUtils.__Global.BytesOfString(sb.ToString());
			return SBUtils.__Global.CopyOut(Text, ref OutBuf, ref OutSize);
		}

		/// <summary>
		/// Decodes the first PEM block of InBuf into OutBuf and puts its label into Header.
		/// Returns PEM_DECODE_RESULT_OK, or PEM_DECODE_RESULT_NOT_ENOUGH_SPACE with OutSize set to
		/// the size needed, or an error code (an encrypted block with a missing or wrong
		/// passphrase gives PEM_DECODE_RESULT_INVALID_PASSPHRASE).
		/// </summary>
		public static int Decode(byte[] InBuf, ref byte[] OutBuf, string Passphrase, ref int OutSize, ref string Header)
		{
			string Text = SBUtils.__Global.StringOfBytes(InBuf);
			int B = Text.IndexOf(BeginMark, StringComparison.Ordinal);
			if (B < 0)
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			int LabelStart = B + BeginMark.Length;
			int LabelEnd = Text.IndexOf(Dashes, LabelStart, StringComparison.Ordinal);
			if (LabelEnd < 0)
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			string Label = Text.Substring(LabelStart, LabelEnd - LabelStart);
			int BodyStart = LabelEnd + Dashes.Length;
			int E = Text.IndexOf(EndMark + Label + Dashes, BodyStart, StringComparison.Ordinal);
			if (E < 0)
				return PEM_DECODE_RESULT_INVALID_FORMAT;

			// Header lines (name: value) come first and end at a blank line.
			string[] Lines = Text.Substring(BodyStart, E - BodyStart).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			StringBuilder Body = new StringBuilder();
			bool InHeaders = true;
			foreach (string RawLine in Lines)
			{
				string Line = RawLine.Trim();
				if (InHeaders && Line.IndexOf(':') > 0)
				{
					int P = Line.IndexOf(':');
					Fields[Line.Substring(0, P).Trim()] = Line.Substring(P + 1).Trim();
					continue;
				}
				if (Line.Length > 0)
					InHeaders = false;
				Body.Append(Line);
			}
			byte[] Data;
			try
			{
				Data = Convert.FromBase64String(Body.ToString());
			}
			catch (FormatException)
			{
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			}

			string ProcType;
			if (Fields.TryGetValue("Proc-Type", out ProcType) && ProcType.ToUpperInvariant().Contains("ENCRYPTED"))
			{
				string DekInfo;
				if (!Fields.TryGetValue("DEK-Info", out DekInfo) || DekInfo.IndexOf(',') < 0)
					return PEM_DECODE_RESULT_INVALID_FORMAT;
				string CipherName = DekInfo.Substring(0, DekInfo.IndexOf(',')).Trim().ToUpperInvariant();
				byte[] IV;
				try
				{
					IV = SBEncoding.__Global.Base16DecodeString(DekInfo.Substring(DekInfo.IndexOf(',') + 1).Trim());
				}
				catch (ESecureBlackboxError)
				{
					return PEM_DECODE_RESULT_INVALID_FORMAT;
				}
				SymmetricAlgorithm Alg;
				int KeyLen;
				switch (CipherName)
				{
					case "DES-EDE3-CBC": Alg = TripleDES.Create(); KeyLen = 24; break;
					case "DES-CBC": Alg = DES.Create(); KeyLen = 8; break;
					case "AES-128-CBC": Alg = Aes.Create(); KeyLen = 16; break;
					case "AES-192-CBC": Alg = Aes.Create(); KeyLen = 24; break;
					case "AES-256-CBC": Alg = Aes.Create(); KeyLen = 32; break;
					default: return PEM_DECODE_RESULT_UNKNOWN_CIPHER;
				}
				using (Alg)
				{
					if (string.IsNullOrEmpty(Passphrase) || IV.Length != Alg.BlockSize / 8)
						return PEM_DECODE_RESULT_INVALID_PASSPHRASE;
					try
					{
						Alg.Key = DeriveKey(Passphrase, IV, KeyLen);
						Alg.IV = IV;
						Data = Crypt(Alg, Data, false);
					}
					catch (CryptographicException)
					{
						return PEM_DECODE_RESULT_INVALID_PASSPHRASE;
					}
				}
			}

			Header = Label;
			return SBUtils.__Global.CopyOut(Data, ref OutBuf, ref OutSize) ? PEM_DECODE_RESULT_OK : PEM_DECODE_RESULT_NOT_ENOUGH_SPACE;
		}

		public static void RaisePEMError(int ErrorCode)
		{
			string Msg;
			switch (ErrorCode)
			{
				case PEM_DECODE_RESULT_INVALID_FORMAT: Msg = "Invalid PEM format"; break;
				case PEM_DECODE_RESULT_INVALID_PASSPHRASE: Msg = "Invalid PEM passphrase"; break;
				case PEM_DECODE_RESULT_NOT_ENOUGH_SPACE: Msg = "Not enough space for PEM data"; break;
				case PEM_DECODE_RESULT_UNKNOWN_CIPHER: Msg = "Unknown PEM cipher"; break;
				default: Msg = "PEM error"; break;
			}
			throw new EElPEMError(ErrorCode, Msg);
		}

		/// <summary>
		/// True when the buffer is non-empty and holds only Base64 characters and whitespace.
		/// </summary>
		public static bool IsBase64Sequence(byte[] Buffer)
		{
			if (SBUtils.__Global.Length(Buffer) == 0)
				return false;
			foreach (byte b in Buffer)
				if (!IsBase64Char((char)b))
					return false;
			return true;
		}

		/// <summary>
		/// As IsBase64Sequence for UTF-16LE text: an even, non-zero length, every second byte 0.
		/// </summary>
		public static bool IsBase64UnicodeSequence(byte[] Buffer)
		{
			int L = SBUtils.__Global.Length(Buffer);
			if (L == 0 || L % 2 != 0)
				return false;
			for (int i = 0; i < L; i += 2)
				if (Buffer[i + 1] != 0 || !IsBase64Char((char)Buffer[i]))
					return false;
			return true;
		}

		private static bool IsBase64Char(char c)
		{
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '=' ||
				c == ' ' || c == '\t' || c == '\r' || c == '\n';
		}

		// OpenSSL EVP_BytesToKey with MD5 and one iteration: D1 = MD5(P + S), Di = MD5(Di-1 + P + S).
		private static byte[] DeriveKey(string Passphrase, byte[] IV, int KeyLen)
		{
			byte[] Pass = Encoding.UTF8.GetBytes(Passphrase ?? "");
			byte[] Salt = SBUtils.__Global.CloneArray(IV, 0, 8);
			List<byte> Key = new List<byte>();
			byte[] D = new byte[0];
			using (MD5 Md5 = MD5.Create())
			{
				while (Key.Count < KeyLen)
				{
					D = Md5.ComputeHash(SBUtils.__Global.SBConcatArrays(D, Pass, Salt));
					Key.AddRange(D);
				}
			}
			return Key.GetRange(0, KeyLen).ToArray();
		}

		private static byte[] Crypt(SymmetricAlgorithm Alg, byte[] Data, bool Encrypt)
		{
			Alg.Mode = CipherMode.CBC;
			Alg.Padding = PaddingMode.PKCS7;
			using (ICryptoTransform T = Encrypt ? Alg.CreateEncryptor() : Alg.CreateDecryptor())
				return T.TransformFinalBlock(Data, 0, Data.Length);
		}
	}
}
