/*
 * Defines the Ukrainian KOI8-U charset on TPlASCII and registers it lazily from the static
 * constructor. GetMetaClass returns the same MetaClass singleton that is registered, and its three
 * @new overloads wrap the constructors.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csKOI8_U
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlKOI8_U : SBChSConvBase.TPlASCII
	{
		static TPlKOI8_U()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Six names, including numeric-prefixed forms such as cp21866 and ibm1168.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "cp21866,csKOI8U,ibm1168,ibm21866,koi8-ru,koi8-u";
		}

		public override string GetCategory()
		{
			return "Cyrillic";
		}

		public override string GetDescription()
		{
			return "Ukrainian (KOI8-U)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csKOI8_U.TPlKOI8_U.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlKOI8_U.MetaClass fInstance = new TPlKOI8_U.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlKOI8_U); }
			}

			public override object @new()
			{
				return new TPlKOI8_U();
			}

			public override object @new(int Shift)
			{
				return new TPlKOI8_U(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlKOI8_U(NoInit);
			}

		}

		/// <summary>
		/// Chains to this(false), so the default constructor ends in base(false).
		/// </summary>
		public TPlKOI8_U()
			: this(false)
		{

		}

		public TPlKOI8_U(int Shift)
			: base(Shift)
		{

		}

		public TPlKOI8_U(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
