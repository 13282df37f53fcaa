using System;
using System.Runtime.InteropServices;

namespace SBConstants
{
	/// <summary>
	/// A constant byte string. Made from a string (one byte per char, chars 0..255), a char or
	/// a byte array; it reads as a byte array wherever one is expected. Each read gives a copy,
	/// so a caller can not change the constant.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class TByteArrayConst
	{
		private readonly byte[] FData;

		public TByteArrayConst(byte[] Data)
		{
			FData = (Data == null) ? new byte[0] : (byte[])Data.Clone();
		}

		public int Length
		{
			get { return FData.Length; }
		}

		public static explicit operator TByteArrayConst(string S)
		{
			return new TByteArrayConst(SBUtils.__Global.BytesOfString(S));
		}

		public static explicit operator TByteArrayConst(char C)
		{
			return new TByteArrayConst(SBUtils.__Global.BytesOfString(C.ToString()));
		}

		public static implicit operator byte[](TByteArrayConst C)
		{
			return (C == null) ? null : (byte[])C.FData.Clone();
		}
	}

	/// <summary>
	/// The same constants and routines reached under the names Unit and Global.
	/// </summary>
	public class Unit : __Global
	{
	}

	public class Global : __Global
	{
	}
}
