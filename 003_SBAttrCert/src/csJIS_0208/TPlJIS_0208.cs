/*
 * Supplies a table-based charset class that relies entirely on TPlTableCharset for behaviour and
 * adds only metaclass plumbing; it registers nothing and defines no aliases. Its MetaClass creates
 * the singleton once in a static constructor, exposes it through Instance, and builds TPlJIS_0208
 * objects via @new overloads matching the constructors.
 */
using System;

#pragma warning disable 1591

namespace csJIS_0208
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlJIS_0208 : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// fInstance is initialised before this read, because accessing it runs MetaClass's static
		/// constructor.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csJIS_0208.TPlJIS_0208.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlJIS_0208() : base()
		{
		}

		public TPlJIS_0208(int Shift) : base(Shift)
		{
		}

		public TPlJIS_0208(bool NoInit) : base(NoInit)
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
			/// <summary>
			/// Names the concrete type the metaclass stands for, overriding the base value.
			/// </summary>
			public override Type ActualType
			{
				get
				{
					return typeof(TPlJIS_0208);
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
				newRet = new TPlJIS_0208();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlJIS_0208(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlJIS_0208(NoInit);
				return newRet;
			}



		}
	}
}
