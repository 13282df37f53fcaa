/*
 * Shows a dialog modally over a parent form and keeps it in front. The parent's top-level text is
 * handed to the dialog and temporarily replaced by --pending--, while the static m_top field
 * records which form should stay foreground. Activate brings a form forward through its native
 * window handle, and the Activated handler reapplies it whenever a form other than m_top is
 * activated.
 */
using System;
using System.Windows.Forms;
using OpenNETCF.Win32;

namespace PDAClient
{
	/// <summary>
	/// Summary description for pbDialogs.
	/// </summary>
	public class pbDialogs : IDisposable
	{
        private static Form m_top = null;

        public pbDialogs()
        {
        }

        /// <summary>
        /// Gets the form's native handle by capturing the mouse and reading the capture window,
        /// then releases capture before SetForegroundWindow.
        /// </summary>
        public static void Activate(Form form)
        {
            form.Capture = true;
            IntPtr hwnd = Win32Window.GetCapture();
            form.Capture = false;

            Win32Window.SetForegroundWindow(hwnd);
        }

        public void ShowDialog(Form dialog, Control parent)
        {
            Control top = parent.TopLevelControl;

            // store off the parent win32 form's text
            string text = top.Text;

            dialog.Text = text;
            top.Text = "--pending--";

            // attach to the activated event of parent form
            dialog.Activated += new EventHandler(form_Activated);
            dialog.Closed += new EventHandler(form_Closed);

            // m_top is the dialog while it is modal and becomes the parent once ShowDialog
            // returns; because the field is static, the latest call wins across all instances.
            m_top = dialog;
            dialog.ShowDialog();

            m_top = (Form)top;

            // unhook events
            dialog.Activated -= new EventHandler(form_Activated);
            dialog.Closed -= new EventHandler(form_Closed);

            // restore parent form's text
            top.Text = text;

            // make it the top form
            pbDialogs.Activate((Form)top);
        }
        
        private static void form_Activated(object sender, EventArgs e)
        {
            if(m_top != null)
            {
                if(sender != m_top)
                {
                    pbDialogs.Activate(m_top);
                }
            }
        }

        /// <summary>
        /// Clearing m_top on close stops form_Activated from forcing any form forward until
        /// ShowDialog sets it to the parent.
        /// </summary>
        private static void form_Closed(object sender, EventArgs e)
        {
            m_top = null;
        }

		#region IDisposable implementation

		public void Dispose()
		{
		}

		#endregion
	}
}
