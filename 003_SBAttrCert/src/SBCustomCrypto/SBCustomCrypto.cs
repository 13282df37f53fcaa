using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCustomCrypto
{
	/// <summary>
	/// How a key material writes its key: ksfRaw as the provider exports it, ksfPKCS8 wrapped.
	/// </summary>
	public enum TSBKeyStoreFormat
	{
		ksfRaw,
		ksfPKCS8
	}

	/// <summary>
	/// The common base of symmetric and public-key materials: a provider key (FKey) and the
	/// operations every material offers; the subclasses say what the key is.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElKeyMaterial : TSBDisposableBase
	{
		protected internal SBCryptoProv.TElCustomCryptoKey FKey;

		public TElKeyMaterial() : base()
		{
		}

		protected virtual int GetBits()
		{
			return 0;
		}

		protected virtual int GetAlgorithm()
		{
			return 0;
		}

		protected virtual bool GetValid()
		{
			return false;
		}

		public virtual void Generate(int Bits)
		{
			throw new SBCryptoProv.EElCryptoProviderError(88067, "Unsupported operation");
		}

		public virtual void Save(Stream Stream)
		{
			throw new SBCryptoProv.EElCryptoProviderError(88067, "Unsupported operation");
		}

		public virtual void Persistentiate()
		{
		}

		public virtual void Assign(TElKeyMaterial Source)
		{
			throw new SBCryptoProv.EElCryptoProviderError(88067, "Unsupported operation");
		}

		public virtual TElKeyMaterial Clone()
		{
			throw new SBCryptoProv.EElCryptoProviderError(88067, "Unsupported operation");
		}

		/// <summary>
		/// True when Source holds the same key (only its public part when PublicOnly is set).
		/// </summary>
		public virtual bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			return (Source != null) && (FKey != null) && (Source.FKey != null) && FKey.Equals(Source.FKey, PublicOnly, null);
		}

		public virtual void ClearSecret()
		{
		}

		public virtual void ClearPublic()
		{
		}

		public int Bits
		{
			get { return GetBits(); }
		}

		public bool Valid
		{
			get { return GetValid(); }
		}

		/// <summary>
		/// The provider key that holds the material.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoKey Key
		{
			get { return FKey; }
		}
	}
}
