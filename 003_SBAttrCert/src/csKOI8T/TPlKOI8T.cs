/*
 * Registers a Cyrillic charset derived from TPlASCII with the global registry when the class is
 * first used, and reports its single alias, category and description as constants. Its MetaClass
 * holds one static instance, gives TPlKOI8T as the actual type, and forwards each @new overload to
 * the constructor with the same parameters.
 */
using System;

#pragma warning disable 1591

namespace csKOI8T
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlKOI8T : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Passes MetaClass.Instance; reading it first runs MetaClass's static constructor, so the
		/// singleton already exists at this point.
		/// </summary>
		static TPlKOI8T()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlKOI8T.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// The list holds one name, so it contains no comma.
			GetAliasesRet = "koi8-t";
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
			GetDescriptionRet = "Cyrillic/Tajik (KOI8-T)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Returns fInstance, the same object the static constructor registered.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csKOI8T.TPlKOI8T.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlKOI8T() : base()
		{
		}

		public TPlKOI8T(int Shift) : base(Shift)
		{
		}

		public TPlKOI8T(bool NoInit) : base(NoInit)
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
					return typeof(TPlKOI8T);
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
				newRet = new TPlKOI8T();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlKOI8T(Shift);
				return newRet;
			}

			/// <summary>
			/// NoInit is handed to the TPlASCII constructor unchanged.
			/// </summary>
			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlKOI8T(NoInit);
				return newRet;
			}



		}
	}
}
