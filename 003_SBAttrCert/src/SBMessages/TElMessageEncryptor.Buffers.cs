namespace SBMessages
{
    using System;
    using System.IO;
    using SBUtils;
    using SBPKCS7;
    using SBX509;
    using SBConstants;
    using SBASN1Tree;

    /// <summary>
    /// The encryptor's content key sizes, its key transport to a recipient and its in-memory
    /// Encrypt calls.
    /// </summary>
    public partial class TElMessageEncryptor
    {
        private byte[] FGOSTParamSet;

        private bool FUseOAEP;

        protected void SetGOSTParamSet(byte[] Value)
        {
            this.FGOSTParamSet = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// Sizes the key and IV buffers for the chosen algorithm (the key of RC2 and RC4 from
        /// BitsInKey); false for an algorithm or key size the encryptor does not take.
        /// </summary>
        protected bool AdjustKeyAndIVLengths(ref byte[] Key, ref byte[] IV)
        {
            int KeyLen, IVLen;
            switch (this.FAlgorithm)
            {
                case AlgorithmDES: KeyLen = 8; IVLen = 8; break;
                case Algorithm3DES: KeyLen = 24; IVLen = 8; break;
                case AlgorithmRC2: KeyLen = this.FBitsInKey / 8; IVLen = 8; break;
                case AlgorithmRC4: KeyLen = this.FBitsInKey / 8; IVLen = 0; break;
                case SBConstants.__Global.SB_ALGORITHM_CNT_AES128: KeyLen = 16; IVLen = 16; break;
                case AlgorithmGOST28147: KeyLen = 32; IVLen = 8; break;
                default: return false;
            }
            if (KeyLen <= 0)
                return false;
            SBUtils.__Global.SetLength(ref Key, KeyLen);
            SBUtils.__Global.SetLength(ref IV, IVLen);
            return true;
        }

        /// <summary>
        /// RC2-CBC parameters (RFC 2268 / RFC 3370): SEQUENCE { rc2ParameterVersion, iv }; the version
        /// codes the effective key bits (160 for 40, 120 for 64, 58 for 128, the bit count from 256 up).
        /// </summary>
        protected byte[] FillRC2Params(int KeyLen, byte[] IV)
        {
            int Bits = KeyLen * 8;
            int Version;
            if (Bits == 40) Version = 160;
            else if (Bits == 64) Version = 120;
            else if (Bits == 128) Version = 58;
            else Version = Bits;
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
                SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)), Version);
                TElASN1SimpleTag IVTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                IVTag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
                IVTag.Content = IV;
                byte[] Result = null;
                int Size = 0;
                Tag.SaveToBuffer(ref Result, ref Size);
                SBUtils.__Global.SetLength(ref Result, Size);
                Tag.SaveToBuffer(ref Result, ref Size);
                return Result;
            }
            finally
            {
                object tmp = Tag;
                SBUtils.__Global.FreeAndNil(ref tmp);
            }
        }

        /// <summary>
        /// A key transport recipient for an RSA certificate: the issuer and serial number of the
        /// certificate, and the content key encrypted with its public key (PKCS#1 v1.5, or OAEP with
        /// UseOAEP). False for a certificate without an RSA key.
        /// </summary>
        protected bool FillRecipient(TElPKCS7Recipient Recipient, TElX509Certificate Certificate, byte[] Key)
        {
            try
            {
                System.Security.Cryptography.RSA Rsa;
                using (System.Security.Cryptography.X509Certificates.X509Certificate2 Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Certificate.CertificateBinary))
                    Rsa = Cert.PublicKey.Key as System.Security.Cryptography.RSA;
                if (Rsa == null)
                {
                    this.FErrorInfo = "The certificate has no RSA key";
                    return false;
                }
                Recipient.Version = 0;
                Recipient.Issuer.IssuerType = TSBPKCS7IssuerType.itIssuerAndSerialNumber;
                Recipient.Issuer.Issuer.Assign(Certificate.IssuerRDN);
                Recipient.Issuer.SerialNumber = Certificate.SerialNumber;
                if (this.FUseOAEP)
                {
                    Recipient.KeyEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAOAEP;
                    Recipient.KeyEncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x30\x00");
                    Recipient.EncryptedKey = Rsa.Encrypt(Key, System.Security.Cryptography.RSAEncryptionPadding.OaepSHA1);
                }
                else
                {
                    Recipient.KeyEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION;
                    Recipient.KeyEncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x05\x00");
                    Recipient.EncryptedKey = Rsa.Encrypt(Key, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                }
                return true;
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                this.FErrorInfo = E.Message;
                return false;
            }
        }

        /// <summary>
        /// Encrypts InBuffer for the recipients; OutSize carries the room in and the length out
        /// (with too little room it is set to the length needed and the result is an error).
        /// </summary>
        public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            return EncryptToBuffer(InBuffer, ref OutBuffer, ref OutSize, null);
        }

        public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
        {
            return EncryptToBuffer(InBuffer, ref OutBuffer, ref OutSize, Key);
        }

        private int EncryptToBuffer(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
        {
            MemoryStream Input = new MemoryStream(InBuffer ?? SBUtils.__Global.EmptyArray(), false);
            MemoryStream Output = new MemoryStream();
            int Result = Key == null ? Encrypt(Input, Output, Input.Length) : Encrypt(Input, Output, Key, Input.Length);
            if (Result != ResultSuccess)
                return Result;
            if (OutSize < Output.Length)
            {
                OutSize = (int)Output.Length;
                return ResultStreamError;
            }
            if (OutBuffer == null || OutBuffer.Length < Output.Length)
                SBUtils.__Global.SetLength(ref OutBuffer, (int)Output.Length);
            SBUtils.__Global.SBMove(Output.ToArray(), 0, OutBuffer, 0, (int)Output.Length);
            OutSize = (int)Output.Length;
            return ResultSuccess;
        }
    }
}
