using System;
using System.Text;
using SBUtils;

namespace SBChSUnicode
{
	public static partial class __Global
	{
		/// <summary>
		/// Code points written in hex and parted by spaces ("0041 0300") to the string they make;
		/// an empty value gives an empty string.
		/// </summary>
		internal static string UnicodeValue(string Value)
		{
			StringBuilder sb = new StringBuilder();
			uint Code = 0;
			bool Digits = false;
			string s = (Value == null) ? "" : Value;
			for (int i = 0; i <= s.Length; i++)
			{
				if (i == s.Length || s[i] == ' ')
				{
					if (Digits)
					{
						sb.Append(GetCharValue(Code));
					}
					Code = 0;
					Digits = false;
				}
				else
				{
					Code = (Code << 4) | ot((byte)s[i]);
					Digits = true;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The first code point of S: a surrogate pair gives its supplementary code point, a lone
		/// surrogate its own value; -1 for an empty string.
		/// </summary>
		internal static int GetCharCode(string S)
		{
			if (string.IsNullOrEmpty(S))
			{
				return -1;
			}
			if (char.IsHighSurrogate(S[0]) && S.Length > 1 && char.IsLowSurrogate(S[1]))
			{
				return char.ConvertToUtf32(S[0], S[1]);
			}
			return S[0];
		}

		/// <summary>
		/// Up to Count UTF-16 units from the 0-based Index; fewer at the end of S.
		/// </summary>
		internal static string StringSubstring(string S, int Index, int Count)
		{
			if (S == null || Index >= S.Length)
			{
				return "";
			}
			return S.Substring(Index, Math.Min(Count, S.Length - Index));
		}

		internal static string StringRemove(string S, int Index, int Count)
		{
			return S.Remove(Index, Math.Min(Count, S.Length - Index));
		}

		internal static string StringInsert(string S, int Index, string Value)
		{
			return S.Insert(Index, Value);
		}

		internal static bool StringIsEmpty(string S)
		{
			return string.IsNullOrEmpty(S);
		}
	}
}
