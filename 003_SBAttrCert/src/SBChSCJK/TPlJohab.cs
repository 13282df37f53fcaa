/*
 * Describes Johab as a mixed charset of three components: the Johab non-Hangul and Hangul classes
 * and ISO-8859-1. They are listed by index in a static array that the base class reads through
 * GetCharsetClass and GetCharsetsCount. The static constructor fills that array before registering
 * the singleton MetaClass, which creates instances through its @new overloads.
 */
using System;

namespace SBChSCJK
{
	public class TPlJohab : SBChSConvBase.TPlMixedCharset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] gy;
		
		static TPlJohab()
		{
			// The position in this array is the Index every override receives, and
			// GetCharsetsCount must stay equal to its length of 3.
			gy = new SBChSConvBase.TPlCharset.MetaClass[3]{TPlJohabNonHangul.MetaClass.Instance, TPlJohabHangul.MetaClass.Instance, SBChSConvBase.TPlISO_8859_1.MetaClass.Instance};
			SBChSConvBase.__Global.RegisterCharset(TPlJohab.MetaClass.Instance);
		}
		
		/// <summary>
		/// An Index outside 0..2 throws IndexOutOfRangeException.
		/// </summary>
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
            SBChSConvBase.TPlCharset.MetaClass a = gy[Index];
			return a;
		}
		
		protected internal override int GetCharsetsCount()
		{
			int a = 3;
			return a;
		}
		
		/// <summary>
		/// Every component gets shift 0, and unlike GetCharsetClass this method accepts any Index
		/// without touching an array.
		/// </summary>
		protected internal override int GetCharsetShift(int Index)
		{
			int a = 0;
			return a;
		}
		
		protected internal override string GetAliases()
		{
			string a = "Johab,cp1361,1361";
			return a;
		}
		
		public override string GetCategory()
		{
			string a = "Korean";
			return a;
		}
		
		public override string GetDescription()
		{
			string a = "Korean (Johab)";
			return a;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlJohab.MetaClass.fInstance;
		}
		public TPlJohab() : base()
		{
		}
		public TPlJohab(int Shift) : base(Shift)
		{
		}
		public TPlJohab(bool NoInit) : base(NoInit)
		{
		}
		#region Nested Types
		public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
		{
			internal static readonly TPlJohab.MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			public static TPlJohab.MetaClass Instance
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
					return typeof(TPlJohab);
				}
			}
			static MetaClass()
			{
				fInstance = new TPlJohab.MetaClass();
			}

            public override object @new()
            {
				return new TPlJohab();
			}
			
			public override object @new(int Shift)
            {
				return new TPlJohab(Shift);
			}
			
			public override object @new(bool NoInit)
            {
				return new TPlJohab(NoInit);
			}
		}
		#endregion
	}
}
