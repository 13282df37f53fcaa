using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCNS_11643_5
{
	/// <summary>
	/// One plane of CNS 11643 as 7-bit row and cell bytes; its table is that plane of the EUC-TW
	/// charmap.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlCNS_11643_5 : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Every instance reports the one MetaClass created in the static constructor.
		/// </summary>
		public override TPlCharset.MetaClass GetMetaClass() { return TPlCNS_11643_5.MetaClass.fInstance; }

		public TPlCNS_11643_5()
		{
		}

		public TPlCNS_11643_5(int Shift) : base(Shift)
		{
		}

		public TPlCNS_11643_5(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlCNS_11643_5.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCNS_11643_5.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCNS_11643_5.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				// ActualType names this class, not the base TPlTableCharset.
				get { return typeof(TPlCNS_11643_5); }
			}

			public override object @new() { return new TPlCNS_11643_5(); }

			public override object @new(int Shift) { return new TPlCNS_11643_5(Shift); }

			public override object @new(bool NoInit) { return new TPlCNS_11643_5(NoInit); }
		}
	}
}
