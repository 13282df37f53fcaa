/*
 * Supplies a string converter built on System.Text.Encoding. Initialize installs a new
 * TElUnicodeConverter as the global converter in SBStrUtils, and CreateUnicodeStringConverter
 * returns a separate instance. The converter maps strings to UTF-8 or UTF-16 little-endian bytes
 * and back, turning null input into an empty array or empty string.
 */
using System.Text;


using System.Runtime.InteropServices;

using SBUtils;

namespace SBUnicode
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public static void  Initialize()
		{
			SBStrUtils.__Global.SetGlobalStringConverter(new TElUnicodeConverter());
		}
		
		public static SBStrUtils.TElStringConverter CreateUnicodeStringConverter()
		{
			SBStrUtils.TElStringConverter Result = new TElUnicodeConverter();
			return Result;
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit:  __Global
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElUnicodeConverter : SBStrUtils.TElStringConverter
	{
		protected internal override void  SetDefCharset(string Value)
		{
			FDefCharset = Value;
		}
		
		public TElUnicodeConverter()
		{
			// The default charset is the code page number of Encoding.Default as text, for example
			// "65001" when the default is UTF-8.
			FDefCharset = System.Text.Encoding.Default.CodePage.ToString();
		}
		
		public override void  Destroy()
		{
			base.Destroy();
		}
		
		public override byte[] StrToUtf8(string Source)
		{
			byte[] Result;
			if (Source == null)
			{
				Result = SBUtils.__Global.EmptyArray();
			}
			else
			{
				Result = System.Text.Encoding.UTF8.GetBytes(Source);
			}
			return Result;
		}
		
		/// <summary>
		/// Null and empty input both give EmptyString without calling the decoder.
		/// </summary>
		public override string Utf8ToStr(byte[] Source)
		{
			string Result;
			if (((Source != null)?((Source).Length):(0)) > 0)
			{
				Result = System.Text.Encoding.UTF8.GetString(Source, 0, (Source).Length);
			}
			else
			{
				Result = SBStrUtils.__Global.EmptyString;
			}
			return Result;
		}
		
		/// <summary>
		/// Encoding.Unicode is UTF-16 little-endian with no byte order mark, so "AB" becomes 41 00
		/// 42 00.
		/// </summary>
		public override byte[] StrToWideStr(string Source)
		{
			byte[] Result;
			if (Source == null)
			{
				Result = SBUtils.__Global.EmptyArray();
			}
			else
			{
				Result = System.Text.Encoding.Unicode.GetBytes(Source);
			}
			return Result;
		}
		
		public override string WideStrToStr(byte[] Source)
		{
			string Result;
			if (((Source != null)?((Source).Length):(0)) > 0)
			{
				Result = System.Text.Encoding.Unicode.GetString(Source, 0, (Source).Length);
			}
			else
			{
				Result = SBStrUtils.__Global.EmptyString;
			}
			return Result;
		}
	}
}
