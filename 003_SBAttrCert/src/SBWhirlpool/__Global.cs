namespace SBWhirlpool
{
	/// <summary>
	/// Holder class for this unit's globals (the unit's Unit class derives from it).
	/// </summary>
	public class __Global
	{
	}
}
