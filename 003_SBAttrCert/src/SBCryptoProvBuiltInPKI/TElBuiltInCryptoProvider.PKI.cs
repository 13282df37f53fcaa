using System;
using SBCryptoProv;
using SBCryptoProvBuiltInPKI;

namespace SBCryptoProvBuiltIn
{
	// The built-in provider's public-key part: keys and operations of SBCryptoProvBuiltInPKI.
	public partial class TElBuiltInCryptoProvider
	{
		/// <summary>
		/// These algorithm numbers are what the switches below compare against.
		/// </summary>
		private const int AlgRSA = 29697, AlgDSA = 29698, AlgElGamal = 29699, AlgEC = 29701, AlgECDSA = 29702, AlgECDH = 29705, AlgGOST94 = 29700, AlgGOST2001 = 29706, AlgDH = 29703;

		/// <summary>
		/// The order matters: FindPublicKeyClass returns the first class that accepts the number.
		/// </summary>
		private static TElBuiltInPublicKeyCrypto.MetaClass[] PublicKeyClasses()
		{
			return new TElBuiltInPublicKeyCrypto.MetaClass[]
			{
				TElBuiltInRSAPublicKeyCrypto.MetaClass.Instance,
				TElBuiltInDSAPublicKeyCrypto.MetaClass.Instance,
				TElBuiltInElGamalPublicKeyCrypto.MetaClass.Instance,
				TElBuiltInECDSAPublicKeyCrypto.MetaClass.Instance,
				TElBuiltInECDHPublicKeyCrypto.MetaClass.Instance,
				TElBuiltInDHPublicKeyCrypto.MetaClass.Instance,
				TElBuiltInGOST94PublicKeyCrypto.MetaClass.Instance,
				TElBuiltInGOST2001PublicKeyCrypto.MetaClass.Instance
			};
		}

		// The operation class for an algorithm; an EC key algorithm signs with ECDSA and
		// encrypts (agrees) with ECDH.
		private static TElBuiltInPublicKeyCrypto.MetaClass FindPublicKeyClass(int Algorithm, int Operation)
		{
			// Sign and verify map an EC key to ECDSA; every other operation maps it to ECDH.
			if (Algorithm == AlgEC)
				Algorithm = (Operation == PKOpSign || Operation == PKOpVerify) ? AlgECDSA : AlgECDH;
			foreach (TElBuiltInPublicKeyCrypto.MetaClass C in PublicKeyClasses())
				if (C.IsAlgorithmSupported(Algorithm))
					return C;
			return null;
		}

		partial void PublicKeyAlgorithmSupported(int Algorithm, ref bool Result)
		{
			// EC and GOST 2001 count as supported even when the lookup by PKOpSign would not find
			// them.
			Result = Algorithm == AlgEC || Algorithm == AlgGOST2001 || FindPublicKeyClass(Algorithm, PKOpSign) != null;
		}

		partial void CreatePublicKey(int Algorithm, ref TElCustomCryptoKey Result)
		{
			switch (Algorithm)
			{
				case AlgRSA:
					Result = new TElBuiltInRSACryptoKey(this);
					break;
				case AlgDSA:
					Result = new TElBuiltInDSACryptoKey(this);
					break;
				case AlgElGamal:
					Result = new TElBuiltInElGamalCryptoKey(this);
					break;
				case AlgDH:
					Result = new TElBuiltInDHCryptoKey(this);
					break;
				case AlgEC:
				case AlgECDSA:
				case AlgECDH:
					Result = new TElBuiltInECCryptoKey(this);
					break;
				case AlgGOST2001:
					Result = new TElBuiltInGOST34102001CryptoKey(this);
					break;
				case AlgGOST94:
					Result = new TElBuiltInGOST341094CryptoKey(this);
					break;
			}
		}

		partial void PublicKeyInit(TElBuiltInCryptoContext Ctx, int Algorithm, TElCustomCryptoKey Key, bool Detached, byte[] SigBuffer, int SigIndex, int SigSize, TElCPParameters Params)
		{
			TElBuiltInPublicKeyCrypto.MetaClass Cls = FindPublicKeyClass(Algorithm, Ctx.FPublicKeyOperation);
			if (Cls == null)
				throw new EElBuiltInCryptoProviderError(88081, "Unsupported algorithm ({0})", Algorithm);
			// The new object gets the concrete algorithm, with EC replaced by ECDSA or ECDH, and
			// never the bare EC number.
			TElBuiltInPublicKeyCrypto Crypto = (TElBuiltInPublicKeyCrypto)Cls.@new(Algorithm == AlgEC ? ((Ctx.FPublicKeyOperation >= PKOpSign) ? AlgECDSA : AlgECDH) : Algorithm);
			Crypto.KeyMaterial = Key;
			// The digest named in the context properties: RSA wraps the given digest in its
			// DigestInfo, ECDSA hashes the data with it.
			if (Params != null)
				for (int i = 0; i < Params.Count; i++)
					if (SBUtils.__Global.CompareContent(Params.get_OIDs(i), SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM))
					{
						// Classes other than RSA, ECDSA and ElGamal ignore the hash property.
						if (Crypto is TElBuiltInRSAPublicKeyCrypto)
							((TElBuiltInRSAPublicKeyCrypto)Crypto).HashOID = Params[i];
						else if (Crypto is TElBuiltInECDSAPublicKeyCrypto)
							((TElBuiltInECDSAPublicKeyCrypto)Crypto).HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Params[i]);
						else if (Crypto is TElBuiltInElGamalPublicKeyCrypto)
							((TElBuiltInElGamalPublicKeyCrypto)Crypto).HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Params[i]);
					}
			switch (Ctx.FPublicKeyOperation)
			{
				case PKOpEncrypt: Crypto.EncryptInit(); break;
				case PKOpDecrypt: Crypto.DecryptInit(); break;
				case PKOpSign: Crypto.SignInit(Detached); break;
				// Any operation other than encrypt, decrypt or sign is treated as verify.
				default: Crypto.VerifyInit(Detached, SigBuffer, SigIndex, SigSize); break;
			}
			// Update and Final find the operation object only through the context.
			Ctx.FPublicKeyCrypto = Crypto;
		}

		partial void PublicKeyUpdate(TElBuiltInCryptoContext Ctx, byte[] Buffer, int Index, int Size)
		{
			TElBuiltInPublicKeyCrypto Crypto = (TElBuiltInPublicKeyCrypto)Ctx.FPublicKeyCrypto;
			switch (Ctx.FPublicKeyOperation)
			{
				case PKOpEncrypt: Crypto.EncryptUpdate(Buffer, Index, Size); break;
				case PKOpDecrypt: Crypto.DecryptUpdate(Buffer, Index, Size); break;
				case PKOpSign: Crypto.SignUpdate(Buffer, Index, Size); break;
				default: Crypto.VerifyUpdate(Buffer, Index, Size); break;
			}
		}

		partial void PublicKeyFinal(TElBuiltInCryptoContext Ctx, ref byte[] Output, ref int VerifyResult)
		{
			TElBuiltInPublicKeyCrypto Crypto = (TElBuiltInPublicKeyCrypto)Ctx.FPublicKeyCrypto;
			switch (Ctx.FPublicKeyOperation)
			{
				case PKOpEncrypt:
					Crypto.EncryptFinal();
					Output = Crypto.Output;
					break;
				case PKOpDecrypt:
					Crypto.DecryptFinal();
					Output = Crypto.Output;
					break;
				case PKOpSign:
					byte[] Sig = null;
					int Size = 0;
					// The first call only reports the size. The second relies on the finished flag
					// in the shown classes, so it copies the same signature and does not make a
					// new one.
					Crypto.SignFinal(ref Sig, 0, ref Size);
					Sig = new byte[Size];
					Crypto.SignFinal(ref Sig, 0, ref Size);
					// Output is cut to the reported size.
					Output = SBUtils.__Global.CloneArray(Sig, 0, Size);
					break;
				default:
					// The shown classes return 0 for a good signature and 1 otherwise.
					VerifyResult = Crypto.VerifyFinal();
					break;
			}
		}
	}
}
