/*
 * Describes the Baltic ISO-8859-4 charset as a TPlASCII subclass and registers it on first use.
 * The nested MetaClass is a singleton that the registry and GetMetaClass share, and its @new
 * overloads build instances without callers naming TPlISO_8859_4.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_4
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_4 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_4()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-4,csISOLatin4,ISO_8859-4,ISO_8859-4:1988,iso-ir-110,l4,latin4,28594";
		}

		/// <summary>
		/// Category and description are fixed strings; this one files the charset under Central
		/// European.
		/// </summary>
		public override string GetCategory()
		{
			return "Central European";
		}

		public override string GetDescription()
		{
			return "Baltic (ISO-8859-4)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_4.TPlISO_8859_4.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_4.MetaClass fInstance = new TPlISO_8859_4.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_4); }
			}

			public override object @new()
			{
				return new TPlISO_8859_4();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_4(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_4(NoInit);
			}

		}

		/// <summary>
		/// Implicit base() call, not base(false).
		/// </summary>
		public TPlISO_8859_4()
		{

		}

		public TPlISO_8859_4(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_4(bool NoInit)
			: base(NoInit)
		{

		}

	}
}
