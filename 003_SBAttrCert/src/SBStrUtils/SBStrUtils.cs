using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBStrUtils
{
	/// <summary>
	/// Converts strings to and from UTF-8 and UTF-16 for the library; one instance is set as the
	/// global converter with SetGlobalStringConverter.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElStringConverter : TSBDisposableBase
	{
		protected internal string FDefCharset = "";

		protected internal abstract void SetDefCharset(string Value);

		public abstract byte[] StrToUtf8(string Source);

		public abstract string Utf8ToStr(byte[] Source);

		public abstract byte[] StrToWideStr(string Source);

		public abstract string WideStrToStr(byte[] Source);

		public string DefCharset
		{
			get { return FDefCharset; }
			set { SetDefCharset(value); }
		}
	}

	/// <summary>
	/// Splits a string into tokens at any of the Delimiters characters.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElStringTokenizer
	{
		private string FSourceString = "";
		private string FDelimiters = " ";
		private bool FReturnEmptyTokens;
		private int FPosition;

		/// <summary>
		/// Puts the next token into Token; false when no token is left. Empty tokens (between
		/// two adjacent delimiters) are skipped unless ReturnEmptyTokens is set.
		/// </summary>
		public bool GetNext(ref string Token)
		{
			while (FPosition <= FSourceString.Length)
			{
				int Start = FPosition;
				int P = FSourceString.IndexOfAny(FDelimiters.ToCharArray(), Start);
				if (P < 0)
					P = FSourceString.Length;
				FPosition = P + 1;
				string S = FSourceString.Substring(Start, P - Start);
				if (S.Length > 0 || FReturnEmptyTokens)
				{
					Token = S;
					return true;
				}
			}
			return false;
		}

		public string SourceString
		{
			get { return FSourceString; }
			set
			{
				FSourceString = value ?? "";
				FPosition = 0;
			}
		}

		public string Delimiters
		{
			get { return FDelimiters; }
			set { FDelimiters = value ?? ""; }
		}

		public bool ReturnEmptyTokens
		{
			get { return FReturnEmptyTokens; }
			set { FReturnEmptyTokens = value; }
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const string EmptyString = "";

		private static TElStringConverter G_StringConverter;

		/// <summary>
		/// Sets the converter StrToUTF8 and UTF8ToStr use; without one they use the framework's
		/// UTF-8 encoding.
		/// </summary>
		public static void SetGlobalStringConverter(TElStringConverter Converter)
		{
			G_StringConverter = Converter;
		}

		public static byte[] StrToUTF8(string Source)
		{
			if (G_StringConverter != null)
				return G_StringConverter.StrToUtf8(Source);
			return (Source == null) ? new byte[0] : Encoding.UTF8.GetBytes(Source);
		}

		public static string UTF8ToStr(byte[] Source)
		{
			if (G_StringConverter != null)
				return G_StringConverter.Utf8ToStr(Source);
			return (Source == null) ? "" : Encoding.UTF8.GetString(Source);
		}

		public static bool StringIsEmpty(string S)
		{
			return string.IsNullOrEmpty(S);
		}

		public static string IntToStr(long Value)
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		public static int StrToInt(string S)
		{
			return int.Parse(S.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public static int StrToIntDef(string S, int Default)
		{
			int Result;
			if (S != null && int.TryParse(S.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out Result))
				return Result;
			return Default;
		}

		public static string LowerCase(string S)
		{
			return (S == null) ? "" : S.ToLowerInvariant();
		}

		public static string StringToLower(string S)
		{
			return (S == null) ? "" : S.ToLowerInvariant();
		}

		public static string StringToUpper(string S)
		{
			return (S == null) ? "" : S.ToUpperInvariant();
		}

		public static string StringTrim(string S)
		{
			return (S == null) ? "" : S.Trim();
		}

		/// <summary>
		/// Case-insensitive equality.
		/// </summary>
		public static bool SameText(string S1, string S2)
		{
			return string.Equals(S1 ?? "", S2 ?? "", StringComparison.OrdinalIgnoreCase);
		}

		public static bool StringEquals(string S1, string S2)
		{
			return string.Equals(S1 ?? "", S2 ?? "", StringComparison.Ordinal);
		}

		public static bool StringEquals(string S1, string S2, bool IgnoreCase)
		{
			return string.Equals(S1 ?? "", S2 ?? "", IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// True when Length chars of S1 from Index1 equal those of S2 from Index2 (zero-based); a
		/// range past either end is unequal.
		/// </summary>
		public static bool StringEquals(string S1, int Index1, string S2, int Index2, int Length)
		{
			if (S1 == null || S2 == null || Index1 < 0 || Index2 < 0 || Index1 + Length > S1.Length || Index2 + Length > S2.Length)
				return false;
			return string.CompareOrdinal(S1, Index1, S2, Index2, Length) == 0;
		}

		/// <summary>
		/// Zero-based position of the first occurrence, or -1.
		/// </summary>
		public static int StringIndexOf(string S, char C)
		{
			return (S == null) ? -1 : S.IndexOf(C);
		}

		public static int StringIndexOf(string S, string SubS)
		{
			return (S == null || SubS == null) ? -1 : S.IndexOf(SubS, StringComparison.Ordinal);
		}

		public static int StringIndexOf(string S, char C, int StartIndex)
		{
			return (S == null || StartIndex >= S.Length) ? -1 : S.IndexOf(C, StartIndex);
		}

		/// <summary>
		/// Zero-based substring; a range past the end is cut at the end.
		/// </summary>
		public static string StringSubstring(string S, int StartIndex, int Length)
		{
			if (S == null || StartIndex >= S.Length || Length <= 0)
				return "";
			if (StartIndex < 0)
				StartIndex = 0;
			return S.Substring(StartIndex, Math.Min(Length, S.Length - StartIndex));
		}

		public static string StringSubstring(string S, int StartIndex)
		{
			return StringSubstring(S, StartIndex, int.MaxValue);
		}

		/// <summary>
		/// Removes Count chars from StartIndex (zero-based) on; a range past the end is cut at the
		/// end.
		/// </summary>
		public static string StringRemove(string S, int StartIndex, int Count)
		{
			if (S == null)
				return "";
			if (StartIndex >= S.Length || Count <= 0)
				return S;
			return S.Remove(StartIndex, Math.Min(Count, S.Length - StartIndex));
		}

		/// <summary>
		/// Splits "name=value" at the first '='; false when there is no '='.
		/// </summary>
		public static bool StringSplitPV(string S, out string Name, out string Value)
		{
			int P = (S == null) ? -1 : S.IndexOf('=');
			if (P < 0)
			{
				Name = S ?? "";
				Value = "";
				return false;
			}
			Name = S.Substring(0, P);
			Value = S.Substring(P + 1);
			return true;
		}

		/// <summary>
		/// The part after the last '/' or '\'.
		/// </summary>
		public static string PathLastComponent(string Path)
		{
			if (Path == null)
				return "";
			int P = Path.LastIndexOfAny(new char[] { '/', '\\' });
			return Path.Substring(P + 1);
		}

		/// <summary>
		/// Matches a host name against a certificate name, case-insensitively. A '*' in the
		/// certificate name's leftmost label stands for one whole label or part of one (it never
		/// spans a dot), and a wildcard name needs at least two labels after the wildcard label.
		/// </summary>
		public static bool DomainNameMatchesCertSN(string DomainName, string Match)
		{
			if (StringIsEmpty(DomainName) || StringIsEmpty(Match))
				return false;
			string D = DomainName.Trim().TrimEnd('.').ToLowerInvariant();
			string M = Match.Trim().TrimEnd('.').ToLowerInvariant();
			if (M.IndexOf('*') < 0)
				return D == M;
			string[] DL = D.Split('.');
			string[] ML = M.Split('.');
			if (DL.Length != ML.Length || ML.Length < 3)
				return false;
			for (int i = 1; i < ML.Length; i++)
				if (ML[i].IndexOf('*') >= 0 || ML[i] != DL[i])
					return false;
			string Pattern = ML[0];
			int Star = Pattern.IndexOf('*');
			if (Pattern.IndexOf('*', Star + 1) >= 0)
				return false;
			string Prefix = Pattern.Substring(0, Star), Suffix = Pattern.Substring(Star + 1);
			return DL[0].Length >= Prefix.Length + Suffix.Length && DL[0].StartsWith(Prefix, StringComparison.Ordinal) &&
				DL[0].EndsWith(Suffix, StringComparison.Ordinal);
		}

		/// <summary>
		/// Dotted text of an object identifier given as its DER content octets ("1.2.840...").
		/// </summary>
		public static string OIDToStr(byte[] OID)
		{
			if (OID == null || OID.Length == 0)
				return "";
			StringBuilder sb = new StringBuilder();
			System.Numerics.BigInteger V = System.Numerics.BigInteger.Zero;
			bool First = true;
			for (int i = 0; i < OID.Length; i++)
			{
				V = (V << 7) | (OID[i] & 0x7F);
				if ((OID[i] & 0x80) != 0)
					continue;
				if (First)
				{
					int Root = (V < 40) ? 0 : ((V < 80) ? 1 : 2);
					sb.Append(Root).Append('.').Append((V - Root * 40).ToString());
					First = false;
				}
				else
					sb.Append('.').Append(V.ToString());
				V = System.Numerics.BigInteger.Zero;
			}
			return sb.ToString();
		}

		/// <summary>
		/// DER content octets of a dotted object identifier; an empty array for text that is no
		/// identifier.
		/// </summary>
		public static byte[] StrToOID(string S)
		{
			if (StringIsEmpty(S))
				return new byte[0];
			string[] Parts = S.Trim().Split('.');
			if (Parts.Length < 2)
				return new byte[0];
			System.Numerics.BigInteger[] Arcs = new System.Numerics.BigInteger[Parts.Length];
			for (int i = 0; i < Parts.Length; i++)
				if (Parts[i].Length == 0 || !System.Numerics.BigInteger.TryParse(Parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out Arcs[i]))
					return new byte[0];
			if (Arcs[0] > 2 || (Arcs[0] < 2 && Arcs[1] >= 40))
				return new byte[0];
			List<byte> Result = new List<byte>();
			for (int i = 1; i < Arcs.Length; i++)
			{
				System.Numerics.BigInteger V = (i == 1) ? Arcs[0] * 40 + Arcs[1] : Arcs[i];
				List<byte> Chunk = new List<byte>();
				Chunk.Add((byte)(V & 0x7F));
				V >>= 7;
				while (V > 0)
				{
					Chunk.Add((byte)((V & 0x7F) | 0x80));
					V >>= 7;
				}
				Chunk.Reverse();
				Result.AddRange(Chunk);
			}
			return Result.ToArray();
		}

		/// <summary>
		/// Zero-based copy of Count bytes from StartIndex; a range past the end is cut at the end.
		/// </summary>
		public static byte[] Copy(byte[] Buffer, int StartIndex, int Count)
		{
			return SBCopy(Buffer, StartIndex, Count);
		}

		public static byte[] SBCopy(byte[] Buffer)
		{
			return SBUtils.__Global.CloneArray(Buffer);
		}

		public static byte[] SBCopy(byte[] Buffer, int StartIndex, int Count)
		{
			int L = SBUtils.__Global.Length(Buffer);
			if (StartIndex < 0)
				StartIndex = 0;
			if (StartIndex >= L || Count <= 0)
				return new byte[0];
			Count = Math.Min(Count, L - StartIndex);
			return SBUtils.__Global.CloneArray(Buffer, StartIndex, Count);
		}

		/// <summary>
		/// Zero-based position of SubBuf in Buffer at or after StartIndex, or -1.
		/// </summary>
		public static int SBPos(byte[] SubBuf, byte[] Buffer, int StartIndex)
		{
			int SL = SBUtils.__Global.Length(SubBuf), L = SBUtils.__Global.Length(Buffer);
			if (SL == 0)
				return -1;
			for (int i = Math.Max(StartIndex, 0); i <= L - SL; i++)
				if (SBUtils.__Global.CompareMem(Buffer, i, SubBuf, 0, SL))
					return i;
			return -1;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
