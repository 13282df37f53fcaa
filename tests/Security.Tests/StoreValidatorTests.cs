using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Xunit;
using SBUtils;
using SBX509;
using SBCRL;
using SBCustomCertStorage;
using SBCRLStorage;
using SBOCSPClient;
using SBOCSPStorage;
using SBCertValidator;

namespace Security.Tests
{
	// openssl at test time: a root CA, a leaf it issued, a second leaf it revoked (CA database and
	// CRL), and a leaf of another CA under the same name.
	public class StoreValidatorFixture : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "storetest-" + Guid.NewGuid().ToString("N"));

		public StoreValidatorFixture()
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "root.cnf"), "[req]\ndistinguished_name=dn\nx509_extensions=v3ca\nprompt=no\n[dn]\n[v3ca]\nbasicConstraints=critical,CA:true\nkeyUsage=critical,keyCertSign,cRLSign,digitalSignature\nsubjectKeyIdentifier=hash\n");
			File.WriteAllText(Path.Combine(Dir, "leaf.ext"), "basicConstraints=critical,CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nsubjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n");
			Run("req -x509 -config root.cnf -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 30 -subj /O=Store\\ Org/CN=Store\\ CA -sha256");
			Run("req -x509 -config root.cnf -newkey rsa:2048 -nodes -keyout other.key -out other.pem -days 30 -subj /O=Store\\ Org/CN=Store\\ CA -sha256");
			foreach (var Leaf in new[] { "leaf", "revoked", "stranger" })
				Run("req -newkey rsa:2048 -nodes -keyout " + Leaf + ".key -out " + Leaf + ".csr -subj /CN=" + Leaf + ".example.com");
			Run("x509 -req -in leaf.csr -CA ca.pem -CAkey ca.key -set_serial 0x1001 -days 10 -sha256 -extfile leaf.ext -out leaf.pem");
			Run("x509 -req -in revoked.csr -CA ca.pem -CAkey ca.key -set_serial 0x1002 -days 10 -sha256 -extfile leaf.ext -out revoked.pem");
			Run("x509 -req -in stranger.csr -CA other.pem -CAkey other.key -set_serial 0x1003 -days 10 -sha256 -extfile leaf.ext -out stranger.pem");
			File.WriteAllText(Path.Combine(Dir, "index.txt"), "");
			File.WriteAllText(Path.Combine(Dir, "crlnumber"), "01\n");
			File.WriteAllText(Path.Combine(Dir, "ca.cnf"), "[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\ncrlnumber=crlnumber\ndefault_md=sha256\ndefault_crl_days=7\ncertificate=ca.pem\nprivate_key=ca.key\n");
			Run("ca -config ca.cnf -valid leaf.pem");
			Run("ca -config ca.cnf -revoke revoked.pem -crl_reason keyCompromise");
			Run("ca -config ca.cnf -gencrl -out crl.pem");
			Run("crl -in crl.pem -outform DER -out crl.der");
			Run("ocsp -index index.txt -rsigner ca.pem -rkey ca.key -CA ca.pem -issuer ca.pem -cert revoked.pem -respout known.der -ndays 1");
		}

		public void Run(string Args)
		{
			var Psi = new ProcessStartInfo("/bin/sh", "-c \"openssl " + Args.Replace("\"", "\\\"") + "\"") { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			using (var P = Process.Start(Psi))
			{
				string Err = P.StandardError.ReadToEnd();
				P.StandardOutput.ReadToEnd();
				Assert.True(P.WaitForExit(60000));
				Assert.True(P.ExitCode == 0, "openssl " + Args + ": " + Err);
			}
		}

		public TElX509Certificate Cert(string Name)
		{
			var C = new TElX509Certificate();
			Assert.Equal(0, C.LoadFromBufferPEM(File.ReadAllBytes(Path.Combine(Dir, Name + ".pem")), ""));
			return C;
		}

		// The CRL as LoadFromBuffer reads it after its licence check.
		public TElCertificateRevocationList Crl()
		{
			var C = new PkiOpenCRL();
			Assert.Equal(0, C.Parse(File.ReadAllBytes(Path.Combine(Dir, "crl.der"))));
			return C;
		}

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}
	}

	// A memory CRL storage that takes a list as it is, the step Add takes after its (licence-guarded) copy.
	public class StoreOpenCRLStorage : TElMemoryCRLStorage
	{
		public void Put(TElCertificateRevocationList Crl)
		{
			FList.Add(Crl);
		}
	}

	// A validator that looks up a CRL's signer (a step of its licence-guarded CRL check) among the checked certificate's own chain.
	public class StoreOpenValidator : TElX509CertificateValidator
	{
		public bool ChainSignerTrusted(TElX509Certificate Signer)
		{
			FChainCertificates.Add(Signer, false);
			bool Trusted = true;
			Assert.NotNull(FindSignerCertificate(null, Signer.SubjectRDN, new byte[0], ref Trusted));
			return Trusted;
		}
	}

	public class StoreValidatorTests : IClassFixture<StoreValidatorFixture>
	{
		private const string Refused = "The license key is not valid; the operation is refused";
		private readonly StoreValidatorFixture F;

		public StoreValidatorTests(StoreValidatorFixture Fixture)
		{
			F = Fixture;
		}

		[Fact]
		public void CertificatesAreAddedFoundAndRemovedInAMemoryStore()
		{
			TElX509Certificate Ca = F.Cert("ca"), Other = F.Cert("other"), Leaf = F.Cert("leaf");
			var Store = new TElMemoryCertStorage();
			Store.Add(Other, false);
			Store.Add(Ca, false);
			Store.Add(Leaf, false);
			Assert.Equal(3, Store.Count);
			Assert.NotSame(Ca, Store[1]);
			Assert.Same(Store, Store[1].CertStorage);
			Assert.Equal(1, Store.IndexOf(Ca));
			// both CAs carry the same name: FindFirst and FindNext walk them, a key identifier picks one
			var Lookup = new TElCertificateLookup();
			Lookup.SubjectRDN.Assign(Ca.SubjectRDN);
			Lookup.Criteria = (int)TSBLookupCertCriteriaFlags.cccpSubjectRDN;
			Assert.Equal(0, Store.FindFirst(Lookup));
			Assert.Equal(1, Store.FindNext(Lookup));
			Assert.Equal(-1, Store.FindNext(Lookup));
			Lookup.SubjectKeyIdentifier = Ca.Extensions.SubjectKeyIdentifier.KeyIdentifier;
			Lookup.Criteria |= (int)TSBLookupCertCriteriaFlags.cccpSubjectKeyIdentifier;
			Assert.Equal(1, Store.FindFirst(Lookup));
			// the leaf's issuer by name alone is either CA, by its authority key identifier only the real one
			var Issuers = new ArrayList();
			Store.GetIssuerCertificates(Leaf, Issuers, false);
			Assert.Equal(2, Issuers.Count);
			Issuers.Clear();
			Store.GetIssuerCertificates(Leaf, Issuers, true);
			Assert.True(Issuers.Count == 1 && ((TElX509Certificate)Issuers[0]).Equals(Ca));
			var Copy = new TElMemoryCertStorage();
			Store.ExportTo(Copy);
			Store.Remove(1);
			Assert.Equal(2, Store.Count);
			Assert.Equal(-1, Store.IndexOf(Ca));
			Assert.Equal(3, Copy.Count);
			Assert.Throws<EElCertStorageError>(() => Store.Remove(5));
			Copy.Clear();
			Assert.Equal(0, Copy.Count);
			// the keychain storage is refused away from macOS, before its licence check
			Assert.Throws<EElCertStorageError>(() => new SBAppleCertStorage.TElAppleCertStorage());
		}

		[Fact]
		public void CRLsInAMemoryStoreBeginBehindTheLicenceCheck()
		{
			TElCertificateRevocationList Crl = F.Crl();
			var Store = new StoreOpenCRLStorage();
			var E = Assert.Throws<ESecureBlackboxError>(() => Store.Add(Crl));
			Assert.Equal(Refused, E.Message);
			Assert.Equal(0, Store.Count);
			// behind the check: the kept list is found for its issuer's certificates, then removed
			Store.Put(Crl);
			Assert.Equal(0, Store.IndexOf(F.Crl()));
			var Found = new ArrayList();
			Store.FindMatchingCRLs(F.Cert("revoked"), null, Found);
			Assert.True(Found.Count == 1 && ((TElCertificateRevocationList)Found[0]).IndexOf(F.Cert("revoked")) >= 0);
			Assert.True(((TElCertificateRevocationList)Found[0]).IndexOf(F.Cert("leaf")) < 0);
			// a list taken from one place does not answer a distribution point that names another
			Crl.Location = "http://crl.example.com/store.crl";
			var Dp = new SBX509Ext.TElDistributionPoint();
			Dp.Name.Add();
			Dp.Name[0].NameType = SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier;
			Dp.Name[0].UniformResourceIdentifier = "http://elsewhere.example.com/store.crl";
			Found.Clear();
			Store.FindMatchingCRLs(F.Cert("revoked"), Dp, Found);
			Assert.Empty(Found);
			Dp.Name[0].UniformResourceIdentifier = Crl.Location;
			Store.FindMatchingCRLs(F.Cert("revoked"), Dp, Found);
			Assert.Single(Found);
			Store.Remove(0);
			Assert.Equal(0, Store.Count);
		}

		[Fact]
		public void OcspResponseIsReadFromAFileThroughTheFileClientAndKept()
		{
			TElX509Certificate Ca = F.Cert("ca"), Leaf = F.Cert("leaf"), Revoked = F.Cert("revoked");
			var Client = new TElFileOCSPClient();
			short ServerResult = -1;
			byte[] Reply = null;
			Assert.Equal(79877, Client.PerformRequest(ref ServerResult, ref Reply));
			Client.CertStorage = new TElMemoryCertStorage();
			Client.CertStorage.Add(Leaf, false);
			Client.CertStorage.Add(Revoked, false);
			Client.IssuerCertStorage = new TElMemoryCertStorage();
			Client.IssuerCertStorage.Add(Ca, false);
			Client.URL = "file:responses";
			string SeenURL = null;
			Client.OnOCSPValidationNeeded += (object Sender, string URL, Stream Request, Stream Response, ref bool Handled) =>
			{
				SeenURL = URL;
				using (var Req = File.Create(Path.Combine(F.Dir, "req.der")))
					Request.CopyTo(Req);
				F.Run("ocsp -index index.txt -rsigner ca.pem -rkey ca.key -CA ca.pem -reqin req.der -respout resp.der -ndays 1");
				using (var Resp = File.OpenRead(Path.Combine(F.Dir, "resp.der")))
					Resp.CopyTo(Response);
			};
			Assert.Equal(0, Client.PerformRequest(ref ServerResult, ref Reply));
			Assert.Equal("file:responses", SeenURL);
			Assert.Equal(0, ServerResult);
			Assert.Equal(File.ReadAllBytes(Path.Combine(F.Dir, "resp.der")), Reply);
			TElOCSPResponse R = Client.Response;
			Assert.Equal(2, R.Count);
			Assert.Equal(TSBOCSPCertificateStatus.csGood, R[R.FindResponse(Leaf, Ca)].CertStatus);
			TElOCSPSingleResponse Rev = R[R.FindResponse(Revoked, Ca)];
			Assert.Equal(TSBOCSPCertificateStatus.csRevoked, Rev.CertStatus);
			Assert.InRange((DateTime.UtcNow - Rev.RevocationTime).TotalMinutes, -5, 60);
			Assert.Equal(-1, R.FindResponse(F.Cert("stranger"), F.Cert("other")));
			// signed by the CA, which it names and sends along
			Assert.True(R.IsSignerCertificate(Ca) && R.GetSignerCertificate().Equals(Ca));
			Assert.Equal(TSBOCSPStatus.osSuccess, R.Validate(Ca));
			Assert.Equal(TSBOCSPStatus.osSignatureInvalid, R.Validate(F.Cert("other")));
			// kept as a copy in the response storage
			var Storage = new TElOCSPResponseStorage();
			Assert.Equal(0, Storage.Add(R));
			Assert.NotSame(R, Storage[0]);
			Assert.Equal(0, Storage.IndexOf(R));
			Assert.Equal(2, Storage[0].Count);
			Storage.Remove(0);
			Assert.Equal(-1, Storage.IndexOf(R));
			// a reply that is no OCSP response
			Assert.Equal(SBOCSPClient.__Global.SB_OCSP_ERROR_INVALID_RESPONSE, new TElOCSPResponse().Load(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00 }, 0, 5));
		}

		private static TElX509CertificateValidator Validator(TElX509Certificate Root)
		{
			var V = new TElX509CertificateValidator();
			V.CacheValidationResults = false;
			var Trusted = new TElMemoryCertStorage();
			Trusted.Add(Root, false);
			V.AddTrustedCertificates(Trusted);
			return V;
		}

		[Fact]
		public void AKnownOcspResponseRevokesOnlyTheCertificateItNames()
		{
			TElX509Certificate Ca = F.Cert("ca");
			var Resp = new TElOCSPResponse();
			byte[] Der = File.ReadAllBytes(Path.Combine(F.Dir, "known.der"));
			Assert.Equal(0, Resp.Load(Der, 0, Der.Length));
			var V = Validator(Ca);
			V.CheckCRL = false;
			V.AddKnownOCSPResponses(Resp);
			int Revocations = 0;
			V.OnOCSPError += (object Sender, TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode) => { if (ErrorCode == SBCertValidator.__Global.SB_VALIDATOR_OCSP_ERROR_CERT_REVOKED) Revocations++; };
			TSBCertificateValidity Validity = TSBCertificateValidity.cvOk;
			int Reason = 0;
			V.Validate(F.Cert("revoked"), null, false, DateTime.UtcNow, ref Validity, ref Reason);
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validity);
			Assert.Equal((int)TSBCertificateValidityReason.cvrRevoked, Reason);
			Assert.Equal(1, Revocations);
			Assert.Single(V.UsedOCSPResponses);
			V.Validate(F.Cert("leaf"), null, false, DateTime.UtcNow, ref Validity, ref Reason);
			Assert.Equal(TSBCertificateValidity.cvOk, Validity);
			Assert.Equal(1, Revocations);
		}

		[Fact]
		public void ChainsAreValidatedAsFarAsTheLicenceCheckLetsThem()
		{
			TElX509Certificate Ca = F.Cert("ca");
			TSBCertificateValidity Validity = TSBCertificateValidity.cvOk;
			int Reason = 0;
			// trusted root, leaf it signed
			Validator(Ca).Validate(F.Cert("leaf"), null, false, DateTime.UtcNow, ref Validity, ref Reason);
			Assert.Equal(TSBCertificateValidity.cvOk, Validity);
			Assert.Equal(0, Reason);
			// the same leaf after its ten days
			Validator(Ca).Validate(F.Cert("leaf"), null, false, DateTime.UtcNow.AddDays(20), ref Validity, ref Reason);
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validity);
			Assert.Equal((int)TSBCertificateValidityReason.cvrHasExpired, Reason);
			// issued by another CA under the same name: no issuer with its key is known
			Validator(Ca).Validate(F.Cert("stranger"), null, false, DateTime.UtcNow, ref Validity, ref Reason);
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validity);
			Assert.Equal((int)TSBCertificateValidityReason.cvrChain_TooShort, Reason);
			// the validator's cache refuses
			var Cached = Validator(Ca);
			Cached.CacheValidationResults = true;
			Assert.Equal(Refused, Assert.Throws<ESecureBlackboxError>(() => Cached.Validate(F.Cert("leaf"), null, false, DateTime.UtcNow, ref Validity, ref Reason)).Message);
			// revoked by a CRL: the list offered for the leaf is taken in through the CRL calls, which refuse
			var V = Validator(Ca);
			int Offered = 0;
			V.OnCRLNeeded += (object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs) =>
			{
				Offered++;
				var Open = new StoreOpenCRLStorage();
				Open.Put(F.Crl());
				CRLs = Open;
			};
			Assert.Equal(Refused, Assert.Throws<ESecureBlackboxError>(() => V.Validate(F.Cert("revoked"), null, false, DateTime.UtcNow, ref Validity, ref Reason)).Message);
			Assert.Equal(1, Offered);
			Assert.True(V.UsedCertificates.IndexOf(F.Cert("revoked")) >= 0);
		}

		[Fact]
		public void ACrlSignerFoundInTheCheckedCertificatesChainIsNotTrustedUnchecked()
		{
			Assert.False(new StoreOpenValidator().ChainSignerTrusted(F.Cert("other")));
		}
	}
}
