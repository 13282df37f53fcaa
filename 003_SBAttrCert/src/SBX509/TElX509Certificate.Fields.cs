using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBX509Ext;
using SBAlgorithmIdentifier;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBCustomCertStorage;

namespace SBX509
{
	/// <summary>
	/// The plain name fields of a certificate's subject or issuer (the first value of each).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public struct TName
	{
		public string Country;
		public string StateOrProvince;
		public string Locality;
		public string Organization;
		public string OrganizationUnit;
		public string CommonName;
		public string EMailAddress;
	}

	/// <summary>
	/// SubjectPublicKeyInfo: the key's algorithm and the bits of subjectPublicKey (without the
	/// unused-bits byte).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSubjectPublicKeyInfo
	{
		internal TElAlgorithmIdentifier FAlgorithm;
		/// <summary>
		/// Starts empty rather than null so that Length can be read before anything is loaded.
		/// </summary>
		internal byte[] FRawData = new byte[0];

		public TElAlgorithmIdentifier Algorithm
		{
			get { return FAlgorithm; }
		}

		public byte[] RawData
		{
			get { return FRawData; }
		}
	}

	/// <summary>
	/// The fields of TBSCertificate that are not kept elsewhere in the certificate.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElTBSCertificate
	{
		/// <summary>
		/// The version is kept 1-based (3 means v3), while DER stores it 0-based;
		/// ReadTBSCertificate adds one.
		/// </summary>
		internal byte FVersion = 3;
		internal byte[] FSerialNumber = new byte[0];
		internal DateTime FValidFrom;
		internal DateTime FValidTo;
		internal byte[] FIssuerUniqueID = new byte[0];
		internal byte[] FSubjectUniqueID = new byte[0];
		internal TElSubjectPublicKeyInfo SubjectPublicKeyInfo = new TElSubjectPublicKeyInfo();
	}

	/// <summary>
	/// The other part of TElX509Certificate: its fields, loading from DER and PEM, saving, the
	/// getters and setters of the first part, the key material and the signature check.
	/// </summary>
	public partial class TElX509Certificate : SBUtils.TSBControlBase
	{
		protected internal TElTBSCertificate FtbsCertificate = new TElTBSCertificate();
		protected internal byte[] FTBSData = new byte[0];
		protected internal TElAlgorithmIdentifier FSignatureAlgorithm;
		protected internal byte[] FSignatureValue = new byte[0];
		protected internal TElRelativeDistinguishedName FSubjectRDN = new TElRelativeDistinguishedName();
		protected internal TElRelativeDistinguishedName FIssuerRDN = new TElRelativeDistinguishedName();
		protected internal TName FSubjectName;
		protected internal TName FIssuerName;
		protected internal TName FNewSubject;
		protected internal TName FNewIssuer;
		protected internal TElCertificateExtensions FCertificateExtensions = new TElCertificateExtensions();
		protected internal TElPublicKeyMaterial FKeyMaterial;
		protected internal bool FUseUTF8;
		protected internal int FBelongsTo;
		protected internal bool FCAAvailable;
		protected internal TElBaseCertStorage FCertStorage;
		protected internal string FStorageName = "";
		protected internal bool FStrictMode;
		protected internal TElX509CertificateChain FChain;
		protected internal bool FNegativeSerial;
		protected internal bool FReportErrorOnPartialLoad;
		protected internal TElCustomCryptoProvider FCryptoProvider;
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal bool FIgnoreVersion;
		protected internal string FPKCS11Label = "";
		protected internal UInt64 FPKCS11Handle;
		protected internal byte[] FPKCS11ObjectID = new byte[0];
		protected internal IntPtr FCertHandle = IntPtr.Zero;
		protected internal string FFriendlyName = "";

		public TElX509Certificate() : this((SBUtils.TSBComponentBase)null)
		{
		}

		/// <summary>
		/// Reads a DER certificate: tbsCertificate, signatureAlgorithm, signatureValue. Throws
		/// EElCertificateError (20493) on data that is not one.
		/// </summary>
		public void LoadFromBuffer(byte[] Buffer)
		{
			// A null buffer passes size 0, which the overload below rejects with 20493.
			LoadFromBuffer(Buffer, (Buffer != null) ? Buffer.Length : 0);
		}

		public void LoadFromBuffer(byte[] Buffer, int Size)
		{
			// Size may be less than Buffer.Length; only the first Size bytes are parsed.
			if (Buffer == null || Size <= 0 || Size > Buffer.Length)
				throw new EElCertificateError(20493, "Invalid certificate data");
			TElASN1ConstrainedTag Root = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				// Only the first top-level element is used; anything after it is ignored.
				if (!Root.LoadFromBuffer(Buffer, 0, Size) || Root.Count < 1 || !Root.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					throw new EElCertificateError(20493, "Invalid certificate data");
				TElASN1ConstrainedTag Cert = (TElASN1ConstrainedTag)Root.GetField(0);
				if (Cert.Count != 3 || !Cert.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) ||
					!Cert.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Cert.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_BIT_STRING, false))
					throw new EElCertificateError(20493, "Invalid certificate data");
				// The TBS part is read first. If it throws, FTBSData, the signature and FPData
				// keep their old values, while the name and TBS fields may already hold new ones.
				ReadTBSCertificate((TElASN1ConstrainedTag)Cert.GetField(0));
				// These exact tbsCertificate bytes are what ValidateWithCA verifies. Do not
				// rebuild them from the parsed fields.
				FTBSData = SBX509Ext.__Global.TagToBytes(Cert.GetField(0));
				// The old algorithm is freed before it is replaced, so reloading does not leak it.
				FreeAlgorithm(ref FSignatureAlgorithm);
				FSignatureAlgorithm = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)Cert.GetField(1));
				FSignatureValue = BitStringBits(((TElASN1SimpleTag)Cert.GetField(2)).Content);
				// FPData is what SaveToBuffer, Equals and Assign work from.
				FPData = SBX509Ext.__Global.TagToBytes(Cert);
				FAllSize = FPData.Length;
			}
			catch (EElCertificateError)
			{
				// The library's own errors pass through unchanged. Other exceptions are rethrown
				// only when DefaultExceptionHandler says so; otherwise they become 20493.
				throw;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				throw new EElCertificateError(20493, "Invalid certificate data");
			}
			finally
			{
				Root.Free();
			}
		}

		private static void FreeAlgorithm(ref TElAlgorithmIdentifier Alg)
		{
			if (Alg != null)
			{
				object Obj = Alg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Alg = null;
			}
		}

		/// <summary>
		/// Drops the leading unused-bits byte and keeps the rest as it is, e.g. 00 AB CD gives AB
		/// CD. Empty content gives an empty array.
		/// </summary>
		private static byte[] BitStringBits(byte[] Content)
		{
			if (Content == null || Content.Length < 1)
				return new byte[0];
			byte[] Result = new byte[Content.Length - 1];
			SBUtils.__Global.SBMove(Content, 1, Result, 0, Result.Length);
			return Result;
		}

		private void ReadTBSCertificate(TElASN1ConstrainedTag Tbs)
		{
			int I = 0;
			// With no [0] tag, the version is v1, which DER leaves out as the default.
			FtbsCertificate.FVersion = 1;
			if (I < Tbs.Count && Tbs.GetField(I).CheckType(0xA0, true))
			{
				TElASN1ConstrainedTag V = (TElASN1ConstrainedTag)Tbs.GetField(I);
				if (V.Count != 1 || !V.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
					throw new EElCertificateError(20493, "Invalid certificate data");
				int Ver = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)V.GetField(0));
				// Ver 0..2 maps to v1..v3. With FIgnoreVersion set, any value is taken and the
				// byte cast wraps, e.g. 255 gives 0.
				if ((Ver < 0 || Ver > 2) && !FIgnoreVersion)
					throw new EElCertificateError(20493, "Invalid certificate data");
				FtbsCertificate.FVersion = (byte)(Ver + 1);
				I++;
			}
			// After the optional version there must be six fields: serial, signature, issuer,
			// validity, subject and key info. This check keeps every GetField below in range.
			if (Tbs.Count < I + 6)
				throw new EElCertificateError(20493, "Invalid certificate data");
			// serialNumber
			if (!Tbs.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				throw new EElCertificateError(20493, "Invalid certificate data");
			FtbsCertificate.FSerialNumber = SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Tbs.GetField(I)).Content);
			// The top bit of the first content byte marks a negative INTEGER, e.g. 0x80.
			FNegativeSerial = FtbsCertificate.FSerialNumber.Length > 0 && (FtbsCertificate.FSerialNumber[0] & 0x80) != 0;
			I++;
			// signature (repeats signatureAlgorithm)
			if (!Tbs.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				throw new EElCertificateError(20493, "Invalid certificate data");
			// The inner signature algorithm is checked for type only and not kept;
			// FSignatureAlgorithm comes from the outer field.
			I++;
			// issuer
			if (!Tbs.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				throw new EElCertificateError(20493, "Invalid certificate data");
			ReadRDN((TElASN1ConstrainedTag)Tbs.GetField(I), FIssuerRDN);
			FIssuerName = NameOf(FIssuerRDN);
			I++;
			// validity
			if (!Tbs.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || ((TElASN1ConstrainedTag)Tbs.GetField(I)).Count != 2)
				throw new EElCertificateError(20493, "Invalid certificate data");
			// Validity must hold exactly two times: notBefore, then notAfter.
			FtbsCertificate.FValidFrom = ReadTime(((TElASN1ConstrainedTag)Tbs.GetField(I)).GetField(0));
			FtbsCertificate.FValidTo = ReadTime(((TElASN1ConstrainedTag)Tbs.GetField(I)).GetField(1));
			I++;
			// subject
			if (!Tbs.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				throw new EElCertificateError(20493, "Invalid certificate data");
			ReadRDN((TElASN1ConstrainedTag)Tbs.GetField(I), FSubjectRDN);
			FSubjectName = NameOf(FSubjectRDN);
			I++;
			// subjectPublicKeyInfo
			if (!Tbs.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				throw new EElCertificateError(20493, "Invalid certificate data");
			TElASN1ConstrainedTag Spki = (TElASN1ConstrainedTag)Tbs.GetField(I);
			if (Spki.Count != 2 || !Spki.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Spki.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_BIT_STRING, false))
				throw new EElCertificateError(20493, "Invalid certificate data");
			FreeAlgorithm(ref FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm);
			FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)Spki.GetField(0));
			FtbsCertificate.SubjectPublicKeyInfo.FRawData = BitStringBits(((TElASN1SimpleTag)Spki.GetField(1)).Content);
			I++;
			// issuerUniqueID [1], subjectUniqueID [2], extensions [3]
			FtbsCertificate.FIssuerUniqueID = new byte[0];
			FtbsCertificate.FSubjectUniqueID = new byte[0];
			FCertificateExtensions.ClearExtensions();
			// 0x81 and 0x82 are the implicit [1] and [2] BIT STRINGs, and 0xA3 is the constructed
			// [3]. They are taken in any order; a repeat overwrites the earlier one, and other
			// tags are skipped.
			for (; I < Tbs.Count; I++)
			{
				TElASN1CustomTag F = Tbs.GetField(I);
				if (F.CheckType(0x81, false))
					FtbsCertificate.FIssuerUniqueID = BitStringBits(((TElASN1SimpleTag)F).Content);
				else if (F.CheckType(0x82, false))
					FtbsCertificate.FSubjectUniqueID = BitStringBits(((TElASN1SimpleTag)F).Content);
				else if (F.CheckType(0xA3, true))
				{
					TElASN1ConstrainedTag Ext = (TElASN1ConstrainedTag)F;
					// [3] must wrap exactly one SEQUENCE of extensions.
					if (Ext.Count != 1 || !Ext.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) ||
						!FCertificateExtensions.LoadFromTag((TElASN1ConstrainedTag)Ext.GetField(0)))
						throw new EElCertificateError(20493, "Invalid certificate data");
				}
			}
			// Runs last, once the key info has been read.
			LoadKeyMaterial();
		}

		private static TName NameOf(TElRelativeDistinguishedName RDN)
		{
			TName Result = new TName();
			Result.Country = RDN.GetFirstStringValueByOID(SBUtils.__Global.BytesOfString("U\x04\x06"));
			Result.StateOrProvince = RDN.GetFirstStringValueByOID(SBUtils.__Global.BytesOfString("U\x04\x08"));
			Result.Locality = RDN.GetFirstStringValueByOID(SBUtils.__Global.BytesOfString("U\x04\x07"));
			Result.Organization = RDN.GetFirstStringValueByOID(SBUtils.__Global.BytesOfString("U\x04\x0A"));
			Result.OrganizationUnit = RDN.GetFirstStringValueByOID(SBUtils.__Global.BytesOfString("U\x04\x0B"));
			Result.CommonName = RDN.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
			Result.EMailAddress = RDN.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_EMAIL);
			return Result;
		}

		// Public key algorithm codes, as SBConstants' GetPKAlgorithmByOID gives them.
		private const int CertAlgRSA = 0;
		private const int CertAlgDSA = 4;
		private const int CertAlgRSAPSS = 11;
		private const int CertAlgRSAOAEP = 12;
		private const int CertAlgEC = 21;

		/// <summary>
		/// Makes the key material of subjectPublicKeyInfo: the algorithm's parameters, then the
		/// public key. A key the library can not take leaves KeyMaterial empty.
		/// </summary>
		private void LoadKeyMaterial()
		{
			// The old key is freed first, so a failed load leaves KeyMaterial null rather than
			// holding the previous certificate's key.
			if (FKeyMaterial != null)
			{
				object Obj = FKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FKeyMaterial = null;
			}
			TElPublicKeyMaterial Material = null;
			try
			{
				switch (GetPublicKeyAlgorithm())
				{
					case CertAlgRSA:
					case CertAlgRSAPSS:
					case CertAlgRSAOAEP:
						Material = new TElRSAKeyMaterial(FCryptoProvider);
						break;
					case CertAlgDSA:
						Material = new TElDSAKeyMaterial(FCryptoProvider);
						break;
					case CertAlgEC:
						Material = new TElECKeyMaterial(FCryptoProvider);
						break;
					default:
						// For other algorithms KeyMaterial stays null; finally still runs, with
						// nothing to free.
						return;
				}
				Material.LoadParameters(FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm);
				byte[] Raw = FtbsCertificate.SubjectPublicKeyInfo.FRawData;
				Material.LoadPublic(Raw, 0, Raw.Length);
				FKeyMaterial = Material;
				// Cleared once it has been handed over, so that finally frees only a material that
				// failed to load.
				Material = null;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				// With FReportErrorOnPartialLoad off, a key that fails to load is dropped and the
				// certificate loads without key material.
				if (FReportErrorOnPartialLoad)
					throw new EElCertificateError(20493, "Invalid certificate data");
			}
			finally
			{
				if (Material != null)
					Material.Free();
			}
		}

		/// <summary>
		/// The certificate's DER bytes; false (with Size set to the size needed) when Buffer is
		/// shorter.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			// Size carries the room in. Both it and Buffer.Length must cover FAllSize; e.g. a
			// 1200-byte certificate with Size 1000 returns false and sets Size to 1200.
			if (Buffer == null || Size < FAllSize || Buffer.Length < FAllSize)
			{
				Size = FAllSize;
				return false;
			}
			SBUtils.__Global.SBMove(FPData, 0, Buffer, 0, FAllSize);
			Size = FAllSize;
			return true;
		}

		/// <summary>
		/// Reads a "CERTIFICATE" PEM block; returns the SBPEM result code (0 on success).
		/// </summary>
		public int LoadFromBufferPEM(byte[] Buffer, string PassPhrase)
		{
			string Header = null;
			int DataSize = 0;
			byte[] Data = null;
			// The first call's result is ignored; only the DataSize it reports is used to size
			// Data before the real decode.
			SBPEM.__Global.Decode(Buffer, ref Data, PassPhrase, ref DataSize, ref Header);
			SBUtils.__Global.SetLength(ref Data, DataSize);
			int Result = SBPEM.__Global.Decode(Buffer, ref Data, PassPhrase, ref DataSize, ref Header);
			if (Result != 0)
				return Result;
			// Trims Data to the bytes actually decoded.
			SBUtils.__Global.SetLength(ref Data, DataSize);
			// Decoded data that is not a certificate throws EElCertificateError here instead of
			// returning a code.
			LoadFromBuffer(Data);
			return 0;
		}

		public bool SaveToBufferPEM(ref byte[] Buffer, ref int Size, string PassPhrase = "")
		{
			byte[] Out = null;
			int OutSize = 0;
			// A null or empty passphrase writes an unencrypted block.
			bool Encrypt = !String.IsNullOrEmpty(PassPhrase);
			SBPEM.__Global.Encode(FPData, ref Out, ref OutSize, "CERTIFICATE", Encrypt, PassPhrase);
			SBUtils.__Global.SetLength(ref Out, OutSize);
			// The first call only sizes Out; this one writes into it.
			if (!SBPEM.__Global.Encode(FPData, ref Out, ref OutSize, "CERTIFICATE", Encrypt, PassPhrase))
				return false;
			if (Buffer == null || Buffer.Length < OutSize || Size < OutSize)
			{
				Size = OutSize;
				return false;
			}
			SBUtils.__Global.SBMove(Out, 0, Buffer, 0, OutSize);
			Size = OutSize;
			return true;
		}

		/// <summary>
		/// Checks the signature of a self-signed certificate with its own key.
		/// </summary>
		public bool Validate()
		{
			return ValidateWithCA(this);
		}

		/// <summary>
		/// Checks this certificate's signature with the key of CACertificate, which must have
		/// issued it (its subject is this certificate's issuer).
		/// </summary>
		public bool ValidateWithCA(TElX509Certificate CACertificate)
		{
			// Returns false rather than throwing when there is no CA key, no signature algorithm,
			// or no loaded TBS data.
			if (CACertificate == null || CACertificate.FKeyMaterial == null || FSignatureAlgorithm == null || FTBSData.Length == 0)
				return false;
			// The names must match before any cryptography runs; for a certificate that is not
			// self-signed, Validate fails here.
			if (!SBRDN.__Global.CompareRDN(FIssuerRDN, CACertificate.FSubjectRDN))
				return false;
			TElPublicKeyCrypto Verify = null;
			try
			{
				TElPublicKeyCryptoFactory Factory = new TElPublicKeyCryptoFactory((TElCustomCryptoProvider)null);
				try
				{
					// The factory is freed as soon as the instance is made; the instance outlives
					// it.
					Verify = Factory.CreateInstance(FSignatureAlgorithm.Algorithm);
				}
				finally
				{
					Factory.Free();
				}
				if (Verify == null)
					return false;
				// RSA signatures are checked with the digest algorithm prefix included.
				if (Verify is TElRSAPublicKeyCrypto)
					((TElRSAPublicKeyCrypto)Verify).UseAlgorithmPrefix = true;
				Verify.LoadParameters(FSignatureAlgorithm);
				Verify.KeyMaterial = CACertificate.FKeyMaterial;
				// A result of 0 means the signature holds; every other code gives false.
				return Verify.VerifyDetached(FTBSData, 0, FTBSData.Length, FSignatureValue, 0, FSignatureValue.Length) == 0;
			}
			catch (Exception E)
			{
				// Errors during verification give false unless DefaultExceptionHandler asks for a
				// rethrow.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return false;
			}
			finally
			{
				if (Verify != null)
					Verify.Free();
			}
		}

		public bool Equals(TElX509Certificate Other)
		{
			// Equality is byte equality of the whole DER encoding.
			return Other != null && SBUtils.__Global.CompareContent(FPData, Other.FPData);
		}

		public void Assign(TElX509Certificate Source)
		{
			// Assign re-parses Source's DER under this object's own FIgnoreVersion and
			// FReportErrorOnPartialLoad. When Source holds no data, only the raw bytes are cleared
			// and the other fields keep their values.
			if (Source.FAllSize > 0)
				LoadFromBuffer(Source.FPData);
			else
			{
				FPData = new byte[0];
				FAllSize = 0;
			}
			FStorageName = Source.FStorageName;
			FBelongsTo = Source.FBelongsTo;
		}

		public TElX509Certificate Clone()
		{
			// The clone has no owner.
			TElX509Certificate Result = new TElX509Certificate((SBUtils.TSBComponentBase)null);
			Result.Assign(this);
			return Result;
		}

		protected internal int GetSignatureAlgorithm()
		{
			return (FSignatureAlgorithm != null) ? FSignatureAlgorithm.Algorithm : SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
		}

		protected internal byte GetVersion()
		{
			return FtbsCertificate.FVersion;
		}

		protected internal void SetVersion(byte Value)
		{
			FtbsCertificate.FVersion = Value;
		}

		protected internal byte[] GetSerialNumber()
		{
			// Returns a copy, so changing it leaves the stored serial as it is.
			return SBUtils.__Global.CloneArray(FtbsCertificate.FSerialNumber);
		}

		protected internal void SetSerialNumber(byte[] Value)
		{
			FtbsCertificate.FSerialNumber = SBUtils.__Global.CloneArray(Value);
			// FNegativeSerial is recomputed together with the value so the two stay in step.
			FNegativeSerial = Value != null && Value.Length > 0 && (Value[0] & 0x80) != 0;
		}

		protected internal DateTime GetValidFrom()
		{
			return FtbsCertificate.FValidFrom;
		}

		protected internal void SetValidFrom(DateTime Value)
		{
			FtbsCertificate.FValidFrom = Value;
		}

		protected internal DateTime GetValidTo()
		{
			return FtbsCertificate.FValidTo;
		}

		protected internal void SetValidTo(DateTime Value)
		{
			FtbsCertificate.FValidTo = Value;
		}

		protected internal IntPtr GetCertHandle()
		{
			return FCertHandle;
		}

		protected internal void SetCertHandle(IntPtr Value)
		{
			FCertHandle = Value;
		}

		protected internal string GetFriendlyName()
		{
			return FFriendlyName;
		}

		protected internal void SetFriendlyName(string Value)
		{
			FFriendlyName = Value;
		}

		protected internal byte[] GetIssuerUniqueID()
		{
			return FtbsCertificate.FIssuerUniqueID;
		}

		protected internal byte[] GetSubjectUniqueID()
		{
			return FtbsCertificate.FSubjectUniqueID;
		}

		protected internal int GetPublicKeyAlgorithm()
		{
			TElAlgorithmIdentifier Alg = FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm;
			return (Alg != null) ? Alg.Algorithm : SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
		}

		protected internal TElAlgorithmIdentifier GetPublicKeyAlgorithmIdentifier()
		{
			return FtbsCertificate.SubjectPublicKeyInfo.FAlgorithm;
		}

		protected internal bool GetPrivateKeyExists()
		{
			return FKeyMaterial != null && FKeyMaterial.SecretKey;
		}

		protected internal bool GetPrivateKeyExtractable()
		{
			// Reports the same as GetPrivateKeyExists.
			return GetPrivateKeyExists();
		}

		protected internal bool GetCertificateSelfSigned()
		{
			// Compares names only; no signature is checked here.
			return SBRDN.__Global.CompareRDN(FIssuerRDN, FSubjectRDN);
		}

		/// <summary>
		/// RSA keys encrypt; a key usage extension, when present, must allow key or data
		/// encipherment.
		/// </summary>
		protected internal bool GetCanEncrypt()
		{
			// Only plain RSA (code 0) counts; RSA-PSS and RSA-OAEP keys give false.
			if (GetPublicKeyAlgorithm() != CertAlgRSA)
				return false;
			if ((FCertificateExtensions.Included & (int)TSBExtensionIncludedFlags.eiKeyUsage) != 0)
				return FCertificateExtensions.KeyUsage.KeyEncipherment || FCertificateExtensions.KeyUsage.DataEncipherment;
			return true;
		}

		protected internal bool GetCanSign()
		{
			// Any loaded key can sign unless a key usage extension leaves out both signing bits.
			if (FKeyMaterial == null)
				return false;
			if ((FCertificateExtensions.Included & (int)TSBExtensionIncludedFlags.eiKeyUsage) != 0)
				return FCertificateExtensions.KeyUsage.DigitalSignature || FCertificateExtensions.KeyUsage.NonRepudiation;
			return true;
		}

		protected internal void SetPKCS11ObjectID(byte[] Value)
		{
			FPKCS11ObjectID = SBUtils.__Global.CloneArray(Value);
		}

		public new class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElX509Certificate); }
			}

			public virtual object @new(SBUtils.TSBComponentBase Owner)
			{
				return new TElX509Certificate(Owner);
			}
		}
	}

	/// <summary>
	/// A certificate chain: the certificates in order, from the end entity on.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElX509CertificateChain : TSBDisposableBase
	{
		protected internal System.Collections.ArrayList FCertificates = new System.Collections.ArrayList();

		public int Add(TElX509Certificate Certificate)
		{
			// The certificate records this chain; adding it to another chain later replaces that
			// link.
			Certificate.Chain = this;
			return FCertificates.Add(Certificate);
		}

		public int Count
		{
			get { return FCertificates.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public TElX509Certificate this[int Index]
		{
			get { return (TElX509Certificate)FCertificates[Index]; }
		}

		/// <summary>
		/// True when each certificate is issued by the next, by name and signature.
		/// </summary>
		public bool Validate()
		{
			// Checks the pairs (0,1), (1,2) and so on; the last certificate's own signature is not
			// checked. An empty chain gives false, and a single certificate gives true without any
			// check.
			for (int I = 0; I + 1 < Count; I++)
				if (!this[I].ValidateWithCA(this[I + 1]))
					return false;
			return Count > 0;
		}
	}

	/// <summary>
	/// The outcome of validating a certificate.
	/// </summary>
	public enum TSBCertificateValidity
	{
		cvOk,
		cvSelfSigned,
		cvInvalid,
		cvStorageError,
		cvChainUnvalidated
	}

	public partial class __Global
	{
		/// <summary>
		/// The serial number as the certificate carries it (INTEGER content).
		/// </summary>
		public static byte[] GetOriginalSerialNumber(TElX509Certificate Certificate)
		{
			return SBUtils.__Global.CloneArray(Certificate.FtbsCertificate.FSerialNumber);
		}

		/// <summary>
		/// True when Serial is the certificate's serial number; leading zero bytes do not count.
		/// </summary>
		public static bool SerialNumberCorresponds(TElX509Certificate Certificate, byte[] Serial)
		{
			// E.g. 00 00 7F matches 7F.
			return SBUtils.__Global.CompareContent(TrimZeros(Certificate.FtbsCertificate.FSerialNumber), TrimZeros(Serial));
		}

		private static byte[] TrimZeros(byte[] V)
		{
			int I = 0;
			// Stops one byte short of the end so that an all-zero value keeps one byte: 00 00
			// becomes 00. A null value gives an empty array.
			while (V != null && I < V.Length - 1 && V[I] == 0)
				I++;
			byte[] Result = new byte[(V == null) ? 0 : V.Length - I];
			if (Result.Length > 0)
				SBUtils.__Global.SBMove(V, I, Result, 0, Result.Length);
			return Result;
		}
	}

	public class Unit : __Global
	{
	}
}
