/*
 * Implements ECDSA signing and verification over the built-in elliptic-curve arithmetic. A caller
 * either streams data through a hash function or spools a ready-made hash. SignInit or VerifyInit
 * starts a run, Update calls feed bytes, and SignFinal or VerifyFinal reads the curve parameters
 * from the key material and calls SBECDSA. The digest is chosen by GetUsedHashFunction, from
 * HashAlgorithm or from the OID given at construction. PlainECDSA switches the signature format
 * between the DER-style encoding from SBDSA and raw R followed by S. The nested MetaClass
 * singleton answers the static algorithm queries and acts as the factory.
 */
using System;
using System.Runtime.InteropServices;

using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;



namespace SBCryptoProvBuiltInPKI
{
    /// <summary>
    /// Signature-only public-key operation: GetSupportsEncryption reports false and
    /// GetSupportsSigning reports true.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElBuiltInECDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		/// <summary>
		/// Key algorithm codes that SetKeyMaterial accepts; only the ECDSA one passes the
		/// algorithm-number constructor.
		/// </summary>
		private const int ALGORITHM_PK_EC = 29701;
		private const int ALGORITHM_PK_ECDSA = 29702;
		private const int ALGORITHM_PK_ECDH = 29705;

		/// <summary>
		/// Error codes passed to EElBuiltInCryptoProviderError.
		/// </summary>
		private const int ERROR_BAD_KEY_MATERIAL = 88070;
		private const int ERROR_BUFFER_TOO_SMALL = 88080;
		private const int ERROR_UNSUPPORTED_ALGORITHM = 88081;

		/// <summary>
		/// Values returned by VerifyFinal.
		/// </summary>
		private const int VERIFY_SUCCESS = 0;
		private const int VERIFY_INVALID_SIGNATURE = 1;
		
		/// <summary>
		/// Algorithm OID given to the OID constructor. Reset empties it, so the algorithm-number
		/// constructor leaves it empty.
		/// </summary>
		protected internal byte[] FOID;
		
		/// <summary>
		/// Digest algorithm that overrides the OID mapping when it is not SB_ALGORITHM_UNKNOWN.
		/// </summary>
		protected internal int FHashAlgorithm;
		
		/// <summary>
		/// Collects the input bytes when FInputIsHash is set, because the input is then already the
		/// digest to sign or check.
		/// </summary>
		protected internal byte[] FSpool;

        /// <summary>
        /// Hash created by SignInit or VerifyInit and freed by the matching Final call once its
        /// digest is taken.
        /// </summary>
        protected internal TElBuiltInHashFunction FHashFunction;
		
		/// <summary>
		/// Copy of the signature handed to VerifyInit, kept until VerifyFinal.
		/// </summary>
		protected internal byte[] FSignature;
		
		/// <summary>
		/// When true, signatures are raw R then S instead of encoded, and Customized is passed to
		/// SBECDSA as 1.
		/// </summary>
		protected internal bool FPlainECDSA;
		
		/// <summary>
		/// Picks the digest algorithm: an explicit FHashAlgorithm wins, otherwise the OID is
		/// matched against the fixed list. No match gives SB_ALGORITHM_UNKNOWN.
		/// </summary>
		protected internal int GetUsedHashFunction()
		{
			int result = (int)(SBConstants.Unit.SB_ALGORITHM_UNKNOWN);
			if (FHashAlgorithm != (int)(SBConstants.Unit.SB_ALGORITHM_UNKNOWN))
			{
				result = FHashAlgorithm;
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_SHA1))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA1);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_SHA224))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA224);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_SHA256))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA256);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_SHA384))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA384);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_SHA512))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA512);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_RECOMMENDED))
			{
				// The recommended OID derives the digest from the key size, so it needs key
				// material first; without it the result is unknown.
				if (FKeyMaterial == null)
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_UNKNOWN);
					return result;
				}
				int bits = ((TElBuiltInECCryptoKey)FKeyMaterial).Bits;
				// Picks the smallest listed digest whose size covers the curve bits, e.g. 256 bits
				// gives SHA-256 and 384 gives SHA-384, while 521 exceeds 512 and yields unknown.
				if (bits <= 160)
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA1);
				}
				else if (bits <= 224)
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA224);
				}
				else if (bits <= 256)
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA256);
				}
				else if (bits <= 384)
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA384);
				}
				else if (bits <= 512)
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA512);
				}
				else
				{
					result = (int)(SBConstants.Unit.SB_ALGORITHM_UNKNOWN);
				}
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA1))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA1);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA224))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA224);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA256))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA256);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA384))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA384);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA512))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA512);
			}
			else if (SBUtils.Unit.CompareContent(FOID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_RIPEMD160))
			{
				result = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_RIPEMD160);
			}
			
			return result;
		}
		
		protected override bool GetSupportsEncryption()
		{
			bool result = false;
			return result;
		}
		
		protected override bool GetSupportsSigning()
		{
			bool result = true;
			return result;
		}

		/// <summary>
		/// Rejects key objects whose Algorithm is none of the three EC codes before storing them.
		/// </summary>
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if ((Material.Algorithm != ALGORITHM_PK_EC) && 
				(Material.Algorithm != ALGORITHM_PK_ECDSA) && 
				(Material.Algorithm != ALGORITHM_PK_ECDH))
			{
				throw new EElBuiltInCryptoProviderError(ERROR_BAD_KEY_MATERIAL, "Bad key material");
			}
			FKeyMaterial = Material;
		}
		
		/// <summary>
		/// Static helpers forward to the MetaClass singleton, so they answer the same as the
		/// factory does.
		/// </summary>
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.fInstance.IsAlgorithmSupported(Alg);
		}
		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.fInstance.IsAlgorithmSupported(OID);
		}
		
		protected internal static string GetName()
		{
			return MetaClass.fInstance.GetName();
		}
		
		protected internal static string GetDescription()
		{
			return MetaClass.fInstance.GetDescription();
		}
		
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}
		
		/// <summary>
		/// Clears the per-instance algorithm choice and the hash-input flag after the base reset.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			FHashAlgorithm = (int)(SBConstants.Unit.SB_ALGORITHM_UNKNOWN);
			FOID = SBUtils.Unit.EmptyArray();
			FInputIsHash = false;
		}

		/// <summary>
		/// Reset must run before FOID is assigned, since Reset empties FOID. The OID is copied, so
		/// later changes to the caller's array do not affect it.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto(byte[] OID)
			: base()
		{
			Reset();
			FOID = SBUtils.Unit.CloneArray(OID);
			FPlainECDSA = false;
			// The check runs after the fields are set, so an unsupported OID throws from an
			// already initialised object.
			if (!((MetaClass)GetMetaClass()).IsAlgorithmSupported(OID))
			{
				throw new EElBuiltInCryptoProviderError(ERROR_UNSUPPORTED_ALGORITHM, "Unsupported algorithm ({0})", 
					SBStrUtils.Unit.OIDToStr(OID));
			}
		}
		
		/// <summary>
		/// Only ALGORITHM_PK_ECDSA passes the check here. SHA-1 becomes the default digest because
		/// FOID is empty and no OID can select one.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto(int Alg)
			: base()
		{
			Reset();
			FHashAlgorithm = (int)(SBConstants.Unit.SB_ALGORITHM_DGST_SHA1);
			FPlainECDSA = false;

			if (!((MetaClass)GetMetaClass()).IsAlgorithmSupported(Alg))
			{
				throw new EElBuiltInCryptoProviderError(ERROR_UNSUPPORTED_ALGORITHM, 
					"Unsupported algorithm ({0})", Alg);
			}
		}
		
		/// <summary>
		/// Equivalent to constructing with ALGORITHM_PK_ECDSA, so the digest defaults to SHA-1.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto()
			: this(ALGORITHM_PK_ECDSA) 
		{
		}
		
		/// <summary>
		/// Releases the buffers and any hash function left by an unfinished run before the base
		/// cleanup.
		/// </summary>
		public override void Destroy()
		{
		    Object tmpObject;
			SBUtils.Unit.ReleaseArray(ref FOID);
			SBUtils.Unit.ReleaseArray(ref FSpool);
			SBUtils.Unit.ReleaseArray(ref FSignature);
			if (FHashFunction != null)
			{
			    tmpObject = FHashFunction;
				SBUtils.Unit.FreeAndNil(ref tmpObject);
			    FHashFunction = (TElBuiltInHashFunction)(tmpObject);
			}
			base.Destroy();
		}
		
		/// <summary>
		/// Encodes R and S through SBDSA into a scratch buffer of the caller's SigSize. It copies
		/// into Sig at SigIndex only when the result fits, and always returns the needed length in
		/// SigSize. SignFinal relies on this by calling first with SigSize 0 to learn the size.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			byte[] LR = null;
			byte[] LS = null;
			byte[] LSig = null;
			int Len = 0;

			try
			{
				LR = SBStrUtils.Unit.Copy((R), RIndex, RSize);
				LS = SBStrUtils.Unit.Copy((S), SIndex, SSize);
				SBUtils.Unit.SetLength(ref LSig, SigSize);
				Len = SigSize;

                SBDSA.Unit.EncodeSignature(LR, LS, ref LSig, ref Len);

                // When the encoding is larger than SigSize, nothing is copied; the caller detects
                // this through the grown SigSize.
                if (Len <= SigSize)
				{
					SBUtils.Unit.SBMove(LSig, 0, Sig, SigIndex, Len);
				}

				SigSize = Len;
			}
			finally
			{
				SBUtils.Unit.ReleaseArray(ref LR);
				SBUtils.Unit.ReleaseArray(ref LS);
				SBUtils.Unit.ReleaseArray(ref LSig);
			}
		}
		
		/// <summary>
		/// Decodes an encoded signature into R and S using the same size-query rule: the parts are
		/// copied only when both fit, and RSize and SSize always return the decoded lengths.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			byte[] LR = null;
			byte[] LS = null;
		    byte[] ToDecode = null;
			int LRSize = 0;
			int LSSize = 0;

			try
			{
			    ToDecode = SBStrUtils.Unit.Copy(Sig, SigIndex, SigSize);
				SBUtils.Unit.SetLength(ref LR, RSize);
				SBUtils.Unit.SetLength(ref LS, SSize);

                LRSize = RSize;
				LSSize = SSize;
                SBDSA.Unit.DecodeSignature(ToDecode, ref LR, ref LRSize, ref LS, ref LSSize);

				if (LRSize <= RSize && LSSize <= SSize)
				{
					SBUtils.Unit.SBMove(LR, 0, R, RIndex, LRSize);
					SBUtils.Unit.SBMove(LS, 0, S, SIndex, LSSize);
				}

				RSize = LRSize;
				SSize = LSSize;
			}
			finally
			{
				SBUtils.Unit.ReleaseArray(ref LR);
				SBUtils.Unit.ReleaseArray(ref LS);
                SBUtils.Unit.ReleaseArray(ref ToDecode);
			}
		}
		
		/// <summary>
		/// Signing needs secret key material. The spool is emptied so that data left from an
		/// earlier run is not signed.
		/// </summary>
		public override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError(ERROR_BAD_KEY_MATERIAL, "Bad key material");
			}
				
			SBUtils.Unit.SetLength(ref FSpool, 0);
			if (!FInputIsHash)
			{
                // The hash type is fixed at this point, so HashAlgorithm must be set before
                // SignInit to take effect.
                FHashFunction = new TElBuiltInHashFunction(GetUsedHashFunction(), null, null);
			}
		}
		
		/// <summary>
		/// Appends to the spool when the input is a hash, otherwise hashes the bytes; it must
		/// follow SignInit so FHashFunction exists.
		/// </summary>
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int Len = (FSpool != null) ? FSpool.Length : 0;
				SBUtils.Unit.SetLength(ref FSpool, Len + Size);
				SBUtils.Unit.SBMove(Buffer, Index, FSpool, Len, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}
		}
		
		/// <summary>
		/// Computes the signature once and appends it to the output. Later calls only copy the
		/// finished output, so a first call with a null Buffer to learn Size can be followed by a
		/// call with a real buffer without signing again.
		/// </summary>
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] LHash = null;
			byte[] R = null;
			byte[] S = null;
			byte[] Sig = null;
			int RLen = 0;
			int SLen = 0;
			int SigLen;
			byte[] LAlgorithmId = null;
			byte[] LKey = null;
			byte[] LKey2 = null;
			byte[] LA = null;
			byte[] LB = null;
			byte[] LPointX = null;
			byte[] LPointY = null;
			int ECType;
			int FieldType;
			int Customized;

			try
			{
				if (!FFinished)
				{
					if (FInputIsHash)
					{
						SBUtils.Unit.SetLength(ref LHash, (FSpool != null) ? FSpool.Length : 0);
						SBUtils.Unit.SBMove(FSpool, 0, LHash, 0, FSpool != null ? FSpool.Length : 0);
					}
					else
					{
						// The hash is freed right after Finish, so a second run needs a new
						// SignInit.
						LHash = FHashFunction.Finish();
						Object localFHashFunction = FHashFunction;
						SBUtils.Unit.FreeAndNil(ref localFHashFunction);
						FHashFunction = (TElBuiltInHashFunction)(localFHashFunction);
					}

					LKey = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_N, null);
					LKey2 = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_P, null);
					// LAlgorithmId receives the private scalar (EC_D), which is why it is part of
					// the presence check below.
					LAlgorithmId = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_D, null);
					LA = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_A, null);
					LB = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_B, null);
					LPointX = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_X, null);
					LPointY = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_Y, null);
					ECType = SBCryptoProvUtils.Unit.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_FIELD_INT, null), 0);
					FieldType = SBCryptoProvUtils.Unit.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
					Customized = (FPlainECDSA) ? 1 : 0;

					// Any empty curve or key part makes the key unusable for signing, so the
					// method throws instead of producing a signature.
					if ((LAlgorithmId == null || LAlgorithmId.Length == 0) ||
						(LKey == null || LKey.Length == 0) ||
						(LKey2 == null || LKey2.Length == 0) ||
						(LA == null || LA.Length == 0) ||
						(LB == null || LB.Length == 0) ||
						(LPointX == null || LPointX.Length == 0) ||
						(LPointY == null || LPointY.Length == 0))
					{
						throw new EElBuiltInCryptoProviderError(ERROR_BAD_KEY_MATERIAL, 
							"Bad key material");
					}

					// The first SignEx call with zero lengths only asks for the R and S sizes; the
					// second call fills buffers of those sizes.
					RLen = 0;
					SLen = 0;
                    SBECDSA.Unit.SignEx(LHash, LAlgorithmId/*d*/, LA, LB, LPointX, LPointY, LKey/*n*/, LKey2/*p*/, FieldType, ECType, Customized,
						ref R, ref RLen, ref S, ref SLen);

					if (RLen == 0 || SLen == 0)
					{
						throw new EElBuiltInCryptoProviderError("Signing failed");
					}

					SBUtils.Unit.SetLength(ref R, RLen);
					SBUtils.Unit.SetLength(ref S, SLen);
					
                    if (!SBECDSA.Unit.SignEx(LHash, LAlgorithmId/*d*/, LA, LB, LPointX, LPointY, LKey/*n*/, LKey2/*p*/, FieldType, ECType, Customized,
						ref R, ref RLen, ref S, ref SLen))
					{
						throw new EElBuiltInCryptoProviderError("Signing failed");
					}

					// Plain form is R then S, e.g. 32 plus 32 bytes gives a 64-byte signature.
					// VerifyFinal splits it back in half.
					if (FPlainECDSA)
					{
						SigLen = RLen + SLen;
						SBUtils.Unit.SetLength(ref Sig, SigLen);

						SBUtils.Unit.SBMove(R, 0, Sig, 0, RLen);
						SBUtils.Unit.SBMove(S, 0, Sig, RLen, SLen);
					}
					else
					{
						// EncodeSignature is called first with SigLen 0 to get the encoded size,
						// then again with a buffer of that size.
						SigLen = 0;
						EncodeSignature(R, 0, RLen, S, 0, SLen, ref Sig, 0, ref SigLen);
						// query requested length
						SBUtils.Unit.SetLength(ref Sig, SigLen);
						EncodeSignature(R, 0, RLen, S, 0, SLen, ref Sig, 0, ref SigLen);
					}

					if (SigLen == 0)
					{
						throw new EElBuiltInCryptoProviderError("Signing failed");
					}

					WriteToOutput(Sig, 0, SigLen);
					FFinished = true;
				}

				// write it out
				if (!FOutputIsStream)
				{
					// With a null Buffer only the required Size is returned. A buffer at least
					// that large receives the output. A smaller one throws.
					if (Buffer == null)
					{
						Size = FOutput != null ? FOutput.Length : 0;
					}
					else if (Size >= (FOutput != null ? FOutput.Length : 0))
					{
						Size = FOutput != null ? FOutput.Length : 0;
						SBUtils.Unit.SBMove(FOutput, 0, Buffer, StartIndex, Size);
					}
					else
					{
						throw new EElBuiltInCryptoProviderError(ERROR_BUFFER_TOO_SMALL, 
							"Buffer too small");
					}
				}
			}
			finally
			{
				SBUtils.Unit.ReleaseArray(ref R);
				SBUtils.Unit.ReleaseArray(ref S);
				SBUtils.Unit.ReleaseArray(ref Sig);
				SBUtils.Unit.ReleaseArray(ref LPointX);
				SBUtils.Unit.ReleaseArray(ref LPointY);
				SBUtils.Unit.ReleaseArray(ref LKey);
				SBUtils.Unit.ReleaseArray(ref LKey2);
				SBUtils.Unit.ReleaseArray(ref LA);
				SBUtils.Unit.ReleaseArray(ref LB);
				SBUtils.Unit.ReleaseArray(ref LAlgorithmId);
			}
		}
		
		/// <summary>
		/// Verification needs public key material. The signature is copied into FSignature so the
		/// caller's array may change before VerifyFinal.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			byte[] Sig = null;
			int Len = 0;

			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError(ERROR_BAD_KEY_MATERIAL, "Bad key material");
			}

			try
			{
				SBUtils.Unit.SetLength(ref FSpool, 0);
				SBUtils.Unit.SetLength(ref Sig, SigSize);
				SBUtils.Unit.SBMove(Signature, Index, Sig, 0, SigSize);
				Len = SigSize;
				SBUtils.Unit.SetLength(ref FSignature, Len);
				SBUtils.Unit.SBMove(Sig, 0, FSignature, 0, Len);

				// As in SignInit, the digest is chosen now, so HashAlgorithm must be set before
				// this call.
				if (!FInputIsHash)
				{
				    FHashFunction = new TElBuiltInHashFunction(GetUsedHashFunction(), null, null);
                }
			}
			finally
			{
				SBUtils.Unit.ReleaseArray(ref Sig);
			}
		}
		
		/// <summary>
		/// Same spooling rule as SignUpdate, applied to the data being verified.
		/// </summary>
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int Len = (FSpool != null) ? FSpool.Length : 0;
				SBUtils.Unit.SetLength(ref FSpool, Len + Size);
				SBUtils.Unit.SBMove(Buffer, Index, FSpool, Len, Size);
			}
			else 
			{
				FHashFunction.Update(Buffer, Index, Size);
			}

		}
		
		/// <summary>
		/// Returns VERIFY_SUCCESS or VERIFY_INVALID_SIGNATURE for a malformed or wrong signature.
		/// It throws only for bad key material.
		/// </summary>
		public override int VerifyFinal()
		{
			byte[] R = null;
			byte[] S = null;
			byte[] LHash = null;
			int RLen;
			int SLen;
			byte[] LN = null;
			byte[] LP = null;
			byte[] LA = null;
			byte[] LB = null;
			byte[] LPointX = null;
			byte[] LPointY = null;
			byte[] LPubKeyX = null;
			byte[] LPubKeyY = null;
			int ECType;
			int FieldType;
			int Customized;
			int Result = 0;

			if (!FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError(ERROR_BAD_KEY_MATERIAL, "Bad key material");
			}
			
			try
			{
				if (!FInputIsHash)
				{
					LHash = FHashFunction.Finish();
					Object localFHashFunction = FHashFunction;
					SBUtils.Unit.FreeAndNil(ref localFHashFunction);
					FHashFunction = (TElBuiltInHashFunction)(localFHashFunction);

				}
				else
				{
					SBUtils.Unit.SetLength(ref LHash, (FSpool != null) ? FSpool.Length : 0);
					SBUtils.Unit.SBMove(FSpool, 0, LHash, 0, (FSpool != null) ? FSpool.Length : 0);
					SBUtils.Unit.SetLength(ref FSpool, 0);
					// A supplied hash must match the digest size when one is known, e.g. SHA-256
					// gives 256 >> 3 = 32 bytes, so a 20-byte input is rejected. The default
					// constructor sets SHA-1, so there 20 bytes are expected.
					if ((FHashAlgorithm != (int)(SBConstants.Unit.SB_ALGORITHM_UNKNOWN)) &&
                        (SBUtils.Unit.GetDigestSizeBits(FHashAlgorithm) >> 3) != (LHash != null ? LHash.Length : 0))
					{
						Result = VERIFY_INVALID_SIGNATURE;
						return Result;
					}
				}

				// An empty signature (for example VerifyInit called with SigSize 0) fails without
				// touching the curve code.
				if (FSignature == null || FSignature.Length <= 0)
				{
					Result = VERIFY_INVALID_SIGNATURE;
					return Result;
				}

				if (FPlainECDSA)
				{
					// Splits the raw signature at its midpoint, giving S the extra byte when the
					// length is odd, e.g. 65 bytes gives R 32 and S 33.
					RLen = (FSignature != null ? FSignature.Length : 0)/2;
					SLen = (FSignature != null ? FSignature.Length : 0) - RLen;
					SBUtils.Unit.SetLength(ref R, RLen);
					SBUtils.Unit.SetLength(ref S, SLen);
					SBUtils.Unit.SBMove(FSignature, 0, R, 0, RLen);
					SBUtils.Unit.SBMove(FSignature, RLen, S, 0, SLen);
					Customized = 1;
				}
				else
				{
					// Decoding runs twice: first with zero sizes to learn the R and S lengths,
					// then into buffers of those lengths. A zero length at either step counts as
					// an invalid signature.
					Customized = 0;
					RLen = 0;
					SLen = 0;
                    DecodeSignature(FSignature, 0, (FSignature != null ? FSignature.Length : 0), ref R, 0, ref RLen, ref S, 0, ref SLen);
					if (RLen <= 0 || SLen <= 0)
					{
						Result = VERIFY_INVALID_SIGNATURE;
						return Result;
					}

					SBUtils.Unit.SetLength(ref R, RLen);
					SBUtils.Unit.SetLength(ref S, SLen);

                    DecodeSignature(FSignature, 0, (FSignature != null ? FSignature.Length : 0), ref R, 0, ref RLen, ref S, 0, ref SLen);
					if (RLen <= 0 || SLen <= 0)
					{
						Result = VERIFY_INVALID_SIGNATURE;
						return Result;
					}

					// Trims R and S to the exact decoded lengths so no padding reaches VerifyEx.
					SBUtils.Unit.SetLength(ref R, RLen);
					SBUtils.Unit.SetLength(ref S, SLen);
				}

				// Unlike signing, verification needs the public point QX/QY and not the private
				// scalar.
				LN = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_N, null);
				LP = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_P, null);
				LA = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_A, null);
				LB = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_B, null);
				LPointX = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_X, null);
				LPointY = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_Y, null);
				LPubKeyX = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_QX, null);
				LPubKeyY = FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_QY, null);
				ECType = SBCryptoProvUtils.Unit.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_FIELD_INT, null), 0);
				FieldType = SBCryptoProvUtils.Unit.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
				if (LPubKeyX == null || LPubKeyX.Length == 0 || 
					LPubKeyY == null || LPubKeyY.Length == 0 || 
					LN == null || LN.Length == 0 || 
					LA == null || LA.Length == 0 || 
					LB == null || LB.Length == 0 || 
					LPointX == null || LPointX.Length == 0 || 
					LPointY == null || LPointY.Length == 0 || 
					LP == null || LP.Length == 0)
				{
					throw new EElBuiltInCryptoProviderError(ERROR_BAD_KEY_MATERIAL, "Bad key material");
				}
				// Customized tells VerifyEx which signature form R and S came from, matching the
				// flag used in SignFinal.
				if (SBECDSA.Unit.VerifyEx(LHash, LPubKeyX, LPubKeyY, R, S, LA, LB, LPointX, LPointY, LN, LP, FieldType, ECType, Customized))
				{
					Result = VERIFY_SUCCESS;
				}
				else
				{
					Result = VERIFY_INVALID_SIGNATURE;
				}
			}
			finally
			{
				SBUtils.Unit.ReleaseArray(ref R);
				SBUtils.Unit.ReleaseArray(ref S);
                        SBUtils.Unit.ReleaseArray(ref LHash);
				SBUtils.Unit.ReleaseArray(ref LPubKeyX);
				SBUtils.Unit.ReleaseArray(ref LPubKeyY);
				SBUtils.Unit.ReleaseArray(ref LN);
				SBUtils.Unit.ReleaseArray(ref LP);
				SBUtils.Unit.ReleaseArray(ref LPointX);
				SBUtils.Unit.ReleaseArray(ref LPointY);
				SBUtils.Unit.ReleaseArray(ref LA);
				SBUtils.Unit.ReleaseArray(ref LB);
			}

			return Result;
		}
		
		//properties
		
		public int HashAlgorithm
		{
			// Setting a value other than SB_ALGORITHM_UNKNOWN overrides the OID-derived digest for
			// the next Init call.
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}
		
		
		/// <summary>
		/// Read in SignFinal and VerifyFinal, so it must match between the signer and the verifier
		/// of a signature.
		/// </summary>
		public bool PlainECDSA
		{
			get
			{
				return FPlainECDSA;
			}
			set
			{
				FPlainECDSA = value;
			}
		}
		
		
		/// <summary>
		/// Every instance shares the single MetaClass, which the constructors use for their support
		/// checks.
		/// </summary>
		public override SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto.MetaClass.Instance;
		}

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
        {
            /// <summary>
            /// Created once and returned by Instance and by the outer class's static helpers.
            /// </summary>
            internal static readonly TElBuiltInECDSAPublicKeyCrypto.MetaClass fInstance = new TElBuiltInECDSAPublicKeyCrypto.MetaClass();
            public MetaClass() : base()
            {

            }
            public static TElBuiltInECDSAPublicKeyCrypto.MetaClass Instance
            {
                get {
                    return fInstance;
                }
            }
            public override Type ActualType
            {
                get
                {
                    return typeof(TElBuiltInECDSAPublicKeyCrypto);
                }
            }

            /// <summary>
            /// Only the ECDSA code is accepted, even though SetKeyMaterial also takes EC and ECDH
            /// keys.
            /// </summary>
            protected internal override bool IsAlgorithmSupported(int Alg)
            {
                bool result = false;
                result = Alg == ALGORITHM_PK_ECDSA;
                return result;
            }

            /// <summary>
            /// The list of accepted identifiers matches the identifiers that GetUsedHashFunction
            /// maps, so the constructor accepts each of them.
            /// </summary>
            protected internal override bool IsAlgorithmSupported(byte[] OID)
            {
                bool result = false;
                if (SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_SHA1) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_SHA224) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_SHA256) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_SHA384) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_SHA512) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_RECOMMENDED) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA1) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA224) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA256) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA384) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_SHA512) ||
                    SBUtils.Unit.CompareContent(OID, SBConstants.Unit.SB_OID_ECDSA_PLAIN_RIPEMD160))
                {
                    result = true;
                }
                return result;
            }

            protected internal override string GetName()
            {
                string result = "ECDSA";
                return result;
            }

            protected internal override string GetDescription()
            {
                string result = "Implements ECDSA signing functionality";
                return result;
            }
            /// <summary>
            /// Factory entry points that run the matching constructors, so unsupported input throws
            /// here as well.
            /// </summary>
            public override Object @new(byte[] OID)
            {
                return new TElBuiltInECDSAPublicKeyCrypto(OID);
            }
            public override Object @new(int Alg)
            {
                return new TElBuiltInECDSAPublicKeyCrypto(Alg);
            }
            public override Object @new()
            {
                return new TElBuiltInECDSAPublicKeyCrypto();
            }

        }

    }
}
