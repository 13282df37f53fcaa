using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBASN1
{
	public partial class __Global
	{
		/// <summary>
		/// Identifier bytes as they stand in an encoding: the constructed bit (32) is part of the
		/// value, so SEQUENCE is 0x30.
		/// </summary>
		public const byte SB_ASN1_BOOLEAN = 0x01;

		public const byte SB_ASN1_INTEGER = 0x02;

		public const byte SB_ASN1_BIT_STRING = 0x03;

		public const byte SB_ASN1_OCTETSTRING = 0x04;

		public const byte SB_ASN1_OBJECT = 0x06;

		public const byte SB_ASN1_IA5STRING = 0x16;

		public const byte SB_ASN1_UTCTIME = 0x17;

		public const byte SB_ASN1_GENERALIZEDTIME = 0x18;

		public const byte SB_ASN1_VISIBLESTRING = 0x1A;

		public const byte SB_ASN1_SEQUENCE = 0x30;

		/// <summary>
		/// Writes one tag through asn1WriteFunc: identifier, length, then the content. TagType is the
		/// class (asn1tUniversal .. asn1tPrivate) and Tag holds the tag number big-endian in TagSize
		/// bytes; numbers from 31 up take the high-tag-number form. A constructed tag with Size 0 gets
		/// the indefinite length and must be closed with asn1CloseConstrained. A universal BIT STRING
		/// gets the unused-bits byte BitRest before Data. Revert writes the Size bytes of Data from
		/// the last to the first. Returns false when there is no writer or the tag is not valid.
		/// </summary>
		public static bool asn1AddTag(byte[] Stream, short TagType, bool TagConstrained, byte[] Tag, int TagSize, int Size, byte[] Data, bool Revert, int BitRest)
		{
			bool Result = false;
			if ((asn1WriteFunc == null) || (Tag == null) || (TagSize <= 0) || (TagSize > asn1MaxTagSize) || (TagSize > Tag.Length))
				return Result;
			if ((TagType < asn1tUniversal) || (TagType > asn1tPrivate) || (Size < 0))
				return Result;
			if (!TagConstrained && (Size > 0) && ((Data == null) || (Data.Length < Size)))
				return Result;

			byte[] Header = null;
			SBUtils.__Global.SetLength(ref Header, asn1MaxTagSize * 2 + 8);
			int HeaderLen = 0;
			byte First = (byte)(TagType << 6);
			if (TagConstrained)
				First |= 0x20;

			int Lead = 0;
			while ((Lead < TagSize - 1) && (Tag[Lead] == 0))
				Lead++;
			if ((Lead == TagSize - 1) && (Tag[Lead] < 31))
			{
				Header[HeaderLen++] = (byte)(First | Tag[Lead]);
			}
			else
			{
				Header[HeaderLen++] = (byte)(First | 0x1F);
				// The number is re-cut into 7-bit groups, the highest first, each but the last with
				// the top bit set.
				int Bits = (TagSize - 1 - Lead) * 8 + noOfBits(Tag[Lead]);
				int Groups = (Bits + 6) / 7;
				for (int G = Groups - 1; G >= 0; G--)
				{
					int Value = 0;
					for (int B = 6; B >= 0; B--)
					{
						int Bit = G * 7 + B;
						int ByteIndex = TagSize - 1 - Bit / 8;
						if ((ByteIndex >= 0) && (((Tag[ByteIndex] >> (Bit % 8)) & 1) != 0))
							Value |= 1 << B;
					}
					if (G > 0)
						Value |= 0x80;
					Header[HeaderLen++] = (byte)Value;
				}
			}

			bool BitString = (TagType == asn1tUniversal) && !TagConstrained && (Lead == TagSize - 1) && (Tag[Lead] == asn1BitStr);
			if (TagConstrained && (Size == 0))
			{
				Header[HeaderLen++] = 0x80;
			}
			else
			{
				uint Len = (uint)Size + (uint)(BitString ? 1 : 0);
				if (Len < 128)
				{
					Header[HeaderLen++] = (byte)Len;
				}
				else
				{
					int Count = 0;
					for (uint L = Len; L > 0; L >>= 8)
						Count++;
					Header[HeaderLen++] = (byte)(0x80 | Count);
					for (int I = Count - 1; I >= 0; I--)
						Header[HeaderLen++] = (byte)(Len >> (I * 8));
				}
			}
			if (BitString)
				Header[HeaderLen++] = (byte)BitRest;

			asn1WriteFunc(Stream, Header, HeaderLen, 0);
			SBUtils.__Global.ReleaseArray(ref Header);

			if (!TagConstrained && (Size > 0))
			{
				if (Revert)
					WriteRevertBytes(Stream, Data, Size);
				else
					asn1WriteFunc(Stream, Data, Size, 0);
			}
			Result = true;
			return Result;
		}
	}
}
