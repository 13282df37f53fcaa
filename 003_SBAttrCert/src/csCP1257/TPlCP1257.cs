using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP1257
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP1257 : TPlASCII
	{
		static TPlCP1257()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP1257.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "windows-1257,x-cp1257,cp1257,1257";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Central European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Baltic (Windows-1257)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP1257.MetaClass.fInstance; }

		public TPlCP1257()
		{
		}

		public TPlCP1257(int Shift) : base(Shift)
		{
		}

		public TPlCP1257(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP1257.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP1257.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP1257.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP1257); }
			}

			public override object @new() { return new TPlCP1257(); }

			public override object @new(int Shift) { return new TPlCP1257(Shift); }

			public override object @new(bool NoInit) { return new TPlCP1257(NoInit); }
		}
	}

}
