/*
 * Describes the Romanian ISO-8859-16 charset as a TPlASCII subclass and registers its metaclass
 * with SBChSConvBase on first use. The nested MetaClass holds the single shared metaclass object
 * and creates new instances through three @new overloads.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_16
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_16 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_16()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-16,iso_8859-16:2001,iso_8859-16,latin10,l10,iso-ir-226";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "Romanian (ISO-8859-16)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_16.TPlISO_8859_16.MetaClass.fInstance;
		}		

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			/// <summary>
			/// Initialised before Instance or any other MetaClass member is read, so the outer
			/// static constructor never registers null.
			/// </summary>
			internal static readonly TPlISO_8859_16.MetaClass fInstance = new TPlISO_8859_16.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_16); }
			}

			public override object @new()
			{
				return new TPlISO_8859_16();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_16(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_16(NoInit);
			}

		}

		/// <summary>
		/// Uses TPlASCII's parameterless constructor implicitly.
		/// </summary>
		public TPlISO_8859_16()
		{

		}

		public TPlISO_8859_16(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_16(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
