/*
 * Reads and writes a SEQUENCE of a service name, an identity name and an optional
 * authentication-info string. Both names are owned TElGeneralName objects that the constructor
 * creates and LoadFromTag fills in place. The third element's content bytes become a string
 * through StringOfBytes, and SaveToTag writes that string back as an OCTET STRING.
 */
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using SBX509Ext;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBAttrCert
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACSvceAuthInfo : TSBDisposableBase
	{
		
		protected internal TElGeneralName FService;
		
		protected internal TElGeneralName FIdent;
		
		protected internal string FAuthInfo;
		
		public TElACSvceAuthInfo()
		{
			FService = new TElGeneralName();
			FIdent = new TElGeneralName();
			FAuthInfo = SBStrUtils.__Global.EmptyString;
		}
		
		public override void Destroy()
		{
			object function = FService;
			SBUtils.__Global.FreeAndNil(ref function);
			FService = (SBX509Ext.TElGeneralName)function;
			function = FIdent;
			SBUtils.__Global.FreeAndNil(ref function);
			FIdent = (SBX509Ext.TElGeneralName)function;
			SBUtils.__Global.ReleaseString(ref FAuthInfo);
			
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if (!Tag.CheckType(48, true))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			if ((Tag.Count != 2) && (Tag.Count != 3))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			TElASN1CustomTag tag;
			tag = Tag.GetField(0);
			// The service must come first and the identity second; a false result from either
			// name's loader throws.
			if (!FService.LoadFromTag(tag))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			tag = Tag.GetField(1);
			if (!FIdent.LoadFromTag(tag))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			// The third element's tag is not checked; only its content is used. With two elements,
			// FAuthInfo keeps its current value.
			if (Tag.Count == 3)
			{
				TElASN1SimpleTag stag;
				stag = (TElASN1SimpleTag)Tag.GetField(2);
				FAuthInfo = SBUtils.__Global.StringOfBytes(stag.Content);
			}
		}
		
		public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 48;
			TElASN1SimpleTag stag;
			stag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			FService.SaveToTag(stag);
			stag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			FIdent.SaveToTag(stag);
			// An empty string writes no third element, so it loads back as the two-element form.
			if (((FAuthInfo != null)?FAuthInfo.Length:0) > 0)
			{
				stag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				stag.TagId = 4;
				stag.Content = SBUtils.__Global.BytesOfString(FAuthInfo);
			}
		}
		
		public TElGeneralName Service
		{
			get
			{
				return FService;
			}
			
		}
		
		public TElGeneralName Ident
		{
			get
			{
				return FIdent;
			}
			
		}
		
		public string AuthInfo
		{
			get
			{
				return FAuthInfo;
			}
			
			set
			{
				FAuthInfo = value;
			}
			
		}
	}
}
