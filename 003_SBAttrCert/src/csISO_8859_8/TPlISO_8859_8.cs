/*
 * Declares an ASCII-derived charset that is registered under its metaclass when the class is first
 * used, and that describes itself through fixed alias, category and description strings. Its
 * nested MetaClass supplies the shared metaclass object, names TPlISO_8859_8 as the type it
 * builds, and offers @new factories that forward to the three constructors. TPlISO_8859_8i derives
 * from both the class and its MetaClass.
 */
using System;

#pragma warning disable 1591

namespace csISO_8859_8
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlISO_8859_8 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_8()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlISO_8859_8.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// The three literals concatenate into a single comma-separated list of eight names.
			GetAliasesRet = "iso-8859-8" + ",csISOLatinHebrew,hebrew" + ",ISO_8859-8,ISO_8859-8:1988,iso-ir-138,visual,28598";
			return GetAliasesRet;
		}


		public override string GetCategory()
		{
			string GetCategoryRet = default(string);
			GetCategoryRet = "Hebrew";
			return GetCategoryRet;
		}


		public override string GetDescription()
		{
			string GetDescriptionRet = default(string);
			GetDescriptionRet = "Hebrew-Visual (ISO-8859-8)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// This is virtual, so a TPlISO_8859_8i instance reports its own metaclass instead of this
		/// one.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csISO_8859_8.TPlISO_8859_8.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlISO_8859_8() : base()
		{
		}

		public TPlISO_8859_8(int Shift) : base(Shift)
		{
		}

		public TPlISO_8859_8(bool NoInit) : base(NoInit)
		{
		}
		/// <summary>
		/// The constructor is public, so further MetaClass objects can be created besides
		/// fInstance, but fInstance is the one passed to the registry.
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
					return typeof(TPlISO_8859_8);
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
				newRet = new TPlISO_8859_8();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_8(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_8(NoInit);
				return newRet;
			}



		}
	}
}
