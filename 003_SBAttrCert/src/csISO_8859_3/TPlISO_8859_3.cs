/*
 * Registers the South European ISO-8859-3 charset, built on TPlASCII, with SBChSConvBase the first
 * time the type is touched. Its nested MetaClass singleton supplies the concrete type and creates
 * instances through @new overloads mirroring the constructors.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_3
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_3 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Reading MetaClass.Instance here forces the nested class's static field to be created
		/// first, so a non-null metaclass is registered.
		/// </summary>
		static TPlISO_8859_3()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-3,csISOLatin3,ISO_8859-3,ISO_8859-3:1988,iso-ir-109,l3,latin3,28593";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "South European (ISO-8859-3)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_3.TPlISO_8859_3.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_3.MetaClass fInstance = new TPlISO_8859_3.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_3); }
			}

			public override object @new()
			{
				return new TPlISO_8859_3();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_3(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_3(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Reaches the base parameterless constructor implicitly.
		/// </summary>
		public TPlISO_8859_3()
		{

		}

		public TPlISO_8859_3(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_3(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
