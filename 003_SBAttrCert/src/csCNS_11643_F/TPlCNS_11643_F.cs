using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCNS_11643_F
{
	/// <summary>
	/// One plane of CNS 11643 as 7-bit row and cell bytes; its table is that plane of the EUC-TW
	/// charmap.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlCNS_11643_F : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Every instance returns the one shared MetaClass built by the static constructor below,
		/// never a new one.
		/// </summary>
		public override TPlCharset.MetaClass GetMetaClass() { return TPlCNS_11643_F.MetaClass.fInstance; }

		public TPlCNS_11643_F()
		{
		}

		public TPlCNS_11643_F(int Shift) : base(Shift)
		{
		}

		public TPlCNS_11643_F(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlCNS_11643_F.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCNS_11643_F.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCNS_11643_F.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCNS_11643_F); }
			}

			public override object @new() { return new TPlCNS_11643_F(); }

			public override object @new(int Shift) { return new TPlCNS_11643_F(Shift); }

			public override object @new(bool NoInit) { return new TPlCNS_11643_F(NoInit); }
		}
	}
}
