/*
 * Reads and writes attribute certificates as ASN.1 tag trees, and checks their signatures against
 * an issuer certificate. TElAttributeCertificate.LoadFromStream or LoadFromFile parses a root tag
 * and hands the outer SEQUENCE to LoadFromTag. That method passes the signed body to
 * TElAttributeCertificateInfo.LoadFromTag, which in turn fills a TElACHolder, issuer, validity
 * period, attribute list and optional extensions. The certificate keeps a DER copy of the body in
 * FData, and Validate verifies FSignatureValue over those bytes. Each container owns the child
 * objects it holds and frees them in Destroy.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBASN1Tree;
using SBUtils;
using SBPublicKeyCrypto;
using SBAlgorithmIdentifier;
using SBX509;
using SBX509Ext;
using SBCryptoProv;


namespace SBAttrCert
{
	/// <summary>
	/// Holder element of an attribute certificate: up to three optional sub-elements, each read
	/// from and written to its own context-specific tag (160, 161 or 162).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACHolder : TSBDisposableBase 
	{
		/// <summary>
		/// Each of these three fields may be null, meaning the element is absent; SaveToTag writes
		/// only the non-null ones, and Destroy frees whatever is present.
		/// </summary>
		protected internal TElACIssuerSerial FBaseCertID;
		
		protected internal SBX509Ext.TElGeneralNames FEntityName;
		
		protected internal TElACObjectDigestInfo FObjectDigestInfo;
		
		public TElACHolder()
		{
		}

		/// <summary>
		/// Each field goes through an object temporary because FreeAndNil takes an object by ref;
		/// the field is then nulled, so a repeated Destroy does nothing to it.
		/// </summary>
		public override void  Destroy()
		{
			Object TempObject;
			
			TempObject = FBaseCertID;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FBaseCertID = (TElACIssuerSerial) TempObject;
			TempObject = FEntityName;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FEntityName = (SBX509Ext.TElGeneralNames) TempObject;
			TempObject = FObjectDigestInfo;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FObjectDigestInfo = (TElACObjectDigestInfo) TempObject;
			base.Destroy();
		}

        /// <summary>
        /// Dispatches each child of Tag by its tag id into one of the three fields. Any other id
        /// aborts the whole load with a format error. A repeated id replaces the field with a new
        /// object, and an empty Tag leaves all fields unchanged.
        /// </summary>
        public void LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            TElASN1ConstrainedTag Inner;
            int I;
            object TempObject;
		            int tempForVar0 = Tag.Count - 1;
			I = 0;
			if (I <= tempForVar0)
			{
				int tempForVar1 = tempForVar0 + 1;
				do 
				{
					Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(I));
					switch (Inner.TagId)
					{
						// 160 is the constructed context-specific tag [0], which carries the base
						// certificate issuer and serial.
						case 160:
							FBaseCertID = new TElACIssuerSerial();
							try
							{
								FBaseCertID.LoadFromTag(Inner);
							}
							catch (Exception)
							{
								// On a parse error the half-filled object is freed and the field
								// nulled before rethrowing, so the holder never keeps a partially
								// loaded element.
								TempObject = FBaseCertID;
								SBUtils.__Global.FreeAndNil(ref TempObject);
								FBaseCertID = (TElACIssuerSerial) TempObject;
								throw;
							}
							break;
						case 161:
							FEntityName = new SBX509Ext.TElGeneralNames();
							try
							{
								FEntityName.LoadFromTag(Inner, false);
							}
							catch (Exception)
							{
								TempObject = FEntityName;
								SBUtils.__Global.FreeAndNil(ref TempObject);
								FEntityName = (SBX509Ext.TElGeneralNames) TempObject;
								throw;
							}
							break;
						case 162:
							FObjectDigestInfo = new TElACObjectDigestInfo();
							try
							{
								FObjectDigestInfo.LoadFromTag(Inner);
							}
							catch (Exception)
							{
								TempObject = FObjectDigestInfo;
								SBUtils.__Global.FreeAndNil(ref TempObject);
								FObjectDigestInfo = (TElACObjectDigestInfo) TempObject;
								throw;
							}
							break;
						default:
							// Any tag other than 160, 161 or 162 is rejected rather than skipped.
							throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
					++I;
				} while (I != tempForVar1);
			}
        }
		
		
		/// <summary>
		/// Writes a SEQUENCE containing only the elements that are set; with all three null the
		/// result is an empty SEQUENCE.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			TElASN1ConstrainedTag Inner;
			
			Tag.TagId = 48;
			if (FBaseCertID != null)
			{
				Inner = (TElASN1ConstrainedTag) TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				FBaseCertID.SaveToTag(Inner);
				// The tag id is set after the child's SaveToTag, because the child writes its own
				// outer tag id and this line has to overwrite it with the context tag.
				Inner.TagId = 160;
			}
			
			if (FEntityName != null)
			{
				Inner = (TElASN1ConstrainedTag) TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				FEntityName.SaveToTag(Inner);
				Inner.TagId = 161;
			}
			
			if (FObjectDigestInfo != null)
			{
				Inner = (TElASN1ConstrainedTag) TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				FObjectDigestInfo.SaveToTag(Inner);
				Inner.TagId = 162;
			}
		}
		
		/// <summary>
		/// The setter stores the given object as is, and Destroy later frees it, so assigning hands
		/// ownership to the holder; the previous value is not freed here.
		/// </summary>
		public TElACIssuerSerial BaseCertID
		{
			get
			{
				return FBaseCertID;
			}

			set
			{
				FBaseCertID = value;
			}
		}

		
		public SBX509Ext.TElGeneralNames EntityName
		{
			get
			{
				return FEntityName;
			}

			set
			{
				FEntityName = value;
			}
		}

		
		public TElACObjectDigestInfo ObjectDigestInfo
		{
			get
			{
				return FObjectDigestInfo;
			}

			set
			{
				FObjectDigestInfo = value;
			}
		}
	}
	
	
	/// <summary>
	/// Represents the sequence of certificate attributes.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAttributeCertificateInfo : TSBDisposableBase 
	{
		/// <summary>
		/// Encoded version number: the constructor sets 1, and LoadFromTag rejects any other value.
		/// </summary>
		protected internal int FVersion;
		
		protected internal TElACHolder FHolder;
		
		protected internal TElACIssuer FIssuer;
		
		protected internal SBAlgorithmIdentifier.TElAlgorithmIdentifier FSignature;
		
		/// <summary>
		/// Raw content bytes of the INTEGER serial number, stored and written back without any
		/// numeric interpretation.
		/// </summary>
		protected internal byte[] FSerialNumber = null;
		
		protected internal TElACValidityPeriod FValidityPeriod;
		
		/// <summary>
		/// Owned TElACAttribute objects: Destroy and LoadFromTag free every entry before dropping
		/// the list.
		/// </summary>
		protected internal System.Collections.ArrayList FAttributes;
		
		protected internal byte[] FIssuerUniqueID = null;
		
		protected internal System.Collections.ArrayList FExtensions;
		
		/// <summary>
		/// Returns null instead of throwing for an out-of-range index; the "as" cast also yields
		/// null for an entry of another type.
		/// </summary>
		protected internal TElACAttribute GetAttribute(int Index)
		{
			TElACAttribute Result;
			
			if ((Index >= 0) && (Index < FAttributes.Count))
			{
				Result = FAttributes[Index] as TElACAttribute;
			}
			else
			{
				Result = null;
			}
			
			return Result;
		}
		
		
		protected internal int GetAttributeCount()
		{
			int Result;
			
			Result = FAttributes.Count;
			return Result;
		}
		
		
		protected internal TElACExtension GetExtension(int Index)
		{
			TElACExtension Result;
			
			if ((Index >= 0) && (Index < FExtensions.Count))
			{
				Result = FExtensions[Index] as TElACExtension;
			}
			else
			{
				Result = null;
			}
			
			return Result;
		}
		
		
		protected internal int GetExtensionCount()
		{
			int Result;
			
			Result = FExtensions.Count;
			return Result;
		}
		
		/// <summary>
		/// Starts with version 1, empty sub-objects and a null Signature. Signature must therefore
		/// be assigned or loaded before SaveToTag, which dereferences it unconditionally.
		/// </summary>
		public TElAttributeCertificateInfo()
		{
			FVersion = 1;
			FHolder = new TElACHolder();
			FIssuer = new TElACIssuer();
			FSignature = null;
			FSerialNumber = SBUtils.__Global.BytesOfString("\0");
			FValidityPeriod = new TElACValidityPeriod();
			FAttributes = new System.Collections.ArrayList();
			FIssuerUniqueID = SBUtils.__Global.EmptyArray();
			FExtensions = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Frees the list entries before the lists themselves; freeing the list first would leave
		/// the attribute and extension objects unreleased.
		/// </summary>
		public override void  Destroy()
		{
			int I;
			Object TempObject;
			int tempForVar2 = FAttributes.Count - 1;
			I = 0;
			if (I <= tempForVar2)
			{
				int tempForVar3 = tempForVar2 + 1;
				do 
				{
					(FAttributes[I] as TElACAttribute).Free();
					++I;
				} while (I != tempForVar3);
			}
			int tempForVar4 = FExtensions.Count - 1;
			I = 0;
			if (I <= tempForVar4)
			{
				int tempForVar5 = tempForVar4 + 1;
				do 
				{
					(FExtensions[I] as TElACExtension).Free();
					++I;
				} while (I != tempForVar5);
			}

			TempObject = FAttributes;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FAttributes = (System.Collections.ArrayList) TempObject;
			
			TempObject = FExtensions;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FExtensions = (System.Collections.ArrayList) TempObject;
			TempObject = FHolder;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FHolder = (TElACHolder) TempObject;
			TempObject = FIssuer;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FIssuer = (TElACIssuer) TempObject;
			TempObject = FValidityPeriod;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FValidityPeriod = (TElACValidityPeriod) TempObject;
			
			TempObject = FSignature;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FSignature = (SBAlgorithmIdentifier.TElAlgorithmIdentifier) TempObject;
			SBUtils.__Global.ReleaseArray(ref FIssuerUniqueID);
			
			base.Destroy();
		}

        /// <summary>
        /// Reads the signed body. It needs a SEQUENCE with at least seven fields in fixed order:
        /// version, holder, issuer, signature algorithm, serial, validity and attributes. Index 7
        /// onward is optional. Any error throws and may leave earlier fields already replaced.
        /// </summary>
        public void LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            if (!Tag.CheckType(48, true))
                throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
            // Fewer than seven fields means a mandatory element is missing; the check runs before
            // GetField indexes up to 6.
            if (Tag.Count < 7)
                throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);

            TElASN1ConstrainedTag Inner;
            TElASN1ConstrainedTag AttrTag;
            TElASN1SimpleTag Simple;
            Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
            FVersion = SBASN1Tree.__Global.ASN1ReadInteger(Simple);
            if (FVersion != 1)
                throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);

            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(1));
            FHolder.LoadFromTag(Inner);
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(2));
            FIssuer.LoadFromTag(Inner);
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(3));
            // The old algorithm object is freed first, because CreateFromTag returns a new
            // instance rather than filling the existing one.
            SBUtils.__Global.FreeAndNil(ref FSignature);
            FSignature = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(Inner);
            Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(4));
            // Keeps the INTEGER's content bytes directly, so SaveToTag can write back exactly the
            // same serial bytes.
            FSerialNumber = Simple.Content;
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(5));
            FValidityPeriod.LoadFromTag(Inner);
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(6));
            TElACAttribute Attribute;
            TElACExtension Extension;
            int I, J;
            byte[] OID;
            // Existing attributes and extensions are freed and cleared, so loading into a reused
            // object replaces its lists instead of appending to them.
            for (I = 0; I < FAttributes.Count; I++)
                (FAttributes[I] as TElACAttribute).Free();
            FAttributes.Clear();
            for (I = 0; I < FExtensions.Count; I++)
                (FExtensions[I] as TElACExtension).Free();
            FExtensions.Clear();
            int tempForVar0 = Inner.Count - 1;
            I = 0;
            object TempObject;
			if (I <= tempForVar0)
			{
				int tempForVar1 = tempForVar0 + 1;
				do 
				{
					AttrTag = TElASN1CustomTag.op_Implicit(Inner.GetField(I));

                    OID = TElACAttribute.ExtractOID(AttrTag);
                    // A null or zero-length OID cannot select an attribute class, so it is treated
                    // as a malformed certificate.
                    if (((OID != null) ? OID.Length : 0) == 0)
                        throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);

					// CreateInstance picks the attribute class from the OID; the OID buffer is no
					// longer needed once the instance exists and is released immediately.
					Attribute = TElACAttribute.CreateInstance(OID);
					SBUtils.__Global.ReleaseArray(ref OID);
					try
					{
						Attribute.LoadFromTag(AttrTag);
						// An attribute is added only after it loads fully; on failure it is freed
						// and the exception propagates, so the list holds only complete entries.
						FAttributes.Add(Attribute);
					}
					catch (Exception)
					{
						TempObject = Attribute;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						Attribute = (TElACAttribute) TempObject;
						throw;
					}
					++I;
				} while (I != tempForVar1);
			}
			// Optional trailing fields from index 7 onward. For Count = 7 the bound is 6, the if
			// fails and nothing is read. Fields whose tag is neither 3 nor 48 are silently
			// ignored.
			int tempForVar2 = Tag.Count - 1;
			I = 7;
			if (I <= tempForVar2)
			{
				int tempForVar3 = tempForVar2 + 1;
				do 
				{
					// Tag 3 is a BIT STRING; its content is decoded by ACReadBitString into the
					// issuer unique ID.
					if (Tag.GetField(I).TagId == 3)
					{
						Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(I));
						FIssuerUniqueID = __Global.ACReadBitString(Simple.Content);
					}
					else if (Tag.GetField(I).TagId == 48)
					{
						// A trailing SEQUENCE is read as the extension list, with each entry
						// checked, created and loaded the same way as attributes.
						Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(I));
						int tempForVar4 = Inner.Count - 1;
						J = 0;
						if (J <= tempForVar4)
						{
							int tempForVar5 = tempForVar4 + 1;
							do 
							{
								AttrTag = TElASN1CustomTag.op_Implicit(Inner.GetField(J));
                                OID = TElACExtension.ExtractOID(AttrTag);
                                if (((OID != null) ? OID.Length : 0) == 0)
                                    throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
	
								Extension = TElACExtension.CreateInstance(OID);
								SBUtils.__Global.ReleaseArray(ref OID);
								try
								{
									Extension.LoadFromTag(AttrTag);
									FExtensions.Add(Extension);
								}
								catch (Exception)
								{
									TempObject = Extension;
									SBUtils.__Global.FreeAndNil(ref TempObject);
									Extension = (TElACExtension) TempObject;
									throw;
								}
								++J;
							} while (J != tempForVar5);
						}
					}
					++I;
				} while (I != tempForVar3);
			}
        }


        /// <summary>
        /// Writes the body in the same field order LoadFromTag expects. It throws if Signature is
        /// null or if no attributes are present, and the fields already appended to Tag stay there
        /// when that happens.
        /// </summary>
        public void SaveToTag(TElASN1ConstrainedTag Tag)
        {
            Tag.TagId = 48;
            TElASN1ConstrainedTag Inner, AttrTag;
            TElASN1SimpleTag Simple;
            // AddField(false) appends a primitive tag, used here for the version INTEGER;
            // AddField(true) appends a constructed tag for nested structures.
            Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            SBASN1Tree.__Global.ASN1WriteInteger(Simple, FVersion);
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            FHolder.SaveToTag(Inner);
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            FIssuer.SaveToTag(Inner);
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            FSignature.SaveToTag(Inner);
            Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            // Tag 2 is INTEGER; the stored serial bytes become its content unchanged.
            Simple.TagId = 2;
            Simple.Content = FSerialNumber;
            Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            FValidityPeriod.SaveToTag(Inner);
            int I;
            // Attributes are mandatory on output; an empty list raises the "Mandatory certificate
            // field is missing" error instead of writing an empty SEQUENCE.
            if (FAttributes.Count > 0)
            {
                Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
                Inner.TagId = 48;
                int tempForVar8 = FAttributes.Count - 1;
                I = 0;
                if (I <= tempForVar8)
                {
                    int tempForVar9 = tempForVar8 + 1;
                    do
                    {
                        AttrTag = TElASN1CustomTag.op_Implicit(Inner.GetField(Inner.AddField(true)));
                        (FAttributes[I] as TElACAttribute).SaveToTag(AttrTag);
                        ++I;
                    } while (I != tempForVar9);
                }
            }
            else
            {
                throw new EElAttrCertificateError("Mandatory certificate field is missing", 37378, 0);
            }

            byte[] tempVar1 = FIssuerUniqueID;
            // The issuer unique ID is emitted only when it has bytes; a null or empty array omits
            // the BIT STRING entirely.
            if (((tempVar1 != null) ? ((System.Array)tempVar1).Length : 0) > 0)
            {
                Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
                Simple.TagId = 3;
                Simple.Content = __Global.ACWriteBitString(FIssuerUniqueID);
            }

            // The extensions SEQUENCE is omitted when the list is empty, matching LoadFromTag,
            // which treats it as optional.
            if (FExtensions.Count > 0)
            {
                Inner = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
                Inner.TagId = 48;
                int tempForVar10 = FExtensions.Count - 1;
                I = 0;
                if (I <= tempForVar10)
                {
                    int tempForVar11 = tempForVar10 + 1;
                    do
                    {
                        AttrTag = TElASN1CustomTag.op_Implicit(Inner.GetField(Inner.AddField(true)));
                        (FExtensions[I] as TElACExtension).SaveToTag(AttrTag);
                        ++I;
                    } while (I != tempForVar11);
                }
            }
        }
		
		/// <summary>
		/// Adds an attribute to AttributeCertificateInfo object.
		/// </summary>
		/// <param name="Value"> A <see cref="TElACAttribute"/> class instance that represents the attribute. </param>
		public int AddAttribute(TElACAttribute Value)
		{
			int Result;
			
			// Returns the new index from ArrayList.Add; the list then owns Value, which Destroy or
			// a later LoadFromTag frees.
			Result = FAttributes.Add(Value);
			return Result;
		}
		
		/// <summary>
		/// Removes an attribute from AttributeCertificateInfo object.
		/// </summary>
		/// <param name="Index">Attribute index to remove</param>
		public void RemoveAttribute(int Index)
		{
			// Out-of-range indexes are ignored. RemoveAt only unlinks the object; this method does
			// not free it.
			if ((Index >= 0) && (Index < FAttributes.Count))
			{
				FAttributes.RemoveAt(Index);
			}
		}
		
		/// <summary>
		/// Adds an extension to AttributeCertificateInfo object.
		/// </summary>
		/// <param name="Value"> A <see cref="TElACExtension"/> class instance that represents the extension. </param>
		public int AddExtension(TElACExtension Value)
		{
			int Result;
			
			Result = FExtensions.Add(Value);
			return Result;
		}
		
		
		/// <summary>
		/// Removes an extension from AttributeCertificateInfo object.
		/// </summary>
		/// <param name="Index">Extension index to remove.</param>
		public void RemoveExtension(int Index)
		{
			if ((Index >= 0) && (Index < FExtensions.Count))
			{
				FExtensions.RemoveAt(Index);
			}
		}
		
		/// <summary>
		/// Indicates the version of attribute certificate structure.
		/// </summary>
		public int Version
		{
			get
			{
				return FVersion;
			}

			set
			{
				// The setter accepts any value, but LoadFromTag accepts only 1.
				FVersion = value;
			}
		}
		
		
		/// <summary>
		/// Contains the <see cref="TElACHolder"/> object.
		/// </summary>
		public TElACHolder Holder
		{
			// Read-only reference to the owned holder; callers change it in place rather than
			// replace it.
			get
			{
				return FHolder;
			}
		}
		
		
		/// <summary>
		/// Contains the <see cref="TElACIssuer"/> object.
		/// </summary>
		public TElACIssuer Issuer
		{
			get
			{
				return FIssuer;
			}
		}
		
		
		/// <summary>
		/// Signature algorithm used to sign the certificate.
		/// </summary>
		public SBAlgorithmIdentifier.TElAlgorithmIdentifier Signature
		{
			get
			{
				return FSignature;
			}

			set
			{
				FSignature = value;
			}
		}
		
		
		/// <summary>
		/// Certificate serial number.
		/// </summary>
		public byte[] SerialNumber
		{
			get
			{
				return FSerialNumber;
			}

			set
			{
				FSerialNumber = value;
			}
		}
		
		
		/// <summary>
		/// Contains the <see cref="TElACValidityPeriod"/> object.
		/// </summary>
		public TElACValidityPeriod ValidityPeriod
		{
			get
			{
				return FValidityPeriod;
			}
		}
		
		/// <summary>
		/// Indicates issuer unique identifier.
		/// </summary>
		public byte[] IssuerUniqueID
		{
			get
			{
				return FIssuerUniqueID;
			}

			set
			{
				FIssuerUniqueID = value;
			}
		}
		
		/// <summary>
		/// Contains the attribute with the specified index.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Attributes")]
		public TElACAttribute this[int Index]
		{
			get
			{
				// Delegates to GetAttribute, so an invalid index returns null.
				TElACAttribute Result = GetAttribute(Index);
				return Result;
			}
		}
		
		/// <summary>
		/// Indicates the number of certificate attributes.
		/// </summary>
		public int AttributeCount
		{
			get
			{
				int Result = GetAttributeCount();
				return Result;
			}
		}
		
		/// <summary>
		/// Contains the extension with the specified index.
		/// </summary>
		[SpecialName]
		public TElACExtension get_Extensions(int Index)
		{
			// Method-style accessor marked SpecialName; like the attribute indexer, it returns
			// null for an invalid index.
			TElACExtension Result = GetExtension(Index);
			return Result;
		}
		
		
		/// <summary>
		/// Indicates the number of certificate extensions.
		/// </summary>
		public int ExtensionCount
		{
			get
			{
				int Result = GetExtensionCount();
				return Result;
			}
		}
	}
	
	/// <summary>
	/// Represents the attribute certificate.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAttributeCertificate : TSBControlBase 
	{
		/// <summary>
		/// The provider and manager are passed unchanged to the public-key factory in Validate;
		/// both may be null.
		/// </summary>
		protected internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
		
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		
		/// <summary>
		/// Owned body object, created in the constructor and filled in place by LoadFromTag.
		/// </summary>
		protected internal TElAttributeCertificateInfo FCertInfo;
		
		protected internal SBAlgorithmIdentifier.TElAlgorithmIdentifier FSignatureAlg;
		
		protected internal byte[] FSignatureValue = null;
		
		/// <summary>
		/// DER encoding of the body, rebuilt from the parsed tag; Validate checks the signature
		/// over exactly these bytes.
		/// </summary>
		protected internal byte[] FData;
		
		/// <summary>
		/// Expects the root tag to hold a single SEQUENCE of exactly three fields: body, signature
		/// algorithm, and signature BIT STRING. Any other shape throws a format error.
		/// </summary>
		protected internal void LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			SBUtils.__Global.CheckLicenseKey();
			
			TElASN1SimpleTag Simple;
			TElASN1ConstrainedTag Seq;
			// LoadFromStream wraps the data in a root tag, so the certificate SEQUENCE must be its
			// only child.
			if (Tag.Count != 1)
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			
			Tag = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
			if (!Tag.CheckType(48, true))
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			
			if (Tag.Count != 3)
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			
			Seq = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
			FCertInfo.LoadFromTag(Seq);
			// Two-pass encoding: the first SaveToBuffer, with size 0, reports the required size;
			// the buffer is then sized, filled, and trimmed to the length actually written.
			int TempSize = 0;
			Seq.SaveToBuffer(ref FData, 0, ref TempSize);
			SBUtils.__Global.SetLength(ref FData, TempSize);
			Seq.SaveToBuffer(ref FData, 0, ref TempSize);
			SBUtils.__Global.SetLength(ref FData, TempSize);
			Seq = TElASN1CustomTag.op_Implicit(Tag.GetField(1));
			SBUtils.__Global.FreeAndNil(ref FSignatureAlg);
			// Outer signature algorithm; Validate does not read it and uses the algorithm stored
			// in the body instead.
			FSignatureAlg = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(Seq);
			Simple = TElASN1CustomTag.op_Implicit(Tag.GetField(2));
			if (!Simple.CheckType(3, false))
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			
			// The third field must be a primitive BIT STRING, whose decoded bytes become the
			// signature compared in Validate.
			FSignatureValue = __Global.ACReadBitString(Simple.Content);
		}
		
		/// <summary>
		/// Starts with an empty signature value and no provider; FData stays null until a load.
		/// </summary>
		public TElAttributeCertificate()
		{
			FCertInfo = new TElAttributeCertificateInfo();
			FSignatureAlg = null;
			FSignatureValue = SBUtils.__Global.EmptyArray();
			FCryptoProviderManager = null;
			FCryptoProvider = null;
		}

		public override void  Destroy()
		{
			Object TempObject;
			TempObject = FCertInfo;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FCertInfo = (TElAttributeCertificateInfo) TempObject;
			TempObject = FSignatureAlg;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FSignatureAlg = (SBAlgorithmIdentifier.TElAlgorithmIdentifier) TempObject;
			SBUtils.__Global.ReleaseArray(ref FSignatureValue);
			
			base.Destroy();
		}

        /// <summary>
        /// The root tag is temporary and freed in finally whether or not parsing succeeds; the
        /// certificate keeps only the values it copied out.
        /// </summary>
        public void LoadFromStream(Stream Strm)
        {
            TElASN1ConstrainedTag Tag;
            Tag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                Tag.LoadFromStream(Strm, 0);
                LoadFromTag(Tag);
            }
            finally
            {
                object TempObject;
                TempObject = Tag;
                SBUtils.__Global.FreeAndNil(ref TempObject);
                Tag = (TElASN1ConstrainedTag)TempObject;
            }
        }
		
		
		
		public void LoadFromFile(string Filename)
		{
			FileStream F;
			
			// Opens read-only while allowing other readers; the stream is closed and freed in
			// finally even if parsing throws.
			F = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				LoadFromStream(F);
			}
			finally
			{
				F.Close();
				Object TempObject = F;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				F = (FileStream) TempObject;
			}
		}
		
		
		/// <summary>
		/// Validates the certificate.
		/// </summary>
		/// <param name="IssuerCert"> An instance of <see cref="SBX509.TElX509Certificate"/>
		/// class that corresponds to the issuer certificate. </param>
		/// <returns>Returns True if the certificate signature is valid, or False otherwise.</returns>
		public bool Validate(SBX509.TElX509Certificate IssuerCert)
		{
			// Checks FSignatureValue over FData with the issuer's key material. Algorithm and
			// parameters come from the body's Signature field. It returns false if that field is
			// null or verification fails. Exceptions are either rethrown or turned into false, as
			// DefaultExceptionHandler decides.
			SBPublicKeyCrypto.TElPublicKeyCryptoFactory KeyFactory;
			SBPublicKeyCrypto.TElPublicKeyCrypto Algorithm;
			
			bool Result = false;
			
			SBUtils.__Global.CheckLicenseKey();
			try
			{
				// Without a body signature algorithm no verifier can be created, so the result is
				// false without touching IssuerCert.
				if (FCertInfo.FSignature != null)
				{
					{
						Object TempObject;
						KeyFactory = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory(FCryptoProviderManager, FCryptoProvider);
						try
						{
							Algorithm = KeyFactory.CreateInstance(FCertInfo.FSignature.Algorithm);
						}
						finally
						{
							// The factory is needed only to create the algorithm instance and is
							// freed right away; the instance itself is freed in the second
							// finally.
							TempObject = KeyFactory;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							KeyFactory = (SBPublicKeyCrypto.TElPublicKeyCryptoFactory) TempObject;
						}
					}
					try
					{
						Algorithm.KeyMaterial = IssuerCert.KeyMaterial;
						Algorithm.LoadParameters(FCertInfo.FSignature);
						// False makes the algorithm hash FData itself, instead of treating the
						// input as a precomputed digest.
						Algorithm.InputIsHash = false;
						// A null FData or FSignatureValue is passed with length 0; only a zero
						// result from VerifyDetached counts as a valid signature.
						Result = (Algorithm.VerifyDetached(FData, 0, ((System.Array)FData == null) ? 0 : ((System.Array)FData).Length, FSignatureValue, 0, ((System.Array)FSignatureValue == null) ? 0 : ((System.Array)FSignatureValue).Length)) == 0;
					}
					finally
					{
						Object TempObject;
						TempObject = Algorithm;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						Algorithm = (SBPublicKeyCrypto.TElPublicKeyCrypto) TempObject;
					}
				}
				else
				{
					Result = false;
				}
			}
			catch (Exception E)
			{
				// When the handler returns true the exception propagates to the caller; otherwise
				// Validate reports the failure as false.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				else
					Result = false;
			}

			return Result;
		}
		
		
		/// <summary>
		/// Indicates the crypto provider.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}

			set
			{
				FCryptoProvider = value;
			}
		}
		
		
		/// <summary>
		/// Indicates the crypto provider manager.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}

			set
			{
				FCryptoProviderManager = value;
			}
		}
		
		/// <summary>
		/// Indicates the raw certificate data.
		/// </summary>
		public byte[] Data
		{
			get
			{
				// Null until a certificate is loaded; afterwards it holds the DER bytes of the
				// body.
				return FData;
			}
		}
		
		
		/// <summary>
		/// Contains the <see cref="TElAttributeCertificateInfo"/> object.
		/// </summary>
		public TElAttributeCertificateInfo CertInfo
		{
			get
			{
				return FCertInfo;
			}
		}
		
		
		/// <summary>
		/// Indicates Signature Algorithm used to sign the certificate.
		/// </summary>
		public SBAlgorithmIdentifier.TElAlgorithmIdentifier SignatureAlg
		{
			get
			{
				return FSignatureAlg;
			}
		}
		
		
		/// <summary>
		/// Indicates the signature value.
		/// </summary>
		public byte[] SignatureValue
		{
			get
			{
				return FSignatureValue;
			}
		}
	}
}
