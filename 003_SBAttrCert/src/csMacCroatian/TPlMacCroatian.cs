/*
 * Defines the Croatian Mac charset on TPlASCII and registers it with SBChSConvBase on first use.
 * The nested MetaClass singleton is registered directly through fInstance, and its @new overloads
 * create instances without naming the class.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacCroatian
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacCroatian: SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Passes fInstance directly; Instance returns the same object, so either form registers
		/// the same metaclass.
		/// </summary>
		static TPlMacCroatian() 
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.fInstance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-croatian";
		}

		public override string GetCategory()
		{
			return "Central European";
		}

		public override string GetDescription()
		{
			return "Croatian (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacCroatian.TPlMacCroatian.MetaClass.fInstance;
		}


		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacCroatian.MetaClass fInstance = new TPlMacCroatian.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacCroatian); }
			}

			public override object @new()
			{
				return new TPlMacCroatian();
			}

			public override object @new(int Shift)
			{
				return new TPlMacCroatian(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacCroatian(NoInit);
			}

		}

		/// <summary>
		/// Chains to this(false), ending in base(false).
		/// </summary>
		public TPlMacCroatian()
			: this(false)
		{

		}

		public TPlMacCroatian(int Shift)
			: base(Shift)
		{

		}

		public TPlMacCroatian(bool NoInit)
			: base(NoInit)
		{

		}
	}

}
