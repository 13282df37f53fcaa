/*
 * Holds the parts of PKCS#7 signed, digested and encrypted data, and turns the signed-data parts
 * into the byte blocks that the owning TElPKCS7Message writes out. TElPKCS7SignedData owns its
 * signers, certificate, CRL and OCSP storages and a list of content data sources. Its serialize
 * methods cache an encoded certificates block, an encoded revocation block, and the bytes of the
 * encoded ContentInfo that come before and after the content payload. Full saving in both
 * TElPKCS7SignedData and TElPKCS7EncryptedData is done by the FOwner message writing into a
 * temporary ASN.1 tag whose first field is then emitted. TElPKCS7DigestedData only stores copies
 * of byte arrays.
 */
using System;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBCRL;
using SBCRLStorage;
using SBOCSPClient;
using SBOCSPStorage;
using SBX509;
using SBConstants;
using SBCustomCertStorage;
using System.Collections;
using System.IO;

namespace SBPKCS7
{
    using TNotifyEvent = SBUtils.TNotifyEvent;

    /// <summary>
    /// Holds the signed-data elements and caches their encodings. FOwner is not set by the
    /// constructor, yet SerializeCertsAndCRLs, SerializeEnvelopedContent, SaveToBuffer and
    /// SaveToStream all dereference it, so it must be assigned before any of them runs.
    /// </summary>
    public class TElPKCS7SignedData : TSBDisposableBase, IElPKCS7SignedDataCommon
    {
        internal int FVersion;
        /// <summary>
        /// Owns the TElPKCS7Signer objects: RemoveSigner and Destroy free each one before taking it
        /// out of the list.
        /// </summary>
        internal ArrayList FSignerList;
        internal TElMemoryCertStorage FCertStorage;
        internal TElMemoryCRLStorage FCRLStorage;
        internal TElOCSPResponseStorage FOCSPStorage;
        /// <summary>
        /// Message that performs the actual ASN.1 writing. It also supplies the UseImplicitContent
        /// and UseUndefSize settings that SerializeEnvelopedContent reads.
        /// </summary>
        internal TElPKCS7Message FOwner;
        /// <summary>
        /// Cached encoding of the certificates block, written by SerializeCertsAndCRLs. It stays
        /// null until that method runs and becomes an empty array when there are no certificates.
        /// </summary>
        internal byte[] FEncodedCertificates;
        /// <summary>
        /// Cached encoding of the revocation block (CRLs plus OCSP responses), built the same way
        /// as FEncodedCertificates.
        /// </summary>
        internal byte[] FEncodedCRLs;
        /// <summary>
        /// Bytes of the encoded ContentInfo up to the point where the content payload starts. When
        /// there is no content, this holds the whole ContentInfo.
        /// </summary>
        internal byte[] FEnvelopedContentPrefix;
        /// <summary>
        /// Bytes of the encoded ContentInfo after the content payload ends. This is empty when
        /// there is no content.
        /// </summary>
        internal byte[] FEnvelopedContentPostfix;
        internal byte[] FContentType;
        /// <summary>
        /// List of TElASN1DataSource objects owned by this instance. ClearContentParts and Destroy
        /// free them.
        /// </summary>
        internal ArrayList FContentParts;
        /// <summary>
        /// Scratch stream that exists only during the SaveToStream call inside
        /// SerializeEnvelopedContent. The write-begin and write-end handlers read its Position.
        /// </summary>
        internal MemoryStream FCurrContentSerializationStream;
        internal long FCurrContentSerializationStartOffset;
        internal long FCurrContentSerializationEndOffset;
        internal bool FIsMultipart;
        internal byte[] FRawMultipartContent;
        internal bool FPreserveCachedContent;
        /// <summary>
        /// When true and either cached block is non-empty, SerializeCertsAndCRLs keeps the existing
        /// FEncodedCertificates and FEncodedCRLs instead of rebuilding them.
        /// </summary>
        internal bool FPreserveCachedElements;

        /// <summary>
        /// Clones the caller's data source into a new object, so the list owns its copy and the
        /// caller keeps ownership of the argument. Returns the new part's index.
        /// </summary>
        internal int AddContentPart(TElASN1DataSource DataSource)
        {
            int Result;
            TElASN1DataSource V;
            V = new TElASN1DataSource();
            ((TElASN1DataSource)DataSource).Clone(V);
            Result = this.FContentParts.Add(V);
            return Result;
        }
        internal int AddContentPart(byte[] Data)
        {
            int Result;
            TElASN1DataSource V;
            V = new TElASN1DataSource();
            // Returns the index of the appended part, which wraps Data through Init.
            V.Init(Data);
            Result = this.FContentParts.Add(V);
            return Result;
        }
        internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
        {
            int Result;
            TElASN1DataSource V;
            V = new TElASN1DataSource();
            V.Init(Buffer, StartIndex, Size);
            Result = this.FContentParts.Add(V);
            return Result;
        }
        /// <summary>
        /// Appends an empty data source and returns its index. The caller fills it afterwards
        /// through GetContentPart or get_ContentParts.
        /// </summary>
        public int AddContentPart()
        {
            int Result;
            Result = this.FContentParts.Add(new TElASN1DataSource());
            return Result;
        }
        internal TElMemoryCertStorage GetCertificates()
        {
            TElMemoryCertStorage Result;
            Result = this.FCertStorage;
            return Result;
        }

        TElMemoryCertStorage IElPKCS7SignedDataCommon.GetCertificates()
        {
            return GetCertificates();
        }

        internal TElMemoryCRLStorage GetCRLs()
        {
            TElMemoryCRLStorage Result;
            Result = this.FCRLStorage;
            return Result;
        }

        TElMemoryCRLStorage IElPKCS7SignedDataCommon.GetCRLs()
        {
            return GetCRLs();
        }

        internal TElOCSPResponseStorage GetOCSPs()
        {
            TElOCSPResponseStorage Result;
            Result = this.FOCSPStorage;
            return Result;
        }

        TElOCSPResponseStorage IElPKCS7SignedDataCommon.GetOCSPs()
        {
            return GetOCSPs();
        }

        internal byte[] GetEncodedCertificates()
        {
            byte[] Result;
            Result = this.FEncodedCertificates;
            return Result;
        }

        byte[] IElPKCS7SignedDataCommon.GetEncodedCertificates()
        {
            return GetEncodedCertificates();
        }

        internal byte[] GetEncodedCRLs()
        {
            byte[] Result;
            Result = this.FEncodedCRLs;
            return Result;
        }

        byte[] IElPKCS7SignedDataCommon.GetEncodedCRLs()
        {
            return GetEncodedCRLs();
        }

        internal byte[] GetEnvelopedContentPrefix()
        {
            byte[] Result;
            Result = this.FEnvelopedContentPrefix;
            return Result;
        }

        byte[] IElPKCS7SignedDataCommon.GetEnvelopedContentPrefix()
        {
            return GetEnvelopedContentPrefix();
        }

        internal byte[] GetEnvelopedContentPostfix()
        {
            byte[] Result;
            Result = this.FEnvelopedContentPostfix;
            return Result;
        }

        byte[] IElPKCS7SignedDataCommon.GetEnvelopedContentPostfix()
        {
            return GetEnvelopedContentPostfix();
        }

        internal int GetSignerCount()
        {
            int Result;
            Result = this.FSignerList.Count;
            return Result;
        }

        int IElPKCS7SignedDataCommon.GetSignerCount()
        {
            return GetSignerCount();
        }

        internal int GetContentPartCount()
        {
            int Result;
            Result = this.FContentParts.Count;
            return Result;
        }

        /// <summary>
        /// Concatenates every content part in list order into one new array. For example, parts of
        /// 3 and 5 bytes give an 8-byte result. With no parts the result is an empty array.
        /// </summary>
        internal byte[] GetContent()
        {
            int i;
            byte[] buff;
            TElPKCS7SignedData self = this;
            byte[] Result = SBUtils.__Global.EmptyArray();
            for (i = 0; i <= self.ContentPartCount - 1; i++)
            {
                // Keeps the previous intermediate array so it can be released once the
                // concatenation has produced the larger one.
                buff = Result;
                Result = SBUtils.__Global.SBConcatArrays(Result, self.get_ContentParts(i).ToBuffer());
                SBUtils.__Global.ReleaseArray(ref buff);
            }
            return Result;
        }

        /// <summary>
        /// Frees all existing parts and replaces them with a single part built from Value.
        /// </summary>
        internal void SetContent(byte[] Value)
        {
            TElPKCS7SignedData o = this;
            o.ClearContentParts();
            o.AddContentPart(Value);
        }

        /// <summary>
        /// Returns only part 0, so any further parts are not reached through this method. The read
        /// has a side effect: on an empty list it appends an empty data source first, so later
        /// ContentPartCount reads return 1.
        /// </summary>
        internal TElASN1DataSource GetDataSource()
        {
            TElASN1DataSource Result = default(TElASN1DataSource);
            TElPKCS7SignedData self = this;
            if (this.GetContentPartCount() == 0)
            {
                this.FContentParts.Add(new TElASN1DataSource());
            }
            Result = self.GetContentPart(0);
            return Result;
        }

        internal byte[] GetContentType()
        {
            byte[] Result;
            Result = this.FContentType;
            return Result;
        }

        byte[] IElPKCS7SignedDataCommon.GetContentType()
        {
            return GetContentType();
        }

        /// <summary>
        /// Stores a copy, so later changes to the caller's array do not reach this object.
        /// </summary>
        internal void SetContentType(byte[] V)
        {
            FContentType = SBUtils.__Global.CloneArray(V);
        }

        void IElPKCS7SignedDataCommon.SetContentType(byte[] V)
        {
            SetContentType(V);
        }

        /// <summary>
        /// Rebuilds the cached certificates and revocation blocks from the three storages. Each
        /// block is encoded into a reusable constrained tag whose tag id is then set to the
        /// SignedData field number.
        /// </summary>
        internal void SerializeCertsAndCRLs()
        {
            TElASN1ConstrainedTag tbsData;
            int iOffset;
            byte[] buff = null;

            // Early exit only when preservation is on and at least one cached block has bytes. If
            // both blocks are empty, they are rebuilt even with PreserveCachedElements set.
            if ((FEncodedCertificates != null && FEncodedCertificates.Length > 0 || 
                FEncodedCRLs != null && FEncodedCRLs.Length > 0) &&
                FPreserveCachedElements
              )
            {
                return;
            }

            tbsData = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                if (FCertStorage.Count > 0)
                {
                    FOwner.SaveCertificates(FCertStorage, tbsData);
                    // 160 is 0xA0, the context-specific constructed [0] tag used for the
                    // certificates field of SignedData.
                    tbsData.TagId = 160;
                    iOffset = 0;
                    // Two-pass encoding: iOffset serves as the in/out size. The first call, made
                    // with an empty buffer, yields the length needed. The buffer is resized to
                    // that length, and the second call writes into it.
                    tbsData.SaveToBuffer(ref buff, 0, ref iOffset);
                    SBUtils.__Global.SetLength(ref buff, iOffset);
                    tbsData.SaveToBuffer(ref buff, 0, ref iOffset);
                    SBUtils.__Global.SetLength(ref buff, iOffset);
                    FEncodedCertificates = SBUtils.__Global.CloneArray(buff);
                }
                else
                {
                    FEncodedCertificates = SBUtils.__Global.EmptyArray();
                }
                // Clearing lets the same tag instance be reused for the revocation block without
                // leftover certificate fields.
                tbsData.Clear();
                // The revocation block is written when at least one CRL or OCSP response exists.
                if (FCRLStorage.Count > 0 || FOCSPStorage.Count > 0)
                {
                    // The owner writes both CRLs and OCSP responses into the one tag, so the block
                    // is produced even when only OCSP responses exist.
                    FOwner.SaveCRLs(FCRLStorage, FOCSPStorage, tbsData);
                    // 161 is 0xA1, the context-specific constructed [1] tag used for the crls
                    // field of SignedData.
                    tbsData.TagId = 161;
                    iOffset = 0;
                    tbsData.SaveToBuffer(ref buff, 0, ref iOffset);
                    SBUtils.__Global.SetLength(ref buff, iOffset);
                    tbsData.SaveToBuffer(ref buff, 0, ref iOffset);
                    SBUtils.__Global.SetLength(ref buff, iOffset);
                    FEncodedCRLs = SBUtils.__Global.CloneArray(buff);
                }
                else
                {
                    FEncodedCRLs = SBUtils.__Global.EmptyArray();
                }
            }
            finally
            {
				object tempObject = tbsData;
                // The temporary tag is freed whether or not encoding threw.
                SBUtils.__Global.FreeAndNil(ref tempObject);
                tbsData = (TElASN1ConstrainedTag)tempObject;
            }
        }

        /// <summary>
        /// Encodes a ContentInfo around the current content and keeps only the bytes before and
        /// after the payload. Callers can then emit the prefix, stream the content themselves and
        /// emit the postfix. Only the data source from DataSource, which is part 0, is used.
        /// </summary>
        internal void SerializeEnvelopedContent()
        {
            TElPKCS7SignedData self = this;
            TElASN1ConstrainedTag tbsData, contentInfo;
            TElASN1SimpleTag content;
            int iOffset;
            byte[] buff = null;
            byte[] tail = null;

            // 5.1.  ContentInfo
            // ContentInfo ::= SEQUENCE { contentType ContentType, content[0] EXPLICIT ANY DEFINED BY contentType OPTIONAL }
            // ContentType ::= OBJECT IDENTIFIER

            contentInfo = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // 48 is 0x30, the SEQUENCE tag of ContentInfo. The first field added is the
                // contentType OID, whose tag 6 is OBJECT IDENTIFIER.
                contentInfo.TagId = 48;
                content = (TElASN1SimpleTag)contentInfo.GetField(contentInfo.AddField(false));
                content.TagId = 6;
                if (FContentType != null && FContentType.Length > 0)
                {
                    content.Content = SBUtils.__Global.CloneArray(FContentType);
                }
                else
                {
                    // With no content type set, the generic PKCS#7 data OID is written.
                    content.Content = __Global.SB_OID_PKCS7_DATA;
                }

                if (self.DataSource.Size > 0)
                {
                    // Implicit mode puts the payload directly into a primitive [0] tag. Explicit
                    // mode wraps it in a constructed [0] holding an OCTET STRING, whose tag 4 is
                    // OCTET STRING.
                    if (FOwner.UseImplicitContent)
                    {
                        content = (TElASN1SimpleTag)contentInfo.GetField(contentInfo.AddField(false));
                        content.TagId = 160;
                        // The content tag receives a virtual clone of the data source rather than
                        // being handed the source object itself.
                        self.DataSource.CloneVirtual(content.DataSource);
                    }
                    else
                    {
                        tbsData = (TElASN1ConstrainedTag)contentInfo.GetField(contentInfo.AddField(true));
                        tbsData.TagId = 160;
                        tbsData.UndefSize = FOwner.UseUndefSize;

                        content = (TElASN1SimpleTag)tbsData.GetField(tbsData.AddField(false));
                        content.TagId = 4;
                        self.DataSource.CloneVirtual(content.DataSource);
                    }
                    // These handlers record the stream position at the start and end of the
                    // payload bytes. They must be attached before SaveToStream runs, otherwise
                    // both offsets stay 0.
                    content.OnContentWriteBegin += HandleContentTagContentWriteBegin;
                    content.OnContentWriteEnd += HandleContentTagContentWriteEnd;
                    content.DataSource.SkipVirtualData = true;
                    contentInfo.UndefSize = FOwner.UseUndefSize;

                    // The offsets are reset so values from an earlier run cannot leak into this
                    // split.
                    FCurrContentSerializationStartOffset = 0;
                    FCurrContentSerializationEndOffset = 0;
                    FCurrContentSerializationStream = new MemoryStream();
                    try
                    {
                        contentInfo.SaveToStream(FCurrContentSerializationStream);
                        // The prefix is everything before the start offset. For example, a
                        // 100-byte stream with start 20 and end 90 gives a 20-byte prefix and a
                        // 10-byte postfix (100 - 90).
                        SBUtils.__Global.SetLength(ref buff, (int)FCurrContentSerializationStartOffset);
                        FCurrContentSerializationStream.Position = 0;
                        FCurrContentSerializationStream.Read(buff, 0, buff != null ? buff.Length : 0);
                        // The postfix is everything from the end offset to the end of the stream,
                        // so the bytes between the two offsets never enter either cached array.
                        SBUtils.__Global.SetLength(ref tail, (int)(FCurrContentSerializationStream.Length - FCurrContentSerializationEndOffset));
                        FCurrContentSerializationStream.Position = FCurrContentSerializationEndOffset;
                        FCurrContentSerializationStream.Read(tail, 0, tail != null ? tail.Length : 0);

                        FEnvelopedContentPrefix = SBUtils.__Global.CloneArray(buff);
                        FEnvelopedContentPostfix = SBUtils.__Global.CloneArray(tail);
                    }
                    finally
                    {
						object tempObject2 = FCurrContentSerializationStream;
                        SBUtils.__Global.FreeAndNil(ref tempObject2);
                        // FreeAndNil leaves the field null after the save, so the write handlers
                        // are only usable while this method is saving.
                        FCurrContentSerializationStream = (MemoryStream)tempObject2;
                    }
                }
                else
                {
                    // With empty content, ContentInfo carries just the OID and is encoded whole,
                    // using the same two-pass buffer sizing as SerializeCertsAndCRLs.
                    contentInfo.UndefSize = FOwner.UseUndefSize;

                    iOffset = 0;
                    contentInfo.SaveToBuffer(ref buff, 0, ref iOffset);
                    SBUtils.__Global.SetLength(ref buff, iOffset);
                    contentInfo.SaveToBuffer(ref buff, 0, ref iOffset);
                    SBUtils.__Global.SetLength(ref buff, iOffset);

                    FEnvelopedContentPrefix = SBUtils.__Global.CloneArray(buff);
                    FEnvelopedContentPostfix = SBUtils.__Global.EmptyArray();
                }
            }
            finally
            {
				object tempObject3 = contentInfo;
                SBUtils.__Global.FreeAndNil(ref tempObject3);
                contentInfo = (TElASN1ConstrainedTag)tempObject3;
            }
        }

        /// <summary>
        /// Called by the content tag during SaveToStream. It dereferences
        /// FCurrContentSerializationStream, so it only works inside SerializeEnvelopedContent's
        /// save.
        /// </summary>
        internal void HandleContentTagContentWriteBegin(object Sender)
        {
            FCurrContentSerializationStartOffset = FCurrContentSerializationStream.Position;
        }

        internal void HandleContentTagContentWriteEnd(object Sender)
        {
            FCurrContentSerializationEndOffset = FCurrContentSerializationStream.Position;
        }

        /// <summary>
        /// Returns null when the stored item is not a TElPKCS7Signer. An index outside the list
        /// makes ArrayList throw.
        /// </summary>
        public TElPKCS7Signer GetSigner(int Index)
        {
            TElPKCS7Signer Result = default(TElPKCS7Signer);
            Result = FSignerList[Index] as TElPKCS7Signer;
            return Result;
        }

        public TElASN1DataSource GetContentPart(int Index)
        {
            TElASN1DataSource Result = default(TElASN1DataSource);
            Result = FContentParts[Index] as TElASN1DataSource;
            return Result;
        }

        /// <summary>
        /// Creates empty storages and lists. The multipart and preserve flags start false and the
        /// raw multipart content starts empty.
        /// </summary>
        public TElPKCS7SignedData() : base()
        {
            FCertStorage = new TElMemoryCertStorage(null);
            FCRLStorage = new TElMemoryCRLStorage();
            FOCSPStorage = new TElOCSPResponseStorage();
            FSignerList = new ArrayList();
            FContentParts = new ArrayList();
            this.FIsMultipart = false;
            SBUtils.__Global.SetLength(ref FRawMultipartContent, 0);
            this.FPreserveCachedContent = false;
            this.FPreserveCachedElements = false;
        }

        /// <summary>
        /// Releases owned objects in order: content parts and their list, the three storages, each
        /// signer and then the signer list, and finally the cached byte arrays.
        /// </summary>
        public override void Destroy()
        {
            TElPKCS7SignedData self = this;
            self.ClearContentParts();
            Object tempObject;
            tempObject = FContentParts;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FContentParts = (ArrayList)tempObject;

            tempObject = FCertStorage;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FCertStorage = (TElMemoryCertStorage)tempObject;

            tempObject = FCRLStorage;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FCRLStorage = (TElMemoryCRLStorage)tempObject;

            tempObject = FOCSPStorage;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FOCSPStorage = (TElOCSPResponseStorage)tempObject;

            // Signers are freed one at a time from the front before removal, so the list never
            // holds a freed object.
            while (FSignerList.Count > 0)
            {
                ((TElPKCS7Signer)FSignerList[0]).Free();
                FSignerList.RemoveAt(0);
            }
            tempObject = FSignerList;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FSignerList = (ArrayList)tempObject;

            SBUtils.__Global.ReleaseArrays(ref FEncodedCertificates, ref FEncodedCRLs, ref FEnvelopedContentPrefix, ref FEnvelopedContentPostfix,
                ref FContentType, ref FRawMultipartContent);

            base.Destroy();
        }

        /// <summary>
        /// Frees every part object before clearing the list, because the list owns them.
        /// </summary>
        public void ClearContentParts()
        {
            int i;
            for (i = 0; i <= this.FContentParts.Count - 1; i++)
            {
                ((TElASN1DataSource)FContentParts[i]).Free();
            }
            FContentParts.Clear();
        }

        /// <summary>
        /// Appends a new, empty signer and returns its index, which can be passed to GetSigner or
        /// RemoveSigner.
        /// </summary>
        public int AddSigner()
        {
            int Result = 0;
            Result = FSignerList.Add(new TElPKCS7Signer());
            return Result;
        }

        /// <summary>
        /// Returns false only for an index at or past the count. A negative index is not checked
        /// here, so ArrayList throws.
        /// </summary>
        public bool RemoveSigner(int Index)
        {
            bool Result = false;
            if (Index < FSignerList.Count)
            {
                ((TElPKCS7Signer)FSignerList[Index]).Free();
                FSignerList.RemoveAt(Index);
                Result = true;
            }
            else
                Result = false;
            return Result;
        }

        /// <summary>
        /// Has the owner encode the complete message, then saves its first field into a scratch
        /// buffer of the caller's Size. Size carries the capacity in and the written length out. On
        /// success, Size bytes are copied into Buffer from StartIndex, so Buffer must have that
        /// much room there.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            bool Result;
            TElASN1ConstrainedTag tbsData;
            byte[] buff;
            Result = false;
            tbsData = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                this.FOwner.SaveSignedData(tbsData);
                // If the owner produced no field, nothing is written and the result stays false.
                if (tbsData.Count > 0)
                {
                    buff = null;
                    SBUtils.__Global.SetLength(ref buff, Size);
                    Result = ((TElASN1ConstrainedTag)tbsData).GetField(0).SaveToBuffer(ref buff, ref Size);
                    if (Result)
                        SBUtils.__Global.SBMove(buff, 0, Buffer, StartIndex, Size);
                    SBUtils.__Global.ReleaseArray(ref buff);
                }
            }
            finally
            {
				object tempObject;
                tempObject = tbsData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                tbsData = (TElASN1ConstrainedTag)tempObject;
            }
            return Result;
        }

        /// <summary>
        /// Same owner-driven encoding as SaveToBuffer, but written straight to the stream. Nothing
        /// is written when the owner adds no field.
        /// </summary>
        public void SaveToStream(Stream Stream)
        {
            TElASN1ConstrainedTag tbsData;
            tbsData = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                this.FOwner.SaveSignedData(tbsData);
                if (tbsData.Count > 0)
                {
                    tbsData.GetField(0).SaveToStream(Stream);
                }
            }
            finally
            {
				Object tempObject;
                tempObject = tbsData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                tbsData = (TElASN1ConstrainedTag)tempObject;
            }
        }

        /// <summary>
        /// Refreshes the cached blocks before saving. The certificates and revocation blocks are
        /// built before the enveloped content, and each step is skipped when its flag is false.
        /// </summary>
        public void PreSerialize(bool SerializeContent, bool SerializeCertsAndCrls)
        {
            TElPKCS7SignedData self = this;
            
            if (SerializeCertsAndCrls)
            {
                self.SerializeCertsAndCRLs();
            }
            if (SerializeContent)
            { 
                self.SerializeEnvelopedContent();
            }
        }

        public int Version
        {
            get { return FVersion; }
            set { FVersion = value; }
        }
        /// <summary>
        /// The indexer is exposed under the name Signers and is read-only. Use AddSigner and
        /// RemoveSigner to change the list.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Signers")]
        public TElPKCS7Signer this[int Index]
        {
            get
            {
                TElPKCS7Signer Result = GetSigner(Index);
                return Result;
            }
        }

        /// <summary>
        /// Marked SpecialName so it acts as the getter of an indexed ContentParts property.
        /// GetContent also calls it directly.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public TElASN1DataSource get_ContentParts(int Index)
        {
            TElASN1DataSource Result;
            TElPKCS7SignedData self = this;
            Result = self.GetContentPart(Index);
            return Result;
        }

        public int SignerCount
        {
            get
            {
                int Result;
                Result = GetSignerCount();
                return Result;
            }
        }

        public TElMemoryCertStorage Certificates
        {
            get
            {
                TElMemoryCertStorage Result;
                Result = GetCertificates();
                return Result;
            }
        }

        public TElMemoryCRLStorage CRLs
        {
            get
            {
                TElMemoryCRLStorage Result;
                Result = GetCRLs();
                return Result;
            }
        }

        public TElOCSPResponseStorage OCSPs
        {
            get
            {
                TElOCSPResponseStorage Result;
                Result = GetOCSPs();
                return Result;
            }
        }

        /// <summary>
        /// The getter builds a new concatenated array on each read. The setter replaces all parts
        /// with one.
        /// </summary>
        public byte[] Content
        {
            get
            {
                byte[] Result = default(byte[]);
                TElPKCS7SignedData self = this;
                Result = self.GetContent();
                return Result;
            }
            set
            {
                TElPKCS7SignedData self = this;
                self.SetContent(value);
            }
        }
        public byte[] ContentType
        {
            get
            {
                byte[] Result;
                Result = GetContentType();
                return Result;
            }
            set
            {
                SetContentType(value);
            }
        }
        public int ContentPartCount
        {
            get
            {
                int Result;
                TElPKCS7SignedData self = this;
                Result = self.GetContentPartCount();
                return Result;
            }
        }
        /// <summary>
        /// Reading this can append an empty part when there are none; see GetDataSource.
        /// </summary>
        public TElASN1DataSource DataSource
        {
            get
            {
                TElASN1DataSource Result;
                TElPKCS7SignedData self = this;
                Result = self.GetDataSource();
                return Result;
            }
        }
        /// <summary>
        /// Null until SerializeCertsAndCRLs or PreSerialize has run.
        /// </summary>
        public byte[] EncodedCertificates
        {
            get
            {
                byte[] Result;
                Result = GetEncodedCertificates();
                return Result;
            }
        }
        public byte[] EncodedCRLs
        {
            get
            {
                byte[] Result;
                Result = GetEncodedCRLs();
                return Result;
            }
        }
        /// <summary>
        /// Only valid after SerializeEnvelopedContent or PreSerialize with content serialization
        /// has run.
        /// </summary>
        public byte[] EnvelopedContentPrefix
        {
            get
            {
                byte[] Result;
                Result = GetEnvelopedContentPrefix();
                return Result;
            }
        }
        public byte[] EnvelopedContentPostfix
        {
            get
            {
                byte[] Result;
                Result = GetEnvelopedContentPostfix();
                return Result;
            }
        }

        /// <summary>
        /// The constructor sets this false and nothing shown changes it.
        /// </summary>
        public bool IsMultipart
        {
            get { return FIsMultipart; }
        }

        public byte[] RawMultipartContent
        {
            get { return FRawMultipartContent; }
        }

        /// <summary>
        /// Stored and exposed only. Unlike PreserveCachedElements, it does not steer any logic
        /// shown here.
        /// </summary>
        public bool PreserveCachedContent
        {
            get { return FPreserveCachedContent; }
            set { FPreserveCachedContent = value; }
        }

        public bool PreserveCachedElements
        {
            get { return FPreserveCachedElements; }
            set { FPreserveCachedElements = value; }
        }
    }

    /// <summary>
    /// Plain holder for digested data. Setters store copies of the given arrays, while getters
    /// return the stored arrays themselves, so a caller that changes a returned array changes this
    /// object.
    /// </summary>
    public class TElPKCS7DigestedData : TSBDisposableBase
    {
        internal int FVersion;
        internal byte[] FDigestAlgorithm;
        internal byte[] FDigestAlgorithmParams;
        internal byte[] FContent;
        internal byte[] FDigest;

        internal void SetDigestAlgorithm(byte[] V)
        {
            FDigestAlgorithm = SBUtils.__Global.CloneArray(V);
        }

        internal void SetDigestAlgorithmParams(byte[] V)
        {
            FDigestAlgorithmParams = SBUtils.__Global.CloneArray(V);
        }

        internal void SetContent(byte[] V)
        {
            FContent = SBUtils.__Global.CloneArray(V);
        }

        internal void SetDigest(byte[] V)
        {
            FDigest = SBUtils.__Global.CloneArray(V);
        }

        /// <summary>
        /// Releases the four stored arrays before the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArrays(ref FDigestAlgorithm, ref FDigestAlgorithmParams, ref FContent, ref FDigest);
            base.Destroy();
        }

        public byte[] DigestAlgorithm
        {
            get
            {
                return FDigestAlgorithm;
            }
            set
            {
                TElPKCS7DigestedData self = this;
                self.SetDigestAlgorithm(value);
            }
        }

        public byte[] DigestAlgorithmParams
        {
            get
            {
                return FDigestAlgorithmParams;
            }
            set
            {
                TElPKCS7DigestedData self = this;
                self.SetDigestAlgorithmParams(value);
            }
        }

        public byte[] Content
        {
            get
            {
                return FContent;
            }
            set
            {
                TElPKCS7DigestedData self = this;
                self.SetContent(value);
            }
        }
        public byte[] Digest
        {
            get
            {
                return FDigest;
            }
            set
            {
                TElPKCS7DigestedData self = this;
                self.SetDigest(value);
            }
        }
        public int Version
        {
            get { return FVersion; }
            set { FVersion = value; }
        }

    }

    /// <summary>
    /// Encrypted-data holder that owns its TElPKCS7EncryptedContent and relies on FOwner for
    /// encoding.
    /// </summary>
    public class TElPKCS7EncryptedData : TSBDisposableBase
    {
        internal int FVersion;
        internal TElPKCS7EncryptedContent FEncryptedContent;
        /// <summary>
        /// Not set by the constructor. SaveToBuffer dereferences it, so it must be assigned before
        /// saving.
        /// </summary>
        internal TElPKCS7Message FOwner;

        public TElPKCS7EncryptedData() : base()
        {
            // The encrypted content is created here and freed in Destroy, so callers must not free
            // the object returned by EncryptedContent.
            this.FEncryptedContent = new TElPKCS7EncryptedContent();
        }

        public override void Destroy()
        {
            object tempObject;
            tempObject = FEncryptedContent;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FEncryptedContent = (TElPKCS7EncryptedContent)tempObject;
            base.Destroy();
        }

        /// <summary>
        /// Works like TElPKCS7SignedData.SaveToBuffer, but the owner writes encrypted data. It
        /// returns false when nothing was produced or the inner save fails, and otherwise copies
        /// Size bytes into Buffer at StartIndex.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            bool Result;
            TElASN1ConstrainedTag tbsData;
            byte[] buff;
            Result = false;
            tbsData = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                FOwner.SaveEncryptedData(tbsData);
                if (tbsData.Count > 0)
                {
                    buff = null;
                    SBUtils.__Global.SetLength(ref buff, Size);
                    Result = ((TElASN1ConstrainedTag)tbsData).GetField(0).SaveToBuffer(ref buff, ref Size);
                    if (Result)
                        SBUtils.__Global.SBMove(buff, 0, Buffer, StartIndex, Size);
                    SBUtils.__Global.ReleaseArray(ref buff);
                }
            }
            finally
            {
				Object tempObject;
                tempObject = tbsData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                tbsData = (TElASN1ConstrainedTag)tempObject;
            }
            return Result;
        }

        public int Version
        {
            get { return FVersion; }
            set { FVersion = value; }
        }

        /// <summary>
        /// Read-only reference to the owned content object. Its fields can be changed in place, but
        /// it cannot be replaced.
        /// </summary>
        public TElPKCS7EncryptedContent EncryptedContent
        {
            get { return FEncryptedContent; }
        }
    }
}
