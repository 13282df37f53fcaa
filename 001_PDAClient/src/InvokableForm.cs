/*
 * Wraps a Windows Forms form so its Text, Visible and Enabled values and its activation can be
 * used from any thread. Each synced property checks InvokeRequired: off the form's thread it
 * passes the matching plain Get or Set method to Form.Invoke, which blocks until the UI thread has
 * run it, and on the form's own thread it reads or writes the form directly. Foreground first
 * obtains the window handle the same way, then passes it to the native SetForegroundWindow.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PDAClient
{
	public class InvokableForm
	{
		/// <summary>
		/// Set once by the constructor; every accessor goes through this form.
		/// </summary>
		private Form _form;

		#region Setup

		public InvokableForm(Form form)
		{
			this._form = form;
		}
		#endregion

		#region Property methods
		public bool GetVisible()
		{
			return this._form.Visible;
		}

		public void SetVisible(bool visible)
		{
			this._form.Visible = visible;
		}

		public bool GetEnabled()
		{
			return this._form.Enabled;
		}

		public void SetEnabled(bool enabled)
		{
			this._form.Enabled = enabled;
		}

		public IntPtr GetHandle()
		{
			return this._form.Handle;
		}

		public string GetText()
		{
			return this._form.Text;
		}

		public void SetText(string text)
		{
			this._form.Text = text;
		}

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// The handle is read through Invoke because Form.Handle may only be touched on the form's
		/// thread.
		/// </summary>
		public void Foreground()
		{
			if (this._form.InvokeRequired)
			{
				//get the window info
				var hWnd = (IntPtr)this._form.Invoke(new GetWindowInfoDelegate(GetHandle));
				// The native call also runs on the UI thread, with the handle passed as Invoke's
				// argument.
				this._form.Invoke(new SetWindowPropertyDelegate(SetForegroundWindow),
					hWnd);
			}
			else
			{
				SetForegroundWindow(this._form.Handle);
			}
		} 
		#endregion

		#region Synced property accessors/mutators

		/// <summary>
		/// Callers on worker threads should use these properties rather than the plain Get/Set
		/// methods, which touch the form directly.
		/// </summary>
		public string Text
		{
			get
			{
				if (this._form.InvokeRequired)
				{
					return (string) this._form.Invoke(new StringDelegate(this.GetText));
				}
				else
				{
					return this._form.Text;
				}
			}
			set
			{
				if (this._form.InvokeRequired)
				{
					this._form.Invoke(new SetStringPropertyDelegate(SetText), value);
				}
				else
				{
					this._form.Text = value;
				}
			}
		}

		public bool Visible
		{
			get
			{
				if (this._form.InvokeRequired)
				{
					return (bool) this._form.Invoke(new BooleanDelegate(this.GetVisible));
				}
				else
				{
					return this._form.Visible;
				}
			}
			set
			{
				if (this._form.InvokeRequired)
				{
					this._form.Invoke(new SetBooleanPropertyDelegate(this.SetVisible), value);
				}
				else
				{
					this._form.Visible = value;
				}
			}
		}

		public bool Enabled
		{
			get
			{
				if (this._form.InvokeRequired)
				{
					return (bool) this._form.Invoke(new BooleanDelegate(this.GetEnabled));
				}
				else
				{
					return this._form.Enabled;
				}
			}
			set
			{
				if (this._form.InvokeRequired)
				{
					this._form.Invoke(new SetBooleanPropertyDelegate(this.SetEnabled), value);
				}
				else
				{
					this._form.Enabled = value;
				}
			}
		} 
		#endregion
	}
}
