/*
 * Registers a Hebrew charset built on TPlASCII in the global registry from its static constructor,
 * and gives constant alias, category and description values. The nested MetaClass supplies a
 * single shared instance, names TPlMacHebrew as the type it represents, and builds objects via
 * @new overloads that each call the constructor with the same argument.
 */
using System;

#pragma warning disable 1591

namespace csMacHebrew
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlMacHebrew : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Reading MetaClass.Instance runs MetaClass's static constructor first, so the registered
		/// value is the created singleton.
		/// </summary>
		static TPlMacHebrew()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlMacHebrew.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Three comma-separated names once concatenated.
			GetAliasesRet = "x-mac-hebrew" + ",10005,machebrew";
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
			GetDescriptionRet = "Hebrew (Mac)";
			return GetDescriptionRet;
		}


		/// <summary>
		/// Returns fInstance, the object passed to RegisterCharset.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csMacHebrew.TPlMacHebrew.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlMacHebrew() : base()
		{
		}

		public TPlMacHebrew(int Shift) : base(Shift)
		{
		}

		public TPlMacHebrew(bool NoInit) : base(NoInit)
		{
		}
		/// <summary>
		/// Its public constructor allows extra metaclass objects, but only fInstance is returned by
		/// Instance and GetMetaClass.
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
					return typeof(TPlMacHebrew);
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
				newRet = new TPlMacHebrew();
				return newRet;
			}

			/// <summary>
			/// Shift reaches the TPlASCII constructor unchanged.
			/// </summary>
			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlMacHebrew(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlMacHebrew(NoInit);
				return newRet;
			}



		}
	}
}
