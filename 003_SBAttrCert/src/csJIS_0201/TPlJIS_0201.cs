/*
 * Derives a charset from TPlASCII without adding registration or descriptive strings, and
 * overrides only GetMetaClass. The nested MetaClass holds one instance built in its static
 * constructor and acts as a factory for TPlJIS_0201 through three @new overloads, one per
 * constructor.
 */
using System;

#pragma warning disable 1591

namespace csJIS_0201
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlJIS_0201 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Because this is virtual, code typed as TPlCharset can find the TPlJIS_0201 metaclass and
		/// use it to create more instances.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csJIS_0201.TPlJIS_0201.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlJIS_0201() : base()
		{
		}

		public TPlJIS_0201(int Shift) : base(Shift)
		{
		}

		public TPlJIS_0201(bool NoInit) : base(NoInit)
		{
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly MetaClass fInstance;
			/// <summary>
			/// Hides the inherited static Instance; TPlASCII.MetaClass.Instance still returns the
			/// base singleton.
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
					return typeof(TPlJIS_0201);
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
			/// Each call returns a new object.
			/// </summary>
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlJIS_0201();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlJIS_0201(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlJIS_0201(NoInit);
				return newRet;
			}



		}
	}
}
