/*
 * Provides a table-based charset in the Hebrew category that adds itself to the global charset
 * registry the first time the class is used. Its overrides return constant strings. Its nested
 * MetaClass acts as a factory: it holds one static instance, reports an ActualType of TPlCP424,
 * and has three @new overloads matching the no-argument, Shift and NoInit constructors.
 */
using System;

#pragma warning disable 1591

namespace csCP424
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP424 : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Reading MetaClass.Instance here first runs the nested class's static constructor, so a
		/// non-null singleton is registered.
		/// </summary>
		static TPlCP424()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP424.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Seven comma-separated names, with the first joined on by concatenation.
			GetAliasesRet = "x-ebcdic-hebrew" + ",ibm-424,cp424,ibm424,424,ebcdic-cp-he,csIBM424";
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
			GetDescriptionRet = "IBM EBCDIC Israel (Hebrew)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Uses fInstance rather than the Instance property; both give the one singleton.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csCP424.TPlCP424.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlCP424() : base()
		{
		}

		public TPlCP424(int Shift) : base(Shift)
		{
		}

		public TPlCP424(bool NoInit) : base(NoInit)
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
					return typeof(TPlCP424);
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
			/// Returns object, so callers holding only the metaclass must cast the result to
			/// TPlCP424 or a base type.
			/// </summary>
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlCP424();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlCP424(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlCP424(NoInit);
				return newRet;
			}



		}
	}
}
