/*
 * A charset class on the TPlASCII base. Its nested MetaClass singleton creates instances through
 * @new overloads matching the three constructors. The static constructor registers that singleton
 * with RegisterCharset, and GetMetaClass returns the same object. The other overrides return fixed
 * alias, category and description strings.
 */
using System;
using SBChSConvBase;

namespace csCP855
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP855 : TPlASCII
	{
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : TPlASCII.MetaClass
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
					return typeof(TPlCP855);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP855();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP855(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP855(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, on the first TPlCP855 construction or the first static member access.
		/// Reaching the nested MetaClass alone does not trigger it.
		/// </summary>
		static TPlCP855()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
            string result = "ibm855,ibm-855,dos-855,cp855,855,csIBM855";
			return result;
		}
		
        public override string GetCategory()
		{
            string result = "Cyrillic";
			return result;
		}
		
        public override string GetDescription()
		{
            string result = "DOS Cyrillic (IBM-855)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP855() : base()
		{
		}

		public TPlCP855(int Shift) : base(Shift)
		{
		}

		public TPlCP855(bool NoInit) : base(NoInit)
		{
		}
	}
}
