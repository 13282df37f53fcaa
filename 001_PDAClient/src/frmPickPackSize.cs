/*
 * Small dialog where the user picks or types a pack size. The list box is filled from the first
 * cnt strings passed to the constructor; typing in the text box selects a matching list entry, and
 * picking an entry copies it back into the text box. OK, or Enter on any control, parses the text
 * into the public PackSize field, zero when empty, and closes the form. On close, with
 * FORM_MITIGATION set and only a verify form attached, that form is told to take the chosen size,
 * and both parent references are cleared.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Resources;

namespace PDAClient
{
	public class frmPickPackSize : System.Windows.Forms.Form
	{
		#region DESIGNER objects
		private System.Windows.Forms.ListBox lstPackSize;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lblPackSize;
		private System.Windows.Forms.TextBox txtPackSize;
		#endregion
		/// <summary>
		/// Stays zero unless OK parses a value from the text box.
		/// </summary>
		public int PackSize = 0;  // Selected pack size
		public frmEntry entryForm = null;  // Parent Entry Form for storing pack size
		public frmVerify verifyForm = null;  // Parent Verify Form for storing pack size
        private string[] PackSizes = null;
        /// <summary>
        /// Number of PackSizes entries shown; it must not exceed the array length.
        /// </summary>
        private int PackSizeCount = 0;
        /// <summary>
        /// Character codes the key filter lets through besides digits.
        /// </summary>
        private int BACKSPACE_KEY = 8;
        private int DELETE_KEY = 127;

        public frmPickPackSize(string[] pksz, int cnt)
		{
			// Paired with the EndAction call in the Closed handler.
			ExceptionLoggingService.Instance.BeginAction("frmPickPackSize");
			//
			// Required for Windows Form Designer support
			//
            PackSizes = pksz;
            PackSizeCount = cnt;
            try
            {
                ExceptionLoggingService.Instance.WriteLog(3, "frmPickPackSize.InitializeComponent>");
                InitializeComponent();
                ExceptionLoggingService.Instance.WriteLog(3, "frmPickPackSize.InitializeComponent<");
            }
            catch (Exception ex)
            {
                // Errors while building the controls go to the handler instead of being thrown to
                // the caller.
                IXTALIA.ExceptionHandler(ex, "frmPickPackSize");
            }
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ExceptionLoggingService.Instance.BeginAction("InitializeComponent");

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPickPackSize));
			this.lstPackSize = new System.Windows.Forms.ListBox();
			this.lblPackSize = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.txtPackSize = new System.Windows.Forms.TextBox();
            ExceptionLoggingService.Instance.WriteLog(3, "SuspendLayout>");
            this.SuspendLayout();
			// 
			// lstPackSize
			// 
			this.lstPackSize.Location = new System.Drawing.Point(80, 32);
			this.lstPackSize.Name = "lstPackSize";
			this.lstPackSize.Size = new System.Drawing.Size(232, 66);
			this.lstPackSize.TabIndex = 2;
			this.lstPackSize.SelectedValueChanged += new System.EventHandler(this.lstPackSize_SelectedValueChanged);
			this.lstPackSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			// 
			// lblPackSize
			// 
			this.lblPackSize.Location = new System.Drawing.Point(8, 8);
			this.lblPackSize.Name = "lblPackSize";
			this.lblPackSize.Size = new System.Drawing.Size(72, 32);
			this.lblPackSize.Text = "Select a Pack Size";

			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(248, 112);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(56, 24);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnOk.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			// 
			// txtPackSize
			// 
			this.txtPackSize.Location = new System.Drawing.Point(80, 8);
			this.txtPackSize.Name = "txtPackSize";
			this.txtPackSize.Size = new System.Drawing.Size(232, 23);
			this.txtPackSize.TabIndex = 0;
			this.txtPackSize.TextChanged += new System.EventHandler(this.txtPackSize_TextChanged);
			this.txtPackSize.GotFocus += new System.EventHandler(this.txtPackSize_GotFocus);
			this.txtPackSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtPackSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPackSize_KeyPress);
			// 
			// frmPickPackSize
			// 
			ExceptionLoggingService.Instance.WriteLog(3, "frmPickPackSize fields>");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(322, 144);
			this.Controls.Add(this.txtPackSize);
			this.Controls.Add(this.lblPackSize);
			this.Controls.Add(this.lstPackSize);
			this.Controls.Add(this.btnOk);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPickPackSize";
			this.Text = "Pack Size";
			this.Load += new System.EventHandler(this.frmPickPackSize_Load);
			this.Closed += new System.EventHandler(this.frmPickPackSize_Closed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
            ExceptionLoggingService.Instance.WriteLog(3, "ResumeLayout>");
            this.ResumeLayout(false);
            ExceptionLoggingService.Instance.EndAction("InitializeComponent");
		}
		#endregion

		#region CONTROL Events
		private void btnOk_Click(object sender, System.EventArgs e)
		{	// This button copies the entered pack size to be used by frmEntry
			try
			{
				// Convert.ToInt32 throws on a value too large for an int; the handler then reports
				// it and the form stays open.
				if (this.txtPackSize.Text != "")
					PackSize = Convert.ToInt32(this.txtPackSize.Text.ToString());
				else
					PackSize = 0;
				this.Close();
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmPickPackSize.btnOK.Click");
			}
		}

		private void txtPackSize_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs args)
		{	// Forces key entry to be numeric only
			try
			{
				// Marking the key handled drops it, so only digits, backspace and delete reach the
				// box.
				if (this.txtPackSize.Focused)
					args.Handled = !(char.IsDigit(args.KeyChar) || args.KeyChar == (char)BACKSPACE_KEY || args.KeyChar == (char)DELETE_KEY);
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmPickPackSize.txtPackSize.KeyPress");
			}
		}

		private void TextBoxes_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				// Enter acts like pressing OK, whether it comes from the text box, the list, the
				// button or the form.
				if (args.KeyCode == Keys.Enter)
				{
					args.Handled = true;
                    Invoke(new EventHandler(btnOk_Click));
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmPickPackSize.txtPackSize.KeyDown");
			}
		}

		private void txtPackSize_TextChanged(object sender, System.EventArgs e)
		{	// As the pack value is entered it will attempt to select the matching value in the list box
			try
			{
				// IndexOf returns -1 when no entry equals the text exactly, which clears the
				// selection; the catch treats any other failure the same way.
				this.lstPackSize.SelectedIndex = lstPackSize.Items.IndexOf(this.txtPackSize.Text);
			}
			catch 
			{	// No match found in the list box
				this.lstPackSize.SelectedIndex = -1;
			}
		}

		private void lstPackSize_SelectedValueChanged(object sender, System.EventArgs e)
		{	// When a list value is selected, this will copy it to the pack text box
			try
			{
				// When TextChanged clears the selection this handler also runs, and the guard
				// keeps the typed text from being overwritten.
				if (this.lstPackSize.SelectedIndex >= 0)
					this.txtPackSize.Text = this.lstPackSize.Text.Trim();
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmPickPackSize.lstPackSize.SelectedValueChanged");
			}
		}

		private void txtPackSize_GotFocus(object sender, System.EventArgs e)
		{	// Selects all of the text in the pack text box when the form is opened
			try
			{
				this.txtPackSize.SelectAll();
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmPickPackSize.txtPackSize.GotFocus");
			}
		}

		private void frmPickPackSize_Closed(object sender, System.EventArgs e)
		{
			// Only the verify form gets a callback here; when an entry form is attached nothing is
			// called.
			if (HHSConsts.FORM_MITIGATION)
			{
				if (entryForm==null && verifyForm != null)
				{
					verifyForm.SetSelectedPackSize();
				}
			}
			// Cleared after the callback so the closed dialog keeps no reference to either parent.
			entryForm = null;
			verifyForm = null;
			ExceptionLoggingService.Instance.EndAction("frmPickPackSize");
		}

		private void frmPickPackSize_Load(object sender, System.EventArgs e)
		{
            ExceptionLoggingService.Instance.WriteLog(1, "frmPickPackSize_Load");
            try
            {
                if (PackSizes != null)
                {
                    // Each entry is trimmed before it is added; PackSizeCount decides how many are
                    // read.
                    for (int i = 0; i < PackSizeCount; i++)
                        lstPackSize.Items.Add(PackSizes[i].Trim());
                    // Selecting the first entry seeds the text box, so OK with no changes returns
                    // the first pack size; with a count of zero this index is out of range and the
                    // catch reports it.
                    lstPackSize.SelectedIndex = 0;
                    txtPackSize.Text = lstPackSize.Text.ToString();
                    // Focusing fires GotFocus, which selects all the text so the first digit typed
                    // replaces it.
                    txtPackSize.Focus();
                }
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmPickPackSize_Load");
            }
        }
		#endregion
	}
}
