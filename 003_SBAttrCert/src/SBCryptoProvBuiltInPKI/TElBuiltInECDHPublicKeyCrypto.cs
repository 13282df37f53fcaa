using System;
using SBUtils;
using SBCryptoProv;
using SBConstants;
using System.Security.Cryptography;
using SBECMath;
using SBMath;
using SBCryptoProvBuiltIn;
using SBECCommon;

#if !BUILDER_CS
namespace SBCryptoProvBuiltInPKI
{
#endif

#if !NO_SB_HASH_ALGORITHMS
	public class TElBuiltInECDHPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		private const int ErrorInvalidKeyMaterial = 88070;
		private const int ECKeyAlgorithm = 29701;
		private const int ECDHAlgorithm = 29705;
		private const int FieldTypeFp = 24577;
		private const int FieldTypeF2m = 24578;

		protected internal byte[] FSpool;
		protected override bool GetSupportsEncryption()
		{
			bool result = true;
			return result;
		}

		protected override bool GetSupportsSigning()
		{
			bool result = false;
			return result;
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if (Material.Algorithm != ECKeyAlgorithm)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			FKeyMaterial = Material;
		}

		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInECDHPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(Alg);
		}

		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElBuiltInECDHPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(OID);
		}

		protected internal static string GetName()
		{
			return TElBuiltInECDHPublicKeyCrypto.MetaClass.fInstance.GetName();
		}

		protected internal static string GetDescription()
		{
			return TElBuiltInECDHPublicKeyCrypto.MetaClass.fInstance.GetDescription();
		}

	public TElBuiltInECDHPublicKeyCrypto(byte[] OID) : base()
		{
		}

		public TElBuiltInECDHPublicKeyCrypto(int Alg) : base()
		{
		}

		public TElBuiltInECDHPublicKeyCrypto()
			: base()
		{
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FSpool);
			base.Destroy();
		}

		public override void EncryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int CurrentSize = FSpool == null ? 0 : FSpool.Length;
			SBUtils.__Global.SetLength(ref FSpool, CurrentSize + Size);
			SBUtils.__Global.SBMove(Buffer, Index, FSpool, CurrentSize, Size);
		}

		public override void EncryptFinal()
		{
			byte[] ThisPubKey = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
			if (ThisPubKey == null || ThisPubKey.Length == 0)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Invalid public key");

			WriteToOutput(ThisPubKey, 0, ThisPubKey == null ? 0 : ThisPubKey.Length);
			SBUtils.__Global.ReleaseArray(ref ThisPubKey);
		}

		public override void DecryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			if (!FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int CurrentSize = FSpool == null ? 0 : FSpool.Length;
			SBUtils.__Global.SetLength(ref FSpool, CurrentSize + Size);
			SBUtils.__Global.SBMove(Buffer, Index, FSpool, CurrentSize, Size);
		}

		public override void DecryptFinal()
		{
			byte[] ThisResult = null;
			byte[] TempX = null;
			byte[] TempY = null;

			if (FSpool == null || FSpool.Length < 1)
				throw new EElBuiltInCryptoProviderError("Invalid input block size");

			byte[] P = null, A = null, B = null, D = null, N = null;
			try
			{
				TLInt Xp, Yp, Xq, Yq, Zq, PP, Np, D1, Z1;

				int TempXSize = 0;
				int TempYSize = 0;

				SBECCommon.__Global.BufferToPoint(FSpool, (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters, ref TempX,
					ref TempXSize, ref TempY, ref TempYSize);
				SBUtils.__Global.SetLength(ref TempX, TempXSize);
				SBUtils.__Global.SetLength(ref TempY, TempYSize);
				if (!SBECCommon.__Global.BufferToPoint(FSpool, (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters, ref TempX,
					ref TempXSize, ref TempY, ref TempYSize))
					throw new EElBuiltInCryptoProviderError("Decryption failed");

				N = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
				D = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
				P = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
				A = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
				B = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
				int FieldInt = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT, null), 0);
				int FieldTypeInt = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);

				SBMath.__Global.LCreate(out Xp);
				SBMath.__Global.LCreate(out Yp);
				SBMath.__Global.LCreate(out PP);
				SBMath.__Global.LCreate(out Xq);
				SBMath.__Global.LCreate(out Yq);
				SBMath.__Global.LCreate(out Z1);
				SBMath.__Global.LCreate(out Zq);
				SBMath.__Global.LCreate(out Np);
				SBMath.__Global.LCreate(out D1);

				try
				{
					SBUtils.__Global.PointerToLInt(ref Xp, TempX, TempX == null ? 0 : TempX.Length);
					SBUtils.__Global.PointerToLInt(ref Yp, TempY, TempY == null ? 0 : TempY.Length);
					SBUtils.__Global.PointerToLInt(ref Np, N, N == null ? 0 : N.Length);
					SBUtils.__Global.PointerToLInt(ref D1, D, D == null ? 0 : D.Length);
					SBUtils.__Global.PointerToLInt(ref PP, P, P == null ? 0 : P.Length);
					SBUtils.__Global.PointerToLInt(ref Z1, A, A == null ? 0 : A.Length);
					SBUtils.__Global.PointerToLInt(ref Zq, B, B == null ? 0 : B.Length);

					if (FieldTypeInt == FieldTypeFp)
	                {
						SBECMath.__Global.ECPFpExpJA(Xp, Yp, PP, Z1, D1, ref Xq, ref Yq, FieldInt);

					}
					else if (FieldTypeInt == FieldTypeF2m)
	                {
						SBECMath.__Global.ECPF2mPExpLDA(Xp, Yp, Z1, Zq, PP, D1, ref Xq, ref Yq, FieldInt);
					}
	                else
					  throw new SBECMath.EElECError("Decryption failed");

					int Size = Xq.Length * 4;
					SBUtils.__Global.SetLength(ref ThisResult, Size);
					SBUtils.__Global.LIntToPointer(Xq, ref ThisResult, ref Size);
					int CopySize = (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters.FieldBits;
					CopySize = (CopySize + 7) >> 3;
					WriteToOutput(ThisResult, Size - CopySize, CopySize);
				}
				finally
				{
					SBMath.__Global.LDestroy(ref Xp);
					SBMath.__Global.LDestroy(ref Yp);
					SBMath.__Global.LDestroy(ref Z1);
					SBMath.__Global.LDestroy(ref Zq);
					SBMath.__Global.LDestroy(ref PP);
					SBMath.__Global.LDestroy(ref Xq);
					SBMath.__Global.LDestroy(ref Yq);
					SBMath.__Global.LDestroy(ref D1);
					SBMath.__Global.LDestroy(ref Np);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref ThisResult);
				SBUtils.__Global.ReleaseArray(ref TempX);
				SBUtils.__Global.ReleaseArray(ref TempY);
				SBUtils.__Global.ReleaseArray(ref A);
				SBUtils.__Global.ReleaseArray(ref B);
				SBUtils.__Global.ReleaseArray(ref D);
				SBUtils.__Global.ReleaseArray(ref P);
				SBUtils.__Global.ReleaseArray(ref N);
			}
		}

		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		protected override void Reset()
		{
			base.Reset();
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			public MetaClass() : base() { }

			public static MetaClass Instance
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
					return typeof(TElBuiltInECDHPublicKeyCrypto);
				}
			}

			internal static readonly MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				bool result = Alg == ECDHAlgorithm;
				return result;
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				bool result = false;
				return result;
			}

			protected internal override string GetName()
			{
				string result = @"ECDH";
				return result;
			}

			protected internal override string GetDescription()
			{
				string result = @"Implements ECDH key exchange algorithm";
				return result;
			}

			public override object @new(byte[] OID)
			{
				return new TElBuiltInECDHPublicKeyCrypto(OID);
			}

			public override object @new(int Alg)
			{
				return new TElBuiltInECDHPublicKeyCrypto(Alg);
			}

			public override object @new()
			{
				return new TElBuiltInECDHPublicKeyCrypto();
			}

		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass() { return TElBuiltInECDHPublicKeyCrypto.MetaClass.fInstance; }

	}

#endif

}
