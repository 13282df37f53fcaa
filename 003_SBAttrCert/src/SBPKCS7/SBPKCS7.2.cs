/*
 * Holds three disposable PKCS#7 content objects: signed-and-enveloped data, authenticated data,
 * and a timestamp paired with a CRL. The signed-and-enveloped class owns its recipient and signer
 * lists and its in-memory certificate, CRL and OCSP storages. It caches their ASN.1 encodings,
 * which SerializeCertsAndCRLs builds through the owning message's SaveCertificates and SaveCRLs
 * when PreSerialize asks for it. The authenticated-data class keeps its content as a list of
 * data-source parts that are joined on demand. It also caches the encoded authenticated attributes
 * until RecalculateAuthenticatedAttributes empties the cache and rebuilds it. Each Destroy frees
 * the items held in a list before freeing the list itself.
 */
namespace SBPKCS7
{
	using System.Collections;
	using System;
	using Utils = SBUtils;
	using PKCS7Utils = SBPKCS7Utils;
	using ASN1Tree = SBASN1Tree;
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7SignedAndEnvelopedData : SBUtils.TSBDisposableBase, IElPKCS7SignedDataCommon
	{
		/// <summary>
		/// Version number; it is only stored and returned here, with no check on its range.
		/// </summary>
		internal int FVersion;
		/// <summary>
		/// Recipients owned by this object; RemoveRecipient and Destroy free them.
		/// </summary>
		internal System.Collections.ArrayList FRecipientList;
		/// <summary>
		/// Signers owned by this object; RemoveSigner and Destroy free them.
		/// </summary>
		internal System.Collections.ArrayList FSignerList;
		/// <summary>
		/// Also holds the content type, which GetContentType and SetContentType read and write.
		/// </summary>
		internal TElPKCS7EncryptedContent FEncryptedContent;
		/// <summary>
		/// Owning message; SerializeCertsAndCRLs calls its SaveCertificates and SaveCRLs, so it
		/// must be set before serializing.
		/// </summary>
		internal TElPKCS7Message FOwner;
		internal SBCustomCertStorage.TElMemoryCertStorage FCertStorage;
		internal SBCRLStorage.TElMemoryCRLStorage FCRLStorage;
		internal SBOCSPStorage.TElOCSPResponseStorage FOCSPStorage;
		/// <summary>
		/// Cached encoding of the certificate block; null until SerializeCertsAndCRLs runs, and
		/// empty when there are no certificates.
		/// </summary>
		internal byte[] FEncodedCertificates;
		/// <summary>
		/// Cached encoding of the CRL and OCSP block, built and emptied the same way as the
		/// certificate cache.
		/// </summary>
		internal byte[] FEncodedCRLs;
		internal byte[] FEnvelopedContentPrefix;
		internal byte[] FEnvelopedContentPostfix;
		/// <summary>
		/// When true and either cache is non-empty, SerializeCertsAndCRLs keeps the caches instead
		/// of rebuilding them.
		/// </summary>
		internal bool FPreserveCachedElements;
		/// <summary>
		/// Rebuilds both caches from the current storages, unless preservation is on and either
		/// cache already holds bytes; in that case both caches stay as they are, even if one of
		/// them is empty.
		/// </summary>
		internal void SerializeCertsAndCRLs()
		{
 int Size = 0;
 byte[] SerializedCertList = null;
 if ((((FEncodedCertificates != null) ? ((System.Array)FEncodedCertificates).Length : 0) > 0
 || ((FEncodedCRLs != null) ? ((System.Array)FEncodedCRLs).Length : 0) > 0) && FPreserveCachedElements)
 return;
 // One ASN.1 tag is reused for both blocks and is freed in the finally clause.
 var ASN1 = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
 try{
  if (FCertStorage.Count > 0)
  {
   FOwner.SaveCertificates(FCertStorage, ASN1);
   // 160 is 0xA0, the context-specific constructed [0] tag that PKCS#7 uses for the certificates
   // field.
   ASN1.TagId = 160;
   // Two passes: the call with Size 0 reports the length needed, the buffer is sized to that, the
   // second call writes, and the final SetLength trims to the written length.
   Size = 0;
   ASN1.SaveToBuffer( ref SerializedCertList, 0, ref Size);
   Utils.__Global.SetLength(ref SerializedCertList, Size);
   ASN1.SaveToBuffer( ref SerializedCertList, 0, ref Size);
   Utils.__Global.SetLength(ref SerializedCertList, Size);
   // The result goes through CloneArray because SerializedCertList is reused as the working buffer
   // for the CRL block.
   FEncodedCertificates = Utils.__Global.CloneArray(SerializedCertList);
  }
  else
   FEncodedCertificates = Utils.__Global.EmptyArray();
  // Clears the certificate children so they do not end up in the CRL block.
  ASN1.Clear();
  // OCSP responses count too, so a block is written even when there are OCSP responses but no
  // CRLs.
  if (FCRLStorage.Count > 0 || FOCSPStorage.Count > 0)
  {
   FOwner.SaveCRLs(FCRLStorage, FOCSPStorage, ASN1);
   // 161 is 0xA1, the context-specific constructed [1] tag used for the crls field.
   ASN1.TagId = 161;
   // Resets Size so the first call works as a length query again, not as a write into the buffer
   // left from the certificate pass.
   Size = 0;
   ASN1.SaveToBuffer( ref SerializedCertList, 0, ref Size);
   Utils.__Global.SetLength(ref SerializedCertList, Size);
   ASN1.SaveToBuffer( ref SerializedCertList, 0, ref Size);
   Utils.__Global.SetLength(ref SerializedCertList, Size);
   FEncodedCRLs = Utils.__Global.CloneArray(SerializedCertList);
  }
  else
   FEncodedCRLs = Utils.__Global.EmptyArray();
 }finally{object tmp = ASN1; Utils.__Global.FreeAndNil(ref tmp); ASN1 = (SBASN1Tree.TElASN1ConstrainedTag)tmp;}
		}
		/// <summary>
		/// The content type is stored on the encrypted content object, not on this class.
		/// </summary>
		internal byte[] GetContentType()
		{
 return FEncryptedContent.FContentType;
		}
		
		/// <summary>
		/// The explicit interface members forward to the internal accessors, so both paths return
		/// the same objects.
		/// </summary>
		byte[] IElPKCS7SignedDataCommon.GetContentType()
		{
			return GetContentType();
		}
		
		internal void SetContentType( byte[] V)
		{
 FEncryptedContent.FContentType = Utils.__Global.CloneArray(V);
		}
		
		void IElPKCS7SignedDataCommon.SetContentType( byte[] V)
		{
			SetContentType( V);
		}
		
		internal SBCustomCertStorage.TElMemoryCertStorage GetCertificates()
		{
 return FCertStorage;
		}
		
		SBCustomCertStorage.TElMemoryCertStorage IElPKCS7SignedDataCommon.GetCertificates()
		{
			return GetCertificates();
		}
		
		internal SBCRLStorage.TElMemoryCRLStorage GetCRLs()
		{
 return FCRLStorage;
		}
		
		SBCRLStorage.TElMemoryCRLStorage IElPKCS7SignedDataCommon.GetCRLs()
		{
			return GetCRLs();
		}
		
		internal SBOCSPStorage.TElOCSPResponseStorage GetOCSPs()
		{
 return FOCSPStorage;
		}
		
		SBOCSPStorage.TElOCSPResponseStorage IElPKCS7SignedDataCommon.GetOCSPs()
		{
			return GetOCSPs();
		}
		
		internal byte[] GetEncodedCertificates()
		{
 return FEncodedCertificates;
		}
		
		byte[] IElPKCS7SignedDataCommon.GetEncodedCertificates()
		{
			return GetEncodedCertificates();
		}
		
		internal byte[] GetEncodedCRLs()
		{
 return FEncodedCRLs;
		}
		
		byte[] IElPKCS7SignedDataCommon.GetEncodedCRLs()
		{
			return GetEncodedCRLs();
		}
		
		internal byte[] GetEnvelopedContentPrefix()
		{
 return FEnvelopedContentPrefix;
		}
		
		byte[] IElPKCS7SignedDataCommon.GetEnvelopedContentPrefix()
		{
			return GetEnvelopedContentPrefix();
		}
		
		internal byte[] GetEnvelopedContentPostfix()
		{
 return FEnvelopedContentPostfix;
		}
		
		byte[] IElPKCS7SignedDataCommon.GetEnvelopedContentPostfix()
		{
			return GetEnvelopedContentPostfix();
		}
		
		internal int GetSignerCount()
		{
 return FSignerList.Count;
		}
		
		int IElPKCS7SignedDataCommon.GetSignerCount()
		{
			return GetSignerCount();
		}
		
		internal int GetRecipientCount()
		{
 return FRecipientList.Count;
		}
		
		/// <summary>
		/// Creates every owned object; the encoded certificate and CRL caches stay null until
		/// serialized, while the prefix and postfix start empty.
		/// </summary>
		public TElPKCS7SignedAndEnvelopedData() : base()
		{
 FEncryptedContent = new TElPKCS7EncryptedContent();
 FCertStorage = new SBCustomCertStorage.TElMemoryCertStorage(null);
 FCRLStorage = new SBCRLStorage.TElMemoryCRLStorage();
 FOCSPStorage = new SBOCSPStorage.TElOCSPResponseStorage();
 FPreserveCachedElements = false;
 FRecipientList = new System.Collections.ArrayList();
 FSignerList = new System.Collections.ArrayList();
 FEnvelopedContentPrefix = Utils.__Global.EmptyArray();
 FEnvelopedContentPostfix = Utils.__Global.EmptyArray();
		}
		
		/// <summary>
		/// Frees the encrypted content, then each recipient and signer, then the lists, storages
		/// and cached arrays, before the base Destroy runs.
		/// </summary>
		public override void Destroy()
		{
 object tmp;
 tmp = FEncryptedContent; Utils.__Global.FreeAndNil(ref tmp); FEncryptedContent = (TElPKCS7EncryptedContent)tmp;
 // Frees and removes the front item until the list is empty, so no freed object stays in the list.
 while (true)
 {
  if (FRecipientList.Count <= 0)
   break;
  (FRecipientList[0] as TElPKCS7Recipient ).Free();
  FRecipientList.RemoveAt(0);
 }
 while (true)
 {
  if (FSignerList.Count <= 0)
   break;
  (FSignerList[0] as TElPKCS7Signer).Free();
  FSignerList.RemoveAt(0);
 }
 tmp = FCertStorage; Utils.__Global.FreeAndNil(ref tmp); FCertStorage = (SBCustomCertStorage.TElMemoryCertStorage)tmp;
 tmp = FCRLStorage; Utils.__Global.FreeAndNil(ref tmp); FCRLStorage = (SBCRLStorage.TElMemoryCRLStorage)tmp;
 tmp = FOCSPStorage; Utils.__Global.FreeAndNil(ref tmp); FOCSPStorage = (SBOCSPStorage.TElOCSPResponseStorage)tmp;
 tmp = FRecipientList; Utils.__Global.FreeAndNil(ref tmp); FRecipientList = (System.Collections.ArrayList)tmp;
 tmp = FSignerList; Utils.__Global.FreeAndNil(ref tmp); FSignerList = (System.Collections.ArrayList)tmp;
 Utils.__Global.ReleaseArrays(ref FEncodedCertificates, ref FEncodedCRLs, ref FEnvelopedContentPrefix, ref FEnvelopedContentPostfix);
 base.Destroy();
		}
		
		/// <summary>
		/// Returns null when Index is at or past the recipient count.
		/// </summary>
		public TElPKCS7Recipient GetRecipient( int Index)
		{
			TElPKCS7Recipient result;
 if (Index < FRecipientList.Count)
 {
  result = FRecipientList[Index] as TElPKCS7Recipient;
 }
 else
 {
  result = null;
 }
 return result;
		}
		
		public TElPKCS7Signer GetSigner( int Index)
		{
			TElPKCS7Signer result;
 if (Index < FSignerList.Count)
 {
  result = FSignerList[Index] as TElPKCS7Signer;
 }
 else
 {
  result = null;
 }
 return result;
		}
		
		/// <summary>
		/// Returns the new recipient's position from ArrayList.Add, for example 0 for the first
		/// one; the caller fetches it with GetRecipient to fill it in.
		/// </summary>
		public int AddRecipient()
		{
			int result;
 var Recipient = new TElPKCS7Recipient();
 result = FRecipientList.Add( Recipient);
 return result;
		}
		
		public int AddSigner()
		{
			int result;
 var Signer = new TElPKCS7Signer();
 result = FSignerList.Add( Signer);
 return result;
		}
		
		/// <summary>
		/// Frees the recipient and removes it, so every later recipient moves down one index; it
		/// returns false when Index is at or past the count.
		/// </summary>
		public bool RemoveRecipient( int Index)
		{
			bool result;
 if (Index < FRecipientList.Count)
 {
  (FRecipientList[Index] as TElPKCS7Recipient ).Free();
  FRecipientList.RemoveAt(Index);
  result = true;
 }
 else
 {
  result = false;
 }
 return result;
		}
		
		/// <summary>
		/// Same rules as RemoveRecipient, applied to the signer list.
		/// </summary>
		public bool RemoveSigner( int Index)
		{
			bool result;
 if (Index < FSignerList.Count)
 {
  (FSignerList[Index] as TElPKCS7Signer).Free();
  FSignerList.RemoveAt(Index);
  result = true;
 }
 else
 {
  result = false;
 }
 return result;
		}
		
		/// <summary>
		/// When SerializeCertsAndCrls is true, refreshes the cached certificate and CRL encodings
		/// subject to PreserveCachedElements.
		/// </summary>
		public void PreSerialize( bool SerializeContent, bool SerializeCertsAndCrls)
		{
 if (SerializeCertsAndCrls)
  SerializeCertsAndCRLs();
		}
		
		
		public int Version
		{
			get
			{
				return FVersion;
			}
			
			set
			{
 FVersion = value;
			}
		}
		
		public byte[] ContentType
		{
			get
			{
				return GetContentType();
			}
			
			set
			{
				SetContentType(value);
			}
		}
		
		/// <summary>
		/// IndexerName exposes this indexer as Recipients to other .NET languages.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Recipients")]
		public TElPKCS7Recipient this[ int Index]
		{
			get
			{
				return GetRecipient(Index);
			}
		}

		/// <summary>
		/// A method, because the class already has an indexer for recipients.
		/// </summary>
		public TElPKCS7Signer get_Signers(int Index)
		{
			return GetSigner(Index);
		}
		
		public int RecipientCount
		{
			get
			{
				return GetRecipientCount();
			}
		}

		public TElPKCS7EncryptedContent EncryptedContent
		{
			get
			{
				return FEncryptedContent;
			}
		}

		public SBCustomCertStorage.TElMemoryCertStorage Certificates
		{
			get
			{
				return GetCertificates();
			}
		}

		public SBCRLStorage.TElMemoryCRLStorage CRLs
		{
			get
			{
				return GetCRLs();
			}
		}

		public SBOCSPStorage.TElOCSPResponseStorage OCSPs
		{
			get
			{
				return GetOCSPs();
			}
		}
		
		/// <summary>
		/// Returns the cached array itself; it stays null before the first serialization.
		/// </summary>
		public byte[] EncodedCertificates
		{
			get
			{
				return GetEncodedCertificates();
			}
		}
		
		public byte[] EncodedCRLs
		{
			get
			{
				return GetEncodedCRLs();
			}
		}
		
		public byte[] EnvelopedContentPrefix
		{
			get
			{
				return GetEnvelopedContentPrefix();
			}
		}
		
		public byte[] EnvelopedContentPostfix
		{
			get
			{
				return GetEnvelopedContentPostfix();
			}
		}
		
		public int SignerCount
		{
			get
			{
				return GetSignerCount();
			}
		}
		
		/// <summary>
		/// Read by SerializeCertsAndCRLs to decide whether to keep non-empty caches.
		/// </summary>
		public bool PreserveCachedElements
		{
			get
			{
				return FPreserveCachedElements;
			}
			
			set
			{
 FPreserveCachedElements = value;
			}
		}
	}
	/// <summary>
	/// Represents an authenticated (*.p7m) PKCS#7 message.
	///  </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7AuthenticatedData : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Version number, set to 0 by the constructor.
		/// </summary>
		internal int FVersion;
		/// <summary>
		/// Created as an in-memory storage by the constructor and freed by Destroy.
		/// </summary>
		internal SBCustomCertStorage.TElCustomCertStorage FOriginatorCerts;
		internal byte[] FMacAlgorithm;
		internal byte[] FMacAlgorithmParams;
		internal byte[] FDigestAlgorithm;
		internal byte[] FDigestAlgorithmParams;
		internal byte[] FContentType;
		/// <summary>
		/// Content split into TElASN1DataSource parts owned by this object; GetContent joins them
		/// in order.
		/// </summary>
		internal System.Collections.ArrayList FContentParts;
		internal PKCS7Utils.TElPKCS7Attributes FAuthenticatedAttributes;
		internal PKCS7Utils.TElPKCS7Attributes FUnauthenticatedAttributes;
		internal byte[] FMac;
		internal System.Collections.ArrayList FRecipientList;
		/// <summary>
		/// Cached encoding of the authenticated attributes; when it is empty, the next read
		/// rebuilds it.
		/// </summary>
		internal byte[] FAuthenticatedAttributesPlain;
		/// <summary>
		/// Each setter stores the value that CloneArray returns for its argument.
		/// </summary>
		internal void SetMacAlgorithm( byte[] V)
		{
 FMacAlgorithm = Utils.__Global.CloneArray(V);
		}
		
		internal void SetMacAlgorithmParams( byte[] V)
		{
 FMacAlgorithmParams = Utils.__Global.CloneArray(V);
		}
		
		internal void SetDigestAlgorithm( byte[] V)
		{
 FDigestAlgorithm = Utils.__Global.CloneArray(V);
		}
		
		internal void SetDigestAlgorithmParams( byte[] V)
		{
 FDigestAlgorithmParams = Utils.__Global.CloneArray(V);
		}
		
		internal void SetContentType( byte[] V)
		{
 FContentType = Utils.__Global.CloneArray(V);
		}
		
		internal void SetMac( byte[] V)
		{
 FMac = Utils.__Global.CloneArray(V);
		}
		
		internal int GetRecipientCount()
		{
			int result;
 result = FRecipientList.Count;
 return result;
		}
		
		/// <summary>
		/// Returns the cache when it is non-empty; otherwise it encodes FAuthenticatedAttributes,
		/// stores that in the cache, and returns a CloneArray of it rather than the cache array.
		/// </summary>
		internal byte[] GetAuthenticatedAttributesPlain()
		{
			byte[] result;
 if (((FAuthenticatedAttributesPlain != null) ? ((System.Array)FAuthenticatedAttributesPlain).Length : 0) > 0)
 {
  result = Utils.__Global.CloneArray(FAuthenticatedAttributesPlain);
 }
 else
 {
  var Tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance(); try {
   // 49 is 0x31, the universal constructed SET tag used for the attribute set.
   PKCS7Utils.__Global.SaveAttributes(Tag, FAuthenticatedAttributes, 49);
   var Size = 0;
   // Same two-pass sizing as in the signed-and-enveloped serializer: the first call gets the
   // length, the second writes.
   Utils.__Global.SetLength(ref FAuthenticatedAttributesPlain, Size);
   Tag.SaveToBuffer( ref FAuthenticatedAttributesPlain, ref Size);
   Utils.__Global.SetLength(ref FAuthenticatedAttributesPlain, Size);
   Tag.SaveToBuffer( ref FAuthenticatedAttributesPlain, ref Size);
  }finally{object tmp = Tag; Utils.__Global.FreeAndNil(ref tmp); Tag = (SBASN1Tree.TElASN1ConstrainedTag)tmp;}
  result = Utils.__Global.CloneArray(FAuthenticatedAttributesPlain);
 }
 return result;
		}
		
		/// <summary>
		/// Fills a new data source through DataSource.Clone and adds that one to the list, so the
		/// list owns a separate object from the caller's.
		/// </summary>
		internal int AddContentPart( ASN1Tree.TElASN1DataSource DataSource)
		{
			int result;
 var TmpDataSource = new SBASN1Tree.TElASN1DataSource();
 DataSource.Clone(TmpDataSource);
 result = FContentParts.Add( TmpDataSource);
 return result;
		}
		
		/// <summary>
		/// Wraps the whole buffer in a new part and returns its index.
		/// </summary>
		internal int AddContentPart( byte[] Value)
		{
			int result;
 var PartObject = new SBASN1Tree.TElASN1DataSource();
 PartObject.Init(Value);
 result = FContentParts.Add( PartObject);
 return result;
		}
		
		/// <summary>
		/// Wraps Size bytes from StartIndex; for example, StartIndex 4 and Size 10 cover bytes 4 to
		/// 13.
		/// </summary>
		internal int AddContentPart( byte[] Buffer, int StartIndex, int Size)
		{
			int result;
 var PartObject = new SBASN1Tree.TElASN1DataSource();
 PartObject.Init(Buffer, StartIndex, Size);
 result = FContentParts.Add( PartObject);
 return result;
		}
		
		/// <summary>
		/// Frees each part, then empties the list; with no parts, stop is -1 and the loop body is
		/// skipped.
		/// </summary>
		internal void ClearContentParts()
		{
			int I;
			int stop = FContentParts.Count - 1;
 I = 0;
 if (I <= stop) do {
  (FContentParts[I] as SBASN1Tree.TElASN1DataSource ).Free();
 }
 while (I++ != stop);
 FContentParts.Clear();
		}
		
		internal int GetContentPartCount()
		{
			int result;
 result = FContentParts.Count;
 return result;
		}
		
		/// <summary>
		/// Concatenates each part's ToBuffer output in list order, so parts of 3 and 5 bytes give 8
		/// bytes; with no parts, the result is an empty array.
		/// </summary>
		internal byte[] GetContent()
		{
			byte[] result;
			TElPKCS7AuthenticatedData Self;
			byte[] TmpResult = null;
			int I;
			byte[] TmpArr;
			Self = this;
 TmpResult = Utils.__Global.EmptyArray();
			int stop = Self.ContentPartCount - 1;
			I = 0;
 if (I <= stop) do {
  // Keeps the previous intermediate array so it can be released once the larger concatenation
  // replaces it.
  TmpArr = TmpResult;
  TmpResult = Utils.__Global.SBConcatArrays(TmpResult, Self.get_ContentParts(I).ToBuffer());
  Utils.__Global.ReleaseArray(ref TmpArr);
 }
 while (I++ != stop);
  result = TmpResult;
 return result;
		}
		
		/// <summary>
		/// Replaces all existing parts with a single part built from Value.
		/// </summary>
		internal void SetContent( byte[] Value)
		{
			TElPKCS7AuthenticatedData Self;
			Self = this;
 Self.ClearContentParts();
 Self.AddContentPart(Value);
		}
		
		/// <summary>
		/// Adds an empty part when none exist, so the first part is always there to return and to
		/// fill.
		/// </summary>
		internal SBASN1Tree.TElASN1DataSource GetDataSource()
		{
			SBASN1Tree.TElASN1DataSource result;
			TElPKCS7AuthenticatedData Self;
			Self = this;
 if (Self.GetContentPartCount() == 0)
 {
  var TmpDataSource = new SBASN1Tree.TElASN1DataSource();
  FContentParts.Add( TmpDataSource);
 }
 result = Self.GetContentPart(0);
 return result;
		}
		
		/// <summary>
		/// Returns null for negative indexes or indexes at or past the count.
		/// </summary>
		public TElPKCS7Recipient GetRecipient( int Index)
		{
			TElPKCS7Recipient Result;
 if ((Index >= 0) 
 && (Index < FRecipientList.Count))
 {
  Result = FRecipientList[Index] as TElPKCS7Recipient;
 }
 else
 {
  Result = null;
 }
 return Result;
		}
		
		/// <summary>
		/// No range check here; an out-of-range Index makes the ArrayList indexer throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public SBASN1Tree.TElASN1DataSource GetContentPart( int Index)
		{
			SBASN1Tree.TElASN1DataSource result;
 result = FContentParts[Index] as SBASN1Tree.TElASN1DataSource;
 return result;
		}
		
		/// <summary>
		/// Algorithm, content type, MAC and attribute-cache arrays stay null until they are set or
		/// built.
		/// </summary>
		public TElPKCS7AuthenticatedData() : base()
		{
 FRecipientList = new System.Collections.ArrayList();
 FAuthenticatedAttributes = new PKCS7Utils.TElPKCS7Attributes();
 FUnauthenticatedAttributes = new PKCS7Utils.TElPKCS7Attributes();
 FOriginatorCerts = new SBCustomCertStorage.TElMemoryCertStorage(null);
 FContentParts = new System.Collections.ArrayList();
 FVersion = 0;
		}
		
		/// <summary>
		/// RemoveRecipient(0) frees each recipient in turn until the count reaches zero.
		/// </summary>
		public override void Destroy()
		{
			TElPKCS7AuthenticatedData Self;
			Self = this;
 while (true)
 {
  if (Self.RecipientCount <= 0)
   break;
  Self.RemoveRecipient(0);
 }
 Self.ClearContentParts();
 {object tmp = FContentParts; Utils.__Global.FreeAndNil(ref tmp); FContentParts = (System.Collections.ArrayList)tmp;}
 {object tmp = FRecipientList; Utils.__Global.FreeAndNil(ref tmp); FRecipientList = (System.Collections.ArrayList)tmp;}
 {object tmp = FAuthenticatedAttributes; Utils.__Global.FreeAndNil(ref tmp); FAuthenticatedAttributes = (PKCS7Utils.TElPKCS7Attributes)tmp;}
 {object tmp = FUnauthenticatedAttributes; Utils.__Global.FreeAndNil(ref tmp); FUnauthenticatedAttributes = (PKCS7Utils.TElPKCS7Attributes)tmp;}
 {object tmp = FOriginatorCerts; Utils.__Global.FreeAndNil(ref tmp); FOriginatorCerts = (SBCustomCertStorage.TElCustomCertStorage)tmp;}
 Utils.__Global.ReleaseArrays(ref FMacAlgorithm, ref FMacAlgorithmParams, ref FDigestAlgorithm, ref FDigestAlgorithmParams, ref FContentType, ref FMac, ref FAuthenticatedAttributesPlain);
 base.Destroy();
		}
		
		public int AddRecipient()
		{
			int result;
 var Recipient = new TElPKCS7Recipient();
 result = FRecipientList.Add( Recipient);
 return result;
		}
		
		public bool RemoveRecipient( int Index)
		{
			bool result;
 if ((Index >= 0) 
 && (Index < FRecipientList.Count))
 {
  (FRecipientList[Index] as TElPKCS7Recipient ).Free();
  FRecipientList.RemoveAt(Index);
  result = true;
 }
 else
 {
  result = false;
 }
 return result;
		}
		
		/// <summary>
		/// Empties the cache and rebuilds it from the current attributes; without this, edits to
		/// AuthenticatedAttributes made after the first read are not reflected in
		/// AuthenticatedAttributesPlain.
		/// </summary>
		public void RecalculateAuthenticatedAttributes()
		{
			TElPKCS7AuthenticatedData self;
			self = this;
 Utils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
 self.GetAuthenticatedAttributesPlain();
		}
		
		
		public int Version
		{
			get
			{
				return FVersion;
			}
			
			set
			{
 FVersion = value;
			}
		}
		
		public SBCustomCertStorage.TElCustomCertStorage OriginatorCerts
		{
			get
			{
				return FOriginatorCerts;
			}
		}
		
		[System.Runtime.CompilerServices.IndexerName("Recipients")]
		public TElPKCS7Recipient this[ int Index]
		{
			get
			{
				return GetRecipient(Index);
			}
		}

		public SBASN1Tree.TElASN1DataSource get_ContentParts(int Index)
		{
			return GetContentPart(Index);
		}
		
		public int RecipientCount
		{
			get
			{
				return GetRecipientCount();
			}
		}
		
		/// <summary>
		/// The getter returns the stored array itself, while the setter stores what CloneArray
		/// returns.
		/// </summary>
		public byte[] MacAlgorithm
		{
			get
			{
				return FMacAlgorithm;
			}
			
			set
			{
				SetMacAlgorithm(value);
			}
		}
		
		public byte[] DigestAlgorithm
		{
			get
			{
				return FDigestAlgorithm;
			}
			
			set
			{
				SetDigestAlgorithm(value);
			}
		}
		
		public byte[] ContentType
		{
			get
			{
				return FContentType;
			}
			
			set
			{
				SetContentType(value);
			}
		}
		
		/// <summary>
		/// Reading joins all parts into a new array; writing replaces them with one part.
		/// </summary>
		public byte[] Content
		{
			get
			{
				return GetContent();
			}
			
			set
			{
				SetContent(value);
			}
		}

		public PKCS7Utils.TElPKCS7Attributes AuthenticatedAttributes
		{
			get
			{
				return FAuthenticatedAttributes;
			}
		}

		public PKCS7Utils.TElPKCS7Attributes UnauthenticatedAttributes
		{
			get
			{
				return FUnauthenticatedAttributes;
			}
		}
		
		public byte[] Mac
		{
			get
			{
				return FMac;
			}
			
			set
			{
				SetMac(value);
			}
		}
		
		/// <summary>
		/// Returns the cached encoding when present, otherwise builds it from the current
		/// attributes.
		/// </summary>
		public byte[] AuthenticatedAttributesPlain
		{
			get
			{
				return GetAuthenticatedAttributesPlain();
			}
		}
		
		public int ContentPartCount
		{
			get
			{
				return GetContentPartCount();
			}
		}
		
		/// <summary>
		/// Creates an empty first part on demand, so reading this property can add one to
		/// ContentPartCount.
		/// </summary>
		public SBASN1Tree.TElASN1DataSource DataSource
		{
			get
			{
				return GetDataSource();
			}
		}
	}
	/// <summary>
	/// This object associates a timestamp issued by Timestamping Authority with a Certificate Revocation List.
	///  </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7TimestampAndCRL : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Raw encodings stored as given through CloneArray; nothing here parses or checks them.
		/// </summary>
		internal byte[] FEncodedTimestamp;
		internal byte[] FEncodedCRL;
		internal byte[] FEncodedValue;
		/// <summary>
		/// Each setter stores what CloneArray returns for the given array.
		/// </summary>
		internal void SetEncodedTimestamp( byte[] V)
		{
 FEncodedTimestamp = Utils.__Global.CloneArray(V);
		}
		
		internal void SetEncodedCRL( byte[] V)
		{
 FEncodedCRL = Utils.__Global.CloneArray(V);
		}
		
		internal void SetEncodedValue( byte[] V)
		{
 FEncodedValue = Utils.__Global.CloneArray(V);
		}
		
		/// <summary>
		/// Constructs an instance of the TElPKCS7TimestampAndCRL class.
		///  </summary>
		public TElPKCS7TimestampAndCRL() : base()
		{
 // All three start empty rather than null.
 FEncodedCRL = Utils.__Global.EmptyArray();
 FEncodedTimestamp = Utils.__Global.EmptyArray();
 FEncodedValue = Utils.__Global.EmptyArray();
		}
		
		/// <summary>
		/// Use the Destroy method to destroy an instance of the TElPKCS7TimestampAndCRL class.
		///  </summary>
		public override void Destroy()
		{
 // Releases the three encodings before the base class teardown.
 Utils.__Global.ReleaseArrays(ref FEncodedCRL, ref FEncodedTimestamp, ref FEncodedValue);
 base.Destroy();
		}

		public byte[] EncodedTimestamp
		{
			get
			{
				return FEncodedTimestamp;
			}

			set
			{
				SetEncodedTimestamp(value);
			}
		}

		public byte[] EncodedCRL
		{
			get
			{
				return FEncodedCRL;
			}

			set
			{
				SetEncodedCRL(value);
			}
		}
		
		public byte[] EncodedValue
		{
			get
			{
				return FEncodedValue;
			}
			
			set
			{
				SetEncodedValue(value);
			}
		}
	}
}
