using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP874
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP874 : TPlASCII
	{
		static TPlCP874()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP874.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "windows-874,cp874,dos-874,ibm874,tis-620,874";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "South-West Asian";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Thai (ISO-8859-11/TIS-620/Windows-874)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP874.MetaClass.fInstance; }

		public TPlCP874()
		{
		}

		public TPlCP874(int Shift) : base(Shift)
		{
		}

		public TPlCP874(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP874.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP874.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP874.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP874); }
			}

			public override object @new() { return new TPlCP874(); }

			public override object @new(int Shift) { return new TPlCP874(Shift); }

			public override object @new(bool NoInit) { return new TPlCP874(NoInit); }
		}
	}

}
