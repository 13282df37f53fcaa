/*
 * Adds a charset class over TPlTableCharset that contributes only constructors and a metaclass: it
 * has no static registration and no alias, category or description overrides. The nested MetaClass
 * owns one shared instance and turns each @new overload into a call to the constructor with the
 * same argument.
 */
using System;

#pragma warning disable 1591

namespace csJIS_0212
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlJIS_0212 : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Returns the shared metaclass, so all TPlJIS_0212 objects report the same one.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csJIS_0212.TPlJIS_0212.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlJIS_0212() : base()
		{
		}

		/// <summary>
		/// Shift is forwarded to TPlTableCharset unchanged.
		/// </summary>
		public TPlJIS_0212(int Shift) : base(Shift)
		{
		}

		public TPlJIS_0212(bool NoInit) : base(NoInit)
		{
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly MetaClass fInstance;
			new public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			public override Type ActualType
			{
				get
				{
					return typeof(TPlJIS_0212);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public MetaClass() : base()
			{
			}
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlJIS_0212();
				return newRet;
			}

			/// <summary>
			/// Returned as object, so callers cast it to TPlJIS_0212 or a base type.
			/// </summary>
			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlJIS_0212(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlJIS_0212(NoInit);
				return newRet;
			}



		}
	}
}
