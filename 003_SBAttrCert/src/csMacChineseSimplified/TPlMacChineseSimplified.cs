/*
 * Provides the class and metaclass hooks for a Mac Simplified Chinese charset over
 * TPlTableCharset. No static constructor, aliases or description are declared here, and the
 * parameterless constructor chains to base(false).
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacChineseSimplified
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacChineseSimplified : SBChSConvBase.TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacChineseSimplified.TPlMacChineseSimplified.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlTableCharset.MetaClass
		{
			/// <summary>
			/// Created during MetaClass type initialisation and returned both by Instance and by
			/// GetMetaClass.
			/// </summary>
			internal static readonly TPlMacChineseSimplified.MetaClass fInstance = new TPlMacChineseSimplified.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacChineseSimplified); }
			}

			public override object @new()
			{
				return new TPlMacChineseSimplified();
			}

			public override object @new(int Shift)
			{
				return new TPlMacChineseSimplified(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacChineseSimplified(NoInit);
			}

		}

		#endregion

		public TPlMacChineseSimplified()
			: this(false)
		{

		}

		public TPlMacChineseSimplified(int Shift)
			: base(Shift)
		{

		}

		public TPlMacChineseSimplified(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
