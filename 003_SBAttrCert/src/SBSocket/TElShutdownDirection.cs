using System;

namespace SBSocket
{
	/// <summary>
	/// Which side of a connection ShutdownSocket closes.
	/// </summary>
	public enum TElShutdownDirection
	{
		sdReceive,
		sdSend,
		sdSendAndReceive
	}

	/// <summary>
	/// Tells AsyncConnectEx's caller that the secondary socket is ready (NetError 0 readable, 2
	/// writable); setting Abort gives up the connect.
	/// </summary>
	public delegate void TElSocketSecondaryEvent(object Sender, TElSocket SecondarySocket, int NetError, ref bool Abort);

	/// <summary>
	/// Raised after each DNS lookup with the records, the lookup result and the security status.
	/// </summary>
	public delegate void TSBDNSResolveEvent(object Sender, string HostName, SBDNSSECTypes.TElDNSResourceRecordSet Response, int ResolveResult, byte SecurityStatus);
}
