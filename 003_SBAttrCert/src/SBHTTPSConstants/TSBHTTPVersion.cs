using System;

namespace SBHTTPSConstants
{
	/// <summary>
	/// The HTTP protocol version a client speaks.
	/// </summary>
	public enum TSBHTTPVersion
	{
		hvHTTP10,
		hvHTTP11
	}
}
