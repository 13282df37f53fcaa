/*
 * Declares an empty Unit class deriving from __Global for SBCAST128.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
namespace SBCAST128
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
