/*
 * A TPlASCII-derived charset tied to one MetaClass object that builds instances through @new
 * overloads matching its three constructors. The static constructor hands that object to
 * RegisterCharset, and GetMetaClass returns it, so the registry and the instances share one
 * meta-class. Fixed strings give aliases, category and description.
 */
using System;
using SBChSConvBase;

namespace csKOI8RU
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlKOI8RU : TPlASCII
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
					return typeof(TPlKOI8RU);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlKOI8RU();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlKOI8RU(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlKOI8RU(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, before the first TPlKOI8RU is built or a static member is read. Reaching only
		/// the nested MetaClass leaves it unrun.
		/// </summary>
		static TPlKOI8RU()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "koi8-ru,csKOI8RU,koi8ru";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "Cyrillic";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "Cyrillic/Russian-Belarusian-Ukrainian (KOI8-RU)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlKOI8RU() : base()
		{
		}

		public TPlKOI8RU(int Shift) : base(Shift)
		{
		}

		public TPlKOI8RU(bool NoInit) : base(NoInit)
		{
		}
	}
}
