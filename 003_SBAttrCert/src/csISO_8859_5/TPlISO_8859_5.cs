/*
 * Defines the Cyrillic ISO-8859-5 charset over TPlASCII and registers its metaclass from a static
 * constructor, so SBChSConvBase knows the charset once the type is first used. Instances come from
 * three @new overloads on the nested singleton MetaClass.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_5
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_5 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_5()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Seven names, among them the generic word cyrillic and one purely numeric entry.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "iso-8859-5,csISOLatinCyrillic,cyrillic,ISO_8859-5,ISO_8859-5:1988,iso-ir-144,28595";
		}

		public override string GetCategory()
		{
			return "Cyrillic";
		}

		public override string GetDescription()
		{
			return "Cyrillic (ISO-8859-5)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_5.TPlISO_8859_5.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_5.MetaClass fInstance = new TPlISO_8859_5.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_5); }
			}

			public override object @new()
			{
				return new TPlISO_8859_5();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_5(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_5(NoInit);
			}

		}

		/// <summary>
		/// Implicitly calls TPlASCII's parameterless constructor.
		/// </summary>
		public TPlISO_8859_5()
		{

		}

		public TPlISO_8859_5(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_5(bool NoInit)
			: base(NoInit)
		{

		}

	}


}
