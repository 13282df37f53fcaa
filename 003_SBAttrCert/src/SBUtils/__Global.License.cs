using System;

namespace SBUtils
{
	public partial class __Global
	{
		private static string FLicenseKey = "";

		/// <summary>
		/// Keeps the key; it is checked by CheckLicenseKey.
		/// </summary>
		public static void SetLicenseKey(string Key)
		{
			FLicenseKey = Key ?? "";
		}

		/// <summary>
		/// No key is made for this build, so no key passes: the check always refuses.
		/// </summary>
		public static void CheckLicenseKey()
		{
			throw new ESecureBlackboxError("License key is not valid");
		}
	}
}
