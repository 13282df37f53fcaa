using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP775
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP775 : TPlASCII
	{
		static TPlCP775()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP775.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "ibm775,ibm-775,cp775,csPC775Baltic,775";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Central European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Baltic (IBM-775)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP775.MetaClass.fInstance; }

		public TPlCP775()
		{
		}

		public TPlCP775(int Shift) : base(Shift)
		{
		}

		public TPlCP775(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP775.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP775.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP775.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP775); }
			}

			public override object @new() { return new TPlCP775(); }

			public override object @new(int Shift) { return new TPlCP775(Shift); }

			public override object @new(bool NoInit) { return new TPlCP775(NoInit); }
		}
	}

}
