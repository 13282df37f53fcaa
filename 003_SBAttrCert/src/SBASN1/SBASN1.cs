/*
 * Builds DER-encoded ASN.1 values as byte arrays, each Write* method returning one complete
 * tag-length-value element. Most single-value writers first turn their input into content bytes,
 * then hand them to WritePrimitive, which uses WriteSize for the length field. The sequence, set
 * and [0] writers concatenate already-encoded children behind one identifier byte and a length. A
 * second, stream-style group of asn1Add* helpers maps values to asn1AddTag calls with universal
 * tags. asn1CloseConstrained and WriteRevertBytes push bytes through the shared static
 * asn1WriteFunc delegate, which the caller must assign first. Public constants name universal tag
 * numbers, tag classes and error codes, and EElASN1Error carries ASN.1 failures.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using SBUtils;
using SBStrUtils;
using SBCAST128;
namespace SBASN1
{
	/// <summary>
	/// Signature of the sink held in asn1WriteFunc; asn1CloseConstrained and WriteRevertBytes pass
	/// it the target Stream, the bytes, a byte count and a HiByte value.
	/// </summary>
	public delegate void asn1tWriteFunc(byte[] Stream, byte[] Data, int DataSize, int HiByte);


	/// <summary>
	/// Callback shape for reporting one tag's class, tag bytes, content, size and nesting level,
	/// with Cont as an output flag set by the callee.
	/// </summary>
	public delegate void asn1tCallBackFunc(ushort TagType, byte[] Tag, int TagLen, byte[] Data, int Size, int Level, object UserData, out bool Cont);


	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class __Global
	{

	/// <summary>
	/// Universal-class tag numbers; asn1T61String and asn1TeletexStr share 20, so one tag has two
	/// names.
	/// </summary>
	public const int asn1Boolean = 1;

		public const int asn1Integer = 2;

		public const int asn1BitStr = 3;

		public const int asn1OctetStr = 4;

		public const int asn1NULL = 5;

		public const int asn1Object = 6;

		public const int asn1Real = 9;

		public const int asn1Enumerated = 10;

		public const int asn1UTF8String = 12;

		public const int asn1Sequence = 16;

		public const int asn1Set = 17;

		public const int asn1NumericStr = 18;

		public const int asn1PrintableStr = 19;

		public const int asn1T61String = 20;

		public const int asn1TeletexStr = 20;

		public const int asn1IA5String = 22;

		public const int asn1UTCTime = 23;

		public const int asn1GeneralizedTime = 24;

		public const int asn1VisibleStr = 26;

		public const int asn1GeneralStr = 27;

		/// <summary>
		/// Context-specific tag numbers [0] to [8]; they reuse the values 0 to 8, so only the tag
		/// class passed with them tells them apart from universal tags such as asn1Boolean.
		/// </summary>
		public const int asn1A0 = 0;

		public const int asn1A1 = 1;

		public const int asn1A2 = 2;

		public const int asn1A3 = 3;

		public const int asn1A4 = 4;

		public const int asn1A5 = 5;

		public const int asn1A6 = 6;

		public const int asn1A7 = 7;

		public const int asn1A8 = 8;


		/// <summary>
		/// Tag classes in the order of the identifier octet's two high bits (universal,
		/// application, context-specific, private), plus asn1tEOC as an extra value beyond that
		/// range.
		/// </summary>
		public const int asn1tUniversal = 0;

		public const int asn1tApplication = 1;

		public const int asn1tSpecific = 2;

		public const int asn1tPrivate = 3;

		public const int asn1tEOC = 4;

		public const int SB_MAX_ASN1_DEPTH = 1000;


	/// <summary>
	/// ASN.1 error codes are the facility base 512 plus offsets 1 to 6.
	/// </summary>
	public const int ERROR_FACILITY_ASN1 = 512;

		public const int ERROR_ASN1_INVALID_STRUCTURE = 513;

		public const int ERROR_ASN1_INVALID_LENGTH_VALUE = 514;

		public const int ERROR_ASN1_TAG_DEPTH_OVER_LIMIT = 515;

		public const int ERROR_ASN1_INVALID_STREAM_DATA = 516;

		public const int ERROR_ASN1_UNEXPECTED_STREAM_END = 517;

		public const int ERROR_ASN1_BUFFER_LENGTH_OVER_LIMIT = 518;


	/// <summary>
	/// Shared output sink; asn1CloseConstrained and WriteRevertBytes invoke it directly, so both
	/// throw NullReferenceException while it is unassigned.
	/// </summary>
	public static asn1tWriteFunc asn1WriteFunc;

		public static bool asn1RevertTagBytes = true;

		public static bool asn1RevertReadInts = true;

		internal const string SMaxDepthExceeded = "Maximal ASN.1 tag depth exceeded";

		internal const int asn1MaxTagSize = 100;


	/// <summary>
	/// Wraps the single tag byte in a one-byte array and forwards to the array overload with tag
	/// size 1, keeping every other argument unchanged.
	/// </summary>
	public static bool asn1AddTag(byte[] Stream, short TagType, bool TagConstrained, byte Tag, int Size, byte[] Data = null, bool Revert = false, int BitRest = 0)
		{
			bool Result = asn1AddTag(Stream, TagType, TagConstrained, new byte[]{Tag}, 1, Size, Data, Revert, BitRest);
			return Result;
		}

		public static void asn1ParseStream(byte[] Stream, asn1tCallBackFunc CallBack)
		{
		}

		/// <summary>
		/// Always passes four content bytes from BitConverter, which follow the machine's byte
		/// order; Revert defaults to true here, while the other helpers pass false.
		/// </summary>
		public static bool asn1AddInt(byte[] Stream, int Value, bool Revert = true)
		{
			bool Result = asn1AddTag(Stream, (short)0, false, (byte)asn1Integer, 4 /* sizeof(int) */, BitConverter.GetBytes(Value), Revert, 0);
			return Result;
		}

		/// <summary>
		/// The content byte is 1 for true, whereas WriteBoolean writes FF.
		/// </summary>
		public static bool asn1AddBool(byte[] Stream, bool Value)
		{
			bool Result = asn1AddTag(Stream, (short)0, false, (byte)asn1Boolean, 1, new byte[]{(byte)(Value ? 1 : 0)}, false, 0);
			return Result;
		}

		/// <summary>
		/// Emits Size bytes of Value under the universal OCTET STRING tag.
		/// </summary>
		public static bool asn1AddBuf(byte[] Stream, byte[] Value, int Size)
		{
			bool Result = asn1AddTag(Stream, (short)0, false, (byte)asn1OctetStr, Size, Value, false, 0);
			return Result;
		}

		/// <summary>
		/// Passes Size 0 and no content, so only the constructed SEQUENCE header is requested.
		/// </summary>
		public static bool asn1AddSeq(byte[] Stream)
		{
			bool Result = asn1AddConstrained(Stream, (short)0, (byte)asn1Sequence, 0);
			return Result;
		}

		public static bool asn1AddSet(byte[] Stream)
		{
			bool Result = asn1AddConstrained(Stream, (short)0, (byte)asn1Set, 0);
			return Result;
		}

		/// <summary>
		/// Sets TagConstrained to true and passes no content bytes, so the container's own header
		/// is all that is requested.
		/// </summary>
		public static bool asn1AddConstrained(byte[] Stream, short TagType, byte[] Tag, int TagSize, int Size = 0)
		{
			bool Result = asn1AddTag(Stream, TagType, true, Tag, TagSize, Size, null, false, 0);
			return Result;
		}

		/// <summary>
		/// Wraps the single tag byte in an array of size 1 for the array overload.
		/// </summary>
		public static bool asn1AddConstrained(byte[] Stream, short TagType, byte Tag, int Size = 0)
		{
			bool Result = asn1AddConstrained(Stream, TagType, new byte[]{Tag}, 1, Size);
			return Result;
		}

		/// <summary>
		/// Writes the two zero bytes of the ASN.1 end-of-contents marker, which closes an
		/// indefinite-length constructed element, through asn1WriteFunc with HiByte 0.
		/// </summary>
		public static void asn1CloseConstrained(byte[] Stream)
		{
			asn1WriteFunc(Stream, BitConverter.GetBytes((ushort)0), 2, 0);
		}

		public static void asn1AddTypeEqu(short TagType1, byte[] Tag1, int TagSize1, short TagType2, byte[] Tag2, int TagSize2)
		{
		}

		public static void asn1AddTypeEqu(short TagType1, byte[] Tag1, int TagSize1, byte Tag2)
		{
			asn1AddTypeEqu(TagType1, Tag1, TagSize1, (short)0, new byte[]{Tag2}, 1);
		}

		/// <summary>
		/// 48 is 0x30, the DER identifier of a constructed SEQUENCE; list items must already be
		/// complete encodings because they are copied unchanged.
		/// </summary>
		public static byte[] WriteListSequence(TElByteArrayList Strings)
		{
			byte[] Result = WritePrimitiveListSeq(48, Strings);
			return Result;
		}

		/// <summary>
		/// Array counterpart of WriteListSequence with the same 0x30 identifier.
		/// </summary>
		public static byte[] WriteArraySequence(byte[][] Values)
		{
			byte[] Result = WritePrimitiveArraySeq(48, Values);
			return Result;
		}

		/// <summary>
		/// Sums the item lengths first so one buffer of 1 + length-field + content bytes can be
		/// allocated, then copies the header and each item in order, with null items counting as
		/// zero bytes. Example: tag 0x30 with items 02 01 05 and 05 00 gives 30 05 02 01 05 05 00.
		/// Only one identifier byte is written, so Tag must fit in a single octet.
		/// </summary>
		public static byte[] WritePrimitiveListSeq(byte Tag, TElByteArrayList Strings)
		{
			int i;
			int Len = 0;
			int j;
			byte[] S = null;
			for (i = 0; i < Strings.Count; i++)
			{
				byte[] Item = Strings[i];
				Len = Len + (Item == null ? 0 : Item.Length);
			}

			byte[] Result = null;
			try
			{
				// S is released in the finally block once copied; j keeps the offset where content
				// starts for the copy loop below.
				S = WriteSize((uint)Len);
				SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + Len);
				Result[0] = Tag;
				SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
				j = 1 + (S == null ? 0 : S.Length);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref S);
			}

			for (i = 0; i < Strings.Count; i++)
			{
				S = Strings[i];
				SBUtils.__Global.SBMove(S, 0, Result, j, (S == null ? 0 : S.Length));
				j = j + (S == null ? 0 : S.Length);
			}

			return Result;
		}

		/// <summary>
		/// Same layout as WritePrimitiveListSeq, taking an array; a null or empty array gives Tag
		/// followed by 00.
		/// </summary>
		public static byte[] WritePrimitiveArraySeq(byte Tag, byte[][] Strings)
		{
			int i;
			int Len = 0;
			int Count = (Strings == null ? 0 : Strings.Length);
			for (i = 0; i < Count; i++)
			{
				Len = Len + (Strings[i] == null ? 0 : Strings[i].Length);
			}

			byte[] Result = null;
			byte[] S = null;
			int j;
			try
			{
				S = WriteSize((uint)Len);
				SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + Len);
				Result[0] = Tag;
				SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
				j = 1 + (S == null ? 0 : S.Length);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref S);
			}

			Count = (Strings == null ? 0 : Strings.Length);
			for (i = 0; i < Count; i++)
			{
				S = Strings[i];
				SBUtils.__Global.SBMove(S, 0, Result, j, (S == null ? 0 : S.Length));
				j = j + (S == null ? 0 : S.Length);
			}

			return Result;
		}

		/// <summary>
		/// 49 is 0x31, the constructed SET identifier; items are joined in the order given and are
		/// not sorted.
		/// </summary>
		public static byte[] WriteSet(TElByteArrayList Strings)
		{
			byte[] Result = WritePrimitiveListSeq(49, Strings);
			return Result;
		}

		public static byte[] WriteSet(byte[][] Strings)
		{
			byte[] Result = WritePrimitiveArraySeq(49, Strings);
			return Result;
		}

		/// <summary>
		/// 160 is 0xA0, a constructed context-specific [0] wrapper around the concatenated items.
		/// </summary>
		public static byte[] WriteA0(TElByteArrayList Strings)
		{
			byte[] Result = WritePrimitiveListSeq(160, Strings);
			return Result;
		}

		public static byte[] WriteA0(byte[][] Strings)
		{
			byte[] Result = WritePrimitiveArraySeq(160, Strings);
			return Result;
		}

		/// <summary>
		/// Wraps one complete encoding in an explicit [0] tag, e.g. 05 00 becomes A0 02 05 00.
		/// </summary>
		public static byte[] WriteExplicit(byte[] Data)
		{
			byte[] Result = WritePrimitive(160, Data);
			return Result;
		}

		/// <summary>
		/// Treats Data as an unsigned big-endian magnitude. Leading zero bytes are dropped, and an
		/// empty or all-zero input gives the single content byte 00. A 00 is prepended when the
		/// first kept byte has its top bit set, so the value reads as positive. Example: 00 00 80
		/// 01 keeps 80 01, gains a leading 00 and encodes as 02 03 00 80 01. TagID lets the same
		/// content go under another tag.
		/// </summary>
		public static byte[] WriteInteger(byte[] Data, byte TagID = (byte)asn1Integer)
		{
			byte[] IntValue = null;
			int i = 0;
			int Size = (Data == null ? 0 : Data.Length);
			while (i < Size && Data[i] == 0)
			{
				i++;
			}

			if (i >= Size)
			{
				SBUtils.__Global.SetLength(ref IntValue, 1);
				IntValue[0] = 0;
			}
			else if (Data[i] >= 128u)
			{
				SBUtils.__Global.SetLength(ref IntValue, Size - i + 1);
				IntValue[0] = 0;
				SBUtils.__Global.SBMove(Data, i, IntValue, 1, Size - i);
			}
			else
			{
				SBUtils.__Global.SetLength(ref IntValue, Size - i);
				SBUtils.__Global.SBMove(Data, i, IntValue, 0, Size - i);
			}

			byte[] Result = WritePrimitive(TagID, IntValue);
			SBUtils.__Global.ReleaseArray(ref IntValue);
			return Result;
		}

		/// <summary>
		/// Writes the int big-endian into a four-byte buffer from the right, stopping once the
		/// remaining value is zero, then passes only the filled bytes to the byte-array overload.
		/// Example: 300 fills 00 00 01 2C, i ends at 1, and 01 2C encodes as 02 02 01 2C. A
		/// negative number fills all four bytes and is encoded from that bit pattern, e.g. -1 gives
		/// 02 05 00 FF FF FF FF.
		/// </summary>
		public static byte[] WriteInteger(int Number, byte TagID = (byte)asn1Integer)
		{
			byte[] TempValue;
			byte[] IntValue = null;
			int i;
			if (Number == 0)
			{
				IntValue = WriteInteger(SBUtils.__Global.GetBytes8((byte)0), TagID);
			}
			else
			{
				SBUtils.__Global.SetLength(ref IntValue, 4);
				SBUtils.__Global.FillChar(IntValue, (IntValue == null ? 0 : IntValue.Length), (byte)0, 0);
				i = (IntValue == null ? 0 : IntValue.Length) - 1;
				while (true)
				{
					if (Number == 0)
						break;
					IntValue[i] = (byte)(Number & 0xFF);
					// The unsigned shift reaches zero within four steps, so i never drops below -1
					// and the index stays inside the buffer.
					Number = (int)((uint)Number >> 8);
					i--;
				}

				TempValue = SBUtils.__Global.CloneArray(IntValue, i + 1, (IntValue == null ? 0 : IntValue.Length) - i - 1);
				IntValue = WriteInteger(TempValue, TagID);
				SBUtils.__Global.ReleaseArray(ref TempValue);
			}

			byte[] Result = IntValue;
			return Result;
		}

		/// <summary>
		/// Data must already be the encoded OID content bytes; only the tag and length are added.
		/// </summary>
		public static byte[] WriteOID(byte[] Data)
		{
			byte[] Result = WritePrimitive(asn1Object, Data);
			return Result;
		}

		public static byte[] WritePrintableString(string Data)
		{
			byte[] Result = WriteStringPrimitive(asn1PrintableStr, Data);
			return Result;
		}

		public static byte[] WritePrintableString(byte[] Data)
		{
			byte[] Result = WritePrimitive(asn1PrintableStr, Data);
			return Result;
		}

		/// <summary>
		/// The text is converted to UTF-8 first, so the length field counts bytes, not characters.
		/// </summary>
		public static byte[] WriteUTF8String(string Data)
		{
			byte[] Buf = null;
			byte[] Result;
			try
			{
				Buf = SBStrUtils.__Global.StrToUTF8(Data);
				Result = WriteStringPrimitive(asn1UTF8String, Buf);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Buf);
			}

			return Result;
		}

		public static byte[] WriteUTF8String(byte[] Data)
		{
			byte[] Result = WritePrimitive(asn1UTF8String, Data);
			return Result;
		}

		public static byte[] WriteIA5String(string Data)
		{
			byte[] Result = WriteStringPrimitive(asn1IA5String, Data);
			return Result;
		}

		public static byte[] WriteIA5String(byte[] Data)
		{
			byte[] Result = WriteStringPrimitive(asn1IA5String, Data);
			return Result;
		}

		/// <summary>
		/// Data must already hold the time text; it is written as given, without checks.
		/// </summary>
		public static byte[] WriteUTCTime(string Data)
		{
			byte[] Result = WriteStringPrimitive(asn1UTCTime, Data);
			return Result;
		}

		/// <summary>
		/// Builds YYYYMMDDHHMMSSZ from T's own fields, with no time-zone conversion and no
		/// fractional seconds; for example, month 3 and day 5 become 03 and 05. The result goes
		/// through WritePrimitive under tag 24.
		/// </summary>
		public static byte[] WriteGeneralizedTime(DateTime T)
		{
			byte[] Value = null;
			byte[] Result;
			StringBuilder Val;
			try
			{
				Val = new StringBuilder();
				// Years below 1000, the value of SB_MAX_ASN1_DEPTH, are zero-padded to four
				// digits, e.g. 987 gives 0987; later years print unpadded.
				if (T.Year < SB_MAX_ASN1_DEPTH)
				{
					Val.Append(string.Format("{0:D4}", new object[]{T.Year}));
				}
				else
				{
					Val.Append(T.Year.ToString());
				}

				Val.Append(ji((ushort)T.Month));
				Val.Append(ji((ushort)T.Day));
				Val.Append(ji((ushort)T.Hour));
				Val.Append(ji((ushort)T.Minute));
				Val.Append(ji((ushort)T.Second));
				Val.Append('Z');
				Value = Encoding.ASCII.GetBytes(Val.ToString());
				Result = WritePrimitive(asn1GeneralizedTime, Value);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Value);
				Val = null;
			}

			return Result;
		}

		/// <summary>
		/// DER definite length: short form below 128, e.g. 100 gives 64; 0x81 plus one byte for 128
		/// to 255, e.g. 200 gives 81 C8; 0x82 plus two big-endian bytes up to 65535, e.g. 300 gives
		/// 82 01 2C; otherwise 0x83 or 0x84 plus three or four big-endian bytes.
		/// </summary>
		public static byte[] WriteSize(uint Size)
		{
			byte[] Result = null;
			if (Size < 128u)
			{
				SBUtils.__Global.SetLength(ref Result, 1);
				Result[0] = (byte)Size;
			}
			else if ((Size >= 128u) && (Size < 256u))
			{
				SBUtils.__Global.SetLength(ref Result, 2);
				Result[0] = 0x81;
				Result[1] = (byte)Size;
			}
			else if (Size < 65536u)
			{
				SBUtils.__Global.SetLength(ref Result, 3);
				Result[0] = 0x82;
				Result[1] = (byte)(Size >> 8);
				Result[2] = (byte)(Size & 0xFF);
			}
			else if (Size < 16777216u)
			{
				SBUtils.__Global.SetLength(ref Result, 4);
				Result[0] = 0x83;
				Result[1] = (byte)(Size >> 16);
				Result[2] = (byte)(Size >> 8);
				Result[3] = (byte)(Size & 0xFF);
			}
			else
			{
				// This five-byte form covers every remaining uint value from 16777216 up.
				SBUtils.__Global.SetLength(ref Result, 5);
				Result[0] = 0x84;
				Result[1] = (byte)(Size >> 24);
				Result[2] = (byte)(Size >> 16);
				Result[3] = (byte)(Size >> 8);
				Result[4] = (byte)(Size & 0xFF);
			}

			return Result;
		}

		/// <summary>
		/// Prepends the unused-bits byte 0, so the length is the data length plus one; three data
		/// bytes give 03 04 00 followed by the three bytes.
		/// </summary>
		public static byte[] WriteBitString(byte[] Data)
		{
			byte[] Result = null;
			byte[] S = WriteSize((uint)((Data == null ? 0 : Data.Length) + 1));
			SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + 1 + (Data == null ? 0 : Data.Length));
			Result[0] = (byte)asn1BitStr;
			SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
			SBUtils.__Global.SBMove(Data, 0, Result, 1 + (S == null ? 0 : S.Length) + 1, (Data == null ? 0 : Data.Length));
			Result[1 + (S == null ? 0 : S.Length)] = 0;
			SBUtils.__Global.ReleaseArray(ref S);
			return Result;
		}

		/// <summary>
		/// Both the length field and the number of bytes copied from BytesOfString use the string's
		/// character count; a null string gives 04 00.
		/// </summary>
		public static byte[] WriteOctetString(string Data)
		{
			byte[] S;
			byte[] BD = SBUtils.__Global.EmptyArray();
			S = WriteSize((uint)(Data == null ? 0 : Data.Length));
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + (Data == null ? 0 : Data.Length));
			Result[0] = (byte)asn1OctetStr;
			SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
			BD = SBUtils.__Global.BytesOfString(Data);
			SBUtils.__Global.SBMove(BD, 0, Result, 1 + (S == null ? 0 : S.Length), (Data == null ? 0 : Data.Length));
			SBUtils.__Global.ReleaseArray(ref S);
			SBUtils.__Global.ReleaseArray(ref BD);
			return Result;
		}

		public static byte[] WriteOctetString(byte[] Data)
		{
			byte[] S;
			S = WriteSize((uint)(Data == null ? 0 : Data.Length));
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + (Data == null ? 0 : Data.Length));
			Result[0] = (byte)asn1OctetStr;
			SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
			SBUtils.__Global.SBMove(Data, 0, Result, 1 + (S == null ? 0 : S.Length), (Data == null ? 0 : Data.Length));
			SBUtils.__Global.ReleaseArray(ref S);
			return Result;
		}

		/// <summary>
		/// Written under tag 26; the length field and the copied byte count both use the string's
		/// character count.
		/// </summary>
		public static byte[] WriteVisibleString(string Data)
		{
			byte[] Result = null;
			byte[] S = null;
			byte[] BD = null;
			try
			{
				S = WriteSize((uint)(Data == null ? 0 : Data.Length));
				SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + (Data == null ? 0 : Data.Length));
				Result[0] = (byte)asn1VisibleStr;
				SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
				BD = SBUtils.__Global.BytesOfString(Data);
				SBUtils.__Global.SBMove(BD, 0, Result, 1 + (S == null ? 0 : S.Length), (Data == null ? 0 : Data.Length));
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref S);
				SBUtils.__Global.ReleaseArray(ref BD);
			}

			return Result;
		}

		/// <summary>
		/// DER boolean: true is FF and false is 00, always in three bytes.
		/// </summary>
		public static byte[] WriteBoolean(bool Data)
		{
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, 3);
			Result[0] = (byte)asn1Boolean;
			Result[1] = 1;
			if (Data)
			{
				Result[2] = 0xFF;
			}
			else
			{
				Result[2] = 0;
			}

			return Result;
		}

		/// <summary>
		/// Fixed two-byte encoding 05 00.
		/// </summary>
		public static byte[] WriteNULL()
		{
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, 2);
			Result[0] = (byte)asn1NULL;
			Result[1] = 0;
			return Result;
		}

		/// <summary>
		/// Common tag-length-value builder that writes one identifier byte, then WriteSize of the
		/// content length, then the content; null Data is treated as empty and gives Tag 00.
		/// </summary>
		public static byte[] WritePrimitive(byte Tag, byte[] Data)
		{
			byte[] S = WriteSize((uint)(Data == null ? 0 : Data.Length));
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, 1 + (S == null ? 0 : S.Length) + (Data == null ? 0 : Data.Length));
			Result[0] = Tag;
			SBUtils.__Global.SBMove(S, 0, Result, 1, (S == null ? 0 : S.Length));
			SBUtils.__Global.SBMove(Data, 0, Result, 1 + (S == null ? 0 : S.Length), (Data == null ? 0 : Data.Length));
			SBUtils.__Global.ReleaseArray(ref S);
			return Result;
		}

		/// <summary>
		/// Turns the string into bytes with BytesOfString and releases that temporary buffer after
		/// encoding.
		/// </summary>
		public static byte[] WriteStringPrimitive(byte Tag, string Data)
		{
			byte[] BD = SBUtils.__Global.BytesOfString(Data);
			byte[] Result = WritePrimitive(Tag, BD);
			SBUtils.__Global.ReleaseArray(ref BD);
			return Result;
		}

		public static byte[] WriteStringPrimitive(byte Tag, byte[] Data)
		{
			byte[] Result = WritePrimitive(Tag, Data);
			return Result;
		}

		/// <summary>
		/// Two tags match only when their class, size and first TagSize bytes all agree; both
		/// arrays must hold at least TagSize1 bytes.
		/// </summary>
		internal static bool CompareTypes(short TagType1, byte[] Tag1, int TagSize1, short TagType2, byte[] Tag2, int TagSize2)
		{
			int I;
			bool Result = false;
			if ((TagType1 != TagType2) || (TagSize1 != TagSize2))
			{
				return Result;
			}

			for (I = 0; I < TagSize1; I++)
			{
				if (Tag1[I] != Tag2[I])
				{
					return Result;
				}
			}

			return Result = true;
		}

		/// <summary>
		/// True only for a universal-class, one-byte tag equal to Uni.
		/// </summary>
		internal static bool IsUniType(short TagType, byte[] Tag, int TagSize, byte Uni)
		{
			bool Result = (TagType == 0) && (TagSize == 1) && (Tag[0] == Uni);
			return Result;
		}

		/// <summary>
		/// Counts the right shifts until Bits reaches zero, which gives its bit length: 5 (binary
		/// 101) gives 3 and 256 gives 9, while zero or negative input gives 0.
		/// </summary>
		internal static int noOfBits(int Bits)
		{
			int Result = 0;
			while (Bits > 0)
			{
				Bits >>= 1;
				Result = (int)(Result + 1);
			}

			return Result;
		}

		/// <summary>
		/// Calls asn1WriteFunc once per byte with length 1, with HiByte counting down from Size-1
		/// to 0 (Size 3 gives 2, 1, 0); the same Data reference is passed each time.
		/// </summary>
		internal static void WriteRevertBytes(byte[] Stream, byte[] Data, int Size)
		{
			while (Size > 0)
			{
				asn1WriteFunc(Stream, Data, 1, Size - 1);
				Size--;
			}
		}

		/// <summary>
		/// Returns the last two decimal digits with a leading zero, e.g. 7 gives 07 and 123 gives
		/// 23.
		/// </summary>
		private static string ji(ushort Value)
		{
			string Result = ((int)(Value / 10 % 10)).ToString() + ((int)(Value % 10)).ToString();
			return Result;
		}
	}

	/// <summary>
	/// Empty subclass that exposes the __Global members under the name Unit.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
namespace SBASN1
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class EElASN1Error : ESecureBlackboxError
	{
		public EElASN1Error(string AMessage) : base(AMessage)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElASN1Error(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElASN1Error(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElASN1Error(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElASN1Error(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElASN1Error(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElASN1Error(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElASN1Error(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
