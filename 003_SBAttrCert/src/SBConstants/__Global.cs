/*
 * Translates between object identifiers, held as byte arrays, and integer codes in three families:
 * public-key algorithms, signature algorithms and hash algorithms. Each family has a forward
 * method that tests the OID against a fixed list of SB_OID_ constants with
 * SBUtils.__Global.CompareContent and returns the code of the first match, or 32767 when nothing
 * matches. Each family also has a reverse method that switches on a code and returns one constant,
 * or the result of SBUtils.__Global.EmptyArray() for a code it does not list. The methods keep no
 * state, need no call order and read only their argument and the shared constants. The key and
 * signature pairs are not exact inverses: several OIDs share one code, and some codes appear in
 * only one direction.
 */
namespace SBConstants
{
	public partial class __Global
	{
		/// <summary>
		/// Finds the key-algorithm code by walking a chain of CompareContent tests, so the first
		/// constant that matches decides the result. For example, SB_OID_DSA_ALT gives 4, the same
		/// code as SB_OID_DSA. Only the code reaches the caller, so which of several aliases was
		/// matched is lost here. An OID matching none of the listed constants falls through to the
		/// final else and gives 32767.
		/// </summary>
		public static int GetPKAlgorithmByOID(byte[] OID)
		{
			int result;

			// Three different OIDs give 0: the two RSA constants tested on this line and
			// SB_OID_RSASIGNATURE_RIPEMD160_ISO9796 on the next test. GetOIDByPKAlgorithm(0)
			// returns only SB_OID_RSAENCRYPTION. The codes 0 and 11 here match what
			// GetSigAlgorithmByOID returns for the same RSAENCRYPTION and RSAPSS constants. The
			// DH, OAEP and EC constants, however, are recognised only by this method.
			if (SBUtils.__Global.CompareContent(OID, SB_OID_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SB_OID_EA_RSA)) result = 0;
			else
				if (SBUtils.__Global.CompareContent(OID, SB_OID_RSASIGNATURE_RIPEMD160_ISO9796)) result = 0;
				else
					if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA) || SBUtils.__Global.CompareContent(OID, SB_OID_DSA_ALT)) result = 4;
					else
						if (SBUtils.__Global.CompareContent(OID, SB_OID_DH)) result = 6;
						else
							if (SBUtils.__Global.CompareContent(OID, SB_OID_RSAPSS)) result = 11;
							else
								if (SBUtils.__Global.CompareContent(OID, SB_OID_RSAOAEP)) result = 12;
								else
									if (SBUtils.__Global.CompareContent(OID, SB_OID_EC_KEY)) result = 21;
									else
										if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3410_1994)) result = 23;
										else
											if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3410_2001)) result = 24;
											else
												result = 32767;
			// When no test matched, this returns the 32767 set by the final else.
			// GetOIDByPKAlgorithm has no case for 32767, so passing that value back gives the
			// EmptyArray result.
			return result;
		}

		/// <summary>
		/// Does the reverse of GetPKAlgorithmByOID by choosing one OID constant for each
		/// key-algorithm code. Several cases also accept a second or third code that
		/// GetPKAlgorithmByOID never returns: 29697 beside 0, 29698 beside 4, 29703 beside 6, and
		/// 29701 and 29705 beside 21. Callers holding those values therefore still get an OID.
		/// </summary>
		public static byte[] GetOIDByPKAlgorithm(int Algorithm)
		{
			byte[] result;

			// Every case assigns result and breaks, and the default catches any other value,
			// including 32767 and negative numbers, so result is always set before the return.
			switch (Algorithm)
			{
				// Both 0 and 29697 give SB_OID_RSAENCRYPTION. The EA_RSA and ISO9796 OIDs, which
				// GetPKAlgorithmByOID also maps to 0, can never come out of this method.
				case 0:
				case 29697:
					result = (byte[])SB_OID_RSAENCRYPTION;
					break;
				// Both 4 and 29698 give SB_OID_DSA. An input of SB_OID_DSA_ALT therefore goes
				// through GetPKAlgorithmByOID and back to SB_OID_DSA, not to itself.
				case 4:
				case 29698:
					result = (byte[])SB_OID_DSA;
					break;
				case 6:
				case 29703:
					result = (byte[])SB_OID_DH;
					break;
				// Codes 11 and 12 give the same RSAPSS and RSAOAEP constants that
				// GetOIDBySigAlgorithm returns for 11 and 12.
				case 11:
					result = (byte[])SB_OID_RSAPSS;
					break;
				case 12:
					result = (byte[])SB_OID_RSAOAEP;
					break;
				// Three codes share SB_OID_EC_KEY, but only 21 is ever produced by
				// GetPKAlgorithmByOID.
				case 21:
				case 29701:
				case 29705:
					result = (byte[])SB_OID_EC_KEY;
					break;
				// Codes 23 and 24 return the bare GOST key constants. GetSigAlgorithmByOID maps
				// those same constants to 25 and 26, so a code must be read back through the
				// method family that produced it.
				case 23:
					result = (byte[])SB_OID_GOST_R3410_1994;
					break;
				case 24:
					result = (byte[])SB_OID_GOST_R3410_2001;
					break;
				// Every unlisted code ends here and gets the EmptyArray result. No case in this
				// switch throws.
				default:
					result = SBUtils.__Global.EmptyArray();
					break;
			}

			return result;
		}

		/// <summary>
		/// Finds a signature-algorithm code with the longest CompareContent chain in the file,
		/// again stopping at the first match and giving 32767 when nothing matches. The tests run
		/// in groups that follow the constant names: RSA with various digests, RSAPSS, DSA, then
		/// ECDSA, plain-format ECDSA, GOST and the Whirlpool RSA constant.
		/// </summary>
		public static int GetSigAlgorithmByOID(byte[] OID)
		{
			int result;

			// Several constants share one code. Both SHA1_RSAENCRYPTION constants give 3, SHA1_DSA
			// and DSA_SHA1_ALT give 5, and each GOST hash-with-signature constant shares its code
			// with the bare GOST_R3410 key constant (25 for the 1994 pair, 26 for the 2001 pair).
			// Bare key OIDs are matched as well: SB_OID_RSAENCRYPTION gives 0, and SB_OID_DSA
			// gives 4, tested only after the DSA-with-hash constants. SB_OID_RSAOAEP is not
			// tested, so it gives 32767. Because the tests run in order, if two constants ever
			// held equal content, the earlier code would win.
			if (SBUtils.__Global.CompareContent(OID, SB_OID_RSAENCRYPTION)) result = 0;
			else
				if (SBUtils.__Global.CompareContent(OID, SB_OID_MD2_RSAENCRYPTION)) result = 1;
				else
					if (SBUtils.__Global.CompareContent(OID, SB_OID_MD5_RSAENCRYPTION)) result = 2;
					else
						if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA1_RSAENCRYPTION)) result = 3;
						else
							if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA1_RSAENCRYPTION2)) result = 3;
							else
								if (SBUtils.__Global.CompareContent(OID, SB_OID_RSAPSS)) result = 11;
								else
									if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA1_DSA) || SBUtils.__Global.CompareContent(OID, SB_OID_DSA_SHA1_ALT)) result = 5;
									else
										if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA_SHA224)) result = 34;
										else
											if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA_SHA256)) result = 35;
											else
												if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA_SHA3_224_INT)) result = 60;
												else
													if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA_SHA3_256_INT)) result = 61;
													else
														if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA_BLAKE2S_224_INT)) result = 86;
														else
															if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA_BLAKE2S_256_INT)) result = 87;
															else
																if (SBUtils.__Global.CompareContent(OID, SB_OID_DSA)) result = 4;
																else
																	if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA224_RSAENCRYPTION)) result = 7;
																	else
																		if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA256_RSAENCRYPTION)) result = 8;
																		else
																			if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA384_RSAENCRYPTION)) result = 9;
																			else
																				if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA512_RSAENCRYPTION)) result = 10;
																				else
																					if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_224_RSAENCRYPTION_INT)) result = 48;
																					else
																						if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_256_RSAENCRYPTION_INT)) result = 49;
																						else
																							if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_384_RSAENCRYPTION_INT)) result = 50;
																							else
																								if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_512_RSAENCRYPTION_INT)) result = 51;
																								else
																									if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_128_RSAENCRYPTION_INT)) result = 62;
																									else
																										if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_160_RSAENCRYPTION_INT)) result = 63;
																										else
																											if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_224_RSAENCRYPTION_INT)) result = 64;
																											else
																												if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_256_RSAENCRYPTION_INT)) result = 65;
																												else
																													if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_160_RSAENCRYPTION_INT)) result = 66;
																													else
																														if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_256_RSAENCRYPTION_INT)) result = 67;
																														else
																															if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_384_RSAENCRYPTION_INT)) result = 68;
																															else
																																if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_512_RSAENCRYPTION_INT)) result = 69;
																																else
																																	if (SBUtils.__Global.CompareContent(OID, SB_OID_RSASIGNATURE_RIPEMD160)) result = 13;
																																	else
																																		if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA1)) result = 15;
																																		else
																																			if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_RECOMMENDED)) result = 16;
																																			else
																																				if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA224)) result = 17;
																																				else
																																					if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA256)) result = 18;
																																					else
																																						if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA384)) result = 19;
																																						else
																																							if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA512)) result = 20;
																																							else
																																								if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA3_224_INT)) result = 52;
																																								else
																																									if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA3_256_INT)) result = 53;
																																									else
																																										if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA3_384_INT)) result = 54;
																																										else
																																											if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SHA3_512_INT)) result = 55;
																																											else
																																												if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2S_128_INT)) result = 70;
																																												else
																																													if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2S_160_INT)) result = 71;
																																													else
																																														if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2S_224_INT)) result = 72;
																																														else
																																															if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2S_256_INT)) result = 73;
																																															else
																																																if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2B_160_INT)) result = 74;
																																																else
																																																	if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2B_256_INT)) result = 75;
																																																	else
																																																		if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2B_384_INT)) result = 76;
																																																		else
																																																			if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_BLAKE2B_512_INT)) result = 77;
																																																			else
																																																				if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_SPECIFIED)) result = 22;
																																																				else
																																																					if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA1)) result = 27;
																																																					else
																																																						if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA224)) result = 28;
																																																						else
																																																							if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA256)) result = 29;
																																																							else
																																																								if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA384)) result = 30;
																																																								else
																																																									if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA512)) result = 31;
																																																									else
																																																										if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA3_224_INT)) result = 56;
																																																										else
																																																											if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA3_256_INT)) result = 57;
																																																											else
																																																												if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA3_384_INT)) result = 58;
																																																												else
																																																													if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_SHA3_512_INT)) result = 59;
																																																													else
																																																														if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2S_128_INT)) result = 78;
																																																														else
																																																															if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2S_160_INT)) result = 79;
																																																															else
																																																																if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2S_224_INT)) result = 80;
																																																																else
																																																																	if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2S_256_INT)) result = 81;
																																																																	else
																																																																		if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2B_160_INT)) result = 82;
																																																																		else
																																																																			if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2B_256_INT)) result = 83;
																																																																			else
																																																																				if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2B_384_INT)) result = 84;
																																																																				else
																																																																					if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_BLAKE2B_512_INT)) result = 85;
																																																																					else
																																																																						if (SBUtils.__Global.CompareContent(OID, SB_OID_ECDSA_PLAIN_RIPEMD160)) result = 32;
																																																																						else
																																																																							if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3411_1994_WITH_GOST_R3410_1994)) result = 25;
																																																																							else
																																																																								if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3410_1994)) result = 25;
																																																																								else
																																																																									if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3411_1994_WITH_GOST_R3410_2001)) result = 26;
																																																																									else
																																																																										if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3410_2001)) result = 26;
																																																																										else
																																																																											if (SBUtils.__Global.CompareContent(OID, SB_OID_WHIRLPOOL_RSAENCRYPTION_MIVAZO)) result = 33;
																																																																											else
																																																																												result = 32767;
			// The codes do not follow test position. For example, 34 and 35 are tested between 5
			// and 4, and the 48–87 codes are spread among the 7–33 range. A new entry therefore
			// needs a code not already used by either this chain or the GetOIDBySigAlgorithm
			// switch.
			return result;
		}

		/// <summary>
		/// Does the reverse of GetSigAlgorithmByOID with one case per code. Where several OIDs
		/// share a code, the one tested first forward is returned: 3 gives
		/// SB_OID_SHA1_RSAENCRYPTION rather than the ...2 variant, 5 gives SB_OID_SHA1_DSA, and 25
		/// and 26 give the GOST_R3411-with-R3410 constants rather than the bare key OIDs.
		/// </summary>
		public static byte[] GetOIDBySigAlgorithm(int Algorithm)
		{
			byte[] result;

			// Codes 0 and 4 have no case. The plain RSAENCRYPTION and DSA OIDs, which
			// GetSigAlgorithmByOID maps to 0 and 4, therefore come back as the EmptyArray result;
			// GetOIDByPKAlgorithm returns those OIDs for the same codes.
			switch (Algorithm)
			{
				// C# rejects a duplicate case label at compile time, so each code maps to exactly
				// one OID here, while the forward chain may map several OIDs to it.
				case 1:
					result = (byte[])SB_OID_MD2_RSAENCRYPTION;
					break;
				case 2:
					result = (byte[])SB_OID_MD5_RSAENCRYPTION;
					break;
				case 3:
					result = (byte[])SB_OID_SHA1_RSAENCRYPTION;
					break;
				case 11:
					result = (byte[])SB_OID_RSAPSS;
					break;
				// Code 12 is accepted and gives SB_OID_RSAOAEP, although GetSigAlgorithmByOID has
				// no test for that constant and never produces 12.
				case 12:
					result = (byte[])SB_OID_RSAOAEP;
					break;
				// Only SB_OID_SHA1_DSA is returned for 5, so SB_OID_DSA_SHA1_ALT goes through the
				// forward method and back to SB_OID_SHA1_DSA, not to itself.
				case 5:
					result = (byte[])SB_OID_SHA1_DSA;
					break;
				case 34:
					result = (byte[])SB_OID_DSA_SHA224;
					break;
				case 35:
					result = (byte[])SB_OID_DSA_SHA256;
					break;
				case 60:
					result = (byte[])SB_OID_DSA_SHA3_224_INT;
					break;
				case 61:
					result = (byte[])SB_OID_DSA_SHA3_256_INT;
					break;
				case 86:
					result = (byte[])SB_OID_DSA_BLAKE2S_224_INT;
					break;
				case 87:
					result = (byte[])SB_OID_DSA_BLAKE2S_256_INT;
					break;
				case 7:
					result = (byte[])SB_OID_SHA224_RSAENCRYPTION;
					break;
				case 8:
					result = (byte[])SB_OID_SHA256_RSAENCRYPTION;
					break;
				case 9:
					result = (byte[])SB_OID_SHA384_RSAENCRYPTION;
					break;
				case 10:
					result = (byte[])SB_OID_SHA512_RSAENCRYPTION;
					break;
				case 48:
					result = (byte[])SB_OID_SHA3_224_RSAENCRYPTION_INT;
					break;
				case 49:
					result = (byte[])SB_OID_SHA3_256_RSAENCRYPTION_INT;
					break;
				case 50:
					result = (byte[])SB_OID_SHA3_384_RSAENCRYPTION_INT;
					break;
				case 51:
					result = (byte[])SB_OID_SHA3_512_RSAENCRYPTION_INT;
					break;
				case 62:
					result = (byte[])SB_OID_BLAKE2S_128_RSAENCRYPTION_INT;
					break;
				case 63:
					result = (byte[])SB_OID_BLAKE2S_160_RSAENCRYPTION_INT;
					break;
				case 64:
					result = (byte[])SB_OID_BLAKE2S_224_RSAENCRYPTION_INT;
					break;
				case 65:
					result = (byte[])SB_OID_BLAKE2S_256_RSAENCRYPTION_INT;
					break;
				case 66:
					result = (byte[])SB_OID_BLAKE2B_160_RSAENCRYPTION_INT;
					break;
				case 67:
					result = (byte[])SB_OID_BLAKE2B_256_RSAENCRYPTION_INT;
					break;
				case 68:
					result = (byte[])SB_OID_BLAKE2B_384_RSAENCRYPTION_INT;
					break;
				case 69:
					result = (byte[])SB_OID_BLAKE2B_512_RSAENCRYPTION_INT;
					break;
				case 13:
					result = (byte[])SB_OID_RSASIGNATURE_RIPEMD160;
					break;
				case 15:
					result = (byte[])SB_OID_ECDSA_SHA1;
					break;
				// 29702 is a second code for SB_OID_ECDSA_RECOMMENDED. GetSigAlgorithmByOID never
				// returns it, so it works only in this direction.
				case 16:
				case 29702:
					result = (byte[])SB_OID_ECDSA_RECOMMENDED;
					break;
				case 17:
					result = (byte[])SB_OID_ECDSA_SHA224;
					break;
				case 18:
					result = (byte[])SB_OID_ECDSA_SHA256;
					break;
				case 19:
					result = (byte[])SB_OID_ECDSA_SHA384;
					break;
				case 20:
					result = (byte[])SB_OID_ECDSA_SHA512;
					break;
				case 52:
					result = (byte[])SB_OID_ECDSA_SHA3_224_INT;
					break;
				case 53:
					result = (byte[])SB_OID_ECDSA_SHA3_256_INT;
					break;
				case 54:
					result = (byte[])SB_OID_ECDSA_SHA3_384_INT;
					break;
				case 55:
					result = (byte[])SB_OID_ECDSA_SHA3_512_INT;
					break;
				case 70:
					result = (byte[])SB_OID_ECDSA_BLAKE2S_128_INT;
					break;
				case 71:
					result = (byte[])SB_OID_ECDSA_BLAKE2S_160_INT;
					break;
				case 72:
					result = (byte[])SB_OID_ECDSA_BLAKE2S_224_INT;
					break;
				case 73:
					result = (byte[])SB_OID_ECDSA_BLAKE2S_256_INT;
					break;
				case 74:
					result = (byte[])SB_OID_ECDSA_BLAKE2B_160_INT;
					break;
				case 75:
					result = (byte[])SB_OID_ECDSA_BLAKE2B_256_INT;
					break;
				case 76:
					result = (byte[])SB_OID_ECDSA_BLAKE2B_384_INT;
					break;
				case 77:
					result = (byte[])SB_OID_ECDSA_BLAKE2B_512_INT;
					break;
				case 22:
					result = (byte[])SB_OID_ECDSA_SPECIFIED;
					break;
				case 27:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA1;
					break;
				case 28:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA224;
					break;
				case 29:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA256;
					break;
				case 30:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA384;
					break;
				case 31:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA512;
					break;
				case 56:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA3_224_INT;
					break;
				case 57:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA3_256_INT;
					break;
				case 58:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA3_384_INT;
					break;
				case 59:
					result = (byte[])SB_OID_ECDSA_PLAIN_SHA3_512_INT;
					break;
				case 78:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2S_128_INT;
					break;
				case 79:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2S_160_INT;
					break;
				case 80:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2S_224_INT;
					break;
				case 81:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2S_256_INT;
					break;
				case 82:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2B_160_INT;
					break;
				case 83:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2B_256_INT;
					break;
				case 84:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2B_384_INT;
					break;
				case 85:
					result = (byte[])SB_OID_ECDSA_PLAIN_BLAKE2B_512_INT;
					break;
				case 32:
					result = (byte[])SB_OID_ECDSA_PLAIN_RIPEMD160;
					break;
				// Code 25 returns the hash-with-signature GOST constant. The bare
				// SB_OID_GOST_R3410_1994, which also maps to 25 forward, comes instead from
				// GetOIDByPKAlgorithm(23); likewise the 2001 constant comes from code 24 there.
				case 25:
					result = (byte[])SB_OID_GOST_R3411_1994_WITH_GOST_R3410_1994;
					break;
				case 26:
					result = (byte[])SB_OID_GOST_R3411_1994_WITH_GOST_R3410_2001;
					break;
				case 33:
					result = (byte[])SB_OID_WHIRLPOOL_RSAENCRYPTION_MIVAZO;
					break;
				// Any code without a case falls here and gets the EmptyArray result. Examples are
				// 0, 4, 14, 23, 24, 32767 and every key-only code such as 29697.
				default:
					result = SBUtils.__Global.EmptyArray();
					break;
			}

			return result;
		}

		/// <summary>
		/// Finds a digest code, between 28929 and 28954, by the same first-match chain, giving
		/// 32767 when nothing matches. Unlike the signature pair, each of the 24 codes this chain
		/// can return has exactly one case in GetOIDByHashAlgorithm, and that case returns the same
		/// constant that matched. Every listed OID therefore survives a round trip unchanged.
		/// </summary>
		public static int GetHashAlgorithmByOID(byte[] OID)
		{
			int result;

			// The codes do not follow test order. SHA1 is 28929 and MD5 is 28930 although MD2
			// (28931) is tested between them. SHA3_256 is 28946 while SHA3_384 and SHA3_512 take
			// 28944 and 28945. Neither 28938 nor 28939 is ever produced.
			if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA1)) result = 28929;
			else
				if (SBUtils.__Global.CompareContent(OID, SB_OID_MD2)) result = 28931;
				else
					if (SBUtils.__Global.CompareContent(OID, SB_OID_MD4)) result = 28936;
					else
						if (SBUtils.__Global.CompareContent(OID, SB_OID_MD5)) result = 28930;
						else
							if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA224)) result = 28935;
							else
								if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA256)) result = 28932;
								else
									if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA384)) result = 28933;
									else
										if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA512)) result = 28934;
										else
											if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_224)) result = 28943;
											else
												if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_256)) result = 28946;
												else
													if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_384)) result = 28944;
													else
														if (SBUtils.__Global.CompareContent(OID, SB_OID_SHA3_512)) result = 28945;
														else
															if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_128)) result = 28947;
															else
																if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_160)) result = 28948;
																else
																	if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_224)) result = 28949;
																	else
																		if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2S_256)) result = 28950;
																		else
																			if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_160)) result = 28951;
																			else
																				if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_256)) result = 28952;
																				else
																					if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_384)) result = 28953;
																					else
																						if (SBUtils.__Global.CompareContent(OID, SB_OID_BLAKE2B_512)) result = 28954;
																						else
																							if (SBUtils.__Global.CompareContent(OID, SB_OID_RIPEMD160)) result = 28937;
																							else
																								if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_R3411_1994)) result = 28940;
																								else
																									if (SBUtils.__Global.CompareContent(OID, SB_OID_WHIRLPOOL)) result = 28941;
																									else
																										if (SBUtils.__Global.CompareContent(OID, SB_OID_POLY1305_MIVAZO)) result = 28942;
																										else
																											result = 32767;
			// When no constant matched, this returns 32767, for which GetOIDByHashAlgorithm has no
			// case.
			return result;
		}

		/// <summary>
		/// Does the reverse of GetHashAlgorithmByOID with one case per code and no alias codes,
		/// unlike the key and signature switches.
		/// </summary>
		public static byte[] GetOIDByHashAlgorithm(int Algorithm)
		{
			byte[] result;

			// The cases follow the order of the forward chain, so when a hash is added, a missing
			// pair of entries is easy to spot.
			switch (Algorithm)
			{
				case 28929:
					result = (byte[])SB_OID_SHA1;
					break;
				case 28931:
					result = (byte[])SB_OID_MD2;
					break;
				case 28936:
					result = (byte[])SB_OID_MD4;
					break;
				case 28930:
					result = (byte[])SB_OID_MD5;
					break;
				case 28935:
					result = (byte[])SB_OID_SHA224;
					break;
				case 28932:
					result = (byte[])SB_OID_SHA256;
					break;
				case 28933:
					result = (byte[])SB_OID_SHA384;
					break;
				case 28934:
					result = (byte[])SB_OID_SHA512;
					break;
				case 28943:
					result = (byte[])SB_OID_SHA3_224;
					break;
				case 28946:
					result = (byte[])SB_OID_SHA3_256;
					break;
				case 28944:
					result = (byte[])SB_OID_SHA3_384;
					break;
				case 28945:
					result = (byte[])SB_OID_SHA3_512;
					break;
				case 28947:
					result = (byte[])SB_OID_BLAKE2S_128;
					break;
				case 28948:
					result = (byte[])SB_OID_BLAKE2S_160;
					break;
				case 28949:
					result = (byte[])SB_OID_BLAKE2S_224;
					break;
				case 28950:
					result = (byte[])SB_OID_BLAKE2S_256;
					break;
				case 28951:
					result = (byte[])SB_OID_BLAKE2B_160;
					break;
				case 28952:
					result = (byte[])SB_OID_BLAKE2B_256;
					break;
				case 28953:
					result = (byte[])SB_OID_BLAKE2B_384;
					break;
				case 28954:
					result = (byte[])SB_OID_BLAKE2B_512;
					break;
				case 28937:
					result = (byte[])SB_OID_RIPEMD160;
					break;
				case 28940:
					result = (byte[])SB_OID_GOST_R3411_1994;
					break;
				case 28941:
					result = (byte[])SB_OID_WHIRLPOOL;
					break;
				case 28942:
					result = (byte[])SB_OID_POLY1305_MIVAZO;
					break;
				// Any code outside the 24 listed gets the EmptyArray result. This includes 32767
				// and every key or signature code the other methods use, since none of those fall
				// in 28929–28954.
				default:
					result = SBUtils.__Global.EmptyArray();
					break;
			}

			return result;
		}
	}
}
