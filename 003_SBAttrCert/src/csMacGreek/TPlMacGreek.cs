/*
 * Defines the Greek Mac charset over TPlASCII and registers its metaclass with SBChSConvBase when
 * the type is first touched. The nested MetaClass holds one shared instance and creates charsets
 * through three @new overloads.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacGreek
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacGreek : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Registers fInstance directly; it is the same object Instance would return.
		/// </summary>
		static TPlMacGreek()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.fInstance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-greek";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "Greek (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacGreek.TPlMacGreek.MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacGreek.MetaClass fInstance = new TPlMacGreek.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacGreek); }
			}

			public override object @new()
			{
				return new TPlMacGreek();
			}

			public override object @new(int Shift)
			{
				return new TPlMacGreek(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacGreek(NoInit);
			}

		}

		public TPlMacGreek()
			: this(false)
		{

		}

		public TPlMacGreek(int Shift)
			: base(Shift)
		{

		}

		public TPlMacGreek(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
