using System;

namespace SBUtils
{
	public partial class __Global
	{
		private static string FLicenseKey = "";

		/// <summary>
		/// Keeps the key it is given; it does not make a key pass CheckLicenseKey.
		/// </summary>
		public static void SetLicenseKey(string Key)
		{
			FLicenseKey = Key;
		}

		/// <summary>
		/// Guards the library's licensed operations. No key is made for this build, so no key
		/// passes and every call is refused with the library's base error.
		/// </summary>
		public static void CheckLicenseKey()
		{
			throw new ESecureBlackboxError("The license key is not valid; the operation is refused");
		}
	}
}
