using System;
using SBJSON;
using Xunit;

namespace Security.Tests
{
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
			Assert.Equal(12345678901234567L, o.GetIntegerValue("big"));
			Assert.Equal("{\"a\":1,\"b\":[true,null,\"x\\nA\"],\"c\":{\"d\":-2.5e1},\"big\":12345678901234567}", o.Text);

			TElJsonArray arr = (TElJsonArray)TElJsonEntity.Read("[1, \"q\\\"\"]");
			arr.Append(2.5);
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
