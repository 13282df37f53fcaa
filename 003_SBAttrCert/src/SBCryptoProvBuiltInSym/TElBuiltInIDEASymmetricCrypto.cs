namespace SBCryptoProvBuiltInSym {
using System;
using SBSymmetricCrypto;


/// <summary>
/// IDEA (SBIDEA) in the built-in engine: 64-bit block, 128-bit key. No file gives IDEA an
/// algorithm number, so the class is picked by its object identifier (IDEA-CBC of RFC 3058,
/// 1.3.6.1.4.1.188.7.1.1.2) or made directly.
/// </summary>
public class TElBuiltInIDEASymmetricCrypto : TElBuiltInSymmetricCrypto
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
                return typeof(TElBuiltInIDEASymmetricCrypto);
            }
        }
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        /// <summary>
        /// The class is matched only by its object identifier.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            bool Result = SBUtils.__Global.CompareContent(AlgOID, IDEAOID);
            return Result;
        }

        public override Object  @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInIDEASymmetricCrypto(AlgOID, Mode);
        }

        public override Object  @new(TSBBuiltInSymmetricCryptoMode Mode)
        {
            return new TElBuiltInIDEASymmetricCrypto(Mode);
        }
    }

    protected static readonly byte[] IDEAOID = new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x81, 0x3C, 0x07, 0x01, 0x01, 0x02 };

    protected ushort[] FKey;

    protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
    {
        // The IV must be empty or exactly one 8-byte block, and the key exactly 16 bytes.
        if ((Material.IV != null) && (Material.IV.Length != 0) && (Material.IV.Length != 8))
            throw new EElSymmetricCryptoError(88070, "Invalid key material");
        if ((Material.Value == null ? 0 : Material.Value.Length) != 16)
            throw new EElSymmetricCryptoError(88070, "Invalid key material");
        base.SetKeyMaterial(Material);
    }

    protected override void ExpandKeyForEncryption()
    {
        FKey = SBIDEA.__Global.ExpandKeyForEncryption(FKeyMaterial.Value);
    }

    protected override void ExpandKeyForDecryption()
    {
        // The decryption schedule is derived from the encryption schedule, so both come from the
        // same key bytes.
        FKey = SBIDEA.__Global.ExpandKeyForDecryption(SBIDEA.__Global.ExpandKeyForEncryption(FKeyMaterial.Value));
    }

    // The engine reads a block as two little-endian halves; IDEA takes its words big-endian.
    private static uint Swap(uint V)
    {
        // This reverses the four bytes, so 0x11223344 becomes 0x44332211.
        return (V >> 24) | ((V >> 8) & 0xFF00) | ((V << 8) & 0xFF0000) | (V << 24);
    }

    protected override void EncryptBlock8(ref uint B0, ref uint B1)
    {
        uint X0 = Swap(B0), X1 = Swap(B1);
        SBIDEA.__Global.Process(ref X0, ref X1, FKey);
        B0 = Swap(X0);
        B1 = Swap(X1);
    }

    protected override void DecryptBlock8(ref uint B0, ref uint B1)
    {
        // IDEA decrypts with the same round function under the inverted schedule, so FKey must
        // come from ExpandKeyForDecryption.
        EncryptBlock8(ref B0, ref B1);
    }

    public TElBuiltInIDEASymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : base(Mode)
    {
        // Any other identifier is refused with error 88081.
        if (SBUtils.__Global.CompareContent(AlgOID, IDEAOID))
        {
            FOID = AlgOID;
            FBlockSize = 8;
            FKeySize = 16;
        }
        else
            throw new EElSymmetricCryptoError(88081, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID));
    }

    /// <summary>
    /// With no identifier given, IDEAOID is used.
    /// </summary>
    public TElBuiltInIDEASymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        : this(IDEAOID, Mode) {
    }

    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
    {
        return MetaClass.fInstance;
    }

}
}
