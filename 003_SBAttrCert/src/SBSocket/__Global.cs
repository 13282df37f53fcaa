using System;
using System.Net;
using System.Net.Sockets;
using SBDNSSEC;

namespace SBSocket
{
	/// <summary>
	/// Helpers of the socket unit: name resolution, IPv6 support and socket error codes.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// Whether the system can make IPv6 sockets; null until SupportsIPv6Initialize has run.
		/// </summary>
		public static bool? OSSupportsIPv6 = null;

		/// <summary>
		/// Asks the system once whether it supports IPv6; later calls keep the first answer.
		/// </summary>
		public static void SupportsIPv6Initialize()
		{
			if (OSSupportsIPv6 == null)
				OSSupportsIPv6 = Socket.OSSupportsIPv6;
		}

		/// <summary>
		/// Turns a host name or a literal address into an IPAddress through the system resolver.
		/// With UseIPv6 an IPv6 address is preferred, otherwise only IPv4 addresses are taken.
		/// Returns null when the name cannot be resolved.
		/// </summary>
		public static IPAddress ResolveHostName(string HostName, bool UseIPv6)
		{
			IPAddress result;
			IPAddress[] addresses;

			if (HostName == null || HostName.Length == 0)
				return null;

			if (IPAddress.TryParse(HostName, out result))
			{
				if (result.AddressFamily == AddressFamily.InterNetworkV6 && !UseIPv6)
					return null;
				return result;
			}

			try
			{
				addresses = Dns.GetHostAddresses(HostName);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return null;
			}

			if (UseIPv6)
			{
				foreach (IPAddress a in addresses)
					if (a.AddressFamily == AddressFamily.InterNetworkV6)
						return a;
			}
			foreach (IPAddress a in addresses)
				if (a.AddressFamily == AddressFamily.InterNetwork)
					return a;
			return null;
		}

		/// <summary>
		/// Makes a DNS resolver set up from the settings; key events go back through the settings.
		/// </summary>
		public static TElDNSResolver CreateResolver(TElDNSSettings Settings)
		{
			TElDNSResolver result = new TElDNSResolver();
			result.Port = Settings.Port;
			result.Servers.Assign(Settings.Servers);
			result.QueryTimeout = Settings.QueryTimeout;
			result.TotalTimeout = Settings.TotalTimeout;
			result.UseIPv6 = Settings.UseIPv6;
			result.UseSecurity = Settings.UseSecurity;
			result.OnKeyNeeded += Settings.HandleKeyNeeded;
			result.OnKeyValidate += Settings.HandleKeyValidate;
			return result;
		}

		/// <summary>
		/// A lookup counts when it succeeded and, with security on, every status flag it reported
		/// is among the allowed ones.
		/// </summary>
		public static bool CheckLookupResult(bool UseSecurity, byte AllowStatuses, int LookupResult, byte SecurityStatus)
		{
			if (LookupResult != SBDNSSECConsts.__Global.SB_DNS_RESULT_SUCCESS)
				return false;
			if (!UseSecurity)
				return true;
			return SecurityStatus != 0 && (SecurityStatus & ~AllowStatuses) == 0;
		}

		/// <summary>
		/// The Winsock code of a socket error (10035 would block, 10048 address in use, 10060
		/// timed out ...); -1 for other exceptions.
		/// </summary>
		public static int GetSocketExceptionErrorCode(Exception E)
		{
			if (E is SocketException)
				return (int)((SocketException)E).SocketErrorCode;
			return -1;
		}

		/// <summary>
		/// The smallest power of two not below X (1 for X below 2).
		/// </summary>
		public static int Clp2(int X)
		{
			int result = 1;
			while (result < X && result < 0x40000000)
				result <<= 1;
			return result;
		}
	}

	public class Unit : __Global
	{
	}
}
