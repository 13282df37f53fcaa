/*
 * Hands the CP1133 charset's MetaClass instance to SBChSConvBase registration once, and keeps its
 * name and category strings.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csCP1133;

namespace csCP1133
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SCP1133Category = "Southeast Asian";
		internal const String SCP1133 = "ISO-8 Lao (IBM)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			// Later calls skip registration, so calling Initialize repeatedly registers the
			// charset one time.
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlCP1133.MetaClass.Instance);
				bIsInit = true;
			}
		}
	}
}
