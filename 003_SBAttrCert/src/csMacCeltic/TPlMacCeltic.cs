/*
 * A charset class on the TPlASCII base with a single MetaClass object as its factory. That object
 * is registered through RegisterCharset in the static constructor and is also returned by
 * GetMetaClass. The remaining overrides return fixed alias, category and description text.
 */
using System;
using SBChSConvBase;

namespace csMacCeltic
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlMacCeltic : TPlASCII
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
					return typeof(TPlMacCeltic);
				}
			}
			/// <summary>
			/// Assigns fInstance before any read of Instance, so the property does not return null.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlMacCeltic();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlMacCeltic(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlMacCeltic(NoInit);
			}
		}
		
		/// <summary>
		/// C# runs this once, at the first construction of TPlMacCeltic or the first access to its
		/// static members. Using only MetaClass does not trigger it.
		/// </summary>
		static TPlMacCeltic()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "x-mac-celtic,macceltic";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "Central European";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "Celtic (Mac)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlMacCeltic() : base()
		{
		}
		
		public TPlMacCeltic(int Shift) : base(Shift)
		{
		}
		
		public TPlMacCeltic(bool NoInit) : base(NoInit)
		{
		}
	}
}
