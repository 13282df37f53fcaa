/*
 * Hands the CP1006 charset's MetaClass instance to SBChSConvBase registration once, and keeps its
 * name and category strings.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csCP1006;

namespace csCP1006
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SCP1006Category = "South-West Asian";
		internal const String SCP1006 = "IBM AIX Pakistan (Urdu)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlCP1006.MetaClass.Instance);
				// Set only after registration, so if RegisterCharset throws, the next call
				// retries.
				bIsInit = true;
			}
		}
	}
}
