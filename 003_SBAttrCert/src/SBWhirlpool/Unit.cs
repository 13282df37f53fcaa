/*
 * Declares an empty Unit class that derives from __Global.
 */
using System.Runtime.InteropServices;

namespace SBWhirlpool
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
