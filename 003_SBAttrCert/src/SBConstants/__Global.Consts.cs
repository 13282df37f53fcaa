namespace SBConstants
{
	public partial class __Global
	{
		/// <summary>
		/// Every lookup returns this for an identifier it does not know. GetAlgorithmByOID moves on
		/// to the next group only while it gets exactly this value.
		/// </summary>
		public const int SB_ALGORITHM_UNKNOWN = 32767;

		/// <summary>
		/// Cipher codes run from 0x7001 to 0x7005, then 0x7023 and 0x7024. Digest codes run from
		/// 0x7101 to 0x7109 and public-key codes from 0x7401 to 0x740A. GetOIDByAlgorithm looks a
		/// code up in every group, so a value must not repeat across groups.
		/// </summary>
		public const int SB_ALGORITHM_CNT_RC4 = 28673;
		public const int SB_ALGORITHM_CNT_DES = 28674;
		public const int SB_ALGORITHM_CNT_3DES = 28675;
		public const int SB_ALGORITHM_CNT_RC2 = 28676;
		public const int SB_ALGORITHM_CNT_AES128 = 28677;
		public const int SB_ALGORITHM_CNT_GOST_28147_1989 = 28707;
		public const int SB_ALGORITHM_CNT_CHACHA20 = 28708;

		public const int SB_ALGORITHM_DGST_SHA1 = 28929;
		public const int SB_ALGORITHM_DGST_MD5 = 28930;
		public const int SB_ALGORITHM_DGST_MD2 = 28931;
		public const int SB_ALGORITHM_DGST_SHA256 = 28932;
		public const int SB_ALGORITHM_DGST_SHA384 = 28933;
		public const int SB_ALGORITHM_DGST_SHA512 = 28934;
		public const int SB_ALGORITHM_DGST_SHA224 = 28935;
		public const int SB_ALGORITHM_DGST_MD4 = 28936;
		public const int SB_ALGORITHM_DGST_RIPEMD160 = 28937;

		public const int SB_ALGORITHM_PK_RSA = 29697;
		public const int SB_ALGORITHM_PK_DSA = 29698;
		public const int SB_ALGORITHM_PK_ELGAMAL = 29699;
		public const int SB_ALGORITHM_PK_GOST_R3410_1994 = 29700;
		public const int SB_ALGORITHM_PK_EC = 29701;
		public const int SB_ALGORITHM_PK_ECDSA = 29702;
		public const int SB_ALGORITHM_PK_DH = 29703;
		public const int SB_ALGORITHM_PK_SRP = 29704;
		public const int SB_ALGORITHM_PK_ECDH = 29705;
		public const int SB_ALGORITHM_PK_GOST_R3410_2001 = 29706;
		// Certificate codes, the numbers GetSigAlgorithmByOID / GetPKAlgorithmByOID give.
		public const int SB_CERT_ALGORITHM_RECOMMENDED_ECDSA = 16;
		/// <summary>
		/// GetAlgorithmByOID maps this value, written there as the literal 24, to
		/// SB_ALGORITHM_PK_GOST_R3410_2001. The two must change together.
		/// </summary>
		public const int SB_CERT_ALGORITHM_GOST_R3410_2001 = 24;

		public static readonly TByteArrayConst CRLFByteArray = (TByteArrayConst)"\r\n";
		public static readonly TByteArrayConst LFLFByteArray = (TByteArrayConst)"\n\n";
		public static readonly TByteArrayConst CRLFCRLFByteArray = (TByteArrayConst)"\r\n\r\n";

		// Object identifiers: the content octets of the DER encoding (no tag, no length).
		/// <summary>1.2.840.113549.1.1.1</summary>
		public static readonly TByteArrayConst SB_OID_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 });
		/// <summary>2.5.8.1.1</summary>
		public static readonly TByteArrayConst SB_OID_EA_RSA = new TByteArrayConst(new byte[] { 0x55, 0x08, 0x01, 0x01 });
		/// <summary>1.3.36.3.4.3.2.2</summary>
		public static readonly TByteArrayConst SB_OID_RSASIGNATURE_RIPEMD160_ISO9796 = new TByteArrayConst(new byte[] { 0x2B, 0x24, 0x03, 0x04, 0x03, 0x02, 0x02 });
		/// <summary>1.2.840.10040.4.1</summary>
		public static readonly TByteArrayConst SB_OID_DSA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x01 });
		/// <summary>1.3.14.3.2.12</summary>
		public static readonly TByteArrayConst SB_OID_DSA_ALT = new TByteArrayConst(new byte[] { 0x2B, 0x0E, 0x03, 0x02, 0x0C });
		/// <summary>1.2.840.10046.2.1</summary>
		public static readonly TByteArrayConst SB_OID_DH = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3E, 0x02, 0x01 });
		/// <summary>1.2.840.113549.1.1.10</summary>
		public static readonly TByteArrayConst SB_OID_RSAPSS = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0A });
		/// <summary>1.2.840.113549.1.1.7</summary>
		public static readonly TByteArrayConst SB_OID_RSAOAEP = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x07 });
		/// <summary>1.2.840.10045.2.1</summary>
		public static readonly TByteArrayConst SB_OID_EC_KEY = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x02, 0x01 });
		/// <summary>1.2.643.2.2.20</summary>
		public static readonly TByteArrayConst SB_OID_GOST_R3410_1994 = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x14 });
		/// <summary>1.2.643.2.2.19</summary>
		public static readonly TByteArrayConst SB_OID_GOST_R3410_2001 = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x13 });
		/// <summary>1.2.840.113549.1.1.2</summary>
		public static readonly TByteArrayConst SB_OID_MD2_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x02 });
		/// <summary>1.2.840.113549.1.1.4</summary>
		public static readonly TByteArrayConst SB_OID_MD5_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x04 });
		/// <summary>1.2.840.113549.1.1.5</summary>
		public static readonly TByteArrayConst SB_OID_SHA1_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x05 });
		/// <summary>1.3.14.3.2.29</summary>
		public static readonly TByteArrayConst SB_OID_SHA1_RSAENCRYPTION2 = new TByteArrayConst(new byte[] { 0x2B, 0x0E, 0x03, 0x02, 0x1D });
		/// <summary>1.2.840.113549.1.1.14</summary>
		public static readonly TByteArrayConst SB_OID_SHA224_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0E });
		/// <summary>1.2.840.113549.1.1.11</summary>
		public static readonly TByteArrayConst SB_OID_SHA256_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B });
		/// <summary>1.2.840.113549.1.1.12</summary>
		public static readonly TByteArrayConst SB_OID_SHA384_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0C });
		/// <summary>1.2.840.113549.1.1.13</summary>
		public static readonly TByteArrayConst SB_OID_SHA512_RSAENCRYPTION = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0D });
		/// <summary>2.16.840.1.101.3.4.3.13</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_224_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x0D });
		/// <summary>2.16.840.1.101.3.4.3.14</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_256_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x0E });
		/// <summary>2.16.840.1.101.3.4.3.15</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_384_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x0F });
		/// <summary>2.16.840.1.101.3.4.3.16</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_512_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x10 });
		/// <summary>1.3.36.3.3.1.2</summary>
		public static readonly TByteArrayConst SB_OID_RSASIGNATURE_RIPEMD160 = new TByteArrayConst(new byte[] { 0x2B, 0x24, 0x03, 0x03, 0x01, 0x02 });
		/// <summary>1.2.840.10040.4.3</summary>
		public static readonly TByteArrayConst SB_OID_SHA1_DSA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x03 });
		/// <summary>1.3.14.3.2.27</summary>
		public static readonly TByteArrayConst SB_OID_DSA_SHA1_ALT = new TByteArrayConst(new byte[] { 0x2B, 0x0E, 0x03, 0x02, 0x1B });
		/// <summary>2.16.840.1.101.3.4.3.1</summary>
		public static readonly TByteArrayConst SB_OID_DSA_SHA224 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x01 });
		/// <summary>2.16.840.1.101.3.4.3.2</summary>
		public static readonly TByteArrayConst SB_OID_DSA_SHA256 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x02 });
		/// <summary>2.16.840.1.101.3.4.3.5</summary>
		public static readonly TByteArrayConst SB_OID_DSA_SHA3_224_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x05 });
		/// <summary>2.16.840.1.101.3.4.3.6</summary>
		public static readonly TByteArrayConst SB_OID_DSA_SHA3_256_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x06 });
		/// <summary>1.2.840.10045.4.1</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA1 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x01 });
		/// <summary>1.2.840.10045.4.2</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_RECOMMENDED = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x02 });
		/// <summary>1.2.840.10045.4.3</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SPECIFIED = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x03 });
		/// <summary>1.2.840.10045.4.3.1</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA224 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x03, 0x01 });
		/// <summary>1.2.840.10045.4.3.2</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA256 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x03, 0x02 });
		/// <summary>1.2.840.10045.4.3.3</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA384 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x03, 0x03 });
		/// <summary>1.2.840.10045.4.3.4</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA512 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x03, 0x04 });
		/// <summary>2.16.840.1.101.3.4.3.9</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA3_224_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x09 });
		/// <summary>2.16.840.1.101.3.4.3.10</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA3_256_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x0A });
		/// <summary>2.16.840.1.101.3.4.3.11</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA3_384_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x0B });
		/// <summary>2.16.840.1.101.3.4.3.12</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_SHA3_512_INT = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x03, 0x0C });
		/// <summary>0.4.0.127.0.7.1.1.4.1.1</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA1 = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x01 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.2</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA224 = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x02 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.3</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA256 = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x03 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.4</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA384 = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x04 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.5</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA512 = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x05 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.6</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_RIPEMD160 = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x06 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.8</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA3_224_INT = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x08 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.9</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA3_256_INT = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x09 });
		/// <summary>0.4.0.127.0.7.1.1.4.1.10</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA3_384_INT = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x0A });
		/// <summary>0.4.0.127.0.7.1.1.4.1.11</summary>
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_SHA3_512_INT = new TByteArrayConst(new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x01, 0x01, 0x04, 0x01, 0x0B });
		/// <summary>1.2.643.2.2.4</summary>
		public static readonly TByteArrayConst SB_OID_GOST_R3411_1994_WITH_GOST_R3410_1994 = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x04 });
		/// <summary>1.2.643.2.2.3</summary>
		public static readonly TByteArrayConst SB_OID_GOST_R3411_1994_WITH_GOST_R3410_2001 = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x03 });
		/// <summary>1.2.643.2.2.9</summary>
		public static readonly TByteArrayConst SB_OID_GOST_R3411_1994 = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x09 });
		/// <summary>1.2.643.2.2.21</summary>
		public static readonly TByteArrayConst SB_OID_GOST_28147_1989 = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x15 });
		/// <summary>1.2.643.2.2.31.0</summary>
		public static readonly TByteArrayConst SB_OID_GOST_28147_1989_PARAM_CP_TEST = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1F, 0x00 });
		/// <summary>1.2.643.2.2.31.1</summary>
		public static readonly TByteArrayConst SB_OID_GOST_28147_1989_PARAM_CP_A = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1F, 0x01 });
		/// <summary>1.2.643.2.2.31.2</summary>
		public static readonly TByteArrayConst SB_OID_GOST_28147_1989_PARAM_CP_B = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1F, 0x02 });
		/// <summary>1.2.643.2.2.31.3</summary>
		public static readonly TByteArrayConst SB_OID_GOST_28147_1989_PARAM_CP_C = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1F, 0x03 });
		/// <summary>1.2.643.2.2.31.4</summary>
		public static readonly TByteArrayConst SB_OID_GOST_28147_1989_PARAM_CP_D = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1F, 0x04 });
		/// <summary>1.2.643.2.2.30.1</summary>
		public static readonly TByteArrayConst SB_OID_GOST_R3411_1994_PARAM_CP = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1E, 0x01 });
		/// <summary>1.2.643.2.2.35.0</summary>
		public static readonly TByteArrayConst SB_OID_EC_GOST_CP_TEST = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x23, 0x00 });
		/// <summary>1.2.643.2.2.35.1</summary>
		public static readonly TByteArrayConst SB_OID_EC_GOST_CP_A = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x23, 0x01 });
		/// <summary>1.2.643.2.2.35.2</summary>
		public static readonly TByteArrayConst SB_OID_EC_GOST_CP_B = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x23, 0x02 });
		/// <summary>1.2.643.2.2.35.3</summary>
		public static readonly TByteArrayConst SB_OID_EC_GOST_CP_C = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x23, 0x03 });
		/// <summary>1.2.643.2.2.36.0</summary>
		public static readonly TByteArrayConst SB_OID_EC_GOST_CP_XCHA = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x24, 0x00 });
		/// <summary>1.2.643.2.2.36.1</summary>
		public static readonly TByteArrayConst SB_OID_EC_GOST_CP_XCHB = new TByteArrayConst(new byte[] { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x24, 0x01 });
		/// <summary>1.2.840.113549.2.2</summary>
		public static readonly TByteArrayConst SB_OID_MD2 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x02 });
		/// <summary>1.2.840.113549.2.4</summary>
		public static readonly TByteArrayConst SB_OID_MD4 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x04 });
		/// <summary>1.2.840.113549.2.5</summary>
		public static readonly TByteArrayConst SB_OID_MD5 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x05 });
		/// <summary>1.3.14.3.2.26</summary>
		public static readonly TByteArrayConst SB_OID_SHA1 = new TByteArrayConst(new byte[] { 0x2B, 0x0E, 0x03, 0x02, 0x1A });
		/// <summary>2.16.840.1.101.3.4.2.4</summary>
		public static readonly TByteArrayConst SB_OID_SHA224 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x04 });
		/// <summary>2.16.840.1.101.3.4.2.1</summary>
		public static readonly TByteArrayConst SB_OID_SHA256 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01 });
		/// <summary>2.16.840.1.101.3.4.2.2</summary>
		public static readonly TByteArrayConst SB_OID_SHA384 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02 });
		/// <summary>2.16.840.1.101.3.4.2.3</summary>
		public static readonly TByteArrayConst SB_OID_SHA512 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03 });
		/// <summary>2.16.840.1.101.3.4.2.7</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_224 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x07 });
		/// <summary>2.16.840.1.101.3.4.2.8</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_256 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x08 });
		/// <summary>2.16.840.1.101.3.4.2.9</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_384 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x09 });
		/// <summary>2.16.840.1.101.3.4.2.10</summary>
		public static readonly TByteArrayConst SB_OID_SHA3_512 = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x0A });
		/// <summary>1.3.36.3.2.1</summary>
		public static readonly TByteArrayConst SB_OID_RIPEMD160 = new TByteArrayConst(new byte[] { 0x2B, 0x24, 0x03, 0x02, 0x01 });
		/// <summary>1.0.10118.3.0.55</summary>
		public static readonly TByteArrayConst SB_OID_WHIRLPOOL = new TByteArrayConst(new byte[] { 0x28, 0xCF, 0x06, 0x03, 0x00, 0x37 });
		/// <summary>1.3.6.1.4.1.1722.12.2.1.5</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2B_160 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x01, 0x05 });
		/// <summary>1.3.6.1.4.1.1722.12.2.1.8</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2B_256 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x01, 0x08 });
		/// <summary>1.3.6.1.4.1.1722.12.2.1.12</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2B_384 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x01, 0x0C });
		/// <summary>1.3.6.1.4.1.1722.12.2.1.16</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2B_512 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x01, 0x10 });
		/// <summary>1.3.6.1.4.1.1722.12.2.2.4</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2S_128 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x02, 0x04 });
		/// <summary>1.3.6.1.4.1.1722.12.2.2.5</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2S_160 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x02, 0x05 });
		/// <summary>1.3.6.1.4.1.1722.12.2.2.7</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2S_224 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x02, 0x07 });
		/// <summary>1.3.6.1.4.1.1722.12.2.2.8</summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2S_256 = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x8D, 0x3A, 0x0C, 0x02, 0x02, 0x08 });
		/// <summary>1.3.6.1.5.5.7.48.1</summary>
		public static readonly TByteArrayConst SB_OID_ACCESS_METHOD_OCSP = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x01 });
		/// <summary>1.3.6.1.5.5.7.48.2</summary>
		public static readonly TByteArrayConst SB_OID_ACCESS_METHOD_CAISSUER = new TByteArrayConst(new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x02 });
		/// <summary>1.2.840.10045.1.1</summary>
		public static readonly TByteArrayConst SB_OID_FLD_TYPE_FP = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x01, 0x01 });
		/// <summary>1.2.840.10045.1.2</summary>
		public static readonly TByteArrayConst SB_OID_FLD_TYPE_F2M = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x01, 0x02 });
		/// <summary>1.2.840.113549.3.4</summary>
		public static readonly TByteArrayConst SB_OID_RC4 = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x03, 0x04 });
		/// <summary>1.3.14.3.2.7</summary>
		public static readonly TByteArrayConst SB_OID_DES_CBC = new TByteArrayConst(new byte[] { 0x2B, 0x0E, 0x03, 0x02, 0x07 });
		/// <summary>1.2.840.113549.3.7</summary>
		public static readonly TByteArrayConst SB_OID_DES_EDE3_CBC = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x03, 0x07 });
		/// <summary>1.2.840.113549.3.2</summary>
		public static readonly TByteArrayConst SB_OID_RC2_CBC = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x03, 0x02 });
		/// <summary>2.16.840.1.101.3.4.1.2</summary>
		public static readonly TByteArrayConst SB_OID_AES128_CBC = new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x01, 0x02 });
		/// <summary>2.5.4.3</summary>
		public static readonly TByteArrayConst SB_CERT_OID_COMMON_NAME = new TByteArrayConst(new byte[] { 0x55, 0x04, 0x03 });
		/// <summary>1.2.840.113549.1.9.1</summary>
		public static readonly TByteArrayConst SB_CERT_OID_EMAIL = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x01 });

		// Identifiers with no standard value (the library's own combinations): arcs under the
		// registration-free UUID arc 2.25 (ITU-T X.667), 2.25.142389577389351249825603123062559898387.n.
		public static readonly TByteArrayConst SB_OID_BLAKE2S_128_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x01 });
		/// <summary>
		/// These share their first 20 octets with SB_OID_BLAKE2S_128_RSAENCRYPTION_INT above and
		/// differ only in the last one, the final arc, which runs from 0x01 to 0x1E down this list.
		/// Arcs up to 127 fit in one octet, so new entries keep this length until the arc reaches
		/// 128.
		/// </summary>
		public static readonly TByteArrayConst SB_OID_BLAKE2S_160_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x02 });
		public static readonly TByteArrayConst SB_OID_BLAKE2S_224_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x03 });
		public static readonly TByteArrayConst SB_OID_BLAKE2S_256_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x04 });
		public static readonly TByteArrayConst SB_OID_BLAKE2B_160_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x05 });
		public static readonly TByteArrayConst SB_OID_BLAKE2B_256_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x06 });
		public static readonly TByteArrayConst SB_OID_BLAKE2B_384_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x07 });
		public static readonly TByteArrayConst SB_OID_BLAKE2B_512_RSAENCRYPTION_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x08 });
		public static readonly TByteArrayConst SB_OID_DSA_BLAKE2S_224_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x09 });
		public static readonly TByteArrayConst SB_OID_DSA_BLAKE2S_256_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x0A });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2S_128_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x0B });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2S_160_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x0C });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2S_224_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x0D });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2S_256_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x0E });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2B_160_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x0F });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2B_256_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x10 });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2B_384_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x11 });
		public static readonly TByteArrayConst SB_OID_ECDSA_BLAKE2B_512_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x12 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2S_128_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x13 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2S_160_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x14 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2S_224_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x15 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2S_256_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x16 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2B_160_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x17 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2B_256_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x18 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2B_384_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x19 });
		public static readonly TByteArrayConst SB_OID_ECDSA_PLAIN_BLAKE2B_512_INT = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x1A });
		public static readonly TByteArrayConst SB_OID_WHIRLPOOL_RSAENCRYPTION_MIVAZO = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x1B });
		public static readonly TByteArrayConst SB_OID_POLY1305_MIVAZO = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x1C });
		/// <summary>
		/// GetSymmetricAlgorithmByOID and GetOIDBySymmetricAlgorithm tie this to
		/// SB_ALGORITHM_CNT_CHACHA20 in both directions.
		/// </summary>
		public static readonly TByteArrayConst SB_OID_CHACHA20_MIVAZO = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x1D });
		public static readonly TByteArrayConst SB_OID_FLD_CUSTOM = new TByteArrayConst(new byte[] { 0x69, 0x81, 0xD6, 0x9F, 0x9E, 0x8B, 0xD3, 0xD4, 0xD2, 0xB9, 0xAF, 0x8A, 0xB0, 0xCB, 0x81, 0xF5, 0xEC, 0xF9, 0xF6, 0x13, 0x1E });

		/// <summary>
		/// Code of a symmetric cipher identifier, or SB_ALGORITHM_UNKNOWN.
		/// </summary>
		private static int GetSymmetricAlgorithmByOID(byte[] OID)
		{
			// Each pair here must also appear in GetOIDBySymmetricAlgorithm, or a code will not
			// survive a trip through its identifier and back.
			if (SBUtils.__Global.CompareContent(OID, SB_OID_RC4)) return SB_ALGORITHM_CNT_RC4;
			if (SBUtils.__Global.CompareContent(OID, SB_OID_DES_CBC)) return SB_ALGORITHM_CNT_DES;
			if (SBUtils.__Global.CompareContent(OID, SB_OID_DES_EDE3_CBC)) return SB_ALGORITHM_CNT_3DES;
			if (SBUtils.__Global.CompareContent(OID, SB_OID_RC2_CBC)) return SB_ALGORITHM_CNT_RC2;
			if (SBUtils.__Global.CompareContent(OID, SB_OID_AES128_CBC)) return SB_ALGORITHM_CNT_AES128;
			if (SBUtils.__Global.CompareContent(OID, SB_OID_GOST_28147_1989)) return SB_ALGORITHM_CNT_GOST_28147_1989;
			if (SBUtils.__Global.CompareContent(OID, SB_OID_CHACHA20_MIVAZO)) return SB_ALGORITHM_CNT_CHACHA20;
			return SB_ALGORITHM_UNKNOWN;
		}

		private static byte[] GetOIDBySymmetricAlgorithm(int Algorithm)
		{
			switch (Algorithm)
			{
				case SB_ALGORITHM_CNT_RC4: return SB_OID_RC4;
				case SB_ALGORITHM_CNT_DES: return SB_OID_DES_CBC;
				case SB_ALGORITHM_CNT_3DES: return SB_OID_DES_EDE3_CBC;
				case SB_ALGORITHM_CNT_RC2: return SB_OID_RC2_CBC;
				case SB_ALGORITHM_CNT_AES128: return SB_OID_AES128_CBC;
				case SB_ALGORITHM_CNT_GOST_28147_1989: return SB_OID_GOST_28147_1989;
				case SB_ALGORITHM_CNT_CHACHA20: return SB_OID_CHACHA20_MIVAZO;
				// An unknown code gives an empty array, never null, because GetOIDByAlgorithm
				// tests Length to decide whether to ask the next group.
				default: return SBUtils.__Global.EmptyArray();
			}
		}

		/// <summary>
		/// Code of any known identifier. Signature identifiers come first (certificate codes, so
		/// GOST R 34.10-94 gives 25), then digests, then symmetric ciphers, then public-key
		/// identifiers. With UseCryptoProvConstants public-key identifiers are looked up first and
		/// give the crypto provider codes (RSA 29697, DSA 29698, EC 29701, DH 29703 ...).
		/// </summary>
		public static int GetAlgorithmByOID(byte[] OID, bool UseCryptoProvConstants)
		{
			int Result;
			if (UseCryptoProvConstants)
			{
				// The public-key certificate codes 0, 4, 6, 21, 23 and 24 become crypto provider
				// codes. Any other result falls through to the search below, where public-key
				// identifiers are asked again, last.
				Result = GetPKAlgorithmByOID(OID);
				switch (Result)
				{
					case 0: return SB_ALGORITHM_PK_RSA;
					case 4: return SB_ALGORITHM_PK_DSA;
					case 6: return SB_ALGORITHM_PK_DH;
					case 21: return SB_ALGORITHM_PK_EC;
					case 23: return SB_ALGORITHM_PK_GOST_R3410_1994;
					case 24: return SB_ALGORITHM_PK_GOST_R3410_2001;
				}
			}
			// The first group that does not answer SB_ALGORITHM_UNKNOWN decides, so an identifier
			// known to two groups always gets the earlier group's code.
			Result = GetSigAlgorithmByOID(OID);
			if (Result == SB_ALGORITHM_UNKNOWN)
				Result = GetHashAlgorithmByOID(OID);
			if (Result == SB_ALGORITHM_UNKNOWN)
				Result = GetSymmetricAlgorithmByOID(OID);
			if (Result == SB_ALGORITHM_UNKNOWN)
				Result = GetPKAlgorithmByOID(OID);
			return Result;
		}

		public static int GetAlgorithmByOID(byte[] OID)
		{
			return GetAlgorithmByOID(OID, false);
		}

		/// <summary>
		/// Identifier of a symmetric, digest, signature or public-key code; an empty array for an
		/// unknown code.
		/// </summary>
		public static byte[] GetOIDByAlgorithm(int Algorithm)
		{
			// The groups are asked in the order cipher, digest, signature, public key, which
			// differs from GetAlgorithmByOID. A code known to two groups gets the earlier group's
			// identifier. Every group must return an empty array, not null, for codes it lacks, or
			// Length throws.
			byte[] Result = GetOIDBySymmetricAlgorithm(Algorithm);
			if (Result.Length == 0)
				Result = GetOIDByHashAlgorithm(Algorithm);
			if (Result.Length == 0)
				Result = GetOIDBySigAlgorithm(Algorithm);
			if (Result.Length == 0)
				Result = GetOIDByPKAlgorithm(Algorithm);
			return Result;
		}
	}
}
