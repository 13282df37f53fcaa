using System.Runtime.InteropServices;
using SBUtils;

namespace SBDCStateStorage
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElDCStateStorageError : ESecureBlackboxError
	{
		public EElDCStateStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
