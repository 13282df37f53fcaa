using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCNS_11643_2
{
#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCNS_11643_2 : SBChSConvBase.TPlTableCharset
	{			
		public override TPlCharset.MetaClass GetMetaClass() { return TPlCNS_11643_2.MetaClass.fInstance; } 

		public TPlCNS_11643_2()
		{
		}

		public TPlCNS_11643_2(int Shift) : base(Shift)
		{
		}

		public TPlCNS_11643_2(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlCNS_11643_2.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCNS_11643_2.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCNS_11643_2.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCNS_11643_2); }
			}

			public override object @new() { return new TPlCNS_11643_2(); }

			public override object @new(int Shift) { return new TPlCNS_11643_2(Shift); }

			public override object @new(bool NoInit) { return new TPlCNS_11643_2(NoInit); }
		}
	}

}
