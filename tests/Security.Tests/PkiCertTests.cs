using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using SBX509;
using SBX509Ext;
using SBASN1Tree;
using SBCRL;
using SBAttrCert;

namespace Security.Tests
{
	internal static class PkiCertLoad
	{
		public static TElX509Certificate LoadPem(this PkiCertFixture F, string Name)
		{
			var C = new TElX509Certificate();
			Assert.Equal(0, C.LoadFromBufferPEM(F.Read(Name), ""));
			return C;
		}
	}

	public class PkiCertTests : IClassFixture<PkiCertFixture>
	{
		private readonly PkiCertFixture F;

		public PkiCertTests(PkiCertFixture Fixture)
		{
			F = Fixture;
		}

		[Fact]
		public void CertificateLoadsFromDerAndPemWithItsFields()
		{
			var Der = new TElX509Certificate();
			Der.LoadFromBuffer(F.Read("leaf.der"));
			var Pem = F.LoadPem("leaf.pem");
			Assert.Equal(Der.CertificateBinary, Pem.CertificateBinary);
			Assert.Equal(F.Read("leaf.der"), Der.CertificateBinary);
			Assert.Equal(3, Der.Version);
			Assert.Equal(new byte[] { 0x00, 0xDE, 0xAD, 0xBE, 0xEF, 0x01 }, Der.SerialNumber);
			Assert.Equal("www.example.com/Leaf GmbH/Web/Berlin/DE/admin@example.com", string.Join("/", Der.SubjectName.CommonName, Der.SubjectName.Organization, Der.SubjectName.OrganizationUnit, Der.SubjectName.Locality, Der.SubjectName.Country, Der.SubjectName.EMailAddress));
			Assert.Equal("Test CA/Test Org", Der.IssuerName.CommonName + "/" + Der.IssuerName.Organization);
			Assert.False(Der.SelfSigned);
			Assert.InRange((Der.ValidTo - Der.ValidFrom).TotalDays, 9.99, 10.01);
			Assert.InRange((DateTime.UtcNow - Der.ValidFrom).TotalMinutes, -5, 60);
			Assert.Equal(0, Der.PublicKeyAlgorithm);
			Assert.Equal(2048, Der.KeyMaterial.Bits);
			// extensions
			TElCertificateExtensions E = Der.Extensions;
			foreach (var Flag in new[] { TSBExtensionIncludedFlags.eiBasicConstraints, TSBExtensionIncludedFlags.eiKeyUsage, TSBExtensionIncludedFlags.eiExtKeyUsage, TSBExtensionIncludedFlags.eiSubjectAlternativeName, TSBExtensionIncludedFlags.eiCRLDistributionPoints, TSBExtensionIncludedFlags.eiAuthorityInformationAccess, TSBExtensionIncludedFlags.eiSubjectKeyIdentifier, TSBExtensionIncludedFlags.eiAuthorityKeyIdentifier })
				Assert.True((E.Included & (int)Flag) != 0, Flag.ToString());
			Assert.True(E.BasicConstraints.Critical && !E.BasicConstraints.CA);
			Assert.True(E.KeyUsage.DigitalSignature && E.KeyUsage.KeyEncipherment && !E.KeyUsage.KeyCertSign);
			Assert.True(E.ExtendedKeyUsage.ServerAuthentication && E.ExtendedKeyUsage.ClientAuthentication && !E.ExtendedKeyUsage.CodeSigning);
			TElGeneralNames San = E.SubjectAlternativeName.Content;
			Assert.Equal("www.example.com", San[San.FindNameByType(TSBGeneralName.gnDNSName, 0)].DNSName);
			Assert.Equal("admin@example.com", San[San.FindNameByType(TSBGeneralName.gnRFC822Name, 0)].RFC822Name);
			Assert.Equal("192.0.2.7", San[San.FindNameByType(TSBGeneralName.gnIPAddress, 0)].IpAddress);
			Assert.Equal("https://example.com/", San[San.FindNameByType(TSBGeneralName.gnUniformResourceIdentifier, 0)].UniformResourceIdentifier);
			Assert.Equal("http://crl.example.com/ca.crl", E.CRLDistributionPoints[0].Name[0].UniformResourceIdentifier);
			Assert.Equal("http://ocsp.example.com/", E.AuthorityInformationAccess[0].AccessLocation.UniformResourceIdentifier);
			Assert.Equal((byte[])SBX509Ext.__Global.SB_OID_ACCESS_METHOD_OCSP, E.AuthorityInformationAccess[0].AccessMethod);
			var Ca = F.LoadPem("ca.pem");
			Assert.Equal(Ca.Extensions.SubjectKeyIdentifier.KeyIdentifier, E.AuthorityKeyIdentifier.KeyIdentifier);
			// saved PEM reads back the same
			byte[] Out = null; int Size = 0;
			Assert.False(Der.SaveToBufferPEM(ref Out, ref Size, ""));
			Out = new byte[Size];
			Assert.True(Der.SaveToBufferPEM(ref Out, ref Size, ""));
			var Back = new TElX509Certificate();
			Assert.Equal(0, Back.LoadFromBufferPEM(Out, ""));
			Assert.True(Back.Equals(Der));
			Assert.Throws<EElCertificateError>(() => new TElX509Certificate().LoadFromBuffer(F.Read("leaf.der").Take(100).ToArray()));
		}

		[Fact]
		public void SignatureChecksAgainstTheIssuerOnly()
		{
			var Leaf = F.LoadPem("leaf.pem");
			var Ca = F.LoadPem("ca.pem");
			Assert.True(Ca.SelfSigned && Ca.Validate());
			Assert.True(Leaf.ValidateWithCA(Ca));
			// same name, other key
			Assert.False(Leaf.ValidateWithCA(F.LoadPem("other.pem")));
			// not the issuer by name
			Assert.False(Ca.ValidateWithCA(Leaf));
			Assert.False(Leaf.Validate());
			// the same with EC keys
			var EcLeaf = F.LoadPem("ecleaf.pem");
			var EcCa = F.LoadPem("ecca.pem");
			Assert.Equal(21, EcLeaf.PublicKeyAlgorithm);
			Assert.True(EcCa.Validate() && EcLeaf.ValidateWithCA(EcCa));
			Assert.False(EcLeaf.ValidateWithCA(Ca));
		}
	}

	// A CRL class that reaches what LoadFromBuffer does after its licence check, and the to-be-signed part SaveToBuffer's data comes from.
	public class PkiOpenCRL : TElCertificateRevocationList
	{
		public int Parse(byte[] Der)
		{
			TElASN1ConstrainedTag Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Der));
			return ParseCertList((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Root.GetField(0)).GetField(0));
		}

		public byte[] Tbs(byte[] SignatureAlgorithm)
		{
			TElASN1ConstrainedTag Alg = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Alg.LoadFromBuffer(SignatureAlgorithm));
			FSignatureAlgorithm = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)Alg.GetField(0));
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			SaveCertList(Tag, null);
			byte[] Out = null; int Size = 0;
			Tag.SaveToBuffer(ref Out, ref Size); Out = new byte[Size]; Tag.SaveToBuffer(ref Out, ref Size);
			return Out;
		}
	}

	public class PkiCrlTests : IClassFixture<PkiCertFixture>
	{
		private readonly PkiCertFixture F;

		public PkiCrlTests(PkiCertFixture Fixture)
		{
			F = Fixture;
		}

		[Fact]
		public void GuardedCrlCallsRefuseWithoutALicence()
		{
			var Crl = new TElCertificateRevocationList();
			var Leaf = F.LoadPem("leaf.pem");
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Crl.LoadFromBuffer(F.Read("crl.der")));
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Crl.Add(Leaf));
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Crl.Validate(F.LoadPem("ca.pem")));
			Assert.Equal(0, Crl.Count);
		}

		[Fact]
		public void CrlIsBuiltSavedReloadedAndFindsARevokedSerial()
		{
			var Leaf = F.LoadPem("leaf.pem");
			var Ca = F.LoadPem("ca.pem");
			// openssl's CRL
			var Crl = new PkiOpenCRL();
			Assert.Equal(0, Crl.Parse(F.Read("crl.der")));
			Assert.Equal("Test CA", Crl.Issuer.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME));
			Assert.Equal(1, Crl.Count);
			Assert.Equal(0, Crl.IndexOf(Leaf));
			Assert.Equal(-1, Crl.IndexOf(Ca));
			Assert.Equal(TSBRevocationReason.crKeyCompromise, Crl[0].Extensions.ReasonCode.Reason);
			Assert.Equal(new byte[] { 5 }, Crl.Extensions.CRLNumber.Number);
			Assert.InRange((Crl.NextUpdate - Crl.ThisUpdate).TotalDays, 6.99, 7.01);
			// built here: two serials, signed with the CA key, checked by openssl and read back
			var Own = new PkiOpenCRL();
			Own.Issuer.Assign(Ca.SubjectRDN);
			Own.ThisUpdate = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			Own.NextUpdate = new DateTime(2060, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			Assert.Equal(0, Own.Add(new byte[] { 0x01, 0x23 }));
			Assert.Equal(1, Own.Add(Leaf.SerialNumber));
			Assert.Equal(-1, Own.Add(Leaf.SerialNumber));
			byte[] Sha256Rsa = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B, 0x05, 0x00 };
			byte[] Tbs = Own.Tbs(Sha256Rsa);
			File.WriteAllBytes(Path.Combine(F.Dir, "tbs.der"), Tbs);
			F.Run("dgst -sha256 -sign ca.key -out tbs.sig tbs.der");
			byte[] Sig = new byte[] { 0 }.Concat(F.Read("tbs.sig")).ToArray();
			byte[] Der = SBASN1.__Global.WriteArraySequence(new byte[][] { Tbs, Sha256Rsa, SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_BIT_STRING, Sig) });
			File.WriteAllBytes(Path.Combine(F.Dir, "own.der"), Der);
			F.Run("crl -inform DER -in own.der -CAfile ca.pem -noout");
			var Back = new PkiOpenCRL();
			Assert.Equal(0, Back.Parse(Der));
			Assert.Equal(2, Back.Count);
			Assert.Equal(1, Back.IndexOf(Leaf));
			Assert.Equal(new DateTime(2060, 1, 1), Back.NextUpdate);
			Assert.True(Back.SameCRL(Own, false));
		}

		[Fact]
		public void CrlReadSavedAndReadAgainKeepsItsExtensions()
		{
			// openssl's CRL with freshestCRL, and entries with an invalidity date and a hold instruction
			File.WriteAllText(Path.Combine(F.Dir, "ext.txt"), "R\t300101000000Z\t240101000000Z,keyTime,20240102030405Z\t0A\tunknown\t/CN=a\nR\t300101000000Z\t240101000000Z,holdInstruction,holdInstructionCallIssuer\t0B\tunknown\t/CN=b\n");
			File.WriteAllText(Path.Combine(F.Dir, "ext.cnf"), File.ReadAllText(Path.Combine(F.Dir, "ca.cnf")).Replace("index.txt", "ext.txt") + "crl_extensions=x\n[x]\nfreshestCRL=URI:http://crl.example.com/delta.crl\n");
			F.Run("ca -config ext.cnf -gencrl -out ext.pem");
			F.Run("crl -in ext.pem -outform DER -out ext.der");
			var Crl = new PkiOpenCRL();
			Assert.Equal(0, Crl.Parse(F.Read("ext.der")));
			byte[] Tbs = Crl.Tbs(new byte[] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B, 0x05, 0x00 });
			TElASN1ConstrainedTag Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(F.Read("ext.der")));
			Assert.Equal(((TElASN1ConstrainedTag)Root.GetField(0)).GetField(0).TagSize, Tbs.Length);
			var Back = new PkiOpenCRL();
			Assert.Equal(0, Back.Parse(SBASN1.__Global.WriteArraySequence(new byte[][] { Tbs })));
			Assert.Equal(new byte[] { 0x55, 0x1D, 0x2E }, Back.Extensions.get_OtherExtensions(0).OID);
			Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), Back[0].Extensions.InvalidityDate);
			// the hold instruction (an entry's other extension) is written with its OID
			Assert.Contains("0603551D17", BitConverter.ToString(Tbs).Replace("-", ""));
			Assert.Equal(TSBRevocationReason.crCertificateHold, Back[1].Extensions.ReasonCode.Reason);
		}

		[Fact]
		public void CrlWithAnEntryWithoutDateAndWithExtensionsIsRefused()
		{
			Func<byte[][], byte[]> Seq = SBASN1.__Global.WriteArraySequence;
			Func<byte, byte[], byte[]> Prim = SBASN1.__Global.WritePrimitive;
			byte[] Name = Seq(new[] { SBASN1.__Global.WriteSet(new[] { Seq(new[] { Prim(6, new byte[] { 0x55, 4, 3 }), Prim(0x0C, new byte[] { 0x41 }) }) }) });
			byte[] CrlNumber = Seq(new[] { Seq(new[] { Prim(6, new byte[] { 0x55, 0x1D, 0x14 }), Prim(4, Prim(2, new byte[] { 5 })) }) });
			byte[] Tbs = Seq(new[] { Prim(2, new byte[] { 1 }), Seq(new[] { Prim(6, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B }), Prim(5, new byte[0]) }), Name,
				Prim(0x17, Encoding.ASCII.GetBytes("240101000000Z")), Seq(new[] { Seq(new[] { Prim(2, new byte[] { 7 }) }) }), SBASN1.__Global.WritePrimitiveArraySeq(0xA0, new[] { CrlNumber }) });
			Assert.NotEqual(0, new PkiOpenCRL().Parse(Seq(new[] { Tbs })));
		}
	}

	// Attribute certificate info (RFC 5755) made with the library, written and read back; the certificate's own load and check refuse without a licence.
	public class PkiAttrCertTests
	{
		private static byte[] Bytes(TElASN1CustomTag Tag)
		{
			byte[] Out = null; int Size = 0;
			Tag.SaveToBuffer(ref Out, ref Size); Out = new byte[Size]; Tag.SaveToBuffer(ref Out, ref Size);
			return Out;
		}

		private static byte[] Seq(params byte[][] Items)
		{
			return SBASN1.__Global.WriteArraySequence(Items);
		}

		private static byte[] Prim(byte Id, byte[] Content)
		{
			return SBASN1.__Global.WritePrimitive(Id, Content);
		}

		private static readonly byte[] Sha256Rsa = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B, 0x05, 0x00 };

		// a target whose name is an otherName with an empty value, [0] { OID 1.2.3.Arc, [0] {} }
		private static byte[] OtherNameTarget(byte Arc)
		{
			return Prim(0xA0, SBUtils.__Global.SBConcatArrays(Prim(6, new byte[] { 0x2A, 0x03, Arc }), Prim(0xA0, new byte[0])));
		}

		private static TElASN1ConstrainedTag Parse(byte[] Der)
		{
			var Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Der));
			return (TElASN1ConstrainedTag)Root.GetField(0);
		}

		private static TElGeneralName Uri(TElGeneralName N, string U)
		{
			N.NameType = TSBGeneralName.gnUniformResourceIdentifier;
			N.UniformResourceIdentifier = U;
			return N;
		}

		[Fact]
		public void AttributeCertificateInfoIsWrittenAndReadBack()
		{
			var Info = new TElAttributeCertificateInfo();
			Info.Holder.EntityName = new TElGeneralNames();
			Info.Holder.EntityName.Add();
			Info.Holder.EntityName[0].NameType = TSBGeneralName.gnDirectoryName;
			Info.Holder.EntityName[0].DirectoryName.Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, SBUtils.__Global.BytesOfString("Alice"), 0x0C);
			Info.Issuer.IssuerName.Add();
			Info.Issuer.IssuerName[0].NameType = TSBGeneralName.gnDNSName;
			Info.Issuer.IssuerName[0].DNSName = "aa.example.com";
			var Alg = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Alg.LoadFromBuffer(new byte[] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B, 0x05, 0x00 }));
			Info.Signature = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)Alg.GetField(0));
			Info.SerialNumber = new byte[] { 0x12, 0x34 };
			Info.ValidityPeriod.NotBeforeTime = new DateTime(2024, 1, 1, 0, 0, 0);
			Info.ValidityPeriod.NotAfterTime = new DateTime(2030, 6, 30, 12, 0, 0);
			var Role = new TElACRoleAttribute();
			var R = new TElACRoleSyntax();
			Uri(R.RoleName, "urn:role:admin");
			Role.AddRole(R);
			Info.AddAttribute(Role);
			var Clear = new TElACClearanceAttribute();
			var C = new TElACClearance { PolicyID = new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x01 } };
			C.ClassList.Secret = true;
			Clear.AddClearance(C);
			Info.AddAttribute(Clear);
			var Group = new TElACGroupAttribute();
			Group.Value.Values.Add("staff");
			Group.Value.Values.Add("ops");
			Info.AddAttribute(Group);
			var Auth = new TElACAuthenticationInfoAttribute();
			var A = new TElACSvceAuthInfo { AuthInfo = "secret" };
			Uri(A.Service, "https://svc.example.com/");
			A.Ident.NameType = TSBGeneralName.gnRFC822Name;
			A.Ident.RFC822Name = "alice@example.com";
			Auth.AddAuthInfo(A);
			Info.AddAttribute(Auth);

			var Tag = TElASN1ConstrainedTag.CreateInstance();
			Info.SaveToTag(Tag);
			byte[] Der = Bytes(Tag);
			var Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Der));
			var Back = new TElAttributeCertificateInfo();
			Back.LoadFromTag((TElASN1ConstrainedTag)Root.GetField(0));

			Assert.Equal("Alice", Back.Holder.EntityName[0].DirectoryName.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME));
			Assert.Equal("aa.example.com", Back.Issuer.IssuerName[0].DNSName);
			Assert.Equal(new byte[] { 0x12, 0x34 }, Back.SerialNumber);
			Assert.Equal(new DateTime(2030, 6, 30, 12, 0, 0), Back.ValidityPeriod.NotAfterTime);
			Assert.Equal(4, Back.AttributeCount);
			Assert.Equal("urn:role:admin", ((TElACRoleAttribute)Back[0])[0].RoleName.UniformResourceIdentifier);
			var BC = ((TElACClearanceAttribute)Back[1])[0];
			Assert.True(BC.ClassList.Secret, "secret"); Assert.False(BC.ClassList.Confidential, "conf");
			Assert.Equal(C.PolicyID, BC.PolicyID);
			Assert.Equal("staff,ops", string.Join(",", Enumerable.Range(0, 2).Select(i => ((TElACGroupAttribute)Back[2]).Value.Values[i])));
			var BA = ((TElACAuthenticationInfoAttribute)Back[3])[0];
			Assert.Equal("https://svc.example.com/ alice@example.com secret", BA.Service.UniformResourceIdentifier + " " + BA.Ident.RFC822Name + " " + BA.AuthInfo);
			// written again, the same bytes
			var Tag2 = TElASN1ConstrainedTag.CreateInstance();
			Back.SaveToTag(Tag2);
			Assert.Equal(Der, Bytes(Tag2));
		}

		[Fact]
		public void GuardedAttributeCertificateCallsRefuse()
		{
			var Info = new TElAttributeCertificateInfo();
			var Ac = new TElAttributeCertificate();
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Ac.LoadFromStream(new MemoryStream(new byte[] { 0x30, 0x00 })));
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Ac.Validate(new SBX509.TElX509Certificate()));
		}

		[Fact]
		public void TargetCertWithNameAndDigestInfoKeepsBoth()
		{
			byte[] IssuerSerial = Seq(Seq(Prim(0x82, Encoding.ASCII.GetBytes("ca.example.com"))), Prim(2, new byte[] { 5 }));
			byte[] Cn = Seq(SBASN1.__Global.WriteSet(new[] { Seq(Prim(6, new byte[] { 0x55, 4, 3 }), Prim(0x0C, Encoding.ASCII.GetBytes("Bob"))) }));
			byte[] Digest = Seq(Prim(0x0A, new byte[] { 1 }), Sha256Rsa, Prim(3, new byte[] { 0, 1, 2, 3 }));
			var T = new TElACTargetCert();
			T.LoadFromTag(Parse(Seq(IssuerSerial, Prim(0xA4, Cn), Digest)));
			Assert.Equal("Bob", T.TargetName.DirectoryName.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME));
			Assert.Equal(new byte[] { 1, 2, 3 }, T.CertDigestInfo.ObjDigest);
		}

		[Fact]
		public void ObjectDigestInfoReadsAndWritesTheStandardTypeValues()
		{
			// RFC 5755: publicKey (0), publicKeyCert (1)
			foreach (var Case in new[] { new { Value = (byte)0, Type = TSBDigestedObjectType.dotPublicKey }, new { Value = (byte)1, Type = TSBDigestedObjectType.dotPublicKeyCert } })
			{
				byte[] Der = Seq(Prim(0x0A, new[] { Case.Value }), Sha256Rsa, Prim(3, new byte[] { 0, 1, 2, 3 }));
				var D = new TElACObjectDigestInfo();
				D.LoadFromTag(Parse(Der));
				Assert.Equal(Case.Type, D.DigestedObjType);
				var Tag = TElASN1ConstrainedTag.CreateInstance();
				D.SaveToTag(Tag);
				Assert.Equal(Der, Bytes(Tag));
			}
		}

		[Fact]
		public void TargetAddedWithAddTargetIsSaved()
		{
			var T = new TElACTarget();
			T.LoadFromTag(Parse(OtherNameTarget(4)));
			var Targets = new TElACTargets();
			Targets.AddTarget(T);
			var Tag = TElASN1ConstrainedTag.CreateInstance();
			Targets.SaveToTag(Tag);
			Assert.Equal(Seq(OtherNameTarget(4)), Bytes(Tag));
		}

		[Fact]
		public void TargetInformationExtensionSavesItsChangedTargets()
		{
			byte[] Value = Seq(OtherNameTarget(4), OtherNameTarget(5));
			var Ext = new TElACTargetInformationExtension { Value = Value };
			Assert.Equal(Value, Ext.Value);
			Ext.Targets.RemoveTarget(0);
			Assert.Equal(Seq(OtherNameTarget(5)), Ext.Value);
		}

		[Fact]
		public void AAControlsWithExcludedAttributesAreReadBack()
		{
			var Aa = new TElACAAControls { ExcludedAttrs = new TElACAttrSpec() };
			Aa.ExcludedAttrs.OIDs.Add(new byte[] { 0x55, 0x04, 0x48 });
			var Tag = TElASN1ConstrainedTag.CreateInstance();
			Aa.SaveToTag(Tag);
			var Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Bytes(Tag)));
			var Back = new TElACAAControls();
			Back.LoadFromTag((TElASN1ConstrainedTag)Root.GetField(0));
			Assert.Null(Back.PermittedAttrs);
			Assert.Equal(new byte[] { 0x55, 0x04, 0x48 }, Back.ExcludedAttrs.OIDs[0]);
		}
	}
}
