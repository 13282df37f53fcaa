using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	// The parameterless forms the classes' MetaClass.@new() makes: the default provider and the
	// class's default algorithm.
	public partial class TElGOST94PublicKeyCrypto
	{
		public TElGOST94PublicKeyCrypto() : this((TElCustomCryptoProvider)null)
		{
		}
	}

	public partial class TElElGamalPublicKeyCrypto
	{
		public TElElGamalPublicKeyCrypto() : this((TElCustomCryptoProvider)null)
		{
		}
	}

	public partial class TElDHPublicKeyCrypto
	{
		public TElDHPublicKeyCrypto() : this((TElCustomCryptoProvider)null)
		{
		}
	}

	public partial class TElSRPKeyMaterial
	{
		public TElSRPKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}
	}

	public partial class TElElGamalKeyMaterial
	{
		public TElElGamalKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		/// <summary>
		/// Drops the key: both its public and its secret part.
		/// </summary>
		public void Clear()
		{
			FKey.ClearSecret();
			FKey.ClearPublic();
		}
	}

	public partial class TElSRPPublicKeyCrypto
	{
		public TElSRPPublicKeyCrypto() : this((TElCustomCryptoProvider)null)
		{
		}
	}

	public partial class TElGOST94KeyMaterial
	{
		public TElGOST94KeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		/// <summary>
		/// Drops the key: both its public and its secret part.
		/// </summary>
		public void Clear()
		{
			FKey.ClearSecret();
			FKey.ClearPublic();
		}
	}
}
