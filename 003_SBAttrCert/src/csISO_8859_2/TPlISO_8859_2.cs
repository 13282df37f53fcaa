/*
 * Defines the Central European ISO-8859-2 charset over TPlASCII and registers it lazily from its
 * static constructor. GetMetaClass and the registry share one MetaClass instance, whose @new
 * overloads forward to the three constructors.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_2
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_2: SBChSConvBase.TPlASCII 
	{
		static TPlISO_8859_2()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Nine names, one of them purely numeric, all returned in one comma-separated string.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "iso-8859-2,csISOLatin2,iso_8859-2,iso_8859-2:1987,iso8859-2,iso-ir-101,l2,latin2,28592";
		}

		public override string GetCategory()
		{
			return "Central European";
		}

		public override string GetDescription()
		{
			return "Central European (ISO-8859-2)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_2.TPlISO_8859_2.MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_2.MetaClass fInstance = new TPlISO_8859_2.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			/// <summary>
			/// Lets code holding only the metaclass obtain the concrete type.
			/// </summary>
			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_2); }
			}

			public override object @new()
			{
				return new TPlISO_8859_2();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_2(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_2(NoInit);
			}

		}

		/// <summary>
		/// Calls base() implicitly, not base(false).
		/// </summary>
		public TPlISO_8859_2()
		{

		}

		public TPlISO_8859_2(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_2(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
