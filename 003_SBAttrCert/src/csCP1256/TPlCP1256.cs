using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP1256
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP1256 : TPlASCII
	{
		static TPlCP1256()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP1256.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "windows-1256,x-cp1256,cp1256,1256";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Arabic";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Arabic (Windows-1256)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP1256.MetaClass.fInstance; }

		public TPlCP1256()
		{
		}

		public TPlCP1256(int Shift) : base(Shift)
		{
		}

		public TPlCP1256(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP1256.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP1256.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP1256.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP1256); }
			}

			public override object @new() { return new TPlCP1256(); }

			public override object @new(int Shift) { return new TPlCP1256(Shift); }

			public override object @new(bool NoInit) { return new TPlCP1256(NoInit); }
		}
	}

}
