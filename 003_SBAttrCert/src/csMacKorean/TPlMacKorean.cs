/*
 * Provides the Mac Korean class over TPlTableCharset together with its MetaClass singleton, whose
 * three @new overloads forward to the three constructors. No registration or alias list is
 * declared here.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacKorean
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacKorean : SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacKorean.TPlMacKorean.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlTableCharset.MetaClass
		{
			/// <summary>
			/// Created once with MetaClass and returned by both Instance and GetMetaClass.
			/// </summary>
			internal static readonly TPlMacKorean.MetaClass fInstance = new TPlMacKorean.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacKorean); }
			}

			public override object @new()
			{
				return new TPlMacKorean();
			}

			public override object @new(int Shift)
			{
				return new TPlMacKorean(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacKorean(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Default construction ends in base(false) via this(false).
		/// </summary>
		public TPlMacKorean()
			: this(false)
		{

		}

		public TPlMacKorean(int Shift)
			: base(Shift)
		{

		}

		public TPlMacKorean(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
