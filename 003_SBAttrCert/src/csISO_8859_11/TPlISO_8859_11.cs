/*
 * A charset class derived from TPlASCII whose nested MetaClass singleton creates instances through
 * three @new overloads. The static constructor registers the singleton with RegisterCharset, and
 * GetMetaClass returns the same object. The other overrides give a one-entry alias list, a
 * category and a description.
 */
using System;
using SBChSConvBase;

namespace csISO_8859_11
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlISO_8859_11 : TPlASCII
	{
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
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
					return typeof(TPlISO_8859_11);
				}
			}
			/// <summary>
			/// fInstance is set here before Instance is first read, so Instance does not return
			/// null.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlISO_8859_11();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlISO_8859_11(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlISO_8859_11(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, on the first TPlISO_8859_11 construction or the first static member access.
		/// Touching only MetaClass does not trigger it.
		/// </summary>
		static TPlISO_8859_11()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "iso-8859-11";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "South-West Asian";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "Thai (ISO-8859-11/TIS-620)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlISO_8859_11() : base()
		{
		}

		public TPlISO_8859_11(int Shift) : base(Shift)
		{
		}

		public TPlISO_8859_11(bool NoInit) : base(NoInit)
		{
		}
	}
}
