/*
 * Sets up an ASCII-derived charset in the South European category and registers its metaclass with
 * the global registry from the static constructor. All the metadata methods return constant
 * strings. The nested MetaClass pairs a single static instance with an ActualType of TPlISO_8859_9
 * and three @new overloads that construct the class with the given arguments.
 */
using System;

#pragma warning disable 1591

namespace csISO_8859_9
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlISO_8859_9 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Registration happens at most once, since a static constructor runs a single time.
		/// </summary>
		static TPlISO_8859_9()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlISO_8859_9.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Eight names in one comma-separated string, with the first concatenated onto the
			// rest.
			GetAliasesRet = "iso-8859-9" + ",csISOLatin5,ISO_8859-9,ISO_8859-9:1989,iso-ir-148,l5,latin5,28599";
			return GetAliasesRet;
		}


		public override string GetCategory()
		{
			string GetCategoryRet = default(string);
			GetCategoryRet = "South European";
			return GetCategoryRet;
		}


		public override string GetDescription()
		{
			string GetDescriptionRet = default(string);
			GetDescriptionRet = "Turkish (ISO-8859-9)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Returns the singleton created in MetaClass's static constructor.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csISO_8859_9.TPlISO_8859_9.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlISO_8859_9() : base()
		{
		}

		public TPlISO_8859_9(int Shift) : base(Shift)
		{
		}

		public TPlISO_8859_9(bool NoInit) : base(NoInit)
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
					return typeof(TPlISO_8859_9);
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
				newRet = new TPlISO_8859_9();
				return newRet;
			}

			/// <summary>
			/// Passes Shift unchanged to the TPlASCII constructor; this class adds no handling of
			/// its own.
			/// </summary>
			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_9(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_9(NoInit);
				return newRet;
			}



		}
	}
}
