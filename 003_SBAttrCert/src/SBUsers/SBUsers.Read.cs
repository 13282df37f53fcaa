namespace SBUsers
{
	public partial class TElUsers
	{
		/// <summary>Internal. Reads back a value StreamWriteInt wrote (four bytes, low byte first).</summary>
		protected internal int StreamReadInt(System.IO.Stream Stream)
		{
			if (((FIntBuffer == null) ? 0 : ((System.Array)FIntBuffer).Length) != 4)
			{
				SBUtils.__Global.SetLength(ref FIntBuffer, 4);
			}
			if (SBStreams.__Global.StreamRead(Stream, ref FIntBuffer, 0, 4) != 4)
			{
				throw new EElUserStorageError("Invalid users file");
			}
			return FIntBuffer[0] | (FIntBuffer[1] << 8) | (FIntBuffer[2] << 16) | (FIntBuffer[3] << 24);
		}
	}

	public partial class TElCustomUser
	{
		/// <summary>Internal. Reads back a value WriteInt wrote at Offset and moves past it.</summary>
		protected internal int ReadInt(byte[] Buffer, ref int Offset)
		{
			int Result = Buffer[Offset] | (Buffer[Offset + 1] << 8) | (Buffer[Offset + 2] << 16) | (Buffer[Offset + 3] << 24);
			Offset = Offset + 4;
			return Result;
		}
	}
}
