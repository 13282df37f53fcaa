/*
 * A TPlASCII-derived charset tied to a single MetaClass object. That object creates instances via
 * three @new overloads and is handed to RegisterCharset by the static constructor. GetMetaClass
 * returns the same object. Fixed strings give the aliases, the category and the description.
 */
using System;
using SBChSConvBase;

namespace csCP864
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP864 : TPlASCII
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
					return typeof(TPlCP864);
				}
			}
			/// <summary>
			/// fInstance is assigned here before any read of Instance, so the property does not
			/// yield null.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP864();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP864(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP864(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, on first construction of TPlCP864 or first access to its static members, but
		/// not when only MetaClass is used.
		/// </summary>
		static TPlCP864()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
            string result = "dos-864,ibm864,csIBM864,cp864,864";
			return result;
		}
		
        public override string GetCategory()
		{
            string result = "Arabic";
			return result;
		}
		
        public override string GetDescription()
		{
            string result = "DOS Arabic (IBM-864)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP864() : base()
		{
		}

		public TPlCP864(int Shift) : base(Shift)
		{
		}

		public TPlCP864(bool NoInit) : base(NoInit)
		{
		}
	}
}
