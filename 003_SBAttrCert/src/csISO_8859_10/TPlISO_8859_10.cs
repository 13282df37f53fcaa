/*
 * Defines the Nordic ISO-8859-10 charset on TPlASCII and registers it with SBChSConvBase when the
 * type is first used. Its MetaClass singleton is both the registered object and the value
 * GetMetaClass returns, so the two compare equal by reference.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csISO_8859_10
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlISO_8859_10 : SBChSConvBase.TPlASCII
	{
		static TPlISO_8859_10()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Names are separated by commas, so a name may carry colons or hyphens, as in
		/// iso_8859-10:1992, but never a comma.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "iso-8859-10,iso_8859-10:1992,iso_8859-10,latin6,l6,csISOLatin6,iso-ir-157";
		}

		public override string GetCategory()
		{
			return "Central European";
		}

		public override string GetDescription()
		{
			return "Nordic (ISO-8859-10)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csISO_8859_10.TPlISO_8859_10.MetaClass.fInstance;
		}		

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlISO_8859_10.MetaClass fInstance = new TPlISO_8859_10.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlISO_8859_10); }
			}

			public override object @new()
			{
				return new TPlISO_8859_10();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_10(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_10(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Reaches the base parameterless constructor, not base(false).
		/// </summary>
		public TPlISO_8859_10()
		{

		}

		public TPlISO_8859_10(int Shift)
			: base(Shift)
		{

		}

		public TPlISO_8859_10(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
