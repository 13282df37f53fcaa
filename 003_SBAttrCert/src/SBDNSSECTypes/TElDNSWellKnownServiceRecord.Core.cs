using System;

namespace SBDNSSECTypes
{
	/// <summary>
	/// The other part of TElDNSWellKnownServiceRecord: the number of service bits the bitmap holds.
	/// </summary>
	public partial class TElDNSWellKnownServiceRecord : TElDNSResourceRecord
	{
		protected internal int GetCount()
		{
			return ((FBits != null) ? FBits.Length : 0) * 8;
		}
	}
}
