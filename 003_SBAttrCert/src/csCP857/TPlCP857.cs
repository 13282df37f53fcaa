using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP857
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP857 : TPlASCII
	{
		static TPlCP857()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP857.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "ibm857,ibm-857,cp857,857,csIBM857";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "South European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Turkish (IBM-857)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP857.MetaClass.fInstance; }

		public TPlCP857()
		{
		}

		public TPlCP857(int Shift) : base(Shift)
		{
		}

		public TPlCP857(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP857.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP857.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP857.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP857); }
			}

			public override object @new() { return new TPlCP857(); }

			public override object @new(int Shift) { return new TPlCP857(Shift); }

			public override object @new(bool NoInit) { return new TPlCP857(NoInit); }
		}
	}

}
