using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGB_18030
{
#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlGB_18030Data : SBChSConvBase.TPlTableCharset
	{			
		public override TPlCharset.MetaClass GetMetaClass() { return TPlGB_18030Data.MetaClass.fInstance; } 

		public TPlGB_18030Data()
		{
		}

		public TPlGB_18030Data(int Shift) : base(Shift)
		{
		}

		public TPlGB_18030Data(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlGB_18030Data.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlGB_18030Data.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlGB_18030Data.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlGB_18030Data); }
			}

			public override object @new() { return new TPlGB_18030Data(); }

			public override object @new(int Shift) { return new TPlGB_18030Data(Shift); }

			public override object @new(bool NoInit) { return new TPlGB_18030Data(NoInit); }
		}
	}

}
