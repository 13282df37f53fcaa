/*
 * A charset class built on TPlTableCharset and tied to one shared MetaClass object. That object
 * creates instances through @new overloads that forward to the matching constructors. The static
 * constructor registers the object with RegisterCharset, and GetMetaClass returns the same object.
 * Fixed strings supply the aliases, the category and the description.
 */
using System;
using SBChSConvBase;

namespace csCP1131
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP1131 : TPlTableCharset
	{
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : TPlTableCharset.MetaClass
		{
			internal static readonly MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			new public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlCP1131);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TPlCP1131();
			}
			
			public override System.Object @new(int Shift)
			{
				return new TPlCP1131(Shift);
			}
			
			public override System.Object @new(bool NoInit)
			{
				return new TPlCP1131(NoInit);
			}
		}
		
		/// <summary>
		/// Runs once, when TPlCP1131 is first constructed or one of its static members is first
		/// used. Touching only MetaClass leaves the charset unregistered.
		/// </summary>
		static TPlCP1131()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}
		
		protected internal override string GetAliases()
		{
			string result = "ibm-1131,cp1131,ibm1131,1131";
			return result;
		}
		
        public override string GetCategory()
		{
			string result = "Cyrillic";
			return result;
		}
		
        public override string GetDescription()
		{
			string result = "Belarusian (IBM)";
			return result;
		}
		
        public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public TPlCP1131() : base()
		{
		}

		public TPlCP1131(int Shift) : base(Shift)
		{
		}

		public TPlCP1131(bool NoInit) : base(NoInit)
		{
		}
	}
}
