/*
 * Describes the Tajik KOI8-T charset over TPlASCII and registers it with SBChSConvBase on first
 * use of the type. The nested MetaClass singleton creates instances through @new overloads, and
 * the parameterless path chains to base(false).
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csKOI8_T
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlKOI8_T : SBChSConvBase.TPlASCII
	{
		static TPlKOI8_T()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Comma-separated lookup names, with no spaces between entries.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "koi8-t";
		}

		/// <summary>
		/// Returns Tajik as its own category string rather than a regional grouping.
		/// </summary>
		public override string GetCategory()
		{
			return "Tajik";
		}

		public override string GetDescription()
		{
			return "Tajik (KOI8-T)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csKOI8_T.TPlKOI8_T.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlKOI8_T.MetaClass fInstance = new TPlKOI8_T.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlKOI8_T); }
			}

			public override object @new()
			{
				return new TPlKOI8_T();
			}

			public override object @new(int Shift)
			{
				return new TPlKOI8_T(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlKOI8_T(NoInit);
			}

		}

		public TPlKOI8_T()
			: this(false)
		{

		}

		public TPlKOI8_T(int Shift)
			: base(Shift)
		{

		}

		public TPlKOI8_T(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
