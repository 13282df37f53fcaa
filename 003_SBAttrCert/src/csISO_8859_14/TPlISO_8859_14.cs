/*
 * Registers the Celtic ISO-8859-14 charset, a TPlASCII subclass, with SBChSConvBase on first use
 * and supplies its aliases, category and description. The nested MetaClass singleton creates
 * instances and reports TPlISO_8859_14 as its ActualType.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_14
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_14 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_14()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Seven comma-separated names, including the iso-ir-199 and iso-celtic forms, all tied to
		/// this one class.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "iso-8859-14,iso_8859-14:1998,iso_8859-14,latin8,l8,iso-celtic,iso-ir-199";
		}

		public override string GetCategory()
		{
			return "Western European";
		}

		public override string GetDescription()
		{
			return "Celtic (ISO-8859-14)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_14.TPlISO_8859_14.MetaClass.fInstance;
		}		

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_14.MetaClass fInstance = new TPlISO_8859_14.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_14); }
			}

			public override object @new()
			{
				return new TPlISO_8859_14();
			}

			/// <summary>
			/// Passes Shift through unchanged; its meaning is decided by the base.
			/// </summary>
			public override object @new(int Shift)
			{
				return new TPlISO_8859_14(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_14(NoInit);
			}

		}

		/// <summary>
		/// Falls back to TPlASCII's parameterless constructor implicitly.
		/// </summary>
		public TPlISO_8859_14()
		{

		}

		public TPlISO_8859_14(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_14(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
