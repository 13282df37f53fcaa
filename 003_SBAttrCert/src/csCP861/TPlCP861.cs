using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP861
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP861 : TPlASCII
	{
		static TPlCP861()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP861.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "ibm861,cp-is,ibm-861,cp861,861,csIBM861";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Central European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Icelandic (IBM-861)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP861.MetaClass.fInstance; }

		public TPlCP861()
		{
		}

		public TPlCP861(int Shift) : base(Shift)
		{
		}

		public TPlCP861(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP861.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP861.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP861.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP861); }
			}

			public override object @new() { return new TPlCP861(); }

			public override object @new(int Shift) { return new TPlCP861(Shift); }

			public override object @new(bool NoInit) { return new TPlCP861(NoInit); }
		}
	}

}
