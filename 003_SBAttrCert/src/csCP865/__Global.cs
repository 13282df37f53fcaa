/*
 * Hands the CP865 charset's MetaClass instance to SBChSConvBase registration once, and keeps its
 * name and category strings.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csCP865;

namespace csCP865
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SCP865Category = "North European";
		internal const String SCP865 = "DOS Nordic (IBM-865)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlCP865.MetaClass.Instance);
				// Set only after registration, so if RegisterCharset throws, the next call
				// retries.
				bIsInit = true;
			}
		}
	}
}
