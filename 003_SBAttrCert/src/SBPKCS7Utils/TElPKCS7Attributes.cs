using System;
using System.Collections;
using SBUtils;

namespace SBPKCS7Utils
{
	using SBASN1Tree;

	/// <summary>
	/// A list of attributes (PKCS#7 / CMS Attribute: type OID and a set of encoded values). Each
	/// value is kept as its complete DER encoding, so attributes of any type survive a load and a save.
	/// </summary>
	public class TElPKCS7Attributes : TSBDisposableBase
	{
		internal ArrayList FAttributes;
		internal ArrayList FValues;

		public TElPKCS7Attributes() : base()
		{
			FAttributes = new ArrayList();
			FValues = new ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		internal int GetCount()
		{
			return FAttributes.Count;
		}

		/// <summary>
		/// Growing the list adds attributes without type and values; shrinking drops the last ones.
		/// </summary>
		internal void SetCount(int Value)
		{
			while (FAttributes.Count < Value)
			{
				FAttributes.Add(SBUtils.__Global.EmptyArray());
				FValues.Add(new TElByteArrayList());
			}
			while (FAttributes.Count > Value)
			{
				FAttributes.RemoveAt(FAttributes.Count - 1);
				FValues.RemoveAt(FValues.Count - 1);
			}
		}

		public void Clear()
		{
			SetCount(0);
		}

		/// <summary>
		/// Copies every attribute with its values into Dest, replacing what Dest held.
		/// </summary>
		public void Copy(TElPKCS7Attributes Dest)
		{
			int i, j;
			Dest.Count = Count;
			for (i = 0; i <= Count - 1; i++)
			{
				Dest[i] = SBUtils.__Global.CloneArray(this[i]);
				Dest.get_Values(i).Clear();
				for (j = 0; j <= get_Values(i).Count - 1; j++)
				{
					Dest.get_Values(i).Add(SBUtils.__Global.CloneArray(get_Values(i)[j]));
				}
			}
		}

		/// <summary>
		/// Orders the attributes by their DER encodings, as a DER SET OF needs for signing.
		/// </summary>
		public void SortLexicographically()
		{
			int i;
			byte[][] keys = new byte[Count][];
			int[] order = new int[Count];
			for (i = 0; i <= Count - 1; i++)
			{
				keys[i] = __Global.EncodeAttribute(this[i], get_Values(i));
				order[i] = i;
			}
			Array.Sort(order, (a, b) => __Global.CompareEncodings(keys[a], keys[b]));
			ArrayList attrs = new ArrayList();
			ArrayList values = new ArrayList();
			for (i = 0; i <= Count - 1; i++)
			{
				attrs.Add(FAttributes[order[i]]);
				values.Add(FValues[order[i]]);
			}
			FAttributes = attrs;
			FValues = values;
		}

		/// <summary>
		/// Reads the attributes from a SET (or an implicitly tagged set) of Attribute sequences.
		/// </summary>
		public bool LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			int i, j, Index;
			Clear();
			for (i = 0; i <= Tag.Count - 1; i++)
			{
				if (!Tag.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return false;
				TElASN1ConstrainedTag Attr = (TElASN1ConstrainedTag)Tag.GetField(i);
				if (Attr.Count != 2 || !Attr.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false) || !Attr.GetField(1).CheckType(0x31, true))
					return false;
				Index = Count;
				Count = Index + 1;
				this[Index] = ((TElASN1SimpleTag)Attr.GetField(0)).Content;
				TElASN1ConstrainedTag ValuesTag = (TElASN1ConstrainedTag)Attr.GetField(1);
				for (j = 0; j <= ValuesTag.Count - 1; j++)
				{
					get_Values(Index).Add(__Global.EncodeTag(ValuesTag.GetField(j)));
				}
			}
			return true;
		}

		[System.Runtime.CompilerServices.IndexerName("Attributes")]
		public byte[] this[int Index]
		{
			get { return (byte[])FAttributes[Index]; }
			set { FAttributes[Index] = SBUtils.__Global.CloneArray(value); }
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElByteArrayList get_Values(int Index)
		{
			return (TElByteArrayList)FValues[Index];
		}

		public int Count
		{
			get { return GetCount(); }
			set { SetCount(value); }
		}
	}
}
