/*
 * Implements Unicode normalization (NFD, NFC, NFKD, NFKC) and string preparation filters over
 * UTF-16 strings. DecompositionString breaks each code point down repeatedly through
 * DecompositionChar, then sorts combining marks into canonical order. CompositionString rebuilds
 * composed characters from that output. Both read per-character data through GetProperty, which
 * looks it up in tables split by plane and high byte. CheckProhibit and CheckBidi remove code
 * points found in the paired Begin/End range tables and the bidi control list. Code points are
 * read with GetCharCode from two-unit windows and written back with GetCharValue, so surrogate
 * pairs count as one code point.
 */
using System;
using System.Globalization;
using SBUtils;
using SBConstants;
using SBStrUtils;
namespace SBChSUnicode
{
public static partial class __Global
{
	/// <summary>
	/// Message of the ESecureBlackboxError that DecompositionString throws when GetCharCode returns
	/// -1 for a position in its input.
	/// </summary>
	public const string SInvalidChar = "Invalid code sequence";

	public static readonly string[] CompatFormat = {"A font variant (e.g. a blackletter form).", "A no-break version of a space or hyphen.", "An initial presentation form (Arabic).", "A medial presentation form (Arabic).", "A final presentation form (Arabic).", "An isolated presentation form (Arabic).", "An encircled form.", "A superscript form.", "A subscript form.", "A vertical layout presentation form.", "A wide (or zenkaku) compatibility character.", "A narrow (or hankaku) compatibility character.", "A small variant form (CNS compatibility).", "A CJK squared font variant.", "A vulgar fraction form.", "Otherwise unspecified compatibility character."};

	/// <summary>
	/// Constants of the standard Hangul syllable algorithm: a syllable is SBASE + (LIndex*VCOUNT +
	/// VIndex)*TCOUNT + TIndex, NCOUNT = VCOUNT*TCOUNT = 588 and SCOUNT = LCOUNT*NCOUNT = 11172. A
	/// TIndex of 0 means no trailing consonant, which is why TBASE itself is never emitted as a
	/// character.
	/// </summary>
	public const int HANGUL_SBASE = 44032;

	public const int HANGUL_LBASE = 4352;

	public const int HANGUL_VBASE = 4449;

	public const int HANGUL_TBASE = 4519;

	public const int HANGUL_LCOUNT = 19;

	public const int HANGUL_VCOUNT = 21;

	public const int HANGUL_TCOUNT = 28;

	public const int HANGUL_NCOUNT = 588;

	public const int HANGUL_SCOUNT = 11172;

	/// <summary>
	/// Jamo and syllable block bounds; S_END is one past the last syllable, since 44032 + 11172 =
	/// 55204.
	/// </summary>
	public const int HANGUL_L_START = 4352;

	public const int HANGUL_L_END = 4442;

	public const int HANGUL_L_FILLER = 4447;

	public const int HANGUL_V_START = 4448;

	public const int HANGUL_V_END = 4515;

	public const int HANGUL_T_START = 4520;

	public const int HANGUL_T_END = 4602;

	public const int HANGUL_S_START = 44032;

	public const int HANGUL_S_END = 55204;

	/// <summary>
	/// Inclusive ranges paired by index with UnassignedCodesEnd, and a range may hold one code
	/// (545..545). CheckProhibit scans them linearly and stops at the first hit, so both arrays
	/// need at least UnassignedCodesCount entries.
	/// </summary>
	public static readonly uint[] UnassignedCodesBegin = {545, 564, 686, 751, 848, 880, 886, 891, 895, 907, 909, 930, 975, 1015, 1159, 1231, 1270, 1274, 1296, 1367, 1376, 1416, 1419, 1442, 1466, 1477, 1515, 1525, 1549, 1564, 1568, 1595, 1622, 1774, 1791, 1806, 1837, 1867, 1970, 2308, 2362, 2382, 2389, 2417, 2436, 2445, 2449, 2473, 2481, 2483, 2490, 2493, 2501, 2505, 2510, 2520, 2526, 2532, 2555, 2563, 2571, 2577, 2601, 2609, 2612, 2615, 2618, 2621, 2627, 2633, 2638, 2653, 2655, 2677, 2692, 2700, 2702, 2706, 2729, 2737, 2740, 2746, 2758, 2762, 2766, 2769, 2785, 2800, 2820, 2829, 2833, 2857, 2865, 2868, 2874, 2884, 2889, 2894, 2904, 2910, 2914, 2929, 2948, 2955, 2961, 2966, 2971, 2973, 2976, 2981, 2987, 2998, 3002, 3011, 3017, 3022, 3032, 3059, 3076, 3085, 3089, 3113, 3124, 3130, 3141, 3145, 3150, 3159, 3170, 3184, 3204, 3213, 3217, 3241, 3252, 3258, 3269, 3273, 3278, 3287, 3295, 3298, 3312, 3332, 3341, 3345, 3369, 3386, 3396, 3401, 3406, 3416, 3426, 3440, 3460, 3479, 3506, 3516, 3518, 3527, 3531, 3541, 3543, 3552, 3573, 3643, 3676, 3715, 3717, 3721, 3723, 3726, 3736, 3744, 3748, 3750, 3752, 3756, 3770, 3774, 3781, 3783, 3790, 3802, 3806, 3912, 3947, 3980, 3992, 4029, 4045, 4048, 4130, 4136, 4139, 4147, 4154, 4186, 4294, 4345, 4348, 4442, 4515, 4602, 4615, 4679, 4681, 4686, 4695, 4697, 4702, 4743, 4745, 4750, 4783, 4785, 4790, 4799, 4801, 4806, 4815, 4823, 4847, 4879, 4881, 4886, 4895, 4935, 4955, 4989, 5109, 5751, 5789, 5873, 5901, 5909, 5943, 5972, 5997, 6001, 6004, 6109, 6122, 6159, 6170, 6264, 6314, 7836, 7930, 7958, 7966, 8006, 8014, 8024, 8026, 8028, 8030, 8062, 8117, 8133, 8148, 8156, 8176, 8181, 8191, 8275, 8280, 8292, 8306, 8335, 8370, 8427, 8507, 8524, 8580, 9167, 9255, 9291, 9471, 9748, 9752, 9854, 9866, 9989, 9994, 10024, 10060, 10062, 10067, 10071, 10079, 10133, 10160, 10175, 10220, 11008, 11930, 12020, 12246, 12284, 12352, 12439, 12544, 12589, 12687, 12728, 12829, 12868, 12924, 13004, 13055, 13175, 13278, 13311, 19894, 40870, 42125, 42183, 55204, 64046, 64107, 64263, 64280, 64311, 64317, 64319, 64322, 64325, 64434, 64832, 64912, 64968, 65021, 65040, 65060, 65095, 65107, 65127, 65132, 65141, 65277, 65280, 65471, 65480, 65488, 65496, 65501, 65511, 65519, 65536, 66335, 66340, 66379, 66598, 66638, 119030, 119079, 119262, 119893, 119965, 119968, 119971, 119975, 119981, 119994, 119996, 120001, 120004, 120070, 120075, 120085, 120093, 120122, 120127, 120133, 120135, 120145, 120484, 120778, 120832, 173783, 195102, 196608, 262144, 327680, 393216, 458752, 524288, 589824, 655360, 720896, 786432, 851968, 917504, 917506, 917632};

	public static readonly uint[] UnassignedCodesEnd = {545, 591, 687, 767, 863, 883, 889, 893, 899, 907, 909, 930, 975, 1023, 1159, 1231, 1271, 1279, 1328, 1368, 1376, 1416, 1424, 1442, 1466, 1487, 1519, 1547, 1562, 1566, 1568, 1599, 1631, 1775, 1791, 1806, 1839, 1919, 2304, 2308, 2363, 2383, 2391, 2432, 2436, 2446, 2450, 2473, 2481, 2485, 2491, 2493, 2502, 2506, 2518, 2523, 2526, 2533, 2561, 2564, 2574, 2578, 2601, 2609, 2612, 2615, 2619, 2621, 2630, 2634, 2648, 2653, 2661, 2688, 2692, 2700, 2702, 2706, 2729, 2737, 2740, 2747, 2758, 2762, 2767, 2783, 2789, 2816, 2820, 2830, 2834, 2857, 2865, 2869, 2875, 2886, 2890, 2901, 2907, 2910, 2917, 2945, 2948, 2957, 2961, 2968, 2971, 2973, 2978, 2983, 2989, 2998, 3005, 3013, 3017, 3030, 3046, 3072, 3076, 3085, 3089, 3113, 3124, 3133, 3141, 3145, 3156, 3167, 3173, 3201, 3204, 3213, 3217, 3241, 3252, 3261, 3269, 3273, 3284, 3293, 3295, 3301, 3329, 3332, 3341, 3345, 3369, 3389, 3397, 3401, 3414, 3423, 3429, 3457, 3460, 3481, 3506, 3516, 3519, 3529, 3534, 3541, 3543, 3569, 3584, 3646, 3712, 3715, 3718, 3721, 3724, 3731, 3736, 3744, 3748, 3750, 3753, 3756, 3770, 3775, 3781, 3783, 3791, 3803, 3839, 3912, 3952, 3983, 3992, 4029, 4046, 4095, 4130, 4136, 4139, 4149, 4159, 4255, 4303, 4346, 4351, 4446, 4519, 4607, 4615, 4679, 4681, 4687, 4695, 4697, 4703, 4743, 4745, 4751, 4783, 4785, 4791, 4799, 4801, 4807, 4815, 4823, 4847, 4879, 4881, 4887, 4895, 4935, 4960, 5023, 5120, 5759, 5791, 5887, 5901, 5919, 5951, 5983, 5997, 6001, 6015, 6111, 6143, 6159, 6175, 6271, 7679, 7839, 7935, 7959, 7967, 8007, 8015, 8024, 8026, 8028, 8030, 8063, 8117, 8133, 8149, 8156, 8177, 8181, 8191, 8278, 8286, 8297, 8307, 8351, 8399, 8447, 8508, 8530, 8591, 9215, 9279, 9311, 9471, 9749, 9752, 9855, 9984, 9989, 9995, 10024, 10060, 10062, 10069, 10071, 10080, 10135, 10160, 10191, 10223, 11903, 11930, 12031, 12271, 12287, 12352, 12440, 12548, 12592, 12687, 12783, 12831, 12880, 12926, 13007, 13055, 13178, 13279, 13311, 19967, 40959, 42127, 44031, 55295, 64047, 64255, 64274, 64284, 64311, 64317, 64319, 64322, 64325, 64466, 64847, 64913, 64975, 65023, 65055, 65071, 65096, 65107, 65127, 65135, 65141, 65278, 65280, 65473, 65481, 65489, 65497, 65503, 65511, 65528, 66303, 66335, 66351, 66559, 66599, 118783, 119039, 119081, 119807, 119893, 119965, 119969, 119972, 119976, 119981, 119994, 119996, 120001, 120004, 120070, 120076, 120085, 120093, 120122, 120127, 120133, 120137, 120145, 120487, 120781, 131069, 194559, 196605, 262141, 327677, 393213, 458749, 524285, 589821, 655357, 720893, 786429, 851965, 917501, 917504, 917535, 983037};

	/// <summary>
	/// The UTF-16 surrogate block, treated as a single range (SurrogateCodesCount is 1).
	/// </summary>
	public const uint SurrogateCodesBegin = 55296, SurrogateCodesEnd = 57343;

	/// <summary>
	/// Loop bounds for the range tables in CheckProhibit and for BidiControl in CheckBidi; each
	/// must not exceed the length of its arrays.
	/// </summary>
	public const int UnassignedCodesCount = 396;

	public const int DeprecatedCodesCount = 4;

	public const int PrivateCodesCount = 3;

	public const int NonCharacterCodesCount = 18;

	public const int SurrogateCodesCount = 1;

	public const int BidiControlCount = 12;

	/// <summary>
	/// Inclusive ranges paired by index with DeprecatedCodesEnd.
	/// </summary>
	public static readonly uint[] DeprecatedCodesBegin = {832, 8206, 8234, 8298};

	public static readonly uint[] DeprecatedCodesEnd = {833, 8207, 8238, 8303};

	/// <summary>
	/// Inclusive private-use ranges, one in the BMP and two above it, paired by index with
	/// PrivateCodesEnd.
	/// </summary>
	public static readonly uint[] PrivateCodesBegin = {57344, 983040, 1048576};

	public static readonly uint[] PrivateCodesEnd = {63743, 1048573, 1114109};

	/// <summary>
	/// Noncharacters: the block 64976..65007, then the last two code points of every plane, for
	/// example 65534..65535 and 131070..131071.
	/// </summary>
	public static readonly uint[] NonCharacterCodesBegin = {64976, 65534, 131070, 196606, 262142, 327678, 393214, 458750, 524286, 589822, 655358, 720894, 786430, 851966, 917502, 983038, 1048574, 1114110};

	public static readonly uint[] NonCharacterCodesEnd = {65007, 65535, 131071, 196607, 262143, 327679, 393215, 458751, 524287, 589823, 655359, 720895, 786431, 851967, 917503, 983039, 1048575, 1114111};

	/// <summary>
	/// Twelve UTF-16 units that CheckBidi removes; all are in the BMP, so comparing one unit at a
	/// time finds them.
	/// </summary>
	public static readonly char[] BidiControl = {(char) 0x200E, (char) 0x200F, (char) 0x061C, (char) 0x202A, (char) 0x202B, (char) 0x202C, (char) 0x202D, (char) 0x202E, (char) 0x2066, (char) 0x2067, (char) 0x2068, (char) 0x2069};

	/// <summary>
	/// Lowercases with the invariant culture, so the result does not change with the thread's
	/// current culture. A null S throws.
	/// </summary>
	public static string WideLowerCase(string S)
	{
		string result;
		result = S.ToLower(CultureInfo.InvariantCulture);
		return result;
	} /*WideLowerCase*/

	/// <summary>
	/// Canonical decomposition followed by canonical ordering of marks, both done inside
	/// DecompositionString; nothing is recomposed.
	/// </summary>
	public static string Normalize_NFD(string AString)
	{
		string result;
		result = DecompositionString(AString, false);
		return result;
	} /*Normalize_NFD*/

	/// <summary>
	/// Composition needs fully decomposed, canonically ordered input, so the string goes through
	/// DecompositionString first.
	/// </summary>
	public static string Normalize_NFC(string AString)
	{
		string result;
		string S;
		S = DecompositionString(AString, false);
		result = CompositionString(S);
		return result;
	} /*Normalize_NFC*/

	/// <summary>
	/// Same as NFD, except that compatibility decompositions (positive decomp_type) are applied as
	/// well.
	/// </summary>
	public static string Normalize_NFKD(string AString)
	{
		string result;
		result = DecompositionString(AString, true);
		return result;
	} /*Normalize_NFKD*/

	/// <summary>
	/// Compatibility decomposition followed by the same canonical composition that NFC uses.
	/// </summary>
	public static string Normalize_NFKC(string AString)
	{
		string result;
		string S;
		S = DecompositionString(AString, true);
		result = CompositionString(S);
		return result;
	} /*Normalize_NFKC*/

	/// <summary>
	/// Walks the string one code point at a time and deletes any code point that is unassigned,
	/// deprecated, private-use, a noncharacter, a surrogate or U+FFFD. After a deletion the index
	/// stays put, so the code point that slides into position i is checked next.
	/// </summary>
	public static string CheckProhibit(string str)
	{
		string result;
		int i, j;
		uint l;
		bool found;
		int c;
		result = str;
		i = 0;
		while (i <= (result == null ? 0 : result.Length) - 1)
		{
			// Reads the code point at i from a window of up to two units, so a surrogate pair is
			// read as one value.
			l = ((uint) GetCharCode(StringSubstring(result, i, 2)));
			found = false;
			c = UnassignedCodesCount - 1;
			j = 0;
			// A for-loop written as do/while: j runs from 0 to UnassignedCodesCount-1 and stops at
			// the first range that contains l.
			if (j <= c)
			{
				c++;
				do
				{

					if ((l >= UnassignedCodesBegin[j]) && (l <= UnassignedCodesEnd[j]))
					{
						// Removes two units for a code point above 65535, because it is stored as
						// a surrogate pair.
						if (l < (uint) 65536)
							result = StringRemove(result, i, 1);
						else
							result = StringRemove(result, i, 2);
						found = true;
						break;
					}
					j++;
				}
				while (!(j == c));
			}
			// Skips the index advance at the end of the loop, because the removal already moved
			// the next code point to i.
			if (found)
				continue;
			c = DeprecatedCodesCount - 1;
			j = 0;
			if (j <= c)
			{
				c++;
				do
				{

					if ((l >= DeprecatedCodesBegin[j]) && (l <= DeprecatedCodesEnd[j]))
					{
						if (l < (uint) 65536)
							result = StringRemove(result, i, 1);
						else
							result = StringRemove(result, i, 2);
						found = true;
						break;
					}
					j++;
				}
				while (!(j == c));
			}
			if (found)
				continue;
			c = PrivateCodesCount - 1;
			j = 0;
			if (j <= c)
			{
				c++;
				do
				{

					if ((l >= PrivateCodesBegin[j]) && (l <= PrivateCodesEnd[j]))
					{
						if (l < (uint) 65536)
							result = StringRemove(result, i, 1);
						else
							result = StringRemove(result, i, 2);
						found = true;
						break;
					}
					j++;
				}
				while (!(j == c));
			}
			if (found)
				continue;
			c = NonCharacterCodesCount - 1;
			j = 0;
			if (j <= c)
			{
				c++;
				do
				{
					if ((l >= NonCharacterCodesBegin[j]) && (l <= NonCharacterCodesEnd[j]))
					{
						if (l < (uint) 65536)
							result = StringRemove(result, i, 1);
						else
							result = StringRemove(result, i, 2);
						found = true;
						break;
					}
					j++;
				}
				while (!(j == c));
			}
			if (found)
				continue;
			// Any l in this range is below 65536, so only the single unit at i is removed.
			if ((l >= SurrogateCodesBegin) && (l <= SurrogateCodesEnd))
			{
				if (l < (uint) 65536)
					result = StringRemove(result, i, 1);
				else
					result = StringRemove(result, i, 2);
				found = true;
			}
			if (found)
				continue;
			// U+FFFD, the replacement character, is always one unit.
			if (l == (uint) 65533)
			{
				result = StringRemove(result, i, 1);
				found = true;
			}
			if (found)
				continue;
			// Nothing matched, so i steps past the code point: one unit, or two for a surrogate
			// pair.
			i++;
			if (l >= (uint) 65536)
				i++;
		}
		return result;
	} /*CheckProhibit*/

	/// <summary>
	/// Deletes every unit that equals a BidiControl entry and keeps all other units in their order.
	/// </summary>
	public static string CheckBidi(string str)
	{
		string result;
		int i, j;
		short c;
		result = str;
		i = 0;
		while (i <= (result == null ? 0 : result.Length) - 1)
		{
			c = BidiControlCount - 1;
			j = 0;
			if (j <= c)
			{
				c++;
				do
				{
					if (result[i] == BidiControl[j])
					{
						result = StringRemove(result, i, 1);
						// Cancels the i++ below, so the unit that moved into position i is tested
						// next. At i = 0 this goes to -1 and back to 0.
						i--;
						break;
					}
					j++;
				}
				while (!(j == c));
			}
			i++;
		}
		return result;
	} /*CheckBidi*/

	/// <summary>
	/// Encodes a code point as UTF-16. For example, 128512 gives B = 62976, HS = 61 and LS = 512,
	/// so the result is 55357 followed by 56832.
	/// </summary>
	public static string GetCharValue(uint Code)
	{
		string result;
		uint B;
		ushort HS, LS;
		if (Code < (uint) 65536)
			result = new String((char) Code, 1);
		else
		{
			B = (uint) (Code - (uint) 65536);
			LS = (ushort) ((uint) B & (uint) 1023);
			HS = (ushort) ((uint) B >> 10);
			result = new String((char) (55296 | HS), 1);
			result += new String((char) (56320 | LS), 1);
		}
		return result;
	} /*GetCharValue*/

	/// <summary>
	/// Looks up a decomposed pair such as starter+mark in the first 1025 composition entries and
	/// returns the composed string. It returns "" when nothing matches or when the matching entry
	/// has its CompositionE flag set.
	/// </summary>
	internal static string GetComposition(string Value)
	{
		string result;
		int i;
		result = "";
		for (i = 0; i <= 1024; i++)
		{
			if (UnicodeValue(SBChSUnicodeComposition.__Global.CompositionD[i]) == Value)
			{
				if (!SBChSUnicodeComposition.__Global.CompositionE[i])
					result = UnicodeValue(SBChSUnicodeComposition.__Global.CompositionC[i]);
				break;
			}
		}
		return result;
	} /*GetComposition*/

	/// <summary>
	/// Two-level lookup for planes 0 to 2. The high byte of the code point's 16-bit offset in its
	/// plane picks a 256-entry row, or null, and the low byte picks the entry. For example, 769
	/// reads row 3, entry 1 of the plane-0 tables.
	/// </summary>
	internal static SBChSUnicodeDecomposition.TDecompositionProperty GetProperty(uint uc)
	{
		SBChSUnicodeDecomposition.TDecompositionProperty result = new SBChSUnicodeDecomposition.TDecompositionProperty();
		string[] V = new string[256];
		short[] C = new short[256];
		short[] T = new short[256];
		short[] I = new short[256];
		ushort Ucode = (ushort) uc;
		if (uc < (uint) 65536)
		{
			Ucode = (ushort) uc;
			C = SBChSUnicodeDecomposition.__Global.DecompositionC[Ucode >> 8];
			T = SBChSUnicodeDecomposition.__Global.DecompositionT[Ucode >> 8];
			V = SBChSUnicodeDecomposition.__Global.DecompositionV[Ucode >> 8];
			I = SBChSUnicodeDecomposition.__Global.DecompositionI[Ucode >> 8];
		}
		else
			if (uc < (uint) 131072)
		{
			Ucode = (ushort) (uc - (uint) 65536);
			C = SBChSUnicodeDecomposition.__Global.DecompositionC1[Ucode >> 8];
			T = SBChSUnicodeDecomposition.__Global.DecompositionT1[Ucode >> 8];
			V = SBChSUnicodeDecomposition.__Global.DecompositionV1[Ucode >> 8];
			I = SBChSUnicodeDecomposition.__Global.DecompositionI1[Ucode >> 8];
		}
		else
			if (uc < (uint) 196608)
		{
			Ucode = (ushort) (uc - (uint) 131072);
			C = SBChSUnicodeDecomposition.__Global.DecompositionC2[Ucode >> 8];
			T = SBChSUnicodeDecomposition.__Global.DecompositionT2[Ucode >> 8];
			V = SBChSUnicodeDecomposition.__Global.DecompositionV2[Ucode >> 8];
			I = SBChSUnicodeDecomposition.__Global.DecompositionI2[Ucode >> 8];
		}
		else
		{
			// Code points from 196608 up have no data: combining class 0, empty value, decomp_type
			// -1 and is_comp 0.
			C = null;
			T = null;
			V = null;
			I = null;
		}
		if (C != null)
			result.combining_class = C[(Ucode & 0xff)];
		else
			result.combining_class = 0;
		if (V != null)
			result.decomp_value = V[(Ucode & 0xff)];
		else
			result.decomp_value = "";
		// With no type row, a code point is given type 0 (canonical) if it has a decomposition
		// value and -1 (none) if it has none.
		if (T != null)
			result.decomp_type = T[(Ucode & 0xff)];
		else
			if (StringIsEmpty(result.decomp_value))
			result.decomp_type = -1;
		else
			result.decomp_type = 0;
		if (I != null)
			result.is_comp = I[(Ucode & 0xff)];
		else
			result.is_comp = 0;
		return result;
	} /*GetProperty*/

	/// <summary>
	/// Returns one level of decomposition for a single code point; DecompositionString calls it
	/// again on the result until nothing changes.
	/// </summary>
	internal static string DecompositionChar(uint InCh, bool Compatibility)
	{
		string result;
		int SIndex;
		int L, V, T;
		SBChSUnicodeDecomposition.TDecompositionProperty Prop = new SBChSUnicodeDecomposition.TDecompositionProperty();
		// Hangul syllables are split by arithmetic instead of tables. For example, 44033 gives
		// SIndex 1, so L = 4352, V = 4449 and T = 4520. For 44032, T equals TBASE and only two
		// jamo are returned.
		SIndex = (int) (InCh - HANGUL_SBASE);
		if ((SIndex >= 0) && (SIndex < HANGUL_SCOUNT))
		{
			L = HANGUL_LBASE + (SIndex / HANGUL_NCOUNT);
			V = HANGUL_VBASE + ((SIndex % HANGUL_NCOUNT) / HANGUL_TCOUNT);
			T = HANGUL_TBASE + (SIndex % HANGUL_TCOUNT);
			result = new String((char) L, 1);
			result += new String((char) V, 1);
			if (T != HANGUL_TBASE)
				result += new String((char) T, 1);
			return result;
		}
		Prop = GetProperty(InCh);
		// Canonical mappings (type 0) are always used; compatibility mappings (type above 0) only
		// when Compatibility is true. Anything else returns the code point unchanged.
		if ((Prop.decomp_type == 0) || (Compatibility && (Prop.decomp_type > 0)))
			result = UnicodeValue(Prop.decomp_value);
		else
			result = GetCharValue(InCh);
		return result;
	} /*DecompositionChar*/

	/// <summary>
	/// Makes two passes. The first replaces each code point with its decomposition until none
	/// changes. The second sorts adjacent combining marks by combining class, like an insertion
	/// sort.
	/// </summary>
	internal static string DecompositionString(string InStr, bool Compatibility)
	{
		string result;
		string S;
		int i, CI;
		result = InStr;
		i = 0;
		while (i <= (result == null ? 0 : result.Length) - 1)
		{
			// A -1 from GetCharCode stops the whole conversion with an exception instead of
			// passing the sequence through.
			CI = GetCharCode(StringSubstring(result, i, 2));
			if (CI == -1)
				throw new ESecureBlackboxError(SInvalidChar);
			S = DecompositionChar((uint) CI, Compatibility);
			// When the first code point of the result differs, the replacement is written at i and
			// i is not advanced, so the inserted text is decomposed again. That makes the
			// decomposition full, not one level.
			if (CI != GetCharCode(S))
			{

				if (CI < 65536)
					result = StringRemove(result, i, 1);
				else
					result = StringRemove(result, i, 2);
				result = StringInsert(result, i, S);
				continue;
			}
			i++;
			if (CI >= 65536)
				i++;
		}
		// Second pass: canonical ordering. A stepped-back i can land inside a surrogate pair,
		// which the -1 check below handles.
		i = 0;
		int NextCI = 0;
		while (i <= (result == null ? 0 : result.Length) - 1)
		{
			CI = GetCharCode(StringSubstring(result, i, 2));
			// GetCharCode gives -1 when i does not start a code point, so i moves back one unit to
			// the start of the pair.
			if (CI == -1)
			{
				i--;
				CI = GetCharCode(StringSubstring(result, i, 2));
			}
			if (CI < 65536)
			{

                NextCI = (i + 1);
				// When there is no following code point, ordering is finished.
				if (NextCI > ((string)result).Length - 1)
					break;
				NextCI = GetCharCode(StringSubstring(result, i + 1, 2));
			}
			else
			{
				if ((i + 2) > ((string)result).Length - 1)
					break;
				NextCI = GetCharCode(StringSubstring(result, i + 2, 2));
			}
			SBChSUnicodeDecomposition.TDecompositionProperty PropCurrent = GetProperty((uint) CI);
			SBChSUnicodeDecomposition.TDecompositionProperty PropNext = GetProperty((uint) NextCI);
			// Swaps only when the next code point is a mark (class above 0) with a lower class, so
			// starters never move. For example, marks of class 230 then 220 are swapped.
			if ((PropCurrent.combining_class > PropNext.combining_class) && (PropNext.combining_class > 0))
			{
				if (CI < 65536)
				{
					if (NextCI < 65536)
					{
						S = new String(result[i + 1], 1);
						result = StringRemove(result, i + 1, 1);
					}
					else
					{
						S = new String(result[i + 1], 1);
						S += new String(result[i + 2], 1);
						result = StringRemove(result, i + 1, 2);
					}
				}
				else
				{
					if (NextCI < 65536)
					{
						S = new String(result[i + 2], 1);
						result = StringRemove(result, i + 2, 1);
					}
					else
					{
						S = new String(result[i + 2], 1);
						S += new String(result[i + 3], 1);
						result = StringRemove(result, i + 2, 2);
					}
				}
				// The smaller-class mark is put in front of the current one, and i steps back so
				// it is compared with the mark before it. At the start of the string i moves
				// forward instead.
				result = StringInsert(result, i, S);
				if (i > 0)
					i--;
				else
				{
					i++;
					if (CI >= 65536)
						i++;
				}
				continue;
			}
			i++;
			if (CI >= 65536)
				i++;
		}
		return result;
	} /*DecompositionString*/

	/// <summary>
	/// Canonical composition. StartChar and StartInt hold the last starter and its offset in
	/// result, and LastClass is the highest mark class appended since that starter, or -1 when none
	/// was. A code point can join the starter only when its class is greater than LastClass,
	/// meaning it is not blocked.
	/// </summary>
	internal static string CompositionString(string InStr)
	{
		string result;
		string S;
		short LastClass;
		int StartChar;
		int I;
		SBChSUnicodeDecomposition.TDecompositionProperty uPropCh = new SBChSUnicodeDecomposition.TDecompositionProperty(), uPropStart = new SBChSUnicodeDecomposition.TDecompositionProperty();
		int InCh, StartInt, LIndex, VIndex, sIndex, TIndex;
		result = "";
		StartChar = -1;
		StartInt = -1;
		LastClass = -1;
		I = 0;
		while (I <= (InStr == null ? 0 : InStr.Length) - 1)
		{
			InCh = GetCharCode(StringSubstring(InStr, I, 2));
			uPropCh = GetProperty((uint) InCh);
			// For a starter (class 0), the check passes only when LastClass is still -1, so two
			// starters combine only when they are adjacent.
			if ((StartChar != -1) && (uPropCh.combining_class > LastClass))
			{
				// Jamo pair L+V becomes an LV syllable that replaces the L at the end of result.
				// For example, 4352 and 4449 give LIndex 0 and VIndex 0, so the result is 44032.
				LIndex = StartChar - HANGUL_LBASE;
				if ((LIndex >= 0) && (LIndex < HANGUL_LCOUNT))
				{
					VIndex = InCh - HANGUL_VBASE;
					if ((VIndex >= 0) && (VIndex < HANGUL_VCOUNT))
					{
						StartChar = HANGUL_SBASE + ((LIndex * HANGUL_VCOUNT + VIndex) * HANGUL_TCOUNT);
						result = StringRemove(result, ((string)result).Length - 1, 1);
						result += new String((char) StartChar, 1);
						I++;
						continue;
					}
				}
				// An LV syllable (sIndex a multiple of 28) absorbs a trailing jamo. For example,
				// 44032 plus 4520 gives TIndex 1, so the result is 44033.
				sIndex = StartChar - HANGUL_SBASE;
				if (((sIndex >= 0) && (sIndex < HANGUL_SCOUNT)) && (sIndex % HANGUL_TCOUNT == 0))
				{
					TIndex = InCh - HANGUL_TBASE;
					if ((TIndex >= 0) && (TIndex < HANGUL_TCOUNT))
					{
						StartChar += TIndex;
						result = StringRemove(result, ((string)result).Length - 1, 1);
						result += new String((char) StartChar, 1);
						I++;
						continue;
					}
				}
				// Only a class-0 starter with is_comp set is looked up. On a match the starter at
				// StartInt is replaced by the composed text, and InCh is dropped.
				uPropStart = GetProperty((uint) StartChar);
				if (uPropStart.combining_class == 0 && uPropStart.is_comp == 1)
				{
					S = GetComposition(GetCharValue((uint) StartChar) + GetCharValue((uint) InCh));
					if (S != "")
					{

						if (StartChar < 65536)
							result = StringRemove(result, StartInt, 1);
						else
							result = StringRemove(result, StartInt, 2);
						result = StringInsert(result, StartInt, S);
						StartChar = GetCharCode(S);
						I++;
						if (InCh >= 65536)
							I++;
						continue;
					}
				}
			}
			// InCh did not combine. A mark raises LastClass so later marks of the same or lower
			// class are blocked, and a starter resets the tracking.
			result += GetCharValue((uint) InCh);
			if (uPropCh.combining_class != 0)
			{
				if (uPropCh.combining_class > LastClass)
					LastClass = uPropCh.combining_class;
			}
			else
			{
				// StartInt points at the first unit of the new starter, which is two units back
				// when it was stored as a surrogate pair.
				StartChar = InCh;
				if (StartChar < 65536)
					StartInt = ((string)result).Length - 1;
				else
					StartInt = ((string)result).Length - 1 - 1;
				LastClass = -1;
			}
			I++;
			if (InCh >= 65536)
				I++;
		}
		return result;
	} /*CompositionString*/

	/// <summary>
	/// Converts an ASCII hex digit byte to its value: '0'..'9' give 0..9, and 'A'..'F' or 'a'..'f'
	/// give 10..15 ('c' = 99, 99 - 87 = 12). Any other byte throws EConvertError.
	/// </summary>
	private static byte ot(byte Ch)
	{
		byte result;
		if ((Ch >= 0x30) && (Ch <= (byte) 57))
			result = ((byte) (Ch - 0x30));
		else
			if ((Ch >= (byte) 65) && (Ch <= (byte) 70))
			result = ((byte) (Ch - (byte) 55));
		else
				if ((Ch >= (byte) 97) && (Ch <= (byte) 102))
			result = ((byte) (Ch - (byte) 87));
		else
			throw new EConvertError("String contains non-hexadecimal characters");
		return result;
	} /*ot*/
} /*SBChSUnicode.__Global*/
} /*SBChSUnicode*/
