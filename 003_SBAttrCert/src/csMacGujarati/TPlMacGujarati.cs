/*
 * Describes the Indian Gujarati Mac charset on TPlASCII and registers it once, at first use of the
 * type. Its nested MetaClass singleton gives the concrete type through ActualType and builds
 * instances via @new.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacGujarati
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacGujarati : SBChSConvBase.TPlASCII
	{
		static TPlMacGujarati()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-gujarati";
		}

		public override string GetCategory()
		{
			return "Indian";
		}

		public override string GetDescription()
		{
			return "Indian Gujarati (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacGujarati.TPlMacGujarati.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacGujarati.MetaClass fInstance = new TPlMacGujarati.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacGujarati); }
			}

			public override object @new()
			{
				return new TPlMacGujarati();
			}

			public override object @new(int Shift)
			{
				return new TPlMacGujarati(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacGujarati(NoInit);
			}

		}

		/// <summary>
		/// The parameterless constructor chains to this(false), ending in base(false).
		/// </summary>
		public TPlMacGujarati()
			: this(false)
		{

		}

		public TPlMacGujarati(int Shift)
			: base(Shift)
		{

		}

		public TPlMacGujarati(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
