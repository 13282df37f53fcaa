/*
 * Describes the Romanian Mac charset on TPlASCII and registers it with SBChSConvBase the first
 * time the type is used. The nested MetaClass singleton, shared with GetMetaClass, builds
 * instances through @new overloads that match the constructors.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacRomanian
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacRomanian: SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Reading Instance initialises the nested class first, so a non-null metaclass is handed
		/// to RegisterCharset.
		/// </summary>
		static TPlMacRomanian()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-romanian";
		}

		public override string GetCategory()
		{
			return "Central European";
		}

		public override string GetDescription()
		{
			return "Romanian (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacRomanian.TPlMacRomanian.MetaClass.fInstance;
		}		

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacRomanian.MetaClass fInstance = new TPlMacRomanian.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacRomanian); }
			}

			public override object @new()
			{
				return new TPlMacRomanian();
			}

			public override object @new(int Shift)
			{
				return new TPlMacRomanian(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacRomanian(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Chains to this(false), so new TPlMacRomanian() ends in base(false).
		/// </summary>
		public TPlMacRomanian()
			: this(false)
		{

		}

		public TPlMacRomanian(int Shift)
			: base(Shift)
		{

		}

		public TPlMacRomanian(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
