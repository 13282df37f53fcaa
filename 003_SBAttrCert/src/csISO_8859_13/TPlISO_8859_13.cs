/*
 * Describes the Baltic ISO-8859-13 charset over TPlASCII and registers its metaclass from the
 * static constructor. The nested MetaClass builds instances through @new overloads that pass Shift
 * or NoInit straight to the base.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_13
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_13 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Executes once per application domain, at the first touch of TPlISO_8859_13.
		/// </summary>
		static TPlISO_8859_13()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-13,iso_8859-13:1998,iso_8859-13,latin7,l7";
		}

		public override string GetCategory()
		{
			return "Central European";
		}

		public override string GetDescription()
		{
			return "Baltic (ISO-8859-13)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_13.TPlISO_8859_13.MetaClass.fInstance;
		}		

		/// <summary>
		/// LayoutKind.Auto lets the runtime order fields, so neither this class nor its outer type
		/// can be marshalled by layout to unmanaged code.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_13.MetaClass fInstance = new TPlISO_8859_13.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_13); }
			}

			public override object @new()
			{
				return new TPlISO_8859_13();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_13(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_13(NoInit);
			}

		}

		public TPlISO_8859_13()
		{

		}

		public TPlISO_8859_13(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_13(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
