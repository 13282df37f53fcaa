/*
 * A charset class derived from TPlASCII whose single MetaClass object acts as its factory. That
 * object is registered through RegisterCharset in the static constructor and is also returned by
 * GetMetaClass. The remaining overrides return fixed alias, category and description text.
 */
using System;
using SBChSConvBase;

namespace csCP856
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP856 : TPlASCII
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
					return typeof(TPlCP856);
				}
			}
			/// <summary>
			/// fInstance is set here before Instance can first be read, so Instance does not return
			/// null.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP856();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP856(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP856(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, when TPlCP856 is first constructed or a static member is first used, and not
		/// when only MetaClass is touched.
		/// </summary>
		static TPlCP856()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
            string result = "ibm856,ibm-856,cp856,856";
			return result;
		}
		
        public override string GetCategory()
		{
            string result = "Hebrew";
			return result;
		}
		
        public override string GetDescription()
		{
            string result = "Hebrew (IBM-856)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP856() : base()
		{
		}

		public TPlCP856(int Shift) : base(Shift)
		{
		}

		public TPlCP856(bool NoInit) : base(NoInit)
		{
		}
	}
}
