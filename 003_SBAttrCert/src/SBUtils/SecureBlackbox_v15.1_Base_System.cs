/*
 * Extends ArrayList so that, while OwnsObjects is true, Clear, RemoveAt and RemoveRange dispose
 * each IDisposable item before removing it; every constructor sets OwnsObjects to true. Extract
 * removes an item through the base RemoveAt, so that item is not disposed. It returns the item, or
 * null when the item is not in the list.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;



namespace SBUtils
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TSBDisposableObjectList : ArrayList, IDisposable
	{
		public override void Clear()
		{
			if (OwnsObjects)
			{
				int i;
				object o;
				for (i = 0; i <= Count - 1; i++)
				{
					o = this[i];
					if (o is IDisposable)
						((IDisposable)o).Dispose();
				}
			}
			base.Clear();
		}
		public object Extract(object Item)
		{
			int P;
			object RV = null;
			P = IndexOf(Item);
			if (P >= 0)
			{
				RV = Item;
				base.RemoveAt(P);
			}
			return RV;
		}
		public override void RemoveAt(int Index)
		{
			if (OwnsObjects)
			{
				object o = this[Index];
				if (o is IDisposable)
					((IDisposable)o).Dispose();
			}
			base.RemoveAt(Index);
		}
		public override void RemoveRange(int Index, int aCount)
		{
			if (OwnsObjects)
			{
				int i;
				object o;
				// Disposes items Index through Index + aCount - 1; for Index 2 and aCount 3, that
				// is items 2, 3 and 4.
				for (i = Index; i <= Index + aCount - 1; i++)
				{
					o = this[i];
					if (o is IDisposable)
						((IDisposable)o).Dispose();
				}
			}
			base.RemoveRange(Index, aCount);
		}
		public bool OwnsObjects { get { return FOwnsObjects; } set { FOwnsObjects = value; } }
		public TSBDisposableObjectList(Int32 capacity) : base(capacity)
		{
			FOwnsObjects = true;
		}
		public TSBDisposableObjectList(ICollection c) : base(c)
		{
			FOwnsObjects = true;
		}
		public TSBDisposableObjectList() : base()
		{
			FOwnsObjects = true;
		}
	}
}
