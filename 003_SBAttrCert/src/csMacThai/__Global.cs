/*
 * Hands the Mac Thai charset's MetaClass instance to SBChSConvBase registration once, and keeps
 * its name and category strings.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csMacThai;

namespace csMacThai
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SMacThaiCategory = "South-West Asian";
		internal const String SMacThai = "Thai (Mac)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlMacThai.MetaClass.Instance);
				// Set only after registration, so if RegisterCharset throws, the next call
				// retries.
				bIsInit = true;
			}
		}
	}
}
