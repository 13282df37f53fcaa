using System;
using System.Runtime.InteropServices;

namespace SBTypes
{
	/// <summary>
	/// A 128-bit digest as four 32-bit words; SBUtils.__Global.DigestToByteArray128 writes the
	/// words little-endian, one after another, so word A holds digest bytes 0..3 read
	/// little-endian, and so on.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TMessageDigest128
	{
		public uint A;
		public uint B;
		public uint C;
		public uint D;
	}

	/// <summary>
	/// A 160-bit digest as five 32-bit words, laid out as TMessageDigest128.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TMessageDigest160
	{
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;
	}

	/// <summary>
	/// A 256-bit digest as eight 32-bit words (A1..D1 then A2..D2), laid out as TMessageDigest128.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TMessageDigest256
	{
		public uint A1;
		public uint B1;
		public uint C1;
		public uint D1;
		public uint A2;
		public uint B2;
		public uint C2;
		public uint D2;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct TSBUInt32Pair
	{
		public uint First;
		public uint Second;
	}

	/// <summary>
	/// Marks classes whose methods have asynchronous forms in other builds of the library; it
	/// changes nothing here.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
	public sealed class PopulateAsyncMethodsAttribute : Attribute
	{
		private readonly bool FPopulate;

		public PopulateAsyncMethodsAttribute(bool Populate)
		{
			FPopulate = Populate;
		}

		public bool Populate
		{
			get { return FPopulate; }
		}
	}
}
