using System;
using System.Security.Cryptography;
using SBUtils;

namespace SBOCSPClient
{
	/// <summary>
	/// The unit's error codes, its shared client manager and the DER pieces of requests.
	/// </summary>
	public static class __Global
	{
		public const int SB_OCSP_ERROR_NO_CERTIFICATES = 79873;
		public const int SB_OCSP_ERROR_INVALID_RESPONSE = 79874;

		/// <summary>
		/// id-sha1, 1.3.14.3.2.26.
		/// </summary>
		internal static readonly byte[] OID_SHA1 = new byte[] { 0x2B, 0x0E, 0x03, 0x02, 0x1A };
		internal static readonly byte[] OID_SHA256 = new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01 };
		internal static readonly byte[] OID_SHA384 = new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02 };
		internal static readonly byte[] OID_SHA512 = new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03 };

		private static readonly TSBSharedInstance<TElOCSPClientManager> G_Manager = new TSBSharedInstance<TElOCSPClientManager>();

		/// <summary>
		/// The shared client manager, made on first use; each call must be paired with an
		/// OCSPClientManagerRelease.
		/// </summary>
		public static TElOCSPClientManager OCSPClientManagerAddRef()
		{
			return G_Manager.AddRef();
		}

		public static void OCSPClientManagerRelease()
		{
			G_Manager.Release();
		}

		/// <summary>
		/// The hash a CertID names by its algorithm OID, or null for one not known here.
		/// </summary>
		internal static HashAlgorithm CreateCertIDHash(byte[] OID)
		{
			if (SBUtils.__Global.CompareContent(OID, OID_SHA1))
				return SHA1.Create();
			if (SBUtils.__Global.CompareContent(OID, OID_SHA256))
				return SHA256.Create();
			if (SBUtils.__Global.CompareContent(OID, OID_SHA384))
				return SHA384.Create();
			if (SBUtils.__Global.CompareContent(OID, OID_SHA512))
				return SHA512.Create();
			return null;
		}

		internal static byte[] Concat(byte[][] Parts)
		{
			int Len = 0;
			foreach (byte[] Part in Parts)
				Len += Part.Length;
			byte[] Result = new byte[Len];
			int Pos = 0;
			foreach (byte[] Part in Parts)
			{
				Buffer.BlockCopy(Part, 0, Result, Pos, Part.Length);
				Pos += Part.Length;
			}
			return Result;
		}

		/// <summary>
		/// A DER element: Tag, the definite length of Content, Content.
		/// </summary>
		internal static byte[] WriteTLV(byte Tag, byte[] Content)
		{
			int Len = (Content != null) ? Content.Length : 0;
			byte[] Header;
			if (Len < 0x80)
				Header = new byte[] { Tag, (byte)Len };
			else
			{
				int Bytes = 0;
				for (int L = Len; L > 0; L >>= 8)
					Bytes++;
				Header = new byte[2 + Bytes];
				Header[0] = Tag;
				Header[1] = (byte)(0x80 | Bytes);
				for (int i = 0; i < Bytes; i++)
					Header[1 + Bytes - i] = (byte)(Len >> (8 * i));
			}
			byte[] Result = new byte[Header.Length + Len];
			Buffer.BlockCopy(Header, 0, Result, 0, Header.Length);
			if (Len > 0)
				Buffer.BlockCopy(Content, 0, Result, Header.Length, Len);
			return Result;
		}
	}
}
