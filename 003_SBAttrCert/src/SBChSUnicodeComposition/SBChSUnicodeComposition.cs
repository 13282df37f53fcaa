using System;
using System.Collections.Generic;
using System.Text;
using Dec = SBChSUnicodeDecomposition.__Global;

namespace SBChSUnicodeComposition
{
	/// <summary>
	/// The pairs that canonical composition joins, as hex code points: CompositionD the pair,
	/// CompositionC what it composes to, CompositionE set for a composite NFC leaves decomposed.
	/// They are found with the framework's normalisation: a character whose NFD is longer than
	/// one code point is split into the NFC of all but its last code point and that last one.
	/// Entries past the pairs found are empty.
	/// </summary>
	public class __Global
	{
		public const int CompositionCount = 1025;

		public static readonly string[] CompositionD;
		public static readonly string[] CompositionC;
		public static readonly bool[] CompositionE;
		internal static readonly HashSet<uint> Starters = new HashSet<uint>();

		static __Global()
		{
			List<string> D = new List<string>(), C = new List<string>();
			List<bool> E = new List<bool>();
			for (uint c = 0; c < 0x30000; c++)
			{
				// Hangul syllables compose by arithmetic, not through the table.
				if (!Dec.IsCodePoint(c) || (c >= 0xAC00 && c <= 0xD7A3))
				{
					continue;
				}
				string s = Dec.Chr(c);
				string d = Dec.Normalize(s, System.Text.NormalizationForm.FormD);
				if (d == s)
				{
					continue;
				}
				int LastIndex = d.Length - 1;
				if (LastIndex > 0 && char.IsLowSurrogate(d[LastIndex]))
				{
					LastIndex--;
				}
				if (LastIndex <= 0)
				{
					continue;
				}
				string First = Dec.Normalize(d.Substring(0, LastIndex), System.Text.NormalizationForm.FormC);
				string Last = d.Substring(LastIndex);
				if (First.Length == 0 || char.ConvertFromUtf32(char.ConvertToUtf32(First, 0)) != First)
				{
					continue;
				}
				bool Excluded = Dec.Normalize(s, System.Text.NormalizationForm.FormC) != s;
				if (!Excluded)
				{
					Starters.Add((uint)char.ConvertToUtf32(First, 0));
				}
				D.Add(Dec.Hex(First + Last));
				C.Add(Dec.Hex(s));
				E.Add(Excluded);
			}
			int Count = Math.Max(CompositionCount, D.Count);
			CompositionD = new string[Count];
			CompositionC = new string[Count];
			CompositionE = new bool[Count];
			for (int i = 0; i < Count; i++)
			{
				CompositionD[i] = (i < D.Count) ? D[i] : "";
				CompositionC[i] = (i < C.Count) ? C[i] : "";
				CompositionE[i] = (i < E.Count) && E[i];
			}
		}
	}
}
