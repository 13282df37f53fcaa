using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using SBUtils;
using SBX509;
using SBPKCS7;
using SBMessages;

namespace Security.Tests
{
	// An RSA certificate with its key and PKCS#7 / CMS messages made by openssl at test time.
	public class Pkcs7Fixture : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "pkcs7-" + Guid.NewGuid().ToString("N"));
		public const string SecretKey = "000102030405060708090A0B0C0D0E0F1011121314151617";
		public static readonly byte[] Message = Encoding.ASCII.GetBytes("PKCS#7 test message\n");

		public Pkcs7Fixture()
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllBytes(Path.Combine(Dir, "msg.txt"), Message);
			Run("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj /CN=Recipient/O=Test\\ Org");
			Run("x509 -in cert.pem -outform DER -out cert.der");
			Run("cms -sign -in msg.txt -signer cert.pem -inkey key.pem -nodetach -binary -outform DER -out signed.der");
			Run("cms -encrypt -in msg.txt -des3 -binary -outform DER -out enveloped.der cert.pem");
			Run("cms -digest_create -in msg.txt -binary -outform DER -out digested.der");
			Run("cms -EncryptedData_encrypt -in msg.txt -des3 -secretkey " + SecretKey + " -binary -outform DER -out encrypted.der");
		}

		public string Run(string Args)
		{
			var Psi = new ProcessStartInfo("/bin/sh", "-c \"openssl " + Args.Replace("\"", "\\\"") + "\"") { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			using (var P = Process.Start(Psi))
			{
				var Err = P.StandardError.ReadToEndAsync();
				string Out = P.StandardOutput.ReadToEnd();
				Assert.True(P.WaitForExit(60000));
				Assert.True(P.ExitCode == 0, "openssl " + Args + ": " + Err.Result);
				return Out;
			}
		}

		public byte[] Read(string Name) { return File.ReadAllBytes(Path.Combine(Dir, Name)); }

		public void Write(string Name, byte[] Data) { File.WriteAllBytes(Path.Combine(Dir, Name), Data); }

		public TElPKCS7Message Load(string Name)
		{
			var M = new TElPKCS7Message();
			Assert.Equal(0, M.LoadFromBuffer(Read(Name)));
			return M;
		}

		public byte[] Save(TElPKCS7Message M)
		{
			var S = new MemoryStream();
			M.SaveToStream(S);
			return S.ToArray();
		}

		public TElX509Certificate Certificate()
		{
			var C = new TElX509Certificate();
			C.LoadFromBuffer(Read("cert.der"));
			return C;
		}

		public void Dispose() { Directory.Delete(Dir, true); }
	}

	// Loading and saving each content type of TElPKCS7Message; what is saved is opened by openssl.
	public class Pkcs7Tests : IClassFixture<Pkcs7Fixture>
	{
		private readonly Pkcs7Fixture F;

		public Pkcs7Tests(Pkcs7Fixture Fixture) { F = Fixture; }

		private static string CN(SBRDN.TElRelativeDistinguishedName Name)
		{
			return Name.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
		}

		[Fact]
		public void SignedDataLoadsAndSavesWithASignatureOpensslVerifies()
		{
			var M = F.Load("signed.der");
			Assert.Equal(TSBPKCS7ContentType.ctSignedData, M.ContentType);
			Assert.Equal(Pkcs7Fixture.Message, M.SignedData.Content);
			Assert.Equal(1, M.SignedData.Certificates.Count);
			Assert.Equal(F.Read("cert.der"), M.SignedData.Certificates[0].CertificateBinary);
			TElPKCS7Signer S = M.SignedData[0];
			Assert.Equal("Recipient", CN(S.Issuer.Issuer));
			Assert.Equal(F.Certificate().SerialNumber, S.Issuer.SerialNumber);
			Assert.Equal((byte[])SBConstants.__Global.SB_OID_SHA256, S.DigestAlgorithm);
			Assert.Equal(256, S.EncryptedDigest.Length);
			Assert.True(S.AuthenticatedAttributes.Count >= 3);
			// written again from the objects: the signed attributes and the signature still verify
			F.Write("signed2.der", F.Save(M));
			Assert.Equal("PKCS#7 test message\n", F.Run("cms -verify -noverify -binary -inform DER -in signed2.der"));
		}

		[Fact]
		public void EnvelopedDataLoadsAndSavesForItsRecipient()
		{
			var M = F.Load("enveloped.der");
			Assert.Equal(TSBPKCS7ContentType.ctEnvelopedData, M.ContentType);
			TElPKCS7EnvelopedData E = M.EnvelopedData;
			Assert.Equal(1, E.RecipientCount);
			Assert.Equal(F.Certificate().SerialNumber, E[0].Issuer.SerialNumber);
			Assert.Equal((byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION, E[0].KeyEncryptionAlgorithm);
			Assert.Equal(SBConstants.__Global.SB_ALGORITHM_CNT_3DES, E.ContentEncryptionAlgorithm);
			Assert.Equal(24, E.EncryptedContent.EncryptedContent.Length);
			F.Write("enveloped2.der", F.Save(M));
			Assert.Equal("PKCS#7 test message\n", F.Run("cms -decrypt -binary -inform DER -in enveloped2.der -inkey key.pem -recip cert.pem"));
		}

		[Fact]
		public void DigestedDataLoadsAndSaves()
		{
			var M = F.Load("digested.der");
			Assert.Equal(TSBPKCS7ContentType.ctDigestedData, M.ContentType);
			Assert.Equal(Pkcs7Fixture.Message, M.DigestedData.Content);
			Assert.Equal((byte[])SBConstants.__Global.SB_OID_SHA1, M.DigestedData.DigestAlgorithm);
			using (var H = SHA1.Create())
				Assert.Equal(H.ComputeHash(Pkcs7Fixture.Message), M.DigestedData.Digest);
			Assert.Equal(F.Read("digested.der"), F.Save(M));
			// plain data, made here and opened by openssl
			var D = new TElPKCS7Message { ContentType = TSBPKCS7ContentType.ctData, Data = Pkcs7Fixture.Message };
			F.Write("data.der", F.Save(D));
			Assert.Equal("PKCS#7 test message\n", F.Run("cms -data_out -binary -inform DER -in data.der"));
		}

		[Fact]
		public void EncryptedDataLoadsAndSaves()
		{
			var M = F.Load("encrypted.der");
			Assert.Equal(TSBPKCS7ContentType.ctEncryptedData, M.ContentType);
			TElPKCS7EncryptedContent C = M.EncryptedData.EncryptedContent;
			Assert.Equal((byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA, C.ContentType);
			Assert.Equal(SBConstants.__Global.SB_ALGORITHM_CNT_3DES, SBConstants.__Global.GetAlgorithmByOID(C.ContentEncryptionAlgorithm));
			F.Write("encrypted2.der", F.Save(M));
			Assert.Equal("PKCS#7 test message\n", F.Run("cms -EncryptedData_decrypt -binary -secretkey " + Pkcs7Fixture.SecretKey + " -inform DER -in encrypted2.der"));
		}

		[Fact]
		public void CompressedDataSavesAndLoadsZlibContent()
		{
			// openssl here has no zlib; the content is compressed with the framework (RFC 1950 framing)
			var Z = new MemoryStream();
			Z.WriteByte(0x78); Z.WriteByte(0x9C);
			using (var D = new DeflateStream(Z, CompressionMode.Compress, true))
				D.Write(Pkcs7Fixture.Message, 0, Pkcs7Fixture.Message.Length);
			var M = new TElPKCS7Message { ContentType = TSBPKCS7ContentType.ctCompressedData };
			M.CompressedData.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			M.CompressedData.CompressedContent = Z.ToArray();
			F.Write("compressed.der", F.Save(M));
			Assert.Contains("id-smime-ct-compressedData", F.Run("asn1parse -inform DER -in compressed.der"));
			var L = F.Load("compressed.der");
			Assert.Equal(TSBPKCS7ContentType.ctCompressedData, L.ContentType);
			Assert.Equal(Z.ToArray(), L.CompressedData.CompressedContent);
			var Out = new MemoryStream();
			using (var D = new DeflateStream(new MemoryStream(L.CompressedData.CompressedContent, 2, L.CompressedData.CompressedContent.Length - 2), CompressionMode.Decompress))
				D.CopyTo(Out);
			Assert.Equal(Pkcs7Fixture.Message, Out.ToArray());
		}

		[Fact]
		public void AuthenticatedDataSavesAndLoadsWithItsRecipientAndAttributes()
		{
			byte[] MacKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
			var M = new TElPKCS7Message { ContentType = TSBPKCS7ContentType.ctAuthenticatedData };
			TElPKCS7AuthenticatedData A = M.AuthenticatedData;
			A.MacAlgorithm = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x09 }; // hmacWithSHA256
			A.DigestAlgorithm = SBConstants.__Global.SB_OID_SHA256; // with attributes the digest algorithm is there (RFC 5652, 9.1)
			A.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			A.Content = Pkcs7Fixture.Message;
			TElPKCS7Recipient R = A[A.AddRecipient()];
			TElX509Certificate Cert = F.Certificate();
			R.Issuer.Issuer.Assign(Cert.IssuerRDN);
			R.Issuer.SerialNumber = Cert.SerialNumber;
			R.KeyEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION;
			R.EncryptedKey = new byte[256];
			A.AuthenticatedAttributes.Count = 1;
			A.AuthenticatedAttributes[0] = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x03 }; // content type
			A.AuthenticatedAttributes.get_Values(0).Add(new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 });
			using (var H = new HMACSHA256(MacKey))
				A.Mac = H.ComputeHash(A.AuthenticatedAttributesPlain);
			F.Write("auth.der", F.Save(M));
			Assert.Contains("macAlgorithm", F.Run("cms -cmsout -print -inform DER -in auth.der"));
			var L = F.Load("auth.der");
			Assert.Equal(TSBPKCS7ContentType.ctAuthenticatedData, L.ContentType);
			TElPKCS7AuthenticatedData B = L.AuthenticatedData;
			Assert.Equal(Pkcs7Fixture.Message, B.Content);
			Assert.Equal((byte[])SBConstants.__Global.SB_OID_SHA256, B.DigestAlgorithm);
			Assert.Equal(1, B.RecipientCount);
			Assert.Equal("Recipient", CN(B[0].Issuer.Issuer));
			using (var H = new HMACSHA256(MacKey))
				Assert.Equal(H.ComputeHash(B.AuthenticatedAttributesPlain), B.Mac);
		}

		[Fact]
		public void TimestampedDataSavesAndLoadsContentMetadataAndTimestamps()
		{
			var M = new TElPKCS7Message { ContentType = TSBPKCS7ContentType.ctTimestampedData };
			TElPKCS7TimestampedData T = M.TimestampedData;
			T.DataURI = Encoding.ASCII.GetBytes("file:///msg.txt");
			T.MetaDataAvailable = true;
			T.HashProtected = true;
			T.FileName = Encoding.UTF8.GetBytes("msg.txt");
			T.Content = Pkcs7Fixture.Message;
			// a time-stamp token is a signed ContentInfo; openssl's signed message stands in for one
			T[T.AddTimestamp()].EncodedTimestamp = F.Read("signed.der");
			F.Write("ts.der", F.Save(M));
			var L = F.Load("ts.der");
			Assert.Equal(TSBPKCS7ContentType.ctTimestampedData, L.ContentType);
			TElPKCS7TimestampedData U = L.TimestampedData;
			Assert.Equal("file:///msg.txt", Encoding.ASCII.GetString(U.DataURI));
			Assert.True(U.MetaDataAvailable && U.HashProtected);
			Assert.Equal("msg.txt", Encoding.UTF8.GetString(U.FileName));
			Assert.Equal(Pkcs7Fixture.Message, U.Content);
			Assert.Equal(1, U.TimestampCount);
			Assert.Equal(F.Read("signed.der"), U[0].EncodedTimestamp);
		}

		[Fact]
		public void BadInputGivesErrorCodes()
		{
			var M = new TElPKCS7Message();
			Assert.NotEqual(0, M.LoadFromBuffer(new byte[] { 0x01, 0x02, 0x03 }));
			// a ContentInfo of another type (id-ct-TSTInfo)
			byte[] Other = { 0x30, 0x11, 0x06, 0x0B, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x10, 0x01, 0x04, 0xA0, 0x02, 0x30, 0x00 };
			Assert.Equal(SBPKCS7.__Global.SB_PKCS7_ERROR_UNKNOWN_DATA_TYPE, M.LoadFromBuffer(Other));
			// signed data cut short
			byte[] Signed = F.Read("signed.der");
			Assert.NotEqual(0, M.LoadFromBuffer(Signed, Signed.Length / 2));
		}

		[Fact]
		public void SignedDataWritesAnOcspResponseWithoutCrls()
		{
			F.Write("index.txt", new byte[0]);
			F.Run("ocsp -issuer cert.pem -cert cert.pem -no_nonce -reqout ocspreq.der");
			F.Run("ocsp -index index.txt -rsigner cert.pem -rkey key.pem -CA cert.pem -reqin ocspreq.der -respout ocspresp.der");
			var R = new SBOCSPClient.TElOCSPResponse();
			Assert.Equal(0, R.Load(F.Read("ocspresp.der"), 0, F.Read("ocspresp.der").Length));
			var M = F.Load("signed.der");
			M.SignedData.OCSPs.Add(R);
			F.Write("signed-ocsp.der", F.Save(M));
			Assert.Contains("1.3.6.1.5.5.7.16.2", F.Run("cms -cmsout -print -inform DER -in signed-ocsp.der"));
		}
	}

	// TElMessageEncryptor: Encrypt refuses at the licence check; the steps it takes after the check,
	// run here, make an enveloped message that openssl opens with the recipient's key.
	public class MessageEncryptorTests : IClassFixture<Pkcs7Fixture>
	{
		private readonly Pkcs7Fixture F;

		public MessageEncryptorTests(Pkcs7Fixture Fixture) { F = Fixture; }

		private class Steps : TElMessageEncryptor
		{
			public byte[] EncryptFor(TElX509Certificate Cert, byte[] Plain)
			{
				byte[] Key = null, IV = null;
				var Msg = new TElPKCS7Message { ContentType = TSBPKCS7ContentType.ctEnvelopedData };
				TElPKCS7EnvelopedData Env = Msg.EnvelopedData;
				Env.Version = GetAppropriateEnvDataVersion();
				Assert.True(AdjustKeyAndIVLengths(ref Key, ref IV));
				GenerateContentKey(ref Key, ref IV);
				Assert.True(FillRecipient(Env[Env.AddRecipient()], Cert, Key));
				Env.ContentEncryptionAlgorithm = Algorithm;
				Env.EncryptedContent.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
				Env.EncryptedContent.ContentEncryptionAlgorithm = SBConstants.__Global.GetOIDByAlgorithm(Algorithm);
				SetupAlgorithmParams(Env, Key, IV);
				using (Stream S = CreateEncryptingStream(new MemoryStream(Plain), Plain.Length, Key, IV))
				{
					Env.EncryptedContent.DataSource.Init(S, 0, S.Length);
					var Out = new MemoryStream();
					Msg.SaveToStream(Out);
					return Out.ToArray();
				}
			}
		}

		[Fact]
		public void EncryptRefusesThenItsStepsEncryptForTheRecipient()
		{
			TElX509Certificate Cert = F.Certificate();
			var Storage = new SBCustomCertStorage.TElMemoryCertStorage(null);
			Storage.Add(Cert, false);
			var E = new TElMessageEncryptor { CertStorage = Storage };
			int Size = 4096;
			byte[] Out = new byte[Size];
			Assert.Throws<ESecureBlackboxError>(() => E.Encrypt(Pkcs7Fixture.Message, ref Out, ref Size));

			var S = new Steps();
			Assert.Equal(SBConstants.__Global.SB_ALGORITHM_CNT_3DES, S.Algorithm);
			F.Write("encryptor.der", S.EncryptFor(Cert, Pkcs7Fixture.Message));
			Assert.Equal("PKCS#7 test message\n", F.Run("cms -decrypt -binary -inform DER -in encryptor.der -inkey key.pem -recip cert.pem"));
			var L = F.Load("encryptor.der");
			Assert.Equal(F.Certificate().SerialNumber, L.EnvelopedData[0].Issuer.SerialNumber);
		}
	}
}
