/*
 * Describes ISO-2022-KR as two component charsets, ISO-8859-1 and KS X 1001, each in a group of
 * its own. Static arrays hold one designation byte string per charset and one shift byte per
 * group, and the base class reads them through the Get overrides. The static constructor fills the
 * arrays before registering the singleton MetaClass globally, and that MetaClass builds instances
 * through @new.
 */
using System;

namespace SBChSCJK
{
    public class TPlISO_2022_KR : TPlCustomISO_2022Charset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] hb;
		
		private static readonly SBConstants.TByteArrayConst[] hc;
		
		private static readonly SBConstants.TByteArrayConst[] hd;
		
		static TPlISO_2022_KR()
		{
			hb = new SBChSConvBase.TPlCharset.MetaClass[2]{SBChSConvBase.TPlISO_8859_1.MetaClass.Instance, csKS_X_1001.TPlKS_X_1001.MetaClass.Instance};
			// Designation strings are indexed by charset: entry 1 is a four-byte sequence
			// beginning with ESC (0x1B), and entry 0 holds no bytes.
			hc = new SBConstants.TByteArrayConst[2]{(SBConstants.TByteArrayConst)"", (SBConstants.TByteArrayConst)"\u001B$)C"};
			// Group shift bytes are indexed by group: group 0 uses 0x0F (SI) and group 1 uses 0x0E
			// (SO).
			hd = new SBConstants.TByteArrayConst[2]{(SBConstants.TByteArrayConst)'\u000F', (SBConstants.TByteArrayConst)'\u000E'};
			SBChSConvBase.__Global.RegisterCharset(TPlISO_2022_KR.MetaClass.Instance);
		}
		
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
            SBChSConvBase.TPlCharset.MetaClass a = hb[Index];
			return a;
		}
		
		protected internal override int GetCharsetsCount()
		{
			int a = 2;
			return a;
		}
		
		protected internal override byte[] GetCharsetDesignationString(int Index)
		{
			byte[] a;
			a = (byte[]) hc[Index];
			return a;
		}
		
		/// <summary>
		/// Returns the index itself, so charset 0 sits in group 0 and charset 1 in group 1. This
		/// identity only holds while hb and hd keep the same order and length.
		/// </summary>
		protected internal override int GetCharsetGroup(int Index)
		{
			int a = Index;
			return a;
		}
		
		protected internal override int GetGroupsCount()
		{
			int a = 2;
			return a;
		}
		
		/// <summary>
		/// A GroupIndex outside 0..1 throws IndexOutOfRangeException.
		/// </summary>
		protected internal override byte[] GetGroupShiftString(int GroupIndex)
		{
			byte[] a;
			a = (byte[]) hd[GroupIndex];
			return a;
		}
		
		protected internal override string GetAliases()
		{
			string a = "iso-2022-kr,iso-2022_kr,iso_2022_kr,csISO2022KR,50225";
			return a;
		}
		
		public override string GetCategory()
		{
			string a = "Korean";
			return a;
		}
		
		public override string GetDescription()
		{
			string a = "Korean (ISO-2022-KR)";
			return a;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlISO_2022_KR.MetaClass.fInstance;
		}
		public TPlISO_2022_KR() : base()
		{
		}
		public TPlISO_2022_KR(bool NoInit) : base(NoInit)
		{
		}
		public TPlISO_2022_KR(int Shift) : base(Shift)
		{
		}
		#region Nested Types
		public class MetaClass : TPlCustomISO_2022Charset.MetaClass
		{
			internal static readonly TPlISO_2022_KR.MetaClass fInstance;
			
			public MetaClass() : base()
			{
			}
			
			public static TPlISO_2022_KR.MetaClass Instance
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
					return typeof(TPlISO_2022_KR);
				}
			}
			static MetaClass()
			{
				fInstance = new TPlISO_2022_KR.MetaClass();
			}

            public override object @new()
            {
				return new TPlISO_2022_KR();
			}
			
			public override object @new(bool NoInit)
            {
				return new TPlISO_2022_KR(NoInit);
			}
			
			public override object @new(int Shift)
            {
				return new TPlISO_2022_KR(Shift);
			}
		}
		#endregion
	}
}
