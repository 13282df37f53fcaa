/*
 * Holds the content of a primitive ASN.1 tag and writes it out in DER/BER form. TElASN1DataSource
 * gives one offset-based Read and a whole-content ToBuffer over three kinds of content: a byte
 * array, a region of a stream, or a virtual source whose bytes come from the OnVirtualDataNeeded
 * handler. One of the Init overloads or InitVirtual must run first, because it sets the source
 * type that every later call branches on. TElASN1SimpleTag keeps its content in such a source. It
 * works out its encoded length and writes the header, content and end markers, either with a
 * definite or indefinite length or as a series of fragments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SBASN1Tree
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElASN1DataSource : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Shared with the caller, not owned. Stream sources move its Position on each Read and
		/// ToBuffer.
		/// </summary>
		protected System.IO.Stream FContentStream;
		protected Int64 FContentOffset;
		protected Int64 FContentSize;
		protected byte[] FContent;
		/// <summary>
		/// When true, Read and ToBuffer ignore offsets and read the stream on from wherever it
		/// stands, so the content can only be read once, in order.
		/// </summary>
		protected Boolean FUnknownSize;
		protected TSBASN1DataSourceType FSourceType;
		protected TSBASN1VirtualDataNeededEvent FOnVirtualDataNeeded;
		protected Boolean FSkipVirtualData;

		/// <summary>
		/// Reports the stored length. A null buffer counts as 0, and an unknown-size stream also
		/// reports 0, since its FContentSize is set to 0.
		/// </summary>
		protected Int64 GetSize()
		{
			Int64 Result;
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
			{
				Result = (FContent != null) ? FContent.Length : 0;
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				Result = FContentSize;
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstVirtual)
			{
				Result = FContentSize;
			}
			else
				Result = 0;
			return Result;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref (FContent));
			FContentStream = null;
			base.Destroy();
		}

		public void Init(byte[] Value)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstBuffer;
			FContent = SBUtils.__Global.CloneArray(Value);
			FSkipVirtualData = false;
		}

		/// <summary>
		/// A Size of 0 means the rest of the stream: a 1000-byte stream with Offset 100 gives a
		/// size of 900.
		/// </summary>
		public void Init(System.IO.Stream Stream, Int64 Offset, Int64 Size)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstStream;
			FContentStream = Stream;
			FContentOffset = Offset;
			if (Size == 0)
			{
				Size = Stream.Length - Offset;
			}

			FContentSize = Size;
			FSkipVirtualData = false;
		}

		/// <summary>
		/// With a known size, the region runs from the stream's current position to its end.
		/// </summary>
		public void Init(System.IO.Stream Stream, Boolean UnknownSize)
		{
			FSourceType = TSBASN1DataSourceType.dstStream;
			FContentStream = Stream;
			FUnknownSize = UnknownSize;
			FSkipVirtualData = false;
			if (!UnknownSize)
			{
				FContentOffset = Stream.Position;
				FContentSize = Stream.Length - FContentOffset;
			}
			else
			{
				FContentOffset = 0;
				FContentSize = 0;
			}
		}

		/// <summary>
		/// Keeps Size bytes of Buffer starting at StartIndex, as a buffer-type source.
		/// </summary>
		public void Init(byte[] Buffer, Int32 StartIndex, Int32 Size)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstBuffer;
			SBUtils.__Global.SetLength(ref FContent, Size);
			SBUtils.__Global.SBMove(Buffer, StartIndex, FContent, 0, (FContent != null) ? FContent.Length : 0);
			FSkipVirtualData = false;
		}

		/// <summary>
		/// Stores only the size; the bytes themselves are asked of the OnVirtualDataNeeded handler
		/// on every Read.
		/// </summary>
		public void InitVirtual(Int64 Size)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstVirtual;
			FSkipVirtualData = false;
			FContentSize = Size;
		}

		/// <summary>
		/// Copies up to Size bytes, from position Offset of the content, into Buffer at StartIndex,
		/// and returns how many were delivered. For a buffer source the count is the smaller of the
		/// bytes left and Size: a 10-byte buffer read at Offset 4 with Size 100 gives 6.
		/// </summary>
		public Int32 Read(byte[] Buffer, Int32 StartIndex, Int32 Size, Int64 Offset)
		{
			Int32 Result;
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
			{
				Result = (Int32)SBUtils.__Global.Min(((FContent != null) ? FContent.Length : 0) - Offset, Size);
				SBUtils.__Global.SBMove(FContent, (Int32)(Offset), Buffer, StartIndex, Result);
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				if (!FUnknownSize)
				{
					Result = (Int32)SBUtils.__Global.Min(FContentSize - Offset, Size);
					// Seeking on every call lets callers read any offset in any order, within the
					// region that starts at FContentOffset.
					FContentStream.Position = FContentOffset + Offset;
					Result = FContentStream.Read(Buffer, StartIndex, Result);
				}
				else
				{
					// Offset is not used here; the read just continues from the stream's current
					// position.
					Result = Size;
					Result = FContentStream.Read(Buffer, StartIndex, Result);
				}
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstVirtual)
			{
				// With no handler, or with skipping turned on, a virtual source yields 0 bytes,
				// which callers treat as the end of the content.
				if (!FSkipVirtualData && FOnVirtualDataNeeded != null)
				{
					Result = 0;
					if (FOnVirtualDataNeeded != null)
						FOnVirtualDataNeeded(this, Offset, Buffer, StartIndex, Size, ref Result);
				}
				else
				{
					Result = 0;
				}
			}
			else
			{
				Result = 0;
			}
			return Result;
		}

		/// <summary>
		/// Copies the settings into Dest according to the source type. A stream source ends up with
		/// Dest using the same stream object, so reads through either source move one shared
		/// Position. Event handlers are not carried over.
		/// </summary>
		public void Clone(TElASN1DataSource Dest)
		{
			Dest.FSourceType = FSourceType;
			Dest.FUnknownSize = FUnknownSize;
			Dest.FSkipVirtualData = FSkipVirtualData;
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
			{
				Dest.FContent = SBUtils.__Global.CloneArray(FContent);
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstVirtual)
			{
				Dest.FContentSize = FContentSize;
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				Dest.FContentStream = FContentStream;
				Dest.FContentOffset = FContentOffset;
				Dest.FContentSize = FContentSize;
			}
		}

		/// <summary>
		/// Dest becomes a virtual source that takes only the size of this one, so the bytes must
		/// then come from Dest's own handler.
		/// </summary>
		public void CloneVirtual(TElASN1DataSource Dest)
		{
			Dest.FSourceType = TSBASN1DataSourceType.dstVirtual;
			Dest.FUnknownSize = FUnknownSize;
			Dest.FSkipVirtualData = FSkipVirtualData;
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
			{
				Dest.FContentSize = (FContent != null) ? FContent.Length : 0;
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				Dest.FContentSize = FContentSize;
			}
		}

		public byte[] ToBuffer()
		{
			Int32 i, n;
			byte[] b = null;
			byte[] Result = default(byte[]);
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
			{
				Result = SBUtils.__Global.CloneArray(FContent);
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				// Reads the whole region in a single Read call, then trims the array to the count
				// that call returned.
				if (!FUnknownSize)
				{
					SBUtils.__Global.SetLength(ref Result, (Int32)FContentSize);
					FContentStream.Position = FContentOffset;
					n = FContentStream.Read(Result, 0, (Result != null) ? Result.Length : 0);
					SBUtils.__Global.SetLength(ref Result, n);
				}
				else
				{
					SBUtils.__Global.SetLength(ref Result, 0);
					SBUtils.__Global.SetLength(ref b, 32 * 1024);
					try
					{

						// Appends 32 KB chunks until the stream's Read returns 0, growing the
						// result by each chunk's length.
						do
						{
							i = (Result != null) ? Result.Length : 0;
							n = FContentStream.Read(b, 0, 32 * 1024);
							if (n > 0)
							{
								SBUtils.__Global.SetLength(ref Result, i + n);
								SBUtils.__Global.SBMove(b, 0, Result, i, n);
							}
						} while (!(n == 0));
					}
					finally
					{
						SBUtils.__Global.ReleaseArray(ref (b));
					}
				}
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstVirtual)
			{
				if (FSkipVirtualData || FOnVirtualDataNeeded == null)
				{
					Result = SBUtils.__Global.CloneArray(SBUtils.__Global.EmptyArray());
				}
				else
				{
					// The handler gets the whole array in one call, at offset 0. The count it
					// reports in i is not used; the result stays FContentSize bytes long.
					SBUtils.__Global.SetLength(ref Result, (Int32)FContentSize);
					i = 0;
					if (FOnVirtualDataNeeded != null)
						FOnVirtualDataNeeded(this, 0, Result, 0, (Result != null) ? Result.Length : 0, ref i);
					SBUtils.__Global.SetLength(ref Result, (Int32)FContentSize);
				}
			}
			else
			{
				Result = SBUtils.__Global.CloneArray(SBUtils.__Global.EmptyArray());
			}

			return Result;
		}

		public Int64 Size
		{
			get
			{
				Int64 Result = GetSize();
				return Result;
			}
		}

		public Boolean UnknownSize
		{
			get
			{
				return FUnknownSize;
			}
		}

		public Boolean SkipVirtualData
		{
			get
			{
				return FSkipVirtualData;
			}
			set
			{
				FSkipVirtualData = value;
			}
		}

		public TSBASN1DataSourceType SourceType
		{
			get
			{
				return FSourceType;
			}
		}

		public event TSBASN1VirtualDataNeededEvent OnVirtualDataNeeded
		{
			add
			{
				FOnVirtualDataNeeded = System.Delegate.Combine(FOnVirtualDataNeeded, value) as TSBASN1VirtualDataNeededEvent;
			}
			remove
			{
				FOnVirtualDataNeeded = System.Delegate.Remove(FOnVirtualDataNeeded, value) as TSBASN1VirtualDataNeededEvent;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElASN1SimpleTag : TElASN1CustomTag
	{
		/// <summary>
		/// Owned by the tag: it is created in the constructor and freed in Destroy.
		/// </summary>
		protected internal TElASN1DataSource FDataSource;
		/// <summary>
		/// A value of 0 or less means the content is written as one piece. A positive value splits
		/// it into chunks of that many bytes, each with its own header.
		/// </summary>
		protected internal Int32 FFragmentSize;

		/// <summary>
		/// Writes the tag byte, the 0x80 indefinite-length byte, the content and two zero
		/// end-of-contents bytes. If Size is too small, it sets Size to the bytes needed and
		/// returns false. On success, Size becomes the count written.
		/// </summary>
		protected internal Boolean SaveToBufferUndefSize(ref byte[] Buffer, Int32 StartIndex, ref Int32 Size)
		{
			Int32 L;
			byte[] B = null;
			Int32 N;
			Boolean Result;
			TElASN1SimpleTag This;
			This = this;
			if (UnknownSize())
			{

				B = This.GetContent();
				L = (B != null) ? B.Length : 0;
			}
			else
			{
				L = (Int32)(FDataSource.Size);
			}

			try
			{
				if (4 + L > Size)
				{
					Size = 4 + L;
					Result = false;
				}
				else
				{
					B = This.GetContent();
					// L can exceed the length of B; the trailer follows the N bytes copied.
					Buffer[StartIndex] = FTagId;
					Buffer[StartIndex + 1] = 128;
					N = (Int32)SBUtils.__Global.Min(L, (B != null) ? B.Length : 0);
					SBUtils.__Global.SBMove(B, 0, Buffer, StartIndex + 2, N);
					Buffer[StartIndex + 2 + N] = 0;
					Buffer[StartIndex + 3 + N] = 0;
					Result = true;
					Size = N + 4;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref (B));
			}
			return Result;
		}

		protected override Boolean GetConstrained()
		{
			Boolean Result = false;
			return Result;
		}

		protected internal void SetContent(byte[] Value)
		{
			FDataSource.Init(Value);
		}

		protected internal byte[] GetContent()
		{
			byte[] Result = FDataSource.ToBuffer();
			return Result;
		}

		protected internal override Boolean UnknownSize()
		{
			Boolean Result = FDataSource.UnknownSize;
			return Result;
		}

		/// <summary>
		/// For a definite length, the result is one tag byte, the length bytes and the content. For
		/// S = 100 the short form gives 1 + 1 + 100 = 102. For S = 200 the loop shifts once, giving
		/// Result = 2, then 2 + 1 + 200 = 203. The four extra bytes in the indefinite case are the
		/// tag, 0x80 and the two zero end markers.
		/// </summary>
		protected internal override Int64 GetEncodedLen()
		{
			Int64 L, Result;
			Int64 S = FDataSource.Size;
			if (!FWriteHeader)
			{
				Result = S;
			}
			else
				if (FUndefSize)
			{
				Result = S + 4;
			}
			else
			{
				L = S;
				if (L <= 127)
				{
					Result = 1;
				}
				else
				{
					Result = 1;
					while (true)
					{
						if (!(L > 0))
							break;
						L = L >> 8;
						Result += 1;
					}

				}

				Result += 1 + S;
			}

			return Result;
		}

		public TElASN1SimpleTag() : base()
		{
			FFragmentSize = 0;
			FDataSource = new TElASN1DataSource();
		}

		public override void Destroy()
		{
			object TempObj;
			TempObj = FDataSource;
			// FreeAndNil takes an object by ref, so the field goes through TempObj and is written
			// back, now null.
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FDataSource = (TElASN1DataSource)(TempObj);
			base.Destroy();
		}

		public static TElASN1SimpleTag CreateInstance()
		{
			TElASN1SimpleTag Result = new TElASN1SimpleTag();
			return Result;
		}

		public override Boolean LoadFromBuffer(byte[] Buffer)
		{
			Boolean Result = false;
			return Result;
		}

		public override Boolean LoadFromStream(System.IO.Stream Stream, Int64 Count = 0)
		{
			Boolean Result = false;
			return Result;
		}

		public override void SaveToStream(System.IO.Stream Stream)
		{
			Int64 F, L, N;
			byte[] H = null;
			byte[] D = null;
			TElASN1SimpleTag This;
			This = this;
			try
			{
				// This path is taken when the content has to be streamed without knowing its
				// length up front, or when it must be split into fragments.
				if (UnknownSize() || This.FragmentSize > 0)
				{
					F = Stream.Position;
					L = 0;
					// Without fragments, the header is tag plus 0x84 (long form, four length
					// bytes), followed by four placeholder bytes. These are overwritten once the
					// total is known, so the stream must support seeking.
					if (FFragmentSize <= 0)
					{
						SBUtils.__Global.SetLength(ref D, 32 * 1024);
						SBUtils.__Global.SetLength(ref H, 6);
						H[0] = This.TagId;
						H[1] = 132;
						Stream.Write(H, 0, (H != null) ? H.Length : 0);
					}
					else
					{
						SBUtils.__Global.SetLength(ref D, FFragmentSize);
						// A constructed tag (bit 0x20) is wrapped in an indefinite-length outer
						// header. The fragments follow it, and the 00 00 written after the loop
						// closes it.
						if ((FTagId & 32) != 0)
						{
							SBUtils.__Global.SetLength(ref H, 2);
							H[0] = FTagId;
							H[1] = 128;
							Stream.Write(H, 0, (H != null) ? H.Length : 0);
						}
					}

					if (FOnContentWriteBegin != null)
					{
						FOnContentWriteBegin(this);
					}

					// Reads by running offset L until the source returns 0 bytes. For example,
					// 2500 bytes with FragmentSize 1000 give chunks of 1000, 1000 and 500.
					do
					{
						N = FDataSource.Read(D, 0, (D != null) ? D.Length : 0, L);
						L += N;
						if (N > 0)
						{
							if (FFragmentSize > 0)
							{
								if ((FTagId & 32) != 0)
								{
									// Each fragment is written as a primitive with the same tag
									// number, so the constructed bit is cleared just for
									// ComposeHeader and then set again.
									FTagId = (byte)((int)(FTagId) & ~ (int)(32));
									H = This.ComposeHeader(N);
									FTagId |= 32;
								}
								else
								{
									H = This.ComposeHeader(N);
								}

								Stream.Write(H, 0, (H != null) ? H.Length : 0);
							}
							Stream.Write(D, 0, (Int32)(N));
						}
					} while (!(N == 0));
					if (FOnContentWriteEnd != null)
					{
						FOnContentWriteEnd(this);
					}

					if (FFragmentSize <= 0)
					{
						Stream.Seek(F, System.IO.SeekOrigin.Begin);
						// Goes back to the header at F and writes L into the four placeholder
						// bytes after the tag and 0x84, then moves to the end of the content (F +
						// 6 + L) so later writes follow it.
						SBUtils.__Global.GetBytes32((UInt32)(L), ref H, 2);
						Stream.Write(H, 0, (H != null) ? H.Length : 0);
						Stream.Seek(F + 6 + L, System.IO.SeekOrigin.Begin);
					}
					else
						if ((FTagId & 32) != 0)
					{
						SBUtils.__Global.SetLength(ref H, 2);
						H[0] = 0;
						H[1] = 0;
						Stream.Write(H, 0, (H != null) ? H.Length : 0);
					}
				}
				else
				{
					// Known-size path: the header uses the source's stored size, and the content
					// is copied in chunks of at most 32 KB.
					L = FDataSource.Size;
					if (FWriteHeader)
					{
						if (FUndefSize)
						{
							SBUtils.__Global.SetLength(ref H, 2);
							H[0] = This.TagId;
							H[1] = 128;
						}
						else
						{
							H = This.ComposeHeader(L);
						}

						Stream.Write(H, 0, (H != null) ? H.Length : 0);
					}

					if (FOnContentWriteBegin != null)
					{
						FOnContentWriteBegin(this);
					}

					// A virtual source with skipping on gets its header written, but no content
					// bytes, even though the header length counts them.
					if (!(FDataSource.SourceType == TSBASN1DataSourceType.dstVirtual && (FDataSource.SkipVirtualData)))
					{
						F = 0;
						SBUtils.__Global.SetLength(ref D, 32 * 1024);
						while (true)
						{
							if (!(F < L))
								break;
							N = FDataSource.Read(D, 0, (Int32)(SBUtils.__Global.Min(32 * 1024, L - F)), F);
							// Stops early if the source has no more bytes, so fewer than L bytes
							// may follow the header.
							if (N <= 0)
								break;
							Stream.Write(D, 0, (Int32)(N));
							F += N;
						}

					}

					if (FOnContentWriteEnd != null)
					{
						FOnContentWriteEnd(this);
					}

					if (FWriteHeader && FUndefSize)
					{
						SBUtils.__Global.SetLength(ref H, 2);
						H[0] = 0;
						H[1] = 0;
						Stream.Write(H, 0, 2);
					}

				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref (H));
				SBUtils.__Global.ReleaseArray(ref (D));
			}
		}

		/// <summary>
		/// Reading builds a new array through ToBuffer each time. Setting it turns the source into
		/// a buffer source.
		/// </summary>
		public byte[] Content
		{
			get
			{
				byte[] Result = GetContent();
				return Result;
			}
			set
			{
				SetContent(value);
			}
		}

		public TElASN1DataSource DataSource
		{
			get
			{
				return FDataSource;
			}
		}

		public Int32 FragmentSize
		{
			get
			{
				return FFragmentSize;
			}
			set
			{
				FFragmentSize = value;
			}
		}

		/// <summary>
		/// Raised just before the content bytes are written, after any header; the End event
		/// follows the last content byte and comes before any end-of-contents or length patch.
		/// </summary>
		protected internal SBUtils.TNotifyEvent FOnContentWriteBegin;
		public event SBUtils.TNotifyEvent OnContentWriteBegin
		{
			add
			{
				FOnContentWriteBegin = System.Delegate.Combine(FOnContentWriteBegin, value) as SBUtils.TNotifyEvent;
			}
			remove
			{
				FOnContentWriteBegin = System.Delegate.Remove(FOnContentWriteBegin, value) as SBUtils.TNotifyEvent;
			}
		}

		protected internal SBUtils.TNotifyEvent FOnContentWriteEnd;
		public event SBUtils.TNotifyEvent OnContentWriteEnd
		{
			add
			{
				FOnContentWriteEnd = System.Delegate.Combine(FOnContentWriteEnd, value) as SBUtils.TNotifyEvent;
			}
			remove
			{
				FOnContentWriteEnd = System.Delegate.Remove(FOnContentWriteEnd, value) as SBUtils.TNotifyEvent;
			}
		}
	}
}
