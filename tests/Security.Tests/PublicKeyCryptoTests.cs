using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests
{
	// RSA and ECDSA through SBPublicKeyCrypto and the built-in provider, on keys and signatures
	// another library made, and DSA and ECDSA on generated keys.
	public class PublicKeyCryptoTests
	{
		private static byte[] Hex(string S)
		{
			return Enumerable.Range(0, S.Length / 2).Select(i => Convert.ToByte(S.Substring(i * 2, 2), 16)).ToArray();
		}

		private static readonly byte[] Msg = Encoding.ASCII.GetBytes("hello");

		// sha256WithRSAEncryption: the published key's signature verifies, a shorter message does not;
		// an own key signs, encrypts and decrypts.
		[Fact]
		public void RsaSignsVerifiesAndEncrypts()
		{
			SBPublicKeyCrypto.TElRSAKeyMaterial Pub = new SBPublicKeyCrypto.TElRSAKeyMaterial();
			byte[] Spki = Hex("30819f300d06092a864886f70d010101050003818d0030818902818100cc7624933646b00f0b8f1021a8c96e5606dd51fb112652952dc299543bc03cc2123588e9e5b2771997a6a3947e7de902f2a0c7699114a444b000d707354d177089d36ed2a6c586b5546e55ee0fd068b4c51d137eb45df32d48f189a5a6ef983b7a2e1f85129c2424c337ac5b44e34caf86d19af80fe51e460becf80f0161ed590203010001");
			Pub.LoadPublic(Spki, 0, Spki.Length);
			SBPublicKeyCrypto.TElPublicKeyCrypto Verify = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null).CreateInstance(8);
			Verify.KeyMaterial = Pub;
			byte[] Sig = Hex("ac21589feebb53ccca81103f44fe773509efaf817beaea609054a7258a7a8d2ab1de750cdd199b65f7d080922d6d008cd4d131fa7c7318537e8d892b13b252fec572eb7b699bfabf1d85f83c8a8aa01c4da58949e528a71fc169052b4d424954bfabea4184fb4dbba8c1268c4aa468a41c13f1c8ea27efdea6a04c7d94afc869");
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess, Verify.VerifyDetached(Msg, 0, Msg.Length, Sig, 0, Sig.Length));
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrInvalidSignature, Verify.VerifyDetached(Msg, 0, 4, Sig, 0, Sig.Length));

			SBPublicKeyCrypto.TElRSAKeyMaterial Own = new SBPublicKeyCrypto.TElRSAKeyMaterial();
			Own.Generate(1024);
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto Rsa = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(8);
			Rsa.KeyMaterial = Own;
			byte[] OwnSig = new byte[128], Cipher = new byte[128], Plain = new byte[128];
			int SigSize = 128, CipherSize = 128, PlainSize = 128;
			Rsa.SignDetached(Msg, 0, Msg.Length, ref OwnSig, 0, ref SigSize);
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess, Rsa.VerifyDetached(Msg, 0, Msg.Length, OwnSig, 0, SigSize));
			Rsa.Encrypt(Msg, 0, Msg.Length, ref Cipher, 0, ref CipherSize);
			Rsa.Decrypt(Cipher, 0, CipherSize, ref Plain, 0, ref PlainSize);
			Assert.Equal(Msg, Plain.Take(PlainSize).ToArray());
		}

		// ecdsa-with-SHA256 on P-256: the published signature verifies, a shorter message does not.
		[Fact]
		public void EcdsaVerifiesThroughTheFactory()
		{
			SBPublicKeyCrypto.TElECKeyMaterial Pub = new SBPublicKeyCrypto.TElECKeyMaterial();
			Pub.CurveOID = Hex("2a8648ce3d030107");
			byte[] Point = Hex("049eed2abfe7e0b6c96c5cf0131f3762ef7e3051aff436b406a6a03836b22f4c557ef952326dddd6d24339c6d0bd755d3161be45193b42965b26c976b7b027a36f");
			Pub.LoadPublic(Point, 0, Point.Length);
			SBPublicKeyCrypto.TElPublicKeyCrypto Verify = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null).CreateInstance(18);
			Verify.KeyMaterial = Pub;
			byte[] Sig = Hex("3045022100974b726ccd1517d5d84132809ece9c089f11d8f7f4d5cd859fbe78668fac8112022008dc3a3611fc07fdc6baee66d2426192d7564bd9d8867bf5e49c00719d77ea4b");
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess, Verify.VerifyDetached(Msg, 0, Msg.Length, Sig, 0, Sig.Length));
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrInvalidSignature, Verify.VerifyDetached(Msg, 0, 4, Sig, 0, Sig.Length));

			// A key generated on the same curve signs; the signature verifies, and fails on a changed byte.
			SBPublicKeyCrypto.TElECKeyMaterial Own = new SBPublicKeyCrypto.TElECKeyMaterial();
			Own.CurveOID = Hex("2a8648ce3d030107");
			Own.Generate();
			SignVerifyTamper(new SBPublicKeyCrypto.TElECDSAPublicKeyCrypto(18), Own);
		}

		// DSA (dsa-with-sha1) on a generated key: sign, verify, a changed byte fails.
		[Fact]
		public void DsaSignsAndVerifies()
		{
			SBPublicKeyCrypto.TElDSAKeyMaterial Key = new SBPublicKeyCrypto.TElDSAKeyMaterial();
			Key.Generate(1024);
			SignVerifyTamper(new SBPublicKeyCrypto.TElDSAPublicKeyCrypto(), Key);
		}

		private static void SignVerifyTamper(SBPublicKeyCrypto.TElPublicKeyCrypto Crypto, SBPublicKeyCrypto.TElPublicKeyMaterial Key)
		{
			Crypto.KeyMaterial = Key;
			byte[] Sig = new byte[256];
			int SigSize = Sig.Length;
			Crypto.SignDetached(Msg, 0, Msg.Length, ref Sig, 0, ref SigSize);
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess, Crypto.VerifyDetached(Msg, 0, Msg.Length, Sig, 0, SigSize));
			byte[] Tampered = (byte[])Msg.Clone();
			Tampered[0] ^= 1;
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrInvalidSignature, Crypto.VerifyDetached(Tampered, 0, Tampered.Length, Sig, 0, SigSize));
		}
	}
}
