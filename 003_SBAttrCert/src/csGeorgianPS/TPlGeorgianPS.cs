/*
 * A charset class on TPlASCII whose one MetaClass object creates instances through three @new
 * overloads. The static constructor passes that object to RegisterCharset, and GetMetaClass
 * returns the same object. Aliases, category and description are fixed strings; the alias list has
 * a single entry.
 */
using System;
using SBChSConvBase;

namespace csGeorgianPS
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlGeorgianPS : TPlASCII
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
					return typeof(TPlGeorgianPS);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlGeorgianPS();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlGeorgianPS(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlGeorgianPS(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, at the first construction of TPlGeorgianPS or the first use of its static
		/// members. Touching only the nested MetaClass does not trigger it.
		/// </summary>
		static TPlGeorgianPS()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "georgian-ps";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "South European";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "Georgian (PS)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlGeorgianPS() : base()
		{
		}

		public TPlGeorgianPS(int Shift) : base(Shift)
		{
		}

		public TPlGeorgianPS(bool NoInit) : base(NoInit)
		{
		}
	}
}
