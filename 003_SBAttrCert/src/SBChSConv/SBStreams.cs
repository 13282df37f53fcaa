/*
 * Keeps a growable byte array in memory behind the .NET Stream interface, with subclasses that
 * load or expose that array as bytes or as a string, and pools that lend such streams out and take
 * them back. fSize is the logical length and fData the backing array, which can be longer than
 * fSize. Read, Write and Seek all move fPosition relative to fSize. The pools keep free and
 * occupied lists under one shared-resource lock, and they clear each stream when it comes back.
 */
using System;
using System.Runtime.InteropServices;
using SBSharedResource;
using SBUtils;
using System.IO;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlCustomStringStream : Stream
	{
		internal byte[] fData;
		internal int fPosition;
		internal int fSize;
		
		/// <summary>
		/// Negative sizes become 0, and the value is truncated to int. If the stream shrinks below
		/// the current position, the position is pulled back to the new end. This base version only
		/// changes fSize and never touches fData.
		/// </summary>
		protected virtual void internalSetSize(long NewSize)
		{
			if ( NewSize < 0 )
				NewSize = 0;
			
			this.fSize = (int)NewSize;
			
			if ( this.fPosition > this.fSize )
				this.fPosition = this.fSize;
		}
		
		/// <summary>
		/// Clear leaves a new stream with an empty buffer and with size and position at zero.
		/// </summary>
		public TPlCustomStringStream() : base()
		{
			this.Clear();
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			long IPos;
			int IResult = 0;
			
			// An empty backing array makes Read return 0 even when fSize is larger.
			if ( (Count <= 0) || (Buffer.Length == 0) || (this.fData.Length == 0) )
				return IResult;
			
			IPos = this.fPosition;
			// The bytes left before the logical end, for example fSize 10 and position 4 give 6,
			// and a Count of 8 is then cut down to 6.
			IResult = (int)(this.fSize - IPos);
			
			if ( IResult == 0 )
				return IResult;
			
			if ( IResult > Count )
				IResult = Count;
			
			SBUtils.Unit.SBMove(this.fData, (int)IPos, Buffer, Offset, IResult);
			
			this.fPosition = (int)((long)this.fPosition + (long)IResult);
			
			return IResult;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			if ( Count <= 0 )
				return;
			
			// The end of this write, for example position 3 plus Count 5 gives 8. With fSize at 4
			// the size grows to 8, and fData is lengthened if it is shorter than 8.
			long IPos = (this.fPosition + Count);
			
			if ( IPos > this.fSize )
				internalSetSize(IPos);
			
			if ( IPos > this.fData.Length )
				SBUtils.Unit.SetLength( ref this.fData, (int)IPos );
			
			SBUtils.Unit.SBMove(Buffer, Offset, this.fData, this.fPosition, Count);
			
			this.fPosition = (int)IPos;
		}

		public void Clear()
		{
			SBUtils.Unit.SetLength( ref this.fData, 0 );
			this.fSize = 0;
			this.fPosition = 0;
		}

		/// <summary>
		/// Close does nothing, so the buffer and position stay usable afterwards.
		/// </summary>
		public override void Close()
		{
		}

		public override void Flush()
		{
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Reports the logical size, not the capacity of fData.
		/// </summary>
		public override long Length
		{
			get
			{
				return this.fSize;
			}
		}
		
		public override long Position
		{
			get
			{
				return this.fPosition;
			}
			set
			{
				// Goes through Seek so that setting a position past the end also extends the size.
				Seek(value, SeekOrigin.Begin);
			}
		}

		public override long Seek(long Offset, System.IO.SeekOrigin Origin)
		{

			switch (Origin)
			{
				case System.IO.SeekOrigin.Begin :
				{
					this.fPosition = (int)Offset;
					break;
				}
				case System.IO.SeekOrigin.Current :
				{
					this.fPosition += (int)Offset;
					break;
				}
				default :
				{
					// Any origin other than Begin or Current counts from the logical end. Negative
					// results are not clamped here.
					this.fPosition = (int)(this.fSize + Offset);
					break;
				}
			}

			// Seeking beyond the end enlarges the logical size to the new position.
			if (this.fPosition > this.fSize)
				internalSetSize(this.fPosition);
			
			return this.fPosition;
		}

		public override void SetLength(long Value)
		{
			internalSetSize(Value);
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlAnsiStringStream : TPlCustomStringStream
	{
		protected byte[] GetData()
		{
			return SBUtils.Unit.AnsiStringOfBytes(this.fData);
		}
		
		/// <summary>
		/// Replaces the whole buffer with the converted bytes and rewinds to 0. A null result gives
		/// size 0.
		/// </summary>
		protected void SetData(byte[] Value)
		{
			this.fData = SBUtils.Unit.BytesOfAnsiString(Value);
			this.fPosition = 0;
			this.fSize = ((this.fData != null) ? this.fData.Length : 0);
		}
		
		/// <summary>
		/// Resizes fData to exactly NewSize before the base updates fSize and the position, so
		/// capacity follows the length in this subclass.
		/// </summary>
		protected override void internalSetSize(long NewSize)
		{
			if ( NewSize < 0 )
				NewSize = 0;
			
			SBUtils.Unit.SetLength( ref this.fData, (int)NewSize );
			
			base.internalSetSize(NewSize);
		}
		
		public byte[] Data
		{
			get
			{
				return this.GetData();
			}
			set
			{
				this.SetData(value);
			}
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlWideStringStream : TPlCustomStringStream
	{
		protected string GetData()
		{
			return SBUtils.Unit.WideStringOf(this.fData);
		}
		
		/// <summary>
		/// Same as the ANSI variant: the converted string bytes become the buffer, and position and
		/// size are reset.
		/// </summary>
		protected void SetData(string Value)
		{
			this.fData = SBUtils.Unit.WideBytesOf(Value);
			this.fPosition = 0;
			this.fSize = ((this.fData != null) ? this.fData.Length : 0);
		}
		
		public string Data
		{
			get
			{
				return this.GetData();
			}
			set
			{
				this.SetData(value);
			}
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public abstract class TPlByteArrayStream : Stream
	{
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class TPlCustomStringStreamPool : TSBDisposableBase
	{
		/// <summary>
		/// The lock guarding both lists. A stream is in at most one of them at a time.
		/// </summary>
		protected TElSharedResource FCS;
		protected System.Collections.ArrayList FFreeStreams;
		protected System.Collections.ArrayList FOccupiedStreams;
		
		protected TPlCustomStringStream InternalAcquireStream()
		{
			TPlCustomStringStream Result = null;
			
			FCS.WaitToWrite();
			
			try
			{
				if ( FFreeStreams.Count > 0 )
				{
					// Takes the most recently released stream first, so free streams are reused in
					// last-in, first-out order.
					Result = FFreeStreams[FFreeStreams.Count - 1] as TPlCustomStringStream;
					FFreeStreams.RemoveAt(FFreeStreams.Count - 1);
					FOccupiedStreams.Add(Result);
				}
				else
				{
					// When no free stream exists, the virtual factory decides the concrete stream
					// type.
					Result = this.CreateUnderlyingStream();
					FOccupiedStreams.Add(Result);
				}
			}
			finally
			{
				FCS.Done();
			}
			
			return Result;
		}
		
		protected void InternalReleaseStream(TPlCustomStringStream Stream)
		{
			FCS.WaitToWrite();
			
			try
			{
				int Index = FOccupiedStreams.IndexOf(Stream);
				
				// Streams this pool did not lend out, or ones already released, are ignored.
				if ( Index >= 0 )
				{
					// Clearing before the stream goes back to the free list means the next
					// borrower starts empty.
					Stream.Clear();
					FOccupiedStreams.RemoveAt(Index);
					FFreeStreams.Add(Stream);
				}
			}
			finally
			{
				FCS.Done();
			}
		}
		
		protected virtual TPlCustomStringStream CreateUnderlyingStream()
		{
			return new TPlCustomStringStream();
		}
		
		public TPlCustomStringStreamPool() : base()
		{
			this.FCS = new TElSharedResource();
			FFreeStreams = new System.Collections.ArrayList();
			FOccupiedStreams = new System.Collections.ArrayList();
		}
		
		public override void Destroy()
		{
			FCS.WaitToWrite();
			
			try
			{
			}
			finally
			{
				FCS.Done();
			}
			
			// FreeAndNil takes an object by ref, so each field goes through an object temporary
			// and is cast back afterwards.
			object Tmp = FFreeStreams;
			SBUtils.Unit.FreeAndNil(ref Tmp);
			FFreeStreams = Tmp as System.Collections.ArrayList;
			Tmp = FOccupiedStreams;
			SBUtils.Unit.FreeAndNil(ref Tmp);
			FOccupiedStreams = Tmp as System.Collections.ArrayList;
			Tmp = FCS;
			SBUtils.Unit.FreeAndNil(ref Tmp);
			FCS = Tmp as TElSharedResource;
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class TPlAnsiStringStreamPool : TPlCustomStringStreamPool
	{
		/// <summary>
		/// Makes every stream this pool creates an ANSI stream, which is what the as-cast in
		/// AcquireStream expects.
		/// </summary>
		protected override TPlCustomStringStream CreateUnderlyingStream()
		{
			return new TPlAnsiStringStream();
		}
		
		public TPlAnsiStringStream AcquireStream()
		{
			return this.InternalAcquireStream() as TPlAnsiStringStream;
		}
		
		public void ReleaseStream(TPlAnsiStringStream Stream)
		{
			this.InternalReleaseStream(Stream);
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class TPlWideStringStreamPool : TPlCustomStringStreamPool
	{
		/// <summary>
		/// Makes every stream this pool creates a wide-string stream, which is what the as-cast in
		/// AcquireStream expects.
		/// </summary>
		protected override TPlCustomStringStream CreateUnderlyingStream()
		{
			return new TPlWideStringStream();
		}
		
		public TPlWideStringStream AcquireStream()
		{
			return this.InternalAcquireStream() as TPlWideStringStream;
		}
		
		public void ReleaseStream(TPlWideStringStream Stream)
		{
			this.InternalReleaseStream(Stream);
		}
	}
}
