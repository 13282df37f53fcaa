/*
 * Registers a Turkish Mac charset whose conversion is inherited unchanged from TPlASCII, since the
 * class overrides only the alias list, category and description. Its static constructor adds the
 * singleton MetaClass to the global charset list.
 */
using System;

namespace csMacTurkish
{
	public class TPlMacTurkish : SBChSConvBase.TPlASCII
	{
		
		static TPlMacTurkish()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlMacTurkish.MetaClass.Instance);
		}
		
		/// <summary>
		/// Returned as one comma-separated string, which RegisterCharsetLibrary passes to its
		/// callback without splitting.
		/// </summary>
		protected internal override string GetAliases()
		{
			string a = "x-mac-turkish,10081,macturkish";
			return a;
		}
		
		public override string GetCategory()
		{
			string a = "South European";
			return a;
		}
		
		public override string GetDescription()
		{
			string a = "Turkish (Mac)";
			return a;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacTurkish.MetaClass.fInstance;
		}
		public TPlMacTurkish() : base()
		{
		}
		public TPlMacTurkish(int Shift) : base(Shift)
		{
		}
		public TPlMacTurkish(bool NoInit) : base(NoInit)
		{
		}
		#region Nested Types
		public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlMacTurkish.MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			public static TPlMacTurkish.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TPlMacTurkish);
				}
			}
			static MetaClass()
			{
				fInstance = new TPlMacTurkish.MetaClass();
			}
		    
			public override object @new()
			{
				return new TPlMacTurkish();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacTurkish(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacTurkish(NoInit);
			}
		}
		#endregion
	}
}
