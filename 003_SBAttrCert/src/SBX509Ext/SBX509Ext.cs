using System;
#if WINDOWS
using System.Windows;
#endif
using System.Runtime.InteropServices;

using SBUtils;

using SBASN1;

using SBX509;


using SBConstants;

using SBASN1Tree;

using static SBUtils.__Global;
using static SBASN1Tree.__Global;
using static SBASN1.__Global;
using static SBX509Ext.__Global;

namespace SBX509Ext
{	
	/// <summary>
	/// Represents any certificate extension that cannot be natively processed by SecureBlackbox.
	/// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElCustomExtension : TSBDisposableBase
	{
		protected internal bool FCritical;
		protected internal byte[] FOID;
		protected internal byte[] FValue;
		protected internal bool FSaveDefaultASN1Tags;

        /// <summary>
        /// Resets the object.
        /// </summary>
		protected internal virtual void Clear()
		{
			SetLength(ref FOID, 0);
			SetLength(ref FValue, 0);
		}
		
		protected internal void RaiseInvalidExtensionError()
		{
			if (Critical)
				throw new EElCertificateError("Unrecognized critical certificate extension");
		}
		
		protected internal virtual byte[] GetOID()
		{
			return FOID;
		}

		protected internal virtual void SetOID(byte[] Value)
		{
			FOID = CloneArray(Value);
		}

		protected internal virtual void SetValue(byte[] Value)
		{
			Clear();
			FValue = CloneArray(Value);
		}

		protected internal virtual byte[] GetValue()
		{
			return FValue;
		}

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
		public TElCustomExtension() : base()
		{
			SetLength(ref FOID, 0);
			SetLength(ref FValue, 0);
			FSaveDefaultASN1Tags = false;
		}

        /// <summary>
        /// Instructs the object to release all the memory it has allocated for its properties and child objects.
        /// </summary>
        public override void Destroy()
		{
			ReleaseArrays(ref FOID, ref FValue);
			base.Destroy();
		}

        /// <summary>
        /// Instructs the object to assign itself to the specified ASN Tag.
        /// </summary>
        /// <param name="Tag"> Target ASN Tag </param>
		public virtual void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SB_ASN1_SEQUENCE;
			TElASN1SimpleTag TempTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));

			TempTag.TagId = SB_ASN1_OBJECT;
			TempTag.Content = OID;

			if (Critical || SaveDefaultASN1Tags)
			{
				TempTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				TempTag.TagId = SB_ASN1_BOOLEAN;
				if (Critical)
	                TempTag.Content = GetByteArrayFromByte(0xFF);
				else
	                TempTag.Content = GetByteArrayFromByte(0x00);
			};

			TempTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			TempTag.TagId = SB_ASN1_OCTETSTRING;
			TempTag.Content = CloneArray(Value);
		}


        /// <summary>
        /// Specifies if the extension is critical.
        /// </summary>
		public bool Critical
		{
			get
			{
				return FCritical;
			}

			set
			{
				FCritical = value;
			}
		}

        /// <summary>
        /// Holds the extension's identifier (OID).
        /// </summary>
		public byte[] OID
		{
			get
			{
				return GetOID();
			}

			set
			{
				SetOID(value);
			}
		}

        /// <summary>
        /// Holds the encoded extension data to be embedded into the certificate.
        /// </summary>
		public byte[] Value
		{
			get
			{
				return GetValue();
			}

			set
			{
				SetValue(value);
			}
		}

        /// <summary>
        /// Instructs the extension to save the default ASN1 tags; generally not needed.
        /// </summary>
		public bool SaveDefaultASN1Tags
		{
			get
			{
				return FSaveDefaultASN1Tags;
			}
			
			set
			{
				FSaveDefaultASN1Tags = value;
			}
		}
	}

	/// <summary>
	/// Represents the Authority Key Identifier standard extension.
	/// </summary>
	/// <remarks>
	/// The TElAuthorityKeyIdentifierExtension class wraps the Authority Key Identifier extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="SBX509Ext.TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElAuthorityKeyIdentifierExtension : TElCustomExtension
	{
		protected internal byte[] FKeyIdentifier;
		protected internal TElGeneralNames FAuthorityCertIssuer;
		protected internal byte[] FAuthorityCertSerial;
		
        /// <summary>
        /// Resets the object.
        /// </summary>
		protected internal override void Clear()
		{
				SetLength(ref FKeyIdentifier, 0);
				SetLength(ref FAuthorityCertSerial, 0);
				{
					object TempObj = FAuthorityCertIssuer;
					FreeAndNil(ref TempObj);
					FAuthorityCertIssuer = (TElGeneralNames)TempObj;
				}
				
				FAuthorityCertIssuer = new TElGeneralNames();
		}

		protected internal override byte[] GetOID()
		{
			return SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER;
		}

		protected internal override void SetOID(byte[] Value)
		{
//			nothing
		}

        protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);

			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
					{
						TElASN1ConstrainedTag AHolder = (TElASN1ConstrainedTag)Tag.GetField(0);

						int i = 0;
						if (i < AHolder.Count && AHolder.GetField(i).CheckType(0x80, false))
						{
							FKeyIdentifier = ((TElASN1SimpleTag)AHolder.GetField(i)).Content;
							i++;
						}
						else if (i < AHolder.Count && AHolder.GetField(i).CheckType(0xA0, true))
						{
							if (((TElASN1ConstrainedTag)AHolder.GetField(i)).Count > 0 && ((TElASN1ConstrainedTag)AHolder.GetField(i)).GetField(0).CheckType(SB_ASN1_OCTETSTRING, false))
								FKeyIdentifier = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)AHolder.GetField(i)).GetField(0)).Content;
							i++;
						}

						if (i < AHolder.Count && AHolder.GetField(i).CheckType(0xA1, true))
						{
							FAuthorityCertIssuer.LoadFromTag((TElASN1ConstrainedTag)AHolder.GetField(i), true);
							i++;
						}

						if (i < AHolder.Count && AHolder.GetField(i).CheckType(0x82, false))
							FAuthorityCertSerial = CloneArray(((TElASN1SimpleTag)AHolder.GetField(i)).Content);
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				{
					object TempObj = Tag;
					FreeAndNil(ref TempObj);
					Tag = (TElASN1ConstrainedTag)TempObj;
				}
				
			}
		}

		protected internal override byte[] GetValue()
		{
			if (FValue != null && FValue.Length > 0)
				return CloneArray(FValue);
			TElByteArrayList ValueList = new TElByteArrayList();
            try
            {
                byte[] Value = SBASN1.__Global.WriteOctetString(KeyIdentifier);
                Value[0] = 0x80;
                ValueList.Add(Value);
                if (AuthorityCertIssuer.Count > 0)
                {
                    TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
                    try
                    {
                        AuthorityCertIssuer.SaveToTag(Tag);

                        int o = 0;
                        Tag.SaveToBuffer(ref Value, ref o);
                        SetLength(ref Value, o);
                        Tag.SaveToBuffer(ref Value, ref o);
                        SetLength(ref Value, o);
                    }
                    finally
                    {
                        object TempObj = Tag;
                        FreeAndNil(ref TempObj);
                        Tag = (TElASN1ConstrainedTag)TempObj;
                    }
                    Value[0] = 0xA1;
                    ValueList.Add(Value);
                }

                Value = AuthorityCertSerial;
                if (Value != null && Value.Length != 0)
                    ValueList.Add(SBASN1.__Global.WritePrimitive(0x82, Value));
                return SBASN1.__Global.WriteListSequence(ValueList);
            }
            finally
            {
                object TempObj = ValueList;
                FreeAndNil(ref TempObj);
                ValueList = (TElByteArrayList)TempObj;
            }
		}
		
        protected internal void SetKeyIdentifier(byte[] V)
		{
			FKeyIdentifier = CloneArray(V);
			SetLength(ref FValue, 0);
		}
		
        protected internal void SetAuthorityCertSerial(byte[] V)
		{
			FAuthorityCertSerial = CloneArray(V);
			SetLength(ref FValue, 0);
		}

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public TElAuthorityKeyIdentifierExtension() : base()
		{
			FAuthorityCertIssuer = new TElGeneralNames();
		}

        /// <summary>
        /// Instructs the object to release all the memory it has allocated for its properties and child objects.
        /// </summary>
        public override void Destroy()
		{
			{
				object TempObj = FAuthorityCertIssuer;
				FreeAndNil(ref TempObj);
				FAuthorityCertIssuer = (TElGeneralNames)TempObj;
			}
			
			base.Destroy();
		}

		/// <summary>
		/// Specifies the extension key identifier (OPTIONAL).
		/// The key identifier value.
		/// </summary>
		/// <remarks>
		/// The component of the certificate extension. Removing this extension (as well as all other extensions except
		/// standard ones) is strongly discouraged.
		/// </remarks>
		public byte[] KeyIdentifier
		{
			get
			{
				return FKeyIdentifier;
			}

			set
			{
				SetKeyIdentifier(value);
			}
		}
		
		/// <summary>
		/// Stores the extension authority certificate issuer name.
		/// </summary>
		/// <remarks>
		/// The component of the certificate extension. Removing this extension (as well as all other extensions except
		/// standard ones) is strongly discouraged.
		/// </remarks>
		public TElGeneralNames AuthorityCertIssuer
		{
			get
			{
				SetLength(ref FValue, 0);
				return FAuthorityCertIssuer;
			}
		}
		
		/// <summary>
		/// Holds the extension issuer serial number.
		/// The value must be specified in the encoded format.
		/// </summary>
		/// <remarks>
		/// The component of the certificate extension. Removing this extension (as well as all other extensions except
		/// standard ones) is strongly discouraged.
		/// </remarks>
		public byte[] AuthorityCertSerial
		{
			get
			{
				return FAuthorityCertSerial;
			}

			set
			{
				SetAuthorityCertSerial(value);
			}
		}	
	}


	/// <summary>
	/// Represents the Subject Key Identifier standard extension.
	/// </summary>
	/// <remarks>
	/// The TElSubjectKeyIdentifierExtension class wraps the Subject Key Identifier extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="SBX509Ext.TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElSubjectKeyIdentifierExtension : TElCustomExtension
	{
		protected internal byte[] FKeyIdentifier;

        protected internal override void Clear()
		{
			SetLength(ref FKeyIdentifier, 0);
		}

		protected internal override byte[] GetOID()
		{
			return SB_CERT_OID_SUBJECT_KEY_IDENTIFIER;
		}

		protected internal override void SetOID(byte[] Value)
		{
//			nothing
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);

			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(SB_ASN1_OCTETSTRING, false))
					{
						FKeyIdentifier = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				{
					object TempObj = Tag;
					FreeAndNil(ref TempObj);
					Tag = (TElASN1ConstrainedTag)TempObj;
				}
				
			}
		}

		protected internal void SetKeyIdentifier(byte[] V)
		{
			FKeyIdentifier = CloneArray(V);
		}

		/// <summary>
		/// Specifies the extension key identifier.
		/// The key identifier value.
		/// </summary>
		/// <remarks>
		/// The component of the certificate extension. Removing this extension (as well as all other extensions except
		/// standard ones) is strongly discouraged.
		/// </remarks>
		public byte[] KeyIdentifier
		{
			get
			{
				return FKeyIdentifier;
			}

			set
			{
				SetKeyIdentifier(value);
			}
		}
	}

	/// <summary>
	/// Represents the Key Usage standard extension.
	/// </summary>
	/// <remarks>
	/// The TElKeyUsageExtension class wraps the Key Usage extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="SBX509Ext.TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElKeyUsageExtension : TElCustomExtension
	{
        protected internal bool FDigitalSignature;
        protected internal bool FNonRepudiation;
        protected internal bool FKeyEncipherment;
        protected internal bool FDataEncipherment;
        protected internal bool FKeyAgreement;
        protected internal bool FKeyCertSign;
        protected internal bool FCRLSign;
        protected internal bool FEncipherOnly;
        protected internal bool FDecipherOnly;

        protected internal override void Clear()
		{
				FDigitalSignature = false;
				FNonRepudiation = false;
				FKeyEncipherment = false;
				FDataEncipherment = false;
				FKeyAgreement = false;
				FKeyCertSign = false;
				FCRLSign = false;
				FEncipherOnly = false;
				FDecipherOnly = false;
		}

		protected internal override byte[] GetOID()
		{
			return SB_CERT_OID_KEY_USAGE;
		}

		protected internal override void SetOID(byte[] Value)
		{
//			nothing
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);

			byte[] AValue = null;
			SetLength(ref AValue, 0);
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(0x03, false))
					{
						AValue = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
						int ALen = (AValue != null) ? AValue.Length : 0;
						if (ALen >= 2)
						{
							DigitalSignature = (AValue[1] & 0x80) == 0x80;
							NonRepudiation = (AValue[1] & 0x40) == 0x40;
							KeyEncipherment = (AValue[1] & 0x20) == 0x20;
							DataEncipherment = (AValue[1] & 0x10) == 0x10;
							KeyAgreement = (AValue[1] & 0x08) == 0x08;
							KeyCertSign = (AValue[1] & 0x04) == 0x04;
							CRLSign = (AValue[1] & 0x02) == 0x02;
							EncipherOnly = (AValue[1] & 0x01) == 0x01;
						}
						
						if (ALen >= 3)
						{
							DecipherOnly = (AValue[2] & 0x80) == 0x80;
						}
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				{
					object TempObj = Tag;
					FreeAndNil(ref TempObj);
					Tag = (TElASN1ConstrainedTag)TempObj;
				}
				
			}
		}

		/// <summary>
		/// Specifies if the certificate is used for verifying digital signatures (e.g. those produced when logging on).
		/// DigitalSignature flag value.
		/// </summary>
		public bool DigitalSignature
		{
			get
			{
				return FDigitalSignature;
			}

			set
			{
				FDigitalSignature = value;
			}
		}
		
		/// <summary>
		/// Specifies if the certificate is used for non-repudiation of signed data.
		/// NonRepudiation flag value.
		/// </summary>
		public bool NonRepudiation
		{
			get
			{
				return FNonRepudiation;
			}

			set
			{
				FNonRepudiation = value;
			}
		}
		
		/// <summary>
		/// Specifies if the certificate is used for key encipherment.
		/// KeyEncipherment flag value.
		/// </summary>
		public bool KeyEncipherment
		{
			get
			{
				return FKeyEncipherment;
			}

			set
			{
				FKeyEncipherment = value;
			}
		}
		
		/// <summary>
		/// Specifies if the certificate is used for data encipherment (e.g. when encrypting a smart card PIN that is used for a BIOS-level logon).
		/// DataEncipherment flag value.
		/// </summary>
		public bool DataEncipherment
		{
			get
			{
				return FDataEncipherment;
			}

			set
			{
				FDataEncipherment = value;
			}
		}
		
		/// <summary>
		/// Specifies if the certificate is used for key agreement.
		/// KeyAgreement flag value.
		/// </summary>
		public bool KeyAgreement
		{
			get
			{
				return FKeyAgreement;
			}

			set
			{
				FKeyAgreement = value;
			}
		}
		
		/// <summary>
		/// Specifies if the certificate is used for key certificate signing.
		/// KeyCertSign flag value.
		/// </summary>
		public bool KeyCertSign
		{
			get
			{
				return FKeyCertSign;
			}

			set
			{
				FKeyCertSign = value;
			}
		}
		
		/// <summary>
		/// Specifies if the certificate is used for CRL (Certificate Revocation List) signing.
		/// CRLSign flag value.
		/// </summary>
		public bool CRLSign
		{
			get
			{
				return FCRLSign;
			}

			set
			{
				FCRLSign = value;
			}
		}
		
		/// <summary>
		/// Used in conjunction with the keyAgreement bit.
		/// EncipherOnly flag value.
		/// </summary>
		public bool EncipherOnly
		{
			get
			{
				return FEncipherOnly;
			}

			set
			{
				FEncipherOnly = value;
			}
		}
		
		/// <summary>
		/// Used in conjunction with the keyAgreement bit. When this bit is set, the public key may be used
		/// to (in conjunction with another private key) determine keying information only with the purpose
		/// of data decipherment.
		/// DecipherOnly flag value.
		/// </summary>
	
		public bool DecipherOnly
		{
			get
			{
				return FDecipherOnly;
			}

			set
			{
				FDecipherOnly = value;
			}
		}

	}

	/// <summary>
	/// Represents the Private Key Usage Period standard extension.
	/// </summary>
	/// <remarks>
	/// The TElPrivateKeyUsagePeriodExtension class wraps the Private Key Usage Period extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="SBX509Ext.TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElPrivateKeyUsagePeriodExtension : TElCustomExtension
	{
        protected internal DateTime FNotBefore;
        protected internal DateTime FNotAfter;

        protected internal override void Clear()
		{
			FNotBefore = DateTime.MinValue;
			FNotAfter = DateTime.MaxValue;
		}

		protected internal override byte[] GetOID()
		{
			return SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD;
		}

		protected internal override void SetOID(byte[] Value)
		{
//			nothing
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);

			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
					{
						TElASN1ConstrainedTag AUsagePeriod = (TElASN1ConstrainedTag)Tag.GetField(0);
						int i = 0;
						if (i < AUsagePeriod.Count && AUsagePeriod.GetField(i).CheckType(0x80, false))
						{
							NotBefore = GeneralizedTimeToDateTime(StringOfBytes(((TElASN1SimpleTag)AUsagePeriod.GetField(i)).Content));
							i++;
						}

						if (i < AUsagePeriod.Count && AUsagePeriod.GetField(i).CheckType(0x81, false))
							NotAfter = GeneralizedTimeToDateTime(StringOfBytes(((TElASN1SimpleTag)AUsagePeriod.GetField(i)).Content));
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				{
					object TempObj = Tag;
					FreeAndNil(ref TempObj);
					Tag = (TElASN1ConstrainedTag)TempObj;
				}
				
			}
		}

		/// <summary>
		/// Contains the private key's valid start date.
		/// The date if the private key is valid start.
		/// </summary>
		/// <remarks>
		/// The component of the certificate extension. Removing this extension (as well as all other extensions except
		/// standard ones) is strongly discouraged.
		/// </remarks>
		public DateTime NotBefore
		{
			get
			{
				return FNotBefore;
			}

			set
			{
				FNotBefore = value;
			}
		}

		/// <summary>
		/// Contains the private key's valid end date.
		/// The date if the private key is valid end.
		/// </summary>
		/// <remarks>
		/// The component of the certificate extension. Removing this extension (as well as all other extensions except
		/// standard ones) is strongly discouraged.
		/// </remarks>
		public DateTime NotAfter
		{
			get
			{
				return FNotAfter;
			}

			set
			{
				FNotAfter = value;
			}
		}
	}

	/// <summary>
	/// Represents the Netscape CertType extension - the extension incompatible with the X.509 standard extensions.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeCertTypeExtension class wraps the Netscape CertType extension loaded from the certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="SBX509Ext.TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeCertTypeExtension : TElCustomExtension
	{
		protected internal int FCertType;

		/// <summary>
		/// Resets the object.
		/// </summary>
		protected internal override void Clear()
		{
			base.Clear();
			FCertType = 0;
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);

			byte AValue;
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(0x03, false))
					{
						byte[] TempContent = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
						int TempContentLength = (TempContent != null) ? TempContent.Length : 0;
						if (TempContentLength > 1)
							AValue = ((TElASN1SimpleTag)Tag.GetField(0)).Content[1];
						else
							AValue = 0;
						if (((AValue) & 0x80) == 0x80)
							CertType |= 0x01;
						if (((AValue) & 0x40) == 0x40)
							CertType |= 0x02;
						if (((AValue) & 0x20) == 0x20)
							CertType |= 0x04;
						if (((AValue) & 0x10) == 0x10)
							CertType |= 0x08;
						if (((AValue) & 0x04) == 0x04)
							CertType |= 0x10;
						if (((AValue) & 0x02) == 0x02)
							CertType |= 0x20;
						if (((AValue) & 0x01) == 0x01)
							CertType |= 0x40;
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				{
					object TempObj = Tag;
					FreeAndNil(ref TempObj);
					Tag = (TElASN1ConstrainedTag)TempObj;
				}
				
			}
		}

		/// <summary>
		/// Stores the extension certificate type.
		/// <para>One or more of the following bit flags:</para>
		/// <para>ctSSLClient</para>
		/// <para>ctSSLServer</para>
		/// <para>ctS_MIME</para>
		/// <para>ctObjectSigning</para>
		/// <para>ctSSLCA</para>
		/// <para>ctS_MIMECA</para>
		/// <para>ctObjectSigningCA</para>
		/// </summary>
		public int CertType
		{
			get
			{
				return FCertType;
			}

			set
			{
				FCertType = value;
			}
		}
	}

	/// <summary>
	/// Base class for the string-valued Netscape extensions.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeString : TElCustomExtension
	{
        protected internal string FContent;

        protected internal override void Clear()
		{
			base.Clear();
				SetLength(ref FContent, 0);
		}

		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
				try
				{
					if (Tag.LoadFromBuffer(Value))
					{
						Boolean TempLocal_0; if (Tag.Count == 1) TempLocal_0 = !Tag.GetField(0).IsConstrained; else TempLocal_0 = false; if (TempLocal_0 && (Tag.GetField(0).TagId == SB_ASN1_IA5STRING || Tag.GetField(0).TagId == SB_ASN1_VISIBLESTRING || Tag.GetField(0).TagId == 0x13))
						{
							FContent = SBASN1Tree.__Global.ASN1ReadString(((TElASN1SimpleTag)Tag.GetField(0)).Content, Tag.GetField(0).TagId);
						}
					}
					else
						RaiseInvalidExtensionError();
				}
				finally
				{
					{
						object TempObj = Tag;
						FreeAndNil(ref TempObj);
						Tag = (TElASN1ConstrainedTag)TempObj;
					}
					
				}
		}

		protected internal override byte[] GetOID()
		{
			byte[] Result;
			if (this is TElNetscapeBaseURL)
				Result = SB_CERT_OID_NETSCAPE_BASE_URL;
			else if (this is TElNetscapeRevokeURL)
				Result = SB_CERT_OID_NETSCAPE_REVOKE_URL;
			else if (this is TElNetscapeCARevokeURL)
				Result = SB_CERT_OID_NETSCAPE_CA_REVOKE_URL;
			else if (this is TElNetscapeRenewalURL)
				Result = SB_CERT_OID_NETSCAPE_RENEWAL_URL;
			else if (this is TElNetscapeCAPolicy)
				Result = SB_CERT_OID_NETSCAPE_CA_POLICY;
			else if (this is TElNetscapeServerName)
				Result = SB_CERT_OID_NETSCAPE_SERVER_NAME;
			else if (this is TElNetscapeComment)
				Result = SB_CERT_OID_NETSCAPE_COMMENT;
			else if (this is TElCommonName)
				Result = SBConstants.__Global.SB_CERT_OID_COMMON_NAME;
			else
				Result = EmptyArray();
			return Result;
		}

		/// <summary>
		/// Holds the extension object value.
		/// </summary>
		public string Content
		{
			get
			{
				return FContent;
			}

			set
			{
				FContent = value;
			}
		}
	}

	/// <summary>
	/// Represents the OCSPNoCheck standard extension.
	/// </summary>
	/// <remarks>
	/// The TElOCSPNoCheckExtension class wraps the OCSPNoCheck extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="SBX509Ext.TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElOCSPNoCheckExtension : TElCustomExtension
	{
        protected internal byte[] FNull;

        protected internal override void Clear()
		{
base.Clear();
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);

			if (CompareArrays(Value, FNull) != 0)
				RaiseInvalidExtensionError();
		}

		protected internal override byte[] GetOID()
		{
			return SB_CERT_OID_OCSP_NO_CHECK;
		}

		public TElOCSPNoCheckExtension() : base()
		{
			FNull = SBASN1.__Global.WriteNULL();
		}

		public override void Destroy()
		{
			ReleaseArray(ref FNull);

			base.Destroy();
		}
	}

	/// <summary>
	/// Represents the Netscape's BaseURL extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeBaseURL class wraps the Netscape's BaseURL extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeBaseURL : TElNetscapeString
	{
	}

	/// <summary>
	/// Represents the Netscape's RevokeURL extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeRevokeURL class wraps the Netscape's RevokeURL extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeRevokeURL : TElNetscapeString
	{
	}

	/// <summary>
	/// Represents the Netscape's CARevokeURL extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeCARevokeURL class wraps the Netscape's CARevokeURL extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeCARevokeURL : TElNetscapeString
	{
	}

	/// <summary>
	/// Represents the Netscape's RenewalURL extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeRenewalURL class wraps the Netscape's RenewalURL extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeRenewalURL : TElNetscapeString
	{
	}

	/// <summary>
	/// Represents the Netscape's CAPolicy extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeCAPolicy class wraps the Netscape's CAPolicy extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeCAPolicy : TElNetscapeString
	{
	}
	
	/// <summary>
	/// Represents the Netscape's ServerName/Netscape's SSLServerName extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeServerName class wraps the Netscape's ServerName/Netscape's SSLServerName extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeServerName : TElNetscapeString
	{
	}
	
	/// <summary>
	/// Represents the Netscape's Comment extension.
	/// </summary>
	/// <remarks>
	/// The TElNetscapeComment class wraps the Netscape's Comment extension loaded from or to be added to certificate.
	/// Note that a certificate can contain more then one extension.
	/// The unrecognized by the particular OS extensions will be stored in the <see cref="TElCustomExtension">TElCustomExtension</see> object.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElNetscapeComment : TElNetscapeString
	{
	}

	/// <summary>
	/// Represents the common name string extension.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElCommonName : TElNetscapeString
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElUserNotice : System.IDisposable, SBUtils.IElDisposalTarget
	{
        protected internal string FOrganization;
        protected internal int[] FNoticeNumbers;
        protected internal string FExplicitText;
        protected internal SBUtils.TElDisposalHelper FDisposalHelper;

        protected internal int GetNoticeNumbersCount()
		{
			int Result = FNoticeNumbers != null ? FNoticeNumbers.Length : 0;
			return Result;
		}

		protected internal void SetNoticeNumbersCount(int Value)
		{
				SetLength(ref FNoticeNumbers, Value);
		}

        public int GetNoticeNumbers(int Index)
        {
            int Index_ = Index;
            if (Index_ >= (FNoticeNumbers != null ? FNoticeNumbers.Length : 0))
                throw new EElCertificateError("List index out of bounds");
            int Result = FNoticeNumbers[Index];
            return Result;
        }

        public void SetNoticeNumbers(int Index, int Value)
        {
            int Index_ = Index;
            if (Index_ >= (FNoticeNumbers != null ? FNoticeNumbers.Length : 0))
                throw new EElCertificateError("List index out of bounds");
            FNoticeNumbers[Index] = Value;
        }

        public TElUserNotice() : base()
        {
            FDisposalHelper = new SBUtils.TElDisposalHelper();
        }

        public virtual void Destroy()
		{
			ReleaseString(ref FOrganization);
			ReleaseArray(ref FNoticeNumbers);
			ReleaseString(ref FExplicitText);
		}

        public void Dispose()
        {
            FDisposalHelper.DisposeOfMe(this, true);
        }
		
		public string Organization
		{
			get
			{
				return FOrganization;
			}

			set
			{
				FOrganization = value;
			}
		}
		
		[System.Runtime.CompilerServices.IndexerName("NoticeNumbers")]
		public int this[int Index]
		{
			get
			{
				return GetNoticeNumbers(Index);
			}

			set
			{
				SetNoticeNumbers(Index, value);
			}
		}
		
		public int NoticeNumbersCount
		{
			get
			{
				return GetNoticeNumbersCount();
			}

			set
			{
				SetNoticeNumbersCount(value);
			}
		}
		
		public string ExplicitText
		{
			get
			{
				return FExplicitText;
			}

			set
			{
				FExplicitText = value;
			}
		}

	}
}
