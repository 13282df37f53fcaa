/*
 * Shared definitions for the zlib-style compressor and decompressor. They include the Deflate
 * Huffman code counts, flush modes and return codes, the Adler-32 checksum helpers, and byte-array
 * allocation and copy helpers. They also include ct_data_s, the Huffman tree node, and
 * TZStreamRec, the stream record that carries input and output buffers, counters and engine state
 * between calls. Return codes below zero are errors, and CCheck turns them into exceptions.
 */
namespace SBZCommonUnit
{
	using System;
	using SBConstants;
	using SBUtils;

	public partial class __Global  
	{
		public const int    ENOUGH   = 2048;
		public const int    MAXD     = 592;
		public const int    LENGTH_CODES = 29;     /* number of length codes, not counting the special END_BLOCK code */
		public const int    LITERALS = 256;        /* number of literal bytes 0..255 */
		/// <summary>
		/// 256 + 1 + 29 = 286 symbols.
		/// </summary>
		public const int    L_CODES  = LITERALS + 1 + LENGTH_CODES; /* number of Literal or Length codes, including the END_BLOCK code */
		/// <summary>
		/// 2 * 286 + 1 = 573 slots.
		/// </summary>
		public const int    HEAP_SIZE = (2 * L_CODES + 1);	/* maximum heap size */
		public const int    D_CODES  = 30;         /* number of distance codes */
		public const int    BL_CODES = 19;         /* number of codes used to transfer the bit lengths */
		public const int    MAX_BITS = 15;         /* All codes must not exceed MAX_BITS bits */
		public const int    ZLIB_VERNUM = 0x1220;
		public const int    Z_NO_FLUSH  = 0;
		public const int    Z_PARTIAL_FLUSH = 1;
		public const int    Z_SYNC_FLUSH = 2;
		public const int    Z_FULL_FLUSH = 3;
		public const int    Z_FINISH = 4;
		public const int    Z_BLOCK = 5;
		public const int    Z_OK = 0;
		public const int    Z_STREAM_END = 1;
		public const int    Z_NEED_DICT = 2;
		public const int    Z_STREAM_ERROR = -2;
		public const int    Z_DATA_ERROR = -3;
		public const int    Z_MEM_ERROR =  -4;
		public const int    Z_BUF_ERROR = -5;
		public const int    Z_VERSION_ERROR = -6;
		public const int    MAX_PTR = 10;
		public const int    MAX_WBITS = 16;
		public const int    Z_RLE = 3;
		public const int    Z_FIXED = 4;
		public const int    Z_DEFLATED = 8;
		public const int    PRESET_DICT = 0x20;

		internal const int BASE = 65521;     /* largest prime smaller than 65536 */
		/// <summary>
		/// The largest number of bytes that can be summed into the 32-bit Adler sums before both
		/// must be reduced modulo BASE without overflowing.
		/// </summary>
		internal const int NMAX = 5552;
		/// <summary>
		/// zlibVersion returns this same array, and readonly guards only the reference, so a caller
		/// that writes into the result changes this field.
		/// </summary>
		public readonly static byte[] ZLIB_VERSION = new byte[] { (byte)'1', (byte)'.', (byte)'2', (byte)'.', (byte)'3' };

		public readonly static byte[] Z_NULL = new byte[0];

		public static byte[] zlibVersion()
		{
			byte[] result;

			

			result = ZLIB_VERSION;
			
			return result;
		}

		/// <summary>
		/// Delegates to the overload that takes a start index, starting at index 0.
		/// </summary>
		public static UInt32 adler32(UInt32 adler, byte[] buf, UInt32 len)
		{
			UInt32 result;

			

			result = adler32(adler, buf, 0, len);
			
			return result;
		}




		/// <summary>
		/// Holds 11 entries, indices 0 through 10 (MAX_PTR).
		/// </summary>
		public static ptr_table_s[] table = new ptr_table_s[11];

		/// <summary>
		/// Returns a zeroed array of Items * Size bytes, so 4 items of 2 bytes give 8. AppData is
		/// not used.
		/// </summary>
		public static byte[] zlibAllocMem(byte[] AppData, int Items, int Size)
		{
			byte[] result;

			

			result = new byte[Items * Size];
			
			return result;
		}

		public static void zlibFreeMem(byte[] AppData, byte[] Block)
		{
			

			SBUtils.Unit.SetLength(ref Block, 0);
		}

		/// <summary>
		/// Non-negative codes such as Z_OK, Z_STREAM_END and Z_NEED_DICT pass through unchanged;
		/// Z_DATA_ERROR (-3) throws "Compression error -3".
		/// </summary>
		public static int CCheck(int code)
		{
			int result;

			

			result = code;
			if (code < 0)
				throw new Exception("Compression error " + code.ToString());
			
			return result;
		}

		/// <summary>
		/// Both arrays are indexed from 0, so callers that need offsets must copy for themselves.
		/// </summary>
		public static void ZlibMemCpy(byte[] dest, byte[] source, int count)
		{
			

			SBUtils.Unit.SBMove(source, 0, dest, 0, count);
		}

		/// <summary>
		/// Unrolled Adler step: Do16 calls Do8 at 0 and 8, each Do8 calls Do4 twice, and so on down
		/// to Do1, adding buf[bufIndex] through buf[bufIndex + 15] in order.
		/// </summary>
		static void Do16(ref UInt32 s1, byte[] buf, int bufIndex, ref UInt32 s2)
		{
			

			Do8(0, ref s1, buf, bufIndex, ref s2);
			Do8(8, ref s1, buf, bufIndex, ref s2);
		}

		static void Do8(byte i, ref UInt32 s1, byte[] buf, int bufIndex, ref UInt32 s2)
		{
			

			Do4(i, ref s1, buf, bufIndex, ref s2);
			Do4((byte)(i + 4), ref s1, buf, bufIndex, ref s2);
		}

		static void Do4(byte i, ref UInt32 s1, byte[] buf, int bufIndex, ref UInt32 s2)
		{
			

			Do2(i, ref s1, buf, bufIndex, ref s2);
			Do2((byte)(i + 2), ref s1, buf, bufIndex, ref s2);
		}

		static void Do2(byte i, ref UInt32 s1, byte[] buf, int bufIndex, ref UInt32 s2)
		{
			

			Do1(i, ref s1, buf, bufIndex, ref s2);
			Do1((byte)(i + 1), ref s1, buf, bufIndex, ref s2);
		}

		static void Do1(byte i, ref UInt32 s1, byte[] buf, int bufIndex, ref UInt32 s2)
		{
			

			// The byte is added to s1, then the new s1 to s2; starting from s1 = 1 and s2 = 0, the
			// byte 97 gives s1 = 98 and s2 = 98. Sums wrap with no modulo here, so the caller must
			// reduce them by BASE within NMAX bytes.
			s1 = (uint)((int)s1 + buf[bufIndex + i]);
			s2 = (uint)((int)s2 + (int)s1);
		}

	}
}

namespace SBZCommonUnit
{
	using System;
	using System.Runtime.InteropServices;
	using SBStrUtils;
	using SBUtils;

	public class Unit : __Global  
	{
	}

	/// <summary>
	/// Freq shares offset 0 with Code, and Dad shares offset 4 with Len, so one 8-byte node holds
	/// frequency and parent while the tree is built and code and length afterwards. Writing one
	/// name overwrites the other.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct ct_data_s  
	{
		[FieldOffset(0)]
		public int Freq;
		[FieldOffset(4)]
		public int Dad;
		[FieldOffset(0)]
		public int Code;
		[FieldOffset(4)]
		public int Len;

		/// <summary>
		/// Setting Code and Len also overwrites Freq and Dad, which share their storage.
		/// </summary>
		public ct_data_s(int Value1, int Value2) : this()
		{
			Code = Value1;
			Len = Value2;
		}
	}

}

namespace SBZCommonUnit
{
	using System;
	using System.Runtime.InteropServices;


	public class TZStreamRec  
	{
		public byte[] next_in;
		public uint next_in_index;
		public int avail_in;
		public int total_in;
		public byte[] next_out;
		public uint next_out_index;
		public int avail_out;
		public int total_out;
		public string msg;
		public object @internal;
		public TAlloc zalloc;
		public TFree zfree;
		public byte[] AppData;
		public int data_type;
		public uint adler;
		public int reserved;
		public bool deflate64;
	}

}
