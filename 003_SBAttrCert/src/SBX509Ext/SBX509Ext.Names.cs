using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBConstants;

namespace SBX509Ext
{
	/// <summary>
	/// The GeneralName choices of RFC 5280 4.2.1.6; the context tag of each is its position
	/// after gnUnknown would be, as listed in __Global.GeneralNameTag.
	/// </summary>
	public enum TSBGeneralName
	{
		gnRFC822Name,
		gnDNSName,
		gnDirectoryName,
		gnEdiPartyName,
		gnUniformResourceIdentifier,
		gnIPAddress,
		gnRegisteredID,
		gnOtherName,
		gnUnknown,
		gnPermanentIdentifier
	}

	/// <summary>
	/// otherName: a type OID and its [0] EXPLICIT value, kept encoded.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElOtherName : TSBDisposableBase
	{
		protected internal byte[] FOID;
		protected internal byte[] FValue;

		public TElOtherName() : base()
		{
			FOID = new byte[0];
			FValue = new byte[0];
		}

		public byte[] OID
		{
			get { return FOID; }
			set { FOID = SBUtils.__Global.CloneArray(value); }
		}

		public byte[] Value
		{
			get { return FValue; }
			set { FValue = SBUtils.__Global.CloneArray(value); }
		}
	}

	/// <summary>
	/// One GeneralName. Loaded from its context-tagged form ([1] rfc822Name, [2] dNSName,
	/// [4] directoryName ...) and saved back into a single tag whose content is the encoded value.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGeneralName : TSBDisposableBase
	{
		protected internal TSBGeneralName FNameType;
		protected internal string FRFC822Name;
		protected internal string FDNSName;
		protected internal string FUniformResourceIdentifier;
		protected internal string FIpAddress;
		protected internal byte[] FIpAddressBytes;
		protected internal byte[] FRegisteredID;
		protected internal byte[] FRaw;
		protected internal TElRelativeDistinguishedName FDirectoryName;
		protected internal TElOtherName FOtherName;

		public TElGeneralName() : base()
		{
			FNameType = TSBGeneralName.gnUnknown;
			FRFC822Name = "";
			FDNSName = "";
			FUniformResourceIdentifier = "";
			FIpAddress = "";
			FIpAddressBytes = new byte[0];
			FRegisteredID = new byte[0];
			FRaw = new byte[0];
			FDirectoryName = new TElRelativeDistinguishedName();
			FOtherName = new TElOtherName();
		}

		public override void Destroy()
		{
			object Obj = FDirectoryName;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FDirectoryName = null;
			Obj = FOtherName;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FOtherName = null;
			base.Destroy();
		}

		public void Assign(TElGeneralName Source)
		{
			FNameType = Source.FNameType;
			FRFC822Name = Source.FRFC822Name;
			FDNSName = Source.FDNSName;
			FUniformResourceIdentifier = Source.FUniformResourceIdentifier;
			FIpAddress = Source.FIpAddress;
			FIpAddressBytes = SBUtils.__Global.CloneArray(Source.FIpAddressBytes);
			FRegisteredID = SBUtils.__Global.CloneArray(Source.FRegisteredID);
			FRaw = SBUtils.__Global.CloneArray(Source.FRaw);
			FDirectoryName.Assign(Source.FDirectoryName);
			FOtherName.OID = Source.FOtherName.OID;
			FOtherName.Value = Source.FOtherName.Value;
		}

		/// <summary>
		/// Same type and same value (host names and mail addresses ignoring case).
		/// </summary>
		public bool Equals(TElGeneralName Other)
		{
			if (Other == null || Other.FNameType != FNameType)
				return false;
			switch (FNameType)
			{
				case TSBGeneralName.gnRFC822Name:
					return String.Compare(FRFC822Name, Other.FRFC822Name, StringComparison.OrdinalIgnoreCase) == 0;
				case TSBGeneralName.gnDNSName:
					return String.Compare(FDNSName, Other.FDNSName, StringComparison.OrdinalIgnoreCase) == 0;
				case TSBGeneralName.gnUniformResourceIdentifier:
					return FUniformResourceIdentifier == Other.FUniformResourceIdentifier;
				case TSBGeneralName.gnIPAddress:
					return SBUtils.__Global.CompareContent(FIpAddressBytes, Other.FIpAddressBytes);
				case TSBGeneralName.gnRegisteredID:
					return SBUtils.__Global.CompareContent(FRegisteredID, Other.FRegisteredID);
				case TSBGeneralName.gnDirectoryName:
					return SBRDN.__Global.CompareRDN(FDirectoryName, Other.FDirectoryName);
				case TSBGeneralName.gnOtherName:
					return SBUtils.__Global.CompareContent(FOtherName.OID, Other.FOtherName.OID) && SBUtils.__Global.CompareContent(FOtherName.Value, Other.FOtherName.Value);
				default:
					return SBUtils.__Global.CompareContent(FRaw, Other.FRaw);
			}
		}

		/// <summary>
		/// Reads one GeneralName; false when the tag is not one of its choices.
		/// </summary>
		public bool LoadFromTag(TElASN1CustomTag Tag)
		{
			if (Tag == null || (Tag.TagId & 0x80) == 0)
				return false;
			int Choice = Tag.TagId & 0x1F;
			FRaw = __Global.TagContent(Tag);
			switch (Choice)
			{
				case 0:
					{
						if (!Tag.IsConstrained)
							return false;
						TElASN1ConstrainedTag CTag = (TElASN1ConstrainedTag)Tag;
						if (CTag.Count < 1 || !CTag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
							return false;
						FOtherName.OID = ((TElASN1SimpleTag)CTag.GetField(0)).Content;
						FOtherName.Value = (CTag.Count > 1) ? __Global.TagContent(CTag.GetField(1)) : new byte[0];
						FNameType = TSBGeneralName.gnOtherName;
						break;
					}
				case 1:
					FRFC822Name = SBUtils.__Global.StringOfBytes(FRaw);
					FNameType = TSBGeneralName.gnRFC822Name;
					break;
				case 2:
					FDNSName = SBUtils.__Global.StringOfBytes(FRaw);
					FNameType = TSBGeneralName.gnDNSName;
					break;
				case 4:
					{
						if (!Tag.IsConstrained)
							return false;
						TElASN1ConstrainedTag CTag = (TElASN1ConstrainedTag)Tag;
						if (CTag.Count < 1 || !CTag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
							return false;
						if (!__Global.ReadRDNFromTag((TElASN1ConstrainedTag)CTag.GetField(0), FDirectoryName))
							return false;
						FNameType = TSBGeneralName.gnDirectoryName;
						break;
					}
				case 5:
					FNameType = TSBGeneralName.gnEdiPartyName;
					break;
				case 6:
					FUniformResourceIdentifier = SBUtils.__Global.StringOfBytes(FRaw);
					FNameType = TSBGeneralName.gnUniformResourceIdentifier;
					break;
				case 7:
					FIpAddressBytes = SBUtils.__Global.CloneArray(FRaw);
					FIpAddress = __Global.OctetsToIPAddress(FRaw);
					FNameType = TSBGeneralName.gnIPAddress;
					break;
				case 8:
					FRegisteredID = SBUtils.__Global.CloneArray(FRaw);
					FNameType = TSBGeneralName.gnRegisteredID;
					break;
				default:
					FNameType = TSBGeneralName.gnUnknown;
					break;
			}
			return true;
		}

		/// <summary>
		/// Writes the name into Tag: its context tag and the encoded value as content.
		/// </summary>
		public bool SaveToTag(TElASN1SimpleTag Tag)
		{
			byte[] Content;
			switch (FNameType)
			{
				case TSBGeneralName.gnRFC822Name:
					Tag.TagId = 0x81;
					Content = SBUtils.__Global.BytesOfString(FRFC822Name);
					break;
				case TSBGeneralName.gnDNSName:
					Tag.TagId = 0x82;
					Content = SBUtils.__Global.BytesOfString(FDNSName);
					break;
				case TSBGeneralName.gnDirectoryName:
					Tag.TagId = 0xA4;
					Content = __Global.WriteRDN(FDirectoryName);
					break;
				case TSBGeneralName.gnEdiPartyName:
					Tag.TagId = 0xA5;
					Content = FRaw;
					break;
				case TSBGeneralName.gnUniformResourceIdentifier:
					Tag.TagId = 0x86;
					Content = SBUtils.__Global.BytesOfString(FUniformResourceIdentifier);
					break;
				case TSBGeneralName.gnIPAddress:
					Tag.TagId = 0x87;
					Content = FIpAddressBytes;
					break;
				case TSBGeneralName.gnRegisteredID:
					Tag.TagId = 0x88;
					Content = FRegisteredID;
					break;
				case TSBGeneralName.gnOtherName:
					Tag.TagId = 0xA0;
					Content = SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteOID(FOtherName.OID), SBASN1.__Global.WritePrimitive(0xA0, FOtherName.Value));
					break;
				default:
					return false;
			}
			Tag.Content = Content;
			return true;
		}

		public TSBGeneralName NameType
		{
			get { return FNameType; }
			set { FNameType = value; }
		}

		public string RFC822Name
		{
			get { return FRFC822Name; }
			set { FRFC822Name = value; }
		}

		public string DNSName
		{
			get { return FDNSName; }
			set { FDNSName = value; }
		}

		public string UniformResourceIdentifier
		{
			get { return FUniformResourceIdentifier; }
			set { FUniformResourceIdentifier = value; }
		}

		/// <summary>
		/// The address in text form ("192.0.2.1", "2001:db8::1"); setting it sets the octets.
		/// </summary>
		public string IpAddress
		{
			get { return FIpAddress; }
			set
			{
				FIpAddress = value;
				FIpAddressBytes = __Global.IPAddressToOctets(value);
			}
		}

		public byte[] IpAddressBytes
		{
			get { return FIpAddressBytes; }
			set
			{
				FIpAddressBytes = SBUtils.__Global.CloneArray(value);
				FIpAddress = __Global.OctetsToIPAddress(value);
			}
		}

		public byte[] RegisteredID
		{
			get { return FRegisteredID; }
			set { FRegisteredID = SBUtils.__Global.CloneArray(value); }
		}

		public TElRelativeDistinguishedName DirectoryName
		{
			get { return FDirectoryName; }
		}

		public TElOtherName OtherName
		{
			get { return FOtherName; }
		}
	}

	/// <summary>
	/// GeneralNames: a SEQUENCE OF GeneralName.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGeneralNames : TSBDisposableBase
	{
		protected internal ArrayList FNames;

		public TElGeneralNames() : base()
		{
			FNames = new ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public int Add()
		{
			return FNames.Add(new TElGeneralName());
		}

		public int Add(TElGeneralName Name)
		{
			TElGeneralName Copy = new TElGeneralName();
			Copy.Assign(Name);
			return FNames.Add(Copy);
		}

		public void Remove(int Index)
		{
			TElGeneralName Name = (TElGeneralName)FNames[Index];
			FNames.RemoveAt(Index);
			Name.Free();
		}

		public void Clear()
		{
			for (int I = 0; I < FNames.Count; I++)
				((TElGeneralName)FNames[I]).Free();
			FNames.Clear();
		}

		public void Assign(TElGeneralNames Source)
		{
			Clear();
			for (int I = 0; I < Source.Count; I++)
				Add(Source[I]);
		}

		/// <summary>
		/// True when both hold the same names in any order.
		/// </summary>
		public bool Equals(TElGeneralNames Other)
		{
			if (Other == null || Other.Count != Count)
				return false;
			for (int I = 0; I < Count; I++)
				if (!Other.Contains(this[I]))
					return false;
			return true;
		}

		public bool Contains(TElGeneralName Name)
		{
			for (int I = 0; I < Count; I++)
				if (this[I].Equals(Name))
					return true;
			return false;
		}

		/// <summary>
		/// The index of the first name of the type at or after StartIndex, else -1.
		/// </summary>
		public int FindNameByType(TSBGeneralName NameType, int StartIndex)
		{
			for (int I = Math.Max(StartIndex, 0); I < Count; I++)
				if (this[I].NameType == NameType)
					return I;
			return -1;
		}

		/// <summary>
		/// Reads the names of Tag (a SEQUENCE, or the context tag that stands for one when
		/// AllowRDN is set, as in [1] authorityCertIssuer). Names of unknown kind are skipped.
		/// </summary>
		public bool LoadFromTag(TElASN1ConstrainedTag Tag, bool AllowRDN = false)
		{
			Clear();
			if (Tag == null)
				return false;
			for (int I = 0; I < Tag.Count; I++)
			{
				TElGeneralName Name = new TElGeneralName();
				if (Name.LoadFromTag(Tag.GetField(I)))
					FNames.Add(Name);
				else
					Name.Free();
			}
			return true;
		}

		public bool SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			for (int I = 0; I < Count; I++)
			{
				TElASN1SimpleTag STag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				if (!this[I].SaveToTag(STag))
					Tag.RemoveField(Tag.Count - 1);
			}
			return true;
		}

		public int Count
		{
			get { return FNames.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Names")]
		public TElGeneralName this[int Index]
		{
			get { return (TElGeneralName)FNames[Index]; }
		}
	}

	public partial class __Global
	{
		/// <summary>
		/// The content bytes of a tag: a simple tag's content, or the encoding of a constrained
		/// tag's fields.
		/// </summary>
		internal static byte[] TagContent(TElASN1CustomTag Tag)
		{
			if (!Tag.IsConstrained)
				return SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Tag).Content);
			byte[] Result = null;
			int Size = 0;
			((TElASN1ConstrainedTag)Tag).SaveContentToBuffer(ref Result, ref Size);
			SBUtils.__Global.SetLength(ref Result, Size);
			((TElASN1ConstrainedTag)Tag).SaveContentToBuffer(ref Result, ref Size);
			SBUtils.__Global.SetLength(ref Result, Size);
			return Result;
		}

		/// <summary>
		/// The whole encoding of a tag.
		/// </summary>
		internal static byte[] TagToBytes(TElASN1CustomTag Tag)
		{
			byte[] Result = null;
			int Size = 0;
			Tag.SaveToBuffer(ref Result, ref Size);
			SBUtils.__Global.SetLength(ref Result, Size);
			Tag.SaveToBuffer(ref Result, ref Size);
			SBUtils.__Global.SetLength(ref Result, Size);
			return Result;
		}

		/// <summary>
		/// Reads a Name (SEQUENCE OF SET OF AttributeTypeAndValue) into RDN; each attribute keeps
		/// its string tag, and attributes of one SET share a group number.
		/// </summary>
		public static bool ReadRDNFromTag(TElASN1ConstrainedTag Seq, TElRelativeDistinguishedName RDN)
		{
			RDN.Clear();
			for (int I = 0; I < Seq.Count; I++)
			{
				if (!Seq.GetField(I).CheckType(0x31, true))
					return false;
				TElASN1ConstrainedTag Set = (TElASN1ConstrainedTag)Seq.GetField(I);
				for (int J = 0; J < Set.Count; J++)
				{
					if (!Set.GetField(J).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
						return false;
					TElASN1ConstrainedTag Attr = (TElASN1ConstrainedTag)Set.GetField(J);
					if (Attr.Count != 2 || !Attr.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
						return false;
					byte[] OID = ((TElASN1SimpleTag)Attr.GetField(0)).Content;
					int N;
					if (!Attr.GetField(1).IsConstrained)
						N = RDN.Add(OID, ((TElASN1SimpleTag)Attr.GetField(1)).Content, Attr.GetField(1).TagId);
					else
						N = RDN.Add(OID, TagToBytes(Attr.GetField(1)), 0);
					RDN.set_Groups(N, I);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes RDN as a Name: one SET per group, each value under its own string tag
		/// (UTF8String where none is kept, IA5String for e-mail addresses).
		/// </summary>
		public static byte[] WriteRDN(TElRelativeDistinguishedName RDN)
		{
			TElByteArrayList Sets = new TElByteArrayList();
			{
				int I = 0;
				while (I < RDN.Count)
				{
					TElByteArrayList Attrs = new TElByteArrayList();
					int Group = RDN.get_Groups(I);
					do
					{
						byte[] Value;
						byte Tag = RDN.get_Tags(I);
						if (Tag == 0)
							Tag = SBUtils.__Global.CompareContent(RDN.get_OIDs(I), SBConstants.__Global.SB_CERT_OID_EMAIL) ? SBASN1.__Global.SB_ASN1_IA5STRING : (byte)0x0C;
						Value = SBASN1.__Global.WritePrimitive(Tag, RDN[I]);
						Attrs.Add(SBASN1.__Global.WriteArraySequence(new byte[][] { SBASN1.__Global.WriteOID(RDN.get_OIDs(I)), Value }));
						I++;
					}
					while (I < RDN.Count && RDN.get_Groups(I) == Group && Group >= 0);
					byte[][] Items = new byte[Attrs.Count][];
					for (int J = 0; J < Attrs.Count; J++)
						Items[J] = Attrs[J];
					Sets.Add(SBASN1.__Global.WriteSet(Items));
				}
				return SBASN1.__Global.WriteListSequence(Sets);
			}
		}

		/// <summary>
		/// The octets of an IPv4 or IPv6 address in text form (empty for a bad address).
		/// </summary>
		public static byte[] IPAddressToOctets(string Address)
		{
			IPAddress Addr;
			if (Address == null || !IPAddress.TryParse(Address, out Addr))
				return new byte[0];
			return Addr.GetAddressBytes();
		}

		public static string OctetsToIPAddress(byte[] Octets)
		{
			if (Octets != null && (Octets.Length == 4 || Octets.Length == 16))
				return new IPAddress(Octets).ToString();
			return "";
		}
	}
}
