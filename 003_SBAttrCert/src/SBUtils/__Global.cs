using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace SBUtils
{
	public delegate void TNotifyEvent(object Sender);

	/// <summary>
	/// Called by long operations (key generation and the like); returning false asks the
	/// operation to stop.
	/// </summary>
	public delegate bool TSBProgressFunc(int Total, int Current, object Data);

	/// <summary>
	/// Progress of a long operation; setting Cancel asks it to stop.
	/// </summary>
	public delegate void TSBProgressEvent(object Sender, long Total, long Current, ref bool Cancel);

	/// <summary>
	/// A text that could not be converted to a value.
	/// </summary>
	public class EConvertError : Exception
	{
		public EConvertError(string Message) : base(Message)
		{
		}
	}

	/// <summary>
	/// Null-safe length of an array: new ArrayHelper(A).Length is 0 for a null A.
	/// </summary>
	public struct ArrayHelper
	{
		private readonly Array FArray;

		public ArrayHelper(Array A)
		{
			FArray = A;
		}

		public int Length
		{
			get { return (FArray == null) ? 0 : FArray.Length; }
		}
	}

	public partial class TSBDisposableObjectList
	{
		private bool FOwnsObjects;

		/// <summary>
		/// Empties the list through Clear, so owned items are disposed.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}
	}

	/// <summary>
	/// The same routines reached under the name Global.
	/// </summary>
	public class Global : __Global
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		// Byte <-> char mapping of the byte-string routines: one char per byte, code points 0..255.
		private static readonly Encoding ByteCharEncoding = Encoding.GetEncoding(28591);

		private static readonly object GlobalLock = new object();
		private static readonly ArrayList GlobalObjects = new ArrayList();

		#region Arrays

		public static void SetLength<T>(ref T[] Arr, int NewLength)
		{
			if (NewLength < 0)
				NewLength = 0;
			if (Arr == null)
				Arr = new T[NewLength];
			else
			if (Arr.Length != NewLength)
				Array.Resize(ref Arr, NewLength);
		}

		/// <summary>
		/// Cuts the string or pads it with #0 characters up to NewLength.
		/// </summary>
		public static void SetLength(ref string S, int NewLength)
		{
			if (S == null)
				S = "";
			if (NewLength < 0)
				NewLength = 0;
			if (S.Length > NewLength)
				S = S.Substring(0, NewLength);
			else
			if (S.Length < NewLength)
				S = S.PadRight(NewLength, '\0');
		}

		public static int Length(byte[] Arr)
		{
			return (Arr == null) ? 0 : Arr.Length;
		}

		public static int Length(Array Arr)
		{
			return (Arr == null) ? 0 : Arr.Length;
		}

		public static int Length(string S)
		{
			return (S == null) ? 0 : S.Length;
		}

		public static int GetLength(byte[] Arr)
		{
			return (Arr == null) ? 0 : Arr.Length;
		}

		public static int ArrayLength(Array Arr)
		{
			return (Arr == null) ? 0 : Arr.Length;
		}

		public static int ConstLength(byte[] Arr)
		{
			return (Arr == null) ? 0 : Arr.Length;
		}

		public static byte[] EmptyArray()
		{
			return new byte[0];
		}

		public static byte[] ZeroArray(int Size)
		{
			return new byte[(Size < 0) ? 0 : Size];
		}

		public static byte[] CloneArray(byte[] Arr)
		{
			if (Arr == null)
				return new byte[0];
			return (byte[])Arr.Clone();
		}

		public static byte[] CloneArray(byte[] Arr, int StartIndex, int Count)
		{
			byte[] Result = new byte[Count];
			Array.Copy(Arr, StartIndex, Result, 0, Count);
			return Result;
		}

		/// <summary>
		/// Leaves the variable holding an empty array (the old content is wiped first).
		/// </summary>
		public static void ReleaseArray<T>(ref T[] Arr)
		{
			Arr = new T[0];
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
			ReleaseArray(ref A4);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
			ReleaseArray(ref A4);
			ReleaseArray(ref A5);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
			ReleaseArray(ref A4);
			ReleaseArray(ref A5);
			ReleaseArray(ref A6);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6, ref byte[] A7)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
			ReleaseArray(ref A4);
			ReleaseArray(ref A5);
			ReleaseArray(ref A6);
			ReleaseArray(ref A7);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6, ref byte[] A7, ref byte[] A8)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
			ReleaseArray(ref A4);
			ReleaseArray(ref A5);
			ReleaseArray(ref A6);
			ReleaseArray(ref A7);
			ReleaseArray(ref A8);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6, ref byte[] A7, ref byte[] A8, ref byte[] A9)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
			ReleaseArray(ref A3);
			ReleaseArray(ref A4);
			ReleaseArray(ref A5);
			ReleaseArray(ref A6);
			ReleaseArray(ref A7);
			ReleaseArray(ref A8);
			ReleaseArray(ref A9);
		}

		public static void ReleaseString(ref string S)
		{
			S = "";
		}

		/// <summary>
		/// Disposes the object if it is disposable and leaves the variable null.
		/// </summary>
		public static void FreeAndNil<T>(ref T Obj) where T : class
		{
			T Tmp = Obj;
			Obj = null;
			if (Tmp is IDisposable)
				((IDisposable)Tmp).Dispose();
		}

		/// <summary>
		/// Copies Data to the start of OutBuf and sets OutSize to its length; when OutBuf is too
		/// small, only OutSize is set (to the size needed) and false comes back.
		/// </summary>
		internal static bool CopyOut(byte[] Data, ref byte[] OutBuf, ref int OutSize)
		{
			if (Length(OutBuf) < Data.Length)
			{
				OutSize = Data.Length;
				return false;
			}
			Array.Copy(Data, 0, OutBuf, 0, Data.Length);
			OutSize = Data.Length;
			return true;
		}

		public static void SBMove(byte[] Src, int SrcOffset, byte[] Dest, int DestOffset, int Count)
		{
			if (Count <= 0)
				return;
			Array.Copy(Src, SrcOffset, Dest, DestOffset, Count);
		}

		/// <summary>
		/// Writes Count bytes of Value into Buffer from Offset on.
		/// </summary>
		public static void FillChar(byte[] Buffer, int Count, byte Value, int Offset)
		{
			for (int i = Offset; i < Offset + Count; i++)
				Buffer[i] = Value;
		}

		public static void FillByteArray(byte[] Buffer, int Offset, int Count, byte Value)
		{
			for (int i = Offset; i < Offset + Count; i++)
				Buffer[i] = Value;
		}

		public static byte[] SBConcatArrays(byte[] A1, byte[] A2)
		{
			byte[] Result = new byte[Length(A1) + Length(A2)];
			if (A1 != null)
				Array.Copy(A1, 0, Result, 0, A1.Length);
			if (A2 != null)
				Array.Copy(A2, 0, Result, Length(A1), A2.Length);
			return Result;
		}

		public static byte[] SBConcatArrays(byte[] A1, byte[] A2, byte[] A3)
		{
			return SBConcatArrays(SBConcatArrays(A1, A2), A3);
		}

		public static byte[] SBConcatArrays(byte B1, byte[] A2)
		{
			return SBConcatArrays(new byte[] { B1 }, A2);
		}

		public static byte[] SBConcatArrays(byte B1, byte B2, byte[] A3)
		{
			return SBConcatArrays(new byte[] { B1, B2 }, A3);
		}

		/// <summary>
		/// True when both arrays have the same length and bytes; null counts as empty.
		/// </summary>
		public static bool CompareContent(byte[] A1, byte[] A2)
		{
			int L = Length(A1);
			if (L != Length(A2))
				return false;
			for (int i = 0; i < L; i++)
				if (A1[i] != A2[i])
					return false;
			return true;
		}

		public static bool CompareMem(byte[] A1, byte[] A2)
		{
			return CompareContent(A1, A2);
		}

		/// <summary>
		/// Compares Count bytes of A1 from Offset1 with Count bytes of A2 from Offset2; a range
		/// that does not fit in either array compares unequal.
		/// </summary>
		public static bool CompareMem(byte[] A1, int Offset1, byte[] A2, int Offset2, int Count)
		{
			if (Count < 0 || Offset1 < 0 || Offset2 < 0 || Offset1 + Count > Length(A1) || Offset2 + Count > Length(A2))
				return false;
			for (int i = 0; i < Count; i++)
				if (A1[Offset1 + i] != A2[Offset2 + i])
					return false;
			return true;
		}

		/// <summary>
		/// Orders two arrays byte by byte, the shorter first when one is a prefix of the other.
		/// </summary>
		public static int CompareArrays(byte[] A1, byte[] A2)
		{
			int L1 = Length(A1), L2 = Length(A2);
			for (int i = 0; i < Math.Min(L1, L2); i++)
				if (A1[i] != A2[i])
					return (A1[i] < A2[i]) ? -1 : 1;
			return (L1 == L2) ? 0 : ((L1 < L2) ? -1 : 1);
		}

		public static byte[] TrimLeadingZeros(byte[] Arr)
		{
			int i = 0;
			int L = Length(Arr);
			while (i < L && Arr[i] == 0)
				i++;
			return CloneArray(Arr ?? new byte[0], i, L - i);
		}

		public static byte[] TrimTrailingZeros(byte[] Arr)
		{
			int L = Length(Arr);
			while (L > 0 && Arr[L - 1] == 0)
				L--;
			return CloneArray(Arr ?? new byte[0], 0, L);
		}

		public static byte[] ChangeByteOrder(byte[] Arr)
		{
			byte[] Result = CloneArray(Arr);
			Array.Reverse(Result);
			return Result;
		}

		public static byte[] GetByteArrayFromByte(byte Value)
		{
			return new byte[] { Value };
		}

		public static byte[] GetBytes8(byte Value)
		{
			return new byte[] { Value };
		}

		/// <summary>
		/// Writes Value big-endian into Buffer at Index.
		/// </summary>
		public static void GetBytes32(uint Value, ref byte[] Buffer, int Index)
		{
			Buffer[Index] = (byte)(Value >> 24);
			Buffer[Index + 1] = (byte)(Value >> 16);
			Buffer[Index + 2] = (byte)(Value >> 8);
			Buffer[Index + 3] = (byte)Value;
		}

		public static uint GetDWordLEFromByteArray(byte[] Buffer, int Index)
		{
			return (uint)(Buffer[Index] | (Buffer[Index + 1] << 8) | (Buffer[Index + 2] << 16) | (Buffer[Index + 3] << 24));
		}

		public static void GetByteArrayFromDWordLE(uint Value, byte[] Dest, int Index)
		{
			for (int i = 0; i < 4; i++)
				Dest[Index + i] = (byte)(Value >> (8 * i));
		}

		public static void GetByteArrayFromInt64LE(long Value, byte[] Dest, int Index)
		{
			for (int i = 0; i < 8; i++)
				Dest[Index + i] = (byte)(Value >> (8 * i));
		}

		/// <summary>
		/// Writes Value little-endian into Data at Index (the byte order of the value in memory).
		/// </summary>
		public static void PlaceIntToByteArray(ref byte[] Data, int Index, uint Value)
		{
			GetByteArrayFromDWordLE(Value, Data, Index);
		}

		/// <summary>
		/// Reads a big-endian (network order) 16-bit value.
		/// </summary>
		public static ushort SwapUInt16(byte[] Buffer, uint Offset)
		{
			return (ushort)((Buffer[Offset] << 8) | Buffer[Offset + 1]);
		}

		public static ushort SwapUInt16(byte[] Buffer, int Offset)
		{
			return SwapUInt16(Buffer, (uint)Offset);
		}

		/// <summary>
		/// Writes a 16-bit value big-endian at the start of Buffer.
		/// </summary>
		public static void SwapUInt16(ushort Value, ref byte[] Buffer)
		{
			Buffer[0] = (byte)(Value >> 8);
			Buffer[1] = (byte)Value;
		}

		/// <summary>
		/// Writes a 16-bit value big-endian at Index and moves Index past it.
		/// </summary>
		public static void SwapUInt16(ushort Value, ref byte[] Buffer, ref int Index)
		{
			Buffer[Index] = (byte)(Value >> 8);
			Buffer[Index + 1] = (byte)Value;
			Index += 2;
		}

		/// <summary>
		/// Reads a big-endian (network order) 32-bit value.
		/// </summary>
		public static uint SwapUInt32(byte[] Buffer, int Offset)
		{
			return ((uint)Buffer[Offset] << 24) | ((uint)Buffer[Offset + 1] << 16) | ((uint)Buffer[Offset + 2] << 8) | Buffer[Offset + 3];
		}

		/// <summary>
		/// Writes a 32-bit value big-endian at Index and moves Index past it.
		/// </summary>
		public static void SwapUInt32(uint Value, ref byte[] Buffer, ref int Index)
		{
			GetBytes32(Value, ref Buffer, Index);
			Index += 4;
		}

		public static IntPtr UnsafeAddrOfPinnedArrayElement(GCHandle Handle)
		{
			return Handle.AddrOfPinnedObject();
		}

		public static IntPtr UnsafeAddrOfPinnedByteArrayElement(GCHandle Handle, int Index)
		{
			return Marshal.UnsafeAddrOfPinnedArrayElement((byte[])Handle.Target, Index);
		}

		#endregion

		#region Strings

		/// <summary>
		/// One byte per char: chars 0..255 map to the byte of the same value.
		/// </summary>
		public static byte[] BytesOfString(string S)
		{
			if (string.IsNullOrEmpty(S))
				return new byte[0];
			return ByteCharEncoding.GetBytes(S);
		}

		public static string StringOfBytes(byte[] Arr)
		{
			if (Arr == null)
				return "";
			return ByteCharEncoding.GetString(Arr);
		}

		public static string StringOfBytes(byte[] Arr, int StartIndex, int Count)
		{
			if (Arr == null || Count <= 0)
				return "";
			return ByteCharEncoding.GetString(Arr, StartIndex, Count);
		}

		/// <summary>
		/// A copy of a byte string already held as bytes.
		/// </summary>
		public static byte[] BytesOfAnsiString(byte[] S)
		{
			return CloneArray(S);
		}

		/// <summary>
		/// An ANSI string is held as its bytes; this gives a copy of them.
		/// </summary>
		public static byte[] AnsiStringOfBytes(byte[] Arr)
		{
			return CloneArray(Arr);
		}

		/// <summary>
		/// UTF-16LE bytes of the string.
		/// </summary>
		public static byte[] WideBytesOf(string S)
		{
			if (S == null)
				return new byte[0];
			return Encoding.Unicode.GetBytes(S);
		}

		public static string WideStringOf(byte[] Arr)
		{
			if (Arr == null)
				return "";
			return Encoding.Unicode.GetString(Arr, 0, Arr.Length & ~1);
		}

		/// <summary>
		/// Ordinal (case-sensitive) comparison: negative, 0 or positive.
		/// </summary>
		public static int CompareStr(string S1, string S2)
		{
			return string.CompareOrdinal(S1 ?? "", S2 ?? "");
		}

		/// <summary>
		/// Upper-case hex, two digits per byte, no separators.
		/// </summary>
		public static string BinaryToString(byte[] Buffer)
		{
			if (Buffer == null)
				return "";
			StringBuilder sb = new StringBuilder(Buffer.Length * 2);
			foreach (byte b in Buffer)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// Puts Separator between every two characters of a hex string ("0A1B" -> "0A:1B").
		/// </summary>
		public static string BeautifyBinaryString(string S, char Separator)
		{
			if (string.IsNullOrEmpty(S))
				return "";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < S.Length; i += 2)
			{
				if (i > 0)
					sb.Append(Separator);
				sb.Append(S, i, Math.Min(2, S.Length - i));
			}
			return sb.ToString();
		}

		public static string ConvertToBase64String(byte[] Buffer)
		{
			if (Buffer == null)
				return "";
			return Convert.ToBase64String(Buffer);
		}

		#endregion

		#region Numbers

		public static int Min(int A, int B) { return (A < B) ? A : B; }
		public static long Min(long A, long B) { return (A < B) ? A : B; }
		public static uint Min(uint A, uint B) { return (A < B) ? A : B; }
		public static int Max(int A, int B) { return (A > B) ? A : B; }
		public static long Max(long A, long B) { return (A > B) ? A : B; }
		public static uint Max(uint A, uint B) { return (A > B) ? A : B; }

		/// <summary>
		/// Milliseconds since the system started, wrapping at 2^32.
		/// </summary>
		public static uint GetTickCount()
		{
			return unchecked((uint)Environment.TickCount);
		}

		/// <summary>
		/// Milliseconds from Previous to Current across the 2^32 wrap.
		/// </summary>
		public static uint TickDiff(uint Previous, uint Current)
		{
			return unchecked(Current - Previous);
		}

		/// <summary>
		/// Digest size in bits of a hash algorithm code; 0 for an unknown code.
		/// </summary>
		public static int GetDigestSizeBits(int Algorithm)
		{
			switch (Algorithm)
			{
				case 28929: return 160; // SHA1
				case 28930: return 128; // MD5
				case 28931: return 128; // MD2
				case 28932: return 256; // SHA256
				case 28933: return 384; // SHA384
				case 28934: return 512; // SHA512
				case 28935: return 224; // SHA224
				case 28936: return 128; // MD4
				case 28937: return 160; // RIPEMD160
				case 28940: return 256; // GOST R 34.11-94
				case 28941: return 512; // Whirlpool
				case 28942: return 128; // Poly1305
				case 28943: return 224; // SHA3-224
				case 28944: return 384; // SHA3-384
				case 28945: return 512; // SHA3-512
				case 28946: return 256; // SHA3-256
				case 28947: return 128; // BLAKE2s-128
				case 28948: return 160; // BLAKE2s-160
				case 28949: return 224; // BLAKE2s-224
				case 28950: return 256; // BLAKE2s-256
				case 28951: return 160; // BLAKE2b-160
				case 28952: return 256; // BLAKE2b-256
				case 28953: return 384; // BLAKE2b-384
				case 28954: return 512; // BLAKE2b-512
				default: return 0;
			}
		}

		#endregion

		#region Digests

		private static byte[] DigestWords(params uint[] Words)
		{
			byte[] Result = new byte[Words.Length * 4];
			for (int i = 0; i < Words.Length; i++)
				GetByteArrayFromDWordLE(Words[i], Result, i * 4);
			return Result;
		}

		public static byte[] DigestToByteArray128(SBTypes.TMessageDigest128 Digest)
		{
			return DigestWords(Digest.A, Digest.B, Digest.C, Digest.D);
		}

		public static byte[] DigestToByteArray160(SBTypes.TMessageDigest160 Digest)
		{
			return DigestWords(Digest.A, Digest.B, Digest.C, Digest.D, Digest.E);
		}

		public static byte[] DigestToByteArray256(SBTypes.TMessageDigest256 Digest)
		{
			return DigestWords(Digest.A1, Digest.B1, Digest.C1, Digest.D1, Digest.A2, Digest.B2, Digest.C2, Digest.D2);
		}

		/// <summary>
		/// The digest's bytes as hex, lower case when LowerCase is set.
		/// </summary>
		public static string DigestToStr128(SBTypes.TMessageDigest128 Digest, bool LowerCase)
		{
			string S = BinaryToString(DigestToByteArray128(Digest));
			return LowerCase ? S.ToLowerInvariant() : S;
		}

		#endregion

		#region Date and time

		public static DateTime UTCNow()
		{
			return DateTime.UtcNow;
		}

		public static bool IsEmptyDateTime(DateTime Value)
		{
			return Value == DateTime.MinValue;
		}

		public static int DateTimeCompare(DateTime A, DateTime B)
		{
			return DateTime.Compare(A, B);
		}

		public static bool DateTimeBefore(DateTime A, DateTime B)
		{
			return A < B;
		}

		public static bool DateTimeAfter(DateTime A, DateTime B)
		{
			return A > B;
		}

		public static DateTime DateTimeAddMillis(DateTime Value, long Millis)
		{
			return Value.AddMilliseconds(Millis);
		}

		public static DateTime DateTimeAddMinutes(DateTime Value, int Minutes)
		{
			return Value.AddMinutes(Minutes);
		}

		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);

		/// <summary>
		/// Seconds since 1970-01-01 00:00:00 (the value is taken as UTC).
		/// </summary>
		public static long DateTimeToUnixTime(DateTime Value)
		{
			return (long)Math.Floor((Value - UnixEpoch).TotalSeconds);
		}

		public static DateTime UnixTimeToDateTime(long Value)
		{
			return UnixEpoch.AddSeconds(Value);
		}

		/// <summary>
		/// ASN.1 GeneralizedTime text YYYYMMDDHHMMSS[.fff]Z.
		/// </summary>
		public static string DateTimeToGeneralizedTime(DateTime Value)
		{
			string S = Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			if (Value.Millisecond != 0)
				S = S + "." + Value.ToString("fff", CultureInfo.InvariantCulture).TrimEnd('0');
			return S + "Z";
		}

		/// <summary>
		/// Reads YYYYMMDDHH[MM[SS[.f*]]] with an optional Z or +-HHMM offset; an offset moves the
		/// value to UTC. Text that is not such a time throws a FormatException.
		/// </summary>
		public static DateTime GeneralizedTimeToDateTime(string Value)
		{
			return ParseASN1Time(Value, 4);
		}

		/// <summary>
		/// ASN.1 UTCTime text YYMMDDHHMMSSZ; the second argument does not change the text.
		/// </summary>
		public static string DateTimeToUTCTime(DateTime Value, bool Fake)
		{
			return Value.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
		}

		/// <summary>
		/// Reads YYMMDDHHMM[SS] with an optional Z or +-HHMM offset; years 50..99 are 19xx,
		/// 00..49 are 20xx (RFC 5280).
		/// </summary>
		public static DateTime UTCTimeToDateTime(string Value, bool Fake)
		{
			return ParseASN1Time(Value, 2);
		}

		public static DateTime UTCTimeToDateTime(string Value)
		{
			return ParseASN1Time(Value, 2);
		}

		private static DateTime ParseASN1Time(string Value, int YearDigits)
		{
			if (Value == null)
				throw new FormatException("Invalid time value");
			string S = Value.Trim();
			int P = 0;
			Func<int, int> Num = delegate (int Digits)
			{
				if (P + Digits > S.Length)
					throw new FormatException("Invalid time value: " + Value);
				int R = 0;
				for (int i = 0; i < Digits; i++)
				{
					char c = S[P + i];
					if (c < '0' || c > '9')
						throw new FormatException("Invalid time value: " + Value);
					R = R * 10 + (c - '0');
				}
				P += Digits;
				return R;
			};
			int Year = Num(YearDigits);
			if (YearDigits == 2)
				Year += (Year >= 50) ? 1900 : 2000;
			int Month = Num(2), Day = Num(2), Hour = Num(2), Minute = 0, Second = 0;
			double Frac = 0;
			if (P + 2 <= S.Length && char.IsDigit(S[P]))
			{
				Minute = Num(2);
				if (P + 2 <= S.Length && char.IsDigit(S[P]))
					Second = Num(2);
			}
			if (P < S.Length && (S[P] == '.' || S[P] == ','))
			{
				int Start = ++P;
				while (P < S.Length && char.IsDigit(S[P]))
					P++;
				if (P > Start)
					Frac = double.Parse("0." + S.Substring(Start, P - Start), CultureInfo.InvariantCulture);
			}
			DateTime Result = new DateTime(Year, Month, Day, Hour, Minute, Second).AddTicks((long)Math.Round(Frac * TimeSpan.TicksPerSecond));
			if (P < S.Length)
			{
				if (S[P] == 'Z' || S[P] == 'z')
					P++;
				else
				if (S[P] == '+' || S[P] == '-')
				{
					int Sign = (S[P] == '+') ? 1 : -1;
					P++;
					int OffH = Num(2);
					int OffM = (P + 2 <= S.Length) ? Num(2) : 0;
					Result = Result.AddMinutes(-Sign * (OffH * 60 + OffM));
				}
				if (P != S.Length)
					throw new FormatException("Invalid time value: " + Value);
			}
			return Result;
		}

		/// <summary>
		/// Parses a date written in the invariant or the current culture; false when the text is
		/// no date.
		/// </summary>
		public static bool DateStrToDate(string S, ref DateTime Value)
		{
			DateTime D;
			if (S != null && (DateTime.TryParse(S, CultureInfo.InvariantCulture, DateTimeStyles.None, out D) ||
				DateTime.TryParse(S, CultureInfo.CurrentCulture, DateTimeStyles.None, out D)))
			{
				Value = D;
				return true;
			}
			return false;
		}

		#endregion

		#region Library

		/// <summary>
		/// Tells a catch block whether the exception must go on: true for those a caller can not
		/// recover from (out of memory, thread abort, stack overflow), false for all others.
		/// </summary>
		public static bool DefaultExceptionHandler(Exception E)
		{
			return (E is OutOfMemoryException) || (E is System.Threading.ThreadAbortException) ||
				(E is StackOverflowException) || (E is AccessViolationException);
		}

		public static void AcquireGlobalLock()
		{
			System.Threading.Monitor.Enter(GlobalLock);
		}

		public static void ReleaseGlobalLock()
		{
			System.Threading.Monitor.Exit(GlobalLock);
		}

		/// <summary>
		/// Keeps a library-wide object alive until the process ends; disposable ones are disposed
		/// then, in reverse order of registration.
		/// </summary>
		public static void RegisterGlobalObject(object Obj)
		{
			lock (GlobalObjects)
			{
				if (GlobalObjects.Count == 0)
					AppDomain.CurrentDomain.ProcessExit += CleanupGlobalObjects;
				GlobalObjects.Add(Obj);
			}
		}

		private static void CleanupGlobalObjects(object Sender, EventArgs Args)
		{
			lock (GlobalObjects)
			{
				for (int i = GlobalObjects.Count - 1; i >= 0; i--)
				{
					try
					{
						if (GlobalObjects[i] is IDisposable)
							((IDisposable)GlobalObjects[i]).Dispose();
					}
					catch (Exception)
					{
					}
				}
				GlobalObjects.Clear();
			}
		}

		/// <summary>
		/// Version of the library (major * 256 + minor).
		/// </summary>
		public static int GetVersion()
		{
			return 15 * 256 + 1;
		}

		public static string GetUserName()
		{
			return Environment.UserName;
		}

		public static string GetCompanyName()
		{
			return "";
		}

		#endregion
	}
}
