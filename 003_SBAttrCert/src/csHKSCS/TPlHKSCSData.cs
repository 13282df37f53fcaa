/*
 * Provides the HKSCS data class over TPlTableCharset and its singleton MetaClass. The three @new
 * overloads map one to one onto the three constructors, and GetMetaClass returns that singleton.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csHKSCS
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlHKSCSData: SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csHKSCS.TPlHKSCSData.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlHKSCSData.MetaClass fInstance = new TPlHKSCSData.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlHKSCSData); }
			}

			public override object @new()
			{
				return new TPlHKSCSData();
			}

			public override object @new(int Shift)
			{
				return new TPlHKSCSData(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlHKSCSData(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Implicitly calls the base parameterless constructor.
		/// </summary>
		public TPlHKSCSData()
		{

		}

		public TPlHKSCSData(int Shift)
			: base(Shift)
		{

		}

		public TPlHKSCSData(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
