using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP866
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP866 : TPlASCII
	{
		static TPlCP866()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP866.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "dos-866,ibm866,csIBM866,cp866,866";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Cyrillic";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "Cyrillic/Russian (IBM-866)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP866.MetaClass.fInstance; }

		public TPlCP866()
		{
		}

		public TPlCP866(int Shift) : base(Shift)
		{
		}

		public TPlCP866(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP866.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP866.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP866.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP866); }
			}

			public override object @new() { return new TPlCP866(); }

			public override object @new(int Shift) { return new TPlCP866(Shift); }

			public override object @new(bool NoInit) { return new TPlCP866(NoInit); }
		}
	}

}
