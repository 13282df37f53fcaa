/*
 * Represents parts of an attribute certificate as objects that decode from and encode to ASN.1 tag
 * trees: attributes, target lists, AC extensions, proxy info, attribute specs and clear-text
 * attribute groups. Each LoadFromTag checks the shape of the tag and its children and throws
 * EElAttrCertificateError code 37377 on a mismatch. Each SaveToTag writes back into a tag the
 * caller supplies. Static ExtractOID and CreateInstance pairs let a caller read an element's OID
 * and pick the matching class before loading it. Several AC extensions wrap a PKIX extension
 * object and forward OID, value and saving to it. Container classes own the child objects in their
 * lists and free those still listed in Destroy.
 */
using System;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBX509Ext;

namespace SBAttrCert
{
	/// <summary>
	/// Provides access to decoded Attribute of AttributeCertificate
	/// </summary>
    public class TElACAttribute : TSBDisposableBase
    {
		/// <summary>
		/// OID content bytes of the attribute type, without tag header; starts empty.
		/// </summary>
		protected internal byte[] FType;
		/// <summary>
		/// Each entry is one complete encoded value from the attribute's SET, header included, as
		/// LoadFromTag stores it.
		/// </summary>
		protected internal TElByteArrayList FValues;

		public TElACAttribute() 
		{
			FType = SBUtils.__Global.EmptyArray();
			FValues = new TElByteArrayList();
		}

		/// <summary>
		/// Frees the value list and releases the OID array before the base cleanup.
		/// </summary>
		public override void Destroy() 
		{
			object Obj = FValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FValues = (TElByteArrayList)Obj;
			SBUtils.__Global.ReleaseArray(ref FType);
			base.Destroy();
		}

		/// <summary>
		/// Runs the same checks as the start of LoadFromTag and returns the OID content. The tag
		/// must be a SEQUENCE with exactly two children whose first child is an OID (0x06), or code
		/// 37377 is thrown. This lets CreateInstance pick the class before the full load.
		/// </summary>
		public static byte[] ExtractOID(TElASN1ConstrainedTag Tag) 
		{
			TElASN1SimpleTag Child;

			if (!Tag.CheckType(0x30, true)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			if (Tag.Count != 2) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			Child = (TElASN1SimpleTag)Tag.GetField(0);
			if (!Child.CheckType(0x06, false)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			byte[] result = Child.Content;
			return result;
		}

		/// <summary>
		/// OIDs are compared by content. An unknown OID falls back to a plain TElACAttribute rather
		/// than throwing, unlike TElACExtension.CreateInstance.
		/// </summary>
		public static TElACAttribute CreateInstance(byte[] OID) 
		{
			TElACAttribute result;

			if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_AUTHENTICATION_INFO))
			{
				result = new TElACAuthenticationInfoAttribute();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_ACCESS_IDENTITY))
			{
				result = new TElACAccessIndentityAttribute();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_CHARGING_IDENTITY))
			{
				result = new TElACChargingIdentityAttribute();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_GROUP))
			{
				result = new TElACGroupAttribute();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_AT_ROLE))
			{
				result = new TElACRoleAttribute();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_AT_CLEARANCE))
			{
				result = new TElACClearanceAttribute();
			}
			else
			{
				result = new TElACAttribute();
			}
			return result;
		}

		/// <summary>
		/// Expects SEQUENCE { OID, SET OF value }, and the SET must hold at least one value. Values
		/// are appended to FValues, which is not cleared first, so loading twice into one object
		/// keeps both sets.
		/// </summary>
		public virtual void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			TElASN1ConstrainedTag ValuesTag;
			TElASN1SimpleTag Child;
			int I;
			int L;
			byte[] V = null;
			if (!Tag.CheckType(0x30, true)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			if (Tag.Count != 2) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			Child = (TElASN1SimpleTag)Tag.GetField(0);
			if (!Child.CheckType(0x06, false)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			FType = Child.Content;
			ValuesTag = (TElASN1ConstrainedTag)Tag.GetField(1);
			// Checked by TagId rather than CheckType. The cast above assumes the second child is
			// constructed.
			if ((ValuesTag.TagId != 0x31) || (ValuesTag.Count == 0))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			L = ValuesTag.Count;
			for (I = 0; I != L; I++) 
			{
				// a value may be constructed, so it is saved as the tag it is
				TElASN1CustomTag Value = ValuesTag.GetField(I);
				// VSize starts at 0, and the buffer is resized to whatever VSize holds after the
				// first call. The second call writes into the sized buffer, and the array is
				// trimmed to the final size.
				int VSize = 0;
				Value.SaveToBuffer(ref V, 0, ref VSize);
				SBUtils.__Global.SetLength(ref V, VSize);
				Value.SaveToBuffer(ref V, 0, ref VSize);
				SBUtils.__Global.SetLength(ref V, VSize);
				FValues.Add(V);
			}
		}

		/// <summary>
		/// Writes SEQUENCE { OID, SET } into the given tag. Throws code 37378 when there are no
		/// values, matching the non-empty SET that LoadFromTag requires.
		/// </summary>
		public virtual void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			TElASN1ConstrainedTag ValuesTag;
			TElASN1SimpleTag Child;
			int I;
			int L;
			if (FValues.Count == 0)
			{
				throw new EElAttrCertificateError("Mandatory certificate field is missing",
					37378, 0);
			}
			Tag.TagId = 0x30;
			Child = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			Child.TagId = 0x06;
			Child.Content = FType;
			ValuesTag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
			ValuesTag.TagId = 0x31;

			L = FValues.Count;
			for (I = 0; I < L; I++) 
			{
				Child = (TElASN1SimpleTag)ValuesTag.GetField(ValuesTag.AddField(false));
				// Stored values already carry their own tag and length, so the child is set not to
				// write a header and the bytes go out as held.
				Child.WriteHeader = false;
				Child.Content = FValues[I];
			}
		}

		/// <summary>
		/// Setting this replaces the OID content without any check.
		/// </summary>
		public byte[] AType
		{ 
			get { return FType; } 
			set { FType = value; } 
		}

		public TElByteArrayList Values
		{ 
			get { return FValues; } 
		}
    }


	/// <summary>
	/// Provides access to decoded Targets element of AttributeCertificate
	/// </summary>
    public class TElACTargets : TSBDisposableBase
    {
        /// <summary>
        /// Holds the TElACTarget objects this list owns.
        /// </summary>
        protected internal System.Collections.ArrayList FList;
        // Set when a target is added or removed after the list was loaded.
        protected internal bool FModified;

        /// <summary>
        /// Returns null for an index outside 0..Count-1 instead of throwing. The Targets indexer
        /// passes this through.
        /// </summary>
        protected internal TElACTarget GetTarget(int Index)
        {
            TElACTarget result;
            if ((Index >= 0) && (Index < FList.Count))
            {
                result = FList[Index] as TElACTarget;
            }
            else
            {
                result = null;
            }
            return result;
        }

        protected internal int GetTargetCount()
        {
            int result = FList.Count;
            return result;
        }
        
		public TElACTargets() 
		{
			FList = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Frees every target still in the list, then the list itself.
		/// </summary>
		public override void Destroy() 
		{
            for (int i = 0; i < FList.Count; i++)
            {
                object obj = FList[i];
                SBUtils.__Global.FreeAndNil(ref obj);
            }
			object ListObj = FList;
			SBUtils.__Global.FreeAndNil(ref ListObj);
			FList = (System.Collections.ArrayList)ListObj;
			base.Destroy();
		}

		/// <summary>
		/// Expects a SEQUENCE and loads each child as a TElACTarget appended to the list. The list
		/// is not cleared first. FModified is not set, because items go straight into FList rather
		/// than through AddTarget.
		/// </summary>
		public void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			TElACTarget Target = null;
			if (!Tag.CheckType(0x30, true)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}

			try 
			{
				for (int i = 0; i < Tag.Count; i++) 
				{
					Target = new TElACTarget();
					Target.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(i));
					FList.Add(Target);
					// Cleared after the add so the catch frees only a target the list does not yet
					// own. Targets added before a failing one stay in the list.
					Target = null;
				}
			} 
			catch (Exception)
			{
				object TargetObj = Target;
				SBUtils.__Global.FreeAndNil(ref TargetObj);
				throw;
			}
		}

		/// <summary>
		/// Adds one child per target in list order; an empty list yields an empty SEQUENCE.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			TElACTarget Target;
			int I;
			TElASN1SimpleTag Child;
			Tag.TagId = 0x30;

			for (I = 0; I < FList.Count; I++) 
			{
				Child = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				Target = FList[I] as TElACTarget;
				// AddTarget and LoadFromTag put only TElACTarget items in the list.
				Target.SaveToTag(Child);
			}
		}

		/// <summary>
		/// The list takes ownership of the target. The flag makes
		/// TElACTargetInformationExtension.GetValue rebuild its encoding from the list.
		/// </summary>
		public int AddTarget(TElACTarget Value) 
		{
			int result = FList.Add(Value);
			FModified = true;
			return result;
		}

		/// <summary>
		/// Out-of-range indexes are ignored. The removed target is not freed here.
		/// </summary>
		public void RemoveTarget(int Index) 
		{
			if ((Index >= 0)&&(Index < FList.Count))
			{
				FList.RemoveAt(Index);
				FModified = true;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Targets")]
		public TElACTarget this[int Index]
		{
			get
			{
				TElACTargets thisObj = this;
				TElACTarget result = thisObj.GetTarget(Index);
				return result;
			}
		}

		public int TargetCount
		{
			get
			{
				TElACTargets thisObj = this;
				int result = thisObj.GetTargetCount();
				return result;
			}
		}
    }

	
	/// <summary>
	/// Class TElACExtension decodes and stores AC extension with information 
	/// </summary>
	public class TElACExtension : TElCustomExtension
	{
		/// <summary>
		/// Set by the constructors of the PKIX-backed subclasses. When set, OID, value and saving
		/// are forwarded to this object, and Destroy frees it.
		/// </summary>
		protected internal TElCustomExtension FPKIXExtension;

		protected internal bool GetIsPKIXExtension() 
		{
			bool result = FPKIXExtension != null;
			return result;
		}

		/// <summary>
		/// Uses the wrapped extension's OID unless there is no wrapped extension or its OID is null
		/// or empty; in those cases it falls back to the base OID.
		/// </summary>
		protected internal override byte[] GetOID() 
		{
			byte[] result = SBUtils.__Global.EmptyArray();
			if (FPKIXExtension != null) {
				result = FPKIXExtension.OID;
			}
			byte[] local = result;
			int len=((local != null) ? ((System.Array)local).Length : 0);
			if (len == 0) {
				result = base.GetOID();
			}
			return result;
		}

		/// <summary>
		/// Sets both the base OID and the wrapped extension's OID so the two agree.
		/// </summary>
		protected internal override void SetOID(byte[] Value) 
		{
			base.SetOID(Value);
			if (FPKIXExtension != null) {
				FPKIXExtension.OID = Value;
			}
		}

		/// <summary>
		/// With a wrapped extension the bytes go only to it and the base value stays unchanged.
		/// GetValue reads from the same place, so the two stay consistent.
		/// </summary>
		protected internal override void SetValue(byte[] Value) 
		{
			if (FPKIXExtension != null) {
				FPKIXExtension.Value = Value;
			} 
			else 
			{
				base.SetValue(Value);
			}
		}

		protected internal override byte[] GetValue() 
		{
			byte[] result;
			if (FPKIXExtension != null) {
				result = FPKIXExtension.Value;
			} 
			else 
			{
				result = base.GetValue();
			}
			return result;
		}
    
		/// <summary>
		/// Critical starts false, matching the X.509 Extension syntax where critical defaults to
		/// FALSE. Subclass constructors may set it afterwards.
		/// </summary>
		public TElACExtension() 
		{
			TElACExtension thisObj = this;
			thisObj.Critical = false;
		}

		public override void Destroy() 
		{
			if (FPKIXExtension != null) {
				object Obj = FPKIXExtension;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FPKIXExtension = (TElCustomExtension)Obj;
			}
			base.Destroy();
		}

		/// <summary>
		/// Expects SEQUENCE { OID, [BOOLEAN], OCTET STRING }. The BOOLEAN is read only when there
		/// are exactly three children. With two children, or four or more, the second child must be
		/// the OCTET STRING and any later children are not read.
		/// </summary>
		public virtual void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			TElACExtension thisObj = this;
			if ((!Tag.CheckType(0x30, true))||(Tag.Count < 2)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			TElASN1SimpleTag Child;
			int Ptr = 0;
			Child = (TElASN1SimpleTag)Tag.GetField(Ptr);
			unchecked{Ptr++;}
			if (Child.TagId != 0x06)
			{ 
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			byte[] OID = Child.Content;
			if (Tag.Count == 3) 
			{
				Child = (TElASN1SimpleTag)Tag.GetField(Ptr);
				unchecked{Ptr++;}
				if (Child.TagId != 0x01)
				{
					throw new EElAttrCertificateError("Wrong attribute certificate format",
						37377, 0);
				}
				thisObj.Critical = SBASN1Tree.__Global.ASN1ReadBoolean(Child);
			}
			Child = (TElASN1SimpleTag)Tag.GetField(Ptr);
			unchecked{Ptr++;}
			if (Child.TagId != 0x04)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			thisObj.Value = Child.Content;
			thisObj.OID = OID;
		}

		/// <summary>
		/// A wrapped extension encodes itself; other extensions use the base encoding.
		/// </summary>
		public override void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			if (FPKIXExtension != null) 
				FPKIXExtension.SaveToTag(Tag);
			else
				base.SaveToTag(Tag);
		}

		/// <summary>
		/// Same checks as the start of LoadFromTag, returning the OID content so CreateInstance can
		/// choose the subclass first.
		/// </summary>
		public static byte[] ExtractOID(TElASN1ConstrainedTag Tag) 
		{
			if ((!Tag.CheckType(0x30, true))||(Tag.Count < 2)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			TElASN1SimpleTag Child;
			Child = (TElASN1SimpleTag)Tag.GetField(0);
			if (Child.TagId != 0x06)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			byte[] result = Child.Content;
			return result;
		}

		/// <summary>
		/// Any OID not listed throws code 37377 rather than returning a generic extension.
		/// </summary>
		public static TElACExtension CreateInstance(byte[] OID) 
		{
			TElACExtension result;
			if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_AUDIT_IDENTITY))
			{
				result = new TElACAuditIdentityExtension();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_TARGET_INFORMATION))
			{
				result = new TElACTargetInformationExtension();
			}
			else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER))
			{
				result = new TElACAuthorityKeyIdentifierExtension();
			}
			else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS))
			{
				result = new TElACAuthorityInformationAccessExtension();
			}
			else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS))
			{
				result = new TElACCRLDistributionPointsExtension();
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_AC_NO_REV_AVAIL))
			{
				result = new TElNoRevocationExtension();
			}
			else
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			return result;
		}

		public TElCustomExtension PKIXExtension
		{ 
			get { return FPKIXExtension; } 
		}

		public bool IsPKIXExtension
		{
			get
			{
				TElACExtension thisObj = this;
				bool result = thisObj.GetIsPKIXExtension();
				return result;
			}
		}
	}


    /// <summary>
    /// Class TElACAuditIdentityExtension decodes and stores AC extension with audit identity 
    /// </summary>
    public class TElACAuditIdentityExtension : TElACExtension
    {
        /// <summary>
        /// Sets the fields directly after the base constructor has set Critical to false, so this
        /// extension starts out critical.
        /// </summary>
        public TElACAuditIdentityExtension() 
		{
            FCritical = true;
            FOID = __Global.SB_OID_AC_AUDIT_IDENTITY;
		}

		public override void Destroy() 
		{
			base.Destroy();
		}
    }

    /// <summary>
    /// Class TElACTargetInformationExtension decodes and stores AC extension with
    /// list of allowed targets
    /// </summary>
    public class TElACTargetInformationExtension : TElACExtension
    {
        /// <summary>
        /// Parsed form of the value. It is kept in step with the raw bytes in FValue through
        /// FTargets.FModified.
        /// </summary>
        protected internal TElACTargets FTargets;

        protected internal override byte[] GetValue() 
		{
			byte[] local = FValue;
			int len=((local != null) ? ((System.Array)local).Length : 0);
			byte[] result = null;
			// Raw bytes that were stored earlier take priority until a target is added or removed.
			// The encoding is rebuilt from FTargets otherwise, for example for an extension built
			// in code.
			if (len > 0 && !FTargets.FModified) 
			{
				result = SBUtils.__Global.CloneArray(FValue);
			} 
			else 
			{
				// Built from FTargets.SaveToTag, so with no targets this is an empty SEQUENCE.
				// Sizing and writing use the same two-call pattern as TElACAttribute.LoadFromTag.
				TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
				try 
				{
					FTargets.SaveToTag(Tag);
					int Size = 0;
					Tag.SaveToBuffer(ref result, ref Size);
					SBUtils.__Global.SetLength(ref result, Size);
					Tag.SaveToBuffer(ref result, ref Size);
					SBUtils.__Global.SetLength(ref result, Size);
				} 
				finally 
				{
					object TagObj = Tag;
					SBUtils.__Global.FreeAndNil(ref TagObj);
					Tag = (TElASN1ConstrainedTag)TagObj;
				}
			}
			return result;
		}

        /// <summary>
        /// The value must decode to exactly one top-level element, which is loaded as the target
        /// list. Any other shape goes to RaiseInvalidExtensionError. Targets are appended to
        /// FTargets without clearing it.
        /// </summary>
        protected internal override void SetValue(byte[] Value) 
		{
            TElACTargetInformationExtension thisObj = this;
			// The raw bytes are stored first, so GetValue returns them unchanged even after
			// FTargets has been filled from them, until a target is added or removed.
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try 
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count != 1) {
						thisObj.RaiseInvalidExtensionError();
					}
					TElASN1ConstrainedTag PKIXTag = (TElASN1ConstrainedTag)Tag.GetField(0);
					FTargets.LoadFromTag(PKIXTag);
					// Reset because earlier AddTarget or RemoveTarget calls would otherwise keep
					// GetValue rebuilding and ignoring the bytes just stored.
					FTargets.FModified = false;
				} else { 
					thisObj.RaiseInvalidExtensionError();
				}
			} 
			finally 
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil(ref TagObj);
				Tag = (TElASN1ConstrainedTag)TagObj;
			}
		}

        public TElACTargetInformationExtension() 
		{
			// Critical and OID are set on the fields directly, replacing the false that the base
			// constructor set.
			FTargets = new TElACTargets();
            FCritical = true;
            FOID = __Global.SB_OID_AC_TARGET_INFORMATION;
		}

		public override void Destroy() 
		{
			object Obj = FTargets;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FTargets = (TElACTargets)Obj;
			base.Destroy();
		}

		public TElACTargets Targets
		{ 
			get { return FTargets; } 
		}
    }

    /// <summary>
    /// Class TElACAuthorityKeyIdentifierExtension decodes and stores AC extension with
    /// information about the authority key
    /// </summary>
    public class TElACAuthorityKeyIdentifierExtension : TElACExtension
    {
        /// <summary>
        /// The wrapped PKIX extension supplies OID, value and encoding, and the base Destroy frees
        /// it.
        /// </summary>
        public TElACAuthorityKeyIdentifierExtension() 
		{
			FPKIXExtension = new TElAuthorityKeyIdentifierExtension();
		}

		public override void Destroy() 
		{
			base.Destroy();
		}
    }

    /// <summary>
    /// Class TElACAuthorityInformationAccessExtension decodes and stores AC extension with
    /// information about the autority location 
    /// </summary>
    public class TElACAuthorityInformationAccessExtension : TElACExtension
    {
        /// <summary>
        /// As with the authority key identifier, the wrapped PKIX extension handles OID, value and
        /// encoding.
        /// </summary>
        public TElACAuthorityInformationAccessExtension() 
		{
			FPKIXExtension = new TElAuthorityInformationAccessExtension();
		}

		public override void Destroy() 
		{
			base.Destroy();
		}
    }

    /// <summary>
    /// Provides access to decoded CRLDistributionPoints extension
    /// </summary>
    public class TElACCRLDistributionPointsExtension : TElACExtension
    {
        /// <summary>
        /// The wrapped PKIX extension handles OID, value and encoding; the base Destroy frees it.
        /// </summary>
        public TElACCRLDistributionPointsExtension() 
		{
			FPKIXExtension = new TElCRLDistributionPointsExtension();
		}

		public override void Destroy() 
		{
			base.Destroy();
		}
    }

    /// <summary>
    /// Provides access to decoded NoRequocationExtension
    /// </summary>
    public class TElNoRevocationExtension : TElACExtension
    {
        /// <summary>
        /// Always returns a freshly encoded NULL (tag 0x05, empty content), whatever bytes were
        /// stored. SetValue is not overridden, so stored bytes reach the base but are never read
        /// back here.
        /// </summary>
        protected internal override byte[] GetValue() 
		{
			TElASN1SimpleTag Tag = TElASN1SimpleTag.CreateInstance();
			int Size;
			byte[] result = null;
			try 
			{
				Tag.TagId = 0x05;
				Tag.Content = SBUtils.__Global.EmptyArray();
				Size = 0;
				Tag.SaveToBuffer(ref result, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				Tag.SaveToBuffer(ref result, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
			} 
			finally 
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil(ref TagObj);
				Tag = (TElASN1SimpleTag)TagObj;
			}
			return result;
		}

        /// <summary>
        /// Non-critical, set on the field after the base constructor.
        /// </summary>
        public TElNoRevocationExtension() 
		{
			FCritical = false;
            FOID = __Global.SB_OID_AC_NO_REV_AVAIL;
		}

		public override void Destroy() 
		{
			base.Destroy();
		}
    }

    /// <summary>
    /// Class TElACProxyInfo decodes and stores AC extension with proxy restrictions
    /// </summary>
    public class TElACProxyInfo : TSBDisposableBase
    {
        /// <summary>
        /// Holds the TElACTargets objects this list owns.
        /// </summary>
        protected internal System.Collections.ArrayList FTargets;

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        protected internal TElACTargets GetTarget(int Index)
        {
            TElACTargets result;
            if ((Index >= 0) && (Index < FTargets.Count))
            {
                result = FTargets[Index] as TElACTargets;
            }
            else
            {
                result = null;
            }
            return result;
        }

        protected internal int GetTargetsCount()
        {
            int result = FTargets.Count;
            return result;
        }

		public TElACProxyInfo() 
		{
			FTargets = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Frees every TElACTargets still listed, then the list.
		/// </summary>
		public override void Destroy() 
		{
			for(int i = 0;i < FTargets.Count;i++)
                (FTargets[i] as TElACTargets).Free();
			object Obj = FTargets;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FTargets = (System.Collections.ArrayList)Obj;
			base.Destroy();
		}

		/// <summary>
		/// Expects a SEQUENCE whose children each load as a TElACTargets. A failing one is freed
		/// and the exception rethrown, while those loaded before it stay in the list. The list is
		/// not cleared first.
		/// </summary>
		public void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			if (!Tag.CheckType(0x30, true)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			for (int i = 0; i < Tag.Count; i++)
            {
				TElACTargets Targets = new TElACTargets();
				try 
				{
					Targets.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(i));
					FTargets.Add(Targets);
				} 
				catch (Exception)
				{
					object TargetsObj = Targets;
					SBUtils.__Global.FreeAndNil(ref TargetsObj);
					throw;
				}
			} 
		}

		/// <summary>
		/// Writes one constructed child per TElACTargets, each saved as its own SEQUENCE.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			Tag.TagId = 0x30;
			for (int i = 0; i < FTargets.Count; i++)
            {
				TElASN1ConstrainedTag TargetsTag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				(FTargets[i] as TElACTargets).SaveToTag(TargetsTag);
			}
		}

		/// <summary>
		/// The list takes ownership of the object. No modified flag is kept here.
		/// </summary>
		public int AddTargets(TElACTargets Value) 
		{
			int result;
			result = FTargets.Add(Value);
			return result;
		}

		/// <summary>
		/// Ignores out-of-range indexes and does not free the removed object.
		/// </summary>
		public void RemoveTargets(int Index) 
		{
			if ((Index >= 0) && (Index < FTargets.Count))
			{
				FTargets.RemoveAt(Index);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Targets")]
		public TElACTargets this[int Index]
		{
			get
			{
				TElACProxyInfo thisObj = this;
				TElACTargets result = thisObj.GetTarget(Index);
				return result;
			}
		}

		public int TargetsCount
		{
			get
			{
				TElACProxyInfo thisObj = this;
				int result = thisObj.GetTargetsCount();
				return result;
			}
		}
    }


    /// <summary>
    /// Class TElACAttrSpec decodes and stores AC extension with the list of
    /// supported attributes
    /// </summary>
    public class TElACAttrSpec : TSBDisposableBase
    {
        /// <summary>
        /// Content bytes of each OID, without tag headers.
        /// </summary>
        protected internal TElByteArrayList FOIDs;

        public TElACAttrSpec() 
		{
			FOIDs = new TElByteArrayList();
		}

		public override void Destroy() 
		{
			object Obj = FOIDs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FOIDs = (TElByteArrayList)Obj;
			base.Destroy();
		}

		/// <summary>
		/// Only checks that the tag is constructed; neither its tag ID nor the children's types are
		/// checked. Each child is cast to a simple tag and its content appended without clearing
		/// the list. SaveToTag writes every entry back as an OID (0x06) inside a SEQUENCE.
		/// </summary>
		public void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			if (!Tag.IsConstrained) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			TElASN1SimpleTag Child;
			for (int i = 0; i < Tag.Count; i++)
			{
				Child = (TElASN1SimpleTag)Tag.GetField(i);
				FOIDs.Add(Child.Content);
			} 
		}

		public void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			Tag.TagId = 0x30;

			for (int i = 0; i < FOIDs.Count; i++) 
			{
				TElASN1SimpleTag Child = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				Child.TagId = 0x06;
				Child.Content = FOIDs[i];
			} 
		}

		public TElByteArrayList OIDs
		{ 
			get { return FOIDs; }
		}
    }

    /// <summary>
    /// Class TElACClearAttrs decodes and stores one element of the syntax
    /// used for authorization in clear text
    /// </summary>
    public class TElACClearAttrs : TSBDisposableBase
    {
        /// <summary>
        /// Created in the constructor and owned by this object. ACIssuer returns this instance
        /// itself.
        /// </summary>
        protected internal TElGeneralName FACIssuer;
        /// <summary>
        /// Content bytes of the INTEGER serial, without header.
        /// </summary>
        protected internal byte[] FACSerial;
        /// <summary>
        /// Holds the TElACAttribute objects this list owns.
        /// </summary>
        protected internal System.Collections.ArrayList FAttrs;

        protected internal TElACAttribute GetAttribute(int Index)
        {
            TElACAttribute result;
            if ((Index >= 0) && (Index < FAttrs.Count))
            {
                result = FAttrs[Index] as TElACAttribute;
            }
            else
            {
                result = null;
            }
            return result;
        }

        protected internal int GetAttributeCount()
        {
            int result = FAttrs.Count;
            return result;
        }
        
		public TElACClearAttrs() 
		{
			FAttrs = new System.Collections.ArrayList();
			FACIssuer = new TElGeneralName();
			FACSerial = SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// Frees each listed attribute, the list and then the issuer.
		/// </summary>
		public override void Destroy() 
		{
			for (int i = 0; i < FAttrs.Count; i++)
            {
				(FAttrs[i] as TElACAttribute).Free();
			}
			object Obj = FAttrs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttrs = (System.Collections.ArrayList)Obj;
			Obj = FACIssuer;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FACIssuer = (TElGeneralName)Obj;
			base.Destroy();
		}

		/// <summary>
		/// Expects SEQUENCE { GeneralName, INTEGER serial, SEQUENCE OF attribute } with exactly
		/// three children.
		/// </summary>
		public void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			if ((!Tag.CheckType(0x30, true)) || (Tag.Count != 3))
            {
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			TElASN1ConstrainedTag Child;
			Child = (TElASN1ConstrainedTag)Tag.GetField(0);
			FACIssuer.LoadFromTag(Child);
			TElASN1SimpleTag Child1;
			Child1 = (TElASN1SimpleTag)Tag.GetField(1);
			if (!Child1.CheckType(0x02, false))
			{ 
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			FACSerial = Child1.Content;
			Child = (TElASN1ConstrainedTag)Tag.GetField(2);
			if (!Child.CheckType(0x30, true)) 
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format",
					37377, 0);
			}
			TElASN1ConstrainedTag AttrTag;
			TElACAttribute Attr;
			for (int i = 0; i < Child.Count; i++)
            {
				AttrTag = (TElASN1ConstrainedTag)Child.GetField(i);
				// Always a plain TElACAttribute rather than a class chosen by CreateInstance, so
				// values stay as raw encoded bytes. A failing attribute is freed and rethrown;
				// earlier ones stay listed.
				Attr = new TElACAttribute();
				try 
				{
					Attr.LoadFromTag(AttrTag);
					FAttrs.Add(Attr);
				} 
				catch (Exception)
				{
					object AttrObj = Attr;
					SBUtils.__Global.FreeAndNil(ref AttrObj);
					throw;
				}
			}  
		}

		/// <summary>
		/// Writes the issuer and serial, then the attribute SEQUENCE only when at least one
		/// attribute is held. An empty list therefore yields just two children.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			Tag.TagId = 0x30;

			TElASN1ConstrainedTag Child;
			TElASN1SimpleTag Child1;
			Child1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			FACIssuer.SaveToTag(Child1);
			Child1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			Child1.TagId = 0x02;
			Child1.Content = FACSerial;
			if (FAttrs.Count > 0)
			{
				Child = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				Child.TagId = 0x30;
				for (int i = 0; i < FAttrs.Count; i++) 
				{
					TElASN1ConstrainedTag AttrTag = (TElASN1ConstrainedTag)Child.GetField(Child.AddField(true));
					(FAttrs[i] as TElACAttribute).SaveToTag(AttrTag);
				} 
			}
		}

		/// <summary>
		/// The list takes ownership, and Destroy frees the attribute.
		/// </summary>
		public int AddAttributes(TElACAttribute Value) 
		{
			int result;
			result = FAttrs.Add(Value);
			return result;
		}

		/// <summary>
		/// Ignores out-of-range indexes and does not free the removed attribute.
		/// </summary>
		public void RemoveAttribute(int Index) 
		{
			if ((Index >= 0) && (Index < FAttrs.Count))
			{
				FAttrs.RemoveAt(Index);
			}
		}

		public TElGeneralName ACIssuer
		{ 
			get { return FACIssuer; }
		}

		/// <summary>
		/// The setter stores the raw INTEGER content without checking it.
		/// </summary>
		public byte[] ACSerial 
		{ 
			get { return FACSerial; } 
			set { FACSerial = value; } 
		}

		/// <summary>
		/// Returns null for an out-of-range index.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Attributes")]
		public TElACAttribute this[int Index]
		{
			get
			{
				TElACClearAttrs thisObj = this;
				TElACAttribute result = thisObj.GetAttribute(Index);
				return result;
			}
		}

		public int AttributeCount
		{
			get
			{
				TElACClearAttrs thisObj = this;
				int result = thisObj.GetAttributeCount();
				return result;
			}
		}
    }
}
