/*
 * Maps symmetric cipher modes and paddings between their enum values and integer codes in both
 * directions, and holds the error message texts used by symmetric crypto code.
 * TElSymmetricKeyMaterial wraps a provider key object, FKey, which each constructor either creates
 * through a crypto provider or adopts from the caller. Key, IV, algorithm and bit-size accessors,
 * PBE key derivation, Load, Save and Persistentiate all forward to that FKey, so it must be in
 * place before any of them is used. Destroy frees any Win32 handles and hands FKey back to its
 * provider. The nested MetaClass builds instances through a shared singleton, one overload per
 * constructor.
 */
using System;
using System.IO;

namespace SBSymmetricCrypto
{
    public class __Global
    {
        internal const int SYMMETRIC_BLOCK_SIZE = 16384;
        internal const TSBSymmetricCryptoMode SYMMETRIC_DEFAULT_MODE = TSBSymmetricCryptoMode.cmCBC;

        internal const string SOutputBufferTooSmall = "Output buffer too small";
        /// <summary>
        /// Texts with a {0} placeholder expect one formatting argument, such as the unsupported
        /// algorithm or the provider error code.
        /// </summary>
        internal const string SUnsupportedAlgorithm = "Unsupported algorithm {0}";
        internal const string SCryptoProviderError = "Crypto provider error {0}";
        internal const string SUseAnotherConstructor = "This constructor is pure virtual, please use another one";
        internal const string SCryptoAlreadyInitialized = "Symmetric crypto is already initialized";
        internal const string SInternalException = "Internal exception";
        internal const string SInvalidKeyFormat = "Invalid key format";
        internal const string SKeyMaterialIsNotSet = "Key material is not set";
        internal const string SInvalidIVLength = "Provided initialization vector has wrong size";
        internal const string SBadEncryptedWrappedKey = "The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.";
        internal const string SBadAESWrappedKeyLength = "The length of the data in Key Wrap must be 8, 16, 24 and etc. bytes.";
        internal const string SBadAESEncryptedWrappedKeyLength = "The length of the encrypted data in Key Wrap must be 16, 24, 32 and etc. bytes.";
        
        /// <summary>
        /// The integer codes do not follow the enum order: CFB8 is 3 and CTR is 4, and no mode uses
        /// 5. Any value not listed, including cmDefault, becomes 0.
        /// </summary>
        internal static int ConvertSymmetricCryptoMode(TSBSymmetricCryptoMode Value)
        {
            int result = 0;
            switch (Value)
            {
                case TSBSymmetricCryptoMode.cmECB:
                    result = 1;
                    break;
                case TSBSymmetricCryptoMode.cmCBC:
                    result = 2;
                    break;
                case TSBSymmetricCryptoMode.cmCTR:
                    result = 4;
                    break;
                case TSBSymmetricCryptoMode.cmCFB8:
                    result = 3;
                    break;
                case TSBSymmetricCryptoMode.cmCCM:
                    result = 6;
                    break;
                case TSBSymmetricCryptoMode.cmGCM:
                    result = 7;
                    break;
                case TSBSymmetricCryptoMode.cmAEADChaCha20Poly1305:
                    result = 8;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }
        
        /// <summary>
        /// Inverse of the overload above. For every mode listed there the round trip is exact; for
        /// example cmCFB8 gives 3 and 3 gives cmCFB8 again. The codes 0, 5 and any other unknown
        /// number all become cmDefault.
        /// </summary>
        internal static TSBSymmetricCryptoMode ConvertSymmetricCryptoMode(int Value)
        {
            TSBSymmetricCryptoMode result;
            switch (Value)
            {
                case 1:
                    result = TSBSymmetricCryptoMode.cmECB;
                    break;
                case 2:
                    result = TSBSymmetricCryptoMode.cmCBC;
                    break;
                case 3:
                    result = TSBSymmetricCryptoMode.cmCFB8;
                    break;
                case 4:
                    result = TSBSymmetricCryptoMode.cmCTR;
                    break;
                case 6:
                    result = TSBSymmetricCryptoMode.cmCCM;
                    break;
                case 7:
                    result = TSBSymmetricCryptoMode.cmGCM;
                    break;
                case 8:
                    result = TSBSymmetricCryptoMode.cmAEADChaCha20Poly1305;
                    break;
                default:
                    result = TSBSymmetricCryptoMode.cmDefault;
                    break;
            }
            return result;
        }
        
        /// <summary>
        /// cpPKCS5 becomes 1 and cpANSIX923 becomes 2; every other padding becomes 0.
        /// </summary>
        internal static int ConvertSymmetricCipherPadding(TSBSymmetricCipherPadding Padding)
        {
            int result = 0;
            switch (Padding)
            {
                case TSBSymmetricCipherPadding.cpPKCS5:
                    result = 1;
                    break;
                case TSBSymmetricCipherPadding.cpANSIX923:
                    result = 2;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }
        
        /// <summary>
        /// Inverse of the overload above: 0 and any unknown code become cpNone, so cpNone survives
        /// a round trip through 0.
        /// </summary>
        internal static TSBSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
        {
            TSBSymmetricCipherPadding result;
            switch (Padding)
            {
                case 1:
                    result = TSBSymmetricCipherPadding.cpPKCS5;
                    break;
                case 2:
                    result = TSBSymmetricCipherPadding.cpANSIX923;
                    break;
                default:
                    result = TSBSymmetricCipherPadding.cpNone;
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Contains the  <see cref="T:SBSymmetricCrypto.TElSymmetricKeyMaterial">TElSymmetricKeyMaterial</see>  class.
    /// </summary>
    public class Unit : __Global
    {
    }
    
    /// <summary>
    /// Symmetric key material whose key bytes, IV, algorithm and size all live in the provider key
    /// FKey rather than in fields of this class.
    /// </summary>
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElSymmetricKeyMaterial : SBCustomCrypto.TElKeyMaterial
    {
        // WIN32 Resources
        internal IntPtr FWin32Handle;
        /// <summary>
        /// Win32 provider context paired with FWin32Handle; both start as IntPtr.Zero and are
        /// released only by Reset.
        /// </summary>
        internal IntPtr FWin32Prov;
        /// <summary>
        /// Provider resolved by the constructor, either passed in or chosen as a fallback. Destroy
        /// releases FKey through FKey.CryptoProvider, not through this field.
        /// </summary>
        internal SBCryptoProv.TElCustomCryptoProvider FProvider;

        /// <summary>
        /// The value goes through CloneArray before it is stored in FKey.Value, whereas GetKey
        /// returns FKey.Value directly.
        /// </summary>
        internal void SetKey(byte[] Value)
        {
            FKey.Value = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// Same pattern as SetKey, applied to FKey.IV.
        /// </summary>
        internal void SetIV(byte[] Value)
        {
            FKey.IV = SBUtils.__Global.CloneArray(Value);
        }
        
        internal byte[] GetKey()
        {
            byte[] result = FKey.Value;
            return result;
        }

        internal byte[] GetIV()
        {
            byte[] result = FKey.IV;
            return result;
        }

        /// <summary>
        /// Destroys the key handle before releasing the provider context it came from, as CryptoAPI
        /// requires. Each handle is zeroed after it is freed, so calling Reset again does nothing.
        /// </summary>
        protected void Reset()
        {
            if (FWin32Handle != IntPtr.Zero)
            {
                SBWinCrypt.__Global.CryptDestroyKey(FWin32Handle);
                FWin32Handle = IntPtr.Zero;
            }
            if (FWin32Prov != IntPtr.Zero)
            {
                SBWinCrypt.__Global.CryptReleaseContext(FWin32Prov, 0);
                FWin32Prov = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Bit size and algorithm are read straight from FKey, so they follow any later Generate,
        /// Load or algorithm change.
        /// </summary>
        protected override int GetBits()
        {
            int result = FKey.Bits;
            return result;
        }

        protected override int GetAlgorithm()
        {
            int result = FKey.Algorithm;
            return result;
        }

        protected override bool GetValid()
        {
            bool result = true;
            return result;
        }

        /// <summary>
        /// Changes the algorithm of the existing FKey in place through ChangeAlgorithm instead of
        /// creating a new key object.
        /// </summary>
        protected void SetAlgorithm(int Value)
        {
            FKey.ChangeAlgorithm(Value);
        }

        /// <summary>
        /// When Prov is null, the default provider manager chooses a provider. The new key is then
        /// created by that provider with the same algorithm constant.
        /// </summary>
        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov = null) : base()
        {
            FWin32Handle = IntPtr.Zero;
            FWin32Prov = IntPtr.Zero;
            if (Prov == null)
            {
                Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(28706, 0);
            }
            FKey = Prov.CreateKey(28706, 0, null);
            FProvider = Prov;
        }
        
        /// <summary>
        /// Adopts an existing key. When Prov is null, the key's own CryptoProvider becomes
        /// FProvider.
        /// </summary>
        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProvider Prov = null) : base()
        {
            FWin32Handle = IntPtr.Zero;
            FWin32Prov = IntPtr.Zero;
            if (Prov == null)
            {
                Prov = Key.CryptoProvider;
            }
            FKey = Key;
            FProvider = Prov;
        }

        /// <summary>
        /// Resolves the provider in order: the given Prov first, then the given Manager, and
        /// finally the default manager when both are null.
        /// </summary>
        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base()
        {
            FWin32Handle = IntPtr.Zero;
            FWin32Prov = IntPtr.Zero;
            if (Prov == null)
            {
                if (Manager == null)
                {
                    Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
                }
                Prov = Manager.GetSuitableProvider(28706, 0);
            }
            FKey = Prov.CreateKey(28706, 0, null);
            FProvider = Prov;
        }
        
        /// <summary>
        /// Takes the key as given. Manager does not take part here: a null Prov falls back only to
        /// Key.CryptoProvider.
        /// </summary>
        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base()
        {
            FWin32Handle = IntPtr.Zero;
            FWin32Prov = IntPtr.Zero;
            if (Prov == null)
            {
                Prov = Key.CryptoProvider;
            }
            FKey = Key;
            FProvider = Prov;
        }
        
        /// <summary>
        /// The key is created for the requested Algorithm. When Prov is null, the provider is
        /// chosen with the same fixed constant the parameterless constructor uses.
        /// </summary>
        public TElSymmetricKeyMaterial(int Algorithm, SBCryptoProv.TElCustomCryptoProvider Prov = null) : base()
        {
            FWin32Handle = IntPtr.Zero;
            FWin32Prov = IntPtr.Zero;
            if (Prov == null)
            {
                Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(28706, 0);
            }
            FKey = Prov.CreateKey(Algorithm, 0, null);
            FProvider = Prov;
        }

        /// <summary>
        /// Resolves the provider the same way as the Manager/Prov constructor, then creates the key
        /// for the requested Algorithm.
        /// </summary>
        public TElSymmetricKeyMaterial(int Algorithm, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base()
        {
            FWin32Handle = IntPtr.Zero;
            FWin32Prov = IntPtr.Zero;
            if (Prov == null)
            {
                if (Manager == null)
                {
                    Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
                }
                Prov = Manager.GetSuitableProvider(28706, 0);
            }
            FKey = Prov.CreateKey(Algorithm, 0, null);
            FProvider = Prov;
        }
        
        /// <summary>
        /// Native handles are freed first, then FKey is released through its own provider.
        /// FProvider is cleared before the base class finishes teardown.
        /// </summary>
        public override void Destroy()
        {
            TElSymmetricKeyMaterial _this = this;
            
            _this.Reset();
            
            if (FKey != null)
            {
                FKey.CryptoProvider.ReleaseKey(ref FKey);
            }
            FProvider = null;
            
            base.Destroy();
        }

        /// <summary>
        /// Generation is left to the provider key. Only the bit count is passed, with no extra
        /// parameters.
        /// </summary>
        public override void Generate(int Bits)
        {
            FKey.Generate(Bits, null, null, null);
        }

        /// <summary>
        /// Bits must be a multiple of 8, and Bits &gt;&gt; 3 random bytes are produced. For
        /// example, 128 gives 16 bytes, while 100 throws before anything is allocated. The result
        /// is stored through the IV property, so it reaches FKey by way of SetIV.
        /// </summary>
        public virtual void GenerateIV(int Bits)
        {
            TElSymmetricKeyMaterial _this = this;
            byte[] iVal = null;
            if (Bits % 8 != 0)
            {
                throw new EElSymmetricCryptoError("Invalid input block size");
            }
            SBUtils.__Global.SetLength(ref iVal, Bits >> 3);
            SBRandom.__Global.SBRndGenerate(iVal, 0, Bits >> 3);
            _this.IV = iVal;
        }
        
        /// <summary>
        /// Derives a key from the specified password, using the PBKDF2 algorithm, as specified in RFC 2898.
        /// </summary>
        /// <param name="Bits">The number of bits of key material to generate.</param>
        /// <param name="Password">The password used to derive the key. This function does not distinguish between empty password and absence of password.</param>
        public void DeriveKey(int Bits, string Password)
        {
            TElSymmetricKeyMaterial _this = this;
            // Delegates to the string-salt overload with an empty salt string.
            _this.DeriveKey(Bits, Password, "");
        }

        /// <summary>
        /// Derives a key from the specified password and salt string, using the PBKDF2 algorithm, as specified in RFC 2898.
        /// </summary>
        /// <param name="Bits">The number of bits of key material to generate.</param>
        /// <param name="Password">The password used to derive the key. This function does not distinguish between empty password and absence of password.</param>
        /// <param name="Salt">The salt, used to derive the key.</param>
        public void DeriveKey(int Bits, string Password, string Salt)
        {
            TElSymmetricKeyMaterial _this = this;
            
            
            // Every DeriveKey overload builds the PBE object with the same fixed constructor
            // arguments. They differ only in how the salt is supplied and whether the iteration
            // count is changed.
            SBPKCS5.TElPKCS5PBE derive = new SBPKCS5.TElPKCS5PBE(28677, 28932, true);
            try
            {
                // The salt string is encoded as UTF-8 bytes before it is set.
                derive.Salt = SBStrUtils.__Global.StrToUTF8(Salt);
                byte[] tmpEx = derive.DeriveKey(Password, Bits);
                // The derived bytes replace the key through SetKey; the IV is left unchanged.
                _this.SetKey(tmpEx);
            }
            finally
            {
                // The finally block frees the derivation object even when DeriveKey throws.
                object temp1 = derive;
                SBUtils.__Global.FreeAndNil(ref temp1);
                derive = (SBPKCS5.TElPKCS5PBE)temp1;
            }
        }

        /// <summary>
        /// Derives a key from the specified password and salt string, using the PBKDF2 algorithm, as specified in RFC 2898.
        /// </summary>
        /// <param name="Bits">The number of bits of key material to generate.</param>
        /// <param name="Password">The password used to derive the key. This function does not distinguish between empty password and absence of password.</param>
        /// <param name="Salt">The salt, used to derive the key.</param>
        public void DeriveKey(int Bits, string Password, byte[] Salt)
        {
            TElSymmetricKeyMaterial _this = this;
            
            
            SBPKCS5.TElPKCS5PBE derive = new SBPKCS5.TElPKCS5PBE(28677, 28932, true);
            try
            {
                // Byte salts are assigned unchanged, with no encoding step.
                derive.Salt = Salt;
                byte[] tmpEx = derive.DeriveKey(Password, Bits);
                _this.SetKey(tmpEx);
            }
            finally
            {
                object temp1 = derive;
                SBUtils.__Global.FreeAndNil(ref temp1);
                derive = (SBPKCS5.TElPKCS5PBE)temp1;
            }
        }

        /// <summary>
        /// Derives a key from the specified password and salt string, using the PBKDF2 algorithm, as specified in RFC 2898.
        /// </summary>
        /// <param name="Bits">The number of bits of key material to generate.</param>
        /// <param name="Password">The password used to derive the key. This function does not distinguish between empty password and absence of password.</param>
        /// <param name="Salt">The salt, used to derive the key.</param>
        /// <param name="Iterations">The number of iterations of the hash function applied to the hashed data.</param>
        public void DeriveKey(int Bits, string Password, byte[] Salt, int Iterations)
        {
            TElSymmetricKeyMaterial _this = this;
            
            
            SBPKCS5.TElPKCS5PBE derive = new SBPKCS5.TElPKCS5PBE(28677, 28932, true);
            try
            {
                derive.Salt = Salt;
                // The iteration count has to be set before DeriveKey runs. Otherwise the
                // derivation uses whatever count the PBE object already holds.
                derive.IterationCount = Iterations;
                byte[] tmpEx = derive.DeriveKey(Password, Bits);
                _this.SetKey(tmpEx);
            }
            finally
            {
                object temp1 = derive;
                SBUtils.__Global.FreeAndNil(ref temp1);
                derive = (SBPKCS5.TElPKCS5PBE)temp1;
            }
        }

        /// <summary>
        /// Imports Size bytes starting at Buffer[Index] as the secret key value of FKey.
        /// </summary>
        public virtual void Load(byte[] Buffer, int Index, int Size)
        {
            FKey.ImportSecret(Buffer, Index, Size, null);
        }
        
        /// <summary>
        /// Exports the secret through FKey. Buffer and Size are passed by reference, so the
        /// provider can report the size or write into the array.
        /// </summary>
        public virtual void Save(ref byte[] Buffer, int Index, ref int Size)
        {
            FKey.ExportSecret(ref Buffer, Index, ref Size, null);
        }

        public override void Save(Stream Stream)
        {
            byte[] tmpBuf = null;
            int tmpSize = 0;
            
            // The first call passes an empty buffer with size 0, so tmpSize comes back as the
            // length to allocate. The second call fills the buffer, and only tmpSize bytes are
            // written to the stream.
            Save(ref tmpBuf, 0, ref tmpSize); // get size
            SBUtils.__Global.SetLength(ref tmpBuf, tmpSize);
            Save(ref tmpBuf, 0, ref tmpSize); // save
            Stream.Write(tmpBuf, 0, tmpSize);
            // The temporary buffer holding the exported secret is released once the stream write
            // has finished.
            SBUtils.__Global.ReleaseArray(ref tmpBuf);
        }
        
        /// <summary>
        /// Imports the encrypted symmetric key.
        /// </summary>
        /// <param name="EncryptedKey">The encrypted key blob.</param>
        /// <param name="SymAlgorithm">The algorithm to be used with the key.</param>
        /// <param name="PKAlgorithm">The algorithm used for key encryption and decryption.</param>
        /// <param name="SymAlgParams">The parameters for the symmetric algorithm.</param>
        /// <param name="hProv">The crypto provider handle.</param>
        /// <param name="hUserKey">The user key handle.</param>
        public bool ImportEncryptedSymmetricKeyWin32(byte[] EncryptedKey, int SymAlgorithm, int PKAlgorithm, byte[] SymAlgParams, IntPtr hProv, IntPtr hUserKey)
        {
            // Returns false without using any of its arguments.
            bool result = false;
            return result;
        }
        
        /// <summary>
        /// Persistentiates the current instance of TElSymmetricKeyMaterial. If the instance is not persistent, it will not survive outside the crypto module.
        /// </summary>
        public override void Persistentiate()
        {
            // Persistence is handled entirely by the provider key.
            FKey.Persistentiate();
        }
        
        /// <summary>
        /// Virtual so that callers holding only a base reference can reach the shared MetaClass
        /// singleton and create more instances from it.
        /// </summary>
        public virtual MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        
        /// <summary>
        /// The symmetric key.
        /// </summary>
        /// <safecall/>
        public byte[] Key
        {
            get
            {
                TElSymmetricKeyMaterial _this = this;
                // Reads through GetKey, which returns FKey.Value as stored.
                byte[] result = _this.GetKey();
                return result;
            }
            set
            {
                TElSymmetricKeyMaterial _this = this;
                // Writes through SetKey, so the array is passed through CloneArray before FKey
                // keeps it.
                _this.SetKey(value);
            }
        }
        
        /// <summary>
        /// The initialization vector for symmetric algorithm.
        /// </summary>
        /// <safecall/>
        public byte[] IV
        {
            get
            {
                TElSymmetricKeyMaterial _this = this;
                byte[] result = _this.GetIV();
                return result;
            }
            set
            {
                TElSymmetricKeyMaterial _this = this;
                _this.SetIV(value);
            }
        }
        
        /// <summary>
        /// Represents the algorithm of the current key.
        /// </summary>
        /// <safecall/>
        public int Algorithm
        {
            // The getter and setter forward to GetAlgorithm and SetAlgorithm, which both act on
            // FKey.
            get
            {
                int result = GetAlgorithm();
                return result;
            }
            set
            {
                TElSymmetricKeyMaterial _this = this;
                _this.SetAlgorithm(value);
            }
        }

        public class MetaClass
        {
            /// <summary>
            /// A single shared instance, created when the class is first used and exposed through
            /// Instance.
            /// </summary>
            internal static readonly MetaClass fInstance = new MetaClass();
            
            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }
            
            public virtual Type ActualType
            {
                get
                {
                    return typeof(TElSymmetricKeyMaterial);
                }
            }
            
            /// <summary>
            /// A null Prov is passed through unchanged, so the constructor's fallback to the
            /// default provider manager still applies.
            /// </summary>
            public virtual object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElSymmetricKeyMaterial(Prov);
            }
            
            public virtual object @new(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElSymmetricKeyMaterial(Key, Prov);
            }
            
            public virtual object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElSymmetricKeyMaterial(Manager, Prov);
            }
            
            public virtual object @new(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElSymmetricKeyMaterial(Key, Manager, Prov);
            }
            
            public virtual object @new(int Algorithm, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElSymmetricKeyMaterial(Algorithm, Prov);
            }

            public virtual object @new(int Algorithm, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElSymmetricKeyMaterial(Algorithm, Manager, Prov);
            }
        }
    }
}
