/*
 * Defines the Hebrew Mac charset over TPlASCII and registers it with SBChSConvBase from the static
 * constructor. The nested MetaClass keeps the one shared metaclass object and forwards each @new
 * overload to the matching constructor.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csMacHebrew
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacHebrew : SBChSConvBase.TPlASCII
	{
		/// <summary>
		/// Nothing is registered until TPlMacHebrew is first constructed or one of its static
		/// members is read.
		/// </summary>
		static TPlMacHebrew()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "x-mac-hebrew";
		}

		public override string GetCategory()
		{
			return "Hebrew";
		}

		public override string GetDescription()
		{
			return "Hebrew (Mac)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csMacHebrew.TPlMacHebrew.MetaClass.fInstance;
		}

		#region MetaClass
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacHebrew.MetaClass fInstance = new TPlMacHebrew.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlMacHebrew); }
			}

			public override object @new()
			{
				return new TPlMacHebrew();
			}

			public override object @new(int Shift)
			{
				return new TPlMacHebrew(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMacHebrew(NoInit);
			}

		}		
		#endregion
		
		/// <summary>
		/// Chains to this(false), so default construction ends in base(false).
		/// </summary>
		public TPlMacHebrew()
			: this(false)
		{

		}

		public TPlMacHebrew(int Shift)
			: base(Shift)
		{

		}

		public TPlMacHebrew(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
