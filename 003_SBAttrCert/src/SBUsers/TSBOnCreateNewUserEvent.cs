namespace SBUsers
{
	/// <summary>
	/// Asked by TElUsers for each user it reads back from a file; returns the new, empty user
	/// object (of the caller's user class) that SetData then fills.
	/// </summary>
	public delegate TElCustomUser TSBOnCreateNewUserEvent();
}
