/*
 * A charset class on TPlASCII whose nested MetaClass singleton builds instances through @new
 * overloads matching its three constructors. The static constructor registers the singleton with
 * RegisterCharset, and GetMetaClass returns the same object, so the registry and the instances
 * share it. The rest of the overrides return fixed strings.
 */
using System;
using SBChSConvBase;

namespace csCP863
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP863 : TPlASCII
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
					return typeof(TPlCP863);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP863();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP863(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP863(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, before the first TPlCP863 is built or a static member is used. Touching
		/// MetaClass alone does not run it.
		/// </summary>
		static TPlCP863()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
            string result = "dos-863,ibm863,csIBM863,cp863,863";
			return result;
		}
		
        public override string GetCategory()
		{
            string result = "United States";
			return result;
		}
		
        public override string GetDescription()
		{
            string result = "DOS Canada F (IBM-863)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP863() : base()
		{
		}

		public TPlCP863(int Shift) : base(Shift)
		{
		}

		public TPlCP863(bool NoInit) : base(NoInit)
		{
		}
	}
}
