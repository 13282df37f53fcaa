/*
 * Declares empty __Global and Unit classes, with Unit deriving from __Global.
 */
using System.Runtime.InteropServices;

namespace SBOCSPStorage
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
