using System;
using System.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csCP852
{

#if !(ClassicCompatibility && !DOTNET)
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
	public class TPlCP852 : TPlASCII
	{
		static TPlCP852()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP852.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string __tmp_0 = "ibm852,ibm-852,dos-852,cp852,852,csPCp852";
			return __tmp_0;
		}

		public override string GetCategory()
		{
			string __tmp_0 = "Central European";
			return __tmp_0;
		}

		public override string GetDescription()
		{
			string __tmp_0 = "DOS Latin-2 (IBM-852)";
			return __tmp_0;
		}

		public override TPlCharset.MetaClass GetMetaClass() { return TPlCP852.MetaClass.fInstance; }

		public TPlCP852()
		{
		}

		public TPlCP852(int Shift) : base(Shift)
		{
		}

		public TPlCP852(bool NoInit) : base(NoInit)
		{
		}

#if !(ClassicCompatibility && !DOTNET)
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
#endif
		public new class MetaClass : TPlASCII.MetaClass
		{
			internal static readonly TPlCP852.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TPlCP852.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TPlCP852.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlCP852); }
			}

			public override object @new() { return new TPlCP852(); }

			public override object @new(int Shift) { return new TPlCP852(Shift); }

			public override object @new(bool NoInit) { return new TPlCP852(NoInit); }
		}
	}

}
