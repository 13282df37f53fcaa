/*
 * Defines the ISO-8859-15 Western European charset over TPlASCII and registers it from a static
 * constructor, so registration happens the first time the type is used. The nested MetaClass
 * exposes one shared instance and three @new factory overloads.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_15
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_15 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_15()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-15,iso_8859-15:1998,iso_8859-15,latin9,l9,Latin-9";
		}

		public override string GetCategory()
		{
			return "Western European";
		}

		public override string GetDescription()
		{
			return "Western European (ISO-8859-15)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_15.TPlISO_8859_15.MetaClass.fInstance;
		}		

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_15.MetaClass fInstance = new TPlISO_8859_15.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_15); }
			}

			public override object @new()
			{
				return new TPlISO_8859_15();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_15(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_15(NoInit);
			}

		}

		/// <summary>
		/// Implicitly calls base() rather than chaining to the bool overload.
		/// </summary>
		public TPlISO_8859_15()
		{

		}

		public TPlISO_8859_15(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_15(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
