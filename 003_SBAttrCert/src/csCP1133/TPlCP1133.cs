/*
 * A TPlASCII-based charset whose single MetaClass object creates instances through three @new
 * overloads and is handed to RegisterCharset by the static constructor. GetMetaClass returns that
 * same object, so the registry and every instance share it. The overrides report fixed aliases, a
 * category and a description.
 */
using System;
using SBChSConvBase;

namespace csCP1133
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP1133 : TPlASCII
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
					return typeof(TPlCP1133);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP1133();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP1133(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP1133(NoInit);
			}
		}
		
		/// <summary>
		/// The C# runtime calls this once, before the first TPlCP1133 is created or a static member
		/// is read. Creating MetaClass alone does not register anything.
		/// </summary>
		static TPlCP1133()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "ibm-1133,cp1133,cp-1133,ibm1133,1133";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "Southeast Asian";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "ISO-8 Lao (IBM)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP1133() : base()
		{
		}

		public TPlCP1133(int Shift) : base(Shift)
		{
		}

		public TPlCP1133(bool NoInit) : base(NoInit)
		{
		}
	}
}
