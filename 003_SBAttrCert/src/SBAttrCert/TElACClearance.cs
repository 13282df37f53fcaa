/*
 * Reads and writes a SEQUENCE that holds a [0] policy identifier, a [1] class list and an optional
 * SET of security categories. The policy identifier is kept as raw content bytes. The class list
 * is handled by an owned TElACClassList. Each category is a TElACSecurityCategory held in an
 * ArrayList. Destroy frees every category still in the list and the class list, and releases the
 * policy bytes, so categories added to the list become owned by this instance.
 */
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBAttrCert
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACClearance : TSBDisposableBase
	{
		
		protected internal byte[] FPolicyID;
		
		protected internal TElACClassList FClassList;
		
		protected internal ArrayList FSecurityCategories;
		
		/// <summary>
		/// Returns null rather than throwing for an index outside 0..Count-1, and the
		/// SecurityCategories indexer passes that null on.
		/// </summary>
		protected internal TElACSecurityCategory GetSecurityCategory(int Index)
		{
			TElACSecurityCategory Result = null;
			
			if (Index >= 0 && Index < FSecurityCategories.Count)
				Result = FSecurityCategories[Index] as TElACSecurityCategory;
			
			return Result;
		}
		
		protected internal int GetSecurityCategoryCount()
		{
			int Result;
			
			Result = FSecurityCategories.Count;
			
			return Result;
		}
		
		public TElACClearance()
		{
			FClassList = new TElACClassList();
			FPolicyID = SBUtils.__Global.EmptyArray();
			FSecurityCategories = new ArrayList();
		}
		
		public override void Destroy()
		{
			
			int i;
			int stop = FSecurityCategories.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				(FSecurityCategories[i] as TElACSecurityCategory).Free();
			}
			object function = FClassList;
			SBUtils.__Global.FreeAndNil(ref function);
			FClassList = (TElACClassList)function;
			function = FSecurityCategories;
			SBUtils.__Global.FreeAndNil(ref function);
			FSecurityCategories = (System.Collections.ArrayList)function;
			SBUtils.__Global.ReleaseArray(ref FPolicyID);
			
			base.Destroy();
		}
		
		public void  LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if (!Tag.CheckType(48, true))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			// Two elements mean there is no category SET; three mean the SET is present.
			if ((Tag.Count != 2) && (Tag.Count != 3))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			TElASN1SimpleTag sTag;
			TElASN1ConstrainedTag ctag;
			TElASN1ConstrainedTag stag;
			sTag = (TElASN1SimpleTag)Tag.GetField(0);
			if (!sTag.CheckType(128, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			// The content bytes are kept as they are, with no OID decoding.
			FPolicyID = sTag.Content;
			sTag = (TElASN1SimpleTag)Tag.GetField(1);
			if (!sTag.CheckType(129, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
			}
			// the class list reads its BIT STRING under the universal tag
			sTag.TagId = 3;
			FClassList.LoadFromTag(sTag);
			if (Tag.Count == 3)
			{
				ctag = (TElASN1ConstrainedTag)Tag.GetField(2);
				if (!ctag.CheckType(49, true))
				{
					throw new EElAttrCertificateError("Wrong attribute certificate format", 37377, 0);
				}
				TElACSecurityCategory SC;
				int i;
				int stop = ctag.Count - 1;
				// Categories are appended to whatever the list already holds. A category that
				// fails to load is freed before the exception is rethrown, and the categories
				// added before it stay in the list.
				for (i = 0; i <= stop; i++)
				{
					stag = (TElASN1ConstrainedTag)ctag.GetField(i);
					SC = new TElACSecurityCategory();
					try
					{
						SC.LoadFromTag(stag);
						FSecurityCategories.Add(SC);
					}
					catch (System.Exception )
					{
						object function = SC;
						SBUtils.__Global.FreeAndNil(ref function);
						SC = (TElACSecurityCategory)function;
						throw ;
					}
				}
			}
		}
		
		public void  SaveToTag(TElASN1ConstrainedTag Tag)
		{
			TElASN1ConstrainedTag tag;
			TElASN1ConstrainedTag stag;
			TElASN1SimpleTag ptag;
			Tag.TagId = 48;
			ptag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			ptag.TagId = 128;
			ptag.Content = FPolicyID;
			ptag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			FClassList.SaveToTag(ptag);
			// [1], as LoadFromTag reads it
			ptag.TagId = 129;
			// The SET is written only when there is at least one category, and LoadFromTag reads
			// the result back as the two-element form.
			if (FSecurityCategories.Count > 0)
			{
				tag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				tag.TagId = 49;
				TElACSecurityCategory SC;
				int i;
				int stop = FSecurityCategories.Count - 1;
				for (i = 0; i <= stop; i++)
				{
					stag = (TElASN1ConstrainedTag)tag.GetField(tag.AddField(true));
					SC = FSecurityCategories[i] as TElACSecurityCategory;
					SC.SaveToTag(stag);
				}
			}
		}
		
		/// <summary>
		/// Returns the ArrayList index of the added category; from then on the list owns it and
		/// Destroy frees it.
		/// </summary>
		public int AddSecurityCategory(TElACSecurityCategory Value)
		{
			int Result;
			
			Result = FSecurityCategories.Add(Value);
			
			return Result;
		}
		
		public void  RemoveSecurityCategory(int Index)
		{
			// An out-of-range index is ignored. Once removed, the category is no longer freed by
			// Destroy, so it is left to the caller.
			if (Index >= 0 && Index < FSecurityCategories.Count)
				FSecurityCategories.RemoveAt(Index);
		}
		
		public byte[] PolicyID
		{
			get
			{
				return FPolicyID;
			}
			
			set
			{
				FPolicyID = value;
			}
			
		}
		
		public TElACClassList ClassList
		{
			get
			{
				return FClassList;
			}
			
		}
		
		[System.Runtime.CompilerServices.IndexerName("SecurityCategories")]
		public TElACSecurityCategory this[int Index]
		{
			get
			{
				TElACSecurityCategory Result;
				
				Result = GetSecurityCategory(Index);
				
				return Result;
			}
			
		}
		
		public int SecurityCategoriesCount
		{
			get
			{
				int Result;
				
				Result = GetSecurityCategoryCount();
				
				return Result;
			}
			
		}
	}
}
