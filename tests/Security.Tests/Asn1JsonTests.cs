using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SBJSON;
using Xunit;
using SBASN1;
using SBASN1Tree;

namespace Security.Tests
{
	/// <summary>
	/// Builds DER and BER by hand and checks the tree reader, the stream loader, the event parser
	/// and the writer against them.
	/// </summary>
	public class SBAsn1Tests
	{
		// SEQUENCE { INTEGER 5, OCTET STRING (200 bytes, long length form), [0] { BOOLEAN TRUE }, NULL }
		private static byte[] Blob()
		{
			// 200 content bytes 0x00..0xC7, so the length needs the long form: 0x81 then 0xC8.
			byte[] octets = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
			// Inner is 3 (INTEGER) + 3 + 200 (OCTET STRING) + 5 ([0] with BOOLEAN) + 2 (NULL) =
			// 213 bytes.
			byte[] inner = new byte[] { 0x02, 0x01, 0x05, 0x04, 0x81, 0xC8 }.Concat(octets)
				.Concat(new byte[] { 0xA0, 0x03, 0x01, 0x01, 0xFF, 0x05, 0x00 }).ToArray();
			// 0x81 means one length byte follows, so the cast holds only while the inner part
			// stays under 256 bytes; here the blob is 3 + 213 = 216 bytes.
			return new byte[] { 0x30, 0x81, (byte)inner.Length }.Concat(inner).ToArray();
		}

		/// <summary>
		/// First call with a null buffer only reports the size and returns false; the second call
		/// fills the buffer, and only the first size bytes are kept.
		/// </summary>
		private static byte[] Save(TElASN1CustomTag tag)
		{
			byte[] buf = null;
			int size = 0;
			Assert.False(tag.SaveToBuffer(ref buf, ref size));
			buf = new byte[size];
			Assert.True(tag.SaveToBuffer(ref buf, ref size));
			return buf.Take(size).ToArray();
		}

		[Fact]
		public void DerBlobLoadsIntoTreeAndWritesBackByteIdentical()
		{
			byte[] blob = Blob();
			TElASN1ConstrainedTag root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(root.LoadFromBuffer(blob));
			Assert.Equal(1, root.Count);
			// The root is a container, so the SEQUENCE read from the blob is its first field.
			TElASN1ConstrainedTag seq = TElASN1CustomTag.op_Implicit(root.GetField(0));
			Assert.True(seq.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true));
			Assert.Equal(4, seq.Count);
			Assert.Equal(0L, seq.TagOffset);
			Assert.Equal((long)blob.Length, seq.TagSize);
			Assert.Equal(5, SBASN1Tree.__Global.ASN1ReadInteger(TElASN1CustomTag.op_Implicit(seq.GetField(0))));
			TElASN1SimpleTag octets = TElASN1CustomTag.op_Implicit(seq.GetField(1));
			Assert.Equal(200, octets.Content.Length);
			// 3 bytes of SEQUENCE header plus 3 bytes of INTEGER put the OCTET STRING at offset 6;
			// its size is 3 header bytes + 200 = 203.
			Assert.Equal(6L, octets.TagOffset);
			Assert.Equal(203L, octets.TagSize);
			TElASN1ConstrainedTag ctx = TElASN1CustomTag.op_Implicit(seq.GetField(2));
			// 0xA0 is the constructed, context-specific [0] tag.
			Assert.True(ctx.CheckType(0xA0, true));
			Assert.True(SBASN1Tree.__Global.ASN1ReadBoolean(TElASN1CustomTag.op_Implicit(ctx.GetField(0))));
			Assert.True(seq.GetField(3).CheckType(5, false));
			Assert.Equal(blob, Save(seq));

			// A single load takes the first element only and tells how many bytes it used.
			TElASN1ConstrainedTag single = TElASN1ConstrainedTag.CreateInstance();
			// The trailing INTEGER 7 is left unread; the return value is the 216 bytes the
			// SEQUENCE used.
			Assert.Equal(blob.Length, single.LoadFromBufferSingle(blob.Concat(new byte[] { 0x02, 0x01, 0x07 }).ToArray()));
			Assert.Equal(1, single.Count);
		}

		[Fact]
		public void StreamLoadKeepsLongContentInTheStream()
		{
			byte[] blob = Blob();
			// Two junk bytes come before the blob, so offsets count from the stream start: 2 + 6 =
			// 8, and content starts at blob byte 9.
			MemoryStream input = new MemoryStream(new byte[] { 0xEE, 0xEE }.Concat(blob).ToArray());
			input.Position = 2;
			TElASN1ConstrainedTag root = TElASN1ConstrainedTag.CreateInstance();
			// Content longer than 100 bytes stays in the stream as a source rather than being
			// copied, which the dstStream check below relies on.
			root.MaxSimpleTagLength = 100;
			Assert.True(root.LoadFromStream(input));
			TElASN1SimpleTag octets = TElASN1CustomTag.op_Implicit(((TElASN1ConstrainedTag)root.GetField(0)).GetField(1));
			Assert.Equal(TSBASN1DataSourceType.dstStream, octets.DataSource.SourceType);
			Assert.Equal(8L, octets.TagOffset);
			Assert.Equal(blob.Skip(9).Take(200).ToArray(), octets.Content);
			MemoryStream output = new MemoryStream();
			root.GetField(0).SaveToStream(output);
			Assert.Equal(blob, output.ToArray());
		}

		[Fact]
		public void IndefiniteLengthRoundTripsAndBrokenDataIsRefused()
		{
			// The outer SEQUENCE has indefinite length (0x80) and holds an OCTET STRING plus an
			// empty indefinite SEQUENCE; each one ends with 00 00, for 12 bytes in all.
			byte[] ber = { 0x30, 0x80, 0x04, 0x02, 0xAA, 0xBB, 0x30, 0x80, 0x00, 0x00, 0x00, 0x00 };
			TElASN1ConstrainedTag root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(root.LoadFromBuffer(ber));
			Assert.True(root.GetField(0).UndefSize);
			Assert.Equal((long)ber.Length, root.GetField(0).TagSize);
			// The writer must keep the indefinite form and the end markers, not turn them into
			// definite lengths.
			Assert.Equal(ber, Save(root.GetField(0)));

			// A length past the end, a child longer than its parent, a missing end marker.
			Assert.False(TElASN1ConstrainedTag.CreateInstance().LoadFromBuffer(new byte[] { 0x30, 0x05, 0x02, 0x01 }));
			// The outer length is 3, but the OCTET STRING inside needs 4 bytes.
			Assert.False(TElASN1ConstrainedTag.CreateInstance().LoadFromBuffer(new byte[] { 0x30, 0x03, 0x04, 0x02, 0x01, 0x02 }));
			Assert.False(TElASN1ConstrainedTag.CreateInstance().LoadFromBuffer(new byte[] { 0x30, 0x80, 0x05, 0x00 }));
		}

		[Fact]
		public void ParserRaisesHeaderTagAndEndEvents()
		{
			byte[] data = { 0x30, 0x80, 0x02, 0x01, 0x01, 0x00, 0x00 };
			int pos = 0;
			List<string> events = new List<string>();
			TElASN1Parser parser = new TElASN1Parser();
			// size comes in as the requested count and goes out as the count supplied; 0 tells the
			// parser the data is used up.
			parser.OnRead += (object s, byte[] buf, ref int size) =>
			{
				size = Math.Min(size, data.Length - pos);
				Array.Copy(data, pos, buf, 0, size);
				pos += size;
			};
			parser.OnTagHeader += (s, id, len, hlen, undef) => events.Add($"H{id:X2}/{len}/{hlen}/{undef}");
			parser.OnTag += (s, type, cons, id, size, d) =>
				events.Add(type == SBASN1.__Global.asn1tEOC ? "EOC" : $"T{id:X2}/{cons}/{size}/{(d == null ? "-" : BitConverter.ToString(d))}");
			parser.RaiseOnEOC = true;
			parser.Parse();
			// An indefinite constructed tag gives length 0 in its header event and size -1 with no
			// data in its tag event.
			Assert.Equal(new[] { "H30/0/2/True", "T30/True/-1/-", "H02/1/2/False", "T02/False/1/01", "EOC" }, events);

			// The handlers capture pos and data, so resetting pos and replacing data feeds the
			// same parser new input.
			pos = 0;
			data = new byte[] { 0x30, 0x05, 0x02, 0x01 };
			EElASN1Error e = Assert.Throws<EElASN1Error>(() => parser.Parse());
			Assert.Equal(SBASN1.__Global.ERROR_ASN1_UNEXPECTED_STREAM_END, e.ErrorCode);
		}

		[Fact]
		public void SequenceOverSixtyFourKilobytesIsWrittenWithItsFullLength()
		{
			// 70000 = 0x011170 needs three length bytes (04 83 01 11 70), and the SEQUENCE around
			// it holds 70005 bytes, also past 65535.
			byte[] octets = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_OCTETSTRING, new byte[70000]);
			byte[] der = SBASN1.__Global.WriteArraySequence(new[] { octets });
			TElASN1ConstrainedTag root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(root.LoadFromBuffer(der));
			TElASN1SimpleTag back = TElASN1CustomTag.op_Implicit(((TElASN1ConstrainedTag)root.GetField(0)).GetField(0));
			Assert.Equal(70000, back.Content.Length);
		}
	}

	public class SBJsonTests
	{
		[Fact]
		public void JsonReadAndWrittenThroughObjectAndArray()
		{
			TElJsonObject o = new TElJsonObject();
			o.Text = " {\"a\": 1, \"b\": [true, null, \"x\\n\\u0041\"],\r\n \"c\": {\"d\": -2.5e1}, \"big\": 12345678901234567} ";
			Assert.Equal(1L, o.GetIntegerValue("a"));
			TElJsonArray b = o.GetArray("b");
			Assert.True(b.GetBooleanValue(0));
			Assert.True(b.IsNullValue(1));
			Assert.Equal("x\nA", b.GetStringValue(2));
			Assert.Equal(-25.0, o.GetObject("c").GetDoubleValue("d"));
			// 12345678901234567 is above 2^53, so reading it through a double would give ...568;
			// it has to stay a 64-bit integer.
			Assert.Equal(12345678901234567L, o.GetIntegerValue("big"));
			Assert.Equal("{\"a\":1,\"b\":[true,null,\"x\\nA\"],\"c\":{\"d\":-2.5e1},\"big\":12345678901234567}", o.Text);

			TElJsonArray arr = (TElJsonArray)TElJsonEntity.Read("[1, \"q\\\"\"]");
			arr.Append(2.5);
			// Append with no argument adds a JSON null.
			arr.Append();
			Assert.Equal("[1,\"q\\\"\",2.5,null]", arr.Write());
		}

		[Theory]
		[InlineData("{\"a\":1,}")]
		[InlineData("{\"a\" 1}")]
		[InlineData("[1,2")]
		[InlineData("{\"a\":tru}")]
		[InlineData("{\"a\":01}")]
		[InlineData("{\"a\":\"x\\q\"}")]
		public void MalformedJsonIsRefused(string text)
		{
			Assert.Throws<EElJsonError>(() => TElJsonEntity.Read(text));
		}
	}
}
