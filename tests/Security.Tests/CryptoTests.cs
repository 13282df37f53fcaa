using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests
{
	// Hashes, ciphers and big numbers of 003_SBAttrCert on published test vectors.
	public class CryptoTests
	{
		private static byte[] Hex(string S)
		{
			S = S.Replace(" ", "");
			return Enumerable.Range(0, S.Length / 2).Select(i => Convert.ToByte(S.Substring(i * 2, 2), 16)).ToArray();
		}

		private static string ToHex(byte[] B)
		{
			return BitConverter.ToString(B).Replace("-", "").ToLowerInvariant();
		}

		private static readonly byte[] Sunscreen = Encoding.ASCII.GetBytes("Ladies and Gentlemen of the class of '99: If I could offer you only one tip for the future, sunscreen would be it.");

		// FIPS 180 / RFC 1321 "abc" digests, RFC 2104 HMAC-MD5 ("Jefe"), RFC 8439 2.5.2 Poly1305, RC4 "Key"/"Plaintext".
		[Fact]
		public void HashesAndMacsGivePublishedDigests()
		{
			byte[] Abc = Encoding.ASCII.GetBytes("abc");
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SBUtils.__Global.DigestToStr128(SBMD.__Global.HashMD5(Abc), true));
			Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", ToHex(SBUtils.__Global.DigestToByteArray160(SBSHA.Unit.HashSHA1(Abc))));
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ToHex(SBUtils.__Global.DigestToByteArray256(SBSHA2.Unit.HashSHA256(Abc, 0, 3))));
			byte[] Text = Encoding.ASCII.GetBytes("what do ya want for nothing?");
			Assert.Equal("750c783e6ab0b503eaa86e310a5db738", SBUtils.__Global.DigestToStr128(SBHMAC.__Global.HashMACMD5(Text, (uint)Text.Length, Encoding.ASCII.GetBytes("Jefe")), true));
			byte[] Tag = SBPoly1305.__Global.GeneratePoly1305(Hex("85d6be7857556d337f4452fe42d506a80103808afb0db2fd4abff6af4149f51b"), Encoding.ASCII.GetBytes("Cryptographic Forum Research Group"));
			Assert.Equal("a8061dc1305136c6c22b8baf0c0127a9", ToHex(Tag));

			SBRC4.TRC4Context Ctx = default(SBRC4.TRC4Context);
			SBRC4.__Global.Initialize(ref Ctx, Encoding.ASCII.GetBytes("Key"));
			byte[] Plain = Encoding.ASCII.GetBytes("Plaintext");
			byte[] Enc = new byte[Plain.Length];
			SBRC4.__Global.Encrypt(ref Ctx, Plain, ref Enc, (uint)Plain.Length);
			Assert.Equal("bbf316e8d940af0ad3", ToHex(Enc));
		}

		// RFC 8439 2.4.2: 114 bytes, counter 1, so a whole block and a partial one.
		[Fact]
		public void ChaCha20EncryptsTheRfc8439Vector()
		{
			byte[] Key = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
			byte[] Nonce = Hex("000000000000004a00000000");
			byte[] C = SBChaCha20.__Global.ChaCha20Encrypt(Key, Nonce, 1, Sunscreen);
			Assert.Equal("6e2e359a2568f98041ba0728dd0d6981e97e7aec1d4360c20a27afccfd9fae0bf91b65c5524733ab8f593dabcd62b3571639d624e65152ab8f530c359f0861d807ca0dbf500d6a6156a38e088a22b65e52bc514d16ccf806818ce91ab77937365af90bbf74a35be6b40b8eedf2785e42874d", ToHex(C));
			Assert.Equal(Sunscreen, SBChaCha20.__Global.ChaCha20Decrypt(Key, Nonce, 1, C));
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => SBChaCha20.__Global.ChaCha20Encrypt(Key, new byte[8], 1, Sunscreen));
		}

		// RFC 8439 2.8.2 AEAD: ciphertext and tag; a changed byte fails and gives no plaintext.
		[Fact]
		public void ChaCha20Poly1305SealsAndOpensTheRfc8439Vector()
		{
			byte[] Key = Enumerable.Range(0x80, 32).Select(i => (byte)i).ToArray();
			byte[] Nonce = Hex("070000004041424344454647");
			byte[] AAD = Hex("50515253c0c1c2c3c4c5c6c7");
			byte[] Tag = null;
			byte[] C = SBChaCha20.__Global.AEADEncrypt(Key, Nonce, Sunscreen, AAD, SBPoly1305.TSBPoly1305Mode.pmDefault, ref Tag);
			Assert.StartsWith("d31a8d34648e60db7b86afbc53ef7ec2", ToHex(C));
			Assert.EndsWith("61 16".Replace(" ", ""), ToHex(C));
			Assert.Equal("1ae10b594f09e26a7e902ecbd0600691", ToHex(Tag));

			byte[] Plain = null;
			Assert.True(SBChaCha20.__Global.AEADDecrypt(Key, Nonce, C, AAD, Tag, SBPoly1305.TSBPoly1305Mode.pmDefault, ref Plain));
			Assert.Equal(Sunscreen, Plain);
			C[5] ^= 1;
			Assert.False(SBChaCha20.__Global.AEADDecrypt(Key, Nonce, C, AAD, Tag, SBPoly1305.TSBPoly1305Mode.pmDefault, ref Plain));
			Assert.Empty(Plain);
		}

		// The other two layouts must agree between sealing and opening.
		[Theory]
		[InlineData(SBPoly1305.TSBPoly1305Mode.pmRaw)]
		[InlineData(SBPoly1305.TSBPoly1305Mode.pmRFC8439)]
		public void ChaCha20Poly1305OtherLayoutsRoundTrip(SBPoly1305.TSBPoly1305Mode Mode)
		{
			byte[] Key = new byte[32];
			byte[] Nonce = new byte[12];
			byte[] Tag = null, Plain = null;
			byte[] C = SBChaCha20.__Global.AEADEncrypt(Key, Nonce, Sunscreen, new byte[] { 1, 2, 3 }, Mode, ref Tag);
			Assert.True(SBChaCha20.__Global.AEADDecrypt(Key, Nonce, C, new byte[] { 1, 2, 3 }, Tag, Mode, ref Plain));
			Assert.Equal(Sunscreen, Plain);
		}

		// Big numbers: 4^13 mod 497 = 445; a 2048-bit modulus round-trips through the limbs.
		[Fact]
		public void ModPowerOnLongIntegers()
		{
			SBMath.TLInt X, E, N, R;
			SBMath.__Global.LCreate(out X);
			SBMath.__Global.LCreate(out E);
			SBMath.__Global.LCreate(out N);
			SBMath.__Global.LCreate(out R);
			X.Digits[0] = 4; E.Digits[0] = 13; N.Digits[0] = 497;
			SBMath.__Global.LMModPower(X, E, N, ref R, null, null, false);
			Assert.Equal(1, R.Length);
			Assert.Equal(445u, R.Digits[0]);

			// 2^2047 + 1 as the modulus, 3^(2^64) mod it checked against BigInteger.
			System.Numerics.BigInteger M = System.Numerics.BigInteger.Pow(2, 2047) + 1;
			N.Length = 64; N.Digits = new uint[64]; N.Digits[0] = 1; N.Digits[63] = 0x80000000;
			X.Digits[0] = 3;
			E.Length = 3; E.Digits = new uint[] { 0, 0, 1 };
			SBMath.__Global.LMModPower(X, E, N, ref R, null, null, false);
			System.Numerics.BigInteger Expected = System.Numerics.BigInteger.ModPow(3, System.Numerics.BigInteger.Pow(2, 64), M);
			byte[] Got = new byte[R.Length * 4 + 1];
			for (int i = 0; i < R.Length; i++)
				BitConverter.GetBytes(R.Digits[i]).CopyTo(Got, i * 4);
			Assert.Equal(Expected, new System.Numerics.BigInteger(Got));
			SBMath.__Global.LDestroy(ref R);
			Assert.Null(R);
		}
			// A name written as text in the converter's two forms; equal names compare equal in any order.
		[Fact]
		public void DistinguishedNameToStringAndCompare()
		{
			SBRDN.TElRelativeDistinguishedName Name = new SBRDN.TElRelativeDistinguishedName();
			Name.Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, Encoding.UTF8.GetBytes("Jos\u00e9 Ruiz"), 0x0C);
			Name.Add(Hex("55040a"), Encoding.ASCII.GetBytes("Acme, Inc"), 0x13);
			Name.Add(Hex("550406"), Encoding.ASCII.GetBytes("ES"), 0x13);
			Assert.Equal("/CN=Jos\u00e9 Ruiz/O=Acme, Inc/C=ES", Name.SaveToDNString());
			SBRDN.TElRDNConverter Conv = new SBRDN.TElRDNConverter();
			Conv.Separator = ",";
			Conv.InsertSeparatorPrefix = false;
			Assert.Equal("CN=Jos\u00e9 Ruiz,O=Acme\\, Inc,C=ES", Conv.SaveToDNString(Name));
			Assert.Equal("Jos\u00e9 Ruiz", Name.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME));

			SBRDN.TElRelativeDistinguishedName Other = new SBRDN.TElRelativeDistinguishedName();
			Other.Add(Hex("550406"), Encoding.ASCII.GetBytes("ES"), 0x13);
			Other.Add(Hex("55040a"), Encoding.ASCII.GetBytes("Acme, Inc"), 0x0C);
			Other.Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, Encoding.UTF8.GetBytes("Jos\u00e9 Ruiz"), 0x0C);
			Assert.True(SBRDN.__Global.CompareRDN(Name, Other));
			Other.Add(Hex("550406"), Encoding.ASCII.GetBytes("ES"), 0x13);
			Assert.False(SBRDN.__Global.CompareRDN(Name, Other));
		}
	}
}
