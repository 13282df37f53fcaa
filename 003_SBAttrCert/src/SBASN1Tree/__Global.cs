using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBASN1Tree
{
	/// <summary>
	/// Where a simple tag's content lives: a private buffer, a window of a stream, or nowhere, in
	/// which case OnVirtualDataNeeded supplies it.
	/// </summary>
	public enum TSBASN1DataSourceType
	{
		dstBuffer,
		dstStream,
		dstVirtual
	}

	/// <summary>
	/// saStoreStream: content skipped while loading from a stream stays in that stream, and the tag
	/// reads it from there when asked.
	/// </summary>
	public enum TSBASN1StreamAccess
	{
		saStoreStream
	}

	/// <summary>
	/// Asks for Count bytes of virtual content from Position on, placed in Data from Index; the
	/// handler sets Read to the count it gave.
	/// </summary>
	public delegate void TSBASN1VirtualDataNeededEvent(object Sender, long Position, byte[] Data, int Index, int Count, ref int Read);

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// The largest buffer a constrained tag loads; bigger input is refused with
		/// EElASN1RestrictionViolationError before anything is copied.
		/// </summary>
		public static int G_MaxASN1BufferLength = 128 * 1024 * 1024;

		/// <summary>
		/// Reads the content as a big-endian two's-complement integer, so FF gives -1 and 00 FF gives
		/// 255. Empty content gives 0; a value that does not fit 32 bits throws.
		/// </summary>
		public static int ASN1ReadInteger(TElASN1SimpleTag Tag)
		{
			byte[] Content = Tag.Content;
			int Len = Content == null ? 0 : Content.Length;
			int Result = 0;
			if (Len == 0)
				return Result;
			int I = 0;
			// Leading bytes that only repeat the sign are dropped before the size check.
			while ((I < Len - 1) && (((Content[I] == 0) && (Content[I + 1] < 0x80)) || ((Content[I] == 0xFF) && (Content[I + 1] >= 0x80))))
				I++;
			if (Len - I > 4)
				throw new SBASN1.EElASN1Error(SBASN1.__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Integer value is too large");
			Result = (Content[I] >= 0x80) ? -1 : 0;
			for (; I < Len; I++)
				Result = (Result << 8) | Content[I];
			return Result;
		}

		/// <summary>
		/// Makes the tag an INTEGER holding Value in the fewest bytes: 0 gives 00, 128 gives 00 80,
		/// -1 gives FF.
		/// </summary>
		public static void ASN1WriteInteger(TElASN1SimpleTag Tag, int Value)
		{
			byte[] Buf = null;
			SBUtils.__Global.SetLength(ref Buf, 4);
			Buf[0] = (byte)(Value >> 24);
			Buf[1] = (byte)(Value >> 16);
			Buf[2] = (byte)(Value >> 8);
			Buf[3] = (byte)Value;
			int I = 0;
			while ((I < 3) && (((Buf[I] == 0) && (Buf[I + 1] < 0x80)) || ((Buf[I] == 0xFF) && (Buf[I + 1] >= 0x80))))
				I++;
			Tag.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
			Tag.Content = SBUtils.__Global.CloneArray(Buf, I, 4 - I);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}

		/// <summary>
		/// Any non-zero first content byte reads as true; empty content reads as false.
		/// </summary>
		public static bool ASN1ReadBoolean(TElASN1SimpleTag Tag)
		{
			byte[] Content = Tag.Content;
			bool Result = (Content != null) && (Content.Length > 0) && (Content[0] != 0);
			return Result;
		}

		/// <summary>
		/// Makes the tag a BOOLEAN in its DER form: FF for true, 00 for false.
		/// </summary>
		public static void ASN1WriteBoolean(TElASN1SimpleTag Tag, bool Value)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_BOOLEAN;
			Tag.Content = new byte[] { (byte)(Value ? 0xFF : 0x00) };
		}

		/// <summary>
		/// Decodes string content by its tag: UTF8String (0x0C) as UTF-8, BMPString (0x1E) as
		/// UTF-16BE, UniversalString (0x1C) as UTF-32BE; every other string type takes one byte per
		/// character.
		/// </summary>
		public static string ASN1ReadString(byte[] Data, byte TagId)
		{
			int Len = Data == null ? 0 : Data.Length;
			string Result = "";
			if (Len == 0)
				return Result;
			switch (TagId)
			{
				case 0x0C:
					Result = System.Text.Encoding.UTF8.GetString(Data, 0, Len);
					break;
				case 0x1E:
					Result = System.Text.Encoding.BigEndianUnicode.GetString(Data, 0, Len);
					break;
				case 0x1C:
					Result = new System.Text.UTF32Encoding(true, false).GetString(Data, 0, Len);
					break;
				default:
					char[] Chars = new char[Len];
					for (int I = 0; I < Len; I++)
						Chars[I] = (char)Data[I];
					Result = new string(Chars);
					break;
			}
			return Result;
		}
	}
}
