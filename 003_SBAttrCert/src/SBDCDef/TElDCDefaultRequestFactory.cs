using System.Runtime.InteropServices;
using SBUtils;

namespace SBDCDef
{
	/// <summary>
	/// The request factory DefaultDCRequestFactory hands out; the present files make it and ask
	/// nothing more of it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCDefaultRequestFactory : TSBDisposableBase
	{
		public TElDCDefaultRequestFactory() : base()
		{
		}
	}
}
