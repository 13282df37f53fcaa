using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBHashFunction
{
	/// <summary>
	/// A digest computed by a crypto provider (the given one, or the one the default manager
	/// picks for the algorithm): Update adds data, Finish returns the digest and starts a new one.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElHashFunction : TSBDisposableBase
	{
		protected int FAlgorithm;
		protected TElCustomCryptoProvider FCryptoProvider;
		protected TElCustomCryptoContext FContext;

		public TElHashFunction(int Algorithm, TElCustomCryptoProvider CryptoProvider) : base()
		{
			FAlgorithm = Algorithm;
			FCryptoProvider = CryptoProvider ?? SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(Algorithm, 0);
			Reset();
		}

		/// <summary>
		/// Drops the data given so far.
		/// </summary>
		public void Reset()
		{
			if (FContext != null)
				FCryptoProvider.ReleaseCryptoContext(ref FContext);
			FContext = FCryptoProvider.HashInit(FAlgorithm, null, null, null, null);
		}

		public void Update(byte[] Buffer)
		{
			FCryptoProvider.HashUpdate(FContext, Buffer, 0, (Buffer != null) ? Buffer.Length : 0, null, null, null);
		}

		public byte[] Finish()
		{
			byte[] Result = FCryptoProvider.HashFinal(FContext, null, null, null);
			Reset();
			return Result;
		}

		/// <summary>
		/// The digest of Count bytes of Buffer from Start.
		/// </summary>
		public static byte[] Hash(int Algorithm, byte[] Buffer, int Start, int Count)
		{
			TElHashFunction H = new TElHashFunction(Algorithm, null);
			try
			{
				H.FCryptoProvider.HashUpdate(H.FContext, Buffer, Start, Count, null, null, null);
				return H.Finish();
			}
			finally
			{
				H.Destroy();
			}
		}

		public override void Destroy()
		{
			if (FContext != null)
				FCryptoProvider.ReleaseCryptoContext(ref FContext);
			base.Destroy();
		}
	}
}
