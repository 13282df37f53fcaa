/*
 * Keeps an ordered list of OCSP responses that this storage owns and frees itself. Add either
 * stores a copy of the given response, made with Assign, or appends a new empty one, and returns
 * its index. Remove, Clear and Destroy free the entries they drop. IndexOf matches entries with
 * EqualsTo rather than by reference.
 */
using System;
using System.Collections;

using SBOCSPClient;
using SBUtils;
using SBTypes;

namespace SBOCSPStorage
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[PopulateAsyncMethods(true)]
	public class TElOCSPResponseStorage : TSBDisposableBase
	{
		private ArrayList FList;
		
		private TElOCSPResponse GetResponse(int Index)
		{
			return (FList[Index] as TElOCSPResponse);
		}
		
		private int GetCount()
		{
			return FList.Count;
		}

		public TElOCSPResponseStorage()
		{
			FList = new ArrayList();
		}
		
		public override void Destroy()
		{
			Clear();
			object List = FList;
			SBUtils.__Global.FreeAndNil(ref List);
			FList = List as ArrayList;
			base.Destroy();
		}
		
		/// <summary>
		/// Stores a copy, so the caller still owns Resp and later changes to Resp do not reach the
		/// stored entry.
		/// </summary>
		public int Add(TElOCSPResponse Resp)
		{
			TElOCSPResponse NewResp;

			NewResp = new TElOCSPResponse();
			NewResp.Assign(Resp);
			return FList.Add(NewResp);
		}
		
		public int Add()
		{
			return FList.Add(new TElOCSPResponse());
		}
		
		public void Remove(int Index)
		{
			TElOCSPResponse Resp = (FList[Index] as TElOCSPResponse);
			// The entry is taken out of the list before it is freed.
			FList.RemoveAt(Index);
			object Obj = Resp;
			SBUtils.__Global.FreeAndNil(ref Obj);
		}
		
		public int IndexOf(TElOCSPResponse Resp)
		{
			int i;
			
			int result = -1;
			for (i = 0; i <= FList.Count - 1; i++)
			{
				// Returns the first index whose response EqualsTo Resp. It returns -1 when the
				// storage is empty or nothing matches.
				if ((FList[i] as TElOCSPResponse).EqualsTo(Resp))
				{
					result = i;
					break;
				}
			}
			return result;
		}
		
		public void Clear()
		{
			TElOCSPResponse Resp;
			
			try
			{
				int i;
				for (i = 0; i <= FList.Count - 1; i++)
				{
					Resp = (FList[i] as TElOCSPResponse);
					object Obj = Resp;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
                // This runs even if freeing an entry throws, so the list is always emptied.
                FList.Clear();
			}
		}
		
		public void ExportTo(TElOCSPResponseStorage Storage)
		{
			int i;
			int Last = FList.Count - 1;
			
			for (i = 0; i <= Last; i++)
			{
				// Storage.Add copies each response, so the target gets its own instances. Last is
				// fixed before the loop, so it ends after the original count.
				Storage.Add(this[i]);
			}
		}
		
		[System.Runtime.CompilerServices.IndexerName("Responses")]
		public TElOCSPResponse this[int Index]
		{
			get
			{
				return GetResponse(Index);
			}
		}
		
		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

}
