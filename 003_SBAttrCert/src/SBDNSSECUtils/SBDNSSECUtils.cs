using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SBUtils;
using SBDNSSECTypes;

namespace SBDNSSECUtils
{
	public class EElDNSSECError : ESecureBlackboxError
	{
		public EElDNSSECError(string AMessage, int AErrorCode, int Fake) : base(AErrorCode, AMessage)
		{
		}
	}

	/// <summary>
	/// Wire-format helpers of the DNS units: domain names (RFC 1035 labels, with message
	/// compression on reading), character strings, IPv4/IPv6 addresses and the mapping between
	/// TSBDNSResourceType and the numeric type codes.
	/// </summary>
	public class __Global
	{
		private static readonly ushort[] TypeCodes = new ushort[]
		{
			0,  // dnsUnknownResource
			1,  // A
			2,  // NS
			5,  // CNAME
			6,  // SOA
			11, // WKS
			12, // PTR
			13, // HINFO
			14, // MINFO
			15, // MX
			16, // TXT
			28, // AAAA
			33, // SRV
			41, // OPT
			43, // DS
			46, // RRSIG
			47, // NSEC
			48, // DNSKEY
			50, // NSEC3
			51  // NSEC3PARAM
		};

		public static ushort ResourceTypeToCode(TSBDNSResourceType Value)
		{
			int I = (int)Value;
			if ((I < 0) || (I >= TypeCodes.Length))
				return 0;
			return TypeCodes[I];
		}

		public static TSBDNSResourceType ResourceCodeToType(ushort Value)
		{
			if (Value != 0)
			{
				for (int I = 1; I < TypeCodes.Length; I++)
				{
					if (TypeCodes[I] == Value)
						return (TSBDNSResourceType)I;
				}
			}
			return TSBDNSResourceType.dnsUnknownResource;
		}

		/// <summary>
		/// Throws SB_DNS_OUT_OF_BUFFER when Offset does not point inside Buffer.
		/// </summary>
		public static void CheckBufferBounds(byte[] Buffer, int Offset)
		{
			int Size = (Buffer != null) ? Buffer.Length : 0;
			if ((Offset < 0) || (Offset >= Size))
				throw new EElDNSSECError(String.Format(SBDNSSECConsts.__Global.SDNSErrorOutOfBuffer, Offset, Size), SBDNSSECConsts.__Global.SB_DNS_OUT_OF_BUFFER, 0);
		}

		/// <summary>
		/// Reads a domain name at Index, following compression pointers (two bytes with the top
		/// bits 11) within Buffer. Index ends past the name as it stands at Index (past the first
		/// pointer, if any). The name comes back without the root dot; the root is "".
		/// </summary>
		public static string ReadDomainName(byte[] Buffer, ref ushort Index)
		{
			StringBuilder Result = new StringBuilder();
			int Pos = Index;
			int Jumps = 0;
			bool Jumped = false;
			while (true)
			{
				CheckBufferBounds(Buffer, Pos);
				int Len = Buffer[Pos];
				if (Len == 0)
				{
					Pos++;
					break;
				}
				if ((Len & 0xC0) == 0xC0)
				{
					CheckBufferBounds(Buffer, Pos + 1);
					int Target = ((Len & 0x3F) << 8) | Buffer[Pos + 1];
					if (!Jumped)
						Index = (ushort)(Pos + 2);
					Jumped = true;
					// a pointer loop would never end
					if (++Jumps > 127)
						throw new EElDNSSECError(String.Format(SBDNSSECConsts.__Global.SDNSErrorOutOfBuffer, Target, Buffer.Length), SBDNSSECConsts.__Global.SB_DNS_OUT_OF_BUFFER, 0);
					Pos = Target;
					continue;
				}
				CheckBufferBounds(Buffer, Pos + Len);
				if (Result.Length > 0)
					Result.Append('.');
				Result.Append(Encoding.ASCII.GetString(Buffer, Pos + 1, Len));
				Pos += Len + 1;
			}
			if (!Jumped)
				Index = (ushort)Pos;
			return Result.ToString();
		}

		/// <summary>
		/// Writes Name as labels ending with the root byte: "a.bc" takes 1+1+1+2+1 bytes, its
		/// length plus 2, the size the records reserve for it. A final dot is the root and is not
		/// written twice.
		/// </summary>
		public static void WriteDomainName(string Name, ref byte[] Buffer, ref int Index)
		{
			if (Name != null && Name.EndsWith(".", StringComparison.Ordinal))
				Name = Name.Substring(0, Name.Length - 1);
			if (!String.IsNullOrEmpty(Name))
			{
				string[] Labels = Name.Split('.');
				for (int I = 0; I < Labels.Length; I++)
				{
					byte[] Label = Encoding.ASCII.GetBytes(Labels[I]);
					Buffer[Index] = (byte)Label.Length;
					Index++;
					SBUtils.__Global.SBMove(Label, 0, Buffer, Index, Label.Length);
					Index += Label.Length;
				}
			}
			Buffer[Index] = 0;
			Index++;
		}

		/// <summary>
		/// A character string: one length byte, then the text.
		/// </summary>
		public static void WriteString(string S, ref byte[] Buffer, ref int Index)
		{
			byte[] Data = SBUtils.__Global.BytesOfString(S ?? "");
			int Len = Math.Min(Data.Length, 255);
			Buffer[Index] = (byte)Len;
			Index++;
			SBUtils.__Global.SBMove(Data, 0, Buffer, Index, Len);
			Index += Len;
		}

		public static void WriteIPv4Address(string Address, ref byte[] Buffer, ref int Index)
		{
			string[] Parts = (Address ?? "").Split('.');
			byte[] Bytes = new byte[4];
			bool Valid = Parts.Length == 4;
			for (int I = 0; Valid && I < 4; I++)
				Valid = byte.TryParse(Parts[I], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out Bytes[I]);
			if (!Valid)
				throw new EElDNSSECError(String.Format(SBDNSSECConsts.__Global.SDNSErrorInvalidIPv4Address, Address), SBDNSSECConsts.__Global.SB_DNS_INVALID_IPv4_ADDRESS, 0);
			SBUtils.__Global.SBMove(Bytes, 0, Buffer, Index, 4);
			Index += 4;
		}

		public static void WriteIPv6Address(string Address, ref byte[] Buffer, ref int Index)
		{
			IPAddress Addr;
			if (!IPAddress.TryParse(Address ?? "", out Addr) || Addr.AddressFamily != AddressFamily.InterNetworkV6)
				throw new EElDNSSECError(String.Format(SBDNSSECConsts.__Global.SDNSErrorInvalidIPv6Address, Address), SBDNSSECConsts.__Global.SB_DNS_INVALID_IPv6_ADDRESS, 0);
			byte[] Bytes = Addr.GetAddressBytes();
			SBUtils.__Global.SBMove(Bytes, 0, Buffer, Index, 16);
			Index += 16;
		}

		/// <summary>
		/// The text form of a 16-byte address, the longest run of zero groups shortened to "::".
		/// </summary>
		public static string IPv6ToString(byte[] Data)
		{
			return new IPAddress(Data).ToString();
		}

		private static string[] SplitLabels(string Name)
		{
			if (Name != null && Name.EndsWith(".", StringComparison.Ordinal))
				Name = Name.Substring(0, Name.Length - 1);
			if (String.IsNullOrEmpty(Name))
				return new string[0];
			return Name.Split('.');
		}

		/// <summary>
		/// The labels of a name as an RRSIG counts them: the root and a leading "*" do not count.
		/// </summary>
		public static int LabelCount(string Name)
		{
			string[] Labels = SplitLabels(Name);
			int Result = Labels.Length;
			if (Result > 0 && Labels[0] == "*")
				Result--;
			return Result;
		}

		/// <summary>
		/// The rightmost Count labels of Name ("a.b.example.com", 2 gives "example.com").
		/// </summary>
		public static string ExtractLabels(string Name, int Count)
		{
			string[] Labels = SplitLabels(Name);
			if (Count >= Labels.Length)
				return String.Join(".", Labels);
			if (Count <= 0)
				return "";
			return String.Join(".", Labels, Labels.Length - Count, Count);
		}

		/// <summary>
		/// True when Name is Parent or lies under it (labels compared ignoring case); every name
		/// lies under the root.
		/// </summary>
		public static bool IsSubdomain(string Name, string Parent)
		{
			string[] N = SplitLabels(Name);
			string[] P = SplitLabels(Parent);
			if (P.Length > N.Length)
				return false;
			for (int I = 1; I <= P.Length; I++)
			{
				if (String.Compare(N[N.Length - I], P[P.Length - I], StringComparison.OrdinalIgnoreCase) != 0)
					return false;
			}
			return true;
		}
	}

	public class Unit : __Global
	{
	}
}
