/*
 * Registers a NeXTSTEP charset whose conversion comes unchanged from TPlASCII, as the class
 * overrides only the alias list, category and description. The static constructor adds the
 * singleton MetaClass to the global list, where a repeated registration is ignored.
 */
using System;

namespace csNextStep
{
	public class TPlNextStep : SBChSConvBase.TPlASCII
	{
		
		static TPlNextStep()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlNextStep.MetaClass.Instance);
		}
		
		/// <summary>
		/// Returned as one comma-separated string, which RegisterCharsetLibrary hands to its
		/// callback as is.
		/// </summary>
		protected internal override string GetAliases()
		{
			string a = "nextstep,x-nextstep,next";
			return a;
		}
		
		public override string GetCategory()
		{
			string a = "Western European";
			return a;
		}
		
		public override string GetDescription()
		{
			string a = "NeXTSTEP";
			return a;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlNextStep.MetaClass.fInstance;
		}
        public TPlNextStep()
            : base()
		{
		}
		public TPlNextStep(int Shift) : base(Shift)
		{
		}
		public TPlNextStep(bool NoInit) : base(NoInit)
		{
		}
		#region Nested Types
		public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlNextStep.MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			public static TPlNextStep.MetaClass Instance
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
					return typeof(TPlNextStep);
				}
			}
			static MetaClass()
			{
				fInstance = new TPlNextStep.MetaClass();
			}

            public override object @new()
            {
				return new TPlNextStep();
			}
			
			public override object @new(int Shift)
            {
				return new TPlNextStep(Shift);
			}
			
			public override object @new(bool NoInit)
            {
				return new TPlNextStep(NoInit);
			}
		}
		#endregion
	}
}
