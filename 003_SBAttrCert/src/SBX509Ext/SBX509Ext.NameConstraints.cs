using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBRDN;

namespace SBX509Ext
{
	/// <summary>
	/// One GeneralSubtree: a base name and the minimum / maximum distance (maximum -1 when absent).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElNameConstraint : TSBDisposableBase
	{
		protected internal TElGeneralName FBase = new TElGeneralName();
		protected internal int FMinimum;
		/// <summary>
		/// -1 marks an absent maximum; WriteSubtrees writes the maximum only when it is 0 or more.
		/// </summary>
		protected internal int FMaximum = -1;

		public override void Destroy()
		{
			FBase.Free();
			base.Destroy();
		}

		public TElGeneralName Base { get { return FBase; } }
		public int Minimum { get { return FMinimum; } set { FMinimum = value; } }
		public int Maximum { get { return FMaximum; } set { FMaximum = value; } }
	}

	/// <summary>
	/// NameConstraints (RFC 5280 4.2.1.10): permitted [0] and excluded [1] subtrees. A name of a
	/// form some permitted subtree has must lie in one of them, and no name may lie in an
	/// excluded one; forms without subtrees are free.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElNameConstraintsExtension : TElCustomExtension
	{
		protected internal ArrayList FPermitted = new ArrayList();
		protected internal ArrayList FExcluded = new ArrayList();

		protected internal override void Clear()
		{
			base.Clear();
			foreach (TElNameConstraint C in FPermitted)
				C.Free();
			foreach (TElNameConstraint C in FExcluded)
				C.Free();
			FPermitted.Clear();
			FExcluded.Clear();
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		protected internal override byte[] GetOID()
		{
			return SBX509Ext.__Global.SB_CERT_OID_NAME_CONSTRAINTS;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		private static void ReadSubtrees(TElASN1ConstrainedTag Tag, ArrayList List)
		{
			for (int I = 0; I < Tag.Count; I++)
			{
				if (!Tag.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					continue;
				TElASN1ConstrainedTag Sub = (TElASN1ConstrainedTag)Tag.GetField(I);
				// A subtree without a base name is skipped.
				if (Sub.Count < 1)
					continue;
				TElNameConstraint C = new TElNameConstraint();
				C.FBase.LoadFromTag(Sub.GetField(0));
				for (int J = 1; J < Sub.Count; J++)
				{
					// Minimum is [0] and maximum is [1], both implicit primitive; any other field
					// is ignored.
					if (Sub.GetField(J).CheckType(0x80, false))
						C.FMinimum = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Sub.GetField(J));
					else if (Sub.GetField(J).CheckType(0x81, false))
						C.FMaximum = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Sub.GetField(J));
				}
				List.Add(C);
			}
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = SBX509Ext.__Global.ParseValue(Value);
			// A null parse result or a first field that is not a SEQUENCE raises the error; Tag is
			// freed below on both paths.
			if (Tag == null || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				RaiseInvalidExtensionError();
			else
			{
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
				for (int I = 0; I < Seq.Count; I++)
				{
					if (Seq.GetField(I).CheckType(0xA0, true))
						ReadSubtrees((TElASN1ConstrainedTag)Seq.GetField(I), FPermitted);
					else if (Seq.GetField(I).CheckType(0xA1, true))
						ReadSubtrees((TElASN1ConstrainedTag)Seq.GetField(I), FExcluded);
				}
			}
			if (Tag != null)
				Tag.Free();
		}

		private static byte[] WriteSubtrees(byte Tag, ArrayList List)
		{
			TElByteArrayList Items = new TElByteArrayList();
			foreach (TElNameConstraint C in List)
			{
				TElASN1SimpleTag Name = TElASN1SimpleTag.CreateInstance();
				C.FBase.SaveToTag(Name);
				TElByteArrayList Sub = new TElByteArrayList();
				Sub.Add(SBX509Ext.__Global.TagToBytes(Name));
				Name.Free();
				// A minimum of 0 is the default and is left out of the encoding.
				if (C.FMinimum != 0)
					Sub.Add(SBASN1.__Global.WriteInteger(C.FMinimum, 0x80));
				if (C.FMaximum >= 0)
					Sub.Add(SBASN1.__Global.WriteInteger(C.FMaximum, 0x81));
				Items.Add(SBASN1.__Global.WriteListSequence(Sub));
			}
			byte[] Seq = SBASN1.__Global.WriteListSequence(Items);
			// Only the first byte changes, from SEQUENCE to the context tag [0] (0xA0) or [1]
			// (0xA1); the length bytes stay valid because the content is the same.
			Seq[0] = Tag;
			return Seq;
		}

		protected internal override byte[] GetValue()
		{
			TElByteArrayList List = new TElByteArrayList();
			// An empty list is left out entirely, so no empty [0] or [1] is ever written.
			if (FPermitted.Count > 0)
				List.Add(WriteSubtrees(0xA0, FPermitted));
			if (FExcluded.Count > 0)
				List.Add(WriteSubtrees(0xA1, FExcluded));
			return SBASN1.__Global.WriteListSequence(List);
		}

		// dNSName and URI hosts: "example.com" takes itself and its subdomains, ".example.com"
		// only the subdomains.
		private static bool HostWithin(string Host, string Base)
		{
			// An empty base matches every host.
			if (String.IsNullOrEmpty(Base))
				return true;
			Host = (Host ?? "").TrimEnd('.').ToLowerInvariant();
			Base = Base.TrimEnd('.').ToLowerInvariant();
			if (Base.StartsWith("."))
				return Host.EndsWith(Base, StringComparison.Ordinal);
			return Host == Base || Host.EndsWith("." + Base, StringComparison.Ordinal);
		}

		// rfc822Name: a mailbox matches itself, a host all mailboxes on it, ".host" those on
		// its subdomains.
		private static bool MailWithin(string Mail, string Base)
		{
			Mail = (Mail ?? "").ToLowerInvariant();
			Base = (Base ?? "").ToLowerInvariant();
			if (Base.Contains("@"))
				return Mail == Base;
			// The host is taken after the last '@'; a value with no '@' is compared whole as a
			// host.
			int At = Mail.LastIndexOf('@');
			string Host = (At >= 0) ? Mail.Substring(At + 1) : Mail;
			if (Base.StartsWith("."))
				return Host.EndsWith(Base, StringComparison.Ordinal);
			return Host == Base;
		}

		private static string UriHost(string Uri)
		{
			Uri U;
			// A value that is not an absolute URI gives "", which only an empty base matches.
			if (System.Uri.TryCreate(Uri ?? "", UriKind.Absolute, out U))
				return U.Host;
			return "";
		}

		// iPAddress: the base is an address and a mask of the same length.
		private static bool IPWithin(byte[] Addr, byte[] Base)
		{
			if (Addr == null || Base == null || Base.Length != 2 * Addr.Length)
				return false;
			for (int I = 0; I < Addr.Length; I++)
			{
				byte Mask = Base[Addr.Length + I];
				if ((Addr[I] & Mask) != (Base[I] & Mask))
					return false;
			}
			return true;
		}

		// directoryName: the base's attributes begin the name, in order.
		private static bool DNWithin(TElRelativeDistinguishedName Name, TElRelativeDistinguishedName Base)
		{
			// A base with more attributes than the name cannot be a prefix of it. Values are
			// trimmed and compared ignoring case.
			if (Name == null || Base.Count > Name.Count)
				return false;
			for (int I = 0; I < Base.Count; I++)
			{
				if (!SBUtils.__Global.CompareContent(Name.get_OIDs(I), Base.get_OIDs(I)))
					return false;
				string A = SBUtils.__Global.StringOfBytes(Name[I]).Trim();
				string B = SBUtils.__Global.StringOfBytes(Base[I]).Trim();
				if (String.Compare(A, B, StringComparison.OrdinalIgnoreCase) != 0)
					return false;
			}
			return true;
		}

		private static bool Within(TElGeneralName Name, TElGeneralName Base)
		{
			if (Name.NameType != Base.NameType)
				return false;
			switch (Name.NameType)
			{
				case TSBGeneralName.gnDNSName:
					return HostWithin(Name.DNSName, Base.DNSName);
				case TSBGeneralName.gnRFC822Name:
					return MailWithin(Name.RFC822Name, Base.RFC822Name);
				case TSBGeneralName.gnUniformResourceIdentifier:
					return HostWithin(UriHost(Name.UniformResourceIdentifier), Base.UniformResourceIdentifier);
				case TSBGeneralName.gnIPAddress:
					return IPWithin(Name.IpAddressBytes, Base.IpAddressBytes);
				case TSBGeneralName.gnDirectoryName:
					return DNWithin(Name.DirectoryName, Base.DirectoryName);
				default:
					// Other forms match only when equal to the base.
					return Name.Equals(Base);
			}
		}

		private bool Acceptable(TElGeneralName Name)
		{
			// The name is constrained only when some permitted subtree has its form. Otherwise the
			// permitted check passes, but the excluded subtrees still apply.
			bool Constrained = false;
			bool Permitted = false;
			foreach (TElNameConstraint C in FPermitted)
			{
				if (C.FBase.NameType != Name.NameType)
					continue;
				Constrained = true;
				if (Within(Name, C.FBase))
					Permitted = true;
			}
			if (Constrained && !Permitted)
				return false;
			foreach (TElNameConstraint C in FExcluded)
				if (Within(Name, C.FBase))
					return false;
			return true;
		}

		/// <summary>
		/// True when the subject name and every alternative name (null when there are none) pass
		/// the constraints. Without an rfc822Name among the alternative names, the subject's
		/// e-mail attributes are checked as mail addresses.
		/// </summary>
		public bool AreNamesAcceptable(TElRelativeDistinguishedName Subject, TElGeneralNames AltNames)
		{
			if (Subject != null && Subject.Count > 0)
			{
				// The subject is checked as a directoryName; an empty subject is skipped.
				TElGeneralName DN = new TElGeneralName();
				DN.NameType = TSBGeneralName.gnDirectoryName;
				DN.DirectoryName.Assign(Subject);
				bool Ok = Acceptable(DN);
				DN.Free();
				if (!Ok)
					return false;
			}
			bool HasMail = false;
			if (AltNames != null)
			{
				for (int I = 0; I < AltNames.Count; I++)
				{
					if (AltNames[I].NameType == TSBGeneralName.gnRFC822Name)
						HasMail = true;
					if (!Acceptable(AltNames[I]))
						return false;
				}
			}
			// The subject's e-mail attributes count only when no alternative name is an
			// rfc822Name.
			if (!HasMail && Subject != null)
			{
				TElByteArrayList Mails = new TElByteArrayList();
				Subject.GetValuesByOID(SBConstants.__Global.SB_CERT_OID_EMAIL, Mails);
				for (int I = 0; I < Mails.Count; I++)
				{
					TElGeneralName Mail = new TElGeneralName();
					Mail.NameType = TSBGeneralName.gnRFC822Name;
					Mail.RFC822Name = SBUtils.__Global.StringOfBytes(Mails[I]);
					bool Ok = Acceptable(Mail);
					Mail.Free();
					if (!Ok)
						return false;
				}
			}
			return true;
		}

		public int PermittedCount { get { return FPermitted.Count; } }
		public int ExcludedCount { get { return FExcluded.Count; } }
		public TElNameConstraint get_PermittedSubtrees(int Index) { return (TElNameConstraint)FPermitted[Index]; }
		public TElNameConstraint get_ExcludedSubtrees(int Index) { return (TElNameConstraint)FExcluded[Index]; }

		/// <summary>
		/// Returns the index. The new subtree has an empty base, minimum 0 and no maximum.
		/// </summary>
		public int AddPermitted()
		{
			return FPermitted.Add(new TElNameConstraint());
		}

		public int AddExcluded()
		{
			return FExcluded.Add(new TElNameConstraint());
		}
	}
}
