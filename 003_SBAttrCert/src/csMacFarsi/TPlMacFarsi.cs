/*
 * Describes the Persian Mac charset as a TPlASCII subclass and registers it lazily from its static
 * constructor. The nested MetaClass singleton is shared by the registry and GetMetaClass, and its
 * @new overloads build instances.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacFarsi
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacFarsi : SBChSConvBase.TPlASCII
	{
		static TPlMacFarsi()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-farsi";
		}

		public override string GetCategory()
		{
			return "Arabic";
		}

		public override string GetDescription()
		{
			return "Persian (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacFarsi.TPlMacFarsi.MetaClass.fInstance;
		}		

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacFarsi.MetaClass fInstance = new TPlMacFarsi.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacFarsi); }
			}

			public override object @new()
			{
				return new TPlMacFarsi();
			}

			/// <summary>
			/// Forwards Shift unchanged; what it does is up to the base.
			/// </summary>
			public override object @new(int Shift)
			{
				return new TPlMacFarsi(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacFarsi(NoInit);
			}

		}

		/// <summary>
		/// Default construction goes through this(false) and then base(false).
		/// </summary>
		public TPlMacFarsi()
			: this(false)
		{

		}

		public TPlMacFarsi(int Shift)
			: base(Shift)
		{

		}

		public TPlMacFarsi(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
