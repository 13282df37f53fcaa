using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBRDN
{
	/// <summary>
	/// A distinguished name as a flat list of attributes: each entry holds an attribute type OID
	/// (its DER content octets), the value bytes, the ASN.1 string tag of the value and the
	/// number of the RDN set it belongs to (entries of one group form one multi-valued RDN).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElRelativeDistinguishedName : TSBDisposableBase
	{
		protected ArrayList FOIDs = new ArrayList();
		protected ArrayList FValues = new ArrayList();
		protected ArrayList FTags = new ArrayList();
		protected ArrayList FGroups = new ArrayList();

		public TElRelativeDistinguishedName() : base()
		{
		}

		/// <summary>
		/// Adds an attribute in a group of its own (the next group number) and returns its index.
		/// </summary>
		public int Add(byte[] OID, byte[] Value, byte Tag = 0)
		{
			int Group = 0;
			for (int i = 0; i < FGroups.Count; i++)
				Group = Math.Max(Group, (int)FGroups[i] + 1);
			FOIDs.Add(SBUtils.__Global.CloneArray(OID));
			FValues.Add(SBUtils.__Global.CloneArray(Value));
			FTags.Add(Tag);
			return FGroups.Add(Group);
		}

		public void Clear()
		{
			FOIDs.Clear();
			FValues.Clear();
			FTags.Clear();
			FGroups.Clear();
		}

		/// <summary>
		/// Makes this name a copy of Source (entries, tags and groups).
		/// </summary>
		public void Assign(TElRelativeDistinguishedName Source)
		{
			Clear();
			for (int i = 0; i < Source.Count; i++)
			{
				FOIDs.Add(SBUtils.__Global.CloneArray(Source.get_OIDs(i)));
				FValues.Add(SBUtils.__Global.CloneArray(Source[i]));
				FTags.Add(Source.get_Tags(i));
				FGroups.Add(Source.get_Groups(i));
			}
		}

		/// <summary>
		/// Replaces the contents of Values with the values of every attribute whose type is OID.
		/// </summary>
		public void GetValuesByOID(byte[] OID, TElByteArrayList Values)
		{
			Values.Clear();
			for (int i = 0; i < Count; i++)
				if (SBUtils.__Global.CompareContent(get_OIDs(i), OID))
					Values.Add(SBUtils.__Global.CloneArray(this[i]));
		}

		/// <summary>
		/// The text of the first attribute of type OID, or an empty string.
		/// </summary>
		public string GetFirstStringValueByOID(byte[] OID)
		{
			for (int i = 0; i < Count; i++)
				if (SBUtils.__Global.CompareContent(get_OIDs(i), OID))
					return SBRDN.__Global.ValueToString(this[i], get_Tags(i));
			return "";
		}

		/// <summary>
		/// The name as text in the converter's default form (see TElRDNConverter).
		/// </summary>
		public string SaveToDNString()
		{
			TElRDNConverter Conv = new TElRDNConverter();
			return Conv.SaveToDNString(this);
		}

		public byte[] get_OIDs(int Index)
		{
			return (byte[])FOIDs[Index];
		}

		public byte get_Tags(int Index)
		{
			return (byte)FTags[Index];
		}

		public int get_Groups(int Index)
		{
			return (int)FGroups[Index];
		}

		public void set_Groups(int Index, int Value)
		{
			FGroups[Index] = Value;
		}

		[System.Runtime.CompilerServices.IndexerName("Values")]
		public byte[] this[int Index]
		{
			get { return (byte[])FValues[Index]; }
		}

		public int Count
		{
			get { return FOIDs.Count; }
		}
	}

	/// <summary>
	/// Writes a distinguished name as text: "NAME=value" per attribute, joined by Separator,
	/// with a leading Separator when InsertSeparatorPrefix is set ("/C=US/O=Org" by default).
	/// Known attribute types get their short names, others their dotted OID.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRDNConverter : TSBDisposableBase
	{
		protected string FSeparator = "/";
		protected bool FInsertSeparatorPrefix = true;

		public TElRDNConverter() : base()
		{
		}

		public string SaveToDNString(TElRelativeDistinguishedName RDN)
		{
			StringBuilder Sb = new StringBuilder();
			for (int i = 0; i < RDN.Count; i++)
			{
				if (i > 0 || FInsertSeparatorPrefix)
					Sb.Append(FSeparator);
				Sb.Append(SBRDN.__Global.OIDToName(RDN.get_OIDs(i)));
				Sb.Append('=');
				Sb.Append(Escape(SBRDN.__Global.ValueToString(RDN[i], RDN.get_Tags(i))));
			}
			return Sb.ToString();
		}

		// A backslash goes before the separator's characters and before '\' and '=' in a value.
		private string Escape(string Value)
		{
			string Sep = FSeparator.Trim();
			StringBuilder Sb = new StringBuilder();
			foreach (char C in Value)
			{
				if (C == '\\' || C == '=' || (Sep.Length > 0 && Sep.IndexOf(C) >= 0))
					Sb.Append('\\');
				Sb.Append(C);
			}
			return Sb.ToString();
		}

		public string Separator
		{
			get { return FSeparator; }
			set { FSeparator = value; }
		}

		public bool InsertSeparatorPrefix
		{
			get { return FInsertSeparatorPrefix; }
			set { FInsertSeparatorPrefix = value; }
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		private static readonly string[,] FNames = new string[,]
		{
			{ "2.5.4.3", "CN" }, { "2.5.4.4", "SN" }, { "2.5.4.5", "SERIALNUMBER" }, { "2.5.4.6", "C" },
			{ "2.5.4.7", "L" }, { "2.5.4.8", "ST" }, { "2.5.4.9", "STREET" }, { "2.5.4.10", "O" },
			{ "2.5.4.11", "OU" }, { "2.5.4.12", "T" }, { "2.5.4.42", "GIVENNAME" },
			{ "1.2.840.113549.1.9.1", "E" }, { "0.9.2342.19200300.100.1.25", "DC" },
			{ "0.9.2342.19200300.100.1.1", "UID" }
		};

		internal static string OIDToName(byte[] OID)
		{
			string S = SBStrUtils.__Global.OIDToStr(OID);
			for (int i = 0; i < FNames.GetLength(0); i++)
				if (FNames[i, 0] == S)
					return FNames[i, 1];
			return S;
		}

		/// <summary>
		/// The text of a value by its string tag: UTF8String, BMPString (UTF-16BE) and
		/// UniversalString (UTF-32BE) are decoded, the 8-bit string types are read byte per char.
		/// </summary>
		internal static string ValueToString(byte[] Value, byte Tag)
		{
			if (Value == null)
				return "";
			switch (Tag)
			{
				case 0x0C:
					return Encoding.UTF8.GetString(Value);
				case 0x1E:
					return Encoding.BigEndianUnicode.GetString(Value);
				case 0x1C:
					return new UTF32Encoding(true, false).GetString(Value);
				default:
					return SBUtils.__Global.StringOfBytes(Value);
			}
		}

		/// <summary>
		/// True when both names hold the same attributes (type and value bytes) the same number of
		/// times, in any order; string tags and grouping are not compared.
		/// </summary>
		public static bool CompareRDN(TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
		{
			if (Name1 == null || Name2 == null)
				return Name1 == Name2;
			if (Name1.Count != Name2.Count)
				return false;
			bool[] Used = new bool[Name2.Count];
			for (int i = 0; i < Name1.Count; i++)
			{
				bool Found = false;
				for (int j = 0; j < Name2.Count; j++)
				{
					if (!Used[j] && SBUtils.__Global.CompareContent(Name1.get_OIDs(i), Name2.get_OIDs(j)) &&
						SBUtils.__Global.CompareContent(Name1[i], Name2[j]))
					{
						Used[j] = true;
						Found = true;
						break;
					}
				}
				if (!Found)
					return false;
			}
			return true;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
