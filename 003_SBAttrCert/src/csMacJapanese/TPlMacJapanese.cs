/*
 * Supplies the Mac Japanese class on TPlTableCharset with its singleton MetaClass. No static
 * constructor, aliases, category or description are declared here, and default construction chains
 * to base(false).
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacJapanese
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacJapanese : SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacJapanese.TPlMacJapanese.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlMacJapanese.MetaClass fInstance = new TPlMacJapanese.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacJapanese); }
			}

			public override object @new()
			{
				return new TPlMacJapanese();
			}

			public override object @new(int Shift)
			{
				return new TPlMacJapanese(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacJapanese(NoInit);
			}

		}

		#endregion

		public TPlMacJapanese()
			: this(false)
		{

		}

		public TPlMacJapanese(int Shift)
			: base(Shift)
		{

		}

		public TPlMacJapanese(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
