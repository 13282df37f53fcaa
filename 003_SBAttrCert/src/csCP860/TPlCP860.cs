/*
 * A TPlASCII-based charset with one shared MetaClass object. That object creates instances through
 * three @new overloads, is passed to RegisterCharset by the static constructor, and is returned by
 * GetMetaClass. The overrides give fixed aliases, a category and a description.
 */
using System;
using SBChSConvBase;

namespace csCP860
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP860 : TPlASCII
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
					return typeof(TPlCP860);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP860();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP860(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP860(NoInit);
			}
		}
		
		/// <summary>
		/// C# runs this once, at the first construction of TPlCP860 or the first access to one of
		/// its static members. Using only the nested MetaClass does not trigger registration.
		/// </summary>
		static TPlCP860()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
            string result = "ibm860,ibm-860,cp860,860,csIBM860";
			return result;
		}
		
        public override string GetCategory()
		{
            string result = "South European";
			return result;
		}
		
        public override string GetDescription()
		{
            string result = "DOS Portuguese (IBM-860)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP860() : base()
		{
		}

		public TPlCP860(int Shift) : base(Shift)
		{
		}

		public TPlCP860(bool NoInit) : base(NoInit)
		{
		}
	}
}
