/*
 * Holds an ASN.1 constructed tag as an ordered list of child tags that it owns, and can load it
 * from a byte buffer or a stream, compute its encoded length and write it back out. Each load
 * creates a parser and wires the parser's read, skip, header and tag events to this object's
 * handlers. The handlers feed the parser bytes from a private copy of the input or from the input
 * stream, and FCurrBufferIndex records the position. The Single loaders set FSingleLoad, so that
 * once FDataProcessed is set and FSizeLeft is used up, reads and skips report zero bytes and
 * parsing stops after one element. Removing, clearing or destroying the tag frees the children it
 * owns.
 */
namespace SBASN1Tree
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public partial class TElASN1ConstrainedTag : TElASN1CustomTag
    {
        /// <summary>
        /// Child tags in encoding order. This object owns them and frees them on removal, clear and
        /// destroy.
        /// </summary>
        protected internal System.Collections.ArrayList FList;
        /// <summary>
        /// Emptied by Clear together with the children, and freed in Destroy.
        /// </summary>
        protected internal System.Collections.ArrayList FStack;
        /// <summary>
        /// Private copy of the input used by the buffer loaders. HandleASN1Read and HandleASN1Skip
        /// serve data from it, and it is released after parsing.
        /// </summary>
        protected internal byte[] FBuffer;
        /// <summary>
        /// Current read position. For buffer loads it is an index into FBuffer; for stream loads it
        /// is an absolute stream position. After LoadFromBufferSingle finishes parsing, it equals
        /// the number of bytes consumed.
        /// </summary>
        protected internal long FCurrBufferIndex;
        /// <summary>
        /// Set only by the Single loaders. Together with FDataProcessed and FSizeLeft, it lets the
        /// read and skip handlers report end of data once one element is complete.
        /// </summary>
        protected internal bool FSingleLoad;
        protected internal bool FDataProcessed;
        /// <summary>
        /// Bytes still allowed in single mode after FDataProcessed is set. Each read or skip
        /// decrements it, and once it is zero or below, reads and skips return 0.
        /// </summary>
        protected internal long FSizeLeft;
        /// <summary>
        /// Header length reported by the most recent OnTagHeader event.
        /// </summary>
        protected internal int FLastHeaderLen;
        protected internal System.IO.Stream FInputStream;
        /// <summary>
        /// Exclusive upper bound on the stream position for stream loads: either the stream length,
        /// or the start position plus Count.
        /// </summary>
        protected internal long FMaxStreamPos;
        /// <summary>
        /// Passed to the parser as MaxSimpleTagLength on every load.
        /// </summary>
        protected internal int FMaxSimpleTagLength;
        /// <summary>
        /// Set to saStoreStream by the constructor. In the shown code it is only stored and exposed
        /// through StreamAccess.
        /// </summary>
        protected internal TSBASN1StreamAccess FStreamAccess;

        /// <summary>
        /// Removes each child from the list before freeing it, so the list never holds a tag that
        /// has already been freed.
        /// </summary>
        protected internal void ClearList()
        {
            while (FList.Count > 0)
            {
                TElASN1CustomTag tag = FList[0] as TElASN1CustomTag;
                FList.RemoveAt(0);
                object obj = tag;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
        }

        protected internal int GetCount()
        {
            return FList.Count;
        }

        /// <summary>
        /// Writes the tag in indefinite-length form: the tag byte, a length byte of 128 (0x80), the
        /// children, then two zero end-of-contents bytes. A first pass sums the Size each child
        /// reports when SaveToBuffer is called with a null buffer and Size 0. If that total plus 4
        /// does not fit, Size is set to the required count and the method returns false. For
        /// example, two children of 3 and 5 bytes need 8 + 4 = 12 bytes.
        /// </summary>
        protected internal bool SaveToBufferUndefSize(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            byte[] dummy = null;
            try
            {
                int contentSize = 0;
                int partSize;
                for (int i = 0; i < FList.Count; i++)
                {
                    partSize = 0;
                    (FList[i] as TElASN1CustomTag).SaveToBuffer(ref dummy, 0, ref partSize);
                    contentSize += partSize;
                }
                if (contentSize + 4 > Size)
                {
                    Size = contentSize + 4;
                    return false;
                }
                Size = contentSize + 4;
                Buffer[StartIndex] = FTagId;
                Buffer[StartIndex + 1] = 128;
                int offset = 2;
                for (int i = 0; i < FList.Count; i++)
                {
                    // Each child is given the room left after what has already been written, and
                    // offset then advances by the amount the child actually used.
                    partSize = Size - offset;
                    (FList[i] as TElASN1CustomTag).SaveToBuffer(ref Buffer, StartIndex + offset, ref partSize);
                    offset += partSize;
                }
                // End-of-contents octets that close the indefinite length. Size is then reset to
                // the number of bytes actually written: offset plus these two bytes.
                Buffer[StartIndex + offset] = 0;
                Buffer[StartIndex + offset + 1] = 0;
                Size = offset + 2;
                return true;
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref dummy);
            }
        }

        protected override bool GetConstrained()
        {
            return true;
        }

        /// <summary>
        /// Reads one byte at an absolute offset and restores the previous stream position in the
        /// finally block, even if the read fails, so parsing is not disturbed. Throws error 517
        /// when the offset is at or past the end of the stream.
        /// </summary>
        protected internal byte GetByteFromStream(System.IO.Stream Stream, long Offset)
        {
            byte[] data = null;
            byte result = 0;
            long oldPosition = Stream.Position;
            try
            {
                Stream.Position = Offset;
                SBUtils.__Global.SetLength(ref data, 1);
                if (Stream.Read(data, 0, 1) == 0)
                    throw new SBASN1.EElASN1Error(517, "End of stream reached");
                result = data[0];
            }
            finally
            {
                Stream.Position = oldPosition;
                SBUtils.__Global.ReleaseArray(ref data);
            }
            return result;
        }

        /// <summary>
        /// Returns true if any child reports an unknown size; this applies recursively through
        /// nested constrained tags. An empty tag returns false.
        /// </summary>
        protected internal override bool UnknownSize()
        {
            for (int i = 0; i < Count; i++)
            {
                if (GetField(i).UnknownSize())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Parser read callback for buffer loads. It copies up to Size bytes from FBuffer at
        /// FCurrBufferIndex into Buffer and sets Size to the number of bytes copied. In single
        /// mode, once FDataProcessed is set and FSizeLeft is used up, it reports 0 bytes so the
        /// parser sees end of data.
        /// </summary>
        protected internal void HandleASN1Read(object Sender, byte[] Buffer, ref int Size)
        {
            if (FSingleLoad && FDataProcessed && FSizeLeft <= 0L)
            {
                Size = 0;
                return;
            }
            int bufferLength = FBuffer == null ? 0 : FBuffer.Length;
            // Clamps the request to the bytes remaining. For example, with an FBuffer of length
            // 10, an index of 7 and a request of 8, Size becomes 3; an exhausted buffer gives 0.
            if (Size >= bufferLength - FCurrBufferIndex)
                Size = (int)(bufferLength - FCurrBufferIndex);
            SBUtils.__Global.SBMove(FBuffer, (int)FCurrBufferIndex, Buffer, 0, Size);
            FCurrBufferIndex += Size;
            if (FSingleLoad && FDataProcessed && FSizeLeft > 0L)
                FSizeLeft -= Size;
        }

        /// <summary>
        /// Stream counterpart of HandleASN1Read. It seeks to FCurrBufferIndex before every read
        /// instead of relying on the stream's current position, caps the request at FMaxStreamPos,
        /// and advances by what Read actually returned, which can be less than requested.
        /// </summary>
        protected internal void HandleASN1ReadStream(object Sender, byte[] Buffer, ref int Size)
        {
            if (FSingleLoad && FDataProcessed && FSizeLeft <= 0L)
            {
                Size = 0;
                return;
            }
            FInputStream.Position = FCurrBufferIndex;
            Size = (int)SBUtils.__Global.Min(FMaxStreamPos - FCurrBufferIndex, (long)Size);
            Size = FInputStream.Read(Buffer, 0, Size);
            FCurrBufferIndex += Size;
            if (FSingleLoad && FDataProcessed && FSizeLeft > 0L)
                FSizeLeft -= Size;
        }

        protected internal void HandleASN1TagHeader(object Sender, byte TagID, long TagLen, int HeaderLen, bool UndefLen)
        {
            FLastHeaderLen = HeaderLen;
        }

        /// <summary>
        /// Skip callback for buffer loads. It clamps Count to the bytes left in FBuffer, advances
        /// the index, and reports the clamped count back to the parser. In single mode it
        /// decrements FSizeLeft in the same way as the read handler.
        /// </summary>
        protected internal void HandleASN1Skip(object Sender, ref long Count)
        {
            if (FSingleLoad && FDataProcessed && FSizeLeft <= 0L)
            {
                Count = 0L;
                return;
            }
            int bufferLength = FBuffer == null ? 0 : FBuffer.Length;
            Count = SBUtils.__Global.Min(bufferLength - FCurrBufferIndex, Count);
            FCurrBufferIndex += Count;
            if (FSingleLoad && FDataProcessed && FSizeLeft > 0L)
                FSizeLeft -= Count;
        }

        /// <summary>
        /// Stream skip. It moves past the data by setting Position rather than reading, with Count
        /// clamped so the position does not go past FMaxStreamPos.
        /// </summary>
        protected internal void HandleASN1SkipStream(object Sender, ref long Count)
        {
            if (FSingleLoad && FDataProcessed && FSizeLeft <= 0L)
            {
                Count = 0L;
                return;
            }
            Count = SBUtils.__Global.Min(FMaxStreamPos - FCurrBufferIndex, Count);
            FInputStream.Position = FCurrBufferIndex + Count;
            FCurrBufferIndex += Count;
            if (FSingleLoad && FDataProcessed && FSizeLeft > 0L)
                FSizeLeft -= Count;
        }

        /// <summary>
        /// Returns the sum of the children's encoded lengths, plus the header when FWriteHeader is
        /// set. The indefinite form adds 4 bytes (tag, 0x80 and two end bytes); otherwise the
        /// header is one tag byte plus the length field.
        /// </summary>
        protected internal override long GetEncodedLen()
        {
            long contentLen = 0L;
            for (int i = 0; i < FList.Count; i++)
                contentLen += (FList[i] as TElASN1CustomTag).GetEncodedLen();

            if (!FWriteHeader)
                return contentLen;
            if (FUndefSize)
                return contentLen + 4L;

            // Lengths up to 127 take one length byte. Above that, the field is one count byte plus
            // one byte per significant byte of the length. For example, 300 needs two bytes (0x01
            // 0x2C), so lengthLen is 3 and the total is 300 + 3 + 1 = 304.
            long lengthLen = 1L;
            if (contentLen > 127L)
            {
                long rest = contentLen;
                while (rest > 0L)
                {
                    rest >>= 8;
                    lengthLen++;
                }
            }
            return contentLen + lengthLen + 1L;
        }

        public TElASN1ConstrainedTag()
        {
            FList = new System.Collections.ArrayList();
            FStack = new System.Collections.ArrayList();
            FStreamAccess = TSBASN1StreamAccess.saStoreStream;
        }

        /// <summary>
        /// Frees every child, then the list and the stack, releases the buffer, and drops the
        /// stream reference without closing the stream, before running the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            object obj;
            for (int i = 0; i < FList.Count; i++)
            {
                obj = FList[i] as TElASN1CustomTag;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
            // FreeAndNil takes an object reference, so the list is passed through obj and the
            // nulled result is assigned back to the field.
            obj = FList;
            SBUtils.__Global.FreeAndNil(ref obj);
            FList = (System.Collections.ArrayList)obj;
            obj = FStack;
            SBUtils.__Global.FreeAndNil(ref obj);
            FStack = (System.Collections.ArrayList)obj;
            SBUtils.__Global.ReleaseArray(ref FBuffer);
            FInputStream = null;
            base.Destroy();
        }

        public static TElASN1ConstrainedTag CreateInstance()
        {
            return new TElASN1ConstrainedTag();
        }

        /// <summary>
        /// Parses a whole buffer into children; a null buffer is treated as length 0. Input longer
        /// than G_MaxASN1BufferLength is rejected with error 518 before any state is changed. The
        /// data is copied into FBuffer and served through HandleASN1Read. A parse exception makes
        /// the method return false, unless DefaultExceptionHandler requests that it be rethrown.
        /// </summary>
        public override bool LoadFromBuffer(byte[] Buffer)
        {
            int length = Buffer == null ? 0 : Buffer.Length;
            if (length > __Global.G_MaxASN1BufferLength)
                throw new EElASN1RestrictionViolationError(518, "Max ASN.1 buffer length exceeded");
            FSingleLoad = false;
            FDataProcessed = false;
            SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
            bool result;
            try
            {
                FInputStream = null;
                parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
                parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
                parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
                parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1Skip);
                parser.RaiseOnEOC = true;
                parser.MaxSimpleTagLength = FMaxSimpleTagLength;
                SBUtils.__Global.SetLength(ref FBuffer, length);
                SBUtils.__Global.SBMove(Buffer, 0, FBuffer, 0, length);
                // Restricts the parser to exactly the bytes that were copied.
                parser.MaxDataLength = length;
                FCurrBufferIndex = 0L;
                result = true;
                try
                {
                    parser.Parse();
                }
                catch (System.Exception e)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(e))
                        throw;
                    result = false;
                }
                // Reached only on success or on a handled exception. If the exception is rethrown,
                // FBuffer stays allocated until the next load or Destroy.
                SBUtils.__Global.ReleaseArray(ref FBuffer);
            }
            finally
            {
                object obj = parser;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
            return result;
        }

        /// <summary>
        /// Same as the whole-buffer load, but copies only Count bytes starting at StartIndex; the
        /// length limit is checked against Count.
        /// </summary>
        public override bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
        {
            if (Count > __Global.G_MaxASN1BufferLength)
                throw new EElASN1RestrictionViolationError(518, "Max ASN.1 buffer length exceeded");
            FSingleLoad = false;
            FDataProcessed = false;
            SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
            bool result;
            try
            {
                FInputStream = null;
                parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
                parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
                parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
                parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1Skip);
                parser.RaiseOnEOC = true;
                parser.MaxSimpleTagLength = FMaxSimpleTagLength;
                SBUtils.__Global.SetLength(ref FBuffer, Count);
                SBUtils.__Global.SBMove(Buffer, StartIndex, FBuffer, 0, Count);
                parser.MaxDataLength = Count;
                FCurrBufferIndex = 0L;
                result = true;
                try
                {
                    parser.Parse();
                }
                catch (System.Exception e)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(e))
                        throw;
                    result = false;
                }
                SBUtils.__Global.ReleaseArray(ref FBuffer);
            }
            finally
            {
                object obj = parser;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
            return result;
        }

        /// <summary>
        /// Single-element load. It returns the number of bytes the parser consumed from FBuffer, so
        /// the caller can find where the next element starts. It returns -1 if parsing failed with
        /// an exception that was handled.
        /// </summary>
        public int LoadFromBufferSingle(byte[] Buffer)
        {
            int length = Buffer == null ? 0 : Buffer.Length;
            if (length > __Global.G_MaxASN1BufferLength)
                throw new EElASN1RestrictionViolationError(518, "Max ASN.1 buffer length exceeded");
            FSingleLoad = true;
            FDataProcessed = false;
            FInputStream = null;
            SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
            int result;
            try
            {
                parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
                parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
                parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
                parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1Skip);
                parser.RaiseOnEOC = true;
                parser.MaxSimpleTagLength = FMaxSimpleTagLength;
                SBUtils.__Global.SetLength(ref FBuffer, length);
                SBUtils.__Global.SBMove(Buffer, 0, FBuffer, 0, FBuffer == null ? 0 : FBuffer.Length);
                parser.MaxDataLength = FBuffer == null ? 0 : FBuffer.Length;
                FCurrBufferIndex = 0L;
                try
                {
                    parser.Parse();
                    // FCurrBufferIndex counts every byte handed to the parser or skipped, so it
                    // equals the consumed length.
                    result = (int)FCurrBufferIndex;
                }
                catch (System.Exception e)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(e))
                        throw;
                    result = -1;
                }
                SBUtils.__Global.ReleaseArray(ref FBuffer);
            }
            finally
            {
                object obj = parser;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
            return result;
        }

        /// <summary>
        /// Copies the slice into a temporary array and delegates to the whole-buffer version, so
        /// the returned count is relative to StartIndex.
        /// </summary>
        public int LoadFromBufferSingle(byte[] Buffer, int StartIndex, int Count)
        {
            byte[] data = null;
            if (Count > __Global.G_MaxASN1BufferLength)
                throw new EElASN1RestrictionViolationError(518, "Max ASN.1 buffer length exceeded");
            try
            {
                SBUtils.__Global.SetLength(ref data, Count);
                SBUtils.__Global.SBMove(Buffer, StartIndex, data, 0, Count);
                return LoadFromBufferSingle(data);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref data);
            }
        }

        /// <summary>
        /// Concatenates the contents of the children without their headers, but only when every
        /// child is a simple tag. A constrained child makes the method return false and leaves Size
        /// unchanged. Otherwise Size is set to the total required, and the copy is made only if
        /// that total fits; a Size that is too small returns false with Size holding the required
        /// length.
        /// </summary>
        public bool SaveContentToBuffer(ref byte[] Buffer, ref int Size)
        {
            int totalSize = 0;
            for (int i = 0; i < Count; i++)
            {
                if (GetField(i).IsConstrained)
                    return false;
                byte[] content = ((TElASN1SimpleTag)GetField(i)).Content;
                totalSize += content == null ? 0 : content.Length;
            }
            bool result = false;
            if (totalSize <= Size)
            {
                int offset = 0;
                for (int i = 0; i < Count; i++)
                {
                    byte[] content = ((TElASN1SimpleTag)GetField(i)).Content;
                    int partSize = content == null ? 0 : content.Length;
                    SBUtils.__Global.SBMove(content, 0, Buffer, offset, partSize);
                    offset += partSize;
                }
                result = true;
            }
            Size = totalSize;
            return result;
        }

        /// <summary>
        /// Parses from the stream's current position: a Count of 0 means up to the end of the
        /// stream, otherwise Count bytes are used. The stream handlers set Position explicitly, so
        /// the stream must support seeking. After the call, the stream position is wherever the
        /// last read or skip left it.
        /// </summary>
        public override bool LoadFromStream(System.IO.Stream Stream, long Count = 0L)
        {
            FSingleLoad = false;
            FDataProcessed = false;
            SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
            bool result;
            try
            {
                FInputStream = Stream;
                parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1ReadStream);
                parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
                parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
                parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1SkipStream);
                parser.RaiseOnEOC = true;
                parser.MaxSimpleTagLength = FMaxSimpleTagLength;
                FCurrBufferIndex = FInputStream.Position;
                if (Count == 0L)
                {
                    // With a Count of 0, MaxDataLength is the full stream length, not the number
                    // of bytes remaining after the start position.
                    FMaxStreamPos = FInputStream.Length;
                    parser.MaxDataLength = FMaxStreamPos;
                }
                else
                {
                    FMaxStreamPos = FCurrBufferIndex + Count;
                    parser.MaxDataLength = Count;
                }
                result = true;
                try
                {
                    parser.Parse();
                }
                catch (System.Exception e)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(e))
                        throw;
                    result = false;
                }
            }
            finally
            {
                object obj = parser;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
            return result;
        }

        /// <summary>
        /// Same setup as LoadFromStream, but with FSingleLoad set so the handlers stop serving data
        /// once one element is complete. It returns only success or failure, not a byte count.
        /// </summary>
        public bool LoadFromStreamSingle(System.IO.Stream Stream, long Count = 0L)
        {
            FSingleLoad = true;
            FDataProcessed = false;
            SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
            bool result;
            try
            {
                FInputStream = Stream;
                parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1ReadStream);
                parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
                parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
                parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1SkipStream);
                parser.RaiseOnEOC = true;
                parser.MaxSimpleTagLength = FMaxSimpleTagLength;
                FCurrBufferIndex = FInputStream.Position;
                if (Count == 0L)
                {
                    FMaxStreamPos = FInputStream.Length;
                    parser.MaxDataLength = FMaxStreamPos;
                }
                else
                {
                    FMaxStreamPos = FCurrBufferIndex + Count;
                    parser.MaxDataLength = Count;
                }
                result = true;
                try
                {
                    parser.Parse();
                }
                catch (System.Exception e)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(e))
                        throw;
                    result = false;
                }
            }
            finally
            {
                object obj = parser;
                SBUtils.__Global.FreeAndNil(ref obj);
            }
            return result;
        }

        /// <summary>
        /// Writes the header, then the children, then the two end bytes when the indefinite form is
        /// used. If any child has an unknown size, the indefinite form is forced regardless of
        /// FUndefSize, and the child lengths are summed only in the other case. Without
        /// FWriteHeader, only the children are written.
        /// </summary>
        public override void SaveToStream(System.IO.Stream Stream)
        {
            byte[] header = null;
            try
            {
                bool undefSize = FUndefSize;
                long contentLen = 0L;
                if (!UnknownSize())
                {
                    for (int i = 0; i < FList.Count; i++)
                        contentLen += (FList[i] as TElASN1CustomTag).GetEncodedLen();
                }
                else
                {
                    undefSize = true;
                }
                if (FWriteHeader)
                {
                    if (undefSize)
                    {
                        SBUtils.__Global.SetLength(ref header, 2);
                        header[0] = TagId;
                        header[1] = 128;
                    }
                    else
                    {
                        header = ComposeHeader(contentLen);
                    }
                    Stream.Write(header, 0, header == null ? 0 : header.Length);
                }
                for (int i = 0; i < FList.Count; i++)
                    (FList[i] as TElASN1CustomTag).SaveToStream(Stream);
                if (FWriteHeader && undefSize)
                {
                    SBUtils.__Global.SetLength(ref header, 2);
                    header[0] = 0;
                    header[1] = 0;
                    Stream.Write(header, 0, 2);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref header);
            }
        }

        /// <summary>
        /// Appends a new empty child, either constrained or simple, and returns its index from
        /// ArrayList.Add.
        /// </summary>
        public int AddField(bool Constrained)
        {
            TElASN1CustomTag tag;
            if (Constrained)
                tag = CreateInstance();
            else
                tag = TElASN1SimpleTag.CreateInstance();
            return FList.Add(tag);
        }

        /// <summary>
        /// Frees the child at Index and returns true. An out-of-range index returns false and
        /// changes nothing.
        /// </summary>
        public bool RemoveField(int Index)
        {
            if (Index < FList.Count && Index >= 0)
            {
                object obj = FList[Index] as TElASN1CustomTag;
                FList.RemoveAt(Index);
                SBUtils.__Global.FreeAndNil(ref obj);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        public TElASN1CustomTag GetField(int Index)
        {
            if (Index < FList.Count && Index >= 0)
                return FList[Index] as TElASN1CustomTag;
            return null;
        }

        /// <summary>
        /// Frees all children and empties the stack. Settings such as MaxSimpleTagLength and
        /// StreamAccess are kept.
        /// </summary>
        public void Clear()
        {
            ClearList();
            FStack.Clear();
        }

        public int Count
        {
            get { return GetCount(); }
        }

        public int MaxSimpleTagLength
        {
            get { return FMaxSimpleTagLength; }
            set { FMaxSimpleTagLength = value; }
        }

        public TSBASN1StreamAccess StreamAccess
        {
            get { return FStreamAccess; }
            set { FStreamAccess = value; }
        }
    }
}
