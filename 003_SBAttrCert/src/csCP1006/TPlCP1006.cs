/*
 * A charset class built on TPlASCII and tied to one shared MetaClass object. That object creates
 * instances through three @new overloads, one for each constructor. The static constructor passes
 * the object to RegisterCharset, and GetMetaClass returns it as well. The other overrides return
 * fixed alias, category and description text.
 */
using System;
using SBChSConvBase;

namespace csCP1006
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP1006 : TPlASCII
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
					return typeof(TPlCP1006);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP1006();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP1006(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP1006(NoInit);
			}
		}
		
		/// <summary>
		/// C# runs this once, on the first construction of TPlCP1006 or the first use of its static
		/// members. Using only the nested MetaClass does not trigger it.
		/// </summary>
		static TPlCP1006()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "x-ibm-1006,cp1006,ibm-1006,ibm1006,1006";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "South-West Asian";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "IBM AIX Pakistan (Urdu)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP1006() : base()
		{
		}

		public TPlCP1006(int Shift) : base(Shift)
		{
		}

		public TPlCP1006(bool NoInit) : base(NoInit)
		{
		}
	}
}
