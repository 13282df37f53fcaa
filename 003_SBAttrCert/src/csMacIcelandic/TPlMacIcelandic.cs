/*
 * Registers the Icelandic Mac charset, a TPlASCII subclass, with SBChSConvBase on first use and
 * supplies its alias, category and description. The nested MetaClass singleton is both registered
 * and returned by GetMetaClass, and its @new overloads create instances.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacIcelandic
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacIcelandic : SBChSConvBase.TPlASCII
	{
		static TPlMacIcelandic()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-icelandic";
		}

		public override string GetCategory()
		{
			return "North European";
		}

		public override string GetDescription()
		{
			return "Icelandic (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacIcelandic.TPlMacIcelandic.MetaClass.fInstance;
		}		

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			/// <summary>
			/// Initialised with MetaClass itself, before Instance can be read, so the registered
			/// value is never null.
			/// </summary>
			internal static readonly TPlMacIcelandic.MetaClass fInstance = new TPlMacIcelandic.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacIcelandic); }
			}

			public override object @new()
			{
				return new TPlMacIcelandic();
			}

			public override object @new(int Shift)
			{
				return new TPlMacIcelandic(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacIcelandic(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Chains to this(false), ending in base(false).
		/// </summary>
		public TPlMacIcelandic()
			: this(false)
		{

		}

		public TPlMacIcelandic(int Shift)
			: base(Shift)
		{

		}

		public TPlMacIcelandic(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
