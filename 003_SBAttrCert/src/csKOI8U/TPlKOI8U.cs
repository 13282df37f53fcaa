/*
 * Defines a Ukrainian Cyrillic charset on TPlASCII whose static constructor registers it globally
 * and whose overrides return constant metadata. The nested MetaClass creates its one instance in a
 * static constructor, names TPlKOI8U as the concrete type, and exposes three @new factories so
 * that code holding only the metaclass can create instances.
 */
using System;

#pragma warning disable 1591

namespace csKOI8U
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlKOI8U : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Triggered by the first instance creation or static member access on TPlKOI8U, not by use
		/// of MetaClass alone.
		/// </summary>
		static TPlKOI8U()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlKOI8U.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Four comma-separated names after concatenation.
			GetAliasesRet = "koi8-u" + ",csKOI8U,koi8u,21866";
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
			GetDescriptionRet = "Cyrillic/Ukrainian (KOI8-U)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Reads the field directly; Instance would return the same object.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csKOI8U.TPlKOI8U.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlKOI8U() : base()
		{
		}

		public TPlKOI8U(int Shift) : base(Shift)
		{
		}

		public TPlKOI8U(bool NoInit) : base(NoInit)
		{
		}
		/// <summary>
		/// Hides TPlASCII.MetaClass, so the base class's Instance and this one return different
		/// objects.
		/// </summary>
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
					return typeof(TPlKOI8U);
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
				newRet = new TPlKOI8U();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlKOI8U(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlKOI8U(NoInit);
				return newRet;
			}



		}
	}
}
