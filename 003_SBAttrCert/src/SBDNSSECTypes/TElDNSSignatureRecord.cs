/*
 * Holds the fields of a DNSSEC signature record: covered type, algorithm, label count, original
 * TTL, validity window, key tag, signer name and signature bytes. Read parses these fields from
 * the raw data, and Prepare rebuilds the data from every field except the signature. Validate
 * checks the algorithm, the owner and signer names, the label count and the current time against
 * the window, returning 0 or an error code. It does not examine the signature bytes. The
 * CoveredCode and CoveredType setters keep the code and the enum in step.
 */
using System;
using SBUtils;
using SBDNSSECUtils;

namespace SBDNSSECTypes
{
	public class TElDNSSignatureRecord : TElDNSResourceRecord
	{
		protected internal byte FAlgorithm = 0;
		/// <summary>
		/// The numeric form of FCoveredType; SetCoveredCode and SetCoveredType update the two
		/// together.
		/// </summary>
		protected internal ushort FCoveredCode = 0;
		protected internal TSBDNSResourceType FCoveredType = TSBDNSResourceType.dnsUnknownResource;
		protected internal DateTime FExpiration = new DateTime(0);
		protected internal DateTime FInception = new DateTime(0);
		protected internal ushort FKeyTag = 0;
		protected internal byte FLabels = 0;
		protected internal uint FOriginalTTL = 0;
		protected internal byte[] FSignature = (byte[])((null));
		protected internal string FSigner = (string)("");

		/// <summary>
		/// Maps the code to the enum only when the code changes, so the pair stays consistent.
		/// </summary>
		protected internal void SetCoveredCode(ushort Value)
		{
			if (FCoveredCode != Value) 
			{
				FCoveredType = SBDNSSECUtils.Unit.ResourceCodeToType(Value);
				FCoveredCode = Value;
			}
		}

		protected internal void SetCoveredType(TSBDNSResourceType Value)
		{
			if (FCoveredType != Value) 
			{
				FCoveredCode = SBDNSSECUtils.Unit.ResourceTypeToCode(Value);
				FCoveredType = Value;
			}
		}

		/// <summary>
		/// Stores a copy of the caller's array.
		/// </summary>
		protected internal void SetSignature(byte[] V)
		{
			FSignature = (byte[])SBUtils.Unit.CloneArray(V);
		}
		
		public TElDNSSignatureRecord() : base()
		{
			FAlgorithm = 0;
			FCoveredCode = 0;
			FCoveredType = TSBDNSResourceType.dnsUnknownResource;
			FExpiration = new DateTime(0);
			FInception = new DateTime(0);
			FKeyTag = 0;
			FLabels = 0;
			FOriginalTTL = 0;
			SBUtils.Unit.SetLength(ref FSignature, 0);
			FSigner = "";
			ResourceType = TSBDNSResourceType.dnsSignature;
		}
		
		public override void Destroy()
		{
			SBUtils.Unit.ReleaseArray(ref FSignature);
			base.Destroy();
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if ((Source as TElDNSSignatureRecord != null)) 
			{
				FAlgorithm = (Source as TElDNSSignatureRecord).FAlgorithm;
				FCoveredCode = (Source as TElDNSSignatureRecord).FCoveredCode;
				FCoveredType = (Source as TElDNSSignatureRecord).FCoveredType;
				FExpiration = (Source as TElDNSSignatureRecord).FExpiration;
				FInception = (Source as TElDNSSignatureRecord).FInception;
				FKeyTag = (Source as TElDNSSignatureRecord).FKeyTag;
				FLabels = (Source as TElDNSSignatureRecord).FLabels;
				FOriginalTTL = (Source as TElDNSSignatureRecord).FOriginalTTL;
				FSignature = (byte[])SBUtils.Unit.CloneArray((Source as TElDNSSignatureRecord).FSignature);
				FSigner = (Source as TElDNSSignatureRecord).FSigner;
			}
		}

		/// <summary>
		/// Rebuilds FData as 18 fixed bytes followed by the signer name, without the signature. The
		/// length adds the signer name length plus two for its wire form. Expiration and inception
		/// are written as Unix seconds cast to 32 bits.
		/// </summary>
		public override void Prepare(string CanonicalName, uint AOriginalTTL)
		{	
			int I;
			I = 18 + ((FSigner == null) ? ((int)(0)) : ((int)FSigner.Length)) + 2;
			SBUtils.Unit.SetLength(ref FData, I);
			I = 0;
			SBUtils.Unit.SwapUInt16(FCoveredCode, ref FData, ref I);
			FData[I] = FAlgorithm;
			I++;
			FData[I] = FLabels;
			I++;
			SBUtils.Unit.SwapUInt32(FOriginalTTL, ref FData, ref I);
			SBUtils.Unit.SwapUInt32((uint)SBUtils.Unit.DateTimeToUnixTime(FExpiration), ref FData, ref I);
			SBUtils.Unit.SwapUInt32((uint)SBUtils.Unit.DateTimeToUnixTime(FInception), ref FData, ref I);
			SBUtils.Unit.SwapUInt16(FKeyTag, ref FData, ref I);
			SBDNSSECUtils.Unit.WriteDomainName((System.String)(FSigner), ref FData, ref I);
		}

		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			ushort I;
			base.Read(Buffer, ref Offset);
			// 19 bytes are the 18-byte fixed part plus at least one byte of signer name. Shorter
			// data raises error 42811.
			if (((FData == null) ? ((int)(0)) : ((int)FData.Length)) < 19) 
			{
				throw new EElDNSSECError(string.Format("Invalid Signature (RRSIG) record data size: {0} (expected at least 19 bytes)", new
					object[]{(FData == null) ? ((int)(0)) : ((int)FData.Length)}), 42811, 0);
			}
			// Set through the property so that FCoveredType is updated as well.
			CoveredCode = SBUtils.Unit.SwapUInt16(FData, 0);
			FAlgorithm = FData[2];
			FLabels = FData[3];
			// Offsets: 4 holds the original TTL, 8 expiration, 12 inception, 16 the key tag and 18
			// the signer name. Each time is a 32-bit Unix value.
			FOriginalTTL = SBUtils.Unit.SwapUInt32(FData, 4);
			FExpiration = SBUtils.Unit.UnixTimeToDateTime(SBUtils.Unit.SwapUInt32(FData, 8));
			FInception = SBUtils.Unit.UnixTimeToDateTime(SBUtils.Unit.SwapUInt32(FData, 12));
			FKeyTag = SBUtils.Unit.SwapUInt16(FData, 16);
			I = 18;
			FSigner = SBDNSSECUtils.Unit.ReadDomainName(FData, ref I);
			// Everything after the signer name is the signature, so 19 + n bytes with a one-byte
			// name leave n signature bytes.
			SBUtils.Unit.SetLength(ref FSignature, ((FData == null) ? ((int)(0)) : ((int)FData.Length)) - I);
			SBUtils.Unit.SBMove(FData, I, FSignature, 0, ((FSignature == null) ? ((int)(0)) : ((int)FSignature.Length)));
		}

		/// <summary>
		/// Algorithm numbers that Validate accepts; any other number gives 42773.
		/// </summary>
		private static readonly byte[] SupportedAlgorithms = new byte[]{1, 3, 5, 6, 7, 8, 10};

		public int Validate()
		{
			int result;
			DateTime N;
			if (Array.IndexOf(SupportedAlgorithms, FAlgorithm) < 0) 
			{
				result = 42773;
				return result;
			}
			// The owner name must lie under the signer's name; otherwise the result is 42770.
			if (SBDNSSECUtils.Unit.IsSubdomain(Name, Signer) == false) 
			{
				result = 42770;
				return result;
			}
			int CL;
			CL = SBDNSSECUtils.Unit.LabelCount(Name);
			// Labels may not exceed the owner's label count. With CL = 3, a Labels value of 3
			// passes and 4 gives 42770. A negative count also fails.
			if ((CL < FLabels) || (CL < 0)) 
			{
				result = 42770;
				return result;
			}
			// N is the current UTC time, compared directly with the stored values. Expiration is
			// checked first, so a time that is both past expiration and before inception reports
			// 42771.
			N = SBUtils.Unit.UTCNow();
			if (N > FExpiration) 
			{
				result = 42771;
				return result;
			}
			if (N < FInception) 
			{
				result = 42772;
				return result;
			}
			result = 0;
			return result;
		}

		public byte Algorithm
		{
			get {
				return FAlgorithm;
			}
			set {
				FAlgorithm = value;
			}
		}

		public ushort CoveredCode
		{
			get {
				return FCoveredCode;
			}
			set {
				SetCoveredCode(value);
			}
		}

		public TSBDNSResourceType CoveredType
		{
			get {
				return FCoveredType;
			}
			set {
				SetCoveredType(value);
			}
		}

		public DateTime Expiration
		{
			get {
				return FExpiration;
			}
			set {
				FExpiration = value;
			}
		}

		public DateTime Inception
		{
			get {
				return FInception;
			}
			set {
				FInception = value;
			}
		}

		public ushort KeyTag
		{
			get {
				return FKeyTag;
			}
			set {
				FKeyTag = value;
			}
		}

		public byte Labels
		{
			get {
				return FLabels;
			}
			set {
				FLabels = value;
			}
		}

		public uint OriginalTTL
		{
			get {
				return FOriginalTTL;
			}
			set {
				FOriginalTTL = value;
			}
		}

		public byte[] Signature
		{
			get {
				return FSignature;
			}
			set {
				SetSignature(value);
			}
		}

		public string Signer
		{
			get {
				return FSigner;
			}
			set {
				FSigner = value;
			}
		}

		public override TElDNSResourceRecord.MetaClass GetMetaClass() { return MetaClass.fInstance; }

		public class MetaClass : TElDNSResourceRecord.MetaClass
		{
			internal static readonly MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public MetaClass()
			{
			}

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get {
					return typeof(TElDNSSignatureRecord);
				}
			}

			public override object @new()
			{
				return new TElDNSSignatureRecord();
			}
		}
	}
}
