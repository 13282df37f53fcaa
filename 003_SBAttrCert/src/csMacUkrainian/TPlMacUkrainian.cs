/*
 * Describes the Ukrainian Mac charset as a TPlASCII subclass and registers it with SBChSConvBase
 * once the type is first touched. A nested singleton MetaClass reports the concrete type and
 * creates instances through three @new overloads.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacUkrainian
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacUkrainian : SBChSConvBase.TPlASCII
	{
		static TPlMacUkrainian()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// One alias, x-mac-ukrainian, returned without a separator.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "x-mac-ukrainian";
		}

		public override string GetCategory()
		{
			return "Cyrillic";
		}

		public override string GetDescription()
		{
			return "Ukrainian (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacUkrainian.TPlMacUkrainian.MetaClass.fInstance;
		}		

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacUkrainian.MetaClass fInstance = new TPlMacUkrainian.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacUkrainian); }
			}

			public override object @new()
			{
				return new TPlMacUkrainian();
			}

			public override object @new(int Shift)
			{
				return new TPlMacUkrainian(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacUkrainian(NoInit);
			}

		}

		/// <summary>
		/// Chains to this(false), ending in base(false).
		/// </summary>
		public TPlMacUkrainian()
			: this(false)
		{

		}

		public TPlMacUkrainian(int Shift)
			: base(Shift)
		{

		}

		public TPlMacUkrainian(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
