/*
 * Provides a table-based charset class with no registration and no alias, category or description
 * overrides, and leaves all behaviour to TPlTableCharset. Its MetaClass keeps one instance built
 * in a static constructor and creates TPlKS_X_1001 objects through @new overloads matching the
 * constructors.
 */
using System;

#pragma warning disable 1591

namespace csKS_X_1001
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlKS_X_1001 : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// This is a virtual override, so a TPlTableCharset reference to this class yields this
		/// metaclass rather than the base one.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csKS_X_1001.TPlKS_X_1001.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlKS_X_1001() : base()
		{
		}

		public TPlKS_X_1001(int Shift) : base(Shift)
		{
		}

		public TPlKS_X_1001(bool NoInit) : base(NoInit)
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
					return typeof(TPlKS_X_1001);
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
				newRet = new TPlKS_X_1001();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlKS_X_1001(Shift);
				return newRet;
			}

			/// <summary>
			/// Returns a new instance on each call, while the metaclass itself stays shared.
			/// </summary>
			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlKS_X_1001(NoInit);
				return newRet;
			}



		}
	}
}
