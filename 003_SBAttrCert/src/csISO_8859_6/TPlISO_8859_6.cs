/*
 * Describes the Arabic ISO-8859-6 charset on TPlASCII and registers it with SBChSConvBase the
 * first time the type is touched. The nested MetaClass keeps one shared instance, names
 * TPlISO_8859_6 as its ActualType and creates instances through @new.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_6
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_6 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Registration is lazy: nothing is added until TPlISO_8859_6 is constructed or one of its
		/// static members is read.
		/// </summary>
		static TPlISO_8859_6()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-6,arabic,csISOLatinArabic,ECMA-114,ISO_8859-6,ISO_8859-6:1987,iso-ir-127,28596";
		}

		public override string GetCategory()
		{
			return "Arabic";
		}

		public override string GetDescription()
		{
			return "Arabic (ISO-8859-6)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_6.TPlISO_8859_6.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_6.MetaClass fInstance = new TPlISO_8859_6.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_6); }
			}

			public override object @new()
			{
				return new TPlISO_8859_6();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_6(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_6(NoInit);
			}

		}

		/// <summary>
		/// Goes through the base parameterless constructor implicitly.
		/// </summary>
		public TPlISO_8859_6()
		{

		}

		public TPlISO_8859_6(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_6(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
