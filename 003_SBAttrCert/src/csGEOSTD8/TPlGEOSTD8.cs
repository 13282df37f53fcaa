/*
 * Defines the Georgian GEOSTD8 charset on TPlASCII and registers it with SBChSConvBase from its
 * static constructor. The nested MetaClass singleton lets the registry create instances through
 * @new and report the concrete type through ActualType.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGEOSTD8
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlGEOSTD8 : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Fires on first use of TPlGEOSTD8, not at load time, so the charset is only registered
		/// once the type is reached.
		/// </summary>
		static TPlGEOSTD8()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "geostd8,geo8-gov";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "Georgian (GEOSTD8)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csGEOSTD8.TPlGEOSTD8.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlGEOSTD8.MetaClass fInstance = new TPlGEOSTD8.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlGEOSTD8); }
			}

			public override object @new()
			{
				return new TPlGEOSTD8();
			}

			public override object @new(int Shift)
			{
				return new TPlGEOSTD8(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlGEOSTD8(NoInit);
			}

		}

		/// <summary>
		/// Reaches TPlASCII's parameterless constructor, not a this(false) chain.
		/// </summary>
		public TPlGEOSTD8()
		{

		}

		public TPlGEOSTD8(int Shift)
			: base(Shift)
		{

		}

		public TPlGEOSTD8(bool NoInit)
			: base(NoInit)
		{

		}

	}

}
