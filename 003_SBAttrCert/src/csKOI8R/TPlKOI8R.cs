/*
 * Builds a Cyrillic charset on TPlASCII that enters the global charset registry from its static
 * constructor and describes itself with constant alias, category and description strings. Its
 * nested MetaClass keeps a single instance created on first access, reports TPlKOI8R as its type,
 * and creates objects through @new overloads that mirror the constructors.
 */
using System;

#pragma warning disable 1591

namespace csKOI8R
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlKOI8R : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Runs only on first use of TPlKOI8R, so a program that never uses the class never
		/// registers it.
		/// </summary>
		static TPlKOI8R()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlKOI8R.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Six comma-separated names with no spaces, with the first joined by concatenation.
			GetAliasesRet = "koi8-r" + ",csKOI8R,koi,koi8,koi8r,20866";
			return GetAliasesRet;
		}


		public override string GetCategory()
		{
			string GetCategoryRet = default(string);
			GetCategoryRet = "Cyrillic";
			return GetCategoryRet;
		}


		public override string GetDescription()
		{
			string GetDescriptionRet = default(string);
			GetDescriptionRet = "Cyrillic (KOI8-R)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Overrides the virtual member, so base-typed code gets this class's metaclass.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csKOI8R.TPlKOI8R.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlKOI8R() : base()
		{
		}

		public TPlKOI8R(int Shift) : base(Shift)
		{
		}

		public TPlKOI8R(bool NoInit) : base(NoInit)
		{
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly MetaClass fInstance;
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
					return typeof(TPlKOI8R);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public MetaClass() : base()
			{
			}
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlKOI8R();
				return newRet;
			}

			/// <summary>
			/// Shift is passed straight through to the constructor.
			/// </summary>
			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlKOI8R(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlKOI8R(NoInit);
				return newRet;
			}



		}
	}
}
