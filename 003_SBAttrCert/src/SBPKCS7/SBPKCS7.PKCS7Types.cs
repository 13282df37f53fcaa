namespace SBPKCS7
{
    using SBUtils;
    using System;
    using System.Linq;


    public class TElPKCS7TimestampedData : TSBDisposableBase
    {

        #region Fields

        #region internal

        internal byte[] FContentType;

        internal byte[] FDataURI;

        internal bool FHashProtected;

        internal byte[] FFileName;

        internal byte[] FMediaType;

        internal bool FMetaDataAvailable;

        /// <summary>
        /// <para>The TSTInfos.</para>
        /// </summary>
        /// <remarks>
        /// <para> Contains the timestamps.</para>
        /// </remarks>
        internal System.Collections.ArrayList FTimestamps;

        /// <summary>
        /// <para>The Content parts.</para>
        /// </summary>
        /// <remarks>
        /// <para>Holds one or more content parts.</para>
        /// </remarks>
        internal System.Collections.ArrayList FContentParts;

        #endregion

        #endregion

        #region Methods

        #region Init/Free

        /// <summary>
        /// Byte fields start as empty arrays, never null. The metadata flags start false.
        /// </summary>
        public TElPKCS7TimestampedData()
            : base()
        {
            this.FTimestamps = new System.Collections.ArrayList();
            this.FContentParts = new System.Collections.ArrayList();
            this.FContentType = SBUtils.__Global.EmptyArray();
            this.FDataURI = SBUtils.__Global.EmptyArray();
            this.FHashProtected = false;
            this.FFileName = SBUtils.__Global.EmptyArray();
            this.FMediaType = SBUtils.__Global.EmptyArray();
            this.FMetaDataAvailable = false;
        }

        public override void Destroy()
        {
            // Timestamps are removed from index 0 one at a time, so each entry is freed before it
            // leaves the list; the loop ends once the count reaches zero.
            while (this.TimestampCount > 0)
            {
                this.RemoveTimestamp(0);
            }

            this.ClearContentParts();
            System.Object TempObj;

            TempObj = this.FContentParts;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            this.FContentParts = (System.Collections.ArrayList)TempObj;
            TempObj = this.FTimestamps;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            this.FTimestamps = (System.Collections.ArrayList)TempObj;
            // FContentType is passed twice in this call.
            SBUtils.__Global.ReleaseArrays(ref this.FContentType, ref this.FDataURI, ref this.FFileName, ref this.FMediaType, ref FContentType);
            base.Destroy();
        }
        #endregion

        #region Public functions and procedures

        /// <summary>
        /// <para>Adds a timestamp and corresponding CRL to the TimestampedData object.</para>
        /// </summary>
        /// <returns>
        /// <para>Index of the newly added timestamp and CRL.</para>
        /// </returns>
        /// <remarks>
        /// <para>Use <c>Timestamps</c> property to access the timestamp.</para>
        /// </remarks>
        public int AddTimestamp()
        {
            return FTimestamps.Add(new TElPKCS7TimestampAndCRL());
        }

        /// <summary>
        /// <para>Removes a timestamp and CRL.</para>
        /// </summary>
        /// <param name="Index">
        /// <para>Index of the timestamp and CRL to remove.</para>
        /// </param>
        /// <returns>
        /// <para>True if removal succeeded, false if the index is out of range.</para>
        /// </returns>
        public bool RemoveTimestamp(int Index)
        {
            System.Object TempObj;

            bool Result;
            // An index out of range returns false; it does not throw.
            if ((Index < FTimestamps.Count) && (Index >= 0))
            {
                TElPKCS7TimestampAndCRL TS = FTimestamps[Index] as TElPKCS7TimestampAndCRL;
                // The entry is taken out of the list before it is freed, so the list never holds a
                // freed object.
                FTimestamps.RemoveAt(Index);
                TempObj = TS;
                SBUtils.__Global.FreeAndNil(ref TempObj);
                TS = (TElPKCS7TimestampAndCRL)TempObj;
                Result = true;

            }
            else
            {
                Result = false;
            }

            return Result;
        }

        /// <summary>
        /// <para>Removes all the timestamps.</para>
        /// </summary>
        public void ClearTimestamps()
        {
            TElPKCS7TimestampAndCRL TS;
            System.Object TempObj;

            int len_1 = FTimestamps.Count - 1;
            int i = 0;
            // The count is taken before the loop. With an empty list the body never runs, because
            // i (0) is greater than len_1 (-1).
            if (i <= (int)len_1)
            {
                // len_1 becomes the count, so the do-while visits indices 0 through Count-1 and
                // frees each timestamp object. The list slots are cleared only after the loop.
                len_1++;
                do
                {
                    TS = FTimestamps[i] as TElPKCS7TimestampAndCRL;
                    TempObj = TS;
                    SBUtils.__Global.FreeAndNil(ref TempObj);
                    TS = (TElPKCS7TimestampAndCRL)TempObj;
                    i++;
                } while (i != len_1);
            }

            // Every entry has been freed by now, so clearing the list leaves no reference to a
            // freed object.
            FTimestamps.Clear();
        }

        /// <summary>
        /// <para>Encodes meta information into an ASN.1 structure.</para>
        /// </summary>
        /// <returns>
        /// <para>The ASN.1-encoded meta data.</para>
        /// </returns>
        public byte[] WriteMetadata()
        {
            TElPKCS7TimestampedData Self = this;
            SBASN1Tree.TElASN1ConstrainedTag RootTag = null;

            byte[] Result = null;
            RootTag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // Tag 48 is the constructed SEQUENCE tag; the metadata fields are its children in
                // the order they are added.
                RootTag.TagId = 48;
                // The first field is always the HashProtected boolean, and it is written even when
                // it is false.
                SBASN1Tree.TElASN1SimpleTag BoolTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(RootTag.GetField(RootTag.AddField(false)));
                SBASN1Tree.__Global.ASN1WriteBoolean(BoolTag, Self.HashProtected);
                // FileName is written only when non-empty, as tag 12. A null or empty name is left
                // out of the sequence.
                if (((Self.FileName != null) ? Self.FileName.Length : 0) > 0)
                {
                    BoolTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(RootTag.GetField(RootTag.AddField(false)));
                    BoolTag.TagId = 12;
                    BoolTag.Content = Self.FileName;
                }

                // MediaType is written only when non-empty, as tag 22, and always after the file
                // name when both are present.
                if (((Self.MediaType != null) ? Self.MediaType.Length : 0) > 0)
                {
                    BoolTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(RootTag.GetField(RootTag.AddField(false)));
                    BoolTag.TagId = 22;
                    BoolTag.Content = Self.MediaType;
                }

                int Len = 0;
                // The first SaveToBuffer call runs with an empty buffer and only reports the
                // needed size in Len; the buffer is then sized to Len and the second call writes
                // the encoding. The final SetLength trims the buffer to the length actually
                // written.
                RootTag.SaveToBuffer(ref Result, 0, ref Len);
                SBUtils.__Global.SetLength(ref Result, Len);
                RootTag.SaveToBuffer(ref Result, 0, ref Len);
                SBUtils.__Global.SetLength(ref Result, Len);
            }
            finally
            {
                // The tag tree is freed even when encoding throws, so a failed call leaves nothing
                // allocated.
                System.Object TempObj = RootTag;
                SBUtils.__Global.FreeAndNil(ref TempObj);
                RootTag = (SBASN1Tree.TElASN1ConstrainedTag)TempObj;
            }

            return Result;
        }

        /// <summary>
        /// <para>Encodes a timestamp and CRL into an ASN.1 structure.</para>
        /// </summary>
        /// <param name="Ts">
        /// <para>Timestamp and CRL to encode.</para>
        /// </param>
        /// <returns>
        /// <para>Encoded item containing a timestamp and CRL. Can be used within TimestampedData container.</para>
        /// </returns>
        public byte[] WriteTimestampAndCRL(TElPKCS7TimestampAndCRL Ts)
        {
            SBASN1Tree.TElASN1ConstrainedTag RootTag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            // The outer element is a SEQUENCE; the timestamp and the optional CRL become its
            // fields in that order.
            RootTag.TagId = 48;

            byte[] Result = null;
            try
            {
                byte[] EncodedObj = Ts.EncodedTimestamp;
                // The encoded timestamp is parsed as a single ASN.1 element and becomes the first
                // field. If EncodedTimestamp is null, a length of zero is passed.
                RootTag.LoadFromBufferSingle(EncodedObj, 0, (EncodedObj != null) ? EncodedObj.Length : 0);
                // The CRL field is added only when EncodedCRL is non-empty, so an entry without a
                // CRL has a single field.
                if (((Ts.EncodedCRL != null) ? Ts.EncodedCRL.Length : 0) > 0)
                {
                    EncodedObj = Ts.EncodedCRL;
                    RootTag.LoadFromBufferSingle(EncodedObj, 0, (EncodedObj != null) ? EncodedObj.Length : 0);
                }

                int Len = 0;
                // The first call only measures: it reports the required size in Len, the buffer is
                // grown to match, and the second call fills it. Both calls must stay, in this
                // order.
                RootTag.SaveToBuffer(ref Result, 0, ref Len);
                SBUtils.__Global.SetLength(ref Result, Len);
                RootTag.SaveToBuffer(ref Result, 0, ref Len);
                SBUtils.__Global.SetLength(ref Result, Len);
            }
            finally
            {
                System.Object TempObj = RootTag;
                SBUtils.__Global.FreeAndNil(ref TempObj);
                RootTag = (SBASN1Tree.TElASN1ConstrainedTag)TempObj;
            }

            return Result;
        }

        /// <summary>
        /// <para>Returns the specified content part.</para>
        /// </summary>
        /// <param name="Index">
        /// <para>Index of the content part.</para>
        /// </param>
        public SBASN1Tree.TElASN1DataSource GetContentPart(int Index)
        {
            // The index is not range-checked here, so an index out of range throws from ArrayList.
            SBASN1Tree.TElASN1DataSource Result = FContentParts[Index] as SBASN1Tree.TElASN1DataSource;
            return Result;
        }


        #endregion

        #region Internal functions and procedures

        #region Set functions

        internal void SetDataURI(byte[] V)
        {
            // The array is stored as a clone, so the caller's array can change later without
            // affecting this object. The same applies to FileName and MediaType.
            FDataURI = SBUtils.__Global.CloneArray(V);
        }

        internal void SetFileName(byte[] V)
        {
            FFileName = SBUtils.__Global.CloneArray(V);
        }

        internal void SetMediaType(byte[] V)
        {
            FMediaType = SBUtils.__Global.CloneArray(V);
        }

        #endregion

        #region Get functions

        /// <summary>
        /// <para>Returns number of timestamps available within the TimestampedData container.</para>
        /// </summary>
        /// <returns>
        /// <para>Number of timestamps.</para>
        /// </returns>
        internal int GetTimestampCount()
        {
            TElPKCS7TimestampedData Self = this;
            int Result = Self.FTimestamps.Count;
            return Result;
        }

        /// <summary>
        /// <para>Getter for TimestampsBase.</para>
        /// </summary>
        /// <param name="Index">
        /// <para>The Index to be passed.</para>
        /// </param>
        /// <returns>
        /// <para>Timestamp and CRL. Instance of <see cref="TElPKCS7TimestampAndCRL"/> class.</para>
        /// </returns>
        internal TElPKCS7TimestampAndCRL GetTimestamps(int Index)
        {
            TElPKCS7TimestampedData Self = this;

            TElPKCS7TimestampAndCRL Result;
            // An index out of range returns null; it does not throw. The Timestamps indexer relies
            // on this.
            if ((Index >= 0) && (Index < Self.FTimestamps.Count))
            {
                Result = Self.FTimestamps[Index] as TElPKCS7TimestampAndCRL;
            }
            else
            {
                Result = null;
            }

            return Result;
        }

        #endregion

        #region Procedures

        /// <summary>
        /// <para>Adds an ASN.1 data source as a content part.</para>
        /// </summary>
        /// <param name="DataSource">
        /// <para>The data source to be added.</para>
        /// </param>
        /// <returns>
        /// <para>Index of added content part.</para>
        /// </returns>
        internal int AddContentPart(SBASN1Tree.TElASN1DataSource DataSource)
        {
            SBASN1Tree.TElASN1DataSource TempSrc;

            TempSrc = new SBASN1Tree.TElASN1DataSource();
            // The caller's data source is cloned into a new one, so the caller keeps ownership of
            // its own object. This container frees only its copy.
            DataSource.Clone(TempSrc);
            return FContentParts.Add(TempSrc);
        }

        internal int AddContentPart(byte[] Value)
        {
            SBASN1Tree.TElASN1DataSource TempSrc;

            TempSrc = new SBASN1Tree.TElASN1DataSource();
            // The new data source is owned by this container and is freed in ClearContentParts.
            TempSrc.Init(Value);

            return FContentParts.Add(TempSrc);
        }

        internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
        {
            SBASN1Tree.TElASN1DataSource TempSrc;
            TempSrc = new SBASN1Tree.TElASN1DataSource();
            TempSrc.Init(Buffer, StartIndex, Size);

            return FContentParts.Add(TempSrc);
        }

        internal void ClearContentParts()
        {
            int len_1 = FContentParts.Count - 1;
            int i = 0;
            if (i <= (int)len_1)
            {
                len_1++;
                do
                {
                    (FContentParts[i] as SBASN1Tree.TElASN1DataSource).Free();
                    i++;
                } while (i != len_1);
            }

            FContentParts.Clear();
        }

        /// <summary>
        /// <para>Returns number of content parts within the container.</para>
        /// </summary>
        internal int GetContentPartCount()
        {
            TElPKCS7TimestampedData Self = this;
            int Result = Self.FContentParts.Count;
            return Result;
        }


        internal byte[] GetContent()
        {
            TElPKCS7TimestampedData Self = this;

            byte[] Result = SBUtils.__Global.EmptyArray();
            byte[] Tmp;
            int len_1 = Self.ContentPartCount - 1;
            int i = 0;
            if (i <= (int)len_1)
            {
                len_1++;
                do
                {
                    Tmp = Result;
                    // Every pass copies all bytes gathered so far into a new array and releases
                    // the previous one. For parts of 10, 20 and 30 bytes the result is 60 bytes,
                    // but 10 + 30 + 60 bytes are copied on the way. With no parts the result stays
                    // an empty array.
                    Result = SBUtils.__Global.SBConcatArrays(Result, Self.get_ContentParts(i).ToBuffer());
                    SBUtils.__Global.ReleaseArray(ref Tmp);
                    i++;
                } while (i != len_1);
            }

            return Result;
        }

        internal void SetContent(byte[] Value)
        {
            TElPKCS7TimestampedData Self = this;
            // Setting the content replaces all existing parts with exactly one part.
            Self.ClearContentParts();
            Self.AddContentPart(Value);
        }

        internal SBASN1Tree.TElASN1DataSource GetDataSource()
        {
            TElPKCS7TimestampedData Self = this;

            SBASN1Tree.TElASN1DataSource Result;
            if (Self.GetContentPartCount() == 0)
            {
                // With no content parts, an empty data source is added so that index 0 always
                // exists. The getter therefore changes ContentPartCount from 0 to 1 as a side
                // effect.
                Self.FContentParts.Add(new SBASN1Tree.TElASN1DataSource());
            }

            Result = Self.GetContentPart(0);
            return Result;
        }
        #endregion

        #endregion


        #endregion

        #region Properties


        public byte[] DataURI
        {
            get
            {
                return FDataURI;
            }
            set
            {
                TElPKCS7TimestampedData Self = this;
                Self.SetDataURI(value);
            }
        }


        public bool HashProtected
        {
            get
            {
                return FHashProtected;
            }
            set
            {
                FHashProtected = value;
            }
        }

        public byte[] FileName
        {
            get
            {
                return FFileName;
            }
            set
            {
                TElPKCS7TimestampedData Self = this;
                Self.SetFileName(value);
            }
        }


        public byte[] MediaType
        {
            get
            {
                return FMediaType;
            }
            set
            {
                TElPKCS7TimestampedData Self = this;
                Self.SetMediaType(value);
            }
        }


        public bool MetaDataAvailable
        {
            get
            {
                return FMetaDataAvailable;
            }
            set
            {
                FMetaDataAvailable = value;
            }
        }

        /// <summary>
        /// <para>Retrieve a timestamp.</para>
        /// </summary>
        /// <remarks>
        /// <para>This property takes a single <c>Index</c> parameter which specifies the timestamp to retrieve.</para>
        /// </remarks>
        [System.Runtime.CompilerServices.IndexerName("Timestamps")]
        public TElPKCS7TimestampAndCRL this[int Index]
        {
            get
            {
                TElPKCS7TimestampedData Self = this;
                var Result = Self.GetTimestamps(Index);
                return Result;
            }
        }


        public int TimestampCount
        {
            get
            {
                TElPKCS7TimestampedData Self = this;
                var Result = Self.GetTimestampCount();
                return Result;
            }
        }

        /// <summary>
        /// <para>Contains the content as a single buffer.</para>
        /// </summary>
        /// <remarks>
        /// <para>The <c>ContentParts</c> property returns an ASN.1 data source that allows to get the content in parts. Use it when possible to conserve
        /// memory.</para>
        /// </remarks>
        public byte[] Content
        {
            get
            {
                TElPKCS7TimestampedData Self = this;
                var Result = Self.GetContent();
                return Result;
            }
            set
            {
                TElPKCS7TimestampedData Self = this;
                Self.SetContent(value);
            }
        }


        /// <summary>
        /// <para>Returns the specified content part.</para>
        /// </summary>
        /// <remarks>
        /// <para>The <c>ContentParts</c> property allows to get the protected content in the form of small parts that may come in the form of
        /// streams, files, strings, etc. </para>
        /// </remarks>
        public SBASN1Tree.TElASN1DataSource get_ContentParts(int Index)
        {
            TElPKCS7TimestampedData Self = this;
            var Result = Self.GetContentPart(Index);
            return Result;
        }

        /// <summary>
        /// <para>Numbers of content parts within the container.</para>
        /// </summary>
        public int ContentPartCount
        {
            get
            {
                TElPKCS7TimestampedData Self = this;
                var Result = Self.GetContentPartCount();
                return Result;
            }
        }

        /// <summary>
        /// <para>Allows to get the single ASN.1 data source object from the container.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// The property returns the same object so can be used to set or get the structure. 
        /// </para>
        /// </remarks>
        public SBASN1Tree.TElASN1DataSource DataSource
        {
            get
            {
                TElPKCS7TimestampedData Self = this;
                var Result = Self.GetDataSource();
                return Result;
            }
        }

        #endregion
    }


}
