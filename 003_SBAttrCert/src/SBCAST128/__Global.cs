using System.Runtime.InteropServices;

namespace SBCAST128
{
	/// <summary>
	/// The unit's own global class, which its Unit class inherits. The cipher's members are used
	/// nowhere in this library, so it declares none.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class __Global
	{
	}
}
