using System;
using SBUtils;
using SBDNSSECUtils;

namespace SBDNSSECTypes
{
	/// <summary>
	/// The other part of TElDNSPublicKeyRecord: reading the DNSKEY record data and the key tag.
	/// </summary>
	public partial class TElDNSPublicKeyRecord : TElDNSResourceRecord
	{
		/// <summary>
		/// The key tag of RFC 4034 appendix B over the record data (flags, protocol, algorithm,
		/// key); for RSA/MD5 (algorithm 1) it is the 16 bits above the last byte of the modulus.
		/// </summary>
		protected internal void RecalcKeyTag()
		{
			int L = (FPublicKey == null) ? 0 : FPublicKey.Length;
			if (FAlgorithm == 1)
			{
				if (L >= 3)
					FKeyTag = (ushort)((FPublicKey[L - 3] << 8) | FPublicKey[L - 2]);
				else
					FKeyTag = 0;
				return;
			}
			uint Ac = 0;
			Ac += (uint)FFlags;
			Ac += (uint)(FProtocol << 8) + FAlgorithm;
			for (int I = 0; I < L; I++)
			{
				if ((I & 1) == 0)
					Ac += (uint)(FPublicKey[I] << 8);
				else
					Ac += FPublicKey[I];
			}
			Ac += (Ac >> 16) & 0xFFFF;
			FKeyTag = (ushort)(Ac & 0xFFFF);
		}

		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);
			int L = (FData == null) ? 0 : FData.Length;
			if (L < 4)
				throw new EElDNSSECError(String.Format(SBDNSSECConsts.__Global.SDNSErrorInvalidPublicKeyDataSize, L), SBDNSSECConsts.__Global.SB_DNS_INVALID_PUBLIC_KEY_DATA_SIZE, 0);
			FFlags = SBUtils.Unit.SwapUInt16(FData, 0);
			FProtocol = FData[2];
			FAlgorithm = FData[3];
			SBUtils.Unit.SetLength(ref FPublicKey, L - 4);
			if (L > 4)
				SBUtils.Unit.SBMove(FData, 4, FPublicKey, 0, L - 4);
			RecalcKeyTag();
		}
	}
}
