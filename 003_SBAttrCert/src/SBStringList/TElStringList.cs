using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBStringList
{
	/// <summary>
	/// A list of strings, each with an associated object; lines of the form name=value can be
	/// looked up by name. A sorted list keeps its strings in ordinal, case-insensitive order.
	/// OnChange fires after every change, or once at the EndUpdate closing a
	/// BeginUpdate/EndUpdate block.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElStringList : ArrayList
	{
		private readonly List<object> FObjects = new List<object>();
		private TNotifyEvent FOnChange;
		private bool FSorted;
		private int FUpdateCount;
		private bool FChangedInUpdate;

		public TElStringList() : base()
		{
		}

		protected void Changed()
		{
			if (FUpdateCount > 0)
			{
				FChangedInUpdate = true;
				return;
			}
			if (FOnChange != null)
				FOnChange(this);
		}

		public void BeginUpdate()
		{
			FUpdateCount++;
		}

		public void EndUpdate()
		{
			if (FUpdateCount > 0 && --FUpdateCount == 0 && FChangedInUpdate)
			{
				FChangedInUpdate = false;
				Changed();
			}
		}

		public new string this[int Index]
		{
			get { return (string)base[Index]; }
			set
			{
				base[Index] = value;
				Changed();
			}
		}

		private int SortedIndexFor(string S)
		{
			int i = 0;
			while (i < Count && string.Compare((string)base[i], S, StringComparison.OrdinalIgnoreCase) <= 0)
				i++;
			return i;
		}

		public int AddObject(string S, object Obj)
		{
			int Index = FSorted ? SortedIndexFor(S) : Count;
			base.Insert(Index, S);
			FObjects.Insert(Index, Obj);
			Changed();
			return Index;
		}

		public int Add(string S)
		{
			return AddObject(S, null);
		}

		public override int Add(object Value)
		{
			return AddObject((string)Value, null);
		}

		public override void AddRange(ICollection C)
		{
			foreach (object Item in C)
				AddObject((string)Item, null);
		}

		public override void InsertRange(int Index, ICollection C)
		{
			foreach (object Item in C)
				InsertObject(Index++, (string)Item, null);
		}

		public void InsertObject(int Index, string S, object Obj)
		{
			base.Insert(Index, S);
			FObjects.Insert(Index, Obj);
			Changed();
		}

		public override void Insert(int Index, object Value)
		{
			InsertObject(Index, (string)Value, null);
		}

		public object get_Objects(int Index)
		{
			return FObjects[Index];
		}

		public void set_Objects(int Index, object Value)
		{
			FObjects[Index] = Value;
			Changed();
		}

		public override void Clear()
		{
			base.Clear();
			FObjects.Clear();
			Changed();
		}

		public override void RemoveAt(int Index)
		{
			base.RemoveAt(Index);
			FObjects.RemoveAt(Index);
			Changed();
		}

		public override void Remove(object Obj)
		{
			int Index = IndexOf(Obj);
			if (Index >= 0)
				RemoveAt(Index);
		}

		public override void RemoveRange(int Index, int Count)
		{
			base.RemoveRange(Index, Count);
			FObjects.RemoveRange(Index, Count);
			Changed();
		}

		public void Delete(int Index)
		{
			RemoveAt(Index);
		}

		/// <summary>
		/// Makes this list a copy of Source: the same strings and the same objects (an empty list
		/// when Source is null).
		/// </summary>
		public void Assign(TElStringList Source)
		{
			BeginUpdate();
			try
			{
				Clear();
				if (Source != null)
					for (int i = 0; i < Source.Count; i++)
						AddObject(Source[i], Source.FObjects[i]);
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// As Assign, but each object is copied: through ICloneable, or else through a public
		/// parameterless Clone method of the object's class; other objects are shared.
		/// </summary>
		public void AssignDeep(TElStringList Source)
		{
			BeginUpdate();
			try
			{
				Clear();
				if (Source != null)
					for (int i = 0; i < Source.Count; i++)
						AddObject(Source[i], CloneObject(Source.FObjects[i]));
			}
			finally
			{
				EndUpdate();
			}
		}

		private static object CloneObject(object Obj)
		{
			if (Obj == null)
				return null;
			if (Obj is ICloneable)
				return ((ICloneable)Obj).Clone();
			System.Reflection.MethodInfo M = Obj.GetType().GetMethod("Clone", Type.EmptyTypes);
			return (M != null) ? M.Invoke(Obj, null) : Obj;
		}

		/// <summary>
		/// Setting Sorted sorts the list at once; while it is set, new strings go to their sorted
		/// place.
		/// </summary>
		public bool Sorted
		{
			get { return FSorted; }
			set
			{
				if (value && !FSorted)
				{
					string[] Keys = new string[Count];
					object[] Objs = FObjects.ToArray();
					for (int i = 0; i < Count; i++)
						Keys[i] = (string)base[i];
					int[] Order = new int[Count];
					for (int i = 0; i < Count; i++)
						Order[i] = i;
					Array.Sort(Order, (a, b) =>
					{
						int c = string.Compare(Keys[a], Keys[b], StringComparison.OrdinalIgnoreCase);
						return (c != 0) ? c : a.CompareTo(b);
					});
					for (int i = 0; i < Count; i++)
					{
						base[i] = Keys[Order[i]];
						FObjects[i] = Objs[Order[i]];
					}
					FSorted = true;
					Changed();
				}
				else
					FSorted = value;
			}
		}

		/// <summary>
		/// Index of the first name=value line whose name equals Name, ignoring case; -1 if none.
		/// </summary>
		public int IndexOfName(string Name)
		{
			for (int i = 0; i < Count; i++)
			{
				string S = this[i] ?? "";
				int P = S.IndexOf('=');
				if (P >= 0 && string.Equals(S.Substring(0, P), Name, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Value of the name=value line with that name; an empty string if there is none.
		/// </summary>
		public string Value(string Name)
		{
			int i = IndexOfName(Name);
			if (i < 0)
				return "";
			string S = this[i];
			return S.Substring(S.IndexOf('=') + 1);
		}

		public event TNotifyEvent OnChange
		{
			add { FOnChange = (TNotifyEvent)Delegate.Combine(FOnChange, value); }
			remove { FOnChange = (TNotifyEvent)Delegate.Remove(FOnChange, value); }
		}
	}
}
