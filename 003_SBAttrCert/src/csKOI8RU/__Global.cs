/*
 * Hands the KOI8-RU charset's MetaClass instance to SBChSConvBase registration once, and keeps its
 * name string.
 */
using System;

using System.Runtime.InteropServices;

using SBChSConvBase;
using csKOI8RU;

namespace csKOI8RU
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	static public class __Global
	{
		internal const String SKOI8RU = "Cyrillic/Russian-Belarusian-Ukrainian (KOI8-RU)";

		static internal bool bIsInit = false;
		public static void Initialize()
		{
			if (!bIsInit)
			{
				SBChSConvBase.__Global.RegisterCharset(TPlKOI8RU.MetaClass.Instance);
				// Set only after registration, so if RegisterCharset throws, the next call
				// retries.
				bIsInit = true;
			}
		}
	}
}
