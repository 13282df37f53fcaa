/*
 * A charset class derived from TPlTableCharset. Its nested MetaClass singleton creates instances
 * through @new overloads that match the three constructors. The static constructor registers that
 * singleton with RegisterCharset, and GetMetaClass returns it. The other overrides report fixed
 * alias, category and description text.
 */
using System;
using SBChSConvBase;

namespace csCP875
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP875 : TPlTableCharset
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
					return typeof(TPlCP875);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP875();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP875(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP875(NoInit);
			}
		}
		
		/// <summary>
		/// C# runs this once, when TPlCP875 is first constructed or a static member is first read.
		/// The nested MetaClass alone does not trigger it.
		/// </summary>
		static TPlCP875()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
            string result = "ibm875,ibm-875,cp875,875";
			return result;
		}
		
        public override string GetCategory()
		{
            string result = "South European";
			return result;
		}
		
        public override string GetDescription()
		{
            string result = "Greek (IBM-875)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP875() : base()
		{
		}

		public TPlCP875(int Shift) : base(Shift)
		{
		}

		public TPlCP875(bool NoInit) : base(NoInit)
		{
		}
	}
}
