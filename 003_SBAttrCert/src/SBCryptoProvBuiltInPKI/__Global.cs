/*
 * Byte-array constants naming the "pkcs#1", "oaep" and "pss" schemes, plus small helpers: one
 * normalises big-integer byte strings by removing leading zero bytes, one checks that an MGF
 * identifier and a hash identifier belong together, and one writes a long integer into a byte
 * array through the shared utility routine.
 */
using System;
using SBUtils;
using SBConstants;
using SBStringList;

using SBCryptoProvBuiltIn;
using SBHMAC;
using SBRC4;
using SBRandom;
using SBAlgorithmIdentifier;
using SBX509;
using SBCryptoProvManager;
using SBPublicKeyCrypto;
using SBStrUtils;
using SBDSA;
using SBHashFunction;
using SBCryptoProv;

namespace SBCryptoProvBuiltInPKI
{
	using int32 = System.Int32;
	using TSByteArray = System.Byte[];
	
	
	/// <summary>
	/// Defines routines for BuiltIn crypto provider.
	/// </summary>
	public static class __Global
	{
		internal static readonly SBConstants.TByteArrayConst SB_KEYPROP_RSA_KEYFORMAT_PKCS1 = (SBConstants.TByteArrayConst)"pkcs#1";
		internal static readonly SBConstants.TByteArrayConst SB_KEYPROP_RSA_KEYFORMAT_OAEP = (SBConstants.TByteArrayConst)"oaep";
		internal static readonly SBConstants.TByteArrayConst SB_KEYPROP_RSA_KEYFORMAT_PSS = (SBConstants.TByteArrayConst)"pss";
		

		/// <summary>
		/// Strips leading zero bytes but never returns an empty array: {0,0,5,7} gives {5,7}, while
		/// {0,0} or an empty input gives the single byte {0}, so a zero value keeps one byte.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			byte[] result = default(byte[]);
			int i;
			
			i = 0;
			while ((i < SBUtils.__Global.ArrayLength(Par)) && (Par[i] == 0))
				i++;
			result = SBStrUtils.__Global.Copy(Par, i, SBUtils.__Global.ArrayLength(Par) - i);
			if (SBUtils.__Global.ArrayLength(result) == 0)
			{
				SBUtils.__Global.SetLength(ref result, 1);
				result[0] = 0;
			}
			
			return result;
		}
		
		/// <summary>
		/// MGF identifier 513 is accepted with any hash; each of 514 to 520 is accepted only with
		/// the one hash identifier it is listed with here, and any other MGF value gives false.
		/// </summary>
		internal static bool IsConsistentMGF(int MGFAlg, int HashAlg)
		{
			bool result = (MGFAlg == 513) || (MGFAlg == 514) && (HashAlg == 28929) || (MGFAlg == 515) && (HashAlg == 28935) || (MGFAlg == 516) && (HashAlg == 28932) || (MGFAlg == 517) && (HashAlg == 28933) || (MGFAlg == 518) && (HashAlg == 28934) || (MGFAlg == 519) && (HashAlg == 28937) || (MGFAlg == 520) && (HashAlg == 28941);

			return result;
		}

		/// <summary>
		/// Thin wrapper that keeps the caller's argument order and passes both values unchanged to
		/// SBUtils LIntToPointer.
		/// </summary>
		internal static void LIntToByteArray(SBMath.TLInt V, ref byte[] Arr)
		{
			SBUtils.__Global.LIntToPointer(V, ref Arr);
		}
	}
}
