/*
 * Declares a table-based charset class with no static constructor, so nothing here adds it to the
 * global registry, and it overrides no alias, category or description method. It only ties the
 * class to its MetaClass singleton, whose @new overloads let code holding the metaclass build
 * instances with any of the three constructor signatures.
 */
using System;

#pragma warning disable 1591

namespace csISO_IR_165
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlISO_IR_165Data : SBChSConvBase.TPlTableCharset
	{
		/// <summary>
		/// Returns the static singleton, not a new metaclass per call.
		/// </summary>
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csISO_IR_165.TPlISO_IR_165Data.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlISO_IR_165Data() : base()
		{
		}

		public TPlISO_IR_165Data(int Shift) : base(Shift)
		{
		}

		public TPlISO_IR_165Data(bool NoInit) : base(NoInit)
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
					return typeof(TPlISO_IR_165Data);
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
				newRet = new TPlISO_IR_165Data();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlISO_IR_165Data(Shift);
				return newRet;
			}

			/// <summary>
			/// NoInit goes straight to the TPlTableCharset constructor.
			/// </summary>
			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlISO_IR_165Data(NoInit);
				return newRet;
			}



		}
	}
}
