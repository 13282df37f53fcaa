/*
 * Defines the Thai Mac charset over TPlASCII and registers it lazily from the static constructor.
 * The nested MetaClass keeps one shared instance, reports TPlMacThai as its ActualType and creates
 * instances through @new.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacThai
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacThai : SBChSConvBase.TPlASCII
	{
		static TPlMacThai()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-thai";
		}

		public override string GetCategory()
		{
			return "South East Asian";
		}

		public override string GetDescription()
		{
			return "Thai (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacThai.TPlMacThai.MetaClass.fInstance;
		}		

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacThai.MetaClass fInstance = new TPlMacThai.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacThai); }
			}

			public override object @new()
			{
				return new TPlMacThai();
			}

			public override object @new(int Shift)
			{
				return new TPlMacThai(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacThai(NoInit);
			}

		}

		/// <summary>
		/// The default path goes through this(false) and then base(false).
		/// </summary>
		public TPlMacThai()
			: this(false)
		{

		}

		public TPlMacThai(int Shift)
			: base(Shift)
		{

		}

		public TPlMacThai(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
