using System;

namespace SBHTTPSCommon
{
	/// <summary>
	/// Whether a client keeps its connection open between requests.
	/// </summary>
	public enum TSBHTTPKeepAlivePolicy
	{
		kapKeepAlivesEnabled,
		kapKeepAlivesDisabled
	}
}
