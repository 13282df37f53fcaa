using System;
using SBASN1Tree;

namespace SBRDN
{
	public partial class TElRelativeDistinguishedName
	{
		/// <summary>
		/// Reads a Name (SEQUENCE OF SET OF SEQUENCE { type, value }); with IgnoreTopSequence the
		/// tag's own type is not checked, so an implicitly tagged Name reads too. A string value
		/// keeps its tag; any other value is kept whole (encoded) with tag 0. False for data of
		/// another shape.
		/// </summary>
		public bool LoadFromTag(TElASN1ConstrainedTag Tag, bool IgnoreTopSequence = false)
		{
			Clear();
			if (Tag == null || (!IgnoreTopSequence && !Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true)))
				return false;
			for (int i = 0; i < Tag.Count; i++)
			{
				if (!Tag.GetField(i).CheckType(0x31, true))
					return false;
				TElASN1ConstrainedTag RdnSet = (TElASN1ConstrainedTag)Tag.GetField(i);
				for (int j = 0; j < RdnSet.Count; j++)
				{
					if (!RdnSet.GetField(j).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
						return false;
					TElASN1ConstrainedTag Atv = (TElASN1ConstrainedTag)RdnSet.GetField(j);
					if (Atv.Count != 2 || !Atv.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
						return false;
					byte[] OID = ((TElASN1SimpleTag)Atv.GetField(0)).Content;
					int Index;
					if (!Atv.GetField(1).IsConstrained)
						Index = Add(OID, ((TElASN1SimpleTag)Atv.GetField(1)).Content, Atv.GetField(1).TagId);
					else
					{
						byte[] Buffer = null;
						int Size = 0;
						Atv.GetField(1).SaveToBuffer(ref Buffer, ref Size);
						Buffer = new byte[Size];
						Atv.GetField(1).SaveToBuffer(ref Buffer, ref Size);
						Index = Add(OID, SBUtils.__Global.CloneArray(Buffer, 0, Size), 0);
					}
					set_Groups(Index, i);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the name into Tag as a Name: one SET per group, in the order the groups first
		/// appear; a value with tag 0 is written as the encoding it holds.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			System.Collections.Generic.List<int> Groups = new System.Collections.Generic.List<int>();
			for (int i = 0; i < Count; i++)
				if (!Groups.Contains(get_Groups(i)))
					Groups.Add(get_Groups(i));
			foreach (int Group in Groups)
			{
				TElASN1ConstrainedTag RdnSet = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				RdnSet.TagId = 0x31;
				for (int i = 0; i < Count; i++)
				{
					if (get_Groups(i) != Group)
						continue;
					TElASN1ConstrainedTag Atv = (TElASN1ConstrainedTag)RdnSet.GetField(RdnSet.AddField(true));
					Atv.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
					TElASN1SimpleTag OIDTag = (TElASN1SimpleTag)Atv.GetField(Atv.AddField(false));
					OIDTag.TagId = SBASN1.__Global.SB_ASN1_OBJECT;
					OIDTag.Content = get_OIDs(i);
					TElASN1SimpleTag Value = (TElASN1SimpleTag)Atv.GetField(Atv.AddField(false));
					if (get_Tags(i) == 0)
					{
						Value.WriteHeader = false;
						Value.Content = this[i];
					}
					else
					{
						Value.TagId = get_Tags(i);
						Value.Content = this[i];
					}
				}
			}
		}
	}
}
