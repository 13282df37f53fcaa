using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP869
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP869 : TPlASCII
	{
		static TPlCP869()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP869.MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string __tmp_0 = "dos-869,ibm869,cp-gr,cp869,869,csIBM869";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "South European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Greek, Modern (IBM-869)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP869.MetaClass.fInstance; }

		public TPlCP869()
		{
		}

		public TPlCP869(int Shift) : base(Shift)
		{
		}

		public TPlCP869(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP869.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP869.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP869.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP869); }
			}

			public override object @new() { return new TPlCP869(); }

			public override object @new(int Shift) { return new TPlCP869(Shift); }

			public override object @new(bool NoInit) { return new TPlCP869(NoInit); }
		}
	}

}
