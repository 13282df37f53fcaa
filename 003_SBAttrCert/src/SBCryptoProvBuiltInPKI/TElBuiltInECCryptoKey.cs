/*
 * Holds an elliptic-curve key for the built-in provider: a domain-parameter object, the public
 * point as separate X and Y coordinate arrays plus a cached encoded form, and the private scalar,
 * with two flags saying whether the public and secret parts are present. Generate, the Import
 * methods and Clone all end by filling those arrays and flags, and most paths route values through
 * SetKeyProp, which decodes property buffers into the domain parameters and key arrays. GetKeyProp
 * is the matching reader; the export methods and Equals read through it, and it encodes the point
 * from X and Y when no cached form exists and keeps the bytes until the coordinates change. The
 * public and secret flags only count once the domain parameters pass their check, so the curve
 * must be set before a key is generated or judged valid.
 */
using System;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// The key is always exportable, never persistent and has no key storage; its bit size is the
	/// subgroup size of the curve held in FDomainParameters.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElBuiltInECCryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		/// <summary>
		/// Public-part flag. SetKeyProp recomputes it from FQX and FQY, while Generate and
		/// ImportSecret set it directly; GetIsPublic also requires the domain check to pass.
		/// </summary>
		internal bool FPublicKey;

		/// <summary>
		/// Secret-part flag. GetKeyProp hands out D only while this is set, which ExportSecret and
		/// the other key's side of Equals depend on.
		/// </summary>
		internal bool FSecretKey;

		/// <summary>
		/// Public point X coordinate as raw bytes, filled by BufferToPoint, key generation or the
		/// QX property; FQY below is its Y counterpart.
		/// </summary>
		internal byte[] FQX;

		internal byte[] FQY;

		/// <summary>
		/// Cached encoded public point. SetKeyProp for Q stores the exact bytes it decoded,
		/// GetKeyProp stores the encoding it builds, and setting QX, QY or generating a key empties
		/// it so the next read encodes again.
		/// </summary>
		internal byte[] FQ;

		/// <summary>
		/// Private scalar bytes; empty whenever the key has no secret part.
		/// </summary>
		internal byte[] FD;

		/// <summary>
		/// Curve description owned by this key: created in the constructor, reset by Reset and
		/// freed in Destroy.
		/// </summary>
		internal SBECCommon.TElECDomainParameters FDomainParameters;

		/// <summary>
		/// Encoding choice passed to PointToBuffer when GetKeyProp builds a point; SetKeyProp for Q
		/// also sets it from the format byte of the point it decodes.
		/// </summary>
		internal bool FCompressPoints;

		internal bool FHybridPoints;

		/// <summary>
		/// When set, GetIsValid goes beyond presence checks and runs ValidateKey on D, QX and QY
		/// against the curve.
		/// </summary>
		internal bool FStrictKeyValidation;

		/// <summary>
		/// Hash algorithm id, exchanged with callers as an OID through the hash-algorithm property
		/// and copied by Clone.
		/// </summary>
		internal int FHashAlgorithm;

		/// <summary>
		/// Every flag getter and Generate gate on this, so a key with incomplete parameters reports
		/// itself as neither public, secret nor valid, whatever its arrays hold.
		/// </summary>
		internal bool CheckDomainParameters()
		{
			bool valid = FDomainParameters.Check();
			return valid;
		}

		/// <summary>
		/// Example: FPublicKey is true after importing a point, but if the domain parameters were
		/// later reset the check fails and this returns false.
		/// </summary>
		protected override bool GetIsPublic()
		{
			bool result = FPublicKey && CheckDomainParameters();
			return result;
		}

		protected override bool GetIsSecret()
		{
			bool result = FSecretKey && CheckDomainParameters();
			return result;
		}

		/// <summary>
		/// These three answers are fixed: exportable is always true, persistent always false, and
		/// GetKeyStorage always null.
		/// </summary>
		protected override bool GetIsExportable()
		{
			bool result = true;
			return result;
		}

		protected override bool GetIsPersistent()
		{
			bool result = false;
			return result;
		}

		/// <summary>
		/// Starts from the domain check and ands in a presence test for each part the flags claim,
		/// so good parameters with neither flag set count as valid. Example: FPublicKey true,
		/// FSecretKey false, FQY empty gives false before any strict check. ValidateKey runs only
		/// when every presence test passed and strict validation is on; for a public-only key FD is
		/// then passed as it stands.
		/// </summary>
		protected override bool GetIsValid()
		{
			bool valid = CheckDomainParameters();
			if (valid)
			{
				if (FPublicKey)
				{
					valid = valid && FQX != null && FQX.Length > 0;
					valid = valid && FQY != null && FQY.Length > 0;
				}
				if (FSecretKey)
				{
					valid = valid && FD != null && FD.Length > 0;
				}
				if (valid && FStrictKeyValidation)
				{
					valid = (valid && SBECCommon.__Global.ValidateKey(FDomainParameters, FD, FQX, FQY));
				}
			}
			return valid;
		}

		/// <summary>
		/// Fixed algorithm constant; Equals compares it with the other key's Algorithm before
		/// looking at any field.
		/// </summary>
		protected override int GetAlgorithm()
		{
			int result = 29701;
			return result;
		}

		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
		{
			SBCryptoProv.TElCustomCryptoKeyStorage result = null;
			return result;
		}

		/// <summary>
		/// Bit size comes from the curve's subgroup, not from the length of D or the point.
		/// </summary>
		protected override int GetBits()
		{
			int subgroupBits = FDomainParameters.SubgroupBits;
			return subgroupBits;
		}

		/// <summary>
		/// The domain-parameter object must exist before Reset, because Reset calls its Reset.
		/// </summary>
		public TElBuiltInECCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			FDomainParameters = new SBECCommon.TElECDomainParameters();
			Reset();
		}

		/// <summary>
		/// FreeAndNil takes a ref object, so the field goes through an object-typed local and is
		/// written back, leaving FDomainParameters null. The key must not be used afterwards, since
		/// the flag getters and GetBits all read the domain parameters.
		/// </summary>
		public override void Destroy()
		{
			object fDomainParameters = FDomainParameters;
			SBUtils.__Global.FreeAndNil(ref fDomainParameters);
			FDomainParameters = (SBECCommon.TElECDomainParameters)fDomainParameters;
			SBUtils.__Global.ReleaseArray(ref FQX);
			SBUtils.__Global.ReleaseArray(ref FQY);
			SBUtils.__Global.ReleaseArray(ref FQ);
			SBUtils.__Global.ReleaseArray(ref FD);
			base.Destroy();
		}

		/// <summary>
		/// Clears both flags, the scalar and the coordinates and resets the curve. FQ, the
		/// point-format flags, the strict flag and the hash algorithm keep their values; FQ stays
		/// unreachable because GetKeyProp returns it only while the public flag and both
		/// coordinates are set.
		/// </summary>
		public override void Reset()
		{
			FPublicKey = false;
			FSecretKey = false;
			FDomainParameters.Reset();
			SBUtils.__Global.SetLength(ref FD, 0);
			SBUtils.__Global.SetLength(ref FQX, 0);
			SBUtils.__Global.SetLength(ref FQY, 0);
		}

		/// <summary>
		/// Each Params entry is applied as a key property first, so the curve can be chosen in the
		/// same call; the new key then replaces both parts, and the curve must already pass
		/// CheckDomainParameters or the method throws before generating anything.
		/// </summary>
		public override void Generate(int Bits, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			int outQXSize = 0;
			int outQYSize = 0;
			if (Params != null)
			{
				for (int i = 0; i < Params.Count; i++)
				{
					SetKeyProp(Params.get_OIDs(i), Params[i]);
				}
			}
			// Flags are cleared before the check, so if it throws the key reports neither part
			// even though the old arrays remain.
			FPublicKey = false;
			FSecretKey = false;
			if (!CheckDomainParameters())
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88077, "Invalid elliptic curve domain parameters");
			}
			// External generation needs a built-in provider with UsePlatformKeyGeneration on. If
			// the platform supports it, it is used; if not, the rollback option decides. Example:
			// Use on, not supported, rollback on gives false and the built-in generator runs; with
			// rollback off it stays true and the external call is made anyway.
			bool useExternalGeneration;
			if (FCryptoProvider is SBCryptoProvBuiltIn.TElBuiltInCryptoProvider)
			{
				useExternalGeneration = ((FCryptoProvider as SBCryptoProvBuiltIn.TElBuiltInCryptoProvider).Options as SBCryptoProvBuiltIn.TElBuiltInCryptoProviderOptions).UsePlatformKeyGeneration && (!SBECDSA.__Global.ExternalGenerationSupported() ? !((FCryptoProvider as SBCryptoProvBuiltIn.TElBuiltInCryptoProvider).Options as SBCryptoProvBuiltIn.TElBuiltInCryptoProviderOptions).RollbackToBuiltInKeyGeneration : true);
			}
			else
			{
				useExternalGeneration = false;
			}
			// First pass: sizes start at zero and its return value is ignored; only the sizes it
			// writes back are used, to allocate FD, FQX and FQY for the second pass.
			int outDSize = 0;
			if (useExternalGeneration)
			{
				SBECDSA.__Global.ExternalGenerateEx(FDomainParameters.A, FDomainParameters.B, FDomainParameters.X, FDomainParameters.Y, FDomainParameters.N, FDomainParameters.P, FDomainParameters.Curve, FDomainParameters.CurveOID, FDomainParameters.FieldType, FDomainParameters.Field, ref FD, ref outDSize, ref FQX, ref outQXSize, ref FQY, ref outQYSize);
			}
			else
			{
				SBECDSA.__Global.GenerateEx(FDomainParameters.A, FDomainParameters.B, FDomainParameters.X, FDomainParameters.Y, FDomainParameters.N, FDomainParameters.P, FDomainParameters.FieldType, FDomainParameters.Field, ref FD, ref outDSize, ref FQX, ref outQXSize, ref FQY, ref outQYSize);
			}
			SBUtils.__Global.SetLength(ref FD, outDSize);
			SBUtils.__Global.SetLength(ref FQX, outQXSize);
			SBUtils.__Global.SetLength(ref FQY, outQYSize);
			bool generated;
			// Second pass fills the allocated arrays; its result decides success, and a false
			// result throws, leaving both flags cleared.
			if (useExternalGeneration)
			{
				generated = SBECDSA.__Global.ExternalGenerateEx(FDomainParameters.A, FDomainParameters.B, FDomainParameters.X, FDomainParameters.Y, FDomainParameters.N, FDomainParameters.P, FDomainParameters.Curve, FDomainParameters.CurveOID, FDomainParameters.FieldType, FDomainParameters.Field, ref FD, ref outDSize, ref FQX, ref outQXSize, ref FQY, ref outQYSize);
			}
			else
			{
				generated = SBECDSA.__Global.GenerateEx(FDomainParameters.A, FDomainParameters.B, FDomainParameters.X, FDomainParameters.Y, FDomainParameters.N, FDomainParameters.P, FDomainParameters.FieldType, FDomainParameters.Field, ref FD, ref outDSize, ref FQX, ref outQXSize, ref FQY, ref outQYSize);
			}
			if (!generated)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88095, "Key generation failed");
			}
			// Trims the arrays to the sizes the generator reported, and empties FQ so the next
			// GetKeyProp for Q encodes the new point with the current format flags.
			SBUtils.__Global.SetLength(ref FD, outDSize);
			SBUtils.__Global.SetLength(ref FQX, outQXSize);
			SBUtils.__Global.SetLength(ref FQY, outQYSize);
			SBUtils.__Global.SetLength(ref FQ, 0);
			FPublicKey = true;
			FSecretKey = true;
		}

		/// <summary>
		/// Buffer holds an encoded point: Size bytes from StartIndex are copied out and handed to
		/// SetKeyProp as Q, which decodes them into FQX and FQY, caches the bytes in FQ and sets
		/// the point-format flags. Params run first so they can set the curve the point is decoded
		/// against.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] keyBlob = null;
			try
			{
				if (Params != null)
				{
					for (int i = 0; i < Params.Count; i++)
					{
						SetKeyProp(Params.get_OIDs(i), Params[i]);
					}
				}
				// Clearing first means a Size of 0 leaves the key non-public, because SetKeyProp
				// returns early on an empty value; an undecodable buffer throws from SetKeyProp
				// instead.
				ClearPublic();
				SBUtils.__Global.SetLength(ref keyBlob, Size);
				SBUtils.__Global.SBMove(Buffer, StartIndex, keyBlob, 0, Size);
				SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, keyBlob);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref keyBlob);
			}
		}

		/// <summary>
		/// Parses an ASN.1 structure: one constructed field of tag 48 holding an integer version
		/// that must be 1, an octet string with D, and optionally a later field of tag 161 holding
		/// a bit string with the point. Any other shape throws error 88070. Only the secret part is
		/// cleared up front; when no tag 161 field is present, whatever public part the key had
		/// stays.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			if (Params != null)
			{
				for (int i = 0; i < Params.Count; i++)
				{
					SetKeyProp(Params.get_OIDs(i), Params[i]);
				}
			}
			ClearSecret();
			SBASN1Tree.TElASN1ConstrainedTag root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			SBASN1Tree.TElASN1CustomTag tag;
			SBASN1Tree.TElASN1ConstrainedTag sequence;
			byte[] keyBlob = null;
			byte[] publicPoint = null;
			try
			{
				SBUtils.__Global.SetLength(ref keyBlob, Size);
				SBUtils.__Global.SBMove(Buffer, StartIndex, keyBlob, 0, Size);
				if (!root.LoadFromBuffer(keyBlob))
				{
					throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
				}
				// The root must hold exactly one field, and it must be constructed; trailing data
				// after the structure is therefore rejected.
				if (root.Count != 1 || !root.GetField(0).IsConstrained)
				{
					throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
				}
				tag = root.GetField(0);
				if (!(tag is SBASN1Tree.TElASN1ConstrainedTag))
				{
					throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
				}
				sequence = (SBASN1Tree.TElASN1ConstrainedTag)tag;
				// At least two fields are required, with tags 2 and 4 in that order; extra fields
				// are allowed and scanned below.
				if (!sequence.CheckType(48, true) || sequence.Count < 2 || !sequence.GetField(0).CheckType(2, false) || !sequence.GetField(1).CheckType(4, false))
				{
					throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
				}
				int version = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)sequence.GetField(0));
				if (version != 1)
				{
					throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
				}
				// D is taken as the octet string's raw content and passed through SetKeyProp; the
				// flag is then set directly.
				keyBlob = SBUtils.__Global.CloneArray(((SBASN1Tree.TElASN1SimpleTag)sequence.GetField(1)).Content);
				SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_D, keyBlob);
				FSecretKey = true;
				// Only the first field of tag 161 among the remaining ones is used; the loop
				// breaks after it, and fields with other tags are skipped.
				if (sequence.Count > 2)
				{
					int fieldCount = sequence.Count;
					for (int i = 2; i < fieldCount; i++)
					{
						if (sequence.GetField(i).CheckType(161, true))
						{
							tag = sequence.GetField(i);
							if (!(tag is SBASN1Tree.TElASN1ConstrainedTag))
							{
								throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
							}
							// The sequence variable is reused for the tag 161 field, which must
							// contain exactly one field of tag 3.
							sequence = (SBASN1Tree.TElASN1ConstrainedTag)tag;
							if (sequence.Count != 1 || !sequence.GetField(0).CheckType(3, false))
							{
								throw new SBCryptoProv.EElCryptoKeyError(88070, "Invalid secret key");
							}
							// Stripping leading zero bytes removes the zero byte that ExportSecret
							// writes ahead of the point inside the bit string, leaving the encoded
							// point for SetKeyProp.
							publicPoint = SBUtils.__Global.TrimLeadingZeros(((SBASN1Tree.TElASN1SimpleTag)sequence.GetField(0)).Content);
							SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, publicPoint);
							FPublicKey = true;
							break;
						}
					}
				}
			}
			finally
			{
				// The ASN.1 tree is freed through an object-typed local because FreeAndNil takes a
				// ref object.
				object obj = root;
				SBUtils.__Global.FreeAndNil(ref obj);
				root = (SBASN1Tree.TElASN1ConstrainedTag)obj;
				SBUtils.__Global.ReleaseArray(ref publicPoint);
				SBUtils.__Global.ReleaseArray(ref keyBlob);
			}
		}

		/// <summary>
		/// Size works both ways: on entry it is the room in Buffer from StartIndex, on return the
		/// point length. Example: a 65-byte point with Size 0 only sets Size to 65 and copies
		/// nothing, so the caller can allocate and call again; with Size 100 the 65 bytes are
		/// copied and Size becomes 65. A key without a public part returns Size 0. Params are not
		/// read.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] point = null;
			try
			{
				if (!FPublicKey)
				{
					Size = 0;
				}
				else
				{
					// Going through GetKeyProp returns the cached encoding if there is one,
					// otherwise encodes FQX and FQY with the current compress and hybrid flags.
					point = GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, (byte[])null);
					int pointLength = (point != null) ? point.Length : 0;
					if (pointLength > Size)
					{
						Size = pointLength;
					}
					else
					{
						Size = pointLength;
						SBUtils.__Global.SBMove(point, 0, Buffer, StartIndex, Size);
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref point);
			}
		}

		/// <summary>
		/// Builds the structure ImportSecret reads: tag 48 holding version 1, D as an octet string,
		/// and a tag 161 field holding the point as a bit string. Returns Size 0 with nothing
		/// written when there is no secret part.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] bitString = null;
			if (!FSecretKey)
			{
				Size = 0;
				return;
			}
			byte[] secretValue = GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_D, (byte[])null);
			byte[] output = GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, (byte[])null);
			int pointLength = (output != null) ? output.Length : 0;
			// Bit-string content is one zero byte followed by the encoded point; with no public
			// point it is just that single zero byte.
			SBUtils.__Global.SetLength(ref bitString, pointLength + 1);
			bitString[0] = 0;
			SBUtils.__Global.SBMove(output, 0, bitString, 1, pointLength);
			SBASN1Tree.TElASN1ConstrainedTag root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			try
			{
				root.AddField(true);
				SBASN1Tree.TElASN1ConstrainedTag fieldTag = (SBASN1Tree.TElASN1ConstrainedTag)root.GetField(0);
				fieldTag.TagId = 48;
				fieldTag.AddField(false);
				SBASN1Tree.__Global.ASN1WriteInteger((SBASN1Tree.TElASN1SimpleTag)fieldTag.GetField(0), 1);
				fieldTag.AddField(false);
				fieldTag.GetField(1).TagId = 4;
				((SBASN1Tree.TElASN1SimpleTag)fieldTag.GetField(1)).Content = SBUtils.__Global.CloneArray(secretValue);
				fieldTag.AddField(true);
				fieldTag.GetField(2).TagId = 161;
				fieldTag = (SBASN1Tree.TElASN1ConstrainedTag)fieldTag.GetField(2);
				fieldTag.AddField(false);
				fieldTag.GetField(0).TagId = 3;
				((SBASN1Tree.TElASN1SimpleTag)fieldTag.GetField(0)).Content = bitString;
				// The output array is sized to the caller's Size before SaveToBuffer writes into
				// it. Size goes by ref, so on return it holds whatever SaveToBuffer left there,
				// and Buffer is written only when SaveToBuffer returns true.
				SBUtils.__Global.SetLength(ref output, Size);
				if (root.GetField(0).SaveToBuffer(ref output, ref Size))
				{
					SBUtils.__Global.SBMove(output, 0, Buffer, StartIndex, Size);
				}
			}
			finally
			{
				object obj = root;
				SBUtils.__Global.FreeAndNil(ref obj);
				root = (SBASN1Tree.TElASN1ConstrainedTag)obj;
				SBUtils.__Global.ReleaseArray(ref bitString);
				SBUtils.__Global.ReleaseArray(ref secretValue);
			}
		}

		/// <summary>
		/// Makes a new key on the same provider and copies the flags, key material, strict flag and
		/// hash algorithm.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey Clone(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInECCryptoKey clone = new TElBuiltInECCryptoKey(FCryptoProvider);
			clone.FPublicKey = FPublicKey;
			clone.FSecretKey = FSecretKey;
			// A named curve is carried over by its OID alone.
			int curveOidLength = (FDomainParameters.CurveOID != null) ? FDomainParameters.CurveOID.Length : 0;
			if (curveOidLength > 0)
			{
				clone.FDomainParameters.CurveOID = SBUtils.__Global.CloneArray(FDomainParameters.CurveOID);
			}
			// Explicit parameters are copied field by field only for curve value 25088 with no
			// OID. The field-type value that GetKeyProp maps to the FP OID carries the prime P;
			// any other type carries M and K1 to K3 instead.
			if (FDomainParameters.Curve == 25088 && curveOidLength == 0)
			{
				clone.FDomainParameters.Field = FDomainParameters.Field;
				clone.FDomainParameters.FieldType = FDomainParameters.FieldType;
				if (FDomainParameters.FieldType == 24577)
				{
					clone.FDomainParameters.P = SBUtils.__Global.CloneArray(FDomainParameters.P);
				}
				else
				{
					clone.FDomainParameters.M = FDomainParameters.M;
					clone.FDomainParameters.K1 = FDomainParameters.K1;
					clone.FDomainParameters.K2 = FDomainParameters.K2;
					clone.FDomainParameters.K3 = FDomainParameters.K3;
				}
				clone.FDomainParameters.A = SBUtils.__Global.CloneArray(FDomainParameters.A);
				clone.FDomainParameters.B = SBUtils.__Global.CloneArray(FDomainParameters.B);
				clone.FDomainParameters.N = SBUtils.__Global.CloneArray(FDomainParameters.N);
				clone.FDomainParameters.X = SBUtils.__Global.CloneArray(FDomainParameters.X);
				clone.FDomainParameters.Y = SBUtils.__Global.CloneArray(FDomainParameters.Y);
				clone.FDomainParameters.H = FDomainParameters.H;
				clone.FDomainParameters.Seed = SBUtils.__Global.CloneArray(FDomainParameters.Seed);
			}
			clone.FQX = SBUtils.__Global.CloneArray(FQX);
			clone.FQY = SBUtils.__Global.CloneArray(FQY);
			clone.FQ = SBUtils.__Global.CloneArray(FQ);
			clone.FD = SBUtils.__Global.CloneArray(FD);
			clone.FStrictKeyValidation = FStrictKeyValidation;
			clone.FHashAlgorithm = FHashAlgorithm;
			SBCryptoProv.TElCustomCryptoKey result = clone;
			return result;
		}

		/// <summary>
		/// Copies everything through Clone, then drops the secret flag and empties D, so the copy
		/// keeps the point and curve and reports only a public part.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBCryptoProv.TElCPParameters Params = null)
		{
			SBCryptoProv.TElCustomCryptoKey result = Clone(Params);
			(result as TElBuiltInECCryptoKey).FSecretKey = false;
			(result as TElBuiltInECCryptoKey).FD = SBUtils.__Global.EmptyArray();
			return result;
		}

		/// <summary>
		/// The cached FQ is left in place; GetKeyProp will not return it while the public flag is
		/// off.
		/// </summary>
		public override void ClearPublic()
		{
			FPublicKey = false;
			SBUtils.__Global.SetLength(ref FQX, 0);
			SBUtils.__Global.SetLength(ref FQY, 0);
		}

		public override void ClearSecret()
		{
			FSecretKey = false;
			SBUtils.__Global.SetLength(ref FD, 0);
		}

		/// <summary>
		/// For a known property whose data is missing, the result is a copy of Default, or an empty
		/// array when Default is null or empty. An unknown property returns Default itself, not a
		/// copy. Integer and boolean properties come back as buffers built by GetBufferFromInteger
		/// and GetBufferFromBool.
		/// </summary>
		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			byte[] result = (Default != null && Default.Length > 0) ? SBUtils.__Global.CloneArray(Default) : SBUtils.__Global.EmptyArray();
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE))
			{
				result = SBUtils.__Global.CloneArray(FDomainParameters.CurveOID);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.Curve);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD))
			{
				// Only the one field value that SetKeyProp produces from the custom-field OID maps
				// back to an OID; any other field value gives the default.
				if (FDomainParameters.Field == 24832)
				{
					result = (byte[])SBConstants.__Global.SB_OID_FLD_CUSTOM;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.Field);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_BITS))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.GetFieldBits());
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_SUBGROUP_BITS))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.GetSubgroupBits());
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE))
			{
				// Only the two field-type values that SetKeyProp assigns map back to OIDs; other
				// values give the default.
				if (FDomainParameters.FieldType == 24577)
				{
					result = (byte[])SBConstants.__Global.SB_OID_FLD_TYPE_FP;
				}
				else if (FDomainParameters.FieldType == 24578)
				{
					result = (byte[])SBConstants.__Global.SB_OID_FLD_TYPE_F2M;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.FieldType);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_H))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.H);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K1))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.K1);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K2))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.K2);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K3))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.K3);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_M))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.M);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_P))
			{
				if (FDomainParameters.P != null && FDomainParameters.P.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FDomainParameters.P);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_A))
			{
				if (FDomainParameters.A != null && FDomainParameters.A.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FDomainParameters.A);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_B))
			{
				if (FDomainParameters.B != null && FDomainParameters.B.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FDomainParameters.B);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_N))
			{
				if (FDomainParameters.N != null && FDomainParameters.N.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FDomainParameters.N);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_X))
			{
				if (FDomainParameters.X != null && FDomainParameters.X.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FDomainParameters.X);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Y))
			{
				if (FDomainParameters.Y != null && FDomainParameters.Y.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FDomainParameters.Y);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_BP))
			{
				// Base point is encoded with the same two-pass PointToBuffer use as Q below,
				// following the key's current compress and hybrid flags; it is not cached.
				bool hasBasePoint = FDomainParameters.X != null && FDomainParameters.X.Length > 0 && FDomainParameters.Y != null && FDomainParameters.Y.Length > 0;
				if (hasBasePoint)
				{
					int pointSize = 0;
					SBECCommon.__Global.PointToBuffer(FDomainParameters.X, FDomainParameters.Y, FDomainParameters, ref result, ref pointSize, FCompressPoints, FHybridPoints);
					if (pointSize == 0)
					{
						return result;
					}
					SBUtils.__Global.SetLength(ref result, pointSize);
					SBECCommon.__Global.PointToBuffer(FDomainParameters.X, FDomainParameters.Y, FDomainParameters, ref result, ref pointSize, FCompressPoints, FHybridPoints);
					SBUtils.__Global.SetLength(ref result, pointSize);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QX))
			{
				// Coordinates are only handed out while the public flag is set, so a cleared key
				// answers with the default even if stale bytes remain.
				if (FPublicKey && FQX != null && FQX.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FQX);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QY))
			{
				if (FPublicKey && FQY != null && FQY.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FQY);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Q))
			{
				// Q is served from FQ when a cached encoding exists, so a point imported in
				// compressed form is returned in exactly the bytes given, even if the format flags
				// changed since.
				bool hasPoint = FPublicKey && FQX != null && FQX.Length > 0 && FQY != null && FQY.Length > 0;
				if (hasPoint)
				{
					if (FQ != null && FQ.Length > 0)
					{
						SBUtils.__Global.SetLength(ref result, FQ.Length);
						SBUtils.__Global.SBMove(FQ, 0, result, 0, FQ.Length);
						return result;
					}
					// First PointToBuffer call starts with size 0 and only reports the needed
					// length; a length of 0 returns the default unchanged. The second call fills
					// the array sized from that length.
					int pointSize = 0;
					SBECCommon.__Global.PointToBuffer(FQX, FQY, FDomainParameters, ref result, ref pointSize, FCompressPoints, FHybridPoints);
					if (pointSize == 0)
					{
						return result;
					}
					SBUtils.__Global.SetLength(ref result, pointSize);
					SBECCommon.__Global.PointToBuffer(FQX, FQY, FDomainParameters, ref result, ref pointSize, FCompressPoints, FHybridPoints);
					SBUtils.__Global.SetLength(ref result, pointSize);
					// The encoding is saved in FQ so later reads skip PointToBuffer until QX, QY,
					// Q or Generate empties or replaces it.
					SBUtils.__Global.SetLength(ref FQ, pointSize);
					SBUtils.__Global.SBMove(result, 0, FQ, 0, pointSize);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_SEED))
			{
				result = SBUtils.__Global.CloneArray(FDomainParameters.Seed);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_D))
			{
				// D is returned only while the secret flag is set; ExportSecret and Equals rely on
				// this for public-only keys.
				if (FSecretKey && FD != null && FD.Length > 0)
				{
					result = SBUtils.__Global.CloneArray(FD);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromBool(FCompressPoints);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromBool(FHybridPoints);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
			{
				result = SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
			}
			else
			{
				result = Default;
			}
			return result;
		}

		/// <summary>
		/// Property IDs are matched by content; an ID not listed here is silently ignored.
		/// Byte-array values for P, A, B, N, X, Y, seed, QX, QY and D are stored as clones of the
		/// caller's array, and integers are read from the value buffer.
		/// </summary>
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			int xSize;
			int ySize;
			byte[] baseX = null;
			byte[] baseY = null;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE))
			{
				FDomainParameters.CurveOID = Value;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT))
			{
				FDomainParameters.Curve = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD))
			{
				// The field property accepts only the custom-field OID; any other value throws
				// 88069 and leaves Field unchanged.
				if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_FLD_CUSTOM))
				{
					FDomainParameters.Field = 24832;
				}
				else
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88069, "Unknown elliptic curve field");
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT))
			{
				FDomainParameters.Field = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE))
			{
				// Only the two field-type OIDs are accepted; anything else throws 88069 with the
				// field type unchanged.
				if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_FLD_TYPE_FP))
				{
					FDomainParameters.FieldType = 24577;
				}
				else if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_FLD_TYPE_F2M))
				{
					FDomainParameters.FieldType = 24578;
				}
				else
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88069, "Unknown elliptic curve field");
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT))
			{
				FDomainParameters.FieldType = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_P))
			{
				FDomainParameters.P = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_M))
			{
				FDomainParameters.M = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K1))
			{
				FDomainParameters.K1 = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K2))
			{
				FDomainParameters.K2 = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K3))
			{
				FDomainParameters.K3 = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_A))
			{
				FDomainParameters.A = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_B))
			{
				FDomainParameters.B = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_N))
			{
				FDomainParameters.N = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_H))
			{
				FDomainParameters.H = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_X))
			{
				FDomainParameters.X = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Y))
			{
				FDomainParameters.Y = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_SEED))
			{
				FDomainParameters.Seed = SBUtils.__Global.CloneArray(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_BP))
			{
				// Base-point decoding uses two passes: the first, with sizes 0, only reports the
				// coordinate sizes, a zero size throws 88069, and the second fills arrays
				// allocated to those sizes. The decoded coordinates replace the curve's X and Y.
				xSize = 0;
				ySize = 0;
				SBECCommon.__Global.BufferToPoint(Value, FDomainParameters, ref baseX, ref xSize, ref baseY, ref ySize);
				if (xSize == 0 || ySize == 0)
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88069, "Unsupported property value ({0})", SBStrUtils.__Global.UTF8ToStr((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_BP));
				}
				SBUtils.__Global.SetLength(ref baseX, xSize);
				SBUtils.__Global.SetLength(ref baseY, ySize);
				SBECCommon.__Global.BufferToPoint(Value, FDomainParameters, ref baseX, ref xSize, ref baseY, ref ySize);
				SBUtils.__Global.SetLength(ref baseX, xSize);
				SBUtils.__Global.SetLength(ref baseY, ySize);
				FDomainParameters.X = baseX;
				FDomainParameters.Y = baseY;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QX))
			{
				// Setting one coordinate makes the key public only once both coordinates are
				// non-empty. The order of setting QX and QY does not matter. FQ is cleared
				// here, so Q is encoded again from the new coordinates.
				FQX = SBUtils.__Global.CloneArray(Value);
				SBUtils.__Global.SetLength(ref FQ, 0);
				FPublicKey = FQX != null && FQX.Length > 0 && FQY != null && FQY.Length > 0;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QY))
			{
				FQY = SBUtils.__Global.CloneArray(Value);
				SBUtils.__Global.SetLength(ref FQ, 0);
				FPublicKey = FQX != null && FQX.Length > 0 && FQY != null && FQY.Length > 0;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Q))
			{
				// A null or empty value returns without touching the coordinates, flags or cache.
				// Otherwise the point is decoded in two passes straight into FQX and FQY, and a
				// zero coordinate size throws 88069.
				xSize = 0;
				ySize = 0;
				int valueLength = (Value != null) ? Value.Length : 0;
				if (valueLength < 1)
				{
					return;
				}
				// The format byte is read up front because the raw bytes are also stored in FQ and
				// it decides the compress and hybrid flags below.
				byte pointFormat = Value[0];
				SBECCommon.__Global.BufferToPoint(Value, FDomainParameters, ref FQX, ref xSize, ref FQY, ref ySize);
				if (xSize == 0 || ySize == 0)
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88069, "Unsupported property value ({0})", SBStrUtils.__Global.UTF8ToStr((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q));
				}
				SBUtils.__Global.SetLength(ref FQX, xSize);
				SBUtils.__Global.SetLength(ref FQY, ySize);
				SBECCommon.__Global.BufferToPoint(Value, FDomainParameters, ref FQX, ref xSize, ref FQY, ref ySize);
				SBUtils.__Global.SetLength(ref FQX, xSize);
				SBUtils.__Global.SetLength(ref FQY, ySize);
				FPublicKey = FQX != null && FQX.Length > 0 && FQY != null && FQY.Length > 0;
				// The exact imported bytes become the cached encoding, so GetKeyProp for Q returns
				// them unchanged.
				SBUtils.__Global.SetLength(ref FQ, valueLength);
				SBUtils.__Global.SBMove(Value, 0, FQ, 0, valueLength);
				// Format byte 2 or 3 sets only the compress flag, leaving the hybrid flag at its
				// earlier value; 6 or 7 sets both; any other byte, such as 4, clears both.
				if (pointFormat == 2 || pointFormat == 3)
				{
					FCompressPoints = true;
				}
				else if (pointFormat == 6 || pointFormat == 7)
				{
					FCompressPoints = true;
					FHybridPoints = true;
				}
				else
				{
					FCompressPoints = false;
					FHybridPoints = false;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_D))
			{
				// An empty or null value clears the secret flag, so setting an empty D removes the
				// secret part.
				FD = SBUtils.__Global.CloneArray(Value);
				FSecretKey = FD != null && FD.Length > 0;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS))
			{
				FCompressPoints = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS))
			{
				FHybridPoints = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
			{
				// The OID is converted to the internal hash-algorithm id used by FHashAlgorithm.
				FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Value);
			}
			SBUtils.__Global.ReleaseArray(ref baseX);
			SBUtils.__Global.ReleaseArray(ref baseY);
		}

		/// <summary>
		/// This key does no asynchronous work, so this always reports false.
		/// </summary>
		public override bool AsyncOperationFinished()
		{
			bool result = false;
			return result;
		}

		/// <summary>
		/// Own values are read straight from the fields while the other key's come through its
		/// GetKeyProp, and a null array counts as length 0. Example: own P null and the other key
		/// returning an empty array both give length 0, so that comparison passes. Each comparison
		/// checks lengths before CompareMem, so arrays of different lengths never reach the byte
		/// compare.
		/// </summary>
		public override bool Equals(SBCryptoProv.TElCustomCryptoKey Source, bool PublicOnly, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] sourceValue = null;
			byte[] ownValue;
			int ownLength;
			bool result;
			try
			{
				result = false;
				if (Algorithm != Source.Algorithm)
				{
					return result;
				}
				// The curve IDs must match. Each later comparison is and-ed in, so one mismatch
				// makes the result false. All fields are compared, including the point; D is
				// skipped when PublicOnly is set.
				result = SBUtils.__Global.CompareContent(GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, (byte[])null), Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, null));

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
				ownValue = FDomainParameters.P;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
				ownValue = FDomainParameters.A;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
				ownValue = FDomainParameters.B;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
				ownValue = FDomainParameters.N;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
				ownValue = FDomainParameters.X;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
				ownValue = FDomainParameters.Y;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				// The other key returns D only while its secret flag is set. A public-only key
				// therefore equals a full key only when this key's D is also empty, unless
				// PublicOnly is set.
				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
				ownValue = FD;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && (PublicOnly || (ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength)));

				// The other key returns QX and QY only while its public flag is set, so a key
				// without a public part matches here only when this key's coordinate arrays are
				// empty too.
				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
				ownValue = FQX;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);

				sourceValue = Source.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
				ownValue = FQY;
				ownLength = (ownValue != null) ? ownValue.Length : 0;
				result = result && ownLength == ((sourceValue != null) ? sourceValue.Length : 0) && SBUtils.__Global.CompareMem(ownValue, 0, sourceValue, 0, ownLength);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref sourceValue);
			}
			return result;
		}

		/// <summary>
		/// Returns the shared class-reference object used to create keys of this type without
		/// naming the class.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInECCryptoKey.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
		{
			internal static readonly TElBuiltInECCryptoKey.MetaClass fInstance;

			public MetaClass()
			{
			}

			public static TElBuiltInECCryptoKey.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInECCryptoKey);
				}
			}

			static MetaClass()
			{
				fInstance = new TElBuiltInECCryptoKey.MetaClass();
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				object result = new TElBuiltInECCryptoKey(CryptoProvider);
				return result;
			}
		}
	}
}
