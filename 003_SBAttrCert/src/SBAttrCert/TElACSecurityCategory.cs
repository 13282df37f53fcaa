/*
 * Holds one security category as a [0] type and a [1] value, both kept as raw bytes. A primitive
 * [1] is stored as its content only. A constructed [1] is stored as its full encoding, header
 * included. FSimpleValue records which case applied, so that SaveToTag can write the value back.
 */
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBAttrCert
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACSecurityCategory : TSBDisposableBase
	{
		
		protected internal byte[] FType;
		
		protected internal byte[] FValue;
		
		protected internal bool FSimpleValue;
		
		public TElACSecurityCategory()
		{
			FType = SBUtils.__Global.EmptyArray();
			FValue = SBUtils.__Global.EmptyArray();
			FSimpleValue = true;
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FType);
			SBUtils.__Global.ReleaseArray(ref FValue);
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if (!Tag.CheckType(48, true))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			if (Tag.Count != 2)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			TElASN1SimpleTag sTag;
			sTag = (TElASN1SimpleTag)Tag.GetField(0);
			if (!sTag.CheckType(128, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			// The type is kept as content bytes, with no OID decoding.
			FType = sTag.Content;
			TElASN1CustomTag content;
			content = Tag.GetField(1);
			if ((!content.CheckType(129, false)) && (!content.CheckType(161, true)))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			FSimpleValue = !content.IsConstrained;
			if (content.IsConstrained)
			{
				// The first SaveToBuffer call starts with a length of zero, and the length it
				// returns is used to size FValue. The second call writes the encoding into it, and
				// the last SetLength trims FValue to the written length.
				int l = 0;
				content.SaveToBuffer(ref FValue, 0, ref l);
				SBUtils.__Global.SetLength(ref FValue, l);
				content.SaveToBuffer(ref FValue, 0, ref l);
				SBUtils.__Global.SetLength(ref FValue, l);
			}
			else
			{
				FValue = ((TElASN1SimpleTag)content).Content;
			}
		}
		
		public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 48;
			TElASN1SimpleTag sTag;
			sTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			sTag.TagId = 128;
			sTag.Content = FType;
			sTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			sTag.TagId = 129;
			sTag.Content = FValue;
			// For a constructed value FSimpleValue is false, so the stored full encoding is paired
			// with WriteHeader false.
			sTag.WriteHeader = FSimpleValue;
		}
		
		public byte[] AType
		{
			get
			{
				return FType;
			}
			
			set
			{
				FType = value;
			}
			
		}
		
		public byte[] Value
		{
			get
			{
				return FValue;
			}
			
			set
			{
				FValue = value;
			}
			
		}
		
		public bool SimpleValue
		{
			get
			{
				return FSimpleValue;
			}
			
			set
			{
				FSimpleValue = value;
			}
			
		}
	}
}
