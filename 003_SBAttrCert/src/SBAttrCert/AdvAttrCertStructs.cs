/*
 * Models parts of an attribute certificate (target certificate references, targets,
 * service-auth-info, IETF-syntax, role and clearance attributes, validity period, issuer) and
 * converts each between its object form and an ASN.1 tag tree through paired LoadFromTag and
 * SaveToTag methods. The attribute classes build on TElACAttribute, whose FValues holds one
 * encoded byte array per value. List-based attributes keep a typed list whose entries sit at the
 * same indexes as FValues: Add encodes into both, Remove deletes from both, and LoadFromTag
 * decodes every value after the base has read them. Each class frees the objects it holds in
 * Destroy.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBASN1Tree;

namespace SBAttrCert
{
	//--------------------------------------------------------------------------
	// TElACTargetCert class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACTargetCert : TSBDisposableBase
	{
	/// <summary>
	/// Created in the constructor and written into by LoadFromTag without a null check, so it stays
	/// non-null until Destroy.
	/// </summary>
	protected internal
		TElACIssuerSerial FTargetCertificate;

	/// <summary>
	/// Optional: null until a field parses as a general name or the setter assigns one; SaveToTag
	/// writes it only when non-null.
	/// </summary>
	protected internal
		SBX509Ext.TElGeneralName FTargetName;

	/// <summary>
	/// Optional: filled only when a field after the first fails to parse as a general name.
	/// </summary>
	protected internal
		TElACObjectDigestInfo FCertDigestInfo;


	/// <summary>
	/// Only the target certificate is created; the two optional parts stay null so SaveToTag can
	/// leave them out.
	/// </summary>
	public
		// Constructors/destructors

		TElACTargetCert() : base()
		{
			FTargetCertificate = new TElACIssuerSerial();
		}

	    /// <summary>
	    /// Whatever the setters assigned is freed here too, so objects handed to TargetName or
	    /// CertDigestInfo become owned by this instance.
	    /// </summary>
	    public override void  Destroy()
		{
		    object Obj = FTargetCertificate;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FTargetCertificate = null;
		    Obj = FTargetName;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FTargetName = null;
		    Obj = FCertDigestInfo;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FCertDigestInfo = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// Reads a SEQUENCE of one to three elements: the first is always the issuer serial, and
	    /// each later one is tried as a general name and, if that fails, as a digest info. For
	    /// example, with three elements where the second parses as a name and the third does not,
	    /// FTargetName gets the second and FCertDigestInfo the third.
	    /// </summary>
	    public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			// check formal correctness of tags sequence
			if( !Tag.CheckType( 48, true ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			// Zero elements leave no target certificate; four or more have no slot. Both are
			// rejected.
			if( ( Tag.Count == 0 ) || ( Tag.Count > 3 ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			// get targetCertificate
			TElASN1ConstrainedTag Field = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
			FTargetCertificate.LoadFromTag(Field);

			object Obj;
			SBX509Ext.TElGeneralName Name;
			// Holds whether the current field parsed as a general name; it picks which field
			// receives the result after the finally block.
			bool res = false;
			// Covers indexes 1 to Count-1; with a single element the loop body never runs.
			for (int i = 1, stop_ = Tag.Count - 1; i <= stop_; i++)
			{
				Field = TElASN1CustomTag.op_Implicit(Tag.GetField(i));
				Name = new SBX509Ext.TElGeneralName();
				try
				{
					res = Name.LoadFromTag(Field);
				}
				finally
				{
					// The half-loaded name is dropped on failure; only a loaded name replaces
					// FTargetName, so a digest info after the name keeps it.
					if (!res)
					{
						Obj = Name;
						SBUtils.__Global.FreeAndNil(ref Obj);
						Name = null;
					}
				}
				if(res)
					FTargetName = Name;
				else
				{
					// A new digest info replaces any earlier one; on a parse error it is freed and
					// nulled before rethrowing, so the field is never left half-loaded.
					FCertDigestInfo = new TElACObjectDigestInfo();
					try
					{
						FCertDigestInfo.LoadFromTag(Field);
					}
					catch (System.Exception)
					{
						Obj = FCertDigestInfo;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FCertDigestInfo = null;
						throw;
					}
				}
			}
		}

	    /// <summary>
	    /// Writes fields in the order LoadFromTag expects: certificate, then name, then digest
	    /// info, skipping the optional ones that are null.
	    /// </summary>
	    public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
		    TElASN1ConstrainedTag Field;
		    TElASN1SimpleTag Field2;

			// 48 is the ASN.1 universal SEQUENCE tag.
			Tag.TagId = 48;

			// Save targetCertificate
			Field = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
			FTargetCertificate.SaveToTag(Field);

			if(FTargetName != null)
			{
				// The name goes into a non-constrained field because TElGeneralName.SaveToTag is
				// handed a TElASN1SimpleTag here.
				Field2 = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
				FTargetName.SaveToTag(Field2);
			}

			if(FCertDigestInfo != null)
			{
				Field = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				FCertDigestInfo.SaveToTag(Field);
			}
		}

		/// <summary>
		/// Read-only: the instance belongs to this object and is edited in place.
		/// </summary>
		public TElACIssuerSerial TargetCertificate
		{
			get { return FTargetCertificate;}
		}

		public SBX509Ext.TElGeneralName TargetName
		{
			get { return FTargetName;}
			set {FTargetName = value;}
		}

		public TElACObjectDigestInfo CertDigestInfo
		{
			get { return FCertDigestInfo; }
			set { FCertDigestInfo = value; }
		}
	}
	//TElACTargetCert

	//--------------------------------------------------------------------------
	// TElACTarget class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACTarget : TSBDisposableBase
	{
	/// <summary>
	/// The three fields are alternatives; SaveToTag writes only one of them.
	/// </summary>
	protected internal
		SBX509Ext.TElGeneralName FTargetName;

	protected internal
		SBX509Ext.TElGeneralName FTargetGroup;

	protected internal
		TElACTargetCert FTargetCert;


	public
		// Constructors/Destructors

		TElACTarget() : base()
		{
			// All start null so that SaveToTag can tell which alternative has been set.
			FTargetName = null;
			FTargetGroup = null;
			FTargetCert = null;
		}

	    public override void  Destroy()
		{
		    object Obj = FTargetName;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FTargetName = null;
		    Obj = FTargetGroup;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FTargetGroup = null;
		    Obj = FTargetCert;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FTargetCert = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// Chooses the alternative from the context-specific tag number: 160 ([0]) is targetName,
	    /// 161 ([1]) targetGroup and 162 ([2]) targetCert. Any other tag is an error. Fields for
	    /// the other alternatives are left as they were.
	    /// </summary>
	    public void  LoadFromTag(TElASN1CustomTag Tag)
		{
			object Obj;
			switch (Tag.TagId)
			{
			case 160:
				//targetName
				FTargetName = new SBX509Ext.TElGeneralName();
				// On a parse error the new object is freed and the field nulled before rethrowing,
				// so a failed load leaves no partial object; the other two cases follow the same
				// pattern.
				try
				{
					FTargetName.LoadFromTag(TElASN1CustomTag.op_Implicit(Tag));
				}
				catch (System.Exception)
				{
					Obj = FTargetName;
					SBUtils.__Global.FreeAndNil(ref Obj);
					FTargetName = null;
					throw;
				}
				break;

			case 161:
				//targetGroup
				FTargetGroup = new SBX509Ext.TElGeneralName();
				try
				{
					FTargetGroup.LoadFromTag(TElASN1CustomTag.op_Implicit(Tag));
				}
				catch (System.Exception)
				{
					Obj = FTargetGroup;
					SBUtils.__Global.FreeAndNil(ref Obj);
					FTargetGroup = null;
					throw;
				}
				break;

			case 162:
				//targetCert
				FTargetCert = new TElACTargetCert();
				try
				{
					FTargetCert.LoadFromTag(TElASN1CustomTag.op_Implicit(Tag));
				}
				catch (System.Exception)
				{
					Obj = FTargetCert;
					SBUtils.__Global.FreeAndNil(ref Obj);
					FTargetCert = null;
					throw;
				}
				break;

			default:
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
		}

		/// <summary>
		/// Precedence is name, then group, then certificate. If both name and group are set, only
		/// the name is written, as tag 160. If all three are null, the mandatory-field error is
		/// thrown.
		/// </summary>
		public void  SaveToTag(TElASN1SimpleTag Tag)
		{
		    byte[] V = null;
		    int L = 0;
		    TElASN1ConstrainedTag CTag;

			if(FTargetName != null)
			{
				// The tag number marks the chosen alternative before the name writes its contents
				// into the same tag.
				Tag.TagId = 160;
				FTargetName.SaveToTag(Tag);
			}
			else if(FTargetGroup != null)
			{
				Tag.TagId = 161;
				FTargetGroup.SaveToTag(Tag);
			}
			else if(FTargetCert != null)
			{
				// The certificate is built in a temporary constrained tag, retagged as 162,
				// serialized to bytes and placed as the raw content of the simple tag.
				CTag = TElASN1ConstrainedTag.CreateInstance();
				try
				{
					FTargetCert.SaveToTag(CTag);
					CTag.TagId = 162;
					// The first call runs with an empty buffer so that L receives the size to
					// allocate. The second fills the buffer, and the final SetLength cuts it to
					// the length actually written.
					CTag.SaveToBuffer( ref V, ref L );
					SBUtils.__Global.SetLength( ref  V, L );
					CTag.SaveToBuffer( ref V, ref L );
					SBUtils.__Global.SetLength( ref V, L );
			
					// The bytes already carry their own tag and length header, so writing another
					// header would wrap the encoding twice.
					Tag.WriteHeader = false;
					Tag.Content = V;
				}
				finally
				{
					// The temporary tag is freed whether or not serialization succeeded.
					object Obj = CTag;
					SBUtils.__Global.FreeAndNil(ref Obj);
					CTag = null;
				}
			}
			else
			{
				throw new EElAttrCertificateError("Mandatory certificate field is missing", 37378, 0);
			}
		}

		public SBX509Ext.TElGeneralName TargetName
		{
			get { return FTargetName;}
			set { FTargetName = value; }
		}

		public SBX509Ext.TElGeneralName TargetGroup
		{
			get { return FTargetGroup;}
			set { FTargetGroup = value; }
		}

		public TElACTargetCert TargetCert
		{
			get { return FTargetCert;}
			set { FTargetCert = value; }
		}
	}
	//TElACTarget

	//--------------------------------------------------------------------------
	//TElACSvceAuthInfoBasedAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACSvceAuthInfoBasedAttribute : TElACAttribute
	{
	/// <summary>
	/// Decoded auth infos; entry i corresponds to the encoded bytes in FValues[i] when filled
	/// through LoadFromTag or AddAuthInfo.
	/// </summary>
	protected internal
		ArrayList FAuthInfos;

	/// <summary>
	/// Out-of-range indexes, such as -1 or AuthInfoCount, return null instead of throwing.
	/// </summary>
	protected internal
		// Properties handlers
		TElACSvceAuthInfo GetAuthInfo(int Index)
		{
		    TElACSvceAuthInfo result;
			if (Index >= 0 && Index < FAuthInfos.Count)
				result = (FAuthInfos[Index] as TElACSvceAuthInfo);
			else
				result = null;
		    return result;
		}

	protected internal
		int GetAuthInfoCount()
		{
		    int result = FAuthInfos.Count;
		    return result;
		}

	public
		// Constructors/Destructors

		TElACSvceAuthInfoBasedAttribute() : base()
		{
			FAuthInfos = new ArrayList();
		}

	    /// <summary>
	    /// Every listed entry is freed, including objects passed to AddAuthInfo, so adding hands
	    /// ownership to the attribute.
	    /// </summary>
	    public override void  Destroy()
		{
		    for (int i = 0, stop_ = FAuthInfos.Count - 1; i <= stop_; i++)
		    {
		        (FAuthInfos[i] as TElACSvceAuthInfo).Free();
		    }
		    object Obj = FAuthInfos;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FAuthInfos = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// The base reads the raw values into FValues first; each one is then parsed as a tag tree,
	    /// and its first field is decoded into a new auth info appended to FAuthInfos.
	    /// </summary>
	    public override void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			base.LoadFromTag(Tag);

			TElACSvceAuthInfo AuthInfo;
			TElASN1ConstrainedTag ConstrTag, Field;
			byte[] V;
			object Obj;

			//reads AuthInfos
			for (int i = 0, stop_ = FValues.Count - 1; i <= stop_; i++)
			{
				
				ConstrTag = TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    V = FValues[i];
                    // A null value is treated as length 0, and a buffer that yields no tags is
                    // rejected like one that fails to parse.
                    if (!ConstrTag.LoadFromBuffer(V, 0, (V != null ? V.Length : 0)) || (ConstrTag.Count == 0))
                    {
                        throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
                    }

                    // Only the first top-level tag of each value is used; anything after it in the
                    // same buffer is ignored.
                    Field = TElASN1CustomTag.op_Implicit(ConstrTag.GetField(0));
                    AuthInfo = new TElACSvceAuthInfo();
                    // On a decode error the new object is freed before rethrowing, so FAuthInfos
                    // receives only fully loaded entries.
                    try
                    {
                        AuthInfo.LoadFromTag(Field);
                        FAuthInfos.Add(AuthInfo);
                    }
                    catch (System.Exception)
                    {
                        Obj = AuthInfo;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        AuthInfo = null;
                        throw;
                    }
                }
                finally
                {
                    Obj = ConstrTag;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    ConstrTag = null;
                }
			}
		}

	    /// <summary>
	    /// Nothing is re-encoded here: the base writes FValues, which AddAuthInfo filled at the
	    /// time each object was added.
	    /// </summary>
	    public override void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			base.SaveToTag(Tag);
		}

		/// <summary>
		/// The value is encoded and appended to FValues first, and the reference is appended to
		/// FAuthInfos only afterwards. An encoding error therefore leaves both lists unchanged.
		/// Returns the new index in FAuthInfos.
		/// </summary>
		public int AddAuthInfo(TElACSvceAuthInfo Value)
		{
		    TElASN1ConstrainedTag CTag;
		    int i;
		    byte[] V = null;

			//stores encoded authInfo to the Values array
			CTag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                Value.SaveToTag(CTag);
                i = 0;
                // Same two-pass sizing as elsewhere in this file: the first call reports the
                // length in i, SetLength allocates, and the second call fills the buffer.
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                FValues.Add(V);
            }
            finally
            {
                object Obj = CTag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                CTag = null;
            }
			//saves a reference to authInfo in the AuthInfos array
			int result = FAuthInfos.Add(Value);
		    return result;
		}

		/// <summary>
		/// Deletes the same index from both lists to keep them aligned. Out-of-range indexes are
		/// ignored, and the removed object is not freed here.
		/// </summary>
		public void  RemoveAuthInfo(int Index)
		{
			if (Index >= 0 && Index < FAuthInfos.Count)
			{
				FAuthInfos.RemoveAt(Index);
				FValues.Delete(Index);
			}
		}

		/// <summary>
		/// The read-only indexer is exposed under the name AuthInfos and returns null for bad
		/// indexes through GetAuthInfo.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("AuthInfos")]
		public TElACSvceAuthInfo this[int Index] { get { return GetAuthInfo(Index); } }
		public int AuthInfoCount { get { return GetAuthInfoCount(); } }
	}
	//TElACSvceAuthInfoBasedAttribute

	//--------------------------------------------------------------------------
	// TElACAuthenticationInfoAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACAuthenticationInfoAttribute : TElACSvceAuthInfoBasedAttribute
	{
	public
		// Constructors/Destructors

		TElACAuthenticationInfoAttribute()
			: base()
		{
			// Only the attribute type OID differs from the base; loading and saving are inherited.
			FType = __Global.SB_OID_AC_AUTHENTICATION_INFO;
		}
	}

	//--------------------------------------------------------------------------
	// TElACAccessIndentityAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACAccessIndentityAttribute : TElACSvceAuthInfoBasedAttribute
	{
	public	
		// Constructors/Destructors
		TElACAccessIndentityAttribute()
			: base()
		{
			// Same inherited behaviour as the base, with the access identity OID as the type.
			FType = __Global.SB_OID_AC_ACCESS_IDENTITY;
		}
	}
	//TElACAccessIndentityAttribute

	//--------------------------------------------------------------------------
	//TElACIetfAttrSyntaxBasedAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACIetfAttrSyntaxBasedAttribute : TElACAttribute
	{
	/// <summary>
	/// The single decoded value, created in the constructor and owned by this attribute; loading
	/// writes into it in place.
	/// </summary>
	protected internal
		TElACIetfAttrSyntax FValue;


	public
		TElACIetfAttrSyntaxBasedAttribute() : base()
		{
			FValue = new TElACIetfAttrSyntax();
		}

	    public override void  Destroy()
		{
		    object Obj = FValue;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FValue = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// The syntax allows one value, so more than one raw value is rejected before decoding.
	    /// </summary>
	    public override void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			base.LoadFromTag(Tag);

			// must be only one value
			if (FValues.Count > 1)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			TElASN1ConstrainedTag ConstrTag, Field;
				
			ConstrTag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                byte[] V = FValues[0];
                if (!ConstrTag.LoadFromBuffer(V, 0, (V != null ? V.Length : 0)) || (ConstrTag.Count == 0))
                {
                    throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
                }

                Field = TElASN1CustomTag.op_Implicit(ConstrTag.GetField(0));
                // The first tag of the value is decoded into the existing FValue object rather
                // than a new one.
                FValue.LoadFromTag(Field);
            }
            finally
            {
                object Obj = ConstrTag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                ConstrTag = null;
            }
		}

	    /// <summary>
	    /// Unlike the list-based attributes, this re-encodes the value at save time, so edits made
	    /// through Value after loading are written out.
	    /// </summary>
	    public override void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			TElASN1ConstrainedTag CTag;
			byte[] V = null;

			CTag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // The value is encoded into FValues, replacing what a load left there (the syntax
                // holds one value), before the base writes the values.
                FValue.SaveToTag(CTag);
                int i = 0;
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                FValues.Clear();
                FValues.Add(V);
            }
            finally
            {
                object Obj = CTag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                CTag = null;
            }

			// Must run after FValues is refreshed; calling the base first would write the previous
			// encoding.
			base.SaveToTag(Tag);
		}

		/// <summary>
		/// Read-only reference; callers change the value by editing this object.
		/// </summary>
		public TElACIetfAttrSyntax Value { get { return FValue; } }
	}
	//TElACIetfAttrSyntaxBasedAttribute

	//--------------------------------------------------------------------------
	// TElACChargingIdentityAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACChargingIdentityAttribute : TElACIetfAttrSyntaxBasedAttribute
	{
	public
		// Constructors/Destructors

		TElACChargingIdentityAttribute()
			: base()
		{
			// Type OID only; the single-value syntax handling is inherited.
			FType = __Global.SB_OID_AC_CHARGING_IDENTITY;
		}
	}
	//TElACChargingIdentityAttribute

	//--------------------------------------------------------------------------
	// TElACGroupAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACGroupAttribute : TElACIetfAttrSyntaxBasedAttribute
	{
	public
		// Constructors/Destructors

		TElACGroupAttribute()
			: base()
		{
			// Type OID only; the single-value syntax handling is inherited.
			FType = __Global.SB_OID_AC_GROUP;
		}
	}
	//TElACGroupAttribute

	//--------------------------------------------------------------------------
	//TElACRoleAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACRoleAttribute : TElACAttribute
	{
	/// <summary>
	/// Decoded roles kept index-aligned with the encoded bytes in FValues.
	/// </summary>
	protected internal
		ArrayList FRoles;

	protected internal
		// Properties handlers
		TElACRoleSyntax GetRole(int Index)
		{
		    TElACRoleSyntax result;
			if (Index >= 0 && Index < FRoles.Count)
				result = (FRoles[Index] as TElACRoleSyntax);
			else
				result = null;
		    return result;
		}

	protected internal
		int GetRoleCount()
		{
		    int result = FRoles.Count;
		    return result;
		}

	public
		// Constructors/Destructors

		TElACRoleAttribute()
			: base()
		{
			FRoles = new ArrayList();
			// This attribute sets its own type OID in the constructor rather than leaving it to
			// subclasses.
			FType = __Global.SB_OID_AC_AT_ROLE;
		}

	    public override void  Destroy()
		{
		    for (int i = 0, stop_ = FRoles.Count - 1; i <= stop_; i++)
		    {
		        (FRoles[i] as TElACRoleSyntax).Free();
		    }
		    object Obj = FRoles;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FRoles = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// After the base reads FValues, each value is parsed and its first tag is decoded into a
	    /// role appended to FRoles; a role that fails to decode is freed before the error
	    /// propagates.
	    /// </summary>
	    public override void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			base.LoadFromTag(Tag);

			TElACRoleSyntax Role;
			TElASN1ConstrainedTag ConstrTag, Field;
			byte[] V;
			object Obj;

			//reads roles
			for (int i = 0, stop_ = FValues.Count - 1; i <= stop_; i++)
			{
				ConstrTag = TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    V = FValues[i];
                    if (!ConstrTag.LoadFromBuffer(V, 0, (V != null ? V.Length : 0)) || (ConstrTag.Count == 0))
                    {
                        throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
                    }

                    Field = TElASN1CustomTag.op_Implicit(ConstrTag.GetField(0));
                    Role = new TElACRoleSyntax();
                    try
                    {
                        Role.LoadFromTag(Field);
                        FRoles.Add(Role);
                    }
                    catch (System.Exception)
                    {
                        Obj = Role;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        Role = null;
                        throw;
                    }
                }
                finally
                {
                    Obj = ConstrTag;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    ConstrTag = null;
                }
			}
		}

	    /// <summary>
	    /// The base writes the encodings already stored by AddRole; roles are not re-encoded here.
	    /// </summary>
	    public override void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			base.SaveToTag(Tag);
		}

		/// <summary>
		/// Encodes into FValues before appending the reference to FRoles, so a failed encoding
		/// changes neither list; returns the index in FRoles.
		/// </summary>
		public int AddRole(TElACRoleSyntax Value)
		{
		    TElASN1ConstrainedTag CTag;
		    int i;
		    byte[] V = null;

			//stores encoded role to the Values array
			CTag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                Value.SaveToTag(CTag);
                i = 0;
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                FValues.Add(V);
            }
            finally
            {
                object Obj = CTag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                CTag = null;
            }
			//saves a reference to role in the Roles array
			int result = FRoles.Add(Value);
		    return result;
		}

		/// <summary>
		/// Removes from both lists at one index; out-of-range indexes do nothing and the role is
		/// not freed.
		/// </summary>
		public void  RemoveRole(int Index)
		{
			if (Index >= 0 && Index < FRoles.Count)
			{
				FRoles.RemoveAt(Index);
				FValues.Delete(Index);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Roles")]
		public TElACRoleSyntax this[int Index] { get { return GetRole(Index); } }
		public int RoleCount { get { return GetRoleCount(); } }
	}
	//TElACRoleAttribute

	//--------------------------------------------------------------------------
	// TElACClearanceAttribute class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACClearanceAttribute : TElACAttribute
	{
	/// <summary>
	/// Decoded clearances kept index-aligned with the encoded bytes in FValues.
	/// </summary>
	protected internal
		ArrayList FClearances;

	protected internal
		// Properties handlers
		TElACClearance GetClearance(int Index)
		{
		    TElACClearance result;
			if (Index >= 0 && Index < FClearances.Count)
				result = (FClearances[Index] as TElACClearance);
			else
				result = null;
		    return result;
		}

	protected internal
		int GetClearanceCount()
		{
		    int result = FClearances.Count;
		    return result;
		}

	public
		// Constructors/Destructors
		TElACClearanceAttribute() : base()
		{
			FClearances = new ArrayList();
			FType = __Global.SB_OID_AC_AT_CLEARANCE;
		}

	    /// <summary>
	    /// Frees each clearance, including those added by callers, then the list itself.
	    /// </summary>
	    public override void  Destroy()
		{
		    for (int i = 0, stop_ = FClearances.Count - 1; i <= stop_; i++)
		    {
		        (FClearances[i] as TElACClearance).Free();
		    }
		    object Obj = FClearances;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FClearances = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// Each raw value must parse to at least one tag; the first tag becomes a clearance, and a
	    /// failed one is freed before rethrowing.
	    /// </summary>
	    public override void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			base.LoadFromTag(Tag);

			TElACClearance Clearance;
			TElASN1ConstrainedTag ConstrTag, Field;
			byte[] V;
			object Obj;

			//reads clearances
			for (int i = 0, stop_ = FValues.Count - 1; i <= stop_; i++)
			{
				ConstrTag = TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    V = FValues[i];
                    if (!ConstrTag.LoadFromBuffer(V, 0, (V != null ? V.Length : 0)) || (ConstrTag.Count == 0))
                    {
                        throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
                    }

                    Field = TElASN1CustomTag.op_Implicit(ConstrTag.GetField(0));
                    Clearance = new TElACClearance();
                    try
                    {
                        Clearance.LoadFromTag(Field);
                        FClearances.Add(Clearance);
                    }
                    catch (System.Exception)
                    {
                        Obj = Clearance;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        Clearance = null;
                        throw;
                    }
                }
                finally
                {
                    Obj = ConstrTag;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    ConstrTag = null;
                }
			}
		}

	    public override void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			base.SaveToTag(Tag);
		}

		/// <summary>
		/// FValues receives the encoding before FClearances receives the reference, keeping both
		/// lists the same length even when encoding throws.
		/// </summary>
		public int AddClearance(TElACClearance Value)
		{
		    TElASN1ConstrainedTag CTag;
		    int i;
		    byte[] V = null;

			//stores encoded clearance to the Values array
			CTag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                Value.SaveToTag(CTag);
                i = 0;
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                CTag.SaveToBuffer(ref V, 0, ref i);
                SBUtils.__Global.SetLength(ref V, i);
                FValues.Add(V);
            }
            finally
            {
                object Obj = CTag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                CTag = null;
            }
			//saves a reference to clearance in the Clearances array
			int result = FClearances.Add(Value);
		    return result;
		}

		/// <summary>
		/// Out-of-range indexes are ignored; otherwise the entry is dropped from both lists without
		/// being freed.
		/// </summary>
		public void  RemoveClearance(int Index)
		{
			if (Index >= 0 && Index < FClearances.Count)
			{
				FClearances.RemoveAt(Index);
				FValues.Delete(Index);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Clearances")]
		public TElACClearance this[int Index] { get { return GetClearance(Index); } }
		public int ClearanceCount { get { return GetClearanceCount(); } }
	}
	//TElACClearanceAttribute class

	//--------------------------------------------------------------------------
	//TElACValidityPeriod class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACValidityPeriod : TSBDisposableBase
	{
	protected internal
		System.DateTime FNotBeforeTime;

	protected internal
		System.DateTime FNotAfterTime;


	public
		// Constructors/destructors
		TElACValidityPeriod() : base()
		{
			// Defaults to a ten-minute window starting now in UTC: an object created at 12:00 UTC
			// gets 12:10 as its not-after time.
			FNotBeforeTime = SBUtils.__Global.UTCNow();
			FNotAfterTime = SBUtils.__Global.DateTimeAddMinutes(FNotBeforeTime, 10);
		}

	    public override void  Destroy()
		{
		    base.Destroy();
		}

	    /// <summary>
	    /// Expects a SEQUENCE of exactly two GeneralizedTime values (universal tag 24), not-before
	    /// first and then not-after. The order of the two times is not checked.
	    /// </summary>
	    public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			TElASN1SimpleTag Field;
			string S;

			if( !Tag.CheckType( 48, true ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			if( Tag.Count != 2 )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			Field = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
			if( !Field.CheckType( 24, false ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			// The field's raw bytes are turned into a string and parsed as GeneralizedTime text.
			FNotBeforeTime = SBUtils.__Global.GeneralizedTimeToDateTime( SBUtils.__Global.StringOfBytes( Field.Content ) );

			Field = TElASN1CustomTag.op_Implicit(Tag.GetField(1));
			if( !Field.CheckType( 24, false ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			S = SBUtils.__Global.StringOfBytes(Field.Content);
			FNotAfterTime = SBUtils.__Global.GeneralizedTimeToDateTime( S );
		}

	    /// <summary>
	    /// Writes both times as GeneralizedTime in the same order LoadFromTag reads them.
	    /// </summary>
	    public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			TElASN1SimpleTag Field;

			Tag.TagId = 48;

			// Save notBeforeTime
			Field = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			Field.TagId = 24;
			Field.Content = SBUtils.__Global.BytesOfString( SBUtils.__Global.DateTimeToGeneralizedTime( FNotBeforeTime ) );

			// Save notAfterTime
			Field = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			Field.TagId = 24;
			Field.Content = SBUtils.__Global.BytesOfString( SBUtils.__Global.DateTimeToGeneralizedTime( FNotAfterTime ) );
		}

		public System.DateTime NotBeforeTime
		{
			get { return FNotBeforeTime; }
			set { FNotBeforeTime = value; }
		}

		public System.DateTime NotAfterTime
		{
			get { return FNotAfterTime; }
			set {FNotAfterTime = value;}
		}
	}
	//TElACValidityPeriod

	//--------------------------------------------------------------------------
	// TElACIssuer class

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACIssuer : TSBDisposableBase
	{
	/// <summary>
	/// Created in the constructor and loaded in place, so it is never null before Destroy.
	/// </summary>
	protected internal
		SBX509Ext.TElGeneralNames FIssuerName;


	public
		// Constructors/destructors

		TElACIssuer() : base()
		{
			FIssuerName = new SBX509Ext.TElGeneralNames();
		}

	    public override void  Destroy()
		{
		    object Obj = FIssuerName;
		    SBUtils.__Global.FreeAndNil(ref Obj);
		    FIssuerName = null;
		    base.Destroy();
		}

	    /// <summary>
	    /// Expects a context-specific [0] constructed tag (160) wrapping exactly one SEQUENCE that
	    /// holds the general names.
	    /// </summary>
	    public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if( !Tag.CheckType( 160, true ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			if( Tag.Count != 1 )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			TElASN1ConstrainedTag Field = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
			if( !Field.CheckType( 48, true ) )
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}

			FIssuerName.LoadFromTag( Field, false );
		}

	    public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
		    TElASN1ConstrainedTag Field;

			// Mirrors LoadFromTag: writes the [0] wrapper and one constrained child whose contents
			// come from the general names' own SaveToTag.
			Tag.TagId = 160;

			// Save issuerName
			Field = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
			FIssuerName.SaveToTag(Field);
		}

		/// <summary>
		/// Read-only; issuer names are changed by editing this collection in place.
		/// </summary>
		public SBX509Ext.TElGeneralNames IssuerName
		{
			get { return FIssuerName; }
		}
	}
	//TElACIssuer
}
