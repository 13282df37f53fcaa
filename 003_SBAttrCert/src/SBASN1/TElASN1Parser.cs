using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBASN1
{
	/// <summary>
	/// Asks for up to Size bytes, to be placed in Buffer from index 0; the handler sets Size to the
	/// count it delivered, and 0 means the data has run out.
	/// </summary>
	public delegate void TSBASN1ReadEvent(object Sender, byte[] Buffer, ref int Size);

	/// <summary>
	/// Asks to pass over Count bytes; the handler sets Count to how many it really passed over.
	/// </summary>
	public delegate void TSBASN1SkipEvent(object Sender, ref long Count);

	/// <summary>
	/// Raised once a tag's identifier and length are read. TagLen is the content length (0 when
	/// UndefLen is set) and HeaderLen the count of identifier and length bytes.
	/// </summary>
	public delegate void TSBASN1TagHeaderEvent(object Sender, byte TagID, long TagLen, int HeaderLen, bool UndefLen);

	/// <summary>
	/// Raised for a tag. TagType is the class (asn1tUniversal .. asn1tPrivate), or asn1tEOC when a
	/// constructed tag has ended. TagID is the identifier byte as encoded. Size is the content
	/// length, -1 for a constructed tag of indefinite length. Data holds a primitive tag's content;
	/// it is null for constructed tags, end events, and primitive content longer than
	/// MaxSimpleTagLength, which is skipped instead of read.
	/// </summary>
	public delegate void TSBASN1TagEvent(object Sender, byte TagType, bool TagConstrained, byte TagID, long Size, byte[] Data);

	/// <summary>
	/// Streaming BER/DER parser. Parse pulls the data through OnRead, never asking for more than the
	/// next header or content needs, so the reader's position always tells how far the parse got.
	/// For each tag it raises OnTagHeader, then OnTag: a constructed tag when its header is read, a
	/// primitive one when its content is read. With RaiseOnEOC set, OnTag is raised again with
	/// asn1tEOC when a constructed tag ends. Parse returns when the data runs out between top-level
	/// tags or MaxDataLength bytes are used; malformed data throws EElASN1Error.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElASN1Parser : TSBDisposableBase
	{
		private TSBASN1ReadEvent FOnRead;
		private TSBASN1SkipEvent FOnSkip;
		private TSBASN1TagHeaderEvent FOnTagHeader;
		private TSBASN1TagEvent FOnTag;
		private bool FRaiseOnEOC;
		private int FMaxSimpleTagLength;
		private long FMaxDataLength;
		private long FPosition;

		public TElASN1Parser() : base()
		{
			FRaiseOnEOC = false;
			FMaxSimpleTagLength = 0;
			FMaxDataLength = 0;
			FPosition = 0;
		}

		/// <summary>
		/// Fills Buffer from index 0 with up to Count bytes, asking the reader again while it
		/// delivers; returns the count read, which is short only at the end of the data.
		/// </summary>
		private int ReadData(byte[] Buffer, int Count)
		{
			int Result = 0;
			byte[] Chunk = null;
			try
			{
				while (Result < Count)
				{
					int Size = Count - Result;
					if (Result == 0)
					{
						if (FOnRead != null)
							FOnRead(this, Buffer, ref Size);
						else
							Size = 0;
					}
					else
					{
						if ((Chunk == null) || (Chunk.Length < Size))
							SBUtils.__Global.SetLength(ref Chunk, Size);
						if (FOnRead != null)
							FOnRead(this, Chunk, ref Size);
						else
							Size = 0;
						if (Size > 0)
							SBUtils.__Global.SBMove(Chunk, 0, Buffer, Result, Size);
					}
					if (Size <= 0)
						break;
					Result += Size;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Chunk);
			}
			FPosition += Result;
			return Result;
		}

		private void ReadExactly(byte[] Buffer, int Count)
		{
			if (ReadData(Buffer, Count) < Count)
				throw new EElASN1Error(__Global.ERROR_ASN1_UNEXPECTED_STREAM_END, "Unexpected end of ASN.1 data");
		}

		/// <summary>
		/// Passes over Count bytes through OnSkip, or by reading them when no skip handler is set.
		/// </summary>
		private void SkipData(long Count)
		{
			long Done;
			if (FOnSkip != null)
			{
				Done = Count;
				FOnSkip(this, ref Done);
				FPosition += Done;
			}
			else
			{
				byte[] Buf = null;
				SBUtils.__Global.SetLength(ref Buf, (int)SBUtils.__Global.Min(Count, 32 * 1024));
				Done = 0;
				while (Done < Count)
				{
					int N = ReadData(Buf, (int)SBUtils.__Global.Min(Count - Done, Buf.Length));
					if (N == 0)
						break;
					Done += N;
				}
				SBUtils.__Global.ReleaseArray(ref Buf);
			}
			if (Done < Count)
				throw new EElASN1Error(__Global.ERROR_ASN1_UNEXPECTED_STREAM_END, "Unexpected end of ASN.1 data");
		}

		private void DoEOC()
		{
			if (FRaiseOnEOC && (FOnTag != null))
				FOnTag(this, (byte)__Global.asn1tEOC, true, 0, 0, null);
		}

		public void Parse()
		{
			// Each open constructed tag keeps the position where its content ends, or -1 when it
			// has the indefinite length and ends at a 00 00 marker.
			List<long> Ends = new List<long>();
			byte[] Head = null;
			SBUtils.__Global.SetLength(ref Head, 8);
			FPosition = 0;
			try
			{
				while (true)
				{
					// Definite-length tags whose content is used up are closed first, innermost
					// first.
					while ((Ends.Count > 0) && (Ends[Ends.Count - 1] >= 0) && (FPosition >= Ends[Ends.Count - 1]))
					{
						if (FPosition > Ends[Ends.Count - 1])
							throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_STRUCTURE, "Invalid ASN.1 structure");
						Ends.RemoveAt(Ends.Count - 1);
						DoEOC();
					}
					// An indefinite-length tag must end before the definite one around it does.
					for (int I = Ends.Count - 1; I >= 0; I--)
					{
						if (Ends[I] >= 0)
						{
							if (FPosition >= Ends[I])
								throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_STRUCTURE, "Invalid ASN.1 structure");
							break;
						}
					}
					if ((Ends.Count == 0) && (FMaxDataLength > 0) && (FPosition >= FMaxDataLength))
						break;

					if (ReadData(Head, 1) == 0)
					{
						if (Ends.Count == 0)
							break;
						throw new EElASN1Error(__Global.ERROR_ASN1_UNEXPECTED_STREAM_END, "Unexpected end of ASN.1 data");
					}
					byte TagID = Head[0];
					if (TagID == 0)
					{
						// An end-of-contents marker closes the innermost indefinite-length tag.
						ReadExactly(Head, 1);
						if ((Head[0] != 0) || (Ends.Count == 0) || (Ends[Ends.Count - 1] >= 0))
							throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_STRUCTURE, "Invalid ASN.1 structure");
						Ends.RemoveAt(Ends.Count - 1);
						DoEOC();
						continue;
					}
					// Tag numbers from 31 up (the multi-byte identifier form) do not fit the
					// one-byte TagID the tree keeps.
					if ((TagID & 0x1F) == 0x1F)
						throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_STRUCTURE, "Invalid ASN.1 structure");
					bool Constrained = (TagID & 0x20) != 0;

					ReadExactly(Head, 1);
					int HeaderLen = 2;
					bool UndefLen = false;
					long Len = 0;
					if (Head[0] == 0x80)
					{
						// The indefinite length is only allowed for constructed tags.
						if (!Constrained)
							throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Invalid ASN.1 length value");
						UndefLen = true;
					}
					else if (Head[0] > 0x80)
					{
						int Count = Head[0] & 0x7F;
						if (Count > 8)
							throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Invalid ASN.1 length value");
						ReadExactly(Head, Count);
						for (int I = 0; I < Count; I++)
						{
							if ((Len >> 55) != 0)
								throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Invalid ASN.1 length value");
							Len = (Len << 8) | Head[I];
						}
						HeaderLen += Count;
					}
					else
					{
						Len = Head[0];
					}

					// A length may not run past the enclosing tag or the data allowed.
					if (!UndefLen)
					{
						for (int I = Ends.Count - 1; I >= 0; I--)
						{
							if (Ends[I] >= 0)
							{
								if (Len > Ends[I] - FPosition)
									throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Invalid ASN.1 length value");
								break;
							}
						}
						if ((FMaxDataLength > 0) && (Len > FMaxDataLength - FPosition))
							throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Invalid ASN.1 length value");
					}

					if (FOnTagHeader != null)
						FOnTagHeader(this, TagID, Len, HeaderLen, UndefLen);

					byte TagType = (byte)(TagID >> 6);
					if (Constrained)
					{
						if (Ends.Count >= __Global.SB_MAX_ASN1_DEPTH)
							throw new EElASN1Error(__Global.ERROR_ASN1_TAG_DEPTH_OVER_LIMIT, __Global.SMaxDepthExceeded);
						if (FOnTag != null)
							FOnTag(this, TagType, true, TagID, UndefLen ? -1 : Len, null);
						Ends.Add(UndefLen ? -1 : FPosition + Len);
					}
					else if ((FMaxSimpleTagLength > 0) && (Len > FMaxSimpleTagLength))
					{
						SkipData(Len);
						if (FOnTag != null)
							FOnTag(this, TagType, false, TagID, Len, null);
					}
					else
					{
						if (Len > int.MaxValue)
							throw new EElASN1Error(__Global.ERROR_ASN1_INVALID_LENGTH_VALUE, "Invalid ASN.1 length value");
						byte[] Data = null;
						SBUtils.__Global.SetLength(ref Data, (int)Len);
						ReadExactly(Data, (int)Len);
						if (FOnTag != null)
							FOnTag(this, TagType, false, TagID, Len, Data);
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Head);
			}
		}

		/// <summary>
		/// When set, OnTag is raised with asn1tEOC at the end of every constructed tag.
		/// </summary>
		public bool RaiseOnEOC
		{
			get { return FRaiseOnEOC; }
			set { FRaiseOnEOC = value; }
		}

		/// <summary>
		/// Primitive content longer than this is skipped instead of read; 0 reads all content.
		/// </summary>
		public int MaxSimpleTagLength
		{
			get { return FMaxSimpleTagLength; }
			set { FMaxSimpleTagLength = value; }
		}

		/// <summary>
		/// Bytes the parse may use; no length may point past it. 0 sets no limit.
		/// </summary>
		public long MaxDataLength
		{
			get { return FMaxDataLength; }
			set { FMaxDataLength = value; }
		}

		public event TSBASN1ReadEvent OnRead
		{
			add { FOnRead = System.Delegate.Combine(FOnRead, value) as TSBASN1ReadEvent; }
			remove { FOnRead = System.Delegate.Remove(FOnRead, value) as TSBASN1ReadEvent; }
		}

		public event TSBASN1SkipEvent OnSkip
		{
			add { FOnSkip = System.Delegate.Combine(FOnSkip, value) as TSBASN1SkipEvent; }
			remove { FOnSkip = System.Delegate.Remove(FOnSkip, value) as TSBASN1SkipEvent; }
		}

		public event TSBASN1TagHeaderEvent OnTagHeader
		{
			add { FOnTagHeader = System.Delegate.Combine(FOnTagHeader, value) as TSBASN1TagHeaderEvent; }
			remove { FOnTagHeader = System.Delegate.Remove(FOnTagHeader, value) as TSBASN1TagHeaderEvent; }
		}

		public event TSBASN1TagEvent OnTag
		{
			add { FOnTag = System.Delegate.Combine(FOnTag, value) as TSBASN1TagEvent; }
			remove { FOnTag = System.Delegate.Remove(FOnTag, value) as TSBASN1TagEvent; }
		}
	}
}
