/*
 * Registers the Turkish Mac charset, a TPlASCII subclass, with SBChSConvBase on first use and
 * supplies its alias, category and description. The nested MetaClass singleton is what both the
 * registry and GetMetaClass hold.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacTurkish
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacTurkish : SBChSConvBase.TPlASCII
	{
		static TPlMacTurkish()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-turkish";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "Turkish (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacTurkish.TPlMacTurkish.MetaClass.fInstance;
		}		

		#region MetaClass

		/// <summary>
		/// LayoutKind.Auto leaves field order to the runtime, so this type is not marshalled to
		/// unmanaged code by layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacTurkish.MetaClass fInstance = new TPlMacTurkish.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacTurkish); }
			}

			public override object @new()
			{
				return new TPlMacTurkish();
			}

			public override object @new(int Shift)
			{
				return new TPlMacTurkish(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacTurkish(NoInit);
			}

		}

		#endregion

		public TPlMacTurkish()
			: this(false)
		{

		}

		public TPlMacTurkish(int Shift)
			: base(Shift)
		{

		}

		public TPlMacTurkish(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
