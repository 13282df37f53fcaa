using System;
using System.IO;

namespace SBChSConvBase
{
	public class TElNativeStreamHelper
	{
		protected static long GetSize(Stream Stream)
		{
            long a = Stream.Length;
			return a;
		}
		
		protected static void SetSize(Stream Stream, long NewSize)
		{
            Stream.SetLength(NewSize);
		}
		
		/// <summary>
		/// Returns the bytes the position actually moved, so it needs a seekable stream.
		/// </summary>
		public static int WriteEx(Stream Stream, byte[] Buffer, int Offset, int Count)
		{
            long OldPos = Stream.Position;
            Stream.Write(Buffer, Offset, Count);
            int a = (int) (Stream.Position - OldPos);
			return a;
		}
		
		public static void WriteBuffer(Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			// A zero or negative Count skips the write and never throws.
			if (Count > 0 && (WriteEx(Stream, Buffer, Offset, Count) != Count))
			{
				throw new System.Exception("Stream write error");
			}
		}
		
		public static void ReadBuffer(Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			// A single Read may return fewer bytes than asked even before end of stream, so
			// StreamRead keeps reading, and only an early end of stream is an error.
			if (Count > 0 && 
			    (SBStreams.__Global.StreamRead(Stream, ref Buffer, Offset, Count) != Count))
			{
				throw new System.Exception("Stream read error");
			}
		}
		
		/// <summary>
		/// Fills Buffer from index 0.
		/// </summary>
		public static void ReadBuffer(Stream Stream, byte[] Buffer, int Count)
		{
			ReadBuffer(Stream, Buffer, 0, Count);
		}
		
		public TElNativeStreamHelper()
		{
		}
	}
}
