/*
 * Defines the Greek ISO-8859-7 charset as a TPlASCII subclass and registers it from its static
 * constructor. The single nested MetaClass object is what both the registry and GetMetaClass hold,
 * and its @new overloads forward to the matching constructors.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_7
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_7 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_7()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Ten comma-separated names in one string, including ECMA-118 and ELOT_928.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "iso-8859-7,csISOLatinGreek,ECMA-118,ELOT_928,greek,greek8,ISO_8859-7,ISO_8859-7:1987,iso-ir-126,28597";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "Greek (ISO-8859-7)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_7.TPlISO_8859_7.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_7.MetaClass fInstance = new TPlISO_8859_7.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_7); }
			}

			public override object @new()
			{
				return new TPlISO_8859_7();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_7(Shift);
			}

			/// <summary>
			/// Passes NoInit straight to the bool constructor.
			/// </summary>
			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_7(NoInit);
			}

		}

		/// <summary>
		/// Takes the implicit base() path rather than base(false).
		/// </summary>
		public TPlISO_8859_7()
		{

		}

		public TPlISO_8859_7(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_7(bool NoInit)
			: base(NoInit)
		{

		}

	}

}
