/*
 * Small fixed-border progress window for file transfers whose public progress bar and labels are
 * driven by the caller; it centers itself on the primary screen at construction. Its Cancel button
 * either flags a cancel request for the running command or asks the owning frmCentral to abort and
 * then closes itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TortaVio;

namespace PDAClient
{
	/// <summary>
	/// Summary description for frmProgress.
	/// </summary>
	public class frmProgress : System.Windows.Forms.Form
	{
		public System.Windows.Forms.ProgressBar progressBar1;
		public System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.Label label1;
	     
		public frmCentral fc;
	    
		public bool cancelLogin = false;
	    
		public frmProgress(frmCentral Central)
		{
			fc = Central;
			InitializeComponent();
		
			// put on center of screen
			int wSmall = this.Width;
			int hSmall = this.Height;
			// Determine "centered" location
			Screen scr = Screen.PrimaryScreen;
			int h = scr.Bounds.Height;
			int w = scr.Bounds.Width;
			// Centering uses the full screen bounds; e.g. a 240-wide screen and a 190-wide form
			// give Left = (240 - 190) / 2 = 25.
			this.Left = (w - wSmall)/2;
			this.Top = (h - hSmall)/2;
		}
    
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblProgress = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnCancel.Location = new System.Drawing.Point(56, 72);
            this.btnCancel.Size = new System.Drawing.Size(72, 18);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(2, 40);
            this.progressBar1.Size = new System.Drawing.Size(183, 24);
            // 
            // lblProgress
            // 
            this.lblProgress.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)),
                                                                       ((System.Byte)(0)), ((System.Byte)(64)));
            this.lblProgress.Location = new System.Drawing.Point(0, 24);
            this.lblProgress.Size = new System.Drawing.Size(183, 16);
            this.lblProgress.Text = "Progress";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Desktop;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(-4, 0);
            this.panel1.Size = new System.Drawing.Size(192, 16);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label1.Location = new System.Drawing.Point(4, 0);
            this.label1.Size = new System.Drawing.Size(184, 16);
            this.label1.Text = "File Transfer";
            // 
            // frmProgress
            // 
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(186, 90);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;

		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // While a pending command is processing, the form stays open and only
            // Util.StopCancelRequested is set. Otherwise the form closes and sets the flag only if
            // fc.RequestAbort returns true, and nothing happens when it returns false.
            if (PendingCommands.Processing == true)
            {
                // We need to be carefull if we are running a command since it can leave the server in an inconsistent state
                TortaVio.Util.StopCancelRequested = true;                
            }
            else
            {
                // If we can cancel then Close, else keep running
                if (fc.RequestAbort() == true)
                {
                    this.Close();
                    TortaVio.Util.StopCancelRequested = true;
                }
            }
		}
	}
}
