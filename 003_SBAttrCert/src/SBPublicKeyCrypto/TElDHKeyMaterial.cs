using System;
using System.Runtime.InteropServices;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Diffie-Hellman key material (algorithm 29703): the provider key holds P, G, the private X
	/// and the peer's public value (SB_KEYPROP_DH_*).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDHKeyMaterial : TElPublicKeyMaterial
	{
		public TElDHKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			// Load and Save forward to FKey, so every constructor creates the DH key before any of
			// them can run.
			FKey = FProvider.CreateKey(SBConstants.__Global.SB_ALGORITHM_PK_DH, 0, null);
		}

		public TElDHKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			FKey = FProvider.CreateKey(SBConstants.__Global.SB_ALGORITHM_PK_DH, 0, null);
		}

		/// <summary>
		/// The cast picks the single-provider constructor, since a bare null would match both it
		/// and the manager overload.
		/// </summary>
		public TElDHKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElDHKeyMaterial.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			internal static readonly new TElDHKeyMaterial.MetaClass fInstance = new TElDHKeyMaterial.MetaClass();

			public override Type ActualType
			{
				get { return typeof(TElDHKeyMaterial); }
			}

			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElDHKeyMaterial(Prov);
			}

			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElDHKeyMaterial(Manager, Prov);
			}

			public override object @new()
			{
				return new TElDHKeyMaterial();
			}
		}
	}

	public partial class TElECKeyMaterial
	{
		/// <summary>
		/// The cast makes null pick the provider overload rather than another single-argument
		/// constructor.
		/// </summary>
		public TElECKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}
	}

	public partial class TElGOST2001KeyMaterial
	{
		public TElGOST2001KeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}
	}
}
