/*
 * Describes the Mac Cyrillic charset as a TPlASCII subclass and registers its metaclass on first
 * use of the type. The nested MetaClass keeps one shared object, names TPlMacCyrillic as
 * ActualType and builds instances through @new overloads.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacCyrillic
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacCyrillic : SBChSConvBase.TPlASCII
	{
		static TPlMacCyrillic()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.fInstance);
		}

		/// <summary>
		/// Four comma-separated names, one of them x-mac-ukrainian.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "x-mac-cyrillic,mac-cyrillic,maccyrillic,x-mac-ukrainian";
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
			return csMacCyrillic.TPlMacCyrillic.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacCyrillic.MetaClass fInstance = new TPlMacCyrillic.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacCyrillic); }
			}

			public override object @new()
			{
				return new TPlMacCyrillic();
			}

			public override object @new(int Shift)
			{
				return new TPlMacCyrillic(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacCyrillic(NoInit);
			}

		}

		public TPlMacCyrillic()
			: this(false)
		{

		}

		public TPlMacCyrillic(int Shift)
			: base(Shift)
		{

		}

		public TPlMacCyrillic(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
