using System;

#if !CIALT
using SBX509Ext;
using SBRDN;
using SBUtils;
using SBConstants;
using SBASN1;
using SBMD;
using SBCustomCertStorage;
using SBAlgorithmIdentifier;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBDSA;
using SBECDSA;
using SBPEM;
using SBSymmetricCrypto;
using SBASN1Tree;
#else
using ClsDec = Org.Mentalis.Security.Cryptography.X509Extensions;
#endif

namespace SBX509
{		
	public partial class TElX509Certificate : SBUtils.TSBControlBase
	{
        public virtual byte[] WriteSubject()
		{
		    int i;
			int itStartPos;
			byte[][] rdnSequence,setPair;
			byte[][] rdn;
			rdnSequence = null;
			setPair = null;
			rdn = null;
			SBUtils.__Global.SetLength(ref rdnSequence,2);
            SBUtils.__Global.SetLength(ref rdn,1);
            SBUtils.__Global.SetLength(ref setPair,0);
            if (FSubjectRDN.Count == 0)
			{
				if (FNewSubject.Country != null && FNewSubject.Country.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID(SBUtils.__Global.BytesOfString("U\x04\x6"));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewSubject.Country );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString ( FNewSubject.Country );

					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewSubject.StateOrProvince != null && FNewSubject.StateOrProvince.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID (SBUtils.__Global.BytesOfString("U\x04\x8"));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewSubject.StateOrProvince );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString ( FNewSubject.StateOrProvince );

					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewSubject.Locality != null && FNewSubject.Locality.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString("U\x04\x7"));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewSubject.Locality );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString ( FNewSubject.Locality );

					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewSubject.Organization != null && FNewSubject.Organization.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString("U\x04\xA"));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewSubject.Organization );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString ( FNewSubject.Organization );

					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewSubject.OrganizationUnit != null && FNewSubject.OrganizationUnit.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString( "U\x04\xB"));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewSubject.OrganizationUnit );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString ( FNewSubject.OrganizationUnit );

					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewSubject.CommonName != null && FNewSubject.CommonName.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBConstants.__Global.SB_CERT_OID_COMMON_NAME );
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewSubject.CommonName );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString ( FNewSubject.CommonName );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if ((FNewSubject.EMailAddress != null ) && ( FNewSubject.EMailAddress.Length > 0 ) )
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBConstants.__Global.SB_CERT_OID_EMAIL );
					rdnSequence[1] = SBASN1.__Global.WriteIA5String ( FNewSubject.EMailAddress );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}

				if (setPair.Length == 0)
					throw (new EElCertificateError(20491, "Subject fields are empty"));
			}
			else
			{
				SBUtils.__Global.SetLength(ref setPair,FSubjectRDN.Count);
				for ( i = 0; i <= (FSubjectRDN.Count-1); i++)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( FSubjectRDN.get_OIDs(i) );
					if (FSubjectRDN.get_Tags(i) == 0)
					{
						if (SBUtils.__Global.CompareContent(FSubjectRDN.get_OIDs(i), SBConstants.__Global.SB_CERT_OID_EMAIL))  
							rdnSequence[1] = SBASN1.__Global.WriteIA5String(FSubjectRDN[i]);
						else
						{
							if (this.FUseUTF8)
								rdnSequence[1] = SBASN1.__Global.WriteUTF8String(FSubjectRDN[i]);
							else							
								rdnSequence[1] = SBASN1.__Global.WritePrintableString(FSubjectRDN[i]);
						}
					} 
					else
						rdnSequence[1] = SBASN1.__Global.WritePrimitive(FSubjectRDN.get_Tags(i), FSubjectRDN[i]);
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					setPair[i] = SBASN1.__Global.WriteSet (rdn );
				}
			}
			return SBASN1.__Global.WriteArraySequence ( setPair );
		}

        public virtual byte[] WriteIssuer()
		{
            int i;
			int itStartPos;
			byte[][]  rdnSequence;
			byte[][] setPair;
			byte[][] rdn;
			rdnSequence = null;
			setPair = null;
			rdn = null;
            SBUtils.__Global.SetLength(ref rdnSequence,2);
            SBUtils.__Global.SetLength(ref rdn,1);
            SBUtils.__Global.SetLength(ref setPair,0);
			if (FIssuerRDN.Count == 0)
			{
				if (FNewIssuer.Country != null && FNewIssuer.Country.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString ( "U\x04\x6" ));	
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewIssuer.Country );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.Country );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewIssuer.StateOrProvince != null && FNewIssuer.StateOrProvince.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString ( "U\x04\x8" ));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.StateOrProvince );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.StateOrProvince );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewIssuer.Locality != null && FNewIssuer.Locality.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString ( "U\x04\x7" ));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewIssuer.Locality );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString( FNewIssuer.Locality );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewIssuer.Organization != null && FNewIssuer.Organization.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID (SBUtils.__Global.BytesOfString( "U\x04\xA"));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewIssuer.Organization );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString( FNewIssuer.Organization );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewIssuer.OrganizationUnit != null && FNewIssuer.OrganizationUnit.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBUtils.__Global.BytesOfString ( "U\x04\xB" ));
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewIssuer.OrganizationUnit );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString( FNewIssuer.OrganizationUnit );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewIssuer.CommonName != null && FNewIssuer.CommonName.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBConstants.__Global.SB_CERT_OID_COMMON_NAME );
					if (this.FUseUTF8)
						rdnSequence[1] = SBASN1.__Global.WriteUTF8String( FNewIssuer.CommonName );
					else
						rdnSequence[1] = SBASN1.__Global.WritePrintableString( FNewIssuer.CommonName );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}
				if (FNewIssuer.EMailAddress != null && FNewIssuer.EMailAddress.Length > 0)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( SBConstants.__Global.SB_CERT_OID_EMAIL );
					rdnSequence[1] = SBASN1.__Global.WriteIA5String( FNewIssuer.EMailAddress );
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					itStartPos = setPair.Length;
					SBUtils.__Global.SetLength(ref setPair,itStartPos+1);
					setPair[itStartPos] = SBASN1.__Global.WriteSet ( rdn );
				}

				if (setPair == null || setPair.Length == 0)
					throw (new EElCertificateError(20490, "Issuer fields are empty"));
			}
			else
			{
				SBUtils.__Global.SetLength(ref setPair,FIssuerRDN.Count);
				for ( i = 0; i <= (FIssuerRDN.Count-1); i++)
				{
					rdnSequence[0] = SBASN1.__Global.WriteOID ( FIssuerRDN.get_OIDs(i) );
					if (FIssuerRDN.get_Tags(i) == 0)
					{
						if (SBUtils.__Global.CompareContent(SBConstants.__Global.SB_CERT_OID_EMAIL, FIssuerRDN.get_OIDs(i)))  
							rdnSequence[1] = SBASN1.__Global.WriteIA5String(FIssuerRDN[i]);
						else
						{
							if (this.FUseUTF8)
								rdnSequence[1] = SBASN1.__Global.WriteUTF8String(FIssuerRDN[i]);
							else
								rdnSequence[1] = SBASN1.__Global.WritePrintableString(FIssuerRDN[i]);
						}
					}
					else
						rdnSequence[1] = SBASN1.__Global.WritePrimitive(FIssuerRDN.get_Tags(i), FIssuerRDN[i]);
					rdn[0] = SBASN1.__Global.WriteArraySequence ( rdnSequence );
					setPair[i] = SBASN1.__Global.WriteSet ( rdn );
				}
			}
			return SBASN1.__Global.WriteArraySequence ( setPair );
		}

		public void SetKeyMaterial(TElPublicKeyMaterial Value)
		{
			if (FKeyMaterial != null)
			{
				object OldMaterial = FKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref OldMaterial);
				FKeyMaterial = null;
			}
			FKeyMaterial = Value.Clone() as TElPublicKeyMaterial;
			if (FKeyMaterial is TElRSAKeyMaterial)
				(FKeyMaterial as TElRSAKeyMaterial).RawPublicKey = true;
			FtbsCertificate.SubjectPublicKeyInfo.FRawData = SBUtils.__Global.EmptyArray();
			FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm = TElAlgorithmIdentifier.CreateByAlgorithm(this.FKeyMaterial.Algorithm);
			if (FKeyMaterial is TElECKeyMaterial)
			{
				var Algorithm = new TElECAlgorithmIdentifier();
				try
				{
					(FKeyMaterial as TElECKeyMaterial).SaveParameters(Algorithm);
					FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm.Assign(Algorithm);
				}
				finally
				{
					object AlgorithmObject = Algorithm;
					SBUtils.__Global.FreeAndNil(ref AlgorithmObject);
					Algorithm = null;
				}
			}
		}
			
		public virtual TElX509Certificate.MetaClass GetMetaClass()
		{
			return TElX509Certificate.MetaClass.fInstance;
		}

        public byte[] CertificateBinary
		{
			get 
			{
				return FPData;
			}
		}

		public int CertificateSize
		{
			get 
			{
				return FAllSize;
			}
		}

		public int SignatureAlgorithm
		{
			get 
			{
				int Result = GetSignatureAlgorithm();
				return Result;
			}
		}

		public TElAlgorithmIdentifier SignatureAlgorithmIdentifier
		{
			get 
			{
				return FSignatureAlgorithm;
			}
		}

		public byte[] Signature
		{
			get 
			{
				return FSignatureValue;
			}
		}

		public Byte Version
		{
			get 
			{
				Byte Result = GetVersion();
				return Result;
			}
			set
			{
				SetVersion(value);
			}
		}

		public byte[]  SerialNumber
		{
			get 
			{
				System.Byte[] Result = GetSerialNumber();
				return Result;
			}
			set
			{
				SetSerialNumber(value);
			}
		}

        public DateTime ValidFrom
		{
			get 
			{
				DateTime Result = GetValidFrom();
				return Result;
			}
			set
			{
				SetValidFrom(value);
			}
		}

        public DateTime ValidTo
		{
			get 
			{
				DateTime Result = GetValidTo();
				return Result;
			}
			set
			{
				SetValidTo(value);
			}
		}

		public int BelongsTo
		{
			get 
			{
			    return FBelongsTo;
			}
			set
			{
			    FBelongsTo = value;
			}
		}

		public IntPtr CertHandle
		{
			get 
			{
				IntPtr Result = GetCertHandle();
				return Result;
			}
			set
			{
				SetCertHandle(value);
			}
		}

		public String FriendlyName
		{
			get 
			{
				String Result = GetFriendlyName();
				return Result;
			}
			set
			{
				SetFriendlyName(value);
			}
		}

		public byte[] IssuerUniqueID
		{
			get 
			{
				Byte[] Result = GetIssuerUniqueID();
				return Result;
			}
		}

		public byte[] SubjectUniqueID
		{
			get 
			{
				System.Byte[] Result = GetSubjectUniqueID();
				return Result;
			}
		}

		public int PublicKeyAlgorithm
		{
			get 
			{
				int Result = GetPublicKeyAlgorithm();
				return Result;
			}
		}

		public TElAlgorithmIdentifier PublicKeyAlgorithmIdentifier
		{
			get 
			{
				TElAlgorithmIdentifier Result = GetPublicKeyAlgorithmIdentifier();
				return Result;
			}
		}

		public bool PrivateKeyExists
		{
			get 
			{
				Boolean Result = GetPrivateKeyExists();
				return Result;
			}
		}

		public bool PrivateKeyExtractable
		{
			get 
			{
				Boolean Result = GetPrivateKeyExtractable();
				return Result;
			}
		}

		public Boolean CAAvailable
		{
			get 
			{
				return FCAAvailable;
			}
			set
			{
				FCAAvailable = value;
			}
		}
  
     
		public Boolean SelfSigned
		{
			get 
			{
				Boolean Result = GetCertificateSelfSigned();
				return Result;
			}
		}

		public TName IssuerName
		{
			get 
			{
				return FIssuerName;
			}
		}

		public TName SubjectName
		{
			get 
			{
				return FSubjectName;
			}
		}

		public TElRelativeDistinguishedName IssuerRDN
		{
			get 
			{
				return FIssuerRDN;
			}
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get 
			{
				return FSubjectRDN;
			}
		}

		public TElCertificateExtensions Extensions
		{
			get 
			{
				return FCertificateExtensions;
			}
		}

		public TElBaseCertStorage CertStorage
		{
			get 
			{
				return FCertStorage;
			}
			set
			{
				FCertStorage = value;
			}
		}

		public String StorageName
		{
			get 
			{
				return FStorageName;
			}
			set
			{
				FStorageName = value;
			}
		}

        public bool CanEncrypt
        {
            get
            {
                return GetCanEncrypt();
            }
        }

        public bool CanSign
        {
            get
            {
                return GetCanSign();
            }
        }

        public bool StrictMode
        {
            get
            {
                return FStrictMode;
            }
            set
            {
                FStrictMode = value;
            }
        }

        public bool UseUTF8
        {
            get
            {
                return FUseUTF8;
            }
            set
            {
                FUseUTF8 = value;
            }
        }

        public TElX509CertificateChain Chain
        {
            get
            {
                return FChain;
            }
            set
            {
                FChain = value;
            }
        }

		public SBPublicKeyCrypto.TElPublicKeyMaterial KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}
		}

		public bool NegativeSerial
		{
			get
			{
				return FNegativeSerial;
			}
		}

		public bool ReportErrorOnPartialLoad
		{
			get 
			{
				return FReportErrorOnPartialLoad;
			}

			set 
			{
				FReportErrorOnPartialLoad = value;
			}
		}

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

        public bool IgnoreVersion
        {
            get
            {
                return FIgnoreVersion;
            }
            set
            {
                FIgnoreVersion = value;
            }
        }

        public string PKCS11Label
        {
            get
            {
                return FPKCS11Label;
            }
            set
            {
                FPKCS11Label = value;
            }
        }

        public UInt64 PKCS11Handle
        {
            get
            {
                return FPKCS11Handle;
            }
            set
            {
                FPKCS11Handle = value;
            }
        }

        public byte[] PKCS11ObjectID
        {
            get
            {
                return FPKCS11ObjectID;
            }
            set
            {
                SetPKCS11ObjectID(value);
            }
        }

        private void ReadRDN(TElASN1ConstrainedTag Seq, TElRelativeDistinguishedName Name)
		{
			int n = 0;
		    TElASN1ConstrainedTag aTag = null;
		    TElASN1ConstrainedTag attrTag = null;
			byte[] oid = null;
			Name.Clear();
			int len = Seq.Count - 1;
			{
				for (int I = 0; I <= (len); I++)
				{
                    if (!Seq.GetField(I).CheckType((byte)(17 + (32)), true))
                        throw new EElCertificateError(20493, "Invalid certificate data");
					aTag = Seq.GetField(I) as TElASN1ConstrainedTag;
					int len2 = aTag.Count - 1;
					{
						for (int J = 0; J <= (len2); J++)
						{
                            if (!aTag.GetField(J).CheckType((byte)(16 + (32)), true))
                                throw new EElCertificateError(20493, "Invalid certificate data");
							attrTag = aTag.GetField(J) as TElASN1ConstrainedTag;
							if ((attrTag.Count != 2) || (!attrTag.GetField(0).CheckType(6, false)))
								throw new EElCertificateError(20493, "Invalid certificate data");
							oid = ((TElASN1SimpleTag)(attrTag.GetField(0))).Content;
							if (!attrTag.GetField(1).IsConstrained)
							{
								n = Name.Add(oid, ((TElASN1SimpleTag)(attrTag.GetField(1))).Content, ((TElASN1SimpleTag)(attrTag.GetField(1))).TagId);
							}
							else
							{
								int Offset = 0;
								byte[] Buffer = null;
								attrTag.GetField(1).SaveToBuffer(ref Buffer, ref Offset);
                                SBUtils.__Global.SetLength(ref Buffer, Offset);
								attrTag.GetField(1).SaveToBuffer(ref Buffer, ref Offset);
                                SBUtils.__Global.SetLength(ref Buffer, Offset);
								n = Name.Add(oid, Buffer, 0);
							}
							Name.set_Groups(n, I);
						}
					}
				}
			}
		}

		private DateTime ReadTime(TElASN1CustomTag Tag)
		{
			DateTime Result;
			if (Tag.CheckType(23, false))
				Result = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)Tag).Content), false);
			else
			{
				if (Tag.CheckType(24, false))
					Result = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)Tag).Content));
				else
					throw new EElCertificateError(20493, "Invalid certificate data");
			}
			return Result;
		}
	}
}
