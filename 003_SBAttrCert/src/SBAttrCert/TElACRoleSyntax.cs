/*
 * Reads and writes a SEQUENCE made of an optional role authority (general names) and a required
 * role name (a single general name). LoadFromTag accepts both the implicit [0]/[1] forms and the
 * explicit [0]/[1] forms that wrap one element. SaveToTag always writes the explicit forms. The
 * role name is created in the constructor and loaded in place, while the authority exists only
 * once it has been loaded or assigned.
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
	public class TElACRoleSyntax : TSBDisposableBase
	{
		
		protected internal TElGeneralNames FRoleAuthority;
		
		protected internal TElGeneralName FRoleName;
		
		public TElACRoleSyntax()
		{
			FRoleName = new TElGeneralName();
		}
		
		public override void Destroy()
		{
			object function = FRoleName;
			SBUtils.__Global.FreeAndNil(ref function);
			FRoleName = (SBX509Ext.TElGeneralName)function;
			function = FRoleAuthority;
			SBUtils.__Global.FreeAndNil(ref function);
			FRoleAuthority = (SBX509Ext.TElGeneralNames)function;
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if (!Tag.CheckType(48, true))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			if ((Tag.Count != 1) && (Tag.Count != 2))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			TElASN1ConstrainedTag STag;
			TElASN1ConstrainedTag CTag;
			// Records whether a name element has been seen. LoadFromTag fails at the end without
			// one, so a SEQUENCE that holds only an authority is rejected.
			bool NameLoaded = false;
			int i;
			int stop = Tag.Count - 1;
			// Elements are dispatched by tag, so their order does not matter. Example: SEQUENCE {
			// [1] { uri } } has Count 1, so the loop runs once, takes the 161 branch and sets
			// NameLoaded, and the final check passes.
			for (i = 0; i <= stop; i++)
			{
				STag = (TElASN1ConstrainedTag)Tag.GetField(i);
				if (STag.TagId == 128)
				{
					// Implicit [0]: the general names are loaded from this element itself. A
					// failed load frees the names and resets the field before throwing.
					FRoleAuthority = new TElGeneralNames();
					if (!FRoleAuthority.LoadFromTag(STag, false))
					{
						object function = FRoleAuthority;
						SBUtils.__Global.FreeAndNil(ref function);
						FRoleAuthority = (SBX509Ext.TElGeneralNames)function;
						throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
				}
				else if (STag.TagId == 129)
				{
					// Implicit [1] is passed straight to the general name loader.
					NameLoaded = FRoleName.LoadFromTag(STag);
					if (!NameLoaded)
					{
						throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
				}
				else if (STag.TagId == 160)
				{
					// Explicit [0] must wrap exactly one element, and that element holds the
					// general names.
					if (STag.Count != 1)
					{
						throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
					CTag = (TElASN1ConstrainedTag)STag.GetField(0);
					FRoleAuthority = new TElGeneralNames();
					if (!FRoleAuthority.LoadFromTag(CTag, false))
					{
						object function1 = FRoleAuthority;
						SBUtils.__Global.FreeAndNil(ref function1);
						FRoleAuthority = (SBX509Ext.TElGeneralNames)function1;
						throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
				}
				else if (STag.TagId == 161)
				{
					if (STag.Count != 1)
					{
						throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
					// the name inside may be a primitive one (a URI, a DNS name ...)
					NameLoaded = FRoleName.LoadFromTag(STag.GetField(0));
					if (!NameLoaded)
					{
						throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
					}
				}
				else
				{
					throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
				}
			}
			if (!NameLoaded)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
		}
		
		/// <summary>
		/// Writes the explicit forms [0] and [1], each wrapping one element, which LoadFromTag
		/// reads back (a constructed tag can not carry the primitive ids 128 and 129).
		/// </summary>
		public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 48;
			TElASN1ConstrainedTag ctag;
			TElASN1SimpleTag stag;
			if (FRoleAuthority != null)
			{
				ctag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				ctag.TagId = 160;
				FRoleAuthority.SaveToTag((TElASN1ConstrainedTag)ctag.GetField(ctag.AddField(true)));
			}
			// The authority is written first and the name second.
			ctag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
			ctag.TagId = 161;
			stag = (TElASN1SimpleTag)ctag.GetField(ctag.AddField(false));
			FRoleName.SaveToTag(stag);
		}
		
		public TElGeneralNames RoleAuthority
		{
			get
			{
				return FRoleAuthority;
			}
			
			set
			{
				// The assigned object becomes owned by this instance, since Destroy frees the
				// field.
				FRoleAuthority = value;
			}
			
		}
		
		public TElGeneralName RoleName
		{
			get
			{
				return FRoleName;
			}
			
		}
	}
}
