/*
 * Hands the Mac Gaelic charset's MetaClass instance to SBChSConvBase registration once, and keeps
 * its name and category strings.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csMacGaelic;

namespace csMacGaelic
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SMacGaelicCategory = "North European";
		internal const String SMacGaelic = "Gaelic (Mac)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			// Later calls skip registration, so calling Initialize repeatedly registers the
			// charset one time.
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlMacGaelic.MetaClass.Instance);
				bIsInit = true;
			}
		}
	}
}
