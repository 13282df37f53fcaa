using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP862
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP862 : TPlASCII
	{
		static TPlCP862()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP862.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "dos-862,ibm862,cp862,862,csPC862LatinHebrew";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Hebrew";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Hebrew (IBM-862)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP862.MetaClass.fInstance; }

		public TPlCP862()
		{
		}

		public TPlCP862(int Shift) : base(Shift)
		{
		}

		public TPlCP862(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP862.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP862.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP862.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP862); }
			}

			public override object @new() { return new TPlCP862(); }

			public override object @new(int Shift) { return new TPlCP862(Shift); }

			public override object @new(bool NoInit) { return new TPlCP862(NoInit); }
		}
	}

}
