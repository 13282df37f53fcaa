using System;
using SBStringList;

namespace SBSASL
{
	/// <summary>
	/// The protection a SASL mechanism gives the data after authentication.
	/// </summary>
	public enum TSBSASLSecurityLevel
	{
		saslAuthOnly
	}

	/// <summary>
	/// Raised with the options a server challenge carries.
	/// </summary>
	public delegate void TSBSASLChallengeEvent(TElStringList Options);

	/// <summary>
	/// Asks the application for a value (user name, password ...) the mechanism needs.
	/// </summary>
	public delegate void TSBSASLGetValueEvent(string Name, out string Value);
}
