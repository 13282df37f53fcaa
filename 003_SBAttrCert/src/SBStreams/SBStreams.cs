using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBStreams
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public static void StreamWrite(Stream Stream, byte[] Buffer)
		{
			if (Buffer != null && Buffer.Length > 0)
				Stream.Write(Buffer, 0, Buffer.Length);
		}

		public static void StreamWrite(Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			if (Count > 0)
				Stream.Write(Buffer, Offset, Count);
		}

		/// <summary>
		/// Reads until Count bytes are in Buffer from Offset on or the stream ends; returns the
		/// number of bytes read.
		/// </summary>
		public static int StreamRead(Stream Stream, ref byte[] Buffer, int Offset, int Count)
		{
			int Total = 0;
			while (Total < Count)
			{
				int Read = Stream.Read(Buffer, Offset + Total, Count - Total);
				if (Read <= 0)
					break;
				Total += Read;
			}
			return Total;
		}
	}
}
