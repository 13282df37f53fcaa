/*
 * Maps a code pair (C1, C2) onto the KS X 1001 charset returned by GetBaseCharsetClass.
 * ConvertFrom picks the new C1 by range and calls MapFrom to move C2 into a low or high band.
 * MapTo undoes MapFrom's C2 step and builds C1 from the caller's value.
 */
using System;

namespace SBChSCJK
{
	public class TPlJohabNonHangul : SBChSConvBase.TPlConvertingCharset
	{
		protected internal override void ConvertFrom(ref int C1, ref int C2)
		{
            TPlJohabNonHangul d = this;
            // C2 must lie in 33..126. Any other value sets C1 to -1, the same result every
            // rejected pair gets, and C2 is left unchanged.
            if (C2 >= 33 ? C2 > 126 : true)
			{
				C1 = -1;
			}
			else
			{
				if (C1 == 73)
				{
					d.MapFrom(ref C2, false);
					C1 = 216;
				}
				else
				{
					if (C1 == 126)
					{
						d.MapFrom(ref C2, true);
						C1 = 216;
					}
					else
					{
						// Two source values share one target: C1 = 33 gives ((33-33)>>1)+217 = 217
						// with the low band, and C1 = 34 gives 217 with the high band because 34
						// is even.
						if (C1 < 33 ? false : C1 <= 44)
						{
							d.MapFrom(ref C2, C1 % 2 == 0);
							C1 = (C1 - 33 >> 1) + 217;
						}
						else
						{
							// Here the parity flips, so odd C1 picks the high band: C1 = 75 gives
							// ((75-74)>>1)+224 = 224 high, and C1 = 125 gives 249 high.
							if (C1 < 74 ? false : C1 <= 125)
							{
								d.MapFrom(ref C2, (C1 % 2 > 0));
								C1 = (C1 - 74 >> 1) + 224;
							}
							else
							{
								C1 = -1;
							}
						}
					}
				}
			}
		}
		
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetBaseCharsetClass()
		{
            SBChSConvBase.TPlCharset.MetaClass a = csKS_X_1001.TPlKS_X_1001.MetaClass.Instance;
			return a;
		}
		
		protected internal void MapFrom(ref int C2, bool HighC2)
		{
			// The high band adds 128, so C2 33..126 becomes 161..254. The low band sends 111..126
			// to 145..160 and 33..110 to 49..126.
			if (HighC2)
			{
				C2 = C2 - 32 + 160;
			}
			else
			{
				if (C2 > 110)
				{
					C2 = C2 - 110 + 144;
				}
				else
				{
					C2 = C2 - 32 + 48;
				}
			}
		}
		
		protected internal void MapTo(ref int C1, ref int C2, int HighC1)
		{
			// Reverses MapFrom: above 160, C2 loses 128 and C1 takes HighC1, so 161 becomes 33.
			// 145..160 returns to 111..126, and lower values lose 16. C1 then gains 32 in every
			// branch.
			if (!(C2 > 160))
			{
				if (!(C2 > 144))
				{
					C2 = C2 - 48 + 32;
				}
				else
				{
					C2 = C2 - 144 + 110;
				}
			}
			else
			{
				C1 = HighC1;
				C2 = C2 - 160 + 32;
			}
			C1 = C1 + 32;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlJohabNonHangul.MetaClass.fInstance;
		}
		public TPlJohabNonHangul() : base()
		{
		}
		public TPlJohabNonHangul(int Shift) : base(Shift)
		{
		}
		public TPlJohabNonHangul(bool NoInit) : base(NoInit)
		{
		}
		#region Nested Types
		public class MetaClass : SBChSConvBase.TPlConvertingCharset.MetaClass
		{
			internal static readonly TPlJohabNonHangul.MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			public static TPlJohabNonHangul.MetaClass Instance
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
					return typeof(TPlJohabNonHangul);
				}
			}
			static MetaClass()
			{
				fInstance = new TPlJohabNonHangul.MetaClass();
			}

			public override object @new()
            {
				return new TPlJohabNonHangul();
			}
			
			public override object @new(int Shift)
            {
				return new TPlJohabNonHangul(Shift);
			}
			
			public override object @new(bool NoInit)
            {
				return new TPlJohabNonHangul(NoInit);
			}
		}
		#endregion
	}
}
