using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csBigFive
{
	/// <summary>
	/// Big5 codes (ASCII bytes and the double-byte codes); its table is the BIG5
	/// charmap.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlBigFive : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Every instance reports the one MetaClass created in the static constructor.
		/// </summary>
		public override TPlCharset.MetaClass GetMetaClass() { return TPlBigFive.MetaClass.fInstance; }

		public TPlBigFive()
		{
		}

		public TPlBigFive(int Shift) : base(Shift)
		{
		}

		public TPlBigFive(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlBigFive.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlBigFive.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlBigFive.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				// ActualType names this class, not the base TPlTableCharset.
				get { return typeof(TPlBigFive); }
			}

			public override object @new() { return new TPlBigFive(); }

			public override object @new(int Shift) { return new TPlBigFive(Shift); }

			public override object @new(bool NoInit) { return new TPlBigFive(NoInit); }
		}
	}
}
