using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBStringList
{
	/// <summary>
	/// A list of strings; lines of the form name=value can be looked up by name. OnChange fires
	/// after every change made through the list's own methods.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElStringList : ArrayList
	{
		private TNotifyEvent FOnChange;

		public TElStringList() : base()
		{
		}

		protected void Changed()
		{
			if (FOnChange != null)
				FOnChange(this);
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

		public int Add(string S)
		{
			int Result = base.Add(S);
			Changed();
			return Result;
		}

		public override void Clear()
		{
			base.Clear();
			Changed();
		}

		public override void RemoveAt(int Index)
		{
			base.RemoveAt(Index);
			Changed();
		}

		/// <summary>
		/// Makes this list a copy of Source (an empty list when Source is null).
		/// </summary>
		public void Assign(TElStringList Source)
		{
			base.Clear();
			if (Source != null)
				base.AddRange(Source);
			Changed();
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
