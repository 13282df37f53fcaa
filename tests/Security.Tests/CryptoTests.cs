using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests
{
	// Hashes, ciphers and big numbers of 003_SBAttrCert on published test vectors.
	public class CryptoTests
	{
		/// <summary>
		/// Spaces are removed first; an odd trailing digit is dropped by the integer division.
		/// </summary>
		private static byte[] Hex(string S)
		{
			S = S.Replace(" ", "");
			return Enumerable.Range(0, S.Length / 2).Select(i => Convert.ToByte(S.Substring(i * 2, 2), 16)).ToArray();
		}

		private static string ToHex(byte[] B)
		{
			// Lowercase with no separators, to match the published vectors.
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
			// Offset 0 and count 3 take the whole input.
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ToHex(SBUtils.__Global.DigestToByteArray256(SBSHA2.Unit.HashSHA256(Abc, 0, 3))));
			byte[] Text = Encoding.ASCII.GetBytes("what do ya want for nothing?");
			Assert.Equal("750c783e6ab0b503eaa86e310a5db738", SBUtils.__Global.DigestToStr128(SBHMAC.__Global.HashMACMD5(Text, (uint)Text.Length, Encoding.ASCII.GetBytes("Jefe")), true));
			// The 32-byte key is r (first 16 bytes) followed by s (last 16 bytes).
			byte[] Tag = SBPoly1305.__Global.GeneratePoly1305(Hex("85d6be7857556d337f4452fe42d506a80103808afb0db2fd4abff6af4149f51b"), Encoding.ASCII.GetBytes("Cryptographic Forum Research Group"));
			Assert.Equal("a8061dc1305136c6c22b8baf0c0127a9", ToHex(Tag));

			// The same through the provider layer: TElHashFunction on the default manager, keyed for HMAC-SHA256 (RFC 4231 case 2).
			SBHashFunction.TElHashFunction Hf = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, null);
			// Two updates ("a", then "bc") must give the digest of "abc" in one piece.
			Hf.Update(Encoding.ASCII.GetBytes("a"));
			Hf.Update(Encoding.ASCII.GetBytes("bc"));
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ToHex(Hf.Finish()));
			// Offset 1 and count 3 take "abc" out of "xabcx".
			Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", ToHex(SBHashFunction.TElHashFunction.Hash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, Encoding.ASCII.GetBytes("xabcx"), 1, 3)));
			// GOST R 34.11-94: "abc" with the CryptoPro parameters (the default), two blocks with the test parameters.
			SBHashFunction.TElHashFunction Gost = new SBHashFunction.TElHashFunction(28940, null);
			Gost.Update(Abc);
			Assert.Equal("b285056dbf18d7392d7677369524dd14747459ed8143997e163b2986f92fd42c", ToHex(Gost.Finish()));
			SBCryptoProv.TElCustomCryptoProvider Prov = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
			SBCryptoProv.TElCPParameters TestSet = new SBCryptoProv.TElCPParameters();
			// This parameter set goes only to this context, which is how the two-block vector gets
			// its test parameters.
			TestSet.Add(SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET, Hex("2a850302021e00"), 0);
			SBCryptoProv.TElCustomCryptoContext GCtx = Prov.HashInit(28940, null, TestSet, null, null);
			byte[] Fox = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
			// The split at 20 bytes is not a block boundary, so a partial block must carry over
			// into the next update.
			Prov.HashUpdate(GCtx, Fox, 0, 20, null, null, null);
			Prov.HashUpdate(GCtx, Fox, 20, Fox.Length - 20, null, null, null);
			Assert.Equal("77b7fa410c9ac58a25f49bca7d0468c9296529315eaca76bd1a10f376d1f4294", ToHex(Prov.HashFinal(GCtx, null, null, null)));
			// Giving the hash key a value makes HashInit compute HMAC-SHA256 over the same text as
			// the HMAC-MD5 case.
			SBCryptoProv.TElCustomCryptoKey MacKey = Prov.CreateKey(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, 0, null);
			MacKey.Value = Encoding.ASCII.GetBytes("Jefe");
			SBCryptoProv.TElCustomCryptoContext HCtx = Prov.HashInit(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, MacKey, null, null, null);
			Prov.HashUpdate(HCtx, Text, 0, Text.Length, null, null, null);
			Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", ToHex(Prov.HashFinal(HCtx, null, null, null)));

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
			// Counter 1 as in the RFC; 114 bytes = one 64-byte block plus 50 bytes.
			byte[] C = SBChaCha20.__Global.ChaCha20Encrypt(Key, Nonce, 1, Sunscreen);
			Assert.Equal("6e2e359a2568f98041ba0728dd0d6981e97e7aec1d4360c20a27afccfd9fae0bf91b65c5524733ab8f593dabcd62b3571639d624e65152ab8f530c359f0861d807ca0dbf500d6a6156a38e088a22b65e52bc514d16ccf806818ce91ab77937365af90bbf74a35be6b40b8eedf2785e42874d", ToHex(C));
			Assert.Equal(Sunscreen, SBChaCha20.__Global.ChaCha20Decrypt(Key, Nonce, 1, C));
			// An 8-byte nonce is refused; this call needs 12 bytes.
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
			// Checks only the first 16 bytes and the last two ("6116") of the 114-byte ciphertext.
			Assert.EndsWith("61 16".Replace(" ", ""), ToHex(C));
			Assert.Equal("1ae10b594f09e26a7e902ecbd0600691", ToHex(Tag));

			byte[] Plain = null;
			Assert.True(SBChaCha20.__Global.AEADDecrypt(Key, Nonce, C, AAD, Tag, SBPoly1305.TSBPoly1305Mode.pmDefault, ref Plain));
			Assert.Equal(Sunscreen, Plain);
			// One flipped bit must fail the tag check.
			C[5] ^= 1;
			Assert.False(SBChaCha20.__Global.AEADDecrypt(Key, Nonce, C, AAD, Tag, SBPoly1305.TSBPoly1305Mode.pmDefault, ref Plain));
			// On failure Plain is emptied, so no unauthenticated plaintext comes back.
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
			// No fixed vector here: only agreement between seal and open in the same layout is
			// checked.
			byte[] C = SBChaCha20.__Global.AEADEncrypt(Key, Nonce, Sunscreen, new byte[] { 1, 2, 3 }, Mode, ref Tag);
			Assert.True(SBChaCha20.__Global.AEADDecrypt(Key, Nonce, C, new byte[] { 1, 2, 3 }, Tag, Mode, ref Plain));
			Assert.Equal(Sunscreen, Plain);
		}

		// A name written as text in the converter's two forms; equal names compare equal in any order.
		[Fact]
		public void DistinguishedNameToStringAndCompare()
		{
			SBRDN.TElRelativeDistinguishedName Name = new SBRDN.TElRelativeDistinguishedName();
			// 0x0C is UTF8String and 0x13 is PrintableString.
			Name.Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, Encoding.UTF8.GetBytes("Jos\u00e9 Ruiz"), 0x0C);
			Name.Add(Hex("55040a"), Encoding.ASCII.GetBytes("Acme, Inc"), 0x13);
			Name.Add(Hex("550406"), Encoding.ASCII.GetBytes("ES"), 0x13);
			// The default form puts a slash before each attribute and leaves the comma in "Acme,
			// Inc" as it is.
			Assert.Equal("/CN=Jos\u00e9 Ruiz/O=Acme, Inc/C=ES", Name.SaveToDNString());
			SBRDN.TElRDNConverter Conv = new SBRDN.TElRDNConverter();
			Conv.Separator = ",";
			Conv.InsertSeparatorPrefix = false;
			// With "," as the separator, a comma inside a value is escaped as "\,".
			Assert.Equal("CN=Jos\u00e9 Ruiz,O=Acme\\, Inc,C=ES", Conv.SaveToDNString(Name));
			Assert.Equal("Jos\u00e9 Ruiz", Name.GetFirstStringValueByOID(SBConstants.__Global.SB_CERT_OID_COMMON_NAME));

			SBRDN.TElRelativeDistinguishedName Other = new SBRDN.TElRelativeDistinguishedName();
			Other.Add(Hex("550406"), Encoding.ASCII.GetBytes("ES"), 0x13);
			// Other has a different order and a different string type for O, yet compares equal
			// below.
			Other.Add(Hex("55040a"), Encoding.ASCII.GetBytes("Acme, Inc"), 0x0C);
			Other.Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, Encoding.UTF8.GetBytes("Jos\u00e9 Ruiz"), 0x0C);
			Assert.True(SBRDN.__Global.CompareRDN(Name, Other));
			// A second C attribute makes the names differ.
			Other.Add(Hex("550406"), Encoding.ASCII.GetBytes("ES"), 0x13);
			Assert.False(SBRDN.__Global.CompareRDN(Name, Other));

			// ASN.1: a Name with a two-valued RDN (as another library writes it) reads and writes back the same.
			byte[] Der = Hex("3038310b30090603550406130245533119300a060355040b0c03446576300b060355040a0c0441636d65310e300c06035504030c054a6f73c3a9");
			SBASN1Tree.TElASN1ConstrainedTag Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Der));
			SBRDN.TElRelativeDistinguishedName Read = new SBRDN.TElRelativeDistinguishedName();
			Assert.True(Read.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)Root.GetField(0)));
			Assert.Equal("/C=ES/OU=Dev/O=Acme/CN=Jos\u00e9", Read.SaveToDNString());
			// OU and O came from one SET, so they share a group number.
			Assert.Equal(Read.get_Groups(1), Read.get_Groups(2));
			SBASN1Tree.TElASN1ConstrainedTag Out = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			Read.SaveToTag(Out);
			byte[] Buf = null;
			int Size = 0;
			Out.SaveToBuffer(ref Buf, ref Size);
			Buf = new byte[Size];
			Out.SaveToBuffer(ref Buf, ref Size);
			// The shared group is written back as one SET, so the bytes match.
			Assert.Equal(Der, Buf.Take(Size).ToArray());
			// The first SET on its own is not a Name and is refused.
			Assert.False(Read.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)((SBASN1Tree.TElASN1ConstrainedTag)Root.GetField(0)).GetField(0)));
		}
			// GOST 28147-89 block with the tc26 "Z" S-boxes (the RFC 8891 Magma vector), and back.
		[Fact]
		public void Gost28147EncryptsAndDecryptsTheMagmaVector()
		{
			SBGOST2814789.TElGOST Gost = new SBGOST2814789.TElGOST();
			Gost.Init(SBGOST2814789.TElGOST.MetaClass.Instance.MakeSubstBlock("C6BC75814838FDE762525F2E2381A65DA92D89605AF41295B5AF6C189CD6DAC3E1E70BF48E10974FD47A38BA7745E1060BC3B4D93D9E43ACF0692E3B1F0BC072"));
			// Key ffeeddcc...fcfdfeff as eight big-endian words, given here as little-endian bytes.
			byte[] MagmaKey = Hex("ffeeddccbbaa99887766554433221100f0f1f2f3f4f5f6f7f8f9fafbfcfdfeff");
			byte[] Key = new byte[32];
			// Reverses the bytes inside each 4-byte word: i = 0..3 takes bytes 3, 2, 1, 0, so the
			// key starts cc dd ee ff.
			for (int i = 0; i < 32; i++)
				Key[i] = MagmaKey[(i / 4) * 4 + 3 - (i % 4)];
			Gost.Key = Key;
			// The 64-bit block fedcba9876543210 is split into N1 as the low word and N2 as the
			// high word.
			uint N1 = 0x76543210, N2 = 0xfedcba98;
			Gost.EncryptBlock(ref N1, ref N2);
			Assert.Equal(0x4ee901e5c2d8ca3dUL, ((ulong)N2 << 32) | N1);
			Gost.DecryptBlock(ref N1, ref N2);
			Assert.Equal(0xfedcba9876543210UL, ((ulong)N2 << 32) | N1);
		}
			// IDEA through the built-in cipher class (ECB): the key 0001..0008 / plaintext 0000 0001 0002 0003
			// vector of the cipher's designers, and back.
		[Fact]
		public void IdeaEncryptsAndDecryptsThePublishedVector()
		{
			SBCryptoProv.TElCustomCryptoKey Key = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider().CreateKey(28706, 0, null);
			Key.Value = Hex("00010002000300040005000600070008");
			SBCryptoProvBuiltInSym.TElBuiltInIDEASymmetricCrypto Idea = new SBCryptoProvBuiltInSym.TElBuiltInIDEASymmetricCrypto(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmECB);
			Idea.KeyMaterial = Key;
			Idea.InitializeEncryption();
			// Exactly one 8-byte block, so the output is one block.
			byte[] C = Idea.Finish(Hex("0000000100020003"), 0, 8);
			Assert.Equal(Hex("11fbed2b01986de5"), C);
			// The same object is re-initialized for decryption.
			Idea.InitializeDecryption();
			Assert.Equal(Hex("0000000100020003"), Idea.Finish(C, 0, 8));
		}
			// Runs data through a provider context the way the library's callers do: ask the size, then take the output.
		private static byte[] RunContext(SBCryptoProv.TElCustomCryptoProvider Prov, SBCryptoProv.TElCustomCryptoContext Ctx, byte[] Data, bool Encrypt)
		{
			byte[] Out = null;
			int Size = 0;
			if (Encrypt) Prov.EncryptUpdate(Ctx, Data, 0, Data.Length, ref Out, 0, ref Size, null, null, null);
			else Prov.DecryptUpdate(Ctx, Data, 0, Data.Length, ref Out, 0, ref Size, null, null, null);
			Out = new byte[Size];
			if (Encrypt) Prov.EncryptUpdate(Ctx, Data, 0, Data.Length, ref Out, 0, ref Size, null, null, null);
			else Prov.DecryptUpdate(Ctx, Data, 0, Data.Length, ref Out, 0, ref Size, null, null, null);
			byte[] Tail = null;
			int TailSize = 0;
			if (Encrypt) Prov.EncryptFinal(Ctx, ref Tail, 0, ref TailSize, null, null, null);
			else Prov.DecryptFinal(Ctx, ref Tail, 0, ref TailSize, null, null, null);
			Tail = new byte[TailSize];
			if (Encrypt) Prov.EncryptFinal(Ctx, ref Tail, 0, ref TailSize, null, null, null);
			else Prov.DecryptFinal(Ctx, ref Tail, 0, ref TailSize, null, null, null);
			Prov.ReleaseCryptoContext(ref Ctx);
			return Out.Concat(Tail).ToArray();
		}

		// The built-in provider: ChaCha20 agrees with the RFC-checked routine; GOST 28147 in CBC pads and
		// round-trips, its ECB block is the cipher's own block, and a wrong-size IV is refused.
		[Fact]
		public void BuiltInProviderEncryptsWithChaCha20AndGost28147()
		{
			SBCryptoProv.TElCustomCryptoProvider Prov = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
			byte[] Key = Enumerable.Range(0, 32).Select(i => (byte)(i * 7)).ToArray();
			SBCryptoProv.TElCustomCryptoKey ChaKey = Prov.CreateKey(28708, 0, null);
			ChaKey.Value = Key;
			ChaKey.IV = Hex("000000000000004a00000000");
			byte[] C = RunContext(Prov, Prov.EncryptInit(28708, 0, ChaKey, null, null, null), Sunscreen, true);
			// The provider starts the keystream at counter 0, so it is compared with the routine
			// at 0, not with the RFC's counter 1.
			Assert.Equal(SBChaCha20.__Global.ChaCha20Encrypt(Key, Hex("000000000000004a00000000"), 0, Sunscreen), C);
			// 1000 bytes in pieces of 100, 455 and 445 give the bytes of one call
			byte[] Data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
			SBCryptoProv.TElCustomCryptoContext ChaCtx = Prov.EncryptInit(28708, 0, ChaKey, null, null, null);
			byte[] Pieces = new byte[0];
			// 100 and 555 are not multiples of 64, so the keystream must continue mid-block across
			// updates.
			foreach (int[] P in new[] { new[] { 0, 100 }, new[] { 100, 455 }, new[] { 555, 445 } })
			{
				byte[] Out = new byte[P[1]];
				// A stream cipher gives as many bytes as it takes in, so a buffer the size of each
				// piece is enough.
				int Size = P[1];
				Prov.EncryptUpdate(ChaCtx, Data, P[0], P[1], ref Out, 0, ref Size, null, null, null);
				Pieces = Pieces.Concat(Out.Take(Size)).ToArray();
			}
			// A fresh context from the same key encrypts the whole 1000 bytes in one call for the
			// comparison.
			Assert.Equal(RunContext(Prov, Prov.EncryptInit(28708, 0, ChaKey, null, null, null), Data, true), Pieces);
			Prov.ReleaseCryptoContext(ref ChaCtx);

			SBCryptoProv.TElCustomCryptoKey GostKey = Prov.CreateKey(28707, 0, null);
			GostKey.Value = Key;
			GostKey.IV = Hex("0102030405060708");
			byte[] Plain = Sunscreen.Take(20).ToArray();
			// 20 bytes padded up to the next 8-byte block give 24.
			byte[] Cbc = RunContext(Prov, Prov.EncryptInit(28707, 2, GostKey, null, null, null), Plain, true);
			Assert.Equal(24, Cbc.Length);
			Assert.Equal(Plain, RunContext(Prov, Prov.DecryptInit(28707, 2, GostKey, null, null, null), Cbc, false));

			byte[] Ecb = RunContext(Prov, Prov.EncryptInit(28707, 1, GostKey, null, null, null), Plain.Take(8).ToArray(), true);
			SBGOST2814789.TElGOST Gost = new SBGOST2814789.TElGOST();
			Gost.Key = Key;
			// The two block words are read as little-endian from the first 8 plaintext bytes, the
			// same way the output is written back.
			uint B0 = BitConverter.ToUInt32(Plain, 0), B1 = BitConverter.ToUInt32(Plain, 4);
			Gost.EncryptBlock(ref B0, ref B1);
			Assert.Equal(BitConverter.GetBytes(B0).Concat(BitConverter.GetBytes(B1)), Ecb.Take(8));

			// A 5-byte IV does not fit the 8-byte block.
			GostKey.IV = new byte[5];
			Assert.ThrowsAny<SBCryptoProv.EElCryptoProviderError>(() => Prov.EncryptInit(28707, 2, GostKey, null, null, null));
		}

		// TElSymmetricKeyMaterial through the default manager: generate, PBKDF2-HMAC-SHA256 derivation
		// ("password"/"salt"/4096, the published vector), save and load back.
		[Fact]
		public void SymmetricKeyMaterialGeneratesDerivesSavesAndLoads()
		{
			SBSymmetricCrypto.TElSymmetricKeyMaterial Km = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
			// 256 bits is a 32-byte key; the IV below is 64 bits, i.e. 8 bytes.
			Km.Generate(256);
			Assert.Equal(256, Km.Bits);
			Km.GenerateIV(64);
			Assert.Equal(8, Km.IV.Length);
			Assert.Throws<SBSymmetricCrypto.EElSymmetricCryptoError>(() => Km.GenerateIV(100));

			// Derivation replaces the generated key with the 32-byte PBKDF2 result.
			Km.DeriveKey(256, "password", Encoding.ASCII.GetBytes("salt"), 4096);
			Assert.Equal("c5e478d59288c841aa530db6845c4c8d962893a001ce4e11a4963873aa98134a", ToHex(Km.Key));

			System.IO.MemoryStream Ms = new System.IO.MemoryStream();
			Km.Save(Ms);
			SBSymmetricCrypto.TElSymmetricKeyMaterial Loaded = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
			Loaded.Load(Ms.ToArray(), 0, (int)Ms.Length);
			Assert.Equal(Km.Key, Loaded.Key);
			Assert.True(Loaded.Equals(Km, false));
		}
			private static byte[] Sha256(string S)
		{
			// SHA-256 from .NET gives the message digests signed below.
			return System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(S));
		}

		// P-256: the RFC 6979 A.2.5 key (D gives Q) and its published "sample" signature verify, a changed
		// message does not; a generated key signs and verifies through the DER form.
		[Fact]
		public void EcKeyGenerationAndEcdsaSignVerify()
		{
			// Every named curve's base point is on its curve and has the stated order.
			foreach (string Oid in new[] { "2a8648ce3d030101", "2b81040021", "2b81040022", "2b81040023", "2b8104000a", "2b8104001b", "2a850302022300", "2a850302022301", "2a850302022302", "2a850302022303" })
			{
				SBECCommon.TElECDomainParameters Named = new SBECCommon.TElECDomainParameters();
				Named.CurveOID = Hex(Oid);
				Assert.True(Named.Check(), Oid);
			}
			SBECCommon.TElECDomainParameters Dom = new SBECCommon.TElECDomainParameters();
			Dom.CurveOID = Hex("2a8648ce3d030107");
			Assert.True(Dom.Check());
			Assert.Equal(256, Dom.FieldBits);
			byte[] D = Hex("C9AFA9D845BA75166B5C215767B1D6934E50C3DB36E89B127B8A622B120F6721");
			byte[] Qx = Hex("60FED4BA255A9D31C961EB74C6356D68C049B8923B61FA6CE669622E60F29FB6");
			byte[] Qy = Hex("7903FE1008B8BC99A41AE9E95628BC64F2F1B20C2D7E9F5177A3C294D4462299");
			// ValidateKey checks that D times the base point gives (Qx, Qy).
			Assert.True(SBECCommon.__Global.ValidateKey(Dom, D, Qx, Qy));
			byte[] R = Hex("EFD48B2AACB6A8FD1140DD9CD45E81D69D2C877B56AAF991C34D0EA84EAF3716");
			byte[] S = Hex("F7CB1C942D657C41D436C7A1B6E29F65F3E900DBB9AFF4064DC4AB2F843ACDA8");
			Assert.True(SBECDSA.Unit.VerifyEx(Sha256("sample"), Qx, Qy, R, S, Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, 0));
			Assert.False(SBECDSA.Unit.VerifyEx(Sha256("samples"), Qx, Qy, R, S, Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, 0));

			byte[] GD = null, GX = null, GY = null;
			int DS = 0, XS = 0, YS = 0;
			// The first call with null buffers only sets DS, XS and YS and returns false.
			Assert.False(SBECDSA.__Global.GenerateEx(Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, ref GD, ref DS, ref GX, ref XS, ref GY, ref YS));
			GD = new byte[DS]; GX = new byte[XS]; GY = new byte[YS];
			Assert.True(SBECDSA.__Global.GenerateEx(Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, ref GD, ref DS, ref GX, ref XS, ref GY, ref YS));
			Assert.True(SBECCommon.__Global.ValidateKey(Dom, GD, GX, GY));
			byte[] SR = new byte[32], SS = new byte[32];
			int RS = 32, SSz = 32;
			Assert.True(SBECDSA.Unit.SignEx(Sha256("message"), GD, Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, 0, ref SR, ref RS, ref SS, ref SSz));
			// DER of two INTEGERs of at most 33 content bytes is at most 2 + 2 × 35 = 72 bytes, so
			// 80 is enough.
			byte[] Der = new byte[80];
			int DerLen = 80;
			Assert.True(SBDSA.Unit.EncodeSignature(SR, SS, ref Der, ref DerLen));
			// 33 bytes leave room for the leading zero DER adds when the high bit is set.
			byte[] R2 = new byte[33], S2 = new byte[33];
			int R2S = 33, S2S = 33;
			Assert.True(SBDSA.Unit.DecodeSignature(Der.Take(DerLen).ToArray(), ref R2, ref R2S, ref S2, ref S2S));
			Assert.True(SBECDSA.Unit.VerifyEx(Sha256("message"), GX, GY, R2.Take(R2S).ToArray(), S2.Take(S2S).ToArray(), Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, 0));
			Assert.False(SBECDSA.Unit.VerifyEx(Sha256("message!"), GX, GY, SR, SS, Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, 0));

			// The public point encodes and decodes, compressed too.
			byte[] Enc = new byte[33];
			int EncLen = 33;
			Assert.True(SBECCommon.__Global.PointToBuffer(Qx, Qy, Dom, ref Enc, ref EncLen, true, false));
			byte[] BX = new byte[32], BY = new byte[32];
			int BXS = 32, BYS = 32;
			Assert.True(SBECCommon.__Global.BufferToPoint(Enc, Dom, ref BX, ref BXS, ref BY, ref BYS));
			// Y is recomputed from X and the parity in the prefix byte.
			Assert.Equal(Qy, BY);
		}

		// ECDH on P-256 and on the binary curve sect163k1: both sides reach the same point.
		[Theory]
		[InlineData("2a8648ce3d030107")]
		[InlineData("2b81040001")]
		public void EcdhAgreement(string CurveOid)
		{
			SBECCommon.TElECDomainParameters Dom = new SBECCommon.TElECDomainParameters();
			Dom.CurveOID = Hex(CurveOid);
			Assert.True(Dom.Check());
			// Keys[0..2] are side A's D, X, Y and Keys[3..5] are side B's.
			byte[][] Keys = new byte[6][];
			for (int k = 0; k < 2; k++)
			{
				byte[] D = new byte[32], X = new byte[32], Y = new byte[32];
				int DS = 32, XS = 32, YS = 32;
				Assert.True(SBECDSA.__Global.GenerateEx(Dom.A, Dom.B, Dom.X, Dom.Y, Dom.N, Dom.P, Dom.FieldType, Dom.Field, ref D, ref DS, ref X, ref XS, ref Y, ref YS));
				Keys[k * 3] = D.Take(DS).ToArray(); Keys[k * 3 + 1] = X.Take(XS).ToArray(); Keys[k * 3 + 2] = Y.Take(YS).ToArray();
			}
			// Turns big-endian bytes into little-endian 32-bit digits; the 4 zero bytes complete
			// the last digit, e.g. 01 02 03 becomes 7 bytes, Length 1, digit 0x00010203.
			Func<byte[], SBMath.TLInt> L = B =>
			{
				SBMath.TLInt V;
				SBMath.__Global.LCreate(out V);
				byte[] Le = Enumerable.Reverse(B).Concat(new byte[4]).ToArray();
				V.Length = Le.Length / 4;
				V.Digits = Enumerable.Range(0, V.Length).Select(i => BitConverter.ToUInt32(Le, i * 4)).ToArray();
				return V;
			};
			SBMath.TLInt Ax = null, Ay = null, Bx = null, By = null;
			if (Dom.FieldType == SBECCommon.TElECDomainParameters.SB_EC_FLD_TYPE_FP)
			{
				// Each side multiplies the other's public point by its own private scalar, so both
				// get D_A·D_B·G.
				SBECMath.__Global.ECPFpExpJA(L(Keys[4]), L(Keys[5]), L(Dom.P), L(Dom.A), L(Keys[0]), ref Ax, ref Ay, Dom.Field);
				SBECMath.__Global.ECPFpExpJA(L(Keys[1]), L(Keys[2]), L(Dom.P), L(Dom.A), L(Keys[3]), ref Bx, ref By, Dom.Field);
			}
			else
			{
				SBECMath.__Global.ECPF2mPExpLDA(L(Keys[4]), L(Keys[5]), L(Dom.A), L(Dom.B), L(Dom.P), L(Keys[0]), ref Ax, ref Ay, Dom.Field);
				SBECMath.__Global.ECPF2mPExpLDA(L(Keys[1]), L(Keys[2]), L(Dom.A), L(Dom.B), L(Dom.P), L(Keys[3]), ref Bx, ref By, Dom.Field);
			}
			// Only the first Length digits count; digits past them are not compared.
			Assert.Equal(Ax.Digits.Take(Ax.Length), Bx.Digits.Take(Bx.Length));
			Assert.Equal(Ay.Digits.Take(Ay.Length), By.Digits.Take(By.Length));
		}
			private static SBMath.TLInt LInt(string HexValue)
		{
			SBMath.TLInt V;
			SBMath.__Global.LCreate(out V);
			// Odd-length hex gets a leading zero first, e.g. "abc" becomes "0abc".
			byte[] Le = Enumerable.Reverse(Hex(HexValue.Length % 2 == 0 ? HexValue : "0" + HexValue)).Concat(new byte[4]).ToArray();
			V.Length = Le.Length / 4;
			V.Digits = Enumerable.Range(0, V.Length).Select(i => BitConverter.ToUInt32(Le, i * 4)).ToArray();
			return V;
		}

		// GOST R 34.10-2001: the example of the standard (RFC 5832: d gives Q, and its s || r verifies for e),
		// then a fresh signature verifies and a changed digest does not.
		[Fact]
		public void Gost34102001SignAndVerify()
		{
			byte[] P = Hex("8000000000000000000000000000000000000000000000000000000000000431"), A = Hex("07");
			byte[] B = Hex("5FBFF498AA938CE739B8E022FBAFEF40563F6E6A3472FC2A514C0CE9DAE23B7E");
			byte[] Q = Hex("8000000000000000000000000000000150FE8A1892976154C59CFC193ACCF5B3");
			byte[] GX = Hex("02"), GY = Hex("08E2A8A0E65147D4BD6316030E16D19C85C97F0A9CA267122B96ABBCEA7E8FC8");
			byte[] D = Hex("7A929ADE789BB9BE10ED359DD39A72C11B60961F49397EEE1D19CE9891EC3B28");
			byte[] QX = Hex("7F2B49E270DB6D90D8595BEC458B50C58585BA1D4E9B788F6689DBD8E56FD80B");
			byte[] QY = Hex("26F1B489D6701DD185C8413A977B3CBBAF64D1C593D26627DFFB101A87FF77DA");
			SBECCommon.TElECDomainParameters Dom = new SBECCommon.TElECDomainParameters();
			// The curve is set field by field, with no OID.
			Dom.P = P; Dom.A = A; Dom.B = B; Dom.N = Q; Dom.X = GX; Dom.Y = GY;
			Assert.True(SBECCommon.__Global.ValidateKey(Dom, D, QX, QY));
			byte[] E = Hex("2DFBC1B372D89A1188C09C52E0EEC61FCE52032AB1022E8E67ECE6672B043EE5");
			byte[] Sig = Hex("01456C64BA4642A1653C235A98A60249BCD6D3F746B631DF928014F6C5BF9C40" + "41AA28D2F1AB148280CD9ED56FEDA41974053554A42767B83AD043FD39DC0493");
			Assert.True(SBGOST341001.__Global.Verify(E, QX, QY, Sig, A, B, GX, GY, Q, P));

			byte[] Own = new byte[64];
			// Room for two 32-byte values.
			int Size = 64;
			Assert.True(SBGOST341001.__Global.Sign(Sha256("message"), D, A, B, GX, GY, Q, P, ref Own, ref Size));
			Assert.True(SBGOST341001.__Global.Verify(Sha256("message"), QX, QY, Own, A, B, GX, GY, Q, P));
			Assert.False(SBGOST341001.__Global.Verify(Sha256("massage"), QX, QY, Own, A, B, GX, GY, Q, P));
		}

		// GOST R 34.10-94 over a 1024-bit group with a 256-bit subgroup: y = a^x mod p by LMModPower, sign,
		// verify, and a changed digest fails.
		[Fact]
		public void Gost341094SignAndVerify()
		{
			SBMath.TLInt P = LInt(Group1024P);
			SBMath.TLInt Q = LInt("885391ad58f35f00dfbe304d3ab73b31601a572ae1820c3d2ce3bbe6c9e6f455");
			SBMath.TLInt A = LInt(Group1024G);
			SBMath.TLInt X = LInt("1d5f3a8c6e2b4d7f9a0c3e5b7d9f1a2c4e6b8d0f2a4c6e8b1d3f5a7c9e0b2d41");
			SBMath.TLInt Y = null;
			// The public key is Y = A^X mod P; the private X never goes to Verify.
			SBMath.__Global.LMModPower(A, X, P, ref Y, null, null, false);
			byte[] Sig = SBGOST341094.TElGOSTSigner.Sign(Sha256("document"), P, Q, A, X);
			// Two 256-bit values, the size of the subgroup order Q.
			Assert.Equal(64, Sig.Length);
			Assert.True(SBGOST341094.TElGOSTSigner.Verify(Sha256("document"), Sig, P, Q, A, Y));
			Assert.False(SBGOST341094.TElGOSTSigner.Verify(Sha256("documents"), Sig, P, Q, A, Y));
		}
			// SRP-6a (RFC 5054, 1024-bit group): x of the appendix B example, then client and server reach the
		// same secret; a wrong password gives another one and a zero client value is refused.
		[Fact]
		public void SrpClientAndServerAgree()
		{
			byte[] Salt = Hex("BEB25379D1A8581EB5A727673A2441EE");
			SBSRP.TSRPContext Server = default(SBSRP.TSRPContext), Client = default(SBSRP.TSRPContext);
			SBSRP.__Global.SrpInitContext(ref Server);
			SBSRP.__Global.SrpInitContext(ref Client);
			SBMath.TLInt X = null;
			// For SRP-6a, x = SHA1(salt | SHA1(user ":" password)), 20 bytes.
			SBSRP.__Global.SrpPrepareClientX("alice", "password123", Salt, ref X);
			Assert.Equal("94b7555aabe9127cc58ccf4993db6cf84d16c124", ToHex(SBSRP.__Global.SrpLIntToBytesImplicit(X)));

			SBMath.TLInt N = null, G = null, V = null;
			SBMath.__Global.LCreate(out N); SBMath.__Global.LCreate(out G);
			SBSRP.__Global.LInitBytes(N, SBSRP.__Global.TSRPPrimes_1024);
			SBSRP.__Global.LInitBytes(G, new byte[] { 2 });
			// The verifier is v = g^x mod N; the server gets only v, never the password.
			SBMath.__Global.LMModPower(G, X, N, ref V, null, null, false);

			SBSRP.__Global.LInitBytes(Server.N, SBSRP.__Global.TSRPPrimes_1024);
			SBSRP.__Global.LInitBytes(Server.G, new byte[] { 2 });
			SBSRP.__Global.LInitBytes(Server.V, SBSRP.__Global.LIntToBytes(V));
			Server.Salt = Salt;
			// Server.B is read from the context after this call.
			SBSRP.__Global.SrpServerInit(ref Server);

			// Each call runs the client against the same server B and makes the server recompute S
			// from the new A.
			Func<string, byte[]> ClientSecret = Password =>
			{
				SBSRP.__Global.LInitBytes(Client.N, SBSRP.__Global.TSRPPrimes_1024);
				SBSRP.__Global.LInitBytes(Client.G, new byte[] { 2 });
				SBSRP.__Global.LInitBytes(Client.B, SBSRP.__Global.SrpLIntToBytesImplicit(Server.B));
				SBSRP.__Global.SrpPrepareClientX("alice", Password, Salt, ref Client.X);
				SBSRP.__Global.SrpPrepareClientKeyTLS(ref Client);
				SBSRP.__Global.LInitBytes(Server.A, SBSRP.__Global.SrpLIntToBytesImplicit(Client.A));
				SBSRP.__Global.SrpPrepareServerKeyTLS(ref Server);
				return SBSRP.__Global.SrpLIntToBytesImplicit(Client.S);
			};
			Assert.Equal(ClientSecret("password123"), SBSRP.__Global.SrpLIntToBytesImplicit(Server.S));
			Assert.NotEqual(ClientSecret("password124"), SBSRP.__Global.SrpLIntToBytesImplicit(Server.S));

			// A value that is 0 mod N must be refused.
			SBSRP.__Global.LInitBytes(Server.A, new byte[] { 0 });
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => SBSRP.__Global.SrpPrepareServerKeyTLS(ref Server));
			SBSRP.__Global.SrpDestroyContext(ref Server);
		}
			private const string Group1024P = "ab8a975a56845dda0d64d185cc6039bc79e965359cd6fa50018387d285a09b3190516fdea824c8e829cd4c6a5eaabd4e76ab87c84d60d5d8265f8b4e113874ef4e46b6fb82c021691e1d7ede810228f3def9cf69b03621df8655a3e8a02936c6d75e694238dcf5aa01fc2906b7532277542c84e8724df5d28d4fed2e5c5d113b";
		private const string Group1024G = "8fa75dc0a56c285a9db3d1b38dd46ce9b02a9bcbfd9e39ae5174c24460f4f0260ee9ee842dfb4e289d8b3de8eeaeb59681632b55b38edc3ed8cb18d462782a9c2d76cd846520a0b0dd72eea8870cad3c3e8a702ec4d7a2172bdcc3fec714b4b2c32dca158642a51982c485248628a2a44da5656f4d5876cd0486c8c21f16f334";

		// DH: both sides' LMModPower give one secret. ElGamal: encrypt/decrypt, the pair's DER form
		// round-trips, a signature verifies and fails for another message.
		[Fact]
		public void DiffieHellmanAndElGamal()
		{
			SBMath.TLInt P = LInt(Group1024P), G = LInt(Group1024G);
			// Small private exponents, not from a published vector.
			SBMath.TLInt Xa = LInt("5a17c3e9"), Xb = LInt("c0ffee1234567890"), Ya = null, Yb = null, Sa = null, Sb = null;
			SBMath.__Global.LMModPower(G, Xa, P, ref Ya, null, null, false);
			SBMath.__Global.LMModPower(G, Xb, P, ref Yb, null, null, false);
			// (g^b)^a and (g^a)^b are the same value mod p.
			SBMath.__Global.LMModPower(Yb, Xa, P, ref Sa, null, null, false);
			SBMath.__Global.LMModPower(Ya, Xb, P, ref Sb, null, null, false);
			Assert.Equal(SBSRP.__Global.LIntToBytes(Sa), SBSRP.__Global.LIntToBytes(Sb));

			// The message is taken as a number and must stay below P.
			SBMath.TLInt M = LInt("48656c6c6f20456c47616d616c"), A = null, B = null, D = null;
			SBElgamal.__Global.Encrypt(M, P, G, Ya, ref A, ref B);
			// Two values of at most 128 bytes each in DER fit in 300 bytes.
			byte[] Blob = new byte[300];
			int Size = 300;
			Assert.True(SBElgamal.__Global.EncodeResult(SBSRP.__Global.SrpLIntToBytesImplicit(A), SBSRP.__Global.SrpLIntToBytesImplicit(B), ref Blob, ref Size));
			byte[] A2 = new byte[200], B2 = new byte[200];
			int AS = 200, BS = 200;
			Assert.True(SBElgamal.__Global.DecodeResult(Blob.Take(Size).ToArray(), ref A2, ref AS, ref B2, ref BS));
			SBMath.TLInt A3 = LInt(ToHex(A2.Take(AS).ToArray())), B3 = LInt(ToHex(B2.Take(BS).ToArray()));
			SBElgamal.__Global.Decrypt(P, Xa, A3, B3, ref D);
			Assert.Equal("48656c6c6f20456c47616d616c", ToHex(SBSRP.__Global.SrpLIntToBytesImplicit(D)));

			SBMath.TLInt R = null, S = null;
			SBElgamal.__Global.Sign(M, P, G, Xa, ref R, ref S);
			Assert.True(SBElgamal.__Global.Verify(M, P, G, Ya, R, S));
			// Only the last byte differs (6c becomes 6d).
			Assert.False(SBElgamal.__Global.Verify(LInt("48656c6c6f20456c47616d616d"), P, G, Ya, R, S));
		}
			// The users database: a user added with a password checks good and bad passwords, and the file
		// saved under one password loads back under it and is refused under another.
		[Fact]
		public void UsersDatabaseChecksPasswordsAndSavesAndLoads()
		{
			// A unique temp name; the file is deleted in finally even when an assert fails.
			string File = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "users-" + Guid.NewGuid().ToString("N") + ".dat");
			try
			{
				SBUsers.TElUsers Users = new SBUsers.TElUsers(null);
				// Loading creates user objects through this handler.
				Users.OnCreateNewUser += () => new SBUsers.TElCustomUser("");
				SBUsers.TElCustomUser Alice = new SBUsers.TElCustomUser("alice");
				Alice.Password = "s3cret";
				Users.AddUser(Alice);
				// Names are matched without regard to case.
				Assert.True(Users.IsValidPassword("ALICE", "s3cret"));
				Assert.False(Users.IsValidPassword("alice", "secret"));
				// "Alice" is taken to be the same name as "alice", so adding it throws.
				Assert.Throws<SBUsers.EElUserStorageError>(() => Users.AddUser(new SBUsers.TElCustomUser("Alice")));
				Users.Save(File, "file-pass");

				SBUsers.TElUsers Loaded = new SBUsers.TElUsers(null);
				Loaded.OnCreateNewUser += () => new SBUsers.TElCustomUser("");
				Loaded.Load(File, "file-pass");
				Assert.Equal(1, Loaded.Count);
				Assert.True(Loaded.IsValidPassword("alice", "s3cret"));
				Assert.False(Loaded.IsValidPassword("alice", "wrong"));
				SBUsers.TElUsers Wrong = new SBUsers.TElUsers(null);
				Wrong.OnCreateNewUser += () => new SBUsers.TElCustomUser("");
				// A wrong file password may throw or load nothing; either way alice must not
				// validate.
				try { Wrong.Load(File, "other-pass"); } catch (Exception) { }
				Assert.False(Wrong.IsValidPassword("alice", "s3cret"));
			}
			finally
			{
				System.IO.File.Delete(File);
			}
		}

		// The DC node tree: values, a list and a name saved with the default encoding and read back.
		[Fact]
		public void DcNodeTreeSavesAndLoads()
		{
			SBDCEnc.TElDCNode Root = new SBDCEnc.TElDCNode();
			Root.Name = "request";
			Root.AddNode("operation", "sign");
			Root.AddNode("count", 42);
			Root.AddNode("detached", true);
			SBStringList.TElStringList List = new SBStringList.TElStringList();
			List.Add("a"); List.Add("b");
			Root.AddNode("items", List, "item");
			SBRDN.TElRelativeDistinguishedName Name = new SBRDN.TElRelativeDistinguishedName();
			Name.Add(Hex("550403"), Encoding.ASCII.GetBytes("Signer"), 0x13);
			Root.AddNode("subject", Name, "attr");
			System.IO.MemoryStream Ms = new System.IO.MemoryStream();
			Root.SaveToStream(Ms, null);

			// Loading reads from the current position, so the stream is rewound first.
			Ms.Position = 0;
			SBDCEnc.TElDCNode Back = new SBDCEnc.TElDCNode();
			Back.LoadFromStream(Ms, 0, null);
			Assert.Equal("request", Back.Name);
			Assert.Equal("sign", Back.ReadString("operation", "", true));
			Assert.Equal(42, Back.ReadInteger("count", 0, true));
			Assert.True(Back.ReadBoolean("detached", false, true));
			SBStringList.TElStringList Items = new SBStringList.TElStringList();
			Back.ReadStringList("items", Items, true);
			Assert.Equal(new[] { "a", "b" }, new[] { Items[0], Items[1] });
			SBRDN.TElRelativeDistinguishedName Subject = new SBRDN.TElRelativeDistinguishedName();
			Back.ReadRDN("subject", Subject, true);
			Assert.True(SBRDN.__Global.CompareRDN(Name, Subject));
			// With the last argument true, a missing name throws instead of giving the default.
			Assert.Throws<SBDCEnc.EElDCEncodingError>(() => Back.ReadString("missing", "", true));
			Assert.Throws<SBDCEnc.EElDCEncodingError>(() => new SBDCEnc.TElDCNode().LoadFromStream(new System.IO.MemoryStream(new byte[] { 1, 2, 3, 4, 5 }), 0, null));
		}

		// Algorithm identifiers: RSA gets NULL parameters, ECDSA none, a named and an explicit curve
		// (openssl's encoding of P-256) read and write back the same.
		[Fact]
		public void AlgorithmIdentifiersToAndFromAsn1()
		{
			// The RSA signature identifier carries NULL parameters (the trailing 0500).
			Assert.Equal("300d06092a864886f70d01010b0500", ToHex(SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateByAlgorithm(8).WriteToBuffer()));
			// The ECDSA one has no parameters at all.
			Assert.Equal("300a06082a8648ce3d040302", ToHex(SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateByAlgorithm(18).WriteToBuffer()));
			SBAlgorithmIdentifier.TElECAlgorithmIdentifier Ec = new SBAlgorithmIdentifier.TElECAlgorithmIdentifier();
			Ec.Curve = Hex("2a8648ce3d030107");
			// The named curve's OID is the parameter.
			Assert.Equal("301306072a8648ce3d020106082a8648ce3d030107", ToHex(Ec.WriteToBuffer()));

			string Explicit = "3082010306072a8648ce3d02013081f7020101302c06072a8648ce3d0101022100ffffffff00000001000000000000000000000000ffffffffffffffffffffffff305b0420ffffffff00000001000000000000000000000000fffffffffffffffffffffffc04205ac635d8aa3a93e7b3ebbd55769886bc651d06b0cc53b0f63bce3c3e27d2604b031500c49d360886e704936a6678e1139d26b7819f7e900441046b17d1f2e12c4247f8bce6e563a440f277037d812deb33a0f4a13945d898c2964fe342e2fe1a7f9b8ee7eb4a7c0f9e162bce33576b315ececbb6406837bf51f5022100ffffffff00000000ffffffffffffffffbce6faada7179e84f3b9cac2fc632551020101";
			SBASN1Tree.TElASN1ConstrainedTag Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Hex(Explicit)));
			SBAlgorithmIdentifier.TElAlgorithmIdentifier Read = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag((SBASN1Tree.TElASN1ConstrainedTag)Root.GetField(0));
			SBAlgorithmIdentifier.TElECAlgorithmIdentifier ReadEc = Assert.IsType<SBAlgorithmIdentifier.TElECAlgorithmIdentifier>(Read);
			Assert.True(ReadEc.SpecifiedCurve);
			Assert.Equal("ffffffff00000000ffffffffffffffffbce6faada7179e84f3b9cac2fc632551", ToHex(ReadEc.N));
			// Explicit parameters are written back as read, not replaced by a curve OID.
			Assert.Equal(Explicit, ToHex(Read.WriteToBuffer()));
			// The named and explicit forms compare unequal even for the same curve.
			Assert.False(Read.Equals(Ec));
		}

		// DH through the built-in provider: decrypting the peer's public value gives the shared secret.
		[Fact]
		public void DiffieHellmanDecryptOfThePeerValueGivesTheSharedSecret()
		{
			SBCryptoProv.TElCustomCryptoProvider Prov = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
			SBCryptoProv.TElCustomCryptoKey Key = Prov.CreateKey(29703, 0, null);
			Key.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, Hex(Group1024P));
			Key.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, Hex(Group1024G));
			Key.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_X, Hex("5a17c3e9"));
			SBMath.TLInt Yb = null, S = null;
			SBMath.__Global.LMModPower(LInt(Group1024G), LInt("c0ffee1234567890"), LInt(Group1024P), ref Yb, null, null, false);
			SBMath.__Global.LMModPower(Yb, LInt("5a17c3e9"), LInt(Group1024P), ref S, null, null, false);
			// Decrypting the peer's value Yb gives Yb^X mod P with X set above.
			Assert.Equal(ToHex(SBSRP.__Global.LIntToBytes(S)), ToHex(RunContext(Prov, Prov.DecryptInit(29703, 0, Key, null, null, null), SBSRP.__Global.LIntToBytes(Yb), false)));
		}

		[Fact]
		public void UsersDatabaseKeepsANameOfThreeByteCharacters()
		{
			SBUsers.TElUsers Users = new SBUsers.TElUsers(null);
			// Three characters of three UTF-8 bytes each, nine bytes in all.
			Users.AddUser(new SBUsers.TElCustomUser("\u65E5\u672C\u8A9E"));
			var S = new System.IO.MemoryStream();
			Users.SaveToStream(S, "file-pass");
			SBUsers.TElUsers Loaded = new SBUsers.TElUsers(null);
			Loaded.OnCreateNewUser += () => new SBUsers.TElCustomUser("");
			Loaded.LoadFromStream(new System.IO.MemoryStream(S.ToArray()), "file-pass");
			Assert.Equal("\u65E5\u672C\u8A9E", Loaded[0].Name);
		}
	}
}
