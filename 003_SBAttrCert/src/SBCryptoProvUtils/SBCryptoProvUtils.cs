using System;
using System.Runtime.InteropServices;

namespace SBCryptoProvUtils
{
	/// <summary>
	/// Integer and boolean key/context property values as bytes: an integer as four bytes,
	/// most significant first; a boolean as one byte, 1 for true.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		public static byte[] GetBufferFromInteger(int Value)
		{
			return new byte[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
		}

		/// <summary>
		/// The integer in Buffer (one to four bytes, most significant first), or Default for an
		/// empty or longer buffer.
		/// </summary>
		public static int GetIntegerPropFromBuffer(byte[] Buffer, int Default = 0)
		{
			if (Buffer == null || Buffer.Length == 0 || Buffer.Length > 4)
				return Default;
			int Result = 0;
			for (int i = 0; i < Buffer.Length; i++)
				Result = (Result << 8) | Buffer[i];
			return Result;
		}

		public static byte[] GetBufferFromBool(bool Value)
		{
			return new byte[] { (byte)(Value ? 1 : 0) };
		}

		/// <summary>
		/// True for a buffer whose first byte is not zero, Default for an empty one.
		/// </summary>
		public static bool GetBoolFromBuffer(byte[] Buffer, bool Default = false)
		{
			if (Buffer == null || Buffer.Length == 0)
				return Default;
			return Buffer[0] != 0;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
