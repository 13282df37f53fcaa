/*
 * A TPlTableCharset-derived class that supplies only a MetaClass factory and the GetMetaClass link
 * to it. It has no static constructor and overrides no alias, category or description, so nothing
 * in this class registers it or names it.
 */
using System;
using SBChSConvBase;

namespace csCP950Data
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP950Data : TPlTableCharset
	{
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : TPlTableCharset.MetaClass
		{
			internal static readonly MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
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
					return typeof(TPlCP950Data);
				}
			}
			/// <summary>
			/// Sets fInstance before Instance can first be read, so Instance does not return null.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP950Data();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP950Data(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP950Data(NoInit);
			}
		}
		
        /// <summary>
        /// Returns the same shared MetaClass object for every instance.
        /// </summary>
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP950Data() : base()
		{
		}

		public TPlCP950Data(int Shift) : base(Shift)
		{
		}

		public TPlCP950Data(bool NoInit) : base(NoInit)
		{
		}
	}
}
