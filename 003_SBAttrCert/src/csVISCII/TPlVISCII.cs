/*
 * Sets up a Vietnamese table-based charset that registers its metaclass with
 * SBChSConvBase.__Global.RegisterCharset on first use of the class, and reports constant alias,
 * category and description strings. The nested MetaClass holds the shared instance, gives
 * TPlVISCII as its actual type, and builds new objects through three @new overloads matching the
 * constructors.
 */
using System;

#pragma warning disable 1591

namespace csVISCII
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlVISCII : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Runs once, before the first instance or static member of TPlVISCII is used; using
		/// MetaClass alone does not run it.
		/// </summary>
		static TPlVISCII()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlVISCII.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Three names, comma-separated, after concatenation.
			GetAliasesRet = "viscii" + ",csVISCII,viscii1.1-1";
			return GetAliasesRet;
		}


		public override string GetCategory()
		{
			string GetCategoryRet = default(string);
			GetCategoryRet = "South-West Asian";
			return GetCategoryRet;
		}


		public override string GetDescription()
		{
			string GetDescriptionRet = default(string);
			GetDescriptionRet = "Vietnamese (VISCII)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// The same object is returned for every instance.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csVISCII.TPlVISCII.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlVISCII() : base()
		{
		}

		public TPlVISCII(int Shift) : base(Shift)
		{
		}

		public TPlVISCII(bool NoInit) : base(NoInit)
		{
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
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
					return typeof(TPlVISCII);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public MetaClass() : base()
			{
			}
			/// <summary>
			/// Returns object, so callers cast the result to the charset type they need.
			/// </summary>
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlVISCII();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlVISCII(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlVISCII(NoInit);
				return newRet;
			}



		}
	}
}
