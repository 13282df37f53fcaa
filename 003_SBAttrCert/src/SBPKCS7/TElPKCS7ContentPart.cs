/*
 * Provides one content part whose bytes come either from an in-memory array or from a window of a
 * stream given by an offset and size. Both Size and Read pick the source by checking whether the
 * stream is null. A stream read moves the stream to the part's position and restores the previous
 * position in a finally block, even if the read throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;

namespace SBPKCS7
{
	using SBASN1Tree;
	using SBASN1;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElPKCS7ContentPart : TSBDisposableBase
	{
		private Stream FStream;
		private int FOffset;
		private int FSize;
		private Byte[] FContent;

		private int GetSize()
		{
			int Result;
			if (FStream == null)
			{
				Byte[] t = FContent;
				Result = (t != null) ? ((Array)t).Length : 0;
			}
			else
			{
				Result = FSize;
			}
			return Result;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FContent);
			base.Destroy();
		}

		public int Read(ref Byte[] Buffer, int StartIndex, int Count, int StartOffset = 0)
		{
			int Result;
			if (FStream == null)
			{
				Byte[] t = FContent;
				// The count is clamped to the bytes left after StartOffset: with a 10-byte array,
				// StartOffset 4 and Count 8, only 6 bytes are copied and 6 is returned.
				Result = (int)SBUtils.__Global.Min((long)Count, (long)(((t != null) ? ((Array)t).Length : 0) - StartOffset));
				SBUtils.__Global.SBMove(FContent, StartOffset, Buffer, StartIndex, Result);
			}
			else
			{
				long SrcOffset;
				SrcOffset = FStream.Position;
				try
				{
					// StartOffset is relative to the part, so FOffset is added to map it into the
					// stream; Stream.Read may still return fewer bytes than asked.
					FStream.Position = StartOffset + FOffset;
					Result = FStream.Read(Buffer, StartIndex, (int)SBUtils.__Global.Min((long)Count, (long)(FSize - StartOffset)));
				}
				finally
				{
					FStream.Position = SrcOffset;
				}
			}
			return Result;
		}

		public int Size
		{
			get
			{
				int Result = GetSize();
				return Result;
			}
		}
	}
}
