using System;
using Xunit;

namespace Security.Tests
{
	public class Core003PemTests
	{
		/// <summary>
		/// Same two-call sizing as the other tests; the label goes into the BEGIN and END lines and
		/// comes back as the header on decode.
		/// </summary>
		private static byte[] Encode(byte[] Data, bool Encrypt, string Pass)
		{
			byte[] Buf = null;
			int Size = 0;
			Assert.False(SBPEM.__Global.Encode(Data, ref Buf, ref Size, "X509 CRL", Encrypt, Pass));
			Buf = new byte[Size];
			Assert.True(SBPEM.__Global.Encode(Data, ref Buf, ref Size, "X509 CRL", Encrypt, Pass));
			return Buf;
		}

		/// <summary>
		/// Any result other than NOT_ENOUGH_SPACE is returned from the first call with Data still
		/// null; otherwise the buffer is sized and decoding runs again.
		/// </summary>
		private static int Decode(byte[] Pem, string Pass, out byte[] Data, out string Header)
		{
			Data = null;
			Header = null;
			int Size = 0;
			int R = SBPEM.__Global.Decode(Pem, ref Data, Pass, ref Size, ref Header);
			if (R != SBPEM.__Global.PEM_DECODE_RESULT_NOT_ENOUGH_SPACE)
				return R;
			Data = new byte[Size];
			R = SBPEM.__Global.Decode(Pem, ref Data, Pass, ref Size, ref Header);
			Assert.Equal(Size, Data.Length);
			return R;
		}

		[Fact]
		public void PlainBlockRoundTripsWithItsLabel()
		{
			byte[] Data = new byte[100];
			for (int i = 0; i < Data.Length; i++)
				Data[i] = (byte)(i * 7);
			byte[] Pem = Encode(Data, false, "");
			Assert.StartsWith("-----BEGIN X509 CRL-----", SBUtils.__Global.StringOfBytes(Pem));

			byte[] Back;
			string Header;
			// 0 is the success code.
			Assert.Equal(0, Decode(Pem, "", out Back, out Header));
			Assert.Equal("X509 CRL", Header);
			Assert.Equal(Data, Back);
		}

		[Fact]
		public void EncryptedBlockNeedsTheRightPassphrase()
		{
			byte[] Data = SBUtils.__Global.BytesOfString("secret payload");
			byte[] Pem = Encode(Data, true, "pw");
			// Encrypting adds a DEK-Info header that names the cipher, followed by its IV.
			Assert.Contains("DEK-Info: DES-EDE3-CBC,", SBUtils.__Global.StringOfBytes(Pem));

			byte[] Back;
			string Header;
			// A wrong passphrase gives its own code, not a format error, and Back is left null.
			Assert.Equal(SBPEM.__Global.PEM_DECODE_RESULT_INVALID_PASSPHRASE, Decode(Pem, "", out Back, out Header));
			Assert.Equal(0, Decode(Pem, "pw", out Back, out Header));
			Assert.Equal(Data, Back);
		}

		[Fact]
		public void TextWithoutABlockIsRefused()
		{
			byte[] Back;
			string Header;
			// A BEGIN line without a matching END line is a format error.
			Assert.Equal(SBPEM.__Global.PEM_DECODE_RESULT_INVALID_FORMAT,
				Decode(SBUtils.__Global.BytesOfString("-----BEGIN X509 CRL-----\nAAAA\n"), "", out Back, out Header));
			// RaisePEMError turns a result code into an exception.
			Assert.Throws<SBPEM.EElPEMError>(() => SBPEM.__Global.RaisePEMError(SBPEM.__Global.PEM_DECODE_RESULT_INVALID_FORMAT));
		}
	}

	public class Core003ConversionTests
	{
		[Fact]
		public void ByteStringsMapOneCharPerByte()
		{
			byte[] All = new byte[256];
			for (int i = 0; i < 256; i++)
				All[i] = (byte)i;
			string S = SBUtils.__Global.StringOfBytes(All);
			// Each byte becomes the char of the same value, so 0xFF becomes U+00FF and the string
			// has exactly 256 chars.
			Assert.Equal(256, S.Length);
			Assert.Equal('\u00FF', S[255]);
			Assert.Equal(All, SBUtils.__Global.BytesOfString(S));
			// The byte-array constant takes the low byte of each char: chars 85, 29 and 55 give
			// 0x55 0x1D 0x37.
			Assert.Equal(new byte[] { 0x55, 0x1D, 0x37 }, (byte[])(SBConstants.TByteArrayConst)("" + (char)85 + (char)29 + (char)55));
		}

		[Fact]
		public void OidTextAndAlgorithmTablesAgree()
		{
			byte[] Sha256 = SBStrUtils.__Global.StrToOID("2.16.840.1.101.3.4.2.1");
			Assert.Equal("2.16.840.1.101.3.4.2.1", SBStrUtils.__Global.OIDToStr(Sha256));
			Assert.Equal(28932, SBConstants.__Global.GetHashAlgorithmByOID(Sha256));
			// The hash-only lookup and the general lookup must give the same code for this
			// identifier.
			Assert.Equal(28932, SBConstants.__Global.GetAlgorithmByOID(Sha256, false));
			// The GOST R 34.10-94 identifier gives the certificate code 25 without provider codes.
			Assert.Equal(25, SBConstants.__Global.GetAlgorithmByOID(SBConstants.__Global.SB_OID_GOST_R3410_1994, false));
			Assert.Equal(29697, SBConstants.__Global.GetAlgorithmByOID(SBConstants.__Global.SB_OID_RSAENCRYPTION, true));
			Assert.Equal("1.2.840.113549.3.7", SBStrUtils.__Global.OIDToStr(SBConstants.__Global.GetOIDByAlgorithm(28675)));
			// A text component that is not a number gives an empty array, not an exception.
			Assert.Equal(new byte[0], SBStrUtils.__Global.StrToOID("1.x.3"));
		}

		[Fact]
		public void AsnTimesReadOffsetsAndTheCenturyPivot()
		{
			// Two-digit years pivot at 50: 49 reads as 2049 and 50 as 1950.
			Assert.Equal(new DateTime(2049, 12, 31, 23, 59, 58), SBUtils.__Global.UTCTimeToDateTime("491231235958Z", false));
			Assert.Equal(new DateTime(1950, 1, 1, 0, 0, 0), SBUtils.__Global.UTCTimeToDateTime("500101000000Z", false));
			// The +0200 offset is subtracted, so 12:30 local time is 10:30 UTC.
			Assert.Equal(new DateTime(2020, 5, 1, 10, 30, 0), SBUtils.__Global.GeneralizedTimeToDateTime("20200501123000+0200"));
			DateTime T = new DateTime(2021, 3, 4, 5, 6, 7, 250);
			// 250 ms is written as .25, with the trailing zero dropped and a Z suffix.
			Assert.Equal("20210304050607.25Z", SBUtils.__Global.DateTimeToGeneralizedTime(T));
			Assert.Equal(T, SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.DateTimeToGeneralizedTime(T)));
			Assert.Throws<FormatException>(() => SBUtils.__Global.GeneralizedTimeToDateTime("2020x501"));
		}

		[Fact]
		public void CertificateNameWildcardCoversOneLabelOnly()
		{
			// Matching ignores case on both sides.
			Assert.True(SBStrUtils.__Global.DomainNameMatchesCertSN("WWW.Example.com", "*.example.COM"));
			// A wildcard may also stand for part of a label.
			Assert.True(SBStrUtils.__Global.DomainNameMatchesCertSN("www.example.com", "w*.example.com"));
			// The wildcard must cover exactly one label: none is too few, two are too many.
			Assert.False(SBStrUtils.__Global.DomainNameMatchesCertSN("example.com", "*.example.com"));
			Assert.False(SBStrUtils.__Global.DomainNameMatchesCertSN("a.b.example.com", "*.example.com"));
			// A wildcard directly over a single-label suffix is refused.
			Assert.False(SBStrUtils.__Global.DomainNameMatchesCertSN("example.com", "*.com"));
			Assert.False(SBStrUtils.__Global.DomainNameMatchesCertSN("www.example.org", "www.example.com"));
		}

		[Fact]
		public void Base64DecodeSizesFirstAndRefusesBadText()
		{
			// The CRLF inside the text is skipped; 8 Base64 chars with one '=' give the 5 bytes of
			// "hello".
			byte[] In = SBUtils.__Global.BytesOfString("aGVs\r\nbG8=");
			byte[] Out = null;
			int Size = 0;
			Assert.Equal(SBEncoding.__Global.BASE64_DECODE_NOT_ENOUGH_SPACE, SBEncoding.__Global.Base64Decode(In, ref Out, ref Size));
			Out = new byte[Size];
			Assert.Equal(0, SBEncoding.__Global.Base64Decode(In, ref Out, ref Size));
			Assert.Equal("hello", SBUtils.__Global.StringOfBytes(Out));
			// '*' is outside the Base64 alphabet; Out and Size are reused from the call before.
			Assert.Equal(SBEncoding.__Global.BASE64_DECODE_INVALID_CHARACTER,
				SBEncoding.__Global.Base64Decode(SBUtils.__Global.BytesOfString("aGV*"), ref Out, ref Size));
		}
	}
}
