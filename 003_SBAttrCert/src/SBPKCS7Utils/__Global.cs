using System;
using SBUtils;

namespace SBPKCS7Utils
{
	using SBASN1Tree;

	public class __Global
	{
		/// <summary>
		/// Writes Attributes into Tag as a SET OF Attribute under TagID (0x31 for the DER set that
		/// is signed or MACed, 0xA0/0xA1 for the implicitly tagged sets inside the structures). The
		/// attributes are written in DER order (by their encodings).
		/// </summary>
		public static void SaveAttributes(TElASN1ConstrainedTag Tag, TElPKCS7Attributes Attributes, byte TagID = 0x31)
		{
			int i;
			byte[][] encoded = new byte[Attributes.Count][];
			for (i = 0; i <= Attributes.Count - 1; i++)
				encoded[i] = EncodeAttribute(Attributes[i], Attributes.get_Values(i));
			Array.Sort(encoded, CompareEncodings);
			Tag.TagId = TagID;
			for (i = 0; i <= encoded.Length - 1; i++)
			{
				TElASN1SimpleTag Attr = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				Attr.WriteHeader = false;
				Attr.Content = encoded[i];
			}
		}

		internal static byte[] EncodeAttribute(byte[] OID, TElByteArrayList Values)
		{
			int j;
			TElASN1ConstrainedTag Attr = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				Attr.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
				TElASN1SimpleTag OIDTag = (TElASN1SimpleTag)Attr.GetField(Attr.AddField(false));
				OIDTag.TagId = SBASN1.__Global.SB_ASN1_OBJECT;
				OIDTag.Content = OID;
				TElASN1ConstrainedTag ValuesTag = (TElASN1ConstrainedTag)Attr.GetField(Attr.AddField(true));
				ValuesTag.TagId = 0x31;
				byte[][] values = new byte[Values.Count][];
				for (j = 0; j <= Values.Count - 1; j++)
					values[j] = Values[j];
				Array.Sort(values, CompareEncodings);
				for (j = 0; j <= values.Length - 1; j++)
				{
					// A value is one complete encoding; whatever it holds is kept as it is.
					TElASN1SimpleTag V = (TElASN1SimpleTag)ValuesTag.GetField(ValuesTag.AddField(false));
					V.WriteHeader = false;
					V.Content = values[j];
				}
				return EncodeTag(Attr);
			}
			finally
			{
				object tmp = Attr;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
		}

		internal static byte[] EncodeTag(TElASN1CustomTag Tag)
		{
			byte[] Buf = null;
			int Size = 0;
			Tag.SaveToBuffer(ref Buf, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			Tag.SaveToBuffer(ref Buf, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			return Buf;
		}

		internal static int CompareEncodings(byte[] A, byte[] B)
		{
			int i;
			int la = A != null ? A.Length : 0, lb = B != null ? B.Length : 0;
			for (i = 0; i < Math.Min(la, lb); i++)
			{
				if (A[i] != B[i])
					return A[i] - B[i];
			}
			return la - lb;
		}
	}
}
