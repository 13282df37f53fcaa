using System;
using SBUtils;
using SBCryptoProv;
using SBConstants;
using System.Security.Cryptography;
using SBPEM;
using SBPublicKeyCrypto;
using SBMath;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;
using SBGOST341094;

#if !BUILDER_CS
namespace SBCryptoProvBuiltInPKI
{
#endif

#if !NO_SB_HASH_ALGORITHMS
	public class TElBuiltInGOST94PublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		private const int ErrorInvalidKeyMaterial = 88070;
		private const int ErrorInsufficientOutputBuffer = 88080;
		private const int ErrorUnsupportedAlgorithm = 88081;
		private const int GOST94Algorithm = 29700;
		private const int GOST3411HashAlgorithm = 28940;

		private byte[] FSpool;
		private TElBuiltInHashFunction FHashFunction;
		private byte[] FSignature;
		private int FHashAlgorithm;

		protected void Param_to_PLInt(byte[] PropID, ref TLInt Res)
		{
			byte[] Buf = this.KeyMaterial.GetKeyProp(PropID, SBUtils.__Global.EmptyArray());
			SBUtils.__Global.PointerToLInt(ref Res, Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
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

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if (Material.Algorithm != GOST94Algorithm)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			FKeyMaterial = Material;
		}

		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(Alg);
		}

		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(OID);
		}

		protected internal static string GetName()
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.fInstance.GetName();
		}

		protected internal static string GetDescription()
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.fInstance.GetDescription();
		}

		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		protected override void Reset()
		{
			base.Reset();
			FInputIsHash = true;
			FHashAlgorithm = GOST3411HashAlgorithm;
		}
		public TElBuiltInGOST94PublicKeyCrypto(byte[] OID) : base()
		{
			if (!GetMetaClass().IsAlgorithmSupported(OID))
				throw new EElBuiltInCryptoProviderError(ErrorUnsupportedAlgorithm, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(OID));
			FHashAlgorithm = GOST3411HashAlgorithm;
		}

		public TElBuiltInGOST94PublicKeyCrypto(int Alg) : base()
		{
			if (!GetMetaClass().IsAlgorithmSupported(Alg))
				throw new EElBuiltInCryptoProviderError(ErrorUnsupportedAlgorithm, "Unsupported algorithm ({0})", Alg);
			FHashAlgorithm = GOST3411HashAlgorithm;
		}

		public TElBuiltInGOST94PublicKeyCrypto()
			: this(GOST94Algorithm)
		{
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FSpool);
			SBUtils.__Global.ReleaseArray(ref FSignature);
			if (FHashFunction != null)
			{
				object TempObj = FHashFunction;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FHashFunction = (TElBuiltInHashFunction)TempObj;
			}
			base.Destroy();
		}

		public override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);			
			if (!FInputIsHash)
			{

				TElCPParameters TempHashParams = new TElCPParameters();
				try
				{
					TempHashParams.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET, (FKeyMaterial as TElBuiltInGOST341094CryptoKey).FDigestParamSet, 0);
					this.FHashFunction = new TElBuiltInHashFunction(this.FHashAlgorithm, TempHashParams, (TElCustomCryptoKey)null);
				}
				finally
				{
					object TempObj = TempHashParams;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					TempHashParams = (TElCPParameters)TempObj;
				}
				
			}
			
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int CurrentSize = FSpool == null ? 0 : FSpool.Length;
				SBUtils.__Global.SetLength(ref FSpool, CurrentSize + Size);
				SBUtils.__Global.SBMove(Buffer, Index, FSpool, CurrentSize, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			TLInt A, B, C, D;
			int SigLen;
			byte[] Dgst = null;
			byte[] Res = null;
			try
			{
				Res = SBUtils.__Global.EmptyArray();
				if (!FFinished)
				{
					if (FInputIsHash)
					{
						SBUtils.__Global.SetLength(ref Dgst, FSpool == null ? 0 : FSpool.Length);
						SBUtils.__Global.SBMove(FSpool, 0, Dgst, 0, Dgst == null ? 0 : Dgst.Length);
					}
					else
					{
						Dgst = FHashFunction.Finish();
						object TempObj = FHashFunction;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FHashFunction = (TElBuiltInHashFunction)TempObj;
					}
						Dgst = SBUtils.__Global.ChangeByteOrder(Dgst);
					SBMath.__Global.LCreate(out A);
					SBMath.__Global.LCreate(out B);
					SBMath.__Global.LCreate(out C);
					SBMath.__Global.LCreate(out D);
					try
					{
						Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, ref A);
						Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, ref B);
						Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, ref C);
						Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, ref D);
						Res = TElGOSTSigner.Sign(Dgst, A, B, C, D);
						SigLen = Res == null ? 0 : Res.Length;
						WriteToOutput(Res, 0, SigLen);
					}
					finally
					{
						SBMath.__Global.LDestroy(ref A);
						SBMath.__Global.LDestroy(ref B);
						SBMath.__Global.LDestroy(ref C);
						SBMath.__Global.LDestroy(ref D);
					}

					FFinished = true;
				}
				if (!FOutputIsStream)
				{
					if (Buffer == null)
						Size = FOutput == null ? 0 : FOutput.Length;
					else
					{
						if (Size >= (FOutput == null ? 0 : FOutput.Length))
						{
							Size = FOutput == null ? 0 : FOutput.Length;
							SBUtils.__Global.SBMove(FOutput, 0, Buffer, StartIndex, Size);
						}
						else
							throw new EElBuiltInCryptoProviderError(ErrorInsufficientOutputBuffer, "Buffer too small");
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArrays(ref Dgst, ref Res);
			}
		}

		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBUtils.__Global.SetLength(ref FSignature, SigSize);
			SBUtils.__Global.SBMove(Signature, Index, FSignature, 0, SigSize);
			if (!FInputIsHash)
			{
				TElCPParameters TempHashParams = new TElCPParameters();
				try
				{
					TempHashParams.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET, (FKeyMaterial as TElBuiltInGOST341094CryptoKey).FDigestParamSet, 0);
					this.FHashFunction = new TElBuiltInHashFunction(this.FHashAlgorithm, TempHashParams, (TElCustomCryptoKey)null);
				}
				finally
				{
					object TempObj = TempHashParams;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					TempHashParams = (TElCPParameters)TempObj;
				}
			}
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{

				int CurrentSize = FSpool == null ? 0 : FSpool.Length;
				SBUtils.__Global.SetLength(ref FSpool, CurrentSize + Size);
				SBUtils.__Global.SBMove(Buffer, Index, FSpool, CurrentSize, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}

		}

		public override int VerifyFinal()
		{
			TLInt A, B, C, D;
			byte[] Dgst = null;
			try
			{
				if (!FInputIsHash)
				{
					Dgst = FHashFunction.Finish();
					object TempObj = FHashFunction;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					FHashFunction = (TElBuiltInHashFunction)TempObj;
				}
				else
				{
					SBUtils.__Global.SetLength(ref Dgst, FSpool == null ? 0 : FSpool.Length);
					SBUtils.__Global.SBMove(FSpool, 0, Dgst, 0, Dgst == null ? 0 : Dgst.Length);
				}
				Dgst = SBUtils.__Global.ChangeByteOrder(Dgst);
				SBMath.__Global.LCreate(out A);
				SBMath.__Global.LCreate(out B);
				SBMath.__Global.LCreate(out C);
				SBMath.__Global.LCreate(out D);
				try
				{
					Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, ref A);
					Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, ref B);
					Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, ref C);
					Param_to_PLInt((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, ref D);
					if (TElGOSTSigner.Verify(Dgst, FSignature, A, B, C, D))
						return 0;
					else
						return 1;
				}
				finally
				{
					SBMath.__Global.LDestroy(ref A);
					SBMath.__Global.LDestroy(ref B);
					SBMath.__Global.LDestroy(ref C);
					SBMath.__Global.LDestroy(ref D);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Dgst);
			}
		}

		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			int Len;
			long result = 0;
			if (this.KeyMaterial.Algorithm != GOST94Algorithm)
				throw new EElBuiltInCryptoProviderError(ErrorInvalidKeyMaterial, "Bad key material");

			Len = this.KeyMaterial.Bits >> 3;
			switch (Operation)
			{
				case TSBBuiltInPublicKeyOperation.opEncrypt:
					result = 0;
					break;
				case TSBBuiltInPublicKeyOperation.opSign:
					result = Len;
					break;
				case TSBBuiltInPublicKeyOperation.opVerify:
					result = Len;
					break;
				case TSBBuiltInPublicKeyOperation.opDecrypt:
					result = 0;
					break;
				case TSBBuiltInPublicKeyOperation.opUnwrapKey:
					result = 0;
					break;
			}

			return result;
		}
		
		public int HashAlgorithm
        {
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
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
					return typeof(TElBuiltInGOST94PublicKeyCrypto);
				}
			}

			internal static readonly MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				bool result = Alg == GOST94Algorithm;
				return result;
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				bool result = false;
				return result;
			}

			protected internal override string GetName()
			{
				string result = @"GOST3410_94";
				return result;
			}

			protected internal override string GetDescription()
			{
				string result = @"Implements GOST 34.10-94 signing functions";
				return result;
			}

			public override object @new(byte[] OID)
			{
				return new TElBuiltInGOST94PublicKeyCrypto(OID);
			}

			public override object @new(int Alg)
			{
				return new TElBuiltInGOST94PublicKeyCrypto(Alg);
			}

			public override object @new()
			{
				return new TElBuiltInGOST94PublicKeyCrypto();
			}

		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass() { return TElBuiltInGOST94PublicKeyCrypto.MetaClass.fInstance; }

	}

#endif

}
