/*
 * Registers an Indian Gurmukhi Mac charset, built on TPlASCII, with SBChSConvBase when the type is
 * first used, and supplies its single alias, category and description. The nested MetaClass
 * singleton creates instances and is what GetMetaClass returns.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacErmukhi
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacErmukhi : SBChSConvBase.TPlASCII
	{
		static TPlMacErmukhi()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-gurmukhi";
		}

		public override string GetCategory()
		{
			return "Indian";
		}

		public override string GetDescription()
		{
			return "Indian Gurmukhi (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacErmukhi.TPlMacErmukhi.MetaClass.fInstance;
		}

		#region MetaClass

		/// <summary>
		/// LayoutKind.Auto leaves field ordering to the runtime, so the type cannot be marshalled
		/// to unmanaged code by layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacErmukhi.MetaClass fInstance = new TPlMacErmukhi.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacErmukhi); }
			}

			public override object @new()
			{
				return new TPlMacErmukhi();
			}

			public override object @new(int Shift)
			{
				return new TPlMacErmukhi(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacErmukhi(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Chains to this(false), ending in base(false).
		/// </summary>
		public TPlMacErmukhi()
			: this(false)
		{

		}

		public TPlMacErmukhi(int Shift)
			: base(Shift)
		{

		}

		public TPlMacErmukhi(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
