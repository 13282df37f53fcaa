/*
 * A TPlASCII-based charset with a single shared MetaClass object. That object builds instances via
 * @new overloads matching the constructors, is registered through RegisterCharset in the static
 * constructor, and is returned by GetMetaClass. The other overrides return fixed alias, category
 * and description strings.
 */
using System;
using SBChSConvBase;

namespace csHPRoman8
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlHPRoman8 : TPlASCII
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
					return typeof(TPlHPRoman8);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlHPRoman8();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlHPRoman8(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlHPRoman8(NoInit);
			}
		}
		
		/// <summary>
		/// C# calls this once, when TPlHPRoman8 is first constructed or a static member is first
		/// used. Using MetaClass alone does not register the charset.
		/// </summary>
		static TPlHPRoman8()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "hp-roman8,roman8,r8,csHPRoman8,X-roman8";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "Western European";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "HP Roman-8";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlHPRoman8() : base()
		{
		}

		public TPlHPRoman8(int Shift) : base(Shift)
		{
		}

		public TPlHPRoman8(bool NoInit) : base(NoInit)
		{
		}
	}
}
