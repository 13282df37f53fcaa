/*
 * Runs Diffie-Hellman modular exponentiation through the provider's streaming encrypt/decrypt
 * interface. A nested singleton metaclass reports the one accepted algorithm code and builds
 * instances, and the static helpers forward to it. Callers run Init, then any number of Update
 * calls that append bytes to FSpool, then Final. Final reads DH properties from the key material,
 * computes base^exponent mod P and writes the result to the output. Encryption needs a public key
 * and uses G as the base, with the spool or DH_X as the exponent. Decryption needs a secret key
 * and uses the spool or the peer Y as the base, with DH_X as the exponent.
 */
using System;
using System.Runtime.InteropServices;

using SBConstants;
using SBUtils;
using SBMath;
using SBHashFunction;
using SBHMAC;
using SBStrUtils;
using SBX509;
using SBASN1Tree;
using SBASN1;
using SBCustomCertStorage;
using SBRandom;
using SBSHA;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using static SBUtils.__Global;
using static SBMath.__Global;
using static SBCryptoProv.__Global;

namespace SBCryptoProvBuiltInPKI
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDHPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			/// <summary>
			/// Shared metaclass instance created by the static constructor; the outer class's
			/// static helpers and GetMetaClass both return or call through it.
			/// </summary>
			internal static readonly TElBuiltInDHPublicKeyCrypto.MetaClass fInstance;

			public MetaClass() : base()
			{
			}
			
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
					return typeof(TElBuiltInDHPublicKeyCrypto);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElBuiltInDHPublicKeyCrypto.MetaClass();
			}
			
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				// Only the numeric code 29703 is accepted; SetKeyMaterial and EstimateOutputSize
				// check the same constant.
				bool Result = Alg == 29703;
				return Result;
			}
			
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				// No OID is recognised, so lookup by OID reports unsupported for every input.
				bool Result = false;
				return Result;
			}
			
			protected internal override string GetName()
			{
				string Result = "DH";
				return Result;
			}
			
			protected internal override string GetDescription()
			{
				string Result = "Implements Diffie-Hellman key exchange algorithm";
				return Result;
			}
			
			public override object @new(byte[] OID)
			{
				return new TElBuiltInDHPublicKeyCrypto(OID);
			}
			
			public override object @new(int Alg)
			{
				return new TElBuiltInDHPublicKeyCrypto(Alg);
			}
			
			public override object @new()
			{
				return new TElBuiltInDHPublicKeyCrypto();
			}
			
		}
		
		
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInDHPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(Alg);
		}

		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElBuiltInDHPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(OID);
		}

		
		protected internal static string GetName()
		{
			return TElBuiltInDHPublicKeyCrypto.MetaClass.fInstance.GetName();
		}

		
		protected internal static string GetDescription()
		{
			return TElBuiltInDHPublicKeyCrypto.MetaClass.fInstance.GetDescription();
		}
		
		/// <summary>
		/// Input buffer filled by EncryptUpdate/DecryptUpdate and read by the Final methods; Init
		/// and Reset empty it, and Destroy releases it.
		/// </summary>
		private byte[] FSpool;
		
		protected override bool GetSupportsEncryption()
		{
			bool Result = true;
			return Result;
		}
		
		protected override bool GetSupportsSigning()
		{
			bool Result = false;
			return Result;
		}

		
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// Keys of any other algorithm are rejected before being stored; the object is kept as
			// passed in.
			if (Material.Algorithm != 29703)
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			FKeyMaterial = Material; 
		}
		
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}
		
		protected override void Reset()
		{
			base.Reset();
			// Truncating the spool keeps input from an earlier operation out of the next Final.
			SetLength(ref FSpool, 0);
		}
		
		/// <summary>
		/// None of the constructors use their argument, so every instance starts in the same state.
		/// </summary>
		public TElBuiltInDHPublicKeyCrypto(byte[] OID)
		{
		}

		public TElBuiltInDHPublicKeyCrypto(int Alg)
		{
		}
		
		public TElBuiltInDHPublicKeyCrypto()
		{
		}

		public override void Destroy()
		{
			ReleaseArray(ref FSpool); 
			base.Destroy();
		}

		public override void EncryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			// Encryption demands the public part; DecryptInit demands IsSecret instead.
			if (!FKeyMaterial.IsPublic) 
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			SetLength(ref FSpool, 0);
		}

		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			// Appends by growing the spool by Size. For example, an 8-byte spool plus a 4-byte
			// Update becomes 12 bytes, with the new data at offset 8.
			int L = FSpool != null ? FSpool.Length : 0;
			SetLength(ref FSpool, L + Size);
			SBMove(Buffer, Index, FSpool, L, Size);
		}

		public override void EncryptFinal()
		{
			TLInt X = default(TLInt), Y = default(TLInt), P = default(TLInt), R = default(TLInt);
			byte[] A = null;
			int AL = 0;
			byte[] Temp = null;
			byte[] G = null;
			byte[] L3 = null;
			byte[] P_ = null;
			try
			{
				SetLength(ref Temp, 0);
				LCreate(out X);
				LCreate(out Y);
				LCreate(out P);
				LCreate(out R);
				try
				{
					G = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_G, EmptyArray());
					L3 = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_X, EmptyArray());
					P_ = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_P, EmptyArray());
					// X is the base G for the encryption direction.
					PointerToLInt(ref X, G, G != null ? G.Length : 0);
					// Spooled input takes priority over the stored DH_X as the exponent. With no
					// Update data the result is G^x mod P.
					if ((FSpool != null ? FSpool.Length : 0) != 0)
						PointerToLInt(ref Y, FSpool, FSpool != null ? FSpool.Length : 0);
					else
						PointerToLInt(ref Y, L3, L3 != null ? L3.Length : 0);
					PointerToLInt(ref P, P_, P_ != null ? P_.Length : 0);
					// Computes R = X^Y mod P from the three integers loaded above.
					LMModPower(X, Y, P, ref R, null, null, false);
					// The buffer is sized at four bytes per element of R, e.g. 32 elements give
					// 128 bytes. AL is passed by reference so the conversion can set the byte
					// count that WriteToOutput then uses.
					AL = R.Length * 4;
					SetLength(ref A, AL);
					LIntToPointer(R, ref A, ref AL);
					WriteToOutput(A, 0, AL);
				}
				finally
				{
					// The inner finally frees the big integers even when a property read or the
					// exponentiation throws; the outer finally then releases the byte buffers.
					LDestroy(ref X);
					LDestroy(ref Y);
					LDestroy(ref P);
					LDestroy(ref R);
				}
			}
			finally
			{
				ReleaseArray(ref A);
				ReleaseArray(ref Temp);
				ReleaseArray(ref G);
				ReleaseArray(ref L3);
				ReleaseArray(ref P_);
			}
		}

		public override void DecryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			// The exponent here is the private DH_X, so a key without its secret part is refused.
			if (!FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			SetLength(ref FSpool, 0);
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int L2 = FSpool != null ? FSpool.Length : 0;
			SetLength(ref FSpool, L2 + Size);
			SBMove(Buffer, Index, FSpool, L2, Size);
		}

		public override void DecryptFinal()
		{
			TLInt X = default(TLInt), Y = default(TLInt), P = default(TLInt), R = default(TLInt);
			byte[] A = null;
			int AL = 0;
			byte[] Temp = null;
			byte[] P_ = null;
			byte[] Y_ = null;
			byte[] L3 = null;
			try
			{
				SetLength(ref Temp, 0);
				LCreate(out X);
				LCreate(out Y);
				LCreate(out P);
				LCreate(out R);
				try
				{
					P_ = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_P, EmptyArray());
					Y_ = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_PEER_Y, EmptyArray());
					// The peer's public value is the base here, so with no input spooled this path
					// needs the DH_PEER_Y property set on the key.
					if ((FSpool != null ? FSpool.Length : 0) != 0)
						PointerToLInt(ref X, FSpool, FSpool != null ? FSpool.Length : 0);
					else
						PointerToLInt(ref X, Y_, Y_ != null ? Y_.Length : 0);
					L3 = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_X, EmptyArray());
					// Y holds the private exponent and P the modulus, mirroring the encryption
					// path but with the roles of base and exponent changed.
					PointerToLInt(ref Y, L3, L3 != null ? L3.Length : 0);
					PointerToLInt(ref P, P_, P_ != null ? P_.Length : 0);
					// Raises the peer value to the power Y modulo P. With the spool empty this is
					// peer_Y^x mod P, the shared secret; spooled input replaces the stored peer
					// value.
					LMModPower(X, Y, P, ref R, null, null, false);
					AL = R.Length * 4;
					SetLength(ref A, AL);
					LIntToPointer(R, ref A, ref AL);
					WriteToOutput(A, 0, AL);
				}
				finally
				{
					LDestroy(ref X);
					LDestroy(ref Y);
					LDestroy(ref P);
					LDestroy(ref R);
				}
			}
			finally
			{
				ReleaseArray(ref A);
				ReleaseArray(ref Temp);
				ReleaseArray(ref P_);
				ReleaseArray(ref Y_);
				ReleaseArray(ref L3);
			}
		}

		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			long Result = 0;
			int BytesBits = 0;
			// Key size in bytes, e.g. a 2048-bit key gives 256.
			BytesBits = KeyMaterial.Bits >> 3;
			switch (Operation)
			{
				// Signing operations are refused before the key's algorithm is even checked.
				case TSBBuiltInPublicKeyOperation.opVerify:  
				case TSBBuiltInPublicKeyOperation.opSign: 
					throw new EElBuiltInCryptoProviderError("Not a signing algorithm");
				default:
					break;
			}

			if (KeyMaterial.Algorithm != 29703)
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");

			switch (Operation)
			{

				case TSBBuiltInPublicKeyOperation.opEncrypt:  
				case TSBBuiltInPublicKeyOperation.opDecrypt: 
					// Input longer than the key's byte size is refused. Otherwise the estimate is
					// the key's byte size whatever InSize is: with a 2048-bit key, 300 bytes
					// throws and 200 bytes returns 256.
					if ( InSize > BytesBits )
						throw new EElBuiltInCryptoProviderError("Input too long");
					break;
				default:
					break;
			}
			Result = BytesBits;
			return Result;
		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInDHPublicKeyCrypto.MetaClass.fInstance;
		}
	}
}
