using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP437
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP437 : TPlASCII
	{
		static TPlCP437()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP437.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "ibm437,ibm-437,cp437,cspc8,codepage437,csPC8CodePage437,437";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "United States";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "United States (IBM-437)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP437.MetaClass.fInstance; }

		public TPlCP437()
		{
		}

		public TPlCP437(int Shift) : base(Shift)
		{
		}

		public TPlCP437(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP437.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP437.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP437.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP437); }
			}

			public override object @new() { return new TPlCP437(); }

			public override object @new(int Shift) { return new TPlCP437(Shift); }

			public override object @new(bool NoInit) { return new TPlCP437(NoInit); }
		}
	}

}
