/*
 * Reads and writes a SEQUENCE of optional controls: an INTEGER path length, a [0] permitted
 * attribute spec, a [1] excluded attribute spec, and a final BOOLEAN permit flag. LoadFromTag
 * fills the fields from a parsed ASN.1 tree. SaveToTag rebuilds the same layout, so the two must
 * keep the element order in step, with the BOOLEAN last. The object owns both TElACAttrSpec
 * instances and frees them in Destroy.
 */
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using System;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBAttrCert
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACAAControls : TSBDisposableBase
	{
		
		/// <summary>
		/// -1 means no path length; SaveToTag writes the INTEGER only when the value is zero or
		/// more.
		/// </summary>
		protected internal int FPathLenConstraint;
		
		protected internal TElACAttrSpec FPermittedAttrs;
		
		protected internal TElACAttrSpec FExcludedAttrs;
		
		protected internal bool FPermitSpecified;
		
		public TElACAAControls()
		{
			FPathLenConstraint = -1;
			// The permit flag starts true, and SaveToTag writes it even when nothing else is set.
			FPermitSpecified = true;
		}
		
		public override void Destroy()
		{
			object function = FPermittedAttrs;
			SBUtils.__Global.FreeAndNil(ref function);
			FPermittedAttrs = (TElACAttrSpec)function;
			function = FExcludedAttrs;
			SBUtils.__Global.FreeAndNil(ref function);
			FExcludedAttrs = (TElACAttrSpec)function;
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if (!Tag.CheckType(48, true))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			if ((Tag.Count == 0) || (Tag.Count > 4))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			TElASN1SimpleTag STag;
			// The last element is read as the BOOLEAN before the loop, so the loop stops one
			// element short of it; with a single element the loop runs zero times. Example:
			// INTEGER, [1], BOOLEAN gives Count 3 and stop 1, so indices 0 and 1 are dispatched.
			STag = (TElASN1SimpleTag)Tag.GetField(Tag.Count - 1);
			FPermitSpecified = SBASN1Tree.__Global.ASN1ReadBoolean(STag);
			int i;
			int stop = Tag.Count - 2;
			for (i = 0; i <= stop; i++)
			{
				switch (Tag.GetField(i).TagId)
				{
					case 2:
						STag = (TElASN1SimpleTag)Tag.GetField(i);
						FPathLenConstraint = SBASN1Tree.__Global.ASN1ReadInteger(STag);
						break;
					
					// Constructed [0]. If the nested load fails, the half-built spec is freed and
					// the field is reset to null before the exception is rethrown.
					case 160:
						FPermittedAttrs = new TElACAttrSpec();
						try
						{
							FPermittedAttrs.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(i));
						}
						catch (System.Exception )
						{
							object function = FPermittedAttrs;
							SBUtils.__Global.FreeAndNil(ref function);
							FPermittedAttrs = (TElACAttrSpec)function;
							throw ;
						}
						break;
					
					case 161:
						FExcludedAttrs = new TElACAttrSpec();
						try
						{
							FExcludedAttrs.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(i));
						}
						catch (System.Exception )
						{
							object function1 = FExcludedAttrs;
							SBUtils.__Global.FreeAndNil(ref function1);
							FExcludedAttrs = (TElACAttrSpec)function1;
							throw ;
						}
						break;
					
					default: throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
				}
			}
		}
		
		public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 48;
			TElASN1SimpleTag stag;
			if (FPathLenConstraint >= 0)
			{
				stag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				SBASN1Tree.__Global.ASN1WriteInteger(stag, FPathLenConstraint);
			}
			TElASN1ConstrainedTag seq;
			if (FPermittedAttrs != null)
			{
				seq = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				FPermittedAttrs.SaveToTag(seq);
				// The tag id is set after the spec has written itself, so the SEQUENCE it builds
				// is retagged as [0] here and as [1] below, which are the ids LoadFromTag
				// dispatches on.
				seq.TagId = 160;
			}
			if (FExcludedAttrs != null)
			{
				seq = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				FExcludedAttrs.SaveToTag(seq);
				seq.TagId = 161;
			}
			stag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			SBASN1Tree.__Global.ASN1WriteBoolean(stag, FPermitSpecified);
		}
		
		public int PathLenConstraint
		{
			get
			{
				return FPathLenConstraint;
			}
			
			set
			{
				FPathLenConstraint = value;
			}
			
		}
		
		public TElACAttrSpec PermittedAttrs
		{
			get
			{
				return FPermittedAttrs;
			}
			
			set
			{
				// The assigned object becomes owned by this instance, since Destroy frees whatever
				// the field holds.
				FPermittedAttrs = value;
			}
			
		}
		
		public TElACAttrSpec ExcludedAttrs
		{
			get
			{
				return FExcludedAttrs;
			}
			
			set
			{
				FExcludedAttrs = value;
			}
			
		}
		
		public bool PermitSpecified
		{
			get
			{
				return FPermitSpecified;
			}
			
			set
			{
				FPermitSpecified = value;
			}
			
		}
	}
}
