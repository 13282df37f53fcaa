/*
 * Describes the DOS-850 charset as a TPlASCII subclass and registers it by name with
 * SBChSConvBase. A nested MetaClass singleton creates instances through @new overloads that each
 * forward to the matching constructor, so the registry can build the charset without naming its
 * type.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csDOS_850
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlDOS_850 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Runs once, the first time TPlDOS_850 is touched, so registration is lazy; reading
		/// MetaClass.Instance first initialises the nested fInstance.
		/// </summary>
		static TPlDOS_850()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "cp850,850,csPC850Multilingual,ibm850";
		}

		public override string GetCategory()
		{
			return "Unicode";
		}

		public override string GetDescription()
		{
			return "Western European (DOS-850)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csDOS_850.TPlDOS_850.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlDOS_850.MetaClass fInstance = new TPlDOS_850.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlDOS_850); }
			}

			public override object @new()
			{
				return new TPlDOS_850();
			}

			public override object @new(int Shift)
			{
				return new TPlDOS_850(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlDOS_850(NoInit);
			}

		}

		#endregion

		public TPlDOS_850()
			: this(false)
		{

		}

		public TPlDOS_850(int Shift)
			: base(Shift)
		{

		}

		public TPlDOS_850(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
