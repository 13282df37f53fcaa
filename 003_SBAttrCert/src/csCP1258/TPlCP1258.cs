using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP1258
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP1258 : TPlASCII
	{
		static TPlCP1258()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP1258.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "windows-1258,x-cp1258,cp1258,1258";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "South-West Asian";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Vietnamese (Windows-1258)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP1258.MetaClass.fInstance; }

		public TPlCP1258()
		{
		}

		public TPlCP1258(int Shift) : base(Shift)
		{
		}

		public TPlCP1258(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP1258.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP1258.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP1258.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP1258); }
			}

			public override object @new() { return new TPlCP1258(); }

			public override object @new(int Shift) { return new TPlCP1258(Shift); }

			public override object @new(bool NoInit) { return new TPlCP1258(NoInit); }
		}
	}

}
