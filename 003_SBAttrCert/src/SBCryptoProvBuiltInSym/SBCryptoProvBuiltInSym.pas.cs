/*
 * Three built-in symmetric ciphers plug into the TElBuiltInSymmetricCrypto framework: a GOST
 * 28147-89 block cipher processed eight bytes at a time, a ChaCha20 keystream cipher that can be
 * fed in pieces, and ChaCha20-Poly1305 authenticated encryption with an AAD and a 16-byte tag.
 * Each class has a nested MetaClass singleton that answers whether an algorithm ID or OID is
 * supported, reports default key and block lengths, and builds instances; the class's own static
 * methods just forward to that singleton. Key material goes through an overridden SetKeyMaterial
 * that checks lengths before the base class stores it as FKeyMaterial. The ExpandKey overrides
 * then reset the per-message state that the block or stream methods read.
 */
namespace SBCryptoProvBuiltInSym {
using System;
using SBSymmetricCrypto;


public partial class TElBuiltInGOST28147SymmetricCrypto: TElBuiltInSymmetricCrypto
{
    /// <summary>
    /// Metadata for the GOST wrapper, held as one instance built by the static constructor; it
    /// accepts only algorithm ID 28707 or the GOST 28147-89 OID.
    /// </summary>
    public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
    {
        /// <summary>
        /// Set once by the static constructor below; the outer class's static helpers and
        /// GetMetaClass all go through this instance.
        /// </summary>
        internal static readonly MetaClass fInstance;
        public MetaClass()
        {
        }
        public static MetaClass Instance
        {
            get {
                return fInstance;
            }
        }
        
        public override Type ActualType
        {
            get {
                return typeof(TElBuiltInGOST28147SymmetricCrypto);
            }
        }
        static MetaClass()
        {
            fInstance = new MetaClass();
        }
        protected internal override bool IsAlgorithmSupported(int AlgID)
        {
            bool Result;
            // Only ID 28707 is accepted; any other integer gives false.
            if (AlgID == 28707)
                Result = true;
            else
                Result = false;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(int AlgID, int MacAlgID)
        {
            bool Result;
            // MacAlgID is never consulted, so any MAC ID passes as long as AlgID is 28707.
            if (AlgID == 28707)
                Result = true;
            else
                Result = false;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            // The OID is compared byte for byte with the GOST 28147-89 constant.
            bool Result =
                SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_GOST_28147_1989);
            return Result;
        }

        /// <summary>
        /// Both lengths come from the GOST engine's metaclass and AlgID is ignored, so this
        /// overload and the OID one always return the same pair.
        /// </summary>
        protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = SBGOST2814789.TElGOST.MetaClass.Instance.KeySize();
            BlockLen = SBGOST2814789.TElGOST.MetaClass.Instance.BlockSize();
        }

        protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = SBGOST2814789.TElGOST.MetaClass.Instance.KeySize();
            BlockLen = SBGOST2814789.TElGOST.MetaClass.Instance.BlockSize();
        }

        /// <summary>
        /// Each factory forwards to the matching constructor, so an unsupported ID or OID throws
        /// error 88081 there rather than returning null.
        /// </summary>
        public override Object  @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInGOST28147SymmetricCrypto(AlgID, Mode);
        }

        public override Object  @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInGOST28147SymmetricCrypto(AlgOID, Mode);
        }

        public override Object  @new(TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInGOST28147SymmetricCrypto(Mode);
        }
    }
    
    
    
    /// <summary>
    /// The GOST engine: created by the ID and OID constructors, reset and rekeyed by
    /// InitializeCipher, and freed by Destroy.
    /// </summary>
    protected SBGOST2814789.TElGOST fGOST;
    /// <summary>
    /// Blocks handled since the last initialization or key meshing; it is advanced only while
    /// FUseKeyMeshing is true.
    /// </summary>
    protected int FProcessedBlocks;
    protected bool FUseKeyMeshing;
    protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
    {
        // The IV may be null, empty or exactly 8 bytes; a 16-byte IV, for example, throws error
        // 88070 before the base class stores anything.
        if ((Material.IV != null) && (Material.IV.Length != 0) && (Material.IV.Length != 8))
            throw new EElSymmetricCryptoError(88070, "Invalid key material");
        // A null Value is counted as length 0, so it fails this size check with error 88070
        // instead of a null dereference.
        if ((Material.Value == null ? 0 : Material.Value.Length) != SBGOST2814789.TElGOST.MetaClass.Instance.KeySize())
            throw new EElSymmetricCryptoError(88070, "Invalid key material");
        base.SetKeyMaterial(Material);
    }

    protected override void EncryptBlock8(ref uint B0, ref uint B1)
    {
        // The check runs before the block is processed. Calls 1 to 128 raise the count from 0 to
        // 128. Call 129 sees 128, meshes, resets to 0 and increments to 1, so meshing recurs every
        // 128 blocks.
        if (FUseKeyMeshing)
        {
            // In any mode other than cmCFB8 the counter keeps growing, but meshing is never
            // triggered.
            if ((FProcessedBlocks == 128) && (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))
            {
                // DoKeyMeshing gets both block words by reference before fGOST processes them.
                DoKeyMeshing(ref B0, ref B1);
                FProcessedBlocks = 0;
            }
            FProcessedBlocks++;
        }
        fGOST.EncryptBlock(ref B0, ref B1);
    }

    /// <summary>
    /// Uses the same counting and meshing rule as EncryptBlock8, so both directions mesh at the
    /// same block number.
    /// </summary>
    protected override void DecryptBlock8(ref uint B0, ref uint B1)
    {
        if (FUseKeyMeshing)
        {
            if ((FProcessedBlocks == 128) && (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))
            {
                DoKeyMeshing(ref B0, ref B1);
                FProcessedBlocks = 0;
            }
            FProcessedBlocks++;
        }
        fGOST.DecryptBlock(ref B0, ref B1);
    }

    /// <summary>
    /// Rebuilds the engine from the current key material and restarts the meshing count, so every
    /// message starts with a block count of 0.
    /// </summary>
    protected override void ExpandKeyForEncryption()
    {
        InitializeCipher();
        FProcessedBlocks = 0;
    }

    protected override void ExpandKeyForDecryption()
    {
        InitializeCipher();
        FProcessedBlocks = 0;
    }

    /// <summary>
    /// These static helpers forward to the MetaClass singleton, so the answers match those given
    /// through GetMetaClass.
    /// </summary>
    protected internal static bool IsAlgorithmSupported(int AlgID)
    {
        return TElBuiltInGOST28147SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgID);
    }

    protected internal static bool IsAlgorithmSupported(int AlgID, int MacAlgID)
    {
        return TElBuiltInGOST28147SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgID, MacAlgID);
    }

    protected internal static bool IsAlgorithmSupported(byte[] AlgOID)
    {
        return TElBuiltInGOST28147SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgOID);
    }

    protected internal static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
    {
        TElBuiltInGOST28147SymmetricCrypto.MetaClass.fInstance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
    }

    protected internal static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
    {
        TElBuiltInGOST28147SymmetricCrypto.MetaClass.fInstance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
    }

    /// <summary>
    /// An existing engine is Reset and reused rather than reallocated. Key and IV are read from
    /// FKeyMaterial, so SetKeyMaterial has to have run before this is called.
    /// </summary>
    protected void InitializeCipher()
    {
        if (fGOST != null)
            fGOST.Reset();
        else
            fGOST = new SBGOST2814789.TElGOST();
        // The engine's own mode is always set to cmDefault, whatever FMode holds; this class hands
        // it one 8-byte block per EncryptBlock8 or DecryptBlock8 call.
        fGOST.Mode = SBGOST2814789.TCryptoMode.cmDefault;
        fGOST.Key = FKeyMaterial.Value;
        fGOST.IV = FKeyMaterial.IV;
    }

    /// <summary>
    /// Throws error 88074 when there is no engine. Otherwise it maps each of the five recognised
    /// parameter-set OIDs to a fixed hex substitution string, and any other OID throws error 88077.
    /// </summary>
    protected void SetParamSet(byte[] Value)
    {
        if (fGOST == null)
            throw new EElSymmetricCryptoError(88074, "Invalid context");
        string S;
        if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_TEST))
            S = "4CDE389C2989EFB6FFEB56C55EC29B029875613B113F896003970C798AA1D55DE210AD43375DB38EB42C77E7CD46CAFAD66A201F70F41EA4AB03F22165B844D8";
        else if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_A))
            S = "93EEB31B67475ADA3E6A1D2F292C9C9588BD8170BA31D2AC1FD3F06E70890B08A5C0E78642F245C2E65B2943FCA43459CB0FC8F104787F37DD15AEBD519666E4";
        else if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_B))
            S = "80E7285041C57324B200C2AB1AADF6BE349B94985D265D1305D1AEC79CB2BB3129731C7AE75A4142A38C07D9CFFFDF06DB346A6F686E80FD7619E985FE4835EC";
        else if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_C))
            S = "10838CA7B126D994C750BB602D0101859B4548DAD49D5EE205FA122FF2A8240E483B97FC5E7233368FC9C651ECD7E5BBA96E6A4D7AEFF019661CAFC333B47D78";
        else if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_D))
            S = "FB110831C6C5C00A23BE8F66A40C93F86CFAD21F4FE725EB5E60AE90025DBB2477A671DC9DD23A83E84B64C5D084574915994CB7BA33E9AD897FFD523128167E";
        else
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88077, "Invalid property value");
        // The selected string is turned into a substitution block by the engine's metaclass and
        // loaded with Init, so the change takes effect right away on fGOST.
        fGOST.Init(SBGOST2814789.TElGOST.MetaClass.Instance.MakeSubstBlock(S));
    }

    /// <summary>
    /// Accepts exactly 128 bytes; null or any other length throws error 88077. The bytes are
    /// converted with StringOfBytes and then follow the same MakeSubstBlock and Init path that
    /// ParamSet uses.
    /// </summary>
    protected void SetSBoxes(byte[] Value)
    {
        if ((Value == null) || (Value.Length != 128))
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88077, "Invalid property value");
        fGOST.Init(SBGOST2814789.TElGOST.MetaClass.Instance.MakeSubstBlock(SBUtils.__Global.StringOfBytes(Value)));
    }


    /// <summary>
    /// FreeAndNil takes its argument as a ref object, so the engine passes through an object
    /// temporary, and whatever is left in it is cast back into fGOST.
    /// </summary>
    public override void Destroy()
    {
        if (fGOST != null)
        {
            {
                object O = fGOST;
                SBUtils.__Global.FreeAndNil(ref O);
                fGOST = (SBGOST2814789.TElGOST) O;
            }
        }
        base.Destroy();
    }

    /// <summary>
    /// Only ID 28707 is accepted; any other ID throws error 88081 with the number in the message.
    /// Block and key sizes come from the engine's metaclass, and key meshing starts off.
    /// </summary>
    public TElBuiltInGOST28147SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        if (AlgID == 28707)
        {
            fGOST = new SBGOST2814789.TElGOST();
            FBlockSize = SBGOST2814789.TElGOST.MetaClass.Instance.BlockSize();
            FKeySize = SBGOST2814789.TElGOST.MetaClass.Instance.KeySize();
            FUseKeyMeshing = false;
        }
        else
            throw new EElSymmetricCryptoError(88081, "Unsupported algorithm ({0})", AlgID);
    }

    /// <summary>
    /// Also records the OID in FOID; an unsupported OID is reported in the error message as text
    /// produced by OIDToStr.
    /// </summary>
    public TElBuiltInGOST28147SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_GOST_28147_1989))
        {
            fGOST = new SBGOST2814789.TElGOST();
            FOID = AlgOID;
            FBlockSize = SBGOST2814789.TElGOST.MetaClass.Instance.BlockSize();
            FKeySize = SBGOST2814789.TElGOST.MetaClass.Instance.KeySize();
            FUseKeyMeshing = false;
        }
        else
            throw new EElSymmetricCryptoError(88081, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID));
    }

    /// <summary>
    /// Delegates with ID 28707, so it always takes the supported path of the ID constructor.
    /// </summary>
    public TElBuiltInGOST28147SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : this(28707, Mode) {
    }

    /// <summary>
    /// Write-only; each assignment goes straight to SetParamSet and replaces the engine's
    /// substitution block.
    /// </summary>
    public byte[] ParamSet
    {
        set {
            SetParamSet(value);
        }
    }

    public byte[] SBoxes
    {
        set {
            SetSBoxes(value);
        }
    }

    /// <summary>
    /// The flag is read on every block call, so turning it on in the middle of a message starts
    /// counting from wherever FProcessedBlocks stands.
    /// </summary>
    public bool UseKeyMeshing
    {
        get {
            return FUseKeyMeshing;
        }

        set {
            FUseKeyMeshing = value;
        }
    }

    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
    {
        return MetaClass.fInstance;
    }

}


/// <summary>
/// Plain ChaCha20 as a stream cipher with a 32-byte key. The keystream position is kept across
/// calls, so a message can be split over several block calls.
/// </summary>
public class TElBuiltInChaCha20SymmetricCrypto : TElBuiltInSymmetricCrypto
{
    public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
    {
        internal static readonly MetaClass fInstance;
        public MetaClass()
        {
        }
        public static MetaClass Instance
        {
            get {
                return fInstance;
            }
        }
        
        public override Type ActualType
        {
            get {
                return typeof(TElBuiltInChaCha20SymmetricCrypto);
            }
        }
        static MetaClass()
        {
            fInstance = new MetaClass();
        }
        /// <summary>
        /// Reports this algorithm as a stream cipher.
        /// </summary>
        protected internal override bool StreamCipher()
        {
            bool Result = true;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(int AlgID)
        {
            // Accepts ID 28708. The AEAD class below accepts the same ID.
            bool Result = AlgID == 28708;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(int AlgID, int MacAlgID)
        {
            // Any MAC ID except 29462 selects this class; the pair 28708 and 29462 is the exact
            // case that the AEAD class accepts instead.
            bool Result = AlgID == 28708 && MacAlgID != 29462;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            // This is the same OID that the AEAD class reports as supported.
            bool Result = SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CHACHA20_MIVAZO);
            return Result;
        }

        protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            // The 64-byte block length is the ChaCha20 keystream block, the same 64 that
            // ChaCha20At divides FPosition by.
            KeyLen = 32;
            BlockLen = 64;
        }

        protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 32;
            BlockLen = 64;
        }

        public override Object  @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInChaCha20SymmetricCrypto(AlgID, Mode);
        }

        public override Object  @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInChaCha20SymmetricCrypto(AlgOID, Mode);
        }

        public override Object  @new(TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInChaCha20SymmetricCrypto(Mode);
        }
    }
    
    
    
    /// <summary>
    /// The starting block counter; ChaCha20At adds FPosition / 64 to it for each call.
    /// </summary>
    protected uint FCounter;
    // The keystream bytes used since encryption or decryption was initialized.
    protected long FPosition;

    // Runs Data through the keystream from FPosition on, so data in pieces gives the bytes one call gives.
    private byte[] ChaCha20At(byte[] Data)
    {
        // Example: FPosition 100 and 10 data bytes give Skip 36 and a 46-byte Padded, encrypted
        // from counter FCounter + 1. Bytes 36 to 45 of the result are returned, and FPosition
        // becomes 110.
        int Skip = (int)(FPosition % 64);
        byte[] Padded = new byte[Skip + Data.Length];
        SBUtils.__Global.SBMove(Data, 0, Padded, Skip, Data.Length);
        // The first Skip bytes of Padded are zeros. Their output is cut away below, so they only
        // move the data to its place inside the keystream block.
        byte[] Result = SBChaCha20.__Global.ChaCha20Encrypt(FKeyMaterial.Value, FNonce, FCounter + (uint)(FPosition / 64), Padded);
        FPosition += Data.Length;
        return SBUtils.__Global.CloneArray(Result, Skip, Data.Length);
    }

    protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
    {
        // Only the key is checked, and it must be exactly 32 bytes; the nonce is taken from FNonce
        // when each block is processed.
        if ((Material.Value == null) || (Material.Value.Length != 32))
            throw new EElSymmetricCryptoError(88070, "Invalid key material");
        base.SetKeyMaterial(Material);
    }

    /// <summary>
    /// With both offsets 0, the whole Buffer is run through ChaCha20At and OutBuffer is replaced by
    /// the new array. Otherwise Size bytes are copied out from Index, processed, and copied into
    /// OutBuffer at OutIndex.
    /// </summary>
    protected override void EncryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
        byte[] input = null;
        byte[] tmp = null;
        try{
            if ((Index != 0) || (OutIndex != 0))
            {
                SBUtils.__Global.SetLength(ref input, Size);
                SBUtils.__Global.SetLength(ref tmp, Size);
                SBUtils.__Global.SBMove(Buffer, Index, input, 0, Size);
                tmp = ChaCha20At(input);
                SBUtils.__Global.SBMove(tmp, 0, OutBuffer, OutIndex, Size);
            }
            else
                OutBuffer = ChaCha20At(Buffer);
        } finally {
            // The temporaries are released even when ChaCha20At or a copy throws.
            SBUtils.__Global.ReleaseArrays(ref input, ref tmp);
        }
    }

    /// <summary>
    /// Decryption is the same keystream XOR as encryption, so this mirrors EncryptStreamBlock and
    /// advances the same FPosition.
    /// </summary>
    protected override void DecryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
        byte[] input = null;
        byte[] tmp = null;
        try{
            if ((Index != 0) || (OutIndex != 0))
            {
                SBUtils.__Global.SetLength(ref input, Size);
                SBUtils.__Global.SetLength(ref tmp, Size);
                SBUtils.__Global.SBMove(Buffer, Index, input, 0, Size);
                tmp = ChaCha20At(input);
                SBUtils.__Global.SBMove(tmp, 0, OutBuffer, OutIndex, Size);
            }
            else
                OutBuffer = ChaCha20At(Buffer);
        } finally {
            SBUtils.__Global.ReleaseArrays(ref input, ref tmp);
        }
    }

    /// <summary>
    /// ChaCha20 has no key schedule to precompute. The key is read from FKeyMaterial on each block
    /// call; initializing starts the keystream again at Counter.
    /// </summary>
    protected override void ExpandKeyForEncryption()
    {
        FPosition = 0;
    }

    /// <summary>
    /// Same reset as for encryption, so a decryptor lines up with an encryptor that was started
    /// with the same Counter.
    /// </summary>
    protected override void ExpandKeyForDecryption()
    {
        FPosition = 0;
    }

    protected internal static bool StreamCipher()
    {
        return TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance.StreamCipher();
    }

    protected internal static bool IsAlgorithmSupported(int AlgID)
    {
        return TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgID);
    }

    protected internal static bool IsAlgorithmSupported(int AlgID, int MacAlgID)
    {
        return TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgID, MacAlgID);
    }

    protected internal static bool IsAlgorithmSupported(byte[] AlgOID)
    {
        return TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgOID);
    }

    protected internal static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
    {
        TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
    }

    protected internal static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
    {
        TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
    }

    /// <summary>
    /// AlgID is not inspected. All three constructors set the same fixed 32-byte key and 64-byte
    /// block sizes and start Counter at 0.
    /// </summary>
    public TElBuiltInChaCha20SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        FMode = Mode;
        FKeySize = 32;
        FBlockSize = 64;
        FCounter = 0;
    }

    public TElBuiltInChaCha20SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        FMode = Mode;
        FKeySize = 32;
        FBlockSize = 64;
        FCounter = 0;
    }

    public TElBuiltInChaCha20SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        FMode = Mode;
        FKeySize = 32;
        FBlockSize = 64;
        FCounter = 0;
    }

    /// <summary>
    /// Setting Counter changes where the keystream starts for every later message. Both ends must
    /// agree on this value.
    /// </summary>
    public uint Counter
    {
        get {
            return FCounter;
        }

        set {
            FCounter = value;
        }
    }

    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
    {
        return TElBuiltInChaCha20SymmetricCrypto.MetaClass.fInstance;
    }

}


/// <summary>
/// ChaCha20-Poly1305 authenticated encryption with a 32-byte key. Each block call is a complete
/// AEAD operation that uses FNonce, FAAD and FPoly1305Mode. Encryption writes the 16-byte tag into
/// FTag, and decryption checks the data against FTag.
/// </summary>
public class TElBuiltInAEADChaCha20Poly1305SymmetricCrypto : TElBuiltInSymmetricCrypto
{
    public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
    {
        internal static readonly MetaClass fInstance;
        public MetaClass()
        {
        }
        public static MetaClass Instance
        {
            get {
                return fInstance;
            }
        }
        
        public override Type ActualType
        {
            get {
                return typeof(TElBuiltInAEADChaCha20Poly1305SymmetricCrypto);
            }
        }
        static MetaClass()
        {
            fInstance = new MetaClass();
        }
        /// <summary>
        /// Reports this algorithm as a stream cipher.
        /// </summary>
        protected internal override bool StreamCipher()
        {
            bool Result = true;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(int AlgID)
        {
            bool Result = AlgID == 28708;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(int AlgID, int MacAlgID)
        {
            // True only for the exact pair 28708 and 29462, which is the pair the plain ChaCha20
            // class rejects.
            bool Result = AlgID == 28708 && MacAlgID == 29462;
            return Result;
        }

        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            bool Result = SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CHACHA20_MIVAZO);
            return Result;
        }

        protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 32;
            // Block length is 16 here, not the 64 that the plain ChaCha20 class reports.
            BlockLen = 16;
        }

        protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 32;
            BlockLen = 16;
        }

        public override Object  @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInAEADChaCha20Poly1305SymmetricCrypto(AlgID, Mode);
        }

        public override Object  @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInAEADChaCha20Poly1305SymmetricCrypto(AlgOID, Mode);
        }

        public override Object  @new(TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInAEADChaCha20Poly1305SymmetricCrypto(Mode);
        }
    }
    
    

    /// <summary>
    /// Associated data passed to every AEAD call. The constructors start it as an empty array, and
    /// it stays the same until AAD is set again.
    /// </summary>
    protected byte[] FAAD;
    /// <summary>
    /// Written by AEADEncrypt through ref after each encryption, and read by AEADDecrypt as the
    /// expected tag, so Tag must be set before decrypting.
    /// </summary>
    protected byte[] FTag = new byte[16];
    protected SBPoly1305.TSBPoly1305Mode FPoly1305Mode;
    protected byte[] GetAAD()
    {
        // Returns the stored array itself, not a copy.
        byte[] Result = FAAD;
        return Result;
    }

    protected void SetAAD(byte[] Value)
    {
        FAAD = SBUtils.__Global.CloneArray(Value);
    }


    /// <summary>
    /// The loop copies indexes 0 to 15 into a new array, so a caller who changes the result cannot
    /// change FTag.
    /// </summary>
    protected byte[] GetTag()
    {
        int I;
        byte[] result = new byte[16];
        int stop = 15;
        I = 0;
        if (I <= stop)
        {
            stop++;
            do {
                result[I] = FTag[I];
                I++;
            } while (I != stop);
        }
        return result;
    }

    /// <summary>
    /// Copies Value[0] to Value[15] into FTag: a null Value or one shorter than 16 bytes throws,
    /// and any bytes after the 16th are ignored.
    /// </summary>
    protected void SetTag(byte[] Value)
    {
        int I;
        int stop = 15;
        I = 0;
        if (I <= stop)
        {
            stop++;
            do {
                FTag[I] = Value[I];
                I++;
            } while (I != stop);
        }
    }

    protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
    {
        if ((Material.Value == null) || (Material.Value.Length != 32))
            throw new EElSymmetricCryptoError(88070, "Invalid key material");
        base.SetKeyMaterial(Material);
    }

    /// <summary>
    /// Each call authenticates only the data it is given and overwrites FTag, so the tag read
    /// afterwards covers the last call alone. The two offset branches match those of the ChaCha20
    /// class.
    /// </summary>
    protected override void EncryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
        byte[] input = null;
        byte[] tmp = null;
        try{
            if ((Index != 0) || (OutIndex != 0))
            {
                SBUtils.__Global.SetLength(ref input, Size);
                SBUtils.__Global.SetLength(ref tmp, Size);
                SBUtils.__Global.SBMove(Buffer, Index, input, 0, Size);
                tmp = SBChaCha20.__Global.AEADEncrypt(FKeyMaterial.Value, FNonce, input, FAAD, FPoly1305Mode, ref FTag);
                SBUtils.__Global.SBMove(tmp, 0, OutBuffer, OutIndex, Size);
            }
            else
                OutBuffer = SBChaCha20.__Global.AEADEncrypt(FKeyMaterial.Value, FNonce, Buffer, FAAD, FPoly1305Mode, ref FTag);
        } finally {
            SBUtils.__Global.ReleaseArrays(ref input, ref tmp);
        }
    }

    /// <summary>
    /// When AEADDecrypt reports failure, error 88074 is thrown; in the offset branch nothing has
    /// been copied into OutBuffer by then.
    /// </summary>
    protected override void DecryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
        byte[] input = null;
        byte[] tmp = null;
        try{
            if ((Index != 0) || (OutIndex != 0))
            {
                SBUtils.__Global.SetLength(ref input, Size);
                SBUtils.__Global.SetLength(ref tmp, Size);
                SBUtils.__Global.SBMove(Buffer, Index, input, 0, Size);
                if (SBChaCha20.__Global.AEADDecrypt(FKeyMaterial.Value, FNonce, input, FAAD, FTag, FPoly1305Mode, ref tmp))
                    SBUtils.__Global.SBMove(tmp, 0, OutBuffer, OutIndex, Size);
                else
                    throw new EElSymmetricCryptoError(88074, "Decryption failed");
            }
            else if (!SBChaCha20.__Global.AEADDecrypt(FKeyMaterial.Value, FNonce, Buffer, FAAD, FTag, FPoly1305Mode, ref OutBuffer))
                    throw new EElSymmetricCryptoError(88074, "Decryption failed");
        } finally {
            SBUtils.__Global.ReleaseArrays(ref input, ref tmp);
        }
    }

    /// <summary>
    /// No state is reset here: FAAD, FTag and FPoly1305Mode carry over between operations until
    /// they are replaced.
    /// </summary>
    protected override void ExpandKeyForEncryption()
    {
    }

    protected override void ExpandKeyForDecryption()
    {
    }

    protected internal static bool StreamCipher()
    {
        return TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance.StreamCipher();
    }

    protected internal static bool IsAlgorithmSupported(int AlgID)
    {
        return TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgID);
    }

    protected internal static bool IsAlgorithmSupported(int AlgID, int MacAlgID)
    {
        return TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgID, MacAlgID);
    }

    protected internal static bool IsAlgorithmSupported(byte[] AlgOID)
    {
        return TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance.IsAlgorithmSupported(AlgOID);
    }

    protected internal static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
    {
        TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
    }

    protected internal static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
    {
        TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
    }

    public TElBuiltInAEADChaCha20Poly1305SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        // All three constructors set the same sizes, an empty AAD and pmDefault, whatever ID or
        // OID is passed.
        FMode = Mode;
        FKeySize = 32;
        FBlockSize = 16;
        FAAD = SBUtils.__Global.EmptyArray();
        FPoly1305Mode = SBPoly1305.TSBPoly1305Mode.pmDefault;
    }

    public TElBuiltInAEADChaCha20Poly1305SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        FMode = Mode;
        FKeySize = 32;
        FBlockSize = 16;
        FAAD = SBUtils.__Global.EmptyArray();
        FPoly1305Mode = SBPoly1305.TSBPoly1305Mode.pmDefault;
    }

    public TElBuiltInAEADChaCha20Poly1305SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        FMode = Mode;
        FKeySize = 32;
        FBlockSize = 16;
        FAAD = SBUtils.__Global.EmptyArray();
        FPoly1305Mode = SBPoly1305.TSBPoly1305Mode.pmDefault;
    }

    /// <summary>
    /// Releases the AAD array before the base class cleans up.
    /// </summary>
    public override void Destroy()
    {
        SBUtils.__Global.ReleaseArray(ref FAAD);
        base.Destroy();
    }

    public byte[] AAD
    {
        get {
            byte[] Result = GetAAD();
            return Result;
        }

        set {
            SetAAD(value);
        }
    }

    /// <summary>
    /// The getter returns a fresh 16-byte copy; the setter needs at least 16 bytes.
    /// </summary>
    public byte[] Tag
    {
        get {
            byte[] Result = GetTag();
            return Result;
        }

        set {
            SetTag(value);
        }
    }

    /// <summary>
    /// Passed unchanged to every AEADEncrypt and AEADDecrypt call.
    /// </summary>
    public SBPoly1305.TSBPoly1305Mode Poly1305Mode
    {
        get {
            return FPoly1305Mode;
        }

        set {
            FPoly1305Mode = value;
        }
    }

    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
    {
        return TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.fInstance;
    }

}
}
