using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP1255
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP1255 : TPlASCII
	{
		static TPlCP1255()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP1255.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "windows-1255,x-cp1255,cp1255,1255";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Hebrew";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Hebrew (Windows-1255)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP1255.MetaClass.fInstance; }

		public TPlCP1255()
		{
		}

		public TPlCP1255(int Shift) : base(Shift)
		{
		}

		public TPlCP1255(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP1255.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP1255.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP1255.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP1255); }
			}

			public override object @new() { return new TPlCP1255(); }

			public override object @new(int Shift) { return new TPlCP1255(Shift); }

			public override object @new(bool NoInit) { return new TPlCP1255(NoInit); }
		}
	}

}
