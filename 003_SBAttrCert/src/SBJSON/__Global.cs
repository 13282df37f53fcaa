using System;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBJSON
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// Moves Index past JSON whitespace (space, tab, CR, LF); returns false when nothing but
		/// whitespace is left up to LastIndex.
		/// </summary>
		internal static bool SkipWhitespaces(string Text, ref int Index, int LastIndex)
		{
			while (Index <= LastIndex)
			{
				char C = Text[Index];
				if (C != ' ' && C != '\t' && C != '\r' && C != '\n')
					return true;
				Index = Index + 1;
			}
			return false;
		}

		/// <summary>
		/// Reads the quoted string at Index, which must be on the opening quote, undoing the escapes
		/// (\" \\ \/ \b \f \n \r \t \uXXXX); Index ends just past the closing quote.
		/// </summary>
		internal static string ExtractQuotedString(string Text, ref int Index, int LastIndex)
		{
			if (Index > LastIndex || Text[Index] != '"')
				throw new EElJsonError(string.Format("\"{0}\" expected at position {1}", new object[] { '"', Index }));
			StringBuilder Result = new StringBuilder();
			int I = Index + 1;
			while (true)
			{
				if (I > LastIndex)
					throw new EElJsonError(string.Format("Unterminated string at position {0}", new object[] { Index }));
				char C = Text[I];
				if (C == '"')
					break;
				if (C != '\\')
				{
					Result.Append(C);
					I++;
					continue;
				}
				if (I + 1 > LastIndex)
					throw new EElJsonError(string.Format("Unterminated string at position {0}", new object[] { Index }));
				char E = Text[I + 1];
				I += 2;
				switch (E)
				{
					case '"': Result.Append('"'); break;
					case '\\': Result.Append('\\'); break;
					case '/': Result.Append('/'); break;
					case 'b': Result.Append('\b'); break;
					case 'f': Result.Append('\f'); break;
					case 'n': Result.Append('\n'); break;
					case 'r': Result.Append('\r'); break;
					case 't': Result.Append('\t'); break;
					case 'u':
						int Code;
						if (I + 3 > LastIndex || !int.TryParse(Text.Substring(I, 4), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out Code))
							throw new EElJsonError(string.Format("Invalid escape sequence at position {0}", new object[] { I - 2 }));
						Result.Append((char)Code);
						I += 4;
						break;
					default:
						throw new EElJsonError(string.Format("Invalid escape sequence at position {0}", new object[] { I - 2 }));
				}
			}
			Index = I + 1;
			return Result.ToString();
		}

		internal static string StringOfChar(char C, int Count)
		{
			if (Count <= 0)
				return "";
			return new string(C, Count);
		}

		/// <summary>
		/// Puts S in double quotes, escaping the quote, the backslash and control characters.
		/// </summary>
		internal static string QuoteString(string S)
		{
			StringBuilder Result = new StringBuilder((S == null ? 0 : S.Length) + 2);
			Result.Append('"');
			if (S != null)
			{
				foreach (char C in S)
				{
					switch (C)
					{
						case '"': Result.Append("\\\""); break;
						case '\\': Result.Append("\\\\"); break;
						case '\b': Result.Append("\\b"); break;
						case '\f': Result.Append("\\f"); break;
						case '\n': Result.Append("\\n"); break;
						case '\r': Result.Append("\\r"); break;
						case '\t': Result.Append("\\t"); break;
						default:
							if (C < ' ')
								Result.Append("\\u").Append(((int)C).ToString("x4"));
							else
								Result.Append(C);
							break;
					}
				}
			}
			Result.Append('"');
			return Result.ToString();
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElJsonError : ESecureBlackboxError
	{
		public EElJsonError(string AMessage) : base(AMessage)
		{
		}
	}
}
