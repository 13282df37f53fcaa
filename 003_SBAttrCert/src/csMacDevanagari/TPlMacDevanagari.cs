/*
 * Defines the Mac Devanagari charset over TPlASCII and registers it with SBChSConvBase from its
 * static constructor. A nested singleton MetaClass reports the concrete type and creates instances
 * through @new overloads that mirror the constructors.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacDevanagari
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacDevanagari: SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Runs once, on the first construction or static access of TPlMacDevanagari, so
		/// registration waits until then.
		/// </summary>
		static TPlMacDevanagari() 
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-devanagari,macdevanagari";
		}

		public override string GetCategory()
		{
			return "Indian";
		}

		public override string GetDescription()
		{
			return "Indian Devanagari (Mac Hindi)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacDevanagari.TPlMacDevanagari.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacDevanagari.MetaClass fInstance = new TPlMacDevanagari.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacDevanagari); }
			}

			public override object @new()
			{
				return new TPlMacDevanagari();
			}

			public override object @new(int Shift)
			{
				return new TPlMacDevanagari(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacDevanagari(NoInit);
			}

		}

		/// <summary>
		/// The default path goes through this(false) and then base(false).
		/// </summary>
		public TPlMacDevanagari()
			: this(false)
		{

		}

		public TPlMacDevanagari(int Shift)
			: base(Shift)
		{

		}

		public TPlMacDevanagari(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
