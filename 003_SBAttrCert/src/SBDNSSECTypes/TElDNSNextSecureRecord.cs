/*
 * Holds a DNSSEC next-secure record: the next owner name plus a bitmap of the resource types
 * present, one bit per type code. The code and type accessors edit the bitmap and grow it when
 * needed. CalcRData and SaveRData both walk the bitmap in 32-byte windows, skipping empty windows
 * and trimming trailing zero bytes. They must stay in step so that the written length matches the
 * computed one. WriteSeg emits one window, and the nested MetaClass is a shared factory for the
 * type.
 */
using System;
using SBUtils;
using SBDNSSECUtils;

namespace SBDNSSECTypes
{
	public class TElDNSNextSecureRecord : TElDNSResourceRecord
	{
		protected internal string FNextDomainName = string.Empty;
		/// <summary>
		/// A bitmap indexed by type code: byte code &gt;&gt; 3, with the bit chosen by code &amp;
		/// 7. It is only as long as the highest byte that has been set.
		/// </summary>
		protected internal byte[] FResources = new byte[0];
		
		protected internal override int CalcRData()
		{
			int result;
			int I, BN;
			// For a non-empty dotted name, the length plus two is its wire size: "a.b" becomes
			// 1a1b0, which is 5 bytes.
			result = ((FNextDomainName == null) ? ((int)(0)) : ((int)FNextDomainName.Length)) + 2;
			BN = 0;
			// Each run of 32 bitmap bytes (256 type codes) becomes a window holding a 2-byte header
			// plus its bytes up to the last nonzero one (RFC 4034 4.1.2); a window with no nonzero
			// bytes is omitted. This count must agree with SaveRData.
			for (I = 0; I <= ((FResources == null) ? ((int)(0)) : ((int)FResources.Length)) - 1; I++)
			{
				// Example: nonzero bytes at 0 and 33 give window 0 with 1 byte (3 bytes in all)
				// and window 1 with 2 bytes (4 bytes in all). The first is flushed here at I = 32
				// and the second after the loop.
				if ((BN > 0) && ((I & 31) == 0)) 
				{
					result = result + 2;
					result += BN;
					BN = 0;
				}
				if (FResources[I] != 0) 
					BN = (I & 31) + 1;
			}
			if (BN > 0) 
			{
				result = result + 2;
				result += BN;
			}
			return result;
		}
		
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			int BN, BL = 0;
			SBDNSSECUtils.Unit.WriteDomainName(FNextDomainName, ref Buffer, ref Index);
			BN = 0;
			for (int I = 0, Last = ((FResources == null) ? ((int)(0)) : ((int)FResources.Length)) - 1; I <= Last; I++)
			{
				// A window is flushed at each 32-byte boundary once it has a nonzero byte; the
				// final partial window is flushed after the loop.
				if ((BN > 0) && ((I & 31) == 0)) 
				{
					WriteSeg(ref BL, I, Buffer, ref Index, BN);
					BN = 0;
				}
				if (FResources[I] != 0) 
					BN = (I & 31) + 1;
			}
			if (BN > 0) 
				WriteSeg(ref BL, ((FResources == null) ? ((int)(0)) : ((int)FResources.Length)), Buffer, ref Index, BN);
		}
		
		/// <summary>
		/// Codes past the end of the bitmap read as false. Code 300 looks at byte 37, bit index 4.
		/// </summary>
		protected internal bool GetResourceByCode(ushort Index)
		{
			bool result;
			ushort BN;
			result = false;
			BN = (ushort)((uint)Index >> 3);
			if ((BN >= ((FResources == null) ? ((int)(0)) : ((int)FResources.Length)))) 
				return result;
			Index = (ushort)(Index & (7));
			result = ((FResources[BN] & Unit.Bits[Index]) != 0);
			return result;
		}
		
		protected internal bool GetResourceByType(TSBDNSResourceType Index)
		{
			bool result;
			result = GetResourceByCode(SBDNSSECUtils.Unit.ResourceTypeToCode(Index));
			return result;
		}
		
		protected internal void SetResourceByCode(ushort Index, bool Value)
		{
			ushort BN;
			BN = (ushort)((uint)Index >> 3);
			if ((BN >= ((FResources == null) ? ((int)(0)) : ((int)FResources.Length)))) 
			{
				// Clearing a bit beyond the bitmap changes nothing, so the array grows only when a
				// bit is set, and then to BN + 1 bytes.
				if (Value == false)
					return;
				SBUtils.Unit.SetLength(ref FResources, (int)(BN) + 1);
			}
			Index = (ushort)(Index & (7));
			if (Value) 
				FResources[BN] = (byte)(FResources[BN] | (Unit.Bits[Index]));
			else
				FResources[BN] = (byte)(FResources[BN] & (Unit.NotBits[Index]));
		}
		
		protected internal void SetResourceByType(TSBDNSResourceType Index, bool Value)
		{
			SetResourceByCode(SBDNSSECUtils.Unit.ResourceTypeToCode(Index), Value);
		}
		
		public TElDNSNextSecureRecord() : base()
		{
			FNextDomainName = SBStrUtils.Unit.EmptyString;
			SBUtils.Unit.SetLength(ref FResources, 0);
			ResourceType = TSBDNSResourceType.dnsNextSecure;
		}
		
		public override void Destroy()
		{
			SBUtils.Unit.ReleaseString(ref FNextDomainName);
			SBUtils.Unit.ReleaseArray(ref FResources);
			base.Destroy();
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if ((Source as TElDNSNextSecureRecord != null)) 
			{
				// The name string is shared while the bitmap is cloned, so later bit changes on
				// either record stay separate.
				FNextDomainName = (Source as TElDNSNextSecureRecord).FNextDomainName;
				FResources = (byte[])SBUtils.Unit.CloneArray((Source as TElDNSNextSecureRecord).FResources);
			}
		}
		
		public string NextDomainName
		{
			get {
				return FNextDomainName;
			}
			set {
				FNextDomainName = value;
			}
		}
		
		/// <summary>
		/// An indexer over raw type codes, exposed under the name ResourceByCode.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ResourceByCode")]
		public bool this[ushort Index]
		{
			get {
				bool result;
				result = GetResourceByCode(Index);
				return result;
			}
			set {
				SetResourceByCode(Index, value);
			}
		}
		
		/// <summary>
		/// Maps a TSBDNSResourceType to its code and then uses the code-based bitmap logic; the
		/// setter below does the same.
		/// </summary>
		public bool get_ResourceByType(TSBDNSResourceType Index)
		{
			bool result;
			result = GetResourceByType(Index);
			return result;
		}
		public void set_ResourceByType(TSBDNSResourceType Index, bool value)
		{
			SetResourceByType(Index, value);
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		/// <summary>
		/// Writes the window number, the byte count and then the window's bytes. Called at I = 32
		/// inside the loop, BN becomes 0. At the end with a 40-byte bitmap, (40 - 1) &gt;&gt; 5
		/// gives window 1. The BN parameter is written back to the caller.
		/// </summary>
		private void WriteSeg(ref int BN, int I, byte[] Buffer, ref int Index, int BlockSize)
		{
			// I is just past the window's bytes
			BN = (I - 1) >> 5;
			Buffer[Index] = (byte)(BN);
			Index++;
			Buffer[Index] = (byte)(BlockSize);
			Index++;
			// Copies from the window start, BN * 32, so leading zero bytes within a window are
			// kept and only trailing ones are dropped.
			SBUtils.Unit.SBMove(FResources, BN * 32, Buffer, Index, BlockSize);
			Index = Index + BlockSize;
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
					return typeof(TElDNSNextSecureRecord);
				}
			}
			
			public override object @new()
			{
				return new TElDNSNextSecureRecord();
			}
		}
	}
}
