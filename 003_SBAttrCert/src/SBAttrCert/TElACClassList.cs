/*
 * Holds six classification flags that mirror bits 0 to 5 of a BIT STRING kept in FValue.
 * LoadFromTag decodes the string and copies those bits into the flags. SaveToTag writes the flags
 * back into FValue and re-encodes it. Only these two calls keep the flags and the byte array in
 * step, so setting a flag or Value on its own does not change the other.
 */
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using System;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBAttrCert
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACClassList : TSBDisposableBase
	{
		
		protected internal bool FUnmarked;
		
		protected internal bool FUnclassified;
		
		protected internal bool FRestricted;
		
		protected internal bool FConfidential;
		
		protected internal bool FSecret;
		
		protected internal bool FTopSecret;
		
		protected internal byte[] FValue;
		
		protected internal bool GetBit(int Index)
		{
			
			int Byte;
			int Bit;
			
			// Bits are counted from the least significant bit of the last byte: Index / 8 steps
			// back from the end and Index % 8 picks the bit. Example: with two bytes, Index 9
			// gives byte 0 and mask 0x02; with one byte, Index 5 gives byte 0 and mask 0x20.
			Byte = ((FValue != null)?FValue.Length - 1:- 1) - Index / 8;
			Bit = Index % 8;
			
			return (FValue[Byte] & (1 << Bit)) != 0;
		}
		
		protected internal void  SetBit(int Index, bool Value)
		{
			
			int Byte;
			int Bit;
			
			Byte = ((FValue != null)?FValue.Length - 1:- 1) - Index / 8;
			Bit = Index % 8;
			if (Value)
			{
				FValue[Byte] = (byte) (FValue[Byte] | (1 << Bit));
			}
			else
			{
				FValue[Byte] = (byte) (FValue[Byte] & ~(1 << Bit));
			}
		}
		
		public TElACClassList()
		{
			FUnclassified = true;
			// Starts with a one-byte buffer so SetBit has a byte to write bits 0 to 5 into.
			SBUtils.__Global.SetLength(ref FValue, 1);
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FValue);
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1SimpleTag Tag)
		{
			if (!Tag.CheckType(3, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			FValue = __Global.ACReadBitString(Tag.Content);
			// An empty bit string is rejected, because GetBit needs at least one byte.
			if (((FValue != null)?FValue.Length:0) == 0)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			FUnmarked = GetBit(0);
			FUnclassified = GetBit(1);
			FRestricted = GetBit(2);
			FConfidential = GetBit(3);
			FSecret = GetBit(4);
			FTopSecret = GetBit(5);
		}
		
		public void  SaveToTag(TElASN1SimpleTag Tag)
		{
			// SetBit changes FValue in place, so bits 6 and above are kept, and an array assigned
			// through Value is modified directly.
			SetBit(0, FUnmarked);
			SetBit(1, FUnclassified);
			SetBit(2, FRestricted);
			SetBit(3, FConfidential);
			SetBit(4, FSecret);
			SetBit(5, FTopSecret);
			Tag.TagId = 3;
			Tag.Content = __Global.ACWriteBitString(FValue);
		}
		
		public bool Unmarked
		{
			get
			{
				return FUnmarked;
			}
			
			set
			{
				FUnmarked = value;
			}
			
		}
		
		public bool Unclassified
		{
			get
			{
				return FUnclassified;
			}
			
			set
			{
				FUnclassified = value;
			}
			
		}
		
		public bool Restricted
		{
			get
			{
				return FRestricted;
			}
			
			set
			{
				FRestricted = value;
			}
			
		}
		
		public bool Confidential
		{
			get
			{
				return FConfidential;
			}
			
			set
			{
				FConfidential = value;
			}
			
		}
		
		public bool Secret
		{
			get
			{
				return FSecret;
			}
			
			set
			{
				FSecret = value;
			}
			
		}
		
		public bool TopSecret
		{
			get
			{
				return FTopSecret;
			}
			
			set
			{
				FTopSecret = value;
			}
			
		}
		
		public byte[] Value
		{
			get
			{
				return FValue;
			}
			
			set
			{
				FValue = value;
			}
			
		}
	}
}
