/*
 * Supplies the class and metaclass hooks for a charset built on TPlTableCharset. It declares no
 * static constructor, aliases, category or description, so everything else comes from the base.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGBK
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlGBKData: SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csGBK.TPlGBKData.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlGBKData.MetaClass fInstance = new TPlGBKData.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlGBKData); }
			}

			public override object @new()
			{
				return new TPlGBKData();
			}

			public override object @new(int Shift)
			{
				return new TPlGBKData(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlGBKData(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Calls TPlTableCharset's parameterless constructor implicitly instead of chaining to the
		/// bool overload.
		/// </summary>
		public TPlGBKData()
		{

		}

		public TPlGBKData(int Shift)
			: base(Shift)
		{

		}

		public TPlGBKData(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
