/*
 * Provides the GB-2312 class over TPlTableCharset together with its MetaClass singleton, whose
 * @new overloads forward to the three constructors. No registration, aliases or description are
 * declared here.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGB_2312
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlGB_2312 : SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csGB_2312.TPlGB_2312.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			/// <summary>
			/// Built once when MetaClass is initialised; GetMetaClass hands back this same object,
			/// so reference checks against it match every TPlGB_2312 instance.
			/// </summary>
			internal static readonly TPlGB_2312.MetaClass fInstance = new TPlGB_2312.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlGB_2312); }
			}

			public override object @new()
			{
				return new TPlGB_2312();
			}

			public override object @new(int Shift)
			{
				return new TPlGB_2312(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlGB_2312(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Takes the implicit base() path rather than base(false).
		/// </summary>
		public TPlGB_2312()
		{

		}

		public TPlGB_2312(int Shift)
			: base(Shift)
		{

		}

		public TPlGB_2312(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
