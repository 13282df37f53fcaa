namespace SBASN1Tree
{
    public partial class TElASN1ConstrainedTag
    {
        /// <summary>
        /// Builds the tree from the parser's tag events. The loaded tags become children of this
        /// tag; FStack holds the constructed tags still open, the innermost last. Offsets come from
        /// FCurrBufferIndex, which stands just past what the parser has taken so far: past the
        /// header of a constructed tag, past the content of a simple one. A single load marks the
        /// first top-level tag as the data to process, so the read and skip handlers stop after it.
        /// </summary>
        protected internal void HandleASN1Tag(object Sender, byte TagType, bool TagConstrained, byte TagID, long Size, byte[] Data)
        {
            TElASN1ConstrainedTag parent = FStack.Count > 0 ? (TElASN1ConstrainedTag)FStack[FStack.Count - 1] : this;
            if (TagType == SBASN1.__Global.asn1tEOC)
            {
                if (FStack.Count == 0)
                    return;
                parent.FTagSize = FCurrBufferIndex - parent.FTagOffset;
                FStack.RemoveAt(FStack.Count - 1);
                // The end of an indefinite-length top-level tag is the end of a single load.
                if (FStack.Count == 0 && FSingleLoad && FDataProcessed)
                    FSizeLeft = 0L;
                return;
            }

            bool first = FStack.Count == 0 && FSingleLoad && !FDataProcessed;
            if (TagConstrained)
            {
                TElASN1ConstrainedTag tag = (TElASN1ConstrainedTag)parent.GetField(parent.AddField(true));
                tag.FTagId = TagID;
                tag.FUndefSize = Size < 0L;
                tag.FTagOffset = FCurrBufferIndex - FLastHeaderLen;
                tag.FTagSize = Size < 0L ? FLastHeaderLen : FLastHeaderLen + Size;
                tag.FMaxSimpleTagLength = FMaxSimpleTagLength;
                tag.FStreamAccess = FStreamAccess;
                FStack.Add(tag);
                if (first)
                {
                    FDataProcessed = true;
                    FSizeLeft = Size < 0L ? long.MaxValue : Size;
                }
            }
            else
            {
                TElASN1SimpleTag tag = (TElASN1SimpleTag)parent.GetField(parent.AddField(false));
                tag.FTagId = TagID;
                tag.FTagSize = FLastHeaderLen + Size;
                tag.FTagOffset = FCurrBufferIndex - tag.FTagSize;
                long contentOffset = FCurrBufferIndex - Size;
                if (Data != null)
                    tag.FDataSource.Init(Data);
                else if (FInputStream != null)
                {
                    // Skipped content stays in the input stream and is read from there on demand.
                    if (FStreamAccess == TSBASN1StreamAccess.saStoreStream)
                        tag.FDataSource.Init(FInputStream, contentOffset, Size);
                }
                else
                    tag.FDataSource.Init(FBuffer, (int)contentOffset, (int)Size);
                if (first)
                {
                    FDataProcessed = true;
                    FSizeLeft = 0L;
                }
            }
        }
    }
}
