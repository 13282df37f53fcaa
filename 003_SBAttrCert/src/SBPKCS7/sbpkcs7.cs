/*
 * Holds in-memory models of three PKCS#7/CMS structures: enveloped data with its recipients and
 * originator material, compressed data split into content parts, and a signer record with its
 * digest, signature and attribute fields. Each class owns the lists, storages and attribute sets
 * it creates, and its Destroy frees them before calling the base. Enveloped data is serialized by
 * asking its owning message to write it into a temporary ASN.1 tag and then copying out the first
 * field. The signer keeps a cached DER encoding of its authenticated attributes, which is rebuilt
 * on demand or when it is explicitly recalculated.
 */
using System;
using System.Collections;

using SBUtils;
using SBCustomCertStorage;
using SBPEM;
using SBPKCS7Utils;
using SBCRLStorage;
using SBASN1;
using SBASN1Tree;
using SBStringList;
using SBTypes;
using SBRDN;
using SBX509;
using SBPKCS7Utils;

namespace SBPKCS7
{
    /// <summary>
    /// Enveloped-data model whose recipient list holds TElPKCS7Recipient objects that this instance
    /// creates in AddRecipient and frees in RemoveRecipient, Clear and Destroy.
    /// </summary>
    public class TElPKCS7EnvelopedData : TSBDisposableBase
    {
        internal int FVersion;
        internal System.Collections.ArrayList FRecipientList;
        /// <summary>
        /// Created in the constructor and freed in Destroy, but the public setter replaces it
        /// without freeing the old object.
        /// </summary>
        internal TElPKCS7EncryptedContent FEncryptedContent;
        internal int FContentEncryptionAlgorithm;
        /// <summary>
        /// Starts false in the constructor and is only stored and returned here.
        /// </summary>
        internal bool FCMSFormat;
        internal TElMemoryCertStorage FOriginatorCertificates;
        internal TElMemoryCRLStorage FOriginatorCRLs;
        internal TElPKCS7Attributes FUnprotectedAttributes;
        /// <summary>
        /// Owning message, used by SaveToBuffer to produce the encoding; it must be assigned before
        /// SaveToBuffer is called.
        /// </summary>
        internal TElPKCS7Message FOwner;

        internal int GetRecipientCount()
        {
            int Result;
            Result = FRecipientList.Count;
            return Result;
        }

        /// <summary>
        /// Empties the object without freeing its containers: each recipient is freed, the
        /// originator storages are cleared, and the unprotected attribute count is set to zero.
        /// </summary>
        internal void Clear()
        {
            // Always takes the head of the list, so the loop ends when RemoveAt has shrunk the
            // list to zero; the recipient is unlinked before it is freed, so the list never holds
            // a freed object.
            while (FRecipientList.Count > 0) {
                TElPKCS7Recipient Recipient = (FRecipientList[0] as TElPKCS7Recipient);
                FRecipientList.RemoveAt(0);
                {
                    object __tempObject1 = Recipient;
                    SBUtils.__Global.FreeAndNil(ref __tempObject1);
                    Recipient = (TElPKCS7Recipient)__tempObject1;
                }
            }

            FOriginatorCertificates.Clear();

            FOriginatorCRLs.Clear();

            FUnprotectedAttributes.Count = 0;
        }

        /// <summary>
        /// An index at or beyond the current count yields null rather than an exception.
        /// </summary>
        public TElPKCS7Recipient GetRecipient(int Index)
        {
            TElPKCS7Recipient Result;

            if (Index < FRecipientList.Count)
                Result = (FRecipientList[Index] as TElPKCS7Recipient);
            else
                Result = null;
            return Result;
        }

        public TElPKCS7EnvelopedData() : base()
        {
            FEncryptedContent = new TElPKCS7EncryptedContent();
            FRecipientList = new System.Collections.ArrayList();
            FCMSFormat = false;
            FOriginatorCertificates = new TElMemoryCertStorage(null);
            FOriginatorCRLs = new TElMemoryCRLStorage();
            FUnprotectedAttributes = new TElPKCS7Attributes();
        }

        /// <summary>
        /// Clear must run first, because it frees the recipients and needs the list, the
        /// certificate and CRL storages, and the attribute set to still exist.
        /// </summary>
        public override void Destroy()
        {
            Clear();
            {
                object __tempObject1 = FRecipientList;
                SBUtils.__Global.FreeAndNil(ref __tempObject1);
                FRecipientList = (System.Collections.ArrayList)__tempObject1;
            }

            {
                object __tempObject2 = FEncryptedContent;
                SBUtils.__Global.FreeAndNil(ref __tempObject2);
                FEncryptedContent = (TElPKCS7EncryptedContent)__tempObject2;
            }

            {
                object __tempObject3 = FOriginatorCertificates;
                SBUtils.__Global.FreeAndNil(ref __tempObject3);
                FOriginatorCertificates = (SBCustomCertStorage.TElMemoryCertStorage)__tempObject3;
            }

            {
                object __tempObject4 = FOriginatorCRLs;
                SBUtils.__Global.FreeAndNil(ref __tempObject4);
                FOriginatorCRLs = (TElMemoryCRLStorage)__tempObject4;
            }

            {
                object __tempObject5 = FUnprotectedAttributes;
                SBUtils.__Global.FreeAndNil(ref __tempObject5);
                FUnprotectedAttributes = (TElPKCS7Attributes)__tempObject5;
            }

            base.Destroy();
        }

        /// <summary>
        /// Appends a new empty recipient and returns its index, which is the position ArrayList.Add
        /// reports; for example, on an empty list the first call returns 0 and the second returns
        /// 1.
        /// </summary>
        public int AddRecipient()
        {
            int Result;
            Result = FRecipientList.Add(new TElPKCS7Recipient());
            return Result;
        }

        /// <summary>
        /// Returns false when the index is at or beyond the count; otherwise the recipient is
        /// unlinked, then freed, and later recipients move down one index.
        /// </summary>
        public bool RemoveRecipient(int Index)
        {
            bool Result;

            if (Index < FRecipientList.Count)
            {
                TElPKCS7Recipient Recipient = (FRecipientList[Index] as TElPKCS7Recipient);
                FRecipientList.RemoveAt(Index);
                {
                    object __tempObject1 = Recipient;
                    SBUtils.__Global.FreeAndNil(ref __tempObject1);
                    Recipient = (TElPKCS7Recipient)__tempObject1;
                }

                Result = true;
            }
            else
                Result = false;
            return Result;
        }

        /// <summary>
        /// Size is both input and output: on entry it sets the length of the scratch buffer, and
        /// SaveToBuffer on the field updates it, so on success it holds the number of bytes copied
        /// into Buffer at StartIndex.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            bool Result;
            TElASN1ConstrainedTag Container;
            byte[] Buf;
            Buf = null;
            Result = false;
            Container = TElASN1ConstrainedTag.CreateInstance();
            try {
                // The owning message writes the enveloped structure into the empty container; only
                // its first field is serialized below.
                FOwner.SaveEnvelopedData(Container);
                // If the owner adds nothing, Result stays false and Buffer is left untouched.
                if (Container.Count > 0) {
                    SBUtils.__Global.SetLength(ref Buf, Size);
                    Result = Container.GetField(0).SaveToBuffer(ref Buf, ref Size);
                    // Bytes reach the caller's buffer only when the encoding succeeded, so a
                    // failed call leaves Buffer as it was.
                    if (Result)
                        SBUtils.__Global.SBMove(Buf, 0, Buffer, StartIndex, Size);
                    SBUtils.__Global.ReleaseArray(ref Buf);
                }
            }
            finally
            {
                {
                    object __tempObject1 = Container;
                    SBUtils.__Global.FreeAndNil(ref __tempObject1);
                    Container = (TElASN1ConstrainedTag)__tempObject1;
                }

            }
            return Result;
        }

        public int Version 
        { 
            get { return FVersion; } 
            set { FVersion = value;} 
        }

        /// <summary>
        /// Read-only indexer published as Recipients; it has the same null-on-out-of-range
        /// behaviour as GetRecipient.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Recipients")]
        public TElPKCS7Recipient this[int Index] 
        { 
            get {
                TElPKCS7Recipient Result = GetRecipient(Index);
                return Result;
            } 
        }

        public int RecipientCount 
        { 
            get {
                int Result = GetRecipientCount();
                return Result;
            } 
        }

        public TElPKCS7EncryptedContent EncryptedContent 
        { 
            get { return FEncryptedContent; } 
            set { FEncryptedContent = value;} 
        }

        public int ContentEncryptionAlgorithm 
        { 
            get { return FContentEncryptionAlgorithm; } 
            set { FContentEncryptionAlgorithm = value;} 
        }

        public bool CMSFormat 
        { 
            get { return FCMSFormat; } 
            set { FCMSFormat = value;} 
        }

        /// <summary>
        /// The storage object itself is returned, so callers add or remove certificates on it
        /// directly; it cannot be replaced.
        /// </summary>
        public SBCustomCertStorage.TElMemoryCertStorage OriginatorCertificates 
        { 
            get { return FOriginatorCertificates; } 
        }

        public TElMemoryCRLStorage OriginatorCRLs 
        { 
            get { return FOriginatorCRLs; } 
        }

        public TElPKCS7Attributes UnprotectedAttributes 
        { 
            get { return FUnprotectedAttributes; } 
        }

    }

    /// <summary>
    /// Compressed-data model that keeps its content as an ordered list of ASN.1 data sources, all
    /// owned and freed by this instance.
    /// </summary>
    public class TElPKCS7CompressedData : TSBDisposableBase
    {
        internal int FVersion;
        internal byte[] FContentType;
        internal System.Collections.ArrayList FCompressedContentParts;
        internal TElPKCS7Message FOwner;
        /// <summary>
        /// Defaults to 65536 in the constructor and is only stored and returned in this class.
        /// </summary>
        internal int FFragmentSize;

        /// <summary>
        /// Clones the given source into a new part rather than storing it, so the caller keeps
        /// ownership of DataSource; returns the new part's index.
        /// </summary>
        internal int AddContentPart(TElASN1DataSource DataSource)
        {
            int Result;
            TElASN1DataSource Part = new TElASN1DataSource();
            DataSource.Clone(Part);
            Result = FCompressedContentParts.Add(Part);
            return Result;
        }

        /// <summary>
        /// Wraps a byte array in a new part that this object owns; returns its index.
        /// </summary>
        internal int AddContentPart(byte[] Value)
        {
            int Result;
            TElASN1DataSource Part = new TElASN1DataSource();
            Part.Init(Value);
            Result = FCompressedContentParts.Add(Part);
            return Result;
        }

        /// <summary>
        /// Frees each part and then empties the list, so the list never holds freed objects once
        /// the method returns.
        /// </summary>
        internal void ClearContentParts()
        {
            int i;

            i = 0;
            while (i < FCompressedContentParts.Count) {
                (FCompressedContentParts[i] as TElASN1DataSource).Free();
                i++;
            }

            FCompressedContentParts.Clear();
        }

        internal int GetCompressedContentPartCount()
        {
            int Result;
            Result = FCompressedContentParts.Count;
            return Result;
        }

        /// <summary>
        /// Joins the buffers of all parts in list order; with no parts the result is an empty
        /// array, and parts of 3 and 5 bytes give one 8-byte array.
        /// </summary>
        internal byte[] GetCompressedContent()
        {
            byte[] Result;
            int i;
            Result = (byte[])(SBUtils.__Global.EmptyArray());
            i = 0;
            while (i < FCompressedContentParts.Count) {
                Result = SBUtils.__Global.SBConcatArrays(Result, (FCompressedContentParts[i] as TElASN1DataSource).ToBuffer());
                i++;
            }

            return Result;
        }

        /// <summary>
        /// Replaces every existing part with a single part holding Value.
        /// </summary>
        internal void SetCompressedContent(byte[] Value)
        {
            ClearContentParts();
            AddContentPart(Value);
        }

        /// <summary>
        /// Creates an empty first part when none exists, so the result is never null; otherwise it
        /// returns the existing first part.
        /// </summary>
        internal TElASN1DataSource GetDataSource()
        {
            TElASN1DataSource Result;
            if (GetCompressedContentPartCount() == 0)
                FCompressedContentParts.Add(new TElASN1DataSource());
            Result = GetCompressedContentPart(0);
            return Result;
        }

        internal void SetContentType(byte[] V)
        {
            FContentType = SBUtils.__Global.CloneArray(V);
        }

        /// <summary>
        /// Checks both bounds, so negative or too-large indexes return null.
        /// </summary>
        internal TElASN1DataSource GetCompressedContentPart(int Index)
        {
            TElASN1DataSource Result;

            if ((Index >= 0) && (Index < FCompressedContentParts.Count))
                Result = (FCompressedContentParts[Index] as TElASN1DataSource);
            else
                Result = null;
            return Result;
        }

        public TElPKCS7CompressedData() : base()
        {
            FVersion = 0;
            FContentType = (byte[])(SBUtils.__Global.EmptyArray());
            FCompressedContentParts = new System.Collections.ArrayList();
            FFragmentSize = 65536;
            FOwner = null;
        }

        /// <summary>
        /// Parts are freed before the list that holds them.
        /// </summary>
        public override void Destroy()
        {
            ClearContentParts();
            {
                object __tempObject1 = FCompressedContentParts;
                SBUtils.__Global.FreeAndNil(ref __tempObject1);
                FCompressedContentParts = (System.Collections.ArrayList)__tempObject1;
            }

            SBUtils.__Global.ReleaseArray(ref FContentType);
            base.Destroy();
        }

        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            bool Result = false;



            return Result;
        }

        public int Version 
        { 
            get { return FVersion; } 
            set { FVersion = value;} 
        }

        public byte[] ContentType 
        { 
            get { return FContentType; } 
            set { SetContentType(value);} 
        }

        public byte[] CompressedContent 
        { 
            get {
                byte[] Result = GetCompressedContent();
                return Result;
            } 
            set { SetCompressedContent(value);} 
        }

        /// <summary>
        /// Read-only indexer published as CompressedContentParts, with null for any out-of-range
        /// index.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("CompressedContentParts")]
        public TElASN1DataSource this[int Index] 
        { 
            get {
                TElASN1DataSource Result = GetCompressedContentPart(Index);
                return Result;
            } 
        }

        public int CompressedContentPartCount 
        { 
            get {
                int Result = GetCompressedContentPartCount();
                return Result;
            } 
        }

        public int FragmentSize 
        { 
            get { return FFragmentSize; } 
            set { FFragmentSize = value;} 
        }

        /// <summary>
        /// Reading this property can add a part when the list is empty, so
        /// CompressedContentPartCount may change from 0 to 1 after the first read.
        /// </summary>
        public TElASN1DataSource DataSource 
        { 
            get {
                TElASN1DataSource Result = GetDataSource();
                return Result;
            } 
        }

    }

    /// <summary>
    /// Signer record holding the issuer, digest and signature algorithms, both attribute sets, the
    /// encrypted digest and several encoded forms; byte-array setters route through CloneArray,
    /// while getters return the stored arrays.
    /// </summary>
    public class TElPKCS7Signer : TSBDisposableBase
    {
        internal int FVersion;
        internal TElPKCS7Issuer FIssuer;
        internal byte[] FDigestAlgorithm;
        internal byte[] FDigestAlgorithmParams;
        internal TElPKCS7Attributes FAuthenticatedAttributes;
        internal TElPKCS7Attributes FUnauthenticatedAttributes;
        internal byte[] FDigestEncryptionAlgorithm;
        internal byte[] FDigestEncryptionAlgorithmParams;
        internal byte[] FEncryptedDigest;
        /// <summary>
        /// Cache of the encoded authenticated attributes; an empty or null value means it must be
        /// rebuilt by GetAuthenticatedAttributesPlain.
        /// </summary>
        internal byte[] FAuthenticatedAttributesPlain;
        internal byte[] FContent;
        internal byte[] FEncodedValue;
        internal byte[] FArchivalEncodedValue;
        /// <summary>
        /// True after construction and after Reset; Assign copies it from the source.
        /// </summary>
        internal bool FWriteNullInDigestEncryptionAlgID;

        /// <summary>
        /// Returns the cached encoding if it has any bytes; otherwise it encodes the authenticated
        /// attributes with the acSigning conversion, stores the result in the cache and returns it.
        /// </summary>
        protected byte[] GetAuthenticatedAttributesPlain()
        {
            byte[] Result;
            int i;
            TElASN1ConstrainedTag Tag;

            // Null and zero length are treated the same, so both a freshly constructed signer
            // (null) and a Reset one (empty) take the rebuild path.
            if (((!System.Object.ReferenceEquals(FAuthenticatedAttributesPlain, null)) ? ((System.Array)FAuthenticatedAttributesPlain).Length : 0) > 0)
                Result = (byte[])(SBUtils.__Global.CloneArray(FAuthenticatedAttributesPlain));
            else
            {
                Tag = TElASN1ConstrainedTag.CreateInstance();
                try {
                    SBPKCS7Utils.__Global.SaveAttributes(Tag, FAuthenticatedAttributes, SBAttributeConv.acSigning);
                    // Two passes: the first call, made with an empty buffer and i at zero, is used
                    // to learn the needed length through i; the buffer is then sized to i and the
                    // second call writes the bytes.
                    i = 0;
                    SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, i);
                    Tag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref i);
                    SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, i);
                    Tag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref i);
                }
                finally
                {
                    {
                        object __tempObject1 = Tag;
                        SBUtils.__Global.FreeAndNil(ref __tempObject1);
                        Tag = (TElASN1ConstrainedTag)__tempObject1;
                    }

                }
                // Once the cache is filled, later calls return it unchanged until it is cleared,
                // even if the attribute set has been edited in between.
                Result = (byte[])(SBUtils.__Global.CloneArray(FAuthenticatedAttributesPlain));
            }
            return Result;
        }

        protected void SetDigestAlgorithm(byte[] V)
        {
            FDigestAlgorithm = SBUtils.__Global.CloneArray(V);
        }

        protected void SetDigestAlgorithmParams(byte[] V)
        {
            FDigestAlgorithmParams = SBUtils.__Global.CloneArray(V);
        }

        protected void SetDigestEncryptionAlgorithm(byte[] V)
        {
            FDigestEncryptionAlgorithm = SBUtils.__Global.CloneArray(V);
        }

        protected void SetDigestEncryptionAlgorithmParams(byte[] V)
        {
            FDigestEncryptionAlgorithmParams = SBUtils.__Global.CloneArray(V);
        }

        protected void SetEncryptedDigest(byte[] V)
        {
            FEncryptedDigest = SBUtils.__Global.CloneArray(V);
        }

        /// <summary>
        /// Array fields start as null here; Reset sets them to empty arrays instead.
        /// </summary>
        public TElPKCS7Signer() : base()
        {
            FAuthenticatedAttributes = new TElPKCS7Attributes();
            FUnauthenticatedAttributes = new TElPKCS7Attributes();
            FIssuer = new TElPKCS7Issuer();
            FWriteNullInDigestEncryptionAlgID = true;
        }

        /// <summary>
        /// Frees both attribute sets and the issuer, then releases all nine array fields in a
        /// single call before the base destroy.
        /// </summary>
        public override void Destroy()
        {
            {
                object __tempObject1 = FAuthenticatedAttributes;
                SBUtils.__Global.FreeAndNil(ref __tempObject1);
                FAuthenticatedAttributes = (TElPKCS7Attributes)__tempObject1;
            }

            {
                object __tempObject2 = FUnauthenticatedAttributes;
                SBUtils.__Global.FreeAndNil(ref __tempObject2);
                FUnauthenticatedAttributes = (TElPKCS7Attributes)__tempObject2;
            }

            {
                object __tempObject3 = FIssuer;
                SBUtils.__Global.FreeAndNil(ref __tempObject3);
                FIssuer = (TElPKCS7Issuer)__tempObject3;
            }

            SBUtils.__Global.ReleaseArrays(ref FDigestAlgorithm, ref FDigestAlgorithmParams, ref FDigestEncryptionAlgorithm, ref FDigestEncryptionAlgorithmParams, ref FEncryptedDigest, ref FAuthenticatedAttributesPlain, ref FContent, ref FEncodedValue, ref FArchivalEncodedValue);
            base.Destroy();
        }

        /// <summary>
        /// Rebuilds the cached attribute encoding while keeping the current attribute order.
        /// </summary>
        public void RecalculateAuthenticatedAttributes()
        {
            RecalculateAuthenticatedAttributes(false);
        }

        /// <summary>
        /// Optionally sorts the attributes first; the cache is then emptied so
        /// GetAuthenticatedAttributesPlain is forced to encode again instead of returning the stale
        /// bytes.
        /// </summary>
        public void RecalculateAuthenticatedAttributes(bool Reorder)
        {
            if (Reorder)
                FAuthenticatedAttributes.SortLexicographically();
            SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
            GetAuthenticatedAttributesPlain();
        }

        /// <summary>
        /// Writes this signer into a fresh tag and then passes that tag back through
        /// ProcessSignerInfo with this signer; the save must come first because the tag starts
        /// empty.
        /// </summary>
        public void Recalculate()
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try {
                __Global.SaveSignerInfo(Tag, this);
                __Global.ProcessSignerInfo(Tag, this);
            }
            finally
            {
                {
                    object __tempObject1 = Tag;
                    SBUtils.__Global.FreeAndNil(ref __tempObject1);
                    Tag = (TElASN1ConstrainedTag)__tempObject1;
                }

            }
        }

        /// <summary>
        /// Puts every field back to its empty state while keeping the same issuer and attribute
        /// objects, which are reset or cleared in place rather than replaced.
        /// </summary>
        public void Reset()
        {
            FVersion = 0;
            FIssuer.Reset();
            FDigestAlgorithm = (byte[])(SBUtils.__Global.EmptyArray());
            FDigestAlgorithmParams = (byte[])(SBUtils.__Global.EmptyArray());
            FAuthenticatedAttributes.Clear();
            FUnauthenticatedAttributes.Clear();
            FDigestEncryptionAlgorithm = (byte[])(SBUtils.__Global.EmptyArray());
            FDigestEncryptionAlgorithmParams = (byte[])(SBUtils.__Global.EmptyArray());
            FEncryptedDigest = (byte[])(SBUtils.__Global.EmptyArray());
            FAuthenticatedAttributesPlain = (byte[])(SBUtils.__Global.EmptyArray());
            FContent = (byte[])(SBUtils.__Global.EmptyArray());
            FEncodedValue = (byte[])(SBUtils.__Global.EmptyArray());
            FArchivalEncodedValue = (byte[])(SBUtils.__Global.EmptyArray());
            FWriteNullInDigestEncryptionAlgID = true;
        }

        /// <summary>
        /// Makes this signer match Source field by field; issuer and attribute sets are filled into
        /// this signer's own objects, and arrays go through CloneArray.
        /// </summary>
        public void Assign(TElPKCS7Signer Source)
        {
            FVersion = Source.FVersion;
            FIssuer.Assign(Source.FIssuer);
            FDigestAlgorithm = (byte[])(SBUtils.__Global.CloneArray(Source.FDigestAlgorithm));
            FDigestAlgorithmParams = (byte[])(SBUtils.__Global.CloneArray(Source.FDigestAlgorithmParams));
            // Copy is called on the source with this signer's set as the target, so the direction
            // is source to this.
            Source.FAuthenticatedAttributes.Copy(FAuthenticatedAttributes);
            Source.FUnauthenticatedAttributes.Copy(FUnauthenticatedAttributes);
            FDigestEncryptionAlgorithm = (byte[])(SBUtils.__Global.CloneArray(Source.FDigestEncryptionAlgorithm));
            FDigestEncryptionAlgorithmParams = (byte[])(SBUtils.__Global.CloneArray(Source.FDigestEncryptionAlgorithmParams));
            FEncryptedDigest = (byte[])(SBUtils.__Global.CloneArray(Source.FEncryptedDigest));
            // The attribute cache is taken from Source as well, so this signer returns Source's
            // cached encoding until it is recalculated.
            FAuthenticatedAttributesPlain = (byte[])(SBUtils.__Global.CloneArray(Source.FAuthenticatedAttributesPlain));
            FContent = (byte[])(SBUtils.__Global.CloneArray(Source.FContent));
            FEncodedValue = (byte[])(SBUtils.__Global.CloneArray(Source.FEncodedValue));
            FArchivalEncodedValue = (byte[])(SBUtils.__Global.CloneArray(Source.FArchivalEncodedValue));
            FWriteNullInDigestEncryptionAlgID = Source.FWriteNullInDigestEncryptionAlgID;
        }

        public int Version 
        { 
            get { return FVersion; } 
            set { FVersion = value;} 
        }

        /// <summary>
        /// Read-only property; the issuer object is owned by the signer and edited in place.
        /// </summary>
        public TElPKCS7Issuer Issuer 
        { 
            get { return FIssuer; } 
        }

        public byte[] DigestAlgorithm 
        { 
            get { return FDigestAlgorithm; } 
            set { SetDigestAlgorithm(value);} 
        }

        public byte[] DigestAlgorithmParams 
        { 
            get { return FDigestAlgorithmParams; } 
            set { SetDigestAlgorithmParams(value);} 
        }

        public byte[] DigestEncryptionAlgorithm 
        { 
            get { return FDigestEncryptionAlgorithm; } 
            set { SetDigestEncryptionAlgorithm(value);} 
        }

        public byte[] DigestEncryptionAlgorithmParams 
        { 
            get { return FDigestEncryptionAlgorithmParams; } 
            set { SetDigestEncryptionAlgorithmParams(value);} 
        }

        /// <summary>
        /// Returns the owned set; changes to it do not update the cached encoding until
        /// RecalculateAuthenticatedAttributes is called.
        /// </summary>
        public TElPKCS7Attributes AuthenticatedAttributes 
        { 
            get { return FAuthenticatedAttributes; } 
        }

        public TElPKCS7Attributes UnauthenticatedAttributes 
        { 
            get { return FUnauthenticatedAttributes; } 
        }

        public byte[] EncryptedDigest 
        { 
            get { return FEncryptedDigest; } 
            set { SetEncryptedDigest(value);} 
        }

        /// <summary>
        /// Each read returns the value of CloneArray on the cache and may build the cache first.
        /// </summary>
        public byte[] AuthenticatedAttributesPlain 
        { 
            get {
                byte[] Result = GetAuthenticatedAttributesPlain();
                return Result;
            } 
        }

        /// <summary>
        /// Read-only here; this class only fills it through Assign and clears it through Reset.
        /// </summary>
        public byte[] Content 
        { 
            get { return FContent; } 
        }

        public byte[] EncodedValue 
        { 
            get { return FEncodedValue; } 
        }

        public byte[] ArchivalEncodedValue 
        { 
            get { return FArchivalEncodedValue; } 
        }

    }

} // namespace SBPKCS7
