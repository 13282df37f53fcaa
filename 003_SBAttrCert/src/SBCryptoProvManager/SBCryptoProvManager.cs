using System;
using System.Runtime.InteropServices;
using SBCryptoProv;

namespace SBCryptoProvManager
{
	/// <summary>
	/// The process-wide provider manager.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		private static TElCustomCryptoProviderManager FDefaultManager;
		private static readonly object FLock = new object();

		/// <summary>
		/// The manager made on first use, with the built-in provider registered as its default.
		/// </summary>
		public static TElCustomCryptoProviderManager DefaultCryptoProviderManager()
		{
			lock (FLock)
			{
				if (FDefaultManager == null)
				{
					TElCustomCryptoProviderManager Manager = new TElCustomCryptoProviderManager();
					Manager.DefaultCryptoProvider = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
					FDefaultManager = Manager;
					SBUtils.__Global.RegisterGlobalObject(FDefaultManager);
				}
				return FDefaultManager;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
