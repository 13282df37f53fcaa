/*
 * Wraps a source stream as a read-only pull pipeline. Each Read takes input from the source in
 * blocks of up to 32768 bytes, passes each block through an overridable hook and hands the output
 * to the caller. The three virtual hooks run in order: InitializeCompression on the first Read,
 * CompressNextChunk for each non-empty block, and FinalizeCompression once the source yields no
 * more bytes. The base versions copy input unchanged and add nothing at the end. Output that does
 * not fit the caller's buffer is kept in a spool and served first by the next Read. FRead counts
 * source bytes consumed against the limit FTotalIn, and FWritten counts bytes handed out.
 */
namespace SBComprStream
{

using System;
using System.IO;
using System.Runtime.InteropServices;


//******************************************************************************

// Unit

//******************************************************************************

/**
 * The Unit class publishes unit-global methods, routines and objects
 */
[StructLayout(LayoutKind.Auto,CharSet = CharSet.Auto)] public class __Global
{
    internal const string SNonZeroOffsetsNotSupported = "Non-zero offsets are not supported";
    internal const string SStreamNotReadable = "Stream does not support reading";
}

/**
 * The "Unit" is the ISO programming language term for a "module"
 * which contains constant, type, variable, function, procedure,
 * class definitios. The Unit class serves as a root
 * class for the classes defined in the current unit.
 */
[StructLayout(LayoutKind.Auto,CharSet = CharSet.Auto)] public class Unit : __Global
{
}

//******************************************************************************

// TElCustomCompressingStream

//******************************************************************************

/**
 * TElCustomCompressingStream class
 *
 * Description: Base for compressing decompressing streams
 */
[StructLayout(LayoutKind.Auto,CharSet = CharSet.Auto)] public class TElCustomCompressingStream : Stream
{
    private Stream FSourceStream;
    private long FRead;
    private long FWritten;
    /// <summary>
    /// Output already produced but not yet returned to a caller; Read drains it before touching the
    /// source again.
    /// </summary>
    private byte[] FSpool;
    /// <summary>
    /// Number of source bytes this stream will consume, fixed in the constructor.
    /// </summary>
    private long FTotalIn;
    private long FTotalOut;
    /// <summary>
    /// FInitialized and FFinalized guard the first and last hooks so Read does not run either of
    /// them twice.
    /// </summary>
    private bool FInitialized;
    private bool FFinalized;
    private bool FReleaseSourceStream;
    
    /// <summary>
    /// Copies up to Size bytes from the front of the spool into Buffer, then shifts the rest down
    /// and shrinks the spool. A 10-byte spool with Size 4 returns 4 and leaves 6 bytes. An empty
    /// spool returns 0.
    /// </summary>
    private int ReadFromSpool(byte[] Buffer, int StartIndex, int Size)
    {
        int Result = 0;
        Result = (int) SBUtils.__Global.Min((long) Size, (long) SBUtils.__Global.GetLength(FSpool));
        SBUtils.__Global.SBMove(FSpool, 0, Buffer, StartIndex, Result);
        SBUtils.__Global.SBMove(FSpool, Result, FSpool, 0, SBUtils.__Global.GetLength(FSpool) - Result);
        SBUtils.__Global.SetLength(ref FSpool, SBUtils.__Global.GetLength(FSpool) - Result);
        return Result;
    }
    
    /// <summary>
    /// Appends Size bytes from Buffer to the end of the spool, so leftovers keep their order behind
    /// any bytes already waiting.
    /// </summary>
    private void WriteToSpool(byte[] Buffer, int StartIndex, int Size)
    {
        int ParamLength = 0;
        ParamLength = SBUtils.__Global.GetLength(FSpool);
        SBUtils.__Global.SetLength(ref FSpool, ParamLength + Size);
        SBUtils.__Global.SBMove(Buffer, StartIndex, FSpool, ParamLength, Size);
    }
    
    protected virtual void InitializeCompression()
    {
    }
    
    /// <summary>
    /// The default hook returns a copy of the block unchanged. Overrides return the transformed
    /// bytes, which may be longer or shorter than the input, or empty.
    /// </summary>
    protected virtual byte[] CompressNextChunk(byte[] Buffer, int StartIndex, int Size)
    {
        byte[] Result = null;
        Result = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
        return Result;
    }
    
    /// <summary>
    /// The default end hook adds no trailing bytes.
    /// </summary>
    protected virtual byte[] FinalizeCompression()
    {
        byte[] Result = null;
        Result = SBUtils.__Global.EmptyArray();
        return Result;
    }
    
    protected override void Dispose(bool Disposing)
    {
        if (Disposing)
        {
            Destroy();
        }
    }
    
    /// <summary>
    /// Count 0 means every byte from the current source position on; otherwise the smaller of Count
    /// and the bytes remaining. With source Length 100 and Position 30, Count 0 gives 70 and Count
    /// 50 gives 50. The source position is read here, so it must be set before construction.
    /// </summary>
    public TElCustomCompressingStream(Stream SourceStream, long Count = 0, bool ReleaseSourceStream = false) : base()
    {
        FSourceStream = SourceStream;
        FRead = 0;
        FWritten = 0;
        SBUtils.__Global.SetLength(ref FSpool, 0);
        if (Count == 0)
			FTotalIn = SourceStream.Length - SourceStream.Position;
		else
			FTotalIn = SBUtils.__Global.Min(Count, SourceStream.Length - SourceStream.Position);

        FTotalOut = -1;
        FInitialized = false;
        FFinalized = false;
        FReleaseSourceStream = ReleaseSourceStream;
    }
    
    /// <summary>
    /// Frees the source only when ownership was passed in. If a Read started processing but the end
    /// was never reached, FinalizeCompression still runs so an override can release its state, and
    /// its output is dropped.
    /// </summary>
    public virtual void Destroy()
    {
        object _o1 = null;
        if (FReleaseSourceStream)
        {
            _o1 = FSourceStream;
            SBUtils.__Global.FreeAndNil(ref _o1);
            FSourceStream = (Stream)_o1;
        }
        if ((!FFinalized) && FInitialized)
        {
            FinalizeCompression();
        }
        SBUtils.__Global.ReleaseArray(ref FSpool);
    }

    public override bool CanRead
    {
        get
        {
            bool Result = false;
            Result = true;
            return Result;
        }
    }

    public override bool CanSeek
    {
        get
        {
            bool Result = false;
            Result = true;
            return Result;
        }
    }

    public override bool CanWrite
    {
        get
        {
            bool Result = false;
            Result = true;
            return Result;
        }
    }

    public override long Length
    {
        get
        {
            long Result = 0;
            Result = FTotalOut;
            return Result;
        }
    }

    public override long Position
    {
        get
        {
            long Result = 0;
            Result = FWritten;
            return Result;
        }
        set
        {
        }
    }

    public override void Flush()
    {
    }

    /// <summary>
    /// Moves nothing. It reports FTotalOut for End with offset 0, the number of bytes already
    /// returned for Current with offset 0, and 0 for every other request.
    /// </summary>
    public override long Seek(long Offset, SeekOrigin Origin)
    {
        long Result = 0;
        if ((Origin == SeekOrigin.End) && (Offset == 0))
        {
            Result = FTotalOut;
        }
        else
            if ((Origin == SeekOrigin.Current) && (Offset == 0))
        {
            Result = FWritten;
        }
        else
        {
            Result = 0;
        }
        return Result;
    }

    public override void SetLength(long Value)
    {
    }

    /// <summary>
    /// Fills Buffer from the spool first, then from new source blocks, until Count bytes are
    /// delivered or the end trailer has been fully handed out. InBuffer is released in the finally
    /// block even if a hook throws.
    /// </summary>
    public override int Read(byte[] Buffer, int Offset, int Count)
    {
        TElCustomCompressingStream Self = this;
        int Result = 0;
        byte[] InBuffer = null;
        int TmpSize = 0;
        byte[] OutBuffer = null;
        if (!FInitialized)
        {
            InitializeCompression();
            FInitialized = true;
        }
        SBUtils.__Global.SetLength(ref InBuffer, 32768);
        try
        {
            Result = 0;
            int Size = Count;
            int StartIndex = Offset;
            int TmpResult = Self.ReadFromSpool(Buffer, StartIndex, Size);
            StartIndex += TmpResult;
            Size -= TmpResult;
            FWritten += TmpResult;
            Result += TmpResult;
            while (Size > 0)
            {
                // Requests at most the bytes still allowed by FTotalIn, capped at the block size.
                // Once FRead reaches FTotalIn the request size is 0, and the resulting zero-byte
                // read counts as end of input.
                TmpSize = (int) SBUtils.__Global.Min(FTotalIn - FRead, (long) SBUtils.__Global.GetLength(InBuffer));
                TmpResult = FSourceStream.Read(InBuffer, 0, TmpSize);
                FRead += TmpResult;
                if (TmpResult > 0)
                {
                    OutBuffer = CompressNextChunk(InBuffer, 0, TmpResult);
                    TmpSize = SBUtils.__Global.GetLength(OutBuffer);
                }
                else
                    if (!FFinalized)
                {
                    // A zero-byte read runs the end hook only while FFinalized is false; after
                    // that, each pass yields an empty block.
                    OutBuffer = FinalizeCompression();
                    TmpSize = SBUtils.__Global.GetLength(OutBuffer);
                    FFinalized = true;
                }
                else
                {
                    SBUtils.__Global.SetLength(ref OutBuffer, 0);
                    TmpSize = 0;
                }
                // With Size 100 and a 150-byte block, 100 bytes are copied now and the other 50
                // are spooled for the next Read.
                TmpResult = (int) SBUtils.__Global.Min((long) TmpSize, (long) Size);
                SBUtils.__Global.SBMove(OutBuffer, 0, Buffer, StartIndex, TmpResult);
                StartIndex += TmpResult;
                FWritten += TmpResult;
                Result += TmpResult;
                Size -= TmpResult;
                if (TmpSize > TmpResult)
                {
                    Self.WriteToSpool(OutBuffer, TmpResult, TmpSize - TmpResult);
                }
                SBUtils.__Global.ReleaseArray(ref OutBuffer);
                // Stops once the trailer has been produced and fully delivered. The result may
                // then be less than Count, and later calls return 0.
                if (FFinalized && (SBUtils.__Global.GetLength(FSpool) == 0))
                {
                    break;
                }
            }
        }
        finally
        {
            SBUtils.__Global.ReleaseArray(ref InBuffer);
        }
        return Result;
    }

    public override void Write(byte[] Buffer, int Offset, int Count)
    {
    }
}
}
