/*
 * Supplies the Mac Traditional Chinese class over TPlTableCharset with its singleton MetaClass,
 * whose @new overloads forward one to one to the constructors. No registration, aliases, category
 * or description are declared here.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacChineseTraditional
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacChineseTraditional : SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacChineseTraditional.TPlMacChineseTraditional.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlTableCharset.MetaClass
		{
			internal static readonly TPlMacChineseTraditional.MetaClass fInstance = new TPlMacChineseTraditional.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacChineseTraditional); }
			}

			public override object @new()
			{
				return new TPlMacChineseTraditional();
			}

			public override object @new(int Shift)
			{
				return new TPlMacChineseTraditional(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacChineseTraditional(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Chains to this(false), so the default path ends in base(false).
		/// </summary>
		public TPlMacChineseTraditional()
			: this(false)
		{

		}

		public TPlMacChineseTraditional(int Shift)
			: base(Shift)
		{

		}

		public TPlMacChineseTraditional(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
