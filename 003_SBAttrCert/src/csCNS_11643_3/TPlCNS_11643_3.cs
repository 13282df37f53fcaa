using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCNS_11643_3
{
#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCNS_11643_3 : SBChSConvBase.TPlTableCharset
	{			
		public override TPlCharset.MetaClass GetMetaClass() { return TPlCNS_11643_3.MetaClass.fInstance; } 

		public TPlCNS_11643_3()
		{
		}

		public TPlCNS_11643_3(int Shift) : base(Shift)
		{
		}

		public TPlCNS_11643_3(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlCNS_11643_3.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCNS_11643_3.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCNS_11643_3.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCNS_11643_3); }
			}

			public override object @new() { return new TPlCNS_11643_3(); }

			public override object @new(int Shift) { return new TPlCNS_11643_3(Shift); }

			public override object @new(bool NoInit) { return new TPlCNS_11643_3(NoInit); }
		}
	}

}
