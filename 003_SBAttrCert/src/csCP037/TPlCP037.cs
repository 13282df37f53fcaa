/*
 * Defines a table-based charset that registers its metaclass singleton with
 * SBChSConvBase.__Global.RegisterCharset from its static constructor, and reports a fixed alias
 * list, category and description. The nested MetaClass keeps one shared instance, names TPlCP037
 * as its concrete type, and creates objects through @new overloads that pass their argument to the
 * matching constructor.
 */
using System;

#pragma warning disable 1591

namespace csCP037
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP037 : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Runs once, when TPlCP037 itself is first used. Reading only the nested MetaClass does
		/// not trigger it, so registration waits until the outer type is used.
		/// </summary>
		static TPlCP037()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP037.MetaClass.Instance);
		}

		/// <summary>
		/// The aliases form one comma-separated string with no spaces between entries.
		/// </summary>
		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			GetAliasesRet = "ibm037" + ",ebcdic-cp-us,ebcdic-cp-ca,ebcdic-cp-wt,ebcdic-cp-nl,cp37,cp037,cpibm37,csIBM037,ccsid-37,ebdic-037,codepage037,037";
			return GetAliasesRet;
		}


		public override string GetCategory()
		{
			string GetCategoryRet = default(string);
			GetCategoryRet = "United States";
			return GetCategoryRet;
		}


		public override string GetDescription()
		{
			string GetDescriptionRet = default(string);
			GetDescriptionRet = "IBM US/Canada (IBM-037)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Returns the same object as MetaClass.Instance, and that object is shared by every
		/// instance.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csCP037.TPlCP037.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlCP037() : base()
		{
		}

		public TPlCP037(int Shift) : base(Shift)
		{
		}

		public TPlCP037(bool NoInit) : base(NoInit)
		{
		}
		/// <summary>
		/// Hides the base MetaClass rather than overriding it, so
		/// TPlTableCharset.MetaClass.Instance still returns the base singleton.
		/// </summary>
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
					return typeof(TPlCP037);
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
				newRet = new TPlCP037();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlCP037(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlCP037(NoInit);
				return newRet;
			}



		}
	}
}
