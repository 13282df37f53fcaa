using System;
using System.Text;
using SBChSConv;
using SBChSConvBase;
using SBUtils;
using Xunit;

namespace Security.Tests
{
	// Charset conversion through SBChSConv (CreateCharset, TPlConverter) and the Unicode
	// normalisation and stringprep checks of SBChSUnicode.
	public class CharsetTests
	{
		private static string Hex(byte[] Data)
		{
			return BitConverter.ToString(Data);
		}

		[Fact]
		public void CreateCharsetByNameAndAliasConvertsASingleBytePage()
		{
			IPlCharset ByName = SBChSConv.__Global.CreateCharset("koi8-r");
			IPlCharset ByAlias = SBChSConv.__Global.CreateCharset("CSKOI8R");
			Assert.Same(ByName.GetMetaClass(), ByAlias.GetMetaClass());
			Assert.Equal("Cyrillic (KOI8-R)", ByAlias.GetDescription());

			byte[] Koi = SBChSConv.__Global.ConvertFromUnicode("Привет", "koi8-r");
			Assert.Equal("F0-D2-C9-D7-C5-D4", Hex(Koi));
			Assert.Equal("Привет", SBChSConv.__Global.ConvertToUnicode(Koi, "koi8r"));

			// KOI8-R bytes to CP866 bytes straight through the converter.
			Assert.Equal("8F-E0-A8-A2-A5-E2", Hex(new TPlConverter("koi8-r", "cp866").Convert(Koi)));
		}

		[Fact]
		public void UnicodeFormsRoundTrip()
		{
			string Text = "Aé€\U0001D11E";
			Assert.Equal(Hex(Encoding.UTF8.GetBytes(Text)), Hex(SBChSConv.__Global.ConvertFromUnicode(Text, "utf-8")));
			Assert.Equal(Hex(Encoding.BigEndianUnicode.GetBytes(Text)), Hex(SBChSConv.__Global.ConvertFromUnicode(Text, "utf-16BE")));
			Assert.Equal(Hex(new UTF32Encoding(false, false).GetBytes(Text)), Hex(SBChSConv.__Global.ConvertFromUnicode(Text, "utf-32")));
			byte[] Utf7 = SBChSConv.__Global.ConvertFromUnicode(Text, "utf-7");
			Assert.Equal(Text, Encoding.UTF7.GetString(Utf7));
			foreach (string Name in new[] { "utf-8", "utf-16", "utf-16BE", "utf-32", "utf-32BE", "utf-7" })
			{
				Assert.Equal(Text, SBChSConv.__Global.ConvertToUnicode(SBChSConv.__Global.ConvertFromUnicode(Text, Name), Name));
			}
			// A byte order mark picks the order and is not part of the text.
			Assert.Equal("AB", SBChSConv.__Global.ConvertToUnicode(new byte[] { 0xFE, 0xFF, 0, 0x41, 0, 0x42 }, "utf-16"));
			Assert.Equal("A+B", SBChSConv.__Global.ConvertToUnicode(Encoding.ASCII.GetBytes("A+-B"), "utf-7"));
		}

		[Fact]
		public void CjkPagesConvert()
		{
			Assert.Equal("93-FA-96-7B-8C-EA-B6-C5", Hex(SBChSConv.__Global.ConvertFromUnicode("日本語ｶﾅ", "shift_jis")));
			Assert.Equal("日本語ｶﾅ", SBChSConv.__Global.ConvertToUnicode(new byte[] { 0x93, 0xFA, 0x96, 0x7B, 0x8C, 0xEA, 0xB6, 0xC5 }, "x-sjis"));
			Assert.Equal("C7-D1-B1-B9-BE-EE", Hex(SBChSConv.__Global.ConvertFromUnicode("한국어", "euc-kr")));
			// ISO-2022-KR designates KS X 1001 once, shifts out for it and back in at the line end.
			Assert.Equal("1B-24-29-43-0E-47-51-0F", Hex(SBChSConv.__Global.ConvertFromUnicode("한", "iso-2022-kr")));
			Assert.Equal("한국", SBChSConv.__Global.ConvertToUnicode(new byte[] { 0x1B, 0x24, 0x29, 0x43, 0x0E, 0x47, 0x51, 0x31, 0x39, 0x0F }, "iso-2022-kr"));
			// GB-18030: two-byte codes from the table, four-byte codes counted beyond the BMP.
			string Chinese = "中文\U00020000";
			byte[] Gb = SBChSConv.__Global.ConvertFromUnicode(Chinese, "gb18030");
			Assert.Equal("D6-D0-CE-C4-95-32-82-36", Hex(Gb));
			Assert.Equal(Chinese, SBChSConv.__Global.ConvertToUnicode(Gb, "gb18030"));
			Assert.Equal("中文", SBChSConv.__Global.ConvertToUnicode(SBChSConv.__Global.ConvertFromUnicode("中文", "euc-tw"), "euc-tw"));
			// Johab: hangul syllables are counted from their jamo.
			Assert.Equal("88-61-D0-65", Hex(SBChSConv.__Global.ConvertFromUnicode("가한", "johab")));
		}

		[Fact]
		public void UnknownNamesAndMissingTablesAreRefused()
		{
			Assert.Throws<ESecureBlackboxError>(() => SBChSConv.__Global.CreateCharset("no-such-charset"));
			Assert.Throws<ESecureBlackboxError>(() => SBChSConv.__Global.CreateCharset(""));
			// No package on the machine knows Mac Greek, so it refuses to be made.
			Assert.Throws<ESecureBlackboxError>(() => SBChSConv.__Global.CreateCharset("x-mac-greek"));
		}

		[Fact]
		public void BytesAndCharactersWithoutAMappingAreReplaced()
		{
			// Bytes that make no character come back as U+FFFD and reading goes on.
			Assert.Equal("a\uFFFDb", SBChSConv.__Global.ConvertToUnicode(new byte[] { 0x61, 0xFF, 0x62 }, "utf-8"));
			Assert.Equal("a\uFFFD\uFFFD", SBChSConv.__Global.ConvertToUnicode(new byte[] { 0x61, 0xE2, 0x82 }, "utf-8"));
			// What a charset cannot write becomes '?'; US-ASCII writes the nearest letter first.
			Assert.Equal("3F", Hex(SBChSConv.__Global.ConvertFromUnicode("€", "iso-8859-1")));
			Assert.Equal("65-3F", Hex(SBChSConv.__Global.ConvertFromUnicode("é€", "us-ascii")));
		}

		[Fact]
		public void NormalisationForms()
		{
			Assert.Equal("A\u030A", SBChSUnicode.__Global.Normalize_NFD("\u00C5"));
			Assert.Equal("\u00C5", SBChSUnicode.__Global.Normalize_NFC("A\u030A"));
			Assert.Equal("1\u20442", SBChSUnicode.__Global.Normalize_NFKC("\u00BD"));
			Assert.Equal("\uAC01", SBChSUnicode.__Global.Normalize_NFC("\u1100\u1161\u11A8"));
			Assert.Equal("\u1100\u1161\u11A8", SBChSUnicode.__Global.Normalize_NFD("\uAC01"));
			// Marks are put in canonical order before they compose.
			Assert.Equal("a\u0323\u0301", SBChSUnicode.__Global.Normalize_NFD("a\u0301\u0323"));
			string Mixed = "\u1E9B\u0323 \u00C5\u2126 A\u0328\u0301 \u2460 \uFF76\uFF9E";
			Assert.Equal(Mixed.Normalize(NormalizationForm.FormC), SBChSUnicode.__Global.Normalize_NFC(Mixed));
			Assert.Equal(Mixed.Normalize(NormalizationForm.FormD), SBChSUnicode.__Global.Normalize_NFD(Mixed));
			Assert.Equal(Mixed.Normalize(NormalizationForm.FormKC), SBChSUnicode.__Global.Normalize_NFKC(Mixed));
			Assert.Equal(Mixed.Normalize(NormalizationForm.FormKD), SBChSUnicode.__Global.Normalize_NFKD(Mixed));
		}

		[Fact]
		public void StringprepChecksDropProhibitedAndBidiCharacters()
		{
			Assert.Equal("abc\U0001D11E", SBChSUnicode.__Global.CheckProhibit("a\uE000b\u0221\uFFFDc\uFFFF\U0001D11E\U000F0000"));
			Assert.Equal("abc", SBChSUnicode.__Global.CheckBidi("a\u200Eb\u202A\u202Ec"));
		}
	}
}
