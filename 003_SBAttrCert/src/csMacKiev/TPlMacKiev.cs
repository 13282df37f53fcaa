/*
 * Defines a Mac Cyrillic charset on TPlASCII under the x-mac-ukrainian alias and registers it
 * through fInstance on first use. The nested MetaClass singleton creates instances via @new and
 * reports TPlMacKiev as its ActualType.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacKiev
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacKiev: SBChSConvBase.TPlASCII
	{
		static TPlMacKiev() 
		{
			// Passes fInstance directly; Instance would return the same object.
			SBChSConvBase.__Global.RegisterCharset(MetaClass.fInstance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-ukrainian";
		}

		public override string GetCategory()
		{
			return "Cyrillic";
		}

		public override string GetDescription()
		{
			return "Cyrillic (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacKiev.TPlMacKiev.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacKiev.MetaClass fInstance = new TPlMacKiev.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacKiev); }
			}

			public override object @new()
			{
				return new TPlMacKiev();
			}

			public override object @new(int Shift)
			{
				return new TPlMacKiev(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacKiev(NoInit);
			}

		}

		/// <summary>
		/// Chains to this(false), so default construction ends in base(false).
		/// </summary>
		public TPlMacKiev()
			: this(false)
		{

		}

		public TPlMacKiev(int Shift)
			: base(Shift)
		{

		}

		public TPlMacKiev(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
