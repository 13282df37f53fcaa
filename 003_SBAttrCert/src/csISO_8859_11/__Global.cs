/*
 * Hands the ISO-8859-11 charset's MetaClass instance to SBChSConvBase registration once, and keeps
 * its name and category strings.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csISO_8859_11;

namespace csISO_8859_11
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SISO_8859_11Category = "South-West Asian";
		internal const String SISO_8859_11 = "Thai (ISO-8859-11/TIS-620)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			// Later calls skip registration, so calling Initialize repeatedly registers the
			// charset one time.
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlISO_8859_11.MetaClass.Instance);
				bIsInit = true;
			}
		}
	}
}
