/*
 * Declares a table-based charset class with no static registration and no descriptive overrides;
 * it adds only constructors and a metaclass on top of TPlTableCharset. The nested MetaClass
 * creates its singleton once, exposes it via Instance, reports TPlShiftJISData as its type, and
 * forwards each @new overload to the matching constructor.
 */
using System;

#pragma warning disable 1591

namespace csShiftJIS
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlShiftJISData : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Every instance returns the same MetaClass object.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csShiftJIS.TPlShiftJISData.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlShiftJISData() : base()
		{
		}

		public TPlShiftJISData(int Shift) : base(Shift)
		{
		}

		public TPlShiftJISData(bool NoInit) : base(NoInit)
		{
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly MetaClass fInstance;
			/// <summary>
			/// Hides the base Instance; TPlTableCharset.MetaClass.Instance is a different object.
			/// </summary>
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
					return typeof(TPlShiftJISData);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public MetaClass() : base()
			{
			}
			/// <summary>
			/// Creates a new TPlShiftJISData on each call and returns it as object.
			/// </summary>
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlShiftJISData();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlShiftJISData(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlShiftJISData(NoInit);
				return newRet;
			}



		}
	}
}
