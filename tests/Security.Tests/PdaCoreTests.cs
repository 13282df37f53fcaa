using System;
using System.IO;
using PDAClient;
using Xunit;

namespace Security.Tests
{
	// The non-form core of 001_PDAClient: its databases on the SQL CE stand-in and the rules the
	// jobs rest on (UPC-E expansion, number conversion, update version comparison).
	public class PdaCoreTests
	{
		// The database classes fix their folder when first touched, so the data path is pointed at
		// a temp folder once per process, unless another test has already done so.
		static PdaCoreTests()
		{
			if (HHSConsts.DATA_PATH == HHSConsts.DEFAULT_DATA_PATH)
			{
				string dir = Path.Combine(Path.GetTempPath(), "pdacore_" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
				HHSConsts.DATA_PATH = dir + Path.DirectorySeparatorChar;
			}
		}

		[Fact]
		public void SetUpDB_CreatesMainAndSiteDatabases_AndASettingRoundTrips()
		{
			SQLCEHHSMainDB mainDB = DBInstance.MainDB;
			SQLCEHHSDBUtils siteDB = DBInstance.SiteDB(917);

			string mainPath = mainDB.connectionString.Replace("Data Source='", "").TrimEnd('\'');
			Assert.True(File.Exists(mainPath));
			Assert.True(SQLCEHHSDBUtils.SiteDBExists(917));
			Assert.Equal(0, siteDB.GetVendors().Count);

			string value = Guid.NewGuid().ToString("N");
			mainDB.SaveSetting("PdaCoreTests", value);
			Assert.Equal(value, mainDB.GetSetting("PdaCoreTests"));
			Assert.Equal("", mainDB.GetSetting("PdaCoreTests.missing"));
		}

		// A LIKE pattern takes no "=" of a comparator, and a null comparator value is matched by IS NULL.
		[Fact]
		public void WorkTableQueries_CountByTypeAndMatchANullValue()
		{
			Assert.Equal(0, DBInstance.SiteDB(918).CountWorkTableEntries(HHSConsts.RecordTypes.DSD));
			Assert.Equal("DELETE FROM DSDHeader WHERE Name IS NULL", Queries.Replace("DELETE FROM DSDHeader WHERE Name@Name", new SQLCEHHSDBUtils.HHSParameter("@Name", null).Comparator()));
		}

		class Queries : SQLCEHHSDBUtils
		{
			Queries() : base(0, true) { }
			public static string Replace(string query, params HHSParameter[] parameters) { return ReplaceParameters(query, parameters); }
		}

		[Theory]
		[InlineData("123452", "01220000345")]   // last digit 0-2: manufacturer ends in it, product 00ddd
		[InlineData("0123453", "01230000045")]  // 3: number system given, product 000dd
		[InlineData("1123454", "11234000005")]  // 4: number system 1 kept
		[InlineData("01234574", "01234500007")] // 5-9, check digit dropped
		[InlineData("12345678901", "12345678901")] // already UPC-A: unchanged
		[InlineData("12A452", "12A452")]        // not digits: unchanged
		public void ConvertUPCEToUPCA_ExpandsUpcEOnly(string code, string expected)
		{
			Assert.Equal(expected, HHSUtils.ConvertUPCEToUPCA(code));
		}

		[Fact]
		public void TryConvertTo_GivesTheDefaultForTextThatDoesNotParse()
		{
			Assert.Equal(12, HHSUtils2.TryConvertToInt32(" 12 "));
			Assert.Equal(-1, HHSUtils2.TryConvertToInt32("1.5", -1));
			Assert.Equal(-1, HHSUtils2.TryConvertToInt32("-", -1));
			Assert.Equal(0, HHSUtils2.TryConvertToInt32(null));
			Assert.Equal(1234.5f, HHSUtils2.TryConvertToSingle("1,234.5"));
			Assert.Equal(float.MinValue, HHSUtils2.TryConvertToSingle("12x", float.MinValue));
			Assert.Equal(5000000000L, HHSUtils2.TryConvertToInt64("5000000000"));
		}

		[Fact]
		public void FileVersionCompare_ReportsOnlyANewerVersion()
		{
			string path = Path.GetTempFileName();
			try
			{
				int major = 1, minor = 5, build = 2, revision = 3;
				File.WriteAllText(path, "1.5.2.3\r\n");
				Assert.Equal("", HHSUtils2.FileVersionCompare(path, "1-5-2-3", ref major, ref minor, ref build, ref revision));

				File.WriteAllText(path, "1-5-10-0\r\n");
				Assert.Equal("1-5-10-0", HHSUtils2.FileVersionCompare(path, "1-5-2-3", ref major, ref minor, ref build, ref revision));
				Assert.Equal(10, build);
				Assert.Equal(0, revision);

				Assert.Equal("", HHSUtils2.FileVersionCompare(path + ".missing", "1-5-10-0", ref major, ref minor, ref build, ref revision));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void JsonParse_TurnsEscapesIntoTheirCharacters()
		{
			clsJsonParse json = new clsJsonParse(new System.Collections.Generic.List<string> { "[{\"name\":\"Caf\\u00e9 \\\"Bar\\\"\\nTwo\"}]" }, 1);
			Assert.Equal("Caf\u00e9 \"Bar\"\nTwo", json.GetValue(json.GetEntry(0), "name"));
		}
	}
}
