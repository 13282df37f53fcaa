using System;
using SBUtils;
using SBRDN;

namespace SBPKCS7
{
	using SBASN1Tree;

	/// <summary>
	/// Selects which of the two stored identifiers SaveToTag writes.
	/// </summary>
	public enum TSBPKCS7IssuerType
	{
		itIssuerAndSerialNumber,
		itSubjectKeyIdentifier
	}

	/// <summary>
	/// Names a certificate the way signers and recipients do (RFC 5652 SignerIdentifier /
	/// RecipientIdentifier): by issuer name and serial number, or by subject key identifier.
	/// </summary>
	public class TElPKCS7Issuer : TSBDisposableBase
	{
		internal TElRelativeDistinguishedName FIssuer;
		internal byte[] FSerialNumber;
		internal byte[] FSubjectKeyIdentifier;
		internal TSBPKCS7IssuerType FIssuerType;

		public TElPKCS7Issuer() : base()
		{
			FIssuer = new TElRelativeDistinguishedName();
			FSerialNumber = SBUtils.__Global.EmptyArray();
			FSubjectKeyIdentifier = SBUtils.__Global.EmptyArray();
			FIssuerType = TSBPKCS7IssuerType.itIssuerAndSerialNumber;
		}

		public override void Destroy()
		{
			// FreeAndNil takes a ref object, so it goes through a temporary; FIssuer ends up null.
			object tmp = FIssuer;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FIssuer = (TElRelativeDistinguishedName)tmp;
			SBUtils.__Global.ReleaseArrays(ref FSerialNumber, ref FSubjectKeyIdentifier);
			base.Destroy();
		}

		public void Reset()
		{
			// The same FIssuer instance is cleared, not replaced, so a reference from Issuer stays
			// live.
			FIssuer.Clear();
			FSerialNumber = SBUtils.__Global.EmptyArray();
			FSubjectKeyIdentifier = SBUtils.__Global.EmptyArray();
			FIssuerType = TSBPKCS7IssuerType.itIssuerAndSerialNumber;
		}

		public void Assign(TElPKCS7Issuer Source)
		{
			// Contents are copied into this object's own name, and the arrays are cloned, so
			// nothing is shared with Source.
			FIssuer.Assign(Source.FIssuer);
			FSerialNumber = SBUtils.__Global.CloneArray(Source.FSerialNumber);
			FSubjectKeyIdentifier = SBUtils.__Global.CloneArray(Source.FSubjectKeyIdentifier);
			FIssuerType = Source.FIssuerType;
		}

		/// <summary>
		/// Reads an IssuerAndSerialNumber sequence or a [0] subject key identifier.
		/// </summary>
		internal bool LoadFromTag(TElASN1CustomTag Tag)
		{
			// Old values never survive a load. On false, IssuerType stays itIssuerAndSerialNumber.
			Reset();
			if (Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
			{
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag;
				// Requires a Name sequence followed by an INTEGER; any further fields are ignored.
				if (Seq.Count < 2 || !Seq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Seq.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
					return false;
				if (!FIssuer.LoadFromTag((TElASN1ConstrainedTag)Seq.GetField(0)))
					return false;
				// The serial is kept as raw INTEGER content bytes, which may include a leading
				// zero.
				FSerialNumber = SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Seq.GetField(1)).Content);
				FIssuerType = TSBPKCS7IssuerType.itIssuerAndSerialNumber;
				return true;
			}
			// 0x80 is a context-specific primitive [0], the implicit tag of subjectKeyIdentifier.
			if (Tag.TagId == 0x80 && !Tag.IsConstrained)
			{
				FSubjectKeyIdentifier = SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Tag).Content);
				FIssuerType = TSBPKCS7IssuerType.itSubjectKeyIdentifier;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the identifier as a new field of Parent.
		/// </summary>
		internal void SaveToTag(TElASN1ConstrainedTag Parent)
		{
			if (FIssuerType == TSBPKCS7IssuerType.itSubjectKeyIdentifier)
			{
				TElASN1SimpleTag Ski = (TElASN1SimpleTag)Parent.GetField(Parent.AddField(false));
				Ski.TagId = 0x80;
				Ski.Content = FSubjectKeyIdentifier;
				return;
			}
			TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Parent.GetField(Parent.AddField(true));
			Seq.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			// Order matters: issuer name first, then serial number.
			FIssuer.SaveToTag((TElASN1ConstrainedTag)Seq.GetField(Seq.AddField(true)));
			TElASN1SimpleTag Serial = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));
			Serial.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
			Serial.Content = FSerialNumber;
		}

		public TElRelativeDistinguishedName Issuer
		{
			get { return FIssuer; }
		}

		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
			// Setters clone their input, but getters return the stored array itself, so editing
			// the returned array changes this object.
			set { FSerialNumber = SBUtils.__Global.CloneArray(value); }
		}

		public byte[] SubjectKeyIdentifier
		{
			get { return FSubjectKeyIdentifier; }
			set { FSubjectKeyIdentifier = SBUtils.__Global.CloneArray(value); }
		}

		public TSBPKCS7IssuerType IssuerType
		{
			get { return FIssuerType; }
			// Changing the type keeps both stored identifiers; only the one it selects is saved.
			set { FIssuerType = value; }
		}
	}
}
