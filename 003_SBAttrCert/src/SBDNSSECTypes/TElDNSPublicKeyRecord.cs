/*
 * Holds a DNSSEC public key record: flags, protocol, algorithm and key bytes, plus a cached key
 * tag. Each setter that changes one of those fields calls RecalcKeyTag, so KeyTag, which has no
 * setter, follows the current data. CalcRData and SaveRData produce the four-byte header and the
 * key for output. SecureEntryPoint and ZoneKey read and write single bits of Flags.
 */
using System;
using SBUtils;
using SBSHA2;
using SBDSA;
using SBDNSSECUtils;

namespace SBDNSSECTypes
{
	public partial class TElDNSPublicKeyRecord : TElDNSResourceRecord
	{
		protected internal byte FAlgorithm = 0;
		protected internal ushort FFlags = 0;
		protected internal ushort FKeyTag = 0;
		/// <summary>
		/// Protocol starts at 3, both here and in the constructor.
		/// </summary>
		protected internal byte FProtocol = 3;
		protected internal byte[] FPublicKey = (byte[])((null));
		
		/// <summary>
		/// Four header bytes (two for flags, one for protocol, one for algorithm) plus the key; a
		/// null key counts as zero.
		/// </summary>
		protected internal override int CalcRData()
		{
			int result;
			result = 4;
			if (FPublicKey == null) 
				result += 0;
			else
				result += FPublicKey.Length;
			return result;
		}
		
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			int L;
			SBUtils.Unit.SwapUInt16(FFlags, ref Buffer, ref Index);
			Buffer[Index] = FProtocol;
			Index++;
			Buffer[Index] = FAlgorithm;
			Index++;
			if (FPublicKey == null) 
				L = 0;
			else
				L = FPublicKey.Length;
			if (L > 0) 
			{
				SBUtils.Unit.SBMove(FPublicKey, 0, Buffer, Index, L);
				Index = Index + L;
			}
		}
		
		protected internal bool GetSecureEntryPoint()
		{
			bool result;
			// SecureEntryPoint is the bit with value 1 in Flags.
			result = ((FFlags & 1) != 0);
			return result;
		}
		
		protected internal bool GetZoneKey()
		{
			bool result;
			// ZoneKey is the bit with value 256 in Flags.
			result = ((FFlags & 256) != 0);
			return result;
		}
		
		/// <summary>
		/// This setter and the three below skip the key tag recalculation when the value is
		/// unchanged.
		/// </summary>
		protected internal void SetAlgorithm(byte Value)
		{
			if (FAlgorithm != Value) 
			{
				FAlgorithm = Value;
				RecalcKeyTag();
			}
		}
		
		protected internal void SetFlags(ushort Value)
		{
			if (FFlags != Value) 
			{
				FFlags = Value;
				RecalcKeyTag();
			}
		}
		
		protected internal void SetProtocol(byte Value)
		{
			if (FProtocol != Value) 
			{
				FProtocol = Value;
				RecalcKeyTag();
			}
		}
		
		protected internal void SetPublicKey(byte[] Value)
		{
			// Compares contents, not references, and stores a copy, so the caller's array cannot
			// change the key afterwards.
			if (!SBUtils.Unit.CompareMem(FPublicKey, Value)) 
			{
				FPublicKey = (byte[])SBUtils.Unit.CloneArray(Value);
				RecalcKeyTag();
			}
		}
		
		protected internal void SetSecureEntryPoint(bool Value)
		{
			// 65534 clears only the bit with value 1, and 65279 in SetZoneKey clears only the bit
			// with value 256. Both setters recalculate the tag even when the flag already had that
			// state.
			if (Value) 
				FFlags = (ushort)(FFlags | 1);
			else
				FFlags = (ushort)(FFlags & 65534);
			RecalcKeyTag();
		}
		
		protected internal void SetZoneKey(bool Value)
		{
			if (Value) 
				FFlags = (ushort)(FFlags | 256);
			else
				FFlags = (ushort)(FFlags & 65279);
			RecalcKeyTag();
		}
		
		public TElDNSPublicKeyRecord() : base()
		{
			FAlgorithm = 0;
			FFlags = 0;
			FKeyTag = 0;
			FProtocol = 3;
			SBUtils.Unit.SetLength(ref FPublicKey, 0);
			ResourceType = TSBDNSResourceType.dnsPublicKey;
		}
		
		public override void Destroy()
		{
			SBUtils.Unit.ReleaseArray(ref FPublicKey);
			base.Destroy();
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if ((Source as TElDNSPublicKeyRecord != null)) 
			{
				FAlgorithm = (Source as TElDNSPublicKeyRecord).FAlgorithm;
				FFlags = (Source as TElDNSPublicKeyRecord).FFlags;
				// The tag is copied as it is rather than recalculated, so it matches the copied
				// fields only if the source's tag was current.
				FKeyTag = (Source as TElDNSPublicKeyRecord).FKeyTag;
				FProtocol = (Source as TElDNSPublicKeyRecord).FProtocol;
				FPublicKey = (byte[])SBUtils.Unit.CloneArray((Source as TElDNSPublicKeyRecord).FPublicKey);
			}
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		public byte Algorithm
		{
			get {
				return FAlgorithm;
			}
			set {
				SetAlgorithm(value);
			}
		}
		
		public ushort Flags
		{
			get {
				return FFlags;
			}
			set {
				SetFlags(value);
			}
		}
		
		public ushort KeyTag
		{
			get {
				return FKeyTag;
			}
		}
		
		public byte Protocol
		{
			get {
				return FProtocol;
			}
			set {
				SetProtocol(value);
			}
		}
		
		public byte[] PublicKey
		{
			get {
				return FPublicKey;
			}
			set {
				SetPublicKey(value);
			}
		}
		
		public bool SecureEntryPoint
		{
			get {
				bool result;
				result = GetSecureEntryPoint();
				return result;
			}
			set {
				SetSecureEntryPoint(value);
			}
		}
		
		public bool ZoneKey
		{
			get {
				bool result;
				result = GetZoneKey();
				return result;
			}
			set {
				SetZoneKey(value);
			}
		}
		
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
				get {
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get {
					return typeof(TElDNSPublicKeyRecord);
				}
			}
			
			public override object @new()
			{
				return new TElDNSPublicKeyRecord();
			}
		}
	}
}
