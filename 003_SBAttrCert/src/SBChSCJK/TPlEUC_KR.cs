/*
 * Describes the EUC-KR charset as two component charsets, ASCII and KS X 1001, held in parallel
 * static arrays in which each index ties a component to a shift value. The base class reads these
 * through the Get overrides. The static constructor fills both arrays and then registers the
 * singleton MetaClass in the global charset list. That MetaClass creates instances through its
 * @new overloads.
 */
using System;

namespace SBChSCJK
{
	public class TPlEUC_KR : TPlCustomEUCCharset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] gz;
		
		private static readonly int[] ha;
		
		static TPlEUC_KR()
		{
			gz = new SBChSConvBase.TPlCharset.MetaClass[2]{SBChSConvBase.TPlASCII.MetaClass.Instance, csKS_X_1001.TPlKS_X_1001.MetaClass.Instance};
			// Index 0 (ASCII) gets shift 0 and index 1 (KS X 1001) gets shift 128; gz, ha and the
			// count returned by GetCharsetsCount must all stay at 2 entries.
			ha = new int[2]{0, 128};
			SBChSConvBase.__Global.RegisterCharset(TPlEUC_KR.MetaClass.Instance);
		}
		
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
            SBChSConvBase.TPlCharset.MetaClass a = gz[Index];
			return a;
		}
		
		protected internal override int GetCharsetsCount()
		{
			int a = 2;
			return a;
		}
		
		/// <summary>
		/// An Index outside 0..1 throws IndexOutOfRangeException from the array access.
		/// </summary>
		protected internal override int GetCharsetShift(int Index)
		{
			int a = ha[Index];
			return a;
		}
		
		protected internal override string GetAliases()
		{
			string a = "euc-kr,euc_kr,euckr,csEUCKR,51949";
			return a;
		}
		
		public override string GetCategory()
		{
			string a = "Korean";
			return a;
		}
		
		public override string GetDescription()
		{
			string a = "Korean (EUC)";
			return a;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlEUC_KR.MetaClass.fInstance;
		}
		public TPlEUC_KR() : base()
		{
		}
		public TPlEUC_KR(bool NoInit) : base(NoInit)
		{
		}
		public TPlEUC_KR(int Shift) : base(Shift)
		{
		}
		#region Nested Types
		/// <summary>
		/// Singleton metaclass: fInstance is built once in the static constructor, and Instance and
		/// GetMetaClass both return that same object.
		/// </summary>
		public class MetaClass : TPlCustomEUCCharset.MetaClass
		{
			internal static readonly TPlEUC_KR.MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			public static TPlEUC_KR.MetaClass Instance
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
					return typeof(TPlEUC_KR);
				}
			}
			static MetaClass()
			{
				fInstance = new TPlEUC_KR.MetaClass();
			}

            public override object @new()
            {
				return new TPlEUC_KR();
			}
			
			public override object @new(bool NoInit)
            {
				return new TPlEUC_KR(NoInit);
			}
			
			public override object @new(int Shift)
            {
				return new TPlEUC_KR(Shift);
			}
		}
		#endregion
	}
}
