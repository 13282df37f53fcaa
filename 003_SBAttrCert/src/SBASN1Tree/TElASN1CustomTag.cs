using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBASN1Tree
{
	/// <summary>
	/// One node of an ASN.1 tree: a simple (primitive) tag with content, or a constrained
	/// (constructed) tag with children. TagId is the identifier byte as encoded, constructed bit
	/// included. A loaded tag keeps where it stood in the input (TagOffset) and how many bytes it
	/// took there, header included (TagSize).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElASN1CustomTag : SBUtils.TSBDisposableBase
	{
		protected internal byte FTagId;
		protected internal bool FUndefSize;
		protected internal bool FWriteHeader;
		protected internal long FTagOffset;
		protected internal long FTagSize;

		protected abstract bool GetConstrained();

		/// <summary>
		/// True when the content size cannot be told before the content is read, as with a stream
		/// of unknown length.
		/// </summary>
		protected internal abstract bool UnknownSize();

		/// <summary>
		/// The bytes SaveToStream writes for this tag in its present settings.
		/// </summary>
		protected internal abstract long GetEncodedLen();

		public TElASN1CustomTag() : base()
		{
			FTagId = 0;
			FUndefSize = false;
			FWriteHeader = true;
			FTagOffset = 0;
			FTagSize = 0;
		}

		/// <summary>
		/// The tag byte followed by Len in the DER definite form: one byte up to 127, otherwise 0x80
		/// plus the count of length bytes, then the length big-endian (300 gives 82 01 2C).
		/// </summary>
		protected internal byte[] ComposeHeader(long Len)
		{
			byte[] Result = null;
			if (Len <= 127)
			{
				SBUtils.__Global.SetLength(ref Result, 2);
				Result[0] = FTagId;
				Result[1] = (byte)Len;
			}
			else
			{
				int Count = 0;
				for (long L = Len; L > 0; L >>= 8)
					Count++;
				SBUtils.__Global.SetLength(ref Result, 2 + Count);
				Result[0] = FTagId;
				Result[1] = (byte)(0x80 | Count);
				for (int I = 0; I < Count; I++)
					Result[2 + I] = (byte)(Len >> ((Count - 1 - I) * 8));
			}
			return Result;
		}

		public abstract bool LoadFromBuffer(byte[] Buffer);

		/// <summary>
		/// Loads from Count bytes of Buffer starting at StartIndex.
		/// </summary>
		public virtual bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] Data = SBUtils.__Global.CloneArray(Buffer, StartIndex, Count);
			try
			{
				return LoadFromBuffer(Data);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Data);
			}
		}

		public abstract bool LoadFromStream(Stream Stream, long Count = 0);

		public abstract void SaveToStream(Stream Stream);

		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			bool Result = SaveToBuffer(ref Buffer, 0, ref Size);
			return Result;
		}

		/// <summary>
		/// Writes the encoding into Buffer at StartIndex. When Size, the room given, is too small,
		/// nothing is written, Size becomes the bytes needed and the result is false; otherwise Size
		/// becomes the bytes written. The indefinite form is used when UndefSize is set or a size
		/// cannot be known in advance.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (FWriteHeader && (FUndefSize || UnknownSize()))
			{
				if (this is TElASN1ConstrainedTag)
					return ((TElASN1ConstrainedTag)this).SaveToBufferUndefSize(ref Buffer, StartIndex, ref Size);
				if (this is TElASN1SimpleTag)
					return ((TElASN1SimpleTag)this).SaveToBufferUndefSize(ref Buffer, StartIndex, ref Size);
			}
			long Needed = GetEncodedLen();
			if (Needed > Size)
			{
				Size = (int)Needed;
				return false;
			}
			MemoryStream Stream = new MemoryStream((int)Needed);
			try
			{
				SaveToStream(Stream);
				Size = (int)Stream.Length;
				if (Size > 0)
					SBUtils.__Global.SBMove(Stream.GetBuffer(), 0, Buffer, StartIndex, Size);
			}
			finally
			{
				Stream.Close();
			}
			return true;
		}

		public bool CheckType(byte TagId, bool Constrained)
		{
			bool Result = (FTagId == TagId) && (GetConstrained() == Constrained);
			return Result;
		}

		/// <summary>
		/// Hands a tag on as the kind the receiving variable or parameter wants (simple or
		/// constrained); a tag of the other kind throws InvalidCastException there.
		/// </summary>
		public static TElASN1TagCast op_Implicit(TElASN1CustomTag Tag)
		{
			TElASN1TagCast Result = new TElASN1TagCast(Tag);
			return Result;
		}

		public byte TagId
		{
			get { return FTagId; }
			set { FTagId = value; }
		}

		public bool IsConstrained
		{
			get { return GetConstrained(); }
		}

		/// <summary>
		/// When false, only the content is written, with no tag byte or length.
		/// </summary>
		public bool WriteHeader
		{
			get { return FWriteHeader; }
			set { FWriteHeader = value; }
		}

		/// <summary>
		/// When true, the tag is written with the indefinite length (80 ... 00 00).
		/// </summary>
		public bool UndefSize
		{
			get { return FUndefSize; }
			set { FUndefSize = value; }
		}

		public long TagOffset
		{
			get { return FTagOffset; }
		}

		public long TagSize
		{
			get { return FTagSize; }
		}
	}

	/// <summary>
	/// What TElASN1CustomTag.op_Implicit gives: a tag that converts to the simple or constrained
	/// tag it is.
	/// </summary>
	public struct TElASN1TagCast
	{
		private TElASN1CustomTag FTag;

		public TElASN1TagCast(TElASN1CustomTag Tag)
		{
			FTag = Tag;
		}

		public byte[] Content
		{
			get { return ((TElASN1SimpleTag)FTag).Content; }
		}

		public static implicit operator TElASN1CustomTag(TElASN1TagCast Value)
		{
			return Value.FTag;
		}

		public static implicit operator TElASN1SimpleTag(TElASN1TagCast Value)
		{
			return (TElASN1SimpleTag)Value.FTag;
		}

		public static implicit operator TElASN1ConstrainedTag(TElASN1TagCast Value)
		{
			return (TElASN1ConstrainedTag)Value.FTag;
		}
	}
}
