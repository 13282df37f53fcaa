using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBGSSAPIBase
{
	/// <summary>
	/// The context flags of RFC 2744 (gss_init_sec_context's req_flags / ret_flags).
	/// </summary>
	public enum GssContextFlag : uint
	{
		GSS_C_DELEG_FLAG = 1,
		GSS_C_MUTUAL_FLAG = 2,
		GSS_C_REPLAY_FLAG = 4,
		GSS_C_SEQUENCE_FLAG = 8,
		GSS_C_CONF_FLAG = 16,
		GSS_C_INTEG_FLAG = 32,
		GSS_C_ANON_FLAG = 64,
		GSS_C_PROT_READY_FLAG = 128,
		GSS_C_TRANS_FLAG = 256
	}

	/// <summary>
	/// Reports a failed GSS-API call: the operation's name, the major and minor status codes and
	/// their texts (empty where the mechanism gives none).
	/// </summary>
	public delegate void TSBGSSErrorEvent(object Sender, string Operation, uint MajorStatus, uint MinorStatus, string MajorErrorMsg, string MinorErrorMsg);

	/// <summary>
	/// A security context of a mechanism; ResponseFlags holds the GssContextFlag bits the peer
	/// granted.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGSSCustomContext
	{
		protected internal uint FResponseFlags;

		public uint ResponseFlags
		{
			get { return FResponseFlags; }
			set { FResponseFlags = value; }
		}
	}

	/// <summary>
	/// A name imported by a mechanism.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGSSCustomName
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// The DER form of a mechanism OID (tag 06, length, the OID's content bytes), the form whose
		/// MD5 names a mechanism (RFC 4462).
		/// </summary>
		public static byte[] EncodeMechOID(byte[] OID)
		{
			int Len = (OID == null) ? 0 : OID.Length;
			byte[] LenBytes;
			if (Len < 128)
				LenBytes = new byte[] { (byte)Len };
			else
			{
				int N = 0;
				for (int L = Len; L > 0; L >>= 8)
					N++;
				LenBytes = new byte[N + 1];
				LenBytes[0] = (byte)(0x80 | N);
				for (int I = 0; I < N; I++)
					LenBytes[N - I] = (byte)(Len >> (8 * I));
			}
			byte[] Result = new byte[1 + LenBytes.Length + Len];
			Result[0] = 6;
			Array.Copy(LenBytes, 0, Result, 1, LenBytes.Length);
			if (Len > 0)
				Array.Copy(OID, 0, Result, 1 + LenBytes.Length, Len);
			return Result;
		}
	}

	public class Unit : __Global
	{
	}
}
