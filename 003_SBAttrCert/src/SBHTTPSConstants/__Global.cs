using System;

namespace SBHTTPSConstants
{
	public static class __Global
	{
		/// <summary>
		/// The request methods of RFC 2616, section 5.1.1, in its order; a request method
		/// number n names HTTPCommandStrings[n - 1].
		/// </summary>
		public static readonly string[] HTTPCommandStrings = new string[]
		{
			"OPTIONS",
			"GET",
			"HEAD",
			"POST",
			"PUT",
			"DELETE",
			"TRACE",
			"CONNECT"
		};
	}
}
