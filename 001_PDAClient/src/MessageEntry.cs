using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PDAClient;
using PDAClient.REST;


namespace PDAClient
{
	/// <summary>
	/// One display line in a message ListBox. Lines that share a key form one message. The first
	/// line of a message shows a bullet and continuations show an indent.
	/// </summary>
	class MessageEntry
	{
		/// <summary>
		/// Rows of slack TopEntry allows when deciding whether to keep a message's first line in
		/// view.
		/// </summary>
		public int numberOfEntries = 10;
		public string key { get; set; }
		public string msg { get; set; }
		public bool continuation { get; set; }
		public bool lastContinuation { get; set; }

		public override string ToString()
		{
			return (continuation ? "  " : "• ") + msg;
		}

		/// <summary>
		/// Creates a new ListBox message entry with a string
		/// key, a message to display, and whether it is a
		/// continuation of a larger message.
		/// </summary>
		/// <param name="Key">the top-level key of this type of message entry</param>
		/// <param name="message">the message entry to display</param>
		/// <param name="bContinuation">true if a continuation of a larger message</param>
		public MessageEntry(string Key, string message, bool bContinuation)
		{
			key = Key;
			msg = message;
			continuation = bContinuation;
		}

		/// <summary>
		/// Given a message to display and a key to display the message under,
		/// displays the message as multiple lines in a list box or updates
		/// existing entries under this key if replacement is set.
		/// </summary>
		/// <param name="mentry">the new message to enter</param>
		/// <param name="mbox">the UI list box to show message entries in</param>
		/// <param name="msg">the message to display</param>
		/// <param name="key">the message's key</param>
		/// <param name="bReplace">true to replace existing messages under this key</param>
		/// <returns>MessageEntry the last MessageEntry displayed</returns>
		public static MessageEntry SetLongMessage(
			MessageEntry mentry, ListBox mbox, string msg, string key, bool bReplace)
		{
			// An empty key does nothing and returns mentry unchanged.
			if (key != "")
			{
				// Break the passed-in message into multiple display lines and put them in our listbox.
				List<string> lines;
				// Wrapping takes the control, so it runs on the control's own thread when called
				// from another thread.
				if (mbox.InvokeRequired)
				{
					lines = (List<string>)mbox.Invoke(new GetWrappedLines(HHSUtils2.WrapText), mbox, msg);
				}
				else
				{
					lines = HHSUtils2.WrapText(mbox, msg);
				}

				bool bFirst = true;
				foreach (String sLine in lines)
				{
					if (bFirst)
					{
						// Old lines under the key are cleared once, before the first new line is
						// added.
						if (bReplace)
						{
							RemoveEntry(mbox, key);
						}
					}

					// Only the first line of a replacement is a message head. In append mode every
					// line, including the first, is a continuation.
					mentry = new MessageEntry(key, sLine, (!bFirst || !bReplace));
					mentry.lastContinuation = false;
					mentry.TopEntry(mbox);
					bFirst = false;
				}

				// Marks the line just placed as the end of the message.
				mentry.lastContinuation = true;
			}

			return mentry;
		}

		/// <summary>
		/// Copies a cancel request from the web layer into the form's flag, then keeps Continue in
		/// step with it. It runs before each direct list change made on the UI thread.
		/// </summary>
		static void CheckCancel()
		{
			if (!WebRequestState.Continue)
			{
				frmCentral.CancelWebOperationInProgress = true;
				frmCentral.LoginUnauthorized = WebRequestState.LoginUnauthorized;
			}

			WebRequestState.Continue = !frmCentral.CancelWebOperationInProgress;
		}

		/// <summary>
		/// Gets the key of the first message in the list box
		/// </summary>
		/// <param name="lb">the list box to search for the key in</param>
		public static string FirstKey(ListBox lb)
		{
			// Skips items that are not MessageEntry. Returns empty when there is no such item.
			for (int ii = 0; ii < lb.Items.Count; ii++)
			{
				if (lb.Items[ii] is MessageEntry)
				{
					return ((MessageEntry)lb.Items[ii]).key;
				}
			}

			return "";
		}

		/// <summary>
		/// Updates or adds an entry to the given UI list box.
		/// </summary>
		/// <param name="lb">the list box to update or add the message entry in</param>
		/// <param name="afterKey">the key to enter the message under or null for top entry</param>
		public void UpdateEntry(ListBox lb, string afterKey)
		{
			int iEntry;
			// If an entry with this key exists, the first one is replaced in place and nothing
			// else moves.
			for (iEntry = 0; iEntry < lb.Items.Count; iEntry++)
			{
				if (lb.Items[iEntry] is MessageEntry)
				{
					MessageEntry me = (MessageEntry)lb.Items[iEntry];
					if (me.key == key)
					{
						if (lb.InvokeRequired)
						{
							InvokableListBox invoker = new InvokableListBox(lb);
							lb.Invoke(new ReplaceEntryDelegate(invoker.ReplaceEntry), iEntry, this);
						}
						else
						{
							CheckCancel();
							lb.Items[iEntry] = this;
						}

						return;
					}
				}
			}

			// Not an existing message, add.
			if (String.IsNullOrEmpty(afterKey))
			{
				TopEntry(lb);
			}
			else
			{
				// Inserts right after the first run of afterKey entries, before the next entry
				// with a different key. Items that are not MessageEntry are skipped while looking.
				bool bAfterKeyMatched = false;
				for (int ii = 0; ii < lb.Items.Count; ii++)
				{
					if (lb.Items[ii] is MessageEntry)
					{
						MessageEntry me = (MessageEntry)lb.Items[ii];
						if (me.key == afterKey)
						{
							bAfterKeyMatched = true;
						}
						else if (bAfterKeyMatched)
						{
							if (lb.InvokeRequired)
							{
								InvokableListBox invoker = new InvokableListBox(lb);
								lb.Invoke(new InsertListBoxEntry(lb.Items.Insert), ii, this);
							}
							else
							{
								CheckCancel();
								lb.Items.Insert(ii, this);
							}

							return;
						}
					}
				}

				// The afterKey entries were last in the list, so the entry is appended at the end.
				if (bAfterKeyMatched)
				{
					// At end
					if (lb.InvokeRequired)
					{
						InvokableListBox invoker = new InvokableListBox(lb);
						lb.Invoke(new InsertListBoxEntry(lb.Items.Insert), lb.Items.Count, this);
					}
					else
					{
						CheckCancel();
						lb.Items.Insert(lb.Items.Count, this);
					}
				}
				else
				{
					// Not found, enter at top
					TopEntry(lb);
				}
			}
		}

		#region BackColor Invoker

		/// <summary>
		/// Supplies Invoke targets that touch the list box on its own thread.
		/// </summary>
		private class InvokableListBox
		{
			System.Windows.Forms.ListBox listbox;
			public InvokableListBox(System.Windows.Forms.ListBox lb)
			{
				listbox = lb;
			}

			public void SetTopIndex(int index)
			{
				listbox.TopIndex = index;
				CheckCancel();
			}

			public void ReplaceEntry(int at, object replacement)
			{
				listbox.Items[at] = replacement;
			}
		}
		#endregion

		#region Delegates
		delegate void RefreshListBoxDelegate();
		delegate void RemoveListBoxEntry(int index);
		delegate void SetListBoxTopEntry(int index);
		delegate void InsertListBoxEntry(int index, object obj);
		delegate void ReplaceEntryDelegate(int at, object replacement);
		delegate void ClearListBoxEntries();

		delegate List<string> GetWrappedLines(Control ctl, string text);
		#endregion

		/// <summary>
		/// Move the given message entry to the top of the list. TopEntry does not
		/// necessarily place any "paragraph" message at the very top, but rather
		/// located where messages will either not be hidden or as high up as possible.
		/// </summary>
		/// <param name="lb">the list box to move the message entry in</param>
		public void TopEntry(ListBox lb)
		{
			// A message head goes to row 0. It overwrites a same-key row already there, and other
			// same-key rows are removed. A continuation goes right after the lowest same-key row,
			// or at row 0 when none exists.
			int iInsertPos = -1;
			// First row that already holds this key; it decides the scroll position.
			int iTopIndex = -1;
			bool bMove = false;

			// Move to top of list.
			for (int ii = 0; ii < lb.Items.Count; ii++)
			{
				if (lb.Items[ii] is MessageEntry)
				{
					MessageEntry me = (MessageEntry)lb.Items[ii];
					if (me.key == key)
					{
						iTopIndex = ii;
						break;
					}
				}
			}

			// Walks upward so that removals do not shift rows still to be visited.
			for (int ii = lb.Items.Count - 1; ii >= 0; ii--)
			{
				if (lb.Items[ii] is MessageEntry)
				{
					MessageEntry me = (MessageEntry)lb.Items[ii];
					if (me.key == key)
					{
						// iInsertPos stays -1 on this path, so only a same-key row at index 0 is
						// kept to be overwritten.
						if (!continuation)
						{
							// Don't repeat blank messages at top
							if (iInsertPos + 1 == ii)
							{
								// The blank message already appears in the top.
								bMove = true;
							}
							else if (lb.InvokeRequired)
							{
								lb.Invoke(new RemoveListBoxEntry(lb.Items.RemoveAt), ii);
							}
							else
							{
								CheckCancel();
								lb.Items.RemoveAt(ii);
							}
						}
						else if (iInsertPos < 0)
						{
							// Check to see if deleting one common ending row
							// from two topmost entries for same paragraph.
							if (me.lastContinuation && lastContinuation)
							{
								// Two closing rows of the same message: the lower one is
								// overwritten instead of another row being added.
								if (ii > 0 && (lb.Items[ii - 1] is MessageEntry))
								{
									MessageEntry me2 = (MessageEntry)lb.Items[ii - 1];
									if (me2.key == key)
									{
										// The second portion of this paragraph appended
										// to first, delete first matching row as duplicate.
										bMove = true;
										iInsertPos = ii - 1;
										break;
									}
								}
							}

							iInsertPos = ii;
							break;
						}
					}
				}
			}

			// With bMove set, row iInsertPos + 1 is overwritten. Otherwise the entry is inserted
			// at that row.
			if (bMove)
			{
				if (lb.InvokeRequired)
				{
					InvokableListBox invoker = new InvokableListBox(lb);
					lb.Invoke(new ReplaceEntryDelegate(invoker.ReplaceEntry), iInsertPos + 1, this);
					// Keeps the message's first row in view when it lies within numberOfEntries
					// rows above the insert point. Example: inserting after row 14 with the key
					// first at row 8 scrolls to 8; with it first at row 3, it scrolls to 15.
					if (iTopIndex >= 0 && iTopIndex > iInsertPos - numberOfEntries)
					{
						lb.Invoke(new SetListBoxTopEntry(invoker.SetTopIndex), iTopIndex);
					}
					else
					{
						lb.Invoke(new SetListBoxTopEntry(invoker.SetTopIndex), iInsertPos + 1);
					}
				}
				else
				{
					CheckCancel();
					lb.Items[iInsertPos + 1] = this;
					if (iTopIndex >= 0 && iTopIndex > iInsertPos - numberOfEntries)
					{
						lb.TopIndex = iTopIndex;
					}
					else
					{
						lb.TopIndex = iInsertPos + 1;
					}
				}
			}
			else
			{
				if (lb.InvokeRequired)
				{
					InvokableListBox invoker = new InvokableListBox(lb);
					lb.Invoke(new InsertListBoxEntry(lb.Items.Insert), iInsertPos + 1, this);
					if (iTopIndex >= 0 && iTopIndex > iInsertPos - numberOfEntries)
					{
						lb.Invoke(new SetListBoxTopEntry(invoker.SetTopIndex), iTopIndex);
					}
					else
					{
						lb.Invoke(new SetListBoxTopEntry(invoker.SetTopIndex), iInsertPos + 1);
					}
				}
				else
				{
					CheckCancel();
					lb.Items.Insert(iInsertPos + 1, this);
					if (iTopIndex >= 0 && iTopIndex > iInsertPos - numberOfEntries)
					{
						lb.TopIndex = iTopIndex;
					}
					else
					{
						lb.TopIndex = iInsertPos + 1;
					}
				}
			}

			RefreshListBox(lb);
		}

		/// <summary>
		/// Given a key and a UI list box, removes all messages under this key from the box.
		/// </summary>
		public static void RemoveEntry(ListBox lb, string key)
		{
			// Walks backward so that RemoveAt does not shift rows not yet checked.
			for (int ii = lb.Items.Count - 1; ii >= 0; ii--)
			{
				if (lb.Items[ii] is MessageEntry)
				{
					MessageEntry me = (MessageEntry)lb.Items[ii];
					if (me.key == key)
					{
						if (lb.InvokeRequired)
						{
							lb.Invoke(new RemoveListBoxEntry(lb.Items.RemoveAt), ii);
						}
						else
						{
							CheckCancel();
							lb.Items.RemoveAt(ii);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every message from the list box, on the list box's own thread.
		/// </summary>
		public static void ClearEntries(ListBox lb)
		{
			if (lb.InvokeRequired)
			{
				lb.Invoke(new ClearListBoxEntries(lb.Items.Clear));
			}
			else
			{
				CheckCancel();
				lb.Items.Clear();
			}
		}

		static void RefreshListBox(ListBox lb)
		{
		}
	}
}
