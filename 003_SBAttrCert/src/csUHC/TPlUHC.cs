/*
 * Supplies a table-based charset class that neither registers itself nor overrides alias, category
 * or description, relying on TPlTableCharset for those. Its MetaClass keeps one static instance
 * and builds TPlUHC objects through @new overloads that mirror the three constructors.
 */
using System;

#pragma warning disable 1591

namespace csUHC
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlUHC : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Returns the field set in MetaClass's static constructor, which runs before the field is
		/// first read.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csUHC.TPlUHC.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlUHC() : base()
		{
		}

		public TPlUHC(int Shift) : base(Shift)
		{
		}

		public TPlUHC(bool NoInit) : base(NoInit)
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
			/// <summary>
			/// Overrides the base type report so that it names TPlUHC.
			/// </summary>
			public override Type ActualType
			{
				get
				{
					return typeof(TPlUHC);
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
				newRet = new TPlUHC();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlUHC(Shift);
				return newRet;
			}

			/// <summary>
			/// NoInit is forwarded unchanged to the TPlTableCharset constructor.
			/// </summary>
			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlUHC(NoInit);
				return newRet;
			}



		}
	}
}
