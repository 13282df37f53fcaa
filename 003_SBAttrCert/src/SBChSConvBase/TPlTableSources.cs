using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SBChSConvBase
{
	/// <summary>
	/// Finds the table of a table charset in what the machine already knows of its code page:
	/// the glibc charmaps (/usr/share/i18n/charmaps, Debian's locales package) and the
	/// framework's encodings (Mono's I18N assemblies). A single-byte charset is found by its
	/// names; a set without names (a plane of a CJK charset) is cut from the charmap of the
	/// encoding that carries it. Tables are read once and kept in ConversionTablesHashTable.
	/// </summary>
	internal static class TPlTableSources
	{
		public static string CharmapsPath = "/usr/share/i18n/charmaps";

		static readonly string[] GconvPaths = { "/usr/lib/x86_64-linux-gnu/gconv", "/usr/lib/aarch64-linux-gnu/gconv", "/usr/lib/arm-linux-gnueabihf/gconv", "/usr/lib/i386-linux-gnu/gconv", "/usr/lib64/gconv", "/usr/lib/gconv" };

		/// <summary>
		/// Sets without names: source (a charmap name, or '#' and a code page of the framework),
		/// prefix bytes (hex) the sequences start with, the lengths kept after the prefix, 128 when
		/// the set is kept as 7-bit rows and cells (bytes A1..FE less 0x80), and the highest code
		/// point kept.
		/// </summary>
		static readonly Dictionary<string, string> DataSets = new Dictionary<string, string>
		{
			{"TPlJIS_0201", "JIS_X0201;;1;0;FFFF"},
			{"TPlJIS_0208", "EUC-JP;;2;128;FFFF"},
			{"TPlJIS_0212", "EUC-JP;8F;2;128;FFFF"},
			{"TPlShiftJISData", "WINDOWS-31J;;1,2;0;FFFF"},
			{"TPlKS_X_1001", "EUC-KR;;2;128;FFFF"},
			{"TPlUHC", "CP949;;2;0;FFFF"},
			{"TPlGB_2312", "GB2312;;2;128;FFFF"},
			{"TPlGBKData", "GBK;;2;0;FFFF"},
			{"TPlGB_18030Data", "GB18030;;2,4;0;FFFF"},
			{"TPlBigFive", "BIG5;;1,2;0;FFFF"},
			{"TPlCP950Data", "#950;;2;0;FFFF"},
			{"TPlHKSCSData", "BIG5-HKSCS;;2;0;10FFFF"},
			{"TPlCNS_11643_1", "EUC-TW;;2;128;10FFFF"},
			{"TPlCNS_11643_2", "EUC-TW;8EA2;2;128;10FFFF"},
			{"TPlCNS_11643_3", "EUC-TW;8EA3;2;128;10FFFF"},
			{"TPlCNS_11643_4", "EUC-TW;8EA4;2;128;10FFFF"},
			{"TPlCNS_11643_5", "EUC-TW;8EA5;2;128;10FFFF"},
			{"TPlCNS_11643_6", "EUC-TW;8EA6;2;128;10FFFF"},
			{"TPlCNS_11643_7", "EUC-TW;8EA7;2;128;10FFFF"},
			{"TPlCNS_11643_F", "EUC-TW;8EAF;2;128;10FFFF"},
		};

		static Dictionary<string, string> CharmapIndex;
		static readonly object Lock = new object();

		public static TPlConversionTable GetTable(Type CharsetType)
		{
			lock (Lock)
			{
				if (__Global.ConversionTablesHashTable == null)
				{
					__Global.ConversionTablesHashTable = new System.Collections.Hashtable();
				}
				TPlConversionTable Result = (TPlConversionTable)__Global.ConversionTablesHashTable[CharsetType];
				if (Result != null)
				{
					return Result;
				}
				// A charset that adds only names to another table charset (ISO-8859-8-i to
				// ISO-8859-8) falls back to that one's table, but never to a base of this unit.
				for (Type t = CharsetType; t != null && typeof(TPlTableCharset).IsAssignableFrom(t); t = t.BaseType)
				{
					if (t != CharsetType && t.Namespace == typeof(TPlCharset).Namespace)
					{
						break;
					}
					Result = Load(t);
					if (Result != null)
					{
						__Global.ConversionTablesHashTable[CharsetType] = Result;
						return Result;
					}
				}
				throw new SBUtils.ESecureBlackboxError(string.Format("No conversion table is known on this machine for charset {0}", CharsetType.Name));
			}
		}

		static TPlConversionTable Load(Type t)
		{
			string Spec;
			if (DataSets.TryGetValue(t.Name, out Spec))
			{
				return LoadDataSet(Spec);
			}
			TPlCharset Named = (TPlCharset)Activator.CreateInstance(t, new object[] { true });
			string Aliases = Named.GetAliases();
			if (string.IsNullOrEmpty(Aliases))
			{
				return null;
			}
			string[] Names = Aliases.Split(',');
			foreach (string Name in Names)
			{
				string Path;
				if (Name.Length > 0 && GetCharmapIndex().TryGetValue(NormalizeName(Name), out Path))
				{
					TPlConversionTable Table = FromCharmap(Path, "", new int[] { 1 }, 0, 0xFFFF);
					if (Table.Count > 0)
					{
						return Table;
					}
				}
			}
			foreach (string Name in Names)
			{
				Encoding Enc = GetEncoding(Name);
				if (Enc != null && Enc.IsSingleByte)
				{
					TPlConversionTable Table = FromEncoding(Enc, new int[] { 1 });
					if (Table.Count > 0)
					{
						return Table;
					}
				}
			}
			return null;
		}

		static TPlConversionTable LoadDataSet(string Spec)
		{
			string[] Parts = Spec.Split(';');
			string[] LenParts = Parts[2].Split(',');
			int[] Lengths = new int[LenParts.Length];
			for (int i = 0; i < LenParts.Length; i++)
			{
				Lengths[i] = int.Parse(LenParts[i]);
			}
			int Sub = int.Parse(Parts[3]);
			uint MaxChar = Convert.ToUInt32(Parts[4], 16);
			if (Parts[0].StartsWith("#"))
			{
				Encoding Enc = GetEncoding(Parts[0].Substring(1));
				return (Enc != null) ? FromEncoding(Enc, Lengths) : null;
			}
			string Path;
			if (!GetCharmapIndex().TryGetValue(NormalizeName(Parts[0]), out Path))
			{
				return null;
			}
			TPlConversionTable Result = FromCharmap(Path, Parts[1], Lengths, Sub, MaxChar);
			return (Result.Count > 0) ? Result : null;
		}

		static Encoding GetEncoding(string Name)
		{
			try
			{
				int CodePage;
				if (int.TryParse(Name, out CodePage))
				{
					return Encoding.GetEncoding(CodePage);
				}
				return Encoding.GetEncoding(Name);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Names compare without case, punctuation and an "x-" in front.
		/// </summary>
		static string NormalizeName(string Name)
		{
			string s = Name.Trim().ToLowerInvariant();
			if (s.StartsWith("x-"))
			{
				s = s.Substring(2);
			}
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				if (char.IsLetterOrDigit(c))
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		static TextReader OpenCharmap(string Path)
		{
			Stream s = File.OpenRead(Path);
			if (Path.EndsWith(".gz"))
			{
				s = new GZipStream(s, CompressionMode.Decompress);
			}
			return new StreamReader(s, Encoding.ASCII);
		}

		/// <summary>
		/// Name and aliases of every charmap, read from the lines before CHARMAP.
		/// </summary>
		static Dictionary<string, string> GetCharmapIndex()
		{
			if (CharmapIndex != null)
			{
				return CharmapIndex;
			}
			Dictionary<string, string> Index = new Dictionary<string, string>();
			if (Directory.Exists(CharmapsPath))
			{
				string[] Files = Directory.GetFiles(CharmapsPath);
				Array.Sort(Files, StringComparer.Ordinal);
				foreach (string f in Files)
				{
					string FileName = System.IO.Path.GetFileName(f);
					AddName(Index, FileName.EndsWith(".gz") ? FileName.Substring(0, FileName.Length - 3) : FileName, f);
					try
					{
						using (TextReader r = OpenCharmap(f))
						{
							string Line;
							while ((Line = r.ReadLine()) != null && !Line.StartsWith("CHARMAP"))
							{
								if (Line.StartsWith("% alias "))
								{
									AddName(Index, Line.Substring(8), f);
								}
								else if (Line.StartsWith("<code_set_name>"))
								{
									AddName(Index, Line.Substring(15), f);
								}
							}
						}
					}
					catch (IOException)
					{
					}
				}
			}
			// Names glibc's iconv gives the same code pages (gconv-modules "alias" lines).
			foreach (string Dir in GconvPaths)
			{
				if (!Directory.Exists(Dir))
				{
					continue;
				}
				List<string> Files = new List<string>(Directory.GetFiles(Dir, "gconv-modules*"));
				if (Directory.Exists(System.IO.Path.Combine(Dir, "gconv-modules.d")))
				{
					Files.AddRange(Directory.GetFiles(System.IO.Path.Combine(Dir, "gconv-modules.d"), "*.conf"));
				}
				foreach (string f in Files)
				{
					if (f.EndsWith(".cache"))
					{
						continue;
					}
					foreach (string Line in File.ReadAllLines(f))
					{
						string[] Parts = Line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
						string Target;
						if (Parts.Length >= 3 && Parts[0] == "alias" && Index.TryGetValue(NormalizeName(Parts[2].TrimEnd('/')), out Target))
						{
							AddName(Index, Parts[1].TrimEnd('/'), Target);
						}
					}
				}
			}
			CharmapIndex = Index;
			return Index;
		}

		static void AddName(Dictionary<string, string> Index, string Name, string Path)
		{
			string Key = NormalizeName(Name);
			if (Key.Length > 0 && !Index.ContainsKey(Key))
			{
				Index[Key] = Path;
			}
		}

		static int HexValue(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1;
		}

		/// <summary>
		/// Reads "&lt;Uxxxx&gt; /xNN/xNN" and "&lt;Uxxxx&gt;..&lt;Uyyyy&gt; /xNN" lines (a range counts
		/// its last byte up); lines mapping a sequence to more than one code point are skipped.
		/// </summary>
		static TPlConversionTable FromCharmap(string Path, string PrefixHex, int[] Lengths, int Sub, uint MaxChar)
		{
			TPlConversionTable Table = new TPlConversionTable(0, 0, null, 0u, null);
			byte[] Prefix = new byte[PrefixHex.Length / 2];
			for (int i = 0; i < Prefix.Length; i++)
			{
				Prefix[i] = Convert.ToByte(PrefixHex.Substring(i * 2, 2), 16);
			}
			byte[] Seq = new byte[8];
			using (TextReader r = OpenCharmap(Path))
			{
				string Line;
				bool InMap = false;
				while ((Line = r.ReadLine()) != null)
				{
					// Some charmaps (MAC-CENTRALEUROPE) begin their lines without a CHARMAP line.
					if (!InMap && !Line.StartsWith("<U"))
					{
						InMap = Line.StartsWith("CHARMAP");
						continue;
					}
					InMap = true;
					if (Line.StartsWith("END CHARMAP"))
					{
						break;
					}
					if (!Line.StartsWith("<U"))
					{
						continue;
					}
					int p = 2;
					uint First = 0, Last;
					while (p < Line.Length && HexValue(Line[p]) >= 0)
					{
						First = (First << 4) | (uint)HexValue(Line[p]);
						p++;
					}
					if (p >= Line.Length || Line[p] != '>')
					{
						continue;
					}
					p++;
					Last = First;
					if (string.CompareOrdinal(Line, p, "..<U", 0, 4) == 0)
					{
						p += 4;
						Last = 0;
						while (p < Line.Length && HexValue(Line[p]) >= 0)
						{
							Last = (Last << 4) | (uint)HexValue(Line[p]);
							p++;
						}
						if (p >= Line.Length || Line[p] != '>')
						{
							continue;
						}
						p++;
					}
					if (p >= Line.Length || (Line[p] != ' ' && Line[p] != '\t'))
					{
						continue;
					}
					while (p < Line.Length && (Line[p] == ' ' || Line[p] == '\t'))
					{
						p++;
					}
					int Len = 0;
					while (p + 3 < Line.Length + 0 && Line[p] == '/' && Line[p + 1] == 'x' && Len < Seq.Length)
					{
						int h = HexValue(Line[p + 2]), l = HexValue(Line[p + 3]);
						if (h < 0 || l < 0)
						{
							break;
						}
						Seq[Len++] = (byte)(h * 16 + l);
						p += 4;
					}
					if (Len < Prefix.Length)
					{
						continue;
					}
					bool Match = true;
					for (int i = 0; i < Prefix.Length && Match; i++)
					{
						Match = Seq[i] == Prefix[i];
					}
					int Kept = Len - Prefix.Length;
					if (!Match || Array.IndexOf(Lengths, Kept) < 0)
					{
						continue;
					}
					if (Sub > 0)
					{
						for (int i = Prefix.Length; i < Len && Match; i++)
						{
							Match = Seq[i] >= 0xA1 && Seq[i] <= 0xFE;
						}
						if (!Match)
						{
							continue;
						}
					}
					for (uint c = First; c <= Last && c <= MaxChar; c++)
					{
						byte[] Out = new byte[Kept];
						for (int i = 0; i < Kept; i++)
						{
							Out[i] = (byte)(Seq[Prefix.Length + i] - Sub);
						}
						Table.Add(Out, c);
						// The next code point of a range takes the next last byte.
						for (int i = Len - 1; i >= Prefix.Length; i--)
						{
							if (++Seq[i] != 0)
							{
								break;
							}
						}
					}
				}
			}
			return Table;
		}

		/// <summary>
		/// Single bytes 00..FF, or lead bytes 81..FE with trail bytes 40..FE; a sequence is kept when
		/// it decodes to one character that encodes back to the same bytes.
		/// </summary>
		static TPlConversionTable FromEncoding(Encoding Enc, int[] Lengths)
		{
			TPlConversionTable Table = new TPlConversionTable(0, 0, null, 0u, null);
			if (Array.IndexOf(Lengths, 1) >= 0)
			{
				for (int b = 0; b < 256; b++)
				{
					TryAdd(Table, Enc, new byte[] { (byte)b });
				}
			}
			if (Array.IndexOf(Lengths, 2) >= 0)
			{
				for (int b1 = 0x81; b1 <= 0xFE; b1++)
				{
					for (int b2 = 0x40; b2 <= 0xFE; b2++)
					{
						TryAdd(Table, Enc, new byte[] { (byte)b1, (byte)b2 });
					}
				}
			}
			return Table;
		}

		static void TryAdd(TPlConversionTable Table, Encoding Enc, byte[] Seq)
		{
			try
			{
				string s = Enc.GetString(Seq);
				if (s.Length == 1 && s[0] != '\uFFFD' && !char.IsSurrogate(s[0]) && (s[0] != '?' || (Seq.Length == 1 && Seq[0] == 0x3F)))
				{
					byte[] Back = Enc.GetBytes(s);
					if (Back.Length == Seq.Length && TPlConversionTable.MakeKey(Back, 0, Back.Length) == TPlConversionTable.MakeKey(Seq, 0, Seq.Length))
					{
						Table.Add(Seq, s[0]);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
