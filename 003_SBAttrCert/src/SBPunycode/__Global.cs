using System;
using System.Globalization;

namespace SBPunycode
{
	/// <summary>
	/// Internationalized host names (RFC 3490/3492) through the framework's IdnMapping.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// A host name with non-ASCII labels comes back in its "xn--" form; plain ASCII names and
		/// address literals come back unchanged.
		/// </summary>
		public static string ToASCII(string Value)
		{
			if (Value == null || Value.Length == 0 || IsASCII(Value))
				return Value;
			return new IdnMapping().GetAscii(Value);
		}

		/// <summary>
		/// The reverse of ToASCII: "xn--" labels are decoded, anything else comes back unchanged.
		/// </summary>
		public static string ToUnicode(string Value)
		{
			if (Value == null || Value.Length == 0 || Value.IndexOf("xn--", StringComparison.OrdinalIgnoreCase) < 0)
				return Value;
			return new IdnMapping().GetUnicode(Value);
		}

		static bool IsASCII(string Value)
		{
			foreach (char c in Value)
				if (c > 0x7F)
					return false;
			return true;
		}
	}

	public class Unit : __Global
	{
	}
}
