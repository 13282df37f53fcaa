/*
 * Builds PKCS#7 enveloped-data or encrypted-data messages by running input from a stream through a
 * symmetric cipher under a content key. The recipient overload of Encrypt first calls
 * CalculateEstimatedSize, which may pick the algorithm. It then sizes and fills a fresh key and
 * IV, wraps that key for each certificate in CertStorage, writes the algorithm parameters and
 * saves the message, pulling the content through a TElChunkedEncryptingStream. The key overload
 * takes the same path without recipients and uses the caller's key. Failures become integer result
 * codes unless DefaultExceptionHandler asks for a rethrow. One random generator, seeded in the
 * constructor, is shared by all calls on an instance.
 */
namespace SBMessages
{
    using System.Runtime.InteropServices;
    using SBTypes;
    using SBPKCS7;
    using SBCryptoProv;
    using SBPKCS7Utils;
    using SBRandom;
    using SBUtils;
    using SBCustomCertStorage;
    using SBSymmetricCrypto;
    using SBASN1;
    using SBASN1Tree;
    using SBConstants;
    using SBCRLStorage;
    using SBPublicKeyCrypto;
    using System;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [PopulateAsyncMethods(true)]
    public partial class TElMessageEncryptor : TElMessageProcessor
    {
        /// <summary>
        /// Algorithm identifiers compared with FAlgorithm. RC4 selects the default cipher mode
        /// instead of CBC, RC2 and GOST get their own parameter encodings, and DES and 3DES get the
        /// parity adjustment in GenerateContentKey.
        /// </summary>
        private const int AlgorithmRC4 = 28673;

        private const int AlgorithmDES = 28674;

        private const int Algorithm3DES = 28675;

        private const int AlgorithmRC2 = 28676;

        private const int AlgorithmGOST28147 = 28707;

        /// <summary>
        /// Result codes returned by the Encrypt overloads. ResultSuccess is zero, and each other
        /// value marks the stage that failed.
        /// </summary>
        private const int ResultSuccess = 0;

        private const int ResultNoRecipients = 8199;

        private const int ResultInvalidKey = 8200;

        private const int ResultEncryptionFailed = 8201;

        private const int ResultInvalidKeyLength = 8202;

        private const int ResultStreamError = 8213;

        /// <summary>
        /// Recipient certificates. Encrypt(stream) adds one recipient per entry and returns
        /// ResultNoRecipients when this is null or empty.
        /// </summary>
        private TElCustomCertStorage FCertStorage;

        /// <summary>
        /// Current content algorithm. CalculateEstimatedSize overwrites it only when bit 0 of
        /// FEncryptionOptions is clear.
        /// </summary>
        private int FAlgorithm;

        private int FBitsInKey;

        /// <summary>
        /// Owned generator, seeded once in the constructor and freed in Destroy. It supplies every
        /// content key and IV this instance produces.
        /// </summary>
        private TElRandom FRandom;

        private bool FUseUndefSize;

        private bool FUseImplicitContentEncoding;

        /// <summary>
        /// Bit 0 set (the constructor default 0x0001) keeps the caller's Algorithm. With bit 0
        /// clear, CalculateEstimatedSize replaces it with ChooseEncryptionAlgorithm's choice.
        /// </summary>
        private short FEncryptionOptions;

        /// <summary>
        /// Optional and may be null. When present, its certificates are copied into the message and
        /// raise the enveloped-data version to 2.
        /// </summary>
        private TElCustomCertStorage FOriginatorCertificates;

        private TElCustomCRLStorage FOriginatorCRLs;

        /// <summary>
        /// Owned by this instance and never null after construction. Its contents are copied into
        /// each enveloped message, and a non-empty set also forces version 2.
        /// </summary>
        private SBPKCS7Utils.TElPKCS7Attributes FUnprotectedAttributes;

        /// <summary>
        /// Fills both buffers with random bytes up to their current lengths, so the caller must
        /// size them beforehand; a null buffer gets zero bytes. For DES and 3DES, each key byte is
        /// then forced to odd parity.
        /// </summary>
        protected void GenerateContentKey(ref byte[] KeyBuffer, ref byte[] IVBuffer)
        {
            this.FRandom.Generate(ref KeyBuffer, KeyBuffer != null ? KeyBuffer.Length : 0);
            this.FRandom.Generate(ref IVBuffer, IVBuffer != null ? IVBuffer.Length : 0);
            // The non-short-circuit `|` evaluates both comparisons, which is harmless here because
            // neither has side effects.
            if (this.FAlgorithm == AlgorithmDES | this.FAlgorithm == Algorithm3DES)
            {
                int I;
                // Counts the set bits of each byte and flips bit 0 when the count is even.
                // Example: 0x00 has none and becomes 0x01, and 0x03 has two and becomes 0x02; both
                // end with one set bit.
                for (I = 0; I <= ((KeyBuffer != null ? KeyBuffer.Length : 0) - 1); I++)
                {
                    bool odd = false;
                    int J;
                    for (J = 0; J <= 7; J++)
                    {
                        if ((KeyBuffer[I] & (1 << J)) > 0)
                        {
                            odd = !odd;
                        }
                    }

                    if (!odd)
                    {
                        KeyBuffer[I] = (byte)(KeyBuffer[I] ^ 0x01);
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts a whole buffer in one call under the given key and IV, with PKCS#5 padding.
        /// Returns false when the factory yields no cipher or when DefaultExceptionHandler swallows
        /// an exception. OutSize is handed to the cipher's Encrypt.
        /// </summary>
        protected bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
        {
            bool result;
            result = true;
            try
            {
                TElSymmetricCryptoFactory algorithmFactory = new TElSymmetricCryptoFactory();
                TElSymmetricCrypto encryptor;
                try
                {
                    algorithmFactory.CryptoProviderManager = FCryptoProviderManager;
                    // RC4 is created in default mode and every other algorithm in CBC, so a new
                    // stream cipher needs the same exception here.
                    if(FAlgorithm != AlgorithmRC4)
                        encryptor = algorithmFactory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmCBC);
                    else
                        encryptor = algorithmFactory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);
                }
                finally
                {
                    // The factory is freed as soon as the instance exists. The encryptor it
                    // returned is used and freed separately below.
                    object _algorithmFactory = algorithmFactory;
                    SBUtils.__Global.FreeAndNil(ref _algorithmFactory);
                    algorithmFactory = (TElSymmetricCryptoFactory)_algorithmFactory;
                }

                if (encryptor != null)
                {
                    try
                    {
                        // The key material is built without a crypto provider and freed right
                        // after the Encrypt call, so it never outlives this method.
                        TElSymmetricKeyMaterial keyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
                        try
                        {
                            keyMaterial.Key = Key;
                            keyMaterial.IV = IV;

                            encryptor.KeyMaterial = keyMaterial;
                            encryptor.Padding = TSBSymmetricCipherPadding.cpPKCS5;
                            // Progress from the cipher is routed through HandleProgress, so long
                            // encryptions can report to this processor's listeners.
                            encryptor.OnProgress += new TSBProgressEvent(this.HandleProgress);
                            encryptor.Encrypt(InBuffer, 0, InBuffer != null ? InBuffer.Length : 0, ref OutBuffer, 0, ref OutSize);
                        }
                        finally
                        {
                            object _keyMaterial = keyMaterial;
                            SBUtils.__Global.FreeAndNil(ref _keyMaterial);
                            keyMaterial = (TElSymmetricKeyMaterial)_keyMaterial;
                        }
                    }
                    finally
                    {
                        object _encryptor = encryptor;
                        SBUtils.__Global.FreeAndNil(ref _encryptor);
                        encryptor = (TElSymmetricCrypto)_encryptor;
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when there are no originator certificates, no originator CRLs (each either
        /// null or empty) and no unprotected attributes; otherwise it returns 2. Example: one
        /// unprotected attribute alone gives 2.
        /// </summary>
        protected int GetAppropriateEnvDataVersion()
        {
            int result;
            if (((this.FOriginatorCertificates != null ? this.FOriginatorCertificates.Count == 0 : true) && (this.FOriginatorCRLs != null ? this.FOriginatorCRLs.Count == 0 : true)) && this.FUnprotectedAttributes.Count == 0)
            {
                result = 0;
            }
            else
            {
                result = 2;
            }

            return result;
        }

        /// <summary>
        /// Ignores Algs and always returns 3DES with Bits set to 192, whatever the recipients' keys
        /// are.
        /// </summary>
        protected int ChooseEncryptionAlgorithm(SBTypes.TSBUInt32Pair[][] Algs, ref int Bits)
        {
            int result;
            result = Algorithm3DES;
            Bits = 192;
            return result;
        }

        /// <summary>
        /// Adds up a byte estimate of the message around InSize and, as a side effect, may choose
        /// the algorithm and key size. Encrypt(stream) calls it with 0 and ignores the total, so
        /// only that side effect matters there.
        /// </summary>
        protected int CalculateEstimatedSize(int InSize)
        {
            TElMessageEncryptor Self = this;
            int I;
            int J;
            TSBUInt32Pair[][] Algs;
            int Bits;
            int Alg;
            byte[] DN = null;
            Bits = 0;
            J = 0;
            Algs = new TSBUInt32Pair[0][];
            int local1 = this.FCertStorage.Count - 1;
            // RSA recipients add the modulus size in bytes, plus the OID, value and serial-number
            // lengths for each issuer RDN entry, plus 20 per entry. GOST 2001 recipients add a
            // flat 320, and other key types add nothing.
            for (I = 0; I <= local1; I++)
            {
                if (this.FCertStorage[I].KeyMaterial is TElRSAKeyMaterial)
                {
                    // Example: a 2048-bit RSA key adds 256 bytes before the issuer terms.
                    J = J + ((TElRSAKeyMaterial)this.FCertStorage[I].KeyMaterial).Bits / 8;
                    int local2 = this.FCertStorage[I].IssuerRDN.Count - 1;
                    for (int K = 0; K <= local2; K++)
                    {
                        byte[] OID = this.FCertStorage[I].IssuerRDN.get_OIDs(K);
                        byte[] Value = this.FCertStorage[I].IssuerRDN[K];
                        byte[] Serial = this.FCertStorage[I].SerialNumber;
                        J = J + (OID != null ? OID.Length : 0) + (Value != null ? Value.Length : 0) + (Serial != null ? Serial.Length : 0);
                    }

                    J += this.FCertStorage[I].IssuerRDN.Count * 20;
                }
                else if (this.FCertStorage[I].KeyMaterial is TElGOST2001KeyMaterial)
                {
                    J += 320;
                }
            }

            // Bit 0 of EncryptionOptions gates this. The constructor sets it, so by default the
            // caller's Algorithm and BitsInKey stay unchanged. Algs is always empty here.
            if ((1 & Self.EncryptionOptions) == 0)
            {
                Alg = this.ChooseEncryptionAlgorithm(Algs, ref Bits);
                this.FBitsInKey = Bits;
                this.FAlgorithm = Alg;
            }

            if (this.FOriginatorCertificates != null)
            {
                local1 = this.FOriginatorCertificates.Count - 1;
                for (I = 0; I <= local1; I++)
                {
                    // Each originator certificate counts as its encoded size plus 32 bytes of
                    // overhead.
                    J += this.FOriginatorCertificates[I].CertificateSize + 32;
                }
            }

            if (this.FOriginatorCRLs != null)
            {
                local1 = this.FOriginatorCRLs.Count - 1;
                for (I = 0; I <= local1; I++)
                {
                    int CRLSize = 0;
                    // DN is reused as a scratch buffer, and only CRLSize, plus 32, enters the
                    // total.
                    this.FOriginatorCRLs[I].SaveToBuffer(ref DN, ref CRLSize);
                    J = J + CRLSize + 32;
                }
            }

            // Each attribute adds its type length plus 16, and each of its values adds its own
            // length plus 16.
            local1 = this.FUnprotectedAttributes.Count - 1;
            for (I = 0; I <= local1; I++)
            {
                byte[] AttrType = this.FUnprotectedAttributes[I];
                J += AttrType != null ? AttrType.Length : 0;
                int local3 = this.FUnprotectedAttributes.get_Values(I).Count - 1;
                for (int K = 0; K <= local3; K++)
                {
                    byte[] AttrValue = this.FUnprotectedAttributes.get_Values(I)[K];
                    J = J + (AttrValue != null ? AttrValue.Length : 0) + 16;
                }

                J += 16;
            }

            // A fixed 512 bytes covers the outer structure. Example: no recipients, originators or
            // attributes with InSize 100 gives 612.
            return J + InSize + 512;
        }

        /// <summary>
        /// Writes the ContentEncryptionAlgorithmParams that match FAlgorithm, so a decryptor can
        /// rebuild the cipher. RC2 gets FillRC2Params from the key length and IV, RC4 a fixed
        /// two-byte value, GOST an encoded structure, and all others the bare IV.
        /// </summary>
        protected void SetupAlgorithmParams(SBPKCS7.TElPKCS7EnvelopedData EnvData, byte[] Key, byte[] IV)
        {
            byte[] Bts = null;
            if (this.FAlgorithm == AlgorithmRC2)
            {
                EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = this.FillRC2Params(Key != null ? Key.Length : 0, IV);
            }
            else if (this.FAlgorithm == AlgorithmRC4)
            {
                EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x05\x00");
            }
            else if (this.FAlgorithm == AlgorithmGOST28147)
            {
                // Builds a SEQUENCE (0x30) holding an OCTET STRING (0x04) with the IV, then an
                // OBJECT IDENTIFIER (0x06) with the GOST parameter set.
                TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    Tag.TagId = 0x30;
                    TElASN1SimpleTag ASN1Tag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                    ASN1Tag.TagId = 0x04;
                    ASN1Tag.Content = IV;
                    ASN1Tag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                    ASN1Tag.TagId = 0x06;
                    ASN1Tag.Content = this.FGOSTParamSet;
                    int Sz = 0;
                    // The first save into the null buffer only yields the size in Sz. The buffer
                    // is then sized and saved again for real, and trimmed to the bytes written.
                    Tag.SaveToBuffer(ref Bts, 0, ref Sz);
                    SBUtils.__Global.SetLength(ref Bts, Sz);
                    Tag.SaveToBuffer(ref Bts, 0, ref Sz);
                    SBUtils.__Global.SetLength(ref Bts, Sz);
                    EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = Bts;
                }
                finally
                {
                    object _Tag = Tag;
                    SBUtils.__Global.FreeAndNil(ref _Tag);
                    Tag = (TElASN1ConstrainedTag)_Tag;
                }
            }
            else
            {
                // Builds an OCTET STRING header by hand with a single length byte; the `(byte)`
                // cast keeps only the low 8 bits of the IV length. Example: an 8-byte IV becomes
                // 04 08 followed by the 8 bytes.
                EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = SBUtils.__Global.SBConcatArrays((byte)0x04, (byte)(IV != null ? IV.Length : 0), IV);
            }
        }

        /// <summary>
        /// Wraps Source in a stream that encrypts as it is read; callers free the result. GOST with
        /// a non-empty parameter set uses the parameter-set constructor, and every other case
        /// passes SourceCount, narrowed to int.
        /// </summary>
        protected System.IO.Stream CreateEncryptingStream(System.IO.Stream Source, long SourceCount, byte[] Key, byte[] IV)
        {
            System.IO.Stream result;
            if (this.FAlgorithm == AlgorithmGOST28147 && this.FGOSTParamSet != null && this.FGOSTParamSet.Length > 0)
                result = new TElChunkedEncryptingStream(Source, FAlgorithm, Key, IV, this.FGOSTParamSet, 0, FCryptoProviderManager);
            else
                result = new TElChunkedEncryptingStream(Source, FAlgorithm, Key, IV, (int)SourceCount, FCryptoProviderManager);
            ((TElChunkedEncryptingStream)result).OnProgress += new TSBProgressEvent(this.OnEncStreamProgress);
            return result;
        }

        /// <summary>
        /// Forwards stream progress to FOnProgress with this encryptor as sender. Cancel is reset
        /// to false first, so encryption continues when no handler is attached.
        /// </summary>
        protected void OnEncStreamProgress(Object Sender, long Total, long Current, ref bool Cancel)
        {
            Cancel = false;
            if (this.FOnProgress != null)
            {
                this.FOnProgress((Object)(this), Total, Current, ref Cancel);
            }
        }

        /// <summary>
        /// Stores the reference only. The storage stays caller-owned, and Destroy just drops it.
        /// </summary>
        protected void SetCertStorage(TElCustomCertStorage Value)
        {
            this.FCertStorage = Value;
        }

        protected void SetOriginatorCertificates(TElCustomCertStorage Value)
        {
            this.FOriginatorCertificates = Value;
        }

        protected void SetOriginatorCRLs(TElCustomCRLStorage Value)
        {
            this.FOriginatorCRLs = Value;
        }

        /// <summary>
        /// Seeds FRandom with 44 bytes: 4 from the tick count, 8 from the current time as an OLE
        /// date double, and 32 from the system cryptographic RNG (4 + 8 + 32 = 44). It then sets
        /// the defaults: 3DES, undefined-size encoding, no OAEP and option bit 0 set.
        /// </summary>
        public TElMessageEncryptor(System.ComponentModel.Component AOwner) : base()
        {
            byte[] Seed = null;
            TElMessageEncryptor Self = this;
            this.FRandom = new TElRandom();
            SBUtils.__Global.SetLength(ref Seed, 44);
            uint vTickCount = SBUtils.__Global.GetTickCount();
            double Time = DateTime.Now.ToOADate();
            SBUtils.__Global.SBMove(BitConverter.GetBytes(vTickCount), 0, Seed, 0, 4);
            SBUtils.__Global.SBMove(BitConverter.GetBytes(Time), 0, Seed, 4, 8);
            using (System.Security.Cryptography.RNGCryptoServiceProvider Rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] Entropy = new byte[32];
                Rng.GetBytes(Entropy);
                SBUtils.__Global.SBMove(Entropy, 0, Seed, 12, 32);
            }
            this.FRandom.Randomize(Seed);
            // Only Algorithm is set here; BitsInKey keeps its default until CalculateEstimatedSize
            // or a caller sets it.
            Self.Algorithm = Algorithm3DES;
            this.FUseUndefSize = true;
            this.FUseOAEP = false;
            this.FUseImplicitContentEncoding = false;
            base.FDisposed = false;
            this.FErrorInfo = "";
            // Bit 0 set stops CalculateEstimatedSize from replacing the algorithm chosen above.
            this.FEncryptionOptions = 0x0001;
            this.FOriginatorCertificates = null;
            this.FOriginatorCRLs = null;
            this.FUnprotectedAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
        }

        public TElMessageEncryptor() : this(null)
        {
        }

        /// <summary>
        /// Buffer adapter. It copies the input slice, encrypts into a scratch array of OutSize
        /// bytes with the in-memory overload, and copies OutSize bytes to OutBuffer at
        /// OutStartIndex only on success. On failure OutBuffer is untouched, and both temporary
        /// arrays are always released.
        /// </summary>
        public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            TElMessageEncryptor Self = this;
            byte[] Buffer = SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InSize);
            byte[] OutBufferLocal = null;
            int Result;
            try
            {
                SBUtils.__Global.SetLength(ref OutBufferLocal, OutSize);
                Result = Self.Encrypt(Buffer, ref OutBufferLocal, ref OutSize);
                if (Result == ResultSuccess)
                {
                    SBUtils.__Global.SBMove(OutBufferLocal, 0, OutBuffer, OutStartIndex, OutSize);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArrays(ref Buffer, ref OutBufferLocal);
            }

            return Result;
        }

        /// <summary>
        /// Same adapter as above, for the overload that takes a caller-supplied Key instead of
        /// recipients.
        /// </summary>
        public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte[] Key)
        {
            TElMessageEncryptor Self = this;
            byte[] Buffer = SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InSize);
            byte[] OutBufferLocal = null;
            int Result;
            try
            {
                SBUtils.__Global.SetLength(ref OutBufferLocal, OutSize);
                Result = Self.Encrypt(Buffer, ref OutBufferLocal, ref OutSize, Key);
                if (Result == ResultSuccess)
                {
                    SBUtils.__Global.SBMove(OutBufferLocal, 0, OutBuffer, OutStartIndex, OutSize);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArrays(ref Buffer, ref OutBufferLocal);
            }

            return Result;
        }

        /// <summary>
        /// Encrypts data read from <b>InStream</b> for the recipients in <see cref="CertStorage">CertStorage</see>.</summary>
        /// <returns><b>Returns</b> zero on success, or an error code.</returns>
        /// <remarks>
        /// This method reads the data from the <b>InStream</b> stream, encrypts it,
        /// and writes the resulting blob to the <b>OutStream</b> stream.
        /// Specify the number of bytes to encrypt in the <b>InCount</b> argument which can
        /// be useful when encrypting only a particular section of the stream.
        /// </remarks>
        public int Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream, long InCount = 0)
        {
            // Creates an enveloped-data message: one fresh content key, wrapped separately for
            // each usable certificate in CertStorage, then the content from InStream encrypted
            // under it into OutStream.
            TElMessageEncryptor Self = this;
            TElPKCS7Message PKCS7Message;
            TElPKCS7EnvelopedData EnvDataMessage;
            TElPKCS7Recipient Recipient;
            int I;
            int Index;
            byte[] Key = default(byte[]);
            byte[] IV = default(byte[]);
            SBUtils.__Global.CheckLicenseKey();
            if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
            {
                __Global.TickCounter();
            }

            // Clears FErrorInfo so it reflects only this call.
            this.FErrorInfo = "";
            if (this.FCertStorage == null || this.FCertStorage.Count <= 0)
            {
                return ResultNoRecipients;
            }

            try
            {
                // Called for its side effect of choosing the algorithm when option bit 0 is clear.
                // It must run before the key is sized, because the key length depends on
                // FAlgorithm.
                Self.CalculateEstimatedSize(0);
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                return ResultEncryptionFailed;
            }

            PKCS7Message = new SBPKCS7.TElPKCS7Message();
            PKCS7Message.UseUndefSize = this.FUseUndefSize;
            PKCS7Message.ContentType = SBPKCS7.TSBPKCS7ContentType.ctEnvelopedData;
            EnvDataMessage = PKCS7Message.EnvelopedData;
            // Decided before any content is added, from the originator and attribute settings
            // only.
            EnvDataMessage.Version = Self.GetAppropriateEnvDataVersion();
            // Key and IV start null, and their lengths after this call set how many random bytes
            // GenerateContentKey writes.
            if (!Self.AdjustKeyAndIVLengths(ref Key, ref IV))
            {
                object _PKCS7Message = PKCS7Message;
                SBUtils.__Global.FreeAndNil(ref _PKCS7Message);
                PKCS7Message = (SBPKCS7.TElPKCS7Message)_PKCS7Message;
                return ResultInvalidKey;
            }

            Self.GenerateContentKey(ref Key, ref IV);
            int local1 = this.FCertStorage.Count - 1;
            // All recipients share the same content key. A certificate that FillRecipient rejects
            // is removed again, so the remaining indexes stay consistent.
            for (I = 0; I <= local1; I++)
            {
                Index = EnvDataMessage.AddRecipient();
                Recipient = EnvDataMessage[Index];
                if (!Self.FillRecipient(Recipient, this.FCertStorage[I], Key))
                {
                    EnvDataMessage.RemoveRecipient(Index);
                }
            }

            // Every certificate failed, so there is nothing to address the message to and it is
            // discarded.
            if (EnvDataMessage.RecipientCount == 0)
            {
                object _PKCS7Message = PKCS7Message;
                SBUtils.__Global.FreeAndNil(ref _PKCS7Message);
                PKCS7Message = (SBPKCS7.TElPKCS7Message)_PKCS7Message;
                return ResultNoRecipients;
            }

            // The numeric algorithm, its OID and its parameters must all describe the same cipher
            // as the stream created below, or decryption will fail.
            EnvDataMessage.ContentEncryptionAlgorithm = this.FAlgorithm;
            EnvDataMessage.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
            EnvDataMessage.EncryptedContent.ContentEncryptionAlgorithm = SBConstants.__Global.GetOIDByAlgorithm(FAlgorithm);
            EnvDataMessage.EncryptedContent.UseImplicitContentEncoding = Self.UseImplicitContentEncoding;
            Self.SetupAlgorithmParams(EnvDataMessage, Key, IV);
            if (this.FOriginatorCertificates != null)
            {
                local1 = this.FOriginatorCertificates.Count - 1;
                for (I = 0; I <= local1; I++)
                {
                    // Originator certificates and CRLs are added by reference from the caller's
                    // storages.
                    EnvDataMessage.OriginatorCertificates.Add(this.FOriginatorCertificates[I], false);
                }
            }

            if (this.FOriginatorCRLs != null)
            {
                local1 = this.FOriginatorCRLs.Count - 1;
                for (I = 0; I <= local1; I++)
                {
                    EnvDataMessage.OriginatorCRLs.Add(this.FOriginatorCRLs[I]);
                }
            }

            // Copies this instance's attributes into the message, so later changes to
            // UnprotectedAttributes do not affect a message already built.
            this.FUnprotectedAttributes.Copy(EnvDataMessage.UnprotectedAttributes);
            int Result;
            System.IO.Stream TempStream;
            try
            {
                // The encrypting stream is only set up here. Data is pulled from InStream while
                // SaveToStream writes the message.
                TempStream = Self.CreateEncryptingStream(InStream, InCount, Key, IV);
                if (TempStream != null)
                {
                    try
                    {
                        // TempStream.Length gives the size of the encrypted content, which the
                        // message needs before it is saved.
                        EnvDataMessage.EncryptedContent.DataSource.Init(TempStream, 0, TempStream.Length);
                        try
                        {
                            PKCS7Message.SaveToStream(OutStream);
                            Result = ResultSuccess;
                        }
                        catch (Exception E)
                        {
                            // DefaultExceptionHandler decides between rethrowing and returning
                            // ResultStreamError. Either way, the finally below frees TempStream.
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                throw;
                            Result = ResultStreamError;
                        }
                    }
                    finally
                    {
                        object _TempStream = TempStream;
                        SBUtils.__Global.FreeAndNil(ref _TempStream);
                        TempStream = (System.IO.Stream)_TempStream;
                    }
                }
                else
                {
                    Result = ResultInvalidKey;
                }
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                // Failures while creating or initialising the encrypting stream are reported as
                // ResultInvalidKey.
                Result = ResultInvalidKey;
            }

            {
                object _PKCS7Message = PKCS7Message;
                SBUtils.__Global.FreeAndNil(ref _PKCS7Message);
                PKCS7Message = (SBPKCS7.TElPKCS7Message)_PKCS7Message;
            }


            return Result;
        }

        /// <summary>
        /// Creates an encrypted-data message under a key the caller supplies, with no recipients.
        /// Key must have exactly the length the current algorithm requires; otherwise
        /// ResultInvalidKeyLength is returned.
        /// </summary>
        public int Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream, byte[] Key, long InCount = 0)
        {
            TElMessageEncryptor Self = this;
            TElPKCS7Message PKCS7Message;
            TElPKCS7EncryptedData EncDataMessage;
            byte[] Key2 = null;
            byte[] IV = null;
            int KeyLength;
            SBUtils.__Global.CheckLicenseKey();
            if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
            {
                __Global.TickCounter();
            }

            // A null Key counts as length 0, which fails the length check below unless the
            // algorithm needs no key bytes.
            KeyLength = Key != null ? Key.Length : 0;
            this.FErrorInfo = "";
            PKCS7Message = new SBPKCS7.TElPKCS7Message();
            PKCS7Message.UseUndefSize = this.FUseUndefSize;
            PKCS7Message.ContentType = SBPKCS7.TSBPKCS7ContentType.ctEncryptedData;
            EncDataMessage = PKCS7Message.EncryptedData;
            EncDataMessage.Version = 0;
            if (!Self.AdjustKeyAndIVLengths(ref Key2, ref IV))
            {
                object _PKCS7Message = PKCS7Message;
                SBUtils.__Global.FreeAndNil(ref _PKCS7Message);
                PKCS7Message = (SBPKCS7.TElPKCS7Message)_PKCS7Message;
                return ResultInvalidKey;
            }

            // Compares the caller's key with the size expected for FAlgorithm. Example: if the
            // expected length is 24 bytes, a 16-byte key is rejected here.
            if (KeyLength != (Key2 != null ? Key2.Length : 0))
            {
                object _PKCS7Message = PKCS7Message;
                SBUtils.__Global.FreeAndNil(ref _PKCS7Message);
                PKCS7Message = (SBPKCS7.TElPKCS7Message)_PKCS7Message;
                return ResultInvalidKeyLength;
            }

            // Fills both key and IV with random bytes; the caller's key then overwrites the key,
            // so only the IV stays random. DES parity adjustment therefore never applies to Key.
            Self.GenerateContentKey(ref Key2, ref IV);
            SBUtils.__Global.SBMove(Key, 0, Key2, 0, Key2 != null ? Key2.Length : 0);
            EncDataMessage.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
            EncDataMessage.EncryptedContent.ContentEncryptionAlgorithm = SBConstants.__Global.GetOIDByAlgorithm(FAlgorithm);
            // Same parameter encoding as SetupAlgorithmParams, applied here to the encrypted-data
            // structure.
            if (this.FAlgorithm == AlgorithmRC2)
            {
                EncDataMessage.EncryptedContent.ContentEncryptionAlgorithmParams = this.FillRC2Params(Key2 != null ? Key2.Length : 0, IV);
            }
            else if (this.FAlgorithm == AlgorithmRC4)
            {
                EncDataMessage.EncryptedContent.ContentEncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x05\x00");
            }
            else if (this.FAlgorithm == AlgorithmGOST28147)
            {
                byte[] Bts = null;
                TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    Tag.TagId = 0x30;
                    TElASN1SimpleTag ASN1Tag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                    ASN1Tag.TagId = 0x04;
                    ASN1Tag.Content = IV;
                    ASN1Tag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                    ASN1Tag.TagId = 0x06;
                    ASN1Tag.Content = this.FGOSTParamSet;
                    int Sz = 0;
                    Tag.SaveToBuffer(ref Bts, 0, ref Sz);
                    SBUtils.__Global.SetLength(ref Bts, Sz);
                    // The first save only measures the size; this second save writes into the
                    // buffer sized from Sz.
                    Tag.SaveToBuffer(ref Bts, 0, ref Sz);
                    SBUtils.__Global.SetLength(ref Bts, Sz);
                    EncDataMessage.EncryptedContent.ContentEncryptionAlgorithmParams = Bts;
                }
                finally
                {
                    object _Tag = Tag;
                    SBUtils.__Global.FreeAndNil(ref _Tag);
                    Tag = (TElASN1ConstrainedTag)_Tag;
                }
            }
            else
            {
                // Same short-form OCTET STRING header around the IV as in SetupAlgorithmParams.
                EncDataMessage.EncryptedContent.ContentEncryptionAlgorithmParams = SBUtils.__Global.SBConcatArrays((byte)0x04, (byte)(IV != null ? IV.Length : 0), IV);
            }

            int Result;
            System.IO.Stream TempStream;
            try
            {
                // Key2 now holds the caller's key bytes, which the content is encrypted with.
                TempStream = Self.CreateEncryptingStream(InStream, InCount, Key2, IV);
                if (TempStream != null)
                {
                    try
                    {
                        EncDataMessage.EncryptedContent.DataSource.Init(TempStream, 0, TempStream.Length);
                        try
                        {
                            PKCS7Message.SaveToStream(OutStream);
                            Result = ResultSuccess;
                        }
                        catch (Exception E)
                        {
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                throw;
                            Result = ResultStreamError;
                        }
                    }
                    finally
                    {
                        object _TempStream = TempStream;
                        SBUtils.__Global.FreeAndNil(ref _TempStream);
                        TempStream = (System.IO.Stream)_TempStream;
                    }
                }
                else
                {
                    Result = ResultInvalidKey;
                }
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                // Stream creation or initialisation failures are reported as ResultInvalidKey, as
                // in the recipient overload.
                Result = ResultInvalidKey;
            }

            {
                object _PKCS7Message = PKCS7Message;
                SBUtils.__Global.FreeAndNil(ref _PKCS7Message);
                PKCS7Message = (SBPKCS7.TElPKCS7Message)_PKCS7Message;
            }


            return Result;
        }

        /// <summary>
        /// The setter goes through SetGOSTParamSet. A null or empty value makes
        /// CreateEncryptingStream use the non-GOST constructor path.
        /// </summary>
        public byte[] GOSTParamSet { get { return FGOSTParamSet; } set { TElMessageEncryptor Self = this; Self.SetGOSTParamSet(value); } }

        public TElCustomCertStorage CertStorage { get { return FCertStorage; } set { TElMessageEncryptor Self = this; Self.SetCertStorage(value); } }

        /// <summary>
        /// No validation. An unsupported value falls into the default IV-only parameter branch and
        /// fails later, when the cipher is created.
        /// </summary>
        public int Algorithm { get { return FAlgorithm; } set { FAlgorithm = value; } }

        public int BitsInKey { get { return FBitsInKey; } set { FBitsInKey = value; } }

        public bool UseUndefSize { get { return FUseUndefSize; } set { FUseUndefSize = value; } }

        public bool UseOAEP { get { return FUseOAEP; } set { FUseOAEP = value; } }

        /// <summary>
        /// Bit 0 controls whether CalculateEstimatedSize may replace Algorithm and BitsInKey.
        /// </summary>
        public short EncryptionOptions { get { return FEncryptionOptions; } set { FEncryptionOptions = value; } }

        public bool UseImplicitContentEncoding { get { return FUseImplicitContentEncoding; } set { FUseImplicitContentEncoding = value; } }

        public TElCustomCertStorage OriginatorCertificates { get { return FOriginatorCertificates; } set { TElMessageEncryptor Self = this; Self.SetOriginatorCertificates(value); } }

        public TElCustomCRLStorage OriginatorCRLs { get { return FOriginatorCRLs; } set { TElMessageEncryptor Self = this; Self.SetOriginatorCRLs(value); } }

        /// <summary>
        /// Read-only reference to the owned collection. Callers add to it in place, and
        /// Encrypt(stream) copies its contents into each message.
        /// </summary>
        public SBPKCS7Utils.TElPKCS7Attributes UnprotectedAttributes { get { return FUnprotectedAttributes; } }

        /// <summary>
        /// Frees only the objects this instance created, the attribute collection and the random
        /// generator. The cert and CRL storages are caller-supplied, so they are just dropped
        /// before the base class cleans up.
        /// </summary>
        public override void Destroy()
        {
            {
                object _FUnprotectedAttributes = FUnprotectedAttributes;
                SBUtils.__Global.FreeAndNil(ref _FUnprotectedAttributes);
                FUnprotectedAttributes = (SBPKCS7Utils.TElPKCS7Attributes)_FUnprotectedAttributes;
            }

            {
                object _FRandom = FRandom;
                SBUtils.__Global.FreeAndNil(ref _FRandom);
                FRandom = (TElRandom)_FRandom;
            }

            FCertStorage = null;
            FOriginatorCertificates = null;
            FOriginatorCRLs = null;
            base.Destroy();
        }
    }
}
