using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBUtils;
using SBASN1Tree;
using SBPublicKeyCrypto;

namespace SBX509
{
	public partial class TElX509Certificate
	{
		public const int SB_X509_ERROR_INVALID_PFX_DATA = 0x1901;
		public const int SB_X509_ERROR_BUFFER_TOO_SMALL = 0x1902;
		public const int SB_X509_ERROR_NO_PRIVATE_KEY = 0x1903;
		public const int SB_X509_ERROR_UNSUPPORTED_KEY = 0x1904;
		public const int SB_X509_ERROR_PFX_NOT_SUPPORTED = 0x1905;

		/// <summary>
		/// Reads a PKCS #12 (PFX) file: its certificate, and its RSA private key when there is
		/// one. The framework opens the file. Returns 0, SB_X509_ERROR_INVALID_PFX_DATA (not a PFX,
		/// or a wrong password) or SB_X509_ERROR_UNSUPPORTED_KEY (a private key other than RSA).
		/// </summary>
		public int LoadFromBufferPFX(byte[] Buffer, string Password)
		{
			X509Certificate2 Pfx;
			try
			{
				Pfx = new X509Certificate2(Buffer, Password, X509KeyStorageFlags.Exportable);
			}
			catch (CryptographicException)
			{
				return SB_X509_ERROR_INVALID_PFX_DATA;
			}
			LoadFromBuffer(Pfx.RawData);
			if (!Pfx.HasPrivateKey)
				return 0;
			RSA Rsa = Pfx.PrivateKey as RSA;
			if ((Rsa == null) || !(KeyMaterial is TElRSAKeyMaterial))
				return SB_X509_ERROR_UNSUPPORTED_KEY;
			RSAParameters P = Rsa.ExportParameters(true);
			// The secret form of an RSA key is the PKCS #1 RSAPrivateKey.
			byte[] Der = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, SBUtils.__Global.SBConcatArrays(
				SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(new byte[] { 0 }), SBASN1.__Global.WriteInteger(P.Modulus), SBASN1.__Global.WriteInteger(P.Exponent)),
				SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(P.D), SBASN1.__Global.WriteInteger(P.P), SBASN1.__Global.WriteInteger(P.Q)),
				SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(P.DP), SBASN1.__Global.WriteInteger(P.DQ), SBASN1.__Global.WriteInteger(P.InverseQ))));
			KeyMaterial.LoadSecret(Der, 0, Der.Length);
			return 0;
		}

		/// <summary>
		/// Writes the certificate with its RSA private key as a PKCS #12 (PFX) file protected by
		/// Password (the framework writes it), into Buffer from StartIndex. Size gets the length;
		/// when Buffer is too short nothing is written and SB_X509_ERROR_BUFFER_TOO_SMALL is
		/// returned. Without a private key Size is 0 (SB_X509_ERROR_NO_PRIVATE_KEY); so it is
		/// where the framework cannot write PKCS #12 (Mono's X509Certificate2 reads it but does
		/// not export it: SB_X509_ERROR_PFX_NOT_SUPPORTED).
		/// </summary>
		public int SaveToBufferPFX(ref byte[] Buffer, int StartIndex, ref int Size, string Password)
		{
			if (!PrivateKeyExists)
			{
				Size = 0;
				return SB_X509_ERROR_NO_PRIVATE_KEY;
			}
			if (!(KeyMaterial is TElRSAKeyMaterial))
			{
				Size = 0;
				return SB_X509_ERROR_UNSUPPORTED_KEY;
			}
			byte[] Secret = null;
			int SecretSize = 0;
			KeyMaterial.SaveSecret(ref Secret, 0, ref SecretSize);
			Secret = new byte[SecretSize];
			KeyMaterial.SaveSecret(ref Secret, 0, ref SecretSize);
			TElASN1ConstrainedTag Root = TElASN1ConstrainedTag.CreateInstance();
			byte[] Data;
			try
			{
				if (!Root.LoadFromBuffer(SBUtils.__Global.CloneArray(Secret, 0, SecretSize)) || (Root.Count != 1) || !Root.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				{
					Size = 0;
					return SB_X509_ERROR_UNSUPPORTED_KEY;
				}
				TElASN1ConstrainedTag Key = (TElASN1ConstrainedTag)Root.GetField(0);
				byte[] N = PfxInt(Key, 1);
				int Half = (N.Length + 1) / 2;
				RSAParameters P = new RSAParameters();
				P.Modulus = N;
				P.Exponent = PfxInt(Key, 2);
				P.D = PfxFit(PfxInt(Key, 3), N.Length);
				P.P = PfxFit(PfxInt(Key, 4), Half);
				P.Q = PfxFit(PfxInt(Key, 5), Half);
				P.DP = PfxFit(PfxInt(Key, 6), Half);
				P.DQ = PfxFit(PfxInt(Key, 7), Half);
				P.InverseQ = PfxFit(PfxInt(Key, 8), Half);
				RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();
				Rsa.ImportParameters(P);
				X509Certificate2 Cert = new X509Certificate2(CertificateBinary);
				try
				{
					Cert.PrivateKey = Rsa;
					Data = Cert.Export(X509ContentType.Pfx, Password);
				}
				catch (PlatformNotSupportedException)
				{
					Size = 0;
					return SB_X509_ERROR_PFX_NOT_SUPPORTED;
				}
			}
			finally
			{
				object Tmp = Root;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
			int Available = (Buffer != null) ? Buffer.Length - StartIndex : 0;
			Size = Data.Length;
			if (Available < Data.Length)
				return SB_X509_ERROR_BUFFER_TOO_SMALL;
			System.Buffer.BlockCopy(Data, 0, Buffer, StartIndex, Data.Length);
			return 0;
		}

		// The unsigned value of the Index-th INTEGER of Key, without leading zeros.
		private static byte[] PfxInt(TElASN1ConstrainedTag Key, int Index)
		{
			return SBUtils.__Global.TrimLeadingZeros(((TElASN1SimpleTag)Key.GetField(Index)).Content);
		}

		// V left-padded with zeros to Length bytes, as RSAParameters wants its fields.
		private static byte[] PfxFit(byte[] V, int Length)
		{
			if (V.Length >= Length)
				return V;
			byte[] Result = new byte[Length];
			System.Buffer.BlockCopy(V, 0, Result, Length - V.Length, V.Length);
			return Result;
		}
	}
}
