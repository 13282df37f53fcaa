/*
 * Reads and writes a SEQUENCE made of an optional policy authority (general names) followed by a
 * SEQUENCE of values that share one ASN.1 string type. The values are kept as strings in FValues.
 * FValuesType records the tag used for them: 4 for OCTET STRING, 12 for UTF8String, 6 for OBJECT
 * IDENTIFIER. LoadFromTag decodes each value by that tag, and SaveToTag encodes each one back
 * under it.
 */
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using SBStringList;
using SBX509Ext;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBAttrCert
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACIetfAttrSyntax : TSBDisposableBase
	{
		
		protected internal TElGeneralNames FPolicyAuthority;
		
		protected internal TElStringList FValues;
		
		protected internal int FValuesType;
		
		public TElACIetfAttrSyntax()
		{
			FValues = new TElStringList();
			// New objects encode their values as UTF8String.
			FValuesType = 12;
		}
		
		public override void Destroy()
		{
			object function = FPolicyAuthority;
			SBUtils.__Global.FreeAndNil(ref function);
			FPolicyAuthority = (SBX509Ext.TElGeneralNames)function;
			function = FValues;
			SBUtils.__Global.FreeAndNil(ref function);
			FValues = (SBStringList.TElStringList)function;
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if (!Tag.CheckType(48, true))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			if ((Tag.Count == 0) || (Tag.Count > 2))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			TElASN1ConstrainedTag ctag;
			TElASN1SimpleTag stag;
			bool success;
			int i = 0;
			int j;
			// With two elements, the first is the policy authority. If its load returns false or
			// throws, the finally block frees it. A false result throws nothing, so parsing goes
			// on with no authority.
			if (Tag.Count == 2)
			{
				success = false;
				FPolicyAuthority = new TElGeneralNames();
				try
				{
					ctag = (TElASN1ConstrainedTag)Tag.GetField(i);
					i = i + 1;
					success = FPolicyAuthority.LoadFromTag(ctag, false);
				}
				finally
				{
					if (!success)
					{
						object function = FPolicyAuthority;
						SBUtils.__Global.FreeAndNil(ref function);
						FPolicyAuthority = (SBX509Ext.TElGeneralNames)function;
					}
				}
			}
			ctag = (TElASN1ConstrainedTag)Tag.GetField(i);
			i = i + 1;
			int stop = ctag.Count - 1;
			for (j = 0; j <= stop; j++)
			{
				stag = (TElASN1SimpleTag)ctag.GetField(j);
				if (j == 0)
				{
					// The first value's tag sets the type for all of them, and each later value is
					// decoded as that type whatever its own tag is. A type other than 4, 12 or 6
					// adds no values. An empty SEQUENCE leaves the type unchanged, and decoded
					// values are appended to any already in FValues.
					FValuesType = stag.TagId;
				}
				if (FValuesType == 4)
				{
					FValues.Add(SBUtils.__Global.StringOfBytes(stag.Content));
				}
				else if (FValuesType == 12)
				{
					FValues.Add(SBStrUtils.__Global.UTF8ToStr(stag.Content));
				}
				else if (FValuesType == 6)
				{
					FValues.Add(SBStrUtils.__Global.OIDToStr(stag.Content));
				}
			}
		}
		
		public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 48;
			TElASN1ConstrainedTag ctag;
			TElASN1SimpleTag stag;
			if (FPolicyAuthority != null)
			{
				ctag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				FPolicyAuthority.SaveToTag(ctag);
			}
			ctag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
			ctag.TagId = 48;
			int i;
			int stop = FValues.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				stag = (TElASN1SimpleTag)ctag.GetField(ctag.AddField(false));
				// Any other type throws, but only once a value is being written; with no values
				// the type is never checked.
				stag.TagId = (byte) FValuesType;
				if (FValuesType == 4)
				{
					stag.Content = SBUtils.__Global.BytesOfString(FValues[i]);
				}
				else if (FValuesType == 12)
				{
					stag.Content = SBStrUtils.__Global.StrToUTF8(FValues[i]);
				}
				else if (FValuesType == 6)
				{
					stag.Content = SBStrUtils.__Global.StrToOID(FValues[i]);
				}
				else
					throw new EElAttrCertificateError("Wrong certificate field value", 37379, 0);
			}
		}
		
		public TElGeneralNames PolicyAuthority
		{
			get
			{
				return FPolicyAuthority;
			}
			
			set
			{
				FPolicyAuthority = value;
			}
			
		}
		
		public TElStringList Values
		{
			get
			{
				return FValues;
			}
			
		}
		
		public int ValuesType
		{
			get
			{
				return FValuesType;
			}
			
			set
			{
				FValuesType = value;
			}
			
		}
	}
}
