using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBCryptoProv;

namespace SBCryptoProvBuiltInHash
{
	/// <summary>
	/// A running digest for the built-in provider: MD5, SHA-1, SHA-256/384/512 and RIPEMD-160 by
	/// the framework; with a key (its Value) the HMAC of that digest, Poly1305 with a 32-byte
	/// key, and GOST R 34.11-94 (its parameter set from SB_CTXPROP_GOSTR3411_1994_PARAMSET). Update adds data, Finish returns the digest and starts over.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInHashFunction : TSBDisposableBase
	{
		protected int FAlgorithm;
		protected byte[] FKey;
		protected HashAlgorithm FHash;
		protected MemoryStream FPolyData;
		private TElGOSTR341194Hash FGOSTHash;
		private string FGOSTSBoxes = TElGOSTR341194Hash.CryptoProSBoxes;

		public TElBuiltInHashFunction(int Algorithm, TElCPParameters Params, TElCustomCryptoKey Key) : base()
		{
			if (!IsAlgorithmSupported(Algorithm))
				throw new EElHashFunctionUnsupportedError(88081, "Unsupported hash algorithm ({0})", Algorithm);
			FAlgorithm = Algorithm;
			// The constructor keeps its own copy of the key value. A null or empty value gives a
			// plain digest.
			FKey = (Key != null) ? SBUtils.__Global.CloneArray(Key.Value) : null;
			// GOST R 34.11-94 takes its parameter set (CryptoPro unless the test set is named).
			if (Params != null)
				for (int i = 0; i < Params.Count; i++)
					if (SBUtils.__Global.CompareContent(Params.get_OIDs(i), SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET) &&
						SBUtils.__Global.CompareContent(Params[i], new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1E, 0x00 }))
						FGOSTSBoxes = TElGOSTR341194Hash.TestSBoxes;
			Reset();
		}

		public static bool IsAlgorithmSupported(int Algorithm)
		{
			switch (Algorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5:
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1:
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256:
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384:
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512:
				case SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160:
				case 28942:
				case 28940:
					return true;
				default:
					return false;
			}
		}

		private HashAlgorithm CreateAlgorithm()
		{
			// An empty key counts as no key, so Keyed is false and a plain digest is used.
			bool Keyed = FKey != null && FKey.Length > 0;
			switch (FAlgorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: return Keyed ? (HashAlgorithm)new HMACMD5(FKey) : MD5.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: return Keyed ? (HashAlgorithm)new HMACSHA1(FKey) : SHA1.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256: return Keyed ? (HashAlgorithm)new HMACSHA256(FKey) : SHA256.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: return Keyed ? (HashAlgorithm)new HMACSHA384(FKey) : SHA384.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: return Keyed ? (HashAlgorithm)new HMACSHA512(FKey) : SHA512.Create();
				// Reset handles the two other supported numbers itself, so only RIPEMD-160 reaches
				// this branch.
				default: return Keyed ? (HashAlgorithm)new HMACRIPEMD160(FKey) : new RIPEMD160Managed();
			}
		}

		public void Reset()
		{
			if (FHash != null)
				FHash.Dispose();
			FHash = null;
			FPolyData = null;
			FGOSTHash = null;
			// Poly1305 needs the whole message at once, so input is buffered here and the tag is
			// computed in Finish.
			if (FAlgorithm == 28942)
				FPolyData = new MemoryStream();
			else if (FAlgorithm == 28940)
				FGOSTHash = new TElGOSTR341194Hash(FGOSTSBoxes);
			else
				FHash = CreateAlgorithm();
		}

		public void Update(byte[] Buffer, int Index, int Size)
		{
			// Zero or negative sizes are ignored and never reach the stream or the digest.
			if (Size <= 0)
				return;
			if (FPolyData != null)
				FPolyData.Write(Buffer, Index, Size);
			else if (FGOSTHash != null)
				FGOSTHash.Update(Buffer, Index, Size);
			else
				FHash.TransformBlock(Buffer, Index, Size, null, 0);
		}

		/// <summary>
		/// The digest of everything given since the last Reset/Finish.
		/// </summary>
		public byte[] Finish()
		{
			byte[] Result;
			if (FPolyData != null)
				Result = SBPoly1305.__Global.GeneratePoly1305(FKey, FPolyData.ToArray());
			else if (FGOSTHash != null)
				Result = FGOSTHash.Finish();
			else
			{
				// HashAlgorithm.Hash is available only after TransformFinalBlock, even when no
				// data remains.
				FHash.TransformFinalBlock(new byte[0], 0, 0);
				Result = FHash.Hash;
			}
			// Finish starts over with the same key and S-boxes, so the object can digest the next
			// message without being rebuilt.
			Reset();
			return Result;
		}

		public override void Destroy()
		{
			if (FHash != null)
				FHash.Dispose();
			FHash = null;
			SBUtils.__Global.ReleaseArray(ref FKey);
			base.Destroy();
		}

		public int Algorithm
		{
			get { return FAlgorithm; }
		}
	}
}
