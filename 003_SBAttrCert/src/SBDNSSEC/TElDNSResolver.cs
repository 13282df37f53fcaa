using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SBUtils;
using SBStringList;
using SBDNSSECTypes;

namespace SBDNSSEC
{
	/// <summary>
	/// A stub DNS resolver: sends one question over UDP to the configured servers (the system's
	/// when none are set) and reads the answer records of the asked type into a record set.
	/// Signatures that come with the answer are kept beside the records; they are not checked
	/// here, so the reported security status is "insecure" (no signatures) or "indeterminate"
	/// (signatures present, not verified).
	/// </summary>
	public class TElDNSResolver : TSBDisposableBase
	{
		/// <summary>Security status flags reported by Lookup (one bit each).</summary>
		public const byte dnsSecure = 1;
		public const byte dnsInsecure = 2;
		public const byte dnsBogus = 4;
		public const byte dnsIndeterminate = 8;

		internal ushort FPort;
		internal TElStringList FServers;
		internal ushort FQueryTimeout;
		internal ushort FTotalTimeout;
		internal bool FUseIPv6;
		internal bool FUseSecurity;
		internal TSBDNSKeyNeededEvent FOnKeyNeeded;
		internal TSBDNSKeyValidateEvent FOnKeyValidate;
		internal ushort FNextID;

		public TElDNSResolver()
		{
			FPort = 53;
			FServers = new TElStringList();
			FQueryTimeout = 3 * 1000;
			FTotalTimeout = 15 * 1000;
			FUseIPv6 = false;
			FUseSecurity = false;
			FNextID = (ushort)new Random().Next(0x10000);
		}

		public override void Destroy()
		{
			object value = FServers;
			SBUtils.__Global.FreeAndNil(ref value);
			FServers = null;
			base.Destroy();
		}

		/// <summary>
		/// Asks for the records of ResourceType under HostName. Returns SB_DNS_RESULT_SUCCESS with
		/// the records added to Response, or one of the SB_DNS_RESULT_* codes.
		/// </summary>
		public int Lookup(string HostName, TSBDNSResourceType ResourceType, TElDNSResourceRecordSet Response, out byte SecurityStatus)
		{
			byte[] query;
			byte[] answer;
			ushort id;
			uint start;
			int result = SBDNSSECConsts.__Global.SB_DNS_RESULT_TIMEOUT;

			SecurityStatus = 0;
			id = FNextID++;
			query = BuildQuery(id, HostName, SBDNSSECUtils.__Global.ResourceTypeToCode(ResourceType));
			start = SBUtils.__Global.GetTickCount();
			foreach (IPAddress server in GetServers())
			{
				if (FTotalTimeout != 0 && SBUtils.__Global.TickDiff(start, SBUtils.__Global.GetTickCount()) >= FTotalTimeout)
					break;
				answer = Exchange(server, query, id);
				if (answer == null)
					continue;
				result = ReadAnswer(answer, ResourceType, Response, out SecurityStatus);
				if (result != SBDNSSECConsts.__Global.SB_DNS_RESULT_SERVER_FAILURE)
					break;
			}
			return result;
		}

		internal IPAddress[] GetServers()
		{
			System.Collections.Generic.List<IPAddress> list = new System.Collections.Generic.List<IPAddress>();
			IPAddress a;
			for (int i = 0; i < FServers.Count; i++)
			{
				if (IPAddress.TryParse(FServers[i].Trim(), out a))
					list.Add(a);
			}
			if (list.Count == 0)
			{
				try
				{
					foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
						foreach (IPAddress d in ni.GetIPProperties().DnsAddresses)
							if (!list.Contains(d))
								list.Add(d);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
				}
			}
			if (!FUseIPv6)
				list.RemoveAll(x => x.AddressFamily == AddressFamily.InterNetworkV6);
			return list.ToArray();
		}

		internal byte[] BuildQuery(ushort ID, string HostName, ushort TypeCode)
		{
			byte[] buf = null;
			int index = 0;
			string name = HostName.TrimEnd('.');
			SBUtils.__Global.SetLength(ref buf, 12 + name.Length + 2 + 4 + (FUseSecurity ? 11 : 0));
			SBUtils.__Global.SwapUInt16(ID, ref buf, ref index);
			// Standard query, recursion desired.
			SBUtils.__Global.SwapUInt16((ushort)0x0100, ref buf, ref index);
			SBUtils.__Global.SwapUInt16((ushort)1, ref buf, ref index);
			SBUtils.__Global.SwapUInt16((ushort)0, ref buf, ref index);
			SBUtils.__Global.SwapUInt16((ushort)0, ref buf, ref index);
			SBUtils.__Global.SwapUInt16((ushort)(FUseSecurity ? 1 : 0), ref buf, ref index);
			SBDNSSECUtils.__Global.WriteDomainName(name, ref buf, ref index);
			SBUtils.__Global.SwapUInt16(TypeCode, ref buf, ref index);
			SBUtils.__Global.SwapUInt16((ushort)1, ref buf, ref index);
			if (FUseSecurity)
			{
				// EDNS0 OPT record (RFC 6891) with the DO bit, so signatures come with the answer.
				buf[index++] = 0;
				SBUtils.__Global.SwapUInt16((ushort)41, ref buf, ref index);
				SBUtils.__Global.SwapUInt16((ushort)4096, ref buf, ref index);
				SBUtils.__Global.SwapUInt32((uint)0x8000, ref buf, ref index);
				SBUtils.__Global.SwapUInt16((ushort)0, ref buf, ref index);
			}
			SBUtils.__Global.SetLength(ref buf, index);
			return buf;
		}

		internal byte[] Exchange(IPAddress Server, byte[] Query, ushort ID)
		{
			byte[] buf = new byte[4096];
			EndPoint from;
			int len;
			using (Socket s = new Socket(Server.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
			{
				try
				{
					s.ReceiveTimeout = FQueryTimeout;
					s.Connect(new IPEndPoint(Server, FPort));
					s.Send(Query);
					while (true)
					{
						from = new IPEndPoint(Server.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
						len = s.ReceiveFrom(buf, ref from);
						// Replies to other questions are skipped.
						if (len >= 12 && SBUtils.__Global.SwapUInt16(buf, 0) == ID)
						{
							SBUtils.__Global.SetLength(ref buf, len);
							return buf;
						}
					}
				}
				catch (SocketException)
				{
					return null;
				}
			}
		}

		internal int ReadAnswer(byte[] Buffer, TSBDNSResourceType ResourceType, TElDNSResourceRecordSet Response, out byte SecurityStatus)
		{
			ushort flags, qdCount, anCount, typeCode, cls, rdLen;
			uint ttl;
			ushort offset;
			string name;
			bool signed = false;
			TSBDNSResourceType type;
			TElDNSResourceRecord record;

			SecurityStatus = 0;
			flags = SBUtils.__Global.SwapUInt16(Buffer, 2);
			switch (flags & 0x000F)
			{
				case 0:
					break;
				case 3:
					return SBDNSSECConsts.__Global.SB_DNS_RESULT_NAME_NOT_FOUND;
				default:
					return SBDNSSECConsts.__Global.SB_DNS_RESULT_SERVER_FAILURE;
			}
			qdCount = SBUtils.__Global.SwapUInt16(Buffer, 4);
			anCount = SBUtils.__Global.SwapUInt16(Buffer, 6);
			try
			{
				// Two passes over the answer: the records of the asked type first, then the
				// signatures that came with them.
				for (int pass = 0; pass < 2; pass++)
				{
					offset = 12;
					for (int i = 0; i < qdCount; i++)
					{
						SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref offset);
						offset += 4;
					}
					for (int i = 0; i < anCount; i++)
					{
						name = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref offset);
						SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, offset + 9);
						typeCode = SBUtils.__Global.SwapUInt16(Buffer, offset);
						cls = SBUtils.__Global.SwapUInt16(Buffer, offset + 2);
						ttl = SBUtils.__Global.SwapUInt32(Buffer, offset + 4);
						offset += 8;
						type = SBDNSSECUtils.__Global.ResourceCodeToType(typeCode);
						if (type != (pass == 0 ? ResourceType : TSBDNSResourceType.dnsSignature))
						{
							rdLen = SBUtils.__Global.SwapUInt16(Buffer, offset);
							offset += (ushort)(2 + rdLen);
							continue;
						}
						record = Response.Add(type);
						record.Name = name;
						record.ResourceClass = cls;
						record.TimeToLive = ttl;
						record.Read(Buffer, ref offset);
						if (pass == 1)
							signed = true;
					}
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return SBDNSSECConsts.__Global.SB_DNS_RESULT_SERVER_FAILURE;
			}
			SecurityStatus = signed ? dnsIndeterminate : dnsInsecure;
			if (Response.FindAny(ResourceType, 0) < 0)
				return SBDNSSECConsts.__Global.SB_DNS_RESULT_INFO_NOT_FOUND;
			return SBDNSSECConsts.__Global.SB_DNS_RESULT_SUCCESS;
		}

		public ushort Port
		{
			get { return FPort; }
			set { FPort = value; }
		}

		public TElStringList Servers
		{
			get { return FServers; }
		}

		public ushort QueryTimeout
		{
			get { return FQueryTimeout; }
			set { FQueryTimeout = value; }
		}

		public ushort TotalTimeout
		{
			get { return FTotalTimeout; }
			set { FTotalTimeout = value; }
		}

		public bool UseIPv6
		{
			get { return FUseIPv6; }
			set { FUseIPv6 = value; }
		}

		public bool UseSecurity
		{
			get { return FUseSecurity; }
			set { FUseSecurity = value; }
		}

		public event TSBDNSKeyNeededEvent OnKeyNeeded
		{
			add { FOnKeyNeeded = (TSBDNSKeyNeededEvent)Delegate.Combine(FOnKeyNeeded, value); }
			remove { FOnKeyNeeded = (TSBDNSKeyNeededEvent)Delegate.Remove(FOnKeyNeeded, value); }
		}

		public event TSBDNSKeyValidateEvent OnKeyValidate
		{
			add { FOnKeyValidate = (TSBDNSKeyValidateEvent)Delegate.Combine(FOnKeyValidate, value); }
			remove { FOnKeyValidate = (TSBDNSKeyValidateEvent)Delegate.Remove(FOnKeyValidate, value); }
		}
	}
}
