using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP850
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP850 : TPlASCII
	{
		static TPlCP850()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP850.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "ibm850,ibm-850,cp850,850,csPC850Multilingual";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Western European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Western European (IBM-850)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP850.MetaClass.fInstance; }

		public TPlCP850()
		{
		}

		public TPlCP850(int Shift) : base(Shift)
		{
		}

		public TPlCP850(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP850.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP850.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP850.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP850); }
			}

			public override object @new() { return new TPlCP850(); }

			public override object @new(int Shift) { return new TPlCP850(Shift); }

			public override object @new(bool NoInit) { return new TPlCP850(NoInit); }
		}
	}

}
