/*
 * Holds a DNSSEC delegation signer record: a key tag, an algorithm number, a digest type and a
 * digest of a public key record. Read parses a fixed four-byte header and takes the rest as the
 * digest. CalcRData and SaveRData produce the same layout for output and must agree on its size.
 * Validate rebuilds the owner name and key data of a TElDNSPublicKeyRecord, hashes them according
 * to the digest type and compares the result with the stored digest. The nested MetaClass is a
 * shared factory that reports the record type and creates empty instances.
 */
using System;
using SBDNSSECUtils;
using SBUtils;
using SBSHA;
using SBSHA2;

namespace SBDNSSECTypes
{
	public class TElDNSDelegationSignerRecord : TElDNSResourceRecord
	{
		protected internal byte FAlgorithm = 0;
		
		protected internal byte[] FDigest = new byte[0];
		
		protected internal byte FDigestType = 0;
		
		protected internal ushort FKeyTag = 0;
		
		/// <summary>
		/// The size is the 4-byte header (key tag, algorithm, digest type) plus the digest. A null
		/// digest counts as zero, so an empty record is 4 bytes.
		/// </summary>
		protected internal override int CalcRData()
		{
			int result;
			if (FDigest == null) 
				result = 0;
			else
				result = FDigest.Length;
			result += 4;
			return result;
		}
		
		/// <summary>
		/// Writes the key tag, algorithm and digest type, then the digest, moving Index past each
		/// one. Buffer must already have room for CalcRData bytes from Index on.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			int L;
			SBUtils.Unit.SwapUInt16(FKeyTag, ref Buffer, ref Index);
			Buffer[Index] = FAlgorithm;
			Index++;
			Buffer[Index] = FDigestType;
			Index++;
			if (FDigest == null) 
				L = 0;
			else
				L = FDigest.Length;
			if (L > 0) 
			{
				SBUtils.Unit.SBMove(FDigest, 0, Buffer, Index, L);
				Index = Index + L;
			}
		}
		
		/// <summary>
		/// Stores a copy, so later changes to the caller's array do not alter the record.
		/// </summary>
		protected internal void SetDigest(byte[] V)
		{
			FDigest = (byte[])SBUtils.Unit.CloneArray(V);
		}
		
		public TElDNSDelegationSignerRecord() : base()
		{
			FAlgorithm = 0;
			SBUtils.Unit.SetLength(ref FDigest, 0);
			FDigestType = 0;
			FKeyTag = 0;
			ResourceType = TSBDNSResourceType.dnsDelegationSigner;
		}
		
		public override void Destroy()
		{
			SBUtils.Unit.ReleaseArray(ref FDigest);
			base.Destroy();
		}
		
		/// <summary>
		/// Base fields are copied in every case. The DS fields are copied only when Source is also
		/// a delegation signer, and the digest is cloned rather than shared.
		/// </summary>
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if ((Source as TElDNSDelegationSignerRecord != null)) 
			{
				FAlgorithm = (Source as TElDNSDelegationSignerRecord).FAlgorithm;
				FDigest = (byte[])SBUtils.Unit.CloneArray((Source as TElDNSDelegationSignerRecord).FDigest);
				FDigestType = (Source as TElDNSDelegationSignerRecord).FDigestType;
				FKeyTag = (Source as TElDNSDelegationSignerRecord).FKeyTag;
			}
		}
		
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);
			// Fewer than four bytes cannot hold the header, so such data is rejected with error
			// 42812.
			if (((FData == null) ? ((int)(0)) : ((int)FData.Length)) < 4) 
			{
				throw new EElDNSSECError(string.Format("Invalid Delegation Signer (DS) record data size: {0} (expected at least 4 bytes)", new
					object[]{(FData == null) ? ((int)(0)) : ((int)FData.Length)}), 42812, 0);
			}
			FKeyTag = SBUtils.Unit.SwapUInt16(FData, 0);
			FAlgorithm = FData[2];
			FDigestType = FData[3];
			// Everything after the header is the digest, so 36 bytes of data give a 32-byte
			// digest. Exactly 4 bytes give an empty digest, and the copy is skipped.
			SBUtils.Unit.SetLength(ref FDigest, ((FData == null) ? ((int)(0)) : ((int)FData.Length)) - 4);
			if (((FDigest == null) ? ((int)(0)) : ((int)FDigest.Length)) > 0) 
			{
				SBUtils.Unit.SBMove(FData, 4, FDigest, 0, ((FDigest == null) ? ((int)(0)) : ((int)FDigest.Length)));
			}
		}
		
		/// <summary>
		/// Returns 0 on a match, 42774 for a null key, 42775 when the key tag or algorithm differs,
		/// 42773 for a digest type other than 1 or 2, and 42777 when the computed hash differs from
		/// the digest.
		/// </summary>
		public int Validate(TElDNSPublicKeyRecord Key)
		{
			int result;
			int I;
			byte[] Buf = null;
			byte[] H;
			if (Key == null) 
			{
				result = 42774;
			}
			else if ((Key.KeyTag != FKeyTag) || (Key.Algorithm != FAlgorithm)) 
			{
				result = 42775;
			}
			else 
			{
				// Sizes the wire form of the owner name as its length plus one, plus one more if
				// the name is not empty. "example.com" (11 characters) gives 13 bytes, matching
				// 7example3com0, and an empty name gives one byte. Four more bytes hold the flags,
				// protocol and algorithm before the key.
				I = (((Key.Name == null) ? ((int)(0)) : ((int)Key.Name.Length)) + 1);
				if (I > 1) 
					I++;
				I = ((I) + (4)) + ((Key.PublicKey == null) ? ((int)(0)) : ((int)Key.PublicKey.Length));
				SBUtils.Unit.SetLength(ref Buf, I);
				I = 0;
				// The name is lowercased with the invariant culture, so the hash does not depend
				// on the case in which the name was given.
				SBDNSSECUtils.Unit.WriteDomainName(Key.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture), ref Buf, ref I);
				SBUtils.Unit.SwapUInt16(Key.Flags, ref Buf, ref I);
				Buf[I] = Key.Protocol;
				I++;
				Buf[I] = Key.Algorithm;
				I++;
				SBUtils.Unit.SBMove(Key.PublicKey, 0, Buf, I, ((Key.PublicKey == null) ? ((int)(0)) : ((int)Key.PublicKey.Length)));
				// Digest type 1 uses SHA-1 and type 2 uses SHA-256; both hash the whole buffer.
				switch (FDigestType)
				{
					case 1:
						H = SBUtils.Unit.DigestToByteArray160(SBSHA.Unit.HashSHA1(Buf));
						if (SBUtils.Unit.CompareMem(FDigest, H))
							result = 0;
						else
							result = 42777;
						SBUtils.Unit.ReleaseArray(ref H);
						break;
					case 2:
						H = SBUtils.Unit.DigestToByteArray256(SBSHA2.Unit.HashSHA256(Buf, 0, (uint)((Buf == null) ? ((int)(0)) : ((int)Buf.Length))));
						if (SBUtils.Unit.CompareMem(FDigest, H))
							result = 0;
						else
							result = 42777;
						SBUtils.Unit.ReleaseArray(ref H);
						break;
					default:
						result = 42773;
						break;
				}
				SBUtils.Unit.ReleaseArray(ref Buf);
			}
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
		
		public byte[] Digest
		{
			get {
				return FDigest;
			}
			set {
				SetDigest(value);
			}
		}
		
		public byte DigestType
		{
			get {
				return FDigestType;
			}
			set {
				FDigestType = value;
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
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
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
					return typeof(TElDNSDelegationSignerRecord);
				}
			}
			
			public override object @new()
			{
				return new TElDNSDelegationSignerRecord();
			}
		}
	}
}
