using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SBChSUnicodeDecomposition
{
	public class TDecompositionProperty
	{
		public short combining_class;
		public string decomp_value;
		/// <summary>
		/// 0 canonical mapping, 1 compatibility mapping, -1 none.
		/// </summary>
		public short decomp_type;
		/// <summary>
		/// 1 when the character begins a pair that composes.
		/// </summary>
		public short is_comp;
	}

	/// <summary>
	/// 256 pages of 256 entries for one plane; a page is made when first asked for.
	/// </summary>
	public class TDecompositionPages<T>
	{
		readonly int FPlane;
		readonly Func<uint, T> FEntry;
		readonly T[][] FPages = new T[256][];

		public TDecompositionPages(int Plane, Func<uint, T> Entry)
		{
			FPlane = Plane;
			FEntry = Entry;
		}

		public T[] this[int Page]
		{
			get
			{
				lock (FPages)
				{
					T[] Result = FPages[Page];
					if (Result == null)
					{
						Result = new T[256];
						uint Base = (uint)((FPlane << 16) | (Page << 8));
						for (uint i = 0; i < 256; i++)
						{
							Result[i] = FEntry(Base + i);
						}
						FPages[Page] = Result;
					}
					return Result;
				}
			}
		}
	}

	/// <summary>
	/// Decomposition properties of planes 0 to 2, taken from the framework's normalisation
	/// (string.Normalize): the mapping is the character's NFD (canonical, type 0) or, failing
	/// that, its NFKD (compatibility, type 1), written as hex code points. Combining classes are
	/// ranks that keep the order and equality of the real classes: they are found by letting
	/// NFD reorder pairs of marks.
	/// </summary>
	public class __Global
	{
		public static readonly TDecompositionPages<short> DecompositionC = new TDecompositionPages<short>(0, CombiningClass);
		public static readonly TDecompositionPages<short> DecompositionT = new TDecompositionPages<short>(0, DecompositionType);
		public static readonly TDecompositionPages<string> DecompositionV = new TDecompositionPages<string>(0, DecompositionValue);
		public static readonly TDecompositionPages<short> DecompositionI = new TDecompositionPages<short>(0, IsComposing);
		public static readonly TDecompositionPages<short> DecompositionC1 = new TDecompositionPages<short>(1, CombiningClass);
		public static readonly TDecompositionPages<short> DecompositionT1 = new TDecompositionPages<short>(1, DecompositionType);
		public static readonly TDecompositionPages<string> DecompositionV1 = new TDecompositionPages<string>(1, DecompositionValue);
		public static readonly TDecompositionPages<short> DecompositionI1 = new TDecompositionPages<short>(1, IsComposing);
		public static readonly TDecompositionPages<short> DecompositionC2 = new TDecompositionPages<short>(2, CombiningClass);
		public static readonly TDecompositionPages<short> DecompositionT2 = new TDecompositionPages<short>(2, DecompositionType);
		public static readonly TDecompositionPages<string> DecompositionV2 = new TDecompositionPages<string>(2, DecompositionValue);
		public static readonly TDecompositionPages<short> DecompositionI2 = new TDecompositionPages<short>(2, IsComposing);

		static Dictionary<uint, short> FClasses;
		static readonly object FLock = new object();

		internal static string Chr(uint Code)
		{
			return char.ConvertFromUtf32((int)Code);
		}

		internal static bool IsCodePoint(uint Code)
		{
			return Code <= 0x10FFFF && (Code < 0xD800 || Code > 0xDFFF);
		}

		internal static string Normalize(string S, NormalizationForm Form)
		{
			try
			{
				return S.Normalize(Form);
			}
			catch (ArgumentException)
			{
				return S;
			}
		}

		internal static string Hex(string S)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < S.Length; i++)
			{
				int c = char.ConvertToUtf32(S, i);
				if (c > 0xFFFF)
				{
					i++;
				}
				if (sb.Length > 0)
				{
					sb.Append(' ');
				}
				sb.Append(c.ToString("X4"));
			}
			return sb.ToString();
		}

		static bool Reorders(string Marks)
		{
			string s = "A" + Marks;
			return Normalize(s, NormalizationForm.FormD) != s;
		}

		static int CompareClasses(uint a, uint b)
		{
			if (Reorders(Chr(a) + Chr(b)))
			{
				return 1;
			}
			if (Reorders(Chr(b) + Chr(a)))
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// A mark with a class above 1 moves before U+0334 (class 1); one with a class below 230
		/// moves before U+0301 (class 230).
		/// </summary>
		static Dictionary<uint, short> GetClasses()
		{
			lock (FLock)
			{
				if (FClasses != null)
				{
					return FClasses;
				}
				List<uint> Marks = new List<uint>();
				for (uint c = 0; c < 0x30000; c++)
				{
					if (!IsCodePoint(c))
					{
						continue;
					}
					string s = Chr(c);
					UnicodeCategory Cat = CharUnicodeInfo.GetUnicodeCategory(s, 0);
					if (Cat != UnicodeCategory.NonSpacingMark && Cat != UnicodeCategory.SpacingCombiningMark && Cat != UnicodeCategory.EnclosingMark)
					{
						continue;
					}
					if (Normalize(s, NormalizationForm.FormD) != s)
					{
						continue;
					}
					if (Reorders(s + "\u0334") || Reorders("\u0301" + s))
					{
						Marks.Add(c);
					}
				}
				Marks.Sort(CompareClasses);
				Dictionary<uint, short> Classes = new Dictionary<uint, short>();
				short Rank = 0;
				for (int i = 0; i < Marks.Count; i++)
				{
					if (i == 0 || CompareClasses(Marks[i - 1], Marks[i]) != 0)
					{
						Rank++;
					}
					Classes[Marks[i]] = Rank;
				}
				FClasses = Classes;
				return Classes;
			}
		}

		static short CombiningClass(uint Code)
		{
			if (!IsCodePoint(Code))
			{
				return 0;
			}
			Dictionary<uint, short> Classes = GetClasses();
			short Result;
			if (Classes.TryGetValue(Code, out Result))
			{
				return Result;
			}
			// A singleton takes the class of what it stands for (U+0340 is U+0300).
			string d = Normalize(Chr(Code), NormalizationForm.FormD);
			if (d.Length > 0 && d != Chr(Code) && d.Length == Chr((uint)char.ConvertToUtf32(d, 0)).Length && Classes.TryGetValue((uint)char.ConvertToUtf32(d, 0), out Result))
			{
				return Result;
			}
			return 0;
		}

		static short DecompositionType(uint Code)
		{
			if (!IsCodePoint(Code))
			{
				return -1;
			}
			string s = Chr(Code);
			if (Normalize(s, NormalizationForm.FormD) != s)
			{
				return 0;
			}
			if (Normalize(s, NormalizationForm.FormKD) != s)
			{
				return 1;
			}
			return -1;
		}

		static string DecompositionValue(uint Code)
		{
			if (!IsCodePoint(Code))
			{
				return "";
			}
			string s = Chr(Code);
			string d = Normalize(s, NormalizationForm.FormD);
			if (d == s)
			{
				d = Normalize(s, NormalizationForm.FormKD);
			}
			return (d == s) ? "" : Hex(d);
		}

		static short IsComposing(uint Code)
		{
			return (short)(SBChSUnicodeComposition.__Global.Starters.Contains(Code) ? 1 : 0);
		}
	}
}
