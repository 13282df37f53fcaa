/*
 * Holds the raw bytes of a MAC key, plus an optional nonce, for the built-in crypto provider. The
 * key bytes count as public material: ImportPublic, ExportPublic, ClonePublic and ClearPublic act
 * on FValue, while the secret-side methods do nothing or report zero bytes. Generate fills FValue
 * with random bytes, and the IV and Value setters store arrays through CloneArray. The nested
 * MetaClass is a singleton factory through which instances are created for a given provider.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInHash
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class TElBuiltInMACKey : TElBuiltInCryptoKey
  {
    /// <summary>
    /// Key bytes. Reset and ClearPublic truncate them to length zero; Destroy releases them.
    /// </summary>
    protected byte[] FValue;

    /// <summary>
    /// Nonce exposed through the IV accessors. Clone and Equals include it, but Reset leaves it as
    /// it is.
    /// </summary>
    protected byte[] FNonce;

    /// <summary>
    /// Reporting the key as public is what routes its bytes through the public import and export
    /// paths.
    /// </summary>
    protected override bool GetIsPublic()
    {
      return true;
    }

    protected override bool GetIsSecret()
    {
      return false;
    }

    protected override bool GetIsExportable()
    {
      return true;
    }

    protected override bool GetIsPersistent()
    {
      return false;
    }

    protected override bool GetIsValid()
    {
      return true;
    }

    /// <summary>
    /// Zero for every instance, so the Algorithm check in Equals passes for any two keys of this
    /// class.
    /// </summary>
    protected override int GetAlgorithm()
    {
      return 0;
    }

    protected override TElCustomCryptoKeyStorage GetKeyStorage()
    {
      return null;
    }

    protected override int GetMode()
    {
      return 0;
    }

    /// <summary>
    /// The mode is fixed at zero, so values passed in here are ignored.
    /// </summary>
    protected override void SetMode(int Value)
    {
    }

    protected override byte[] GetIV()
    {
      return FNonce;
    }

    protected override void SetIV(byte[] Value)
    {
      FNonce = SBUtils.__Global.CloneArray(Value);
    }

    protected override byte[] GetValue()
    {
      return FValue;
    }

    protected override void SetValue(byte[] Value)
    {
      FValue = SBUtils.__Global.CloneArray(Value);
    }

    public override void Destroy()
    {
      SBUtils.__Global.ReleaseArray(ref FValue);
      SBUtils.__Global.ReleaseArray(ref FNonce);
      base.Destroy();
    }

    public override void Reset()
    {
      SBUtils.__Global.SetLength(ref FValue, 0);
    }

    /// <summary>
    /// Byte count is Bits rounded up to whole bytes. For 128 bits, (127 &gt;&gt; 3) + 1 = 16; for
    /// 129 bits, (128 &gt;&gt; 3) + 1 = 17; for 0 bits, (-1 &gt;&gt; 3) + 1 = 0. Params and the
    /// progress callback are not used.
    /// </summary>
    public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      SBUtils.__Global.SetLength(ref FValue, ((Bits - 1) >> 3) + 1);
      SBRandom.__Global.SBRndGenerate(FValue, 0, FValue != null ? ((Array)FValue).Length : 0);
    }

    /// <summary>
    /// Copies Size bytes from Buffer, starting at StartIndex, into a resized FValue. The nonce is
    /// not touched.
    /// </summary>
    public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
    {
      SBUtils.__Global.SetLength(ref FValue, Size);
      SBUtils.__Global.SBMove(Buffer, StartIndex, FValue, 0, Size);
    }

    public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
    {
    }

    /// <summary>
    /// A Size of zero or a null Buffer is a size query: only Size is set, to the key length. For a
    /// 16-byte key, Size 32 copies 16 bytes and sets Size to 16, while Size 8 throws error 88080.
    /// </summary>
    public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
    {
      if (Size == 0 || Buffer == null)
        Size = FValue != null ? ((Array)FValue).Length : 0;
      else if (Size >= (FValue != null ? ((Array)FValue).Length : 0))
      {
        Size = FValue != null ? ((Array)FValue).Length : 0;
        SBUtils.__Global.SBMove(FValue, 0, Buffer, StartIndex, Size);
      }
      else
        throw new EElBuiltInCryptoProviderError(88080, "Buffer too small");
    }

    /// <summary>
    /// Size is set to zero and Buffer is left untouched.
    /// </summary>
    public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
    {
      Size = 0;
    }

    /// <summary>
    /// Only a TElBuiltInCryptoProvider owner is accepted (error 88084 otherwise). The new key gets
    /// copies of both the key bytes and the nonce.
    /// </summary>
    public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
    {
      TElCustomCryptoKey result;
      if (!(FCryptoProvider is TElBuiltInCryptoProvider))
        throw new EElBuiltInCryptoProviderError(88084, "Unsupported crypto provider");
      result = new TElBuiltInMACKey(FCryptoProvider);
      ((result) as TElBuiltInMACKey).Value = SBUtils.__Global.CloneArray(FValue);
      ((result) as TElBuiltInMACKey).FNonce = SBUtils.__Global.CloneArray(FNonce);
      return result;
    }

    public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
    {
      return Clone(Params);
    }

    public override void ClearPublic()
    {
      Reset();
    }

    public override void ClearSecret()
    {
    }

    public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
    {
      return Default;
    }

    public override void SetKeyProp(byte[] PropID, byte[] Value)
    {
    }

    public override void ChangeAlgorithm(int Algorithm)
    {
    }

    /// <summary>
    /// Returns false early on an algorithm mismatch. Otherwise it requires equal lengths and equal
    /// bytes for the value and then for the nonce. Each length check comes before its CompareMem,
    /// so the compare reads only as many bytes as both arrays hold. PublicOnly is not consulted.
    /// </summary>
    public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
    {
      bool result;
      byte[] T;
      T = null;
      try
      {
        result = false;
        if (Algorithm != Source.Algorithm)
          return result;
        SBUtils.__Global.SetLength(ref T, 0);
        result = true;
        T = ((Source) as TElBuiltInMACKey).Value;
        result = result && ((FValue != null ? ((Array)FValue).Length : 0) == (T != null ? ((Array)T).Length : 0));
        result = result && SBUtils.__Global.CompareMem(FValue, 0, T, 0, FValue != null ? ((Array)FValue).Length : 0);
        T = ((Source) as TElBuiltInMACKey).FNonce;
        result = result && ((FNonce != null ? ((Array)FNonce).Length : 0) == (T != null ? ((Array)T).Length : 0));
        result = result && SBUtils.__Global.CompareMem(FNonce, 0, T, 0, FNonce != null ? ((Array)FNonce).Length : 0);
      }
      finally
      {
        SBUtils.__Global.ReleaseArray(ref T);
      }
      return result;
    }

    public override TElCustomCryptoKey.MetaClass GetMetaClass()
    {
      return MetaClass.fInstance;
    }

    public TElBuiltInMACKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
    {
    }

    /// <summary>
    /// The class-level factory, handed out through Instance, for building keys by provider.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass : TElBuiltInCryptoKey.MetaClass
    {
      internal static readonly MetaClass fInstance = new MetaClass();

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
          return typeof(TElBuiltInMACKey);
        }
      }

      public override object @new(TElCustomCryptoProvider CryptoProvider)
      {
        return new TElBuiltInMACKey(CryptoProvider);
      }
    }
  }
}
