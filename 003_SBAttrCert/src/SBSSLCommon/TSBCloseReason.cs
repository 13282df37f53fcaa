using System;

namespace SBSSLCommon
{
	/// <summary>
	/// Why a connection was closed: an orderly close, an error, or an abort by the user.
	/// </summary>
	public enum TSBCloseReason
	{
		crClose,
		crError,
		crAbort
	}
}
