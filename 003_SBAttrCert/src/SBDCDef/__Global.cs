using SBUtils;

namespace SBDCDef
{
	/// <summary>
	/// Defines routines for the distributed cryptography request factories.
	/// </summary>
	public static class __Global
	{
		internal const string SUnsupportedAuthRecVersion = "Unsupported AuthRec version";
		internal const string SRequestUnauthenticated = "Request unauthenticated";
		internal const string SBadAsyncState = "Bad or unsupported async state";

		internal static TElDCDefaultRequestFactory G_DefaultDCRequestFactory = null;

		/// <summary>
		/// Returns the default request factory, creating it on first use.
		/// </summary>
		/// <returns>Returns the default request factory instance.</returns>
		public static TElDCDefaultRequestFactory DefaultDCRequestFactory()
		{
			// Created lazily on first call. There is no lock here, so two threads that both see
			// null may each build a factory and one of them wins.
			if (G_DefaultDCRequestFactory == null)
			{
				G_DefaultDCRequestFactory = new TElDCDefaultRequestFactory();
			}
			TElDCDefaultRequestFactory result = G_DefaultDCRequestFactory;

			return result;
		}
	}
}
