namespace SBMessages
{
    using System;
    using System.IO;
    using SBUtils;
    using SBSymmetricCrypto;
    using SBCryptoProv;

    /// <summary>
    /// A read-only stream of the encryption of Count bytes of Source (from its position; all of it
    /// when Count is 0), in pieces of ChunkSize bytes, so that the encrypted content can be written
    /// into a message as a data source.
    /// </summary>
    public class TElChunkedEncryptingStream : Stream
    {
        private const int ChunkSize = 65536;

        private MemoryStream FOutput;

        public event TSBProgressEvent OnProgress;

        private Stream FSource;
        private int FAlgorithm;
        private byte[] FKey;
        private byte[] FIV;
        private long FCount;
        private TElCustomCryptoProviderManager FManager;
        private bool FDone;

        public TElChunkedEncryptingStream(Stream Source, int Algorithm, byte[] Key, byte[] IV, int Count, TElCustomCryptoProviderManager Manager)
        {
            FSource = Source;
            FAlgorithm = Algorithm;
            FKey = Key;
            FIV = IV;
            FCount = Count > 0 ? Count : Source.Length - Source.Position;
            FManager = Manager;
        }

        /// <summary>
        /// GOST 28147-89 with a parameter set; this build has no GOST cipher in the symmetric factory,
        /// so the stream fails when read.
        /// </summary>
        public TElChunkedEncryptingStream(Stream Source, int Algorithm, byte[] Key, byte[] IV, byte[] ParamSet, int Count, TElCustomCryptoProviderManager Manager)
            : this(Source, Algorithm, Key, IV, Count, Manager)
        {
        }

        private void Produce()
        {
            if (FDone)
                return;
            FDone = true;
            TElSymmetricCryptoFactory Factory = new TElSymmetricCryptoFactory();
            Factory.CryptoProviderManager = FManager;
            TElSymmetricCrypto Crypto = Factory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmCBC);
            if (Crypto == null)
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm {0}", FAlgorithm));
            TElSymmetricKeyMaterial KeyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
            KeyMaterial.Key = FKey;
            KeyMaterial.IV = FIV;
            Crypto.KeyMaterial = KeyMaterial;
            Crypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;
            // the cipher runs once over the whole input (CBC chains across pieces), read in pieces
            MemoryStream Input = new MemoryStream();
            byte[] Chunk = new byte[ChunkSize];
            long Left = FCount;
            bool Cancel = false;
            while (Left > 0)
            {
                int Read = FSource.Read(Chunk, 0, (int)Math.Min(Chunk.Length, Left));
                if (Read <= 0)
                    break;
                Input.Write(Chunk, 0, Read);
                Left -= Read;
                if (OnProgress != null)
                {
                    OnProgress(this, FCount, FCount - Left, ref Cancel);
                    if (Cancel)
                        throw new EElSymmetricCryptoError("Operation cancelled");
                }
            }
            byte[] Plain = Input.ToArray();
            byte[] Cipher = new byte[Plain.Length + 32];
            int Size = Cipher.Length;
            Crypto.Encrypt(Plain, 0, Plain.Length, ref Cipher, 0, ref Size);
            FOutput = new MemoryStream(Cipher, 0, Size, false);
        }

        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            Produce();
            return FOutput.Read(Buffer, Offset, Count);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return true; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { Produce(); return FOutput.Length; } }
        public override long Position { get { Produce(); return FOutput.Position; } set { Produce(); FOutput.Position = value; } }
        public override void Flush() { }
        public override long Seek(long Offset, SeekOrigin Origin) { Produce(); return FOutput.Seek(Offset, Origin); }
        public override void SetLength(long Value) { throw new NotSupportedException(); }
        public override void Write(byte[] Buffer, int Offset, int Count) { throw new NotSupportedException(); }
    }
}
