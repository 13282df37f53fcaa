/*
 * Collects the header of a delivery invoice: invoice name, date, total amount, vendor, site,
 * edit-list mode and redemption tracking. On load it binds the site combo to the sorted sites that
 * have inventory, minus the first entry, and preselects the stored current site. It then loads
 * that site's vendors and restores the user's saved edit-list and redemption choices. Typing in
 * the vendor or site combo arms a text timer whose tick hands off to a combo handler object, and a
 * selection change arms a one-shot timer that clears a full-text highlight. OK validates the
 * input, saves the user site settings and a DSD header through a delivery work table, then closes
 * with DialogResult.OK. Callers read the outcome through the public fields or GetDeliveryDetails.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Data;

using PDAClient.Models;

namespace PDAClient
{
	public class frmInv: System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays true unless closeForm runs after a successful OK, so Cancel, the window's close
		/// box and a failed save all leave it true.
		/// </summary>
		public bool cancelled = true;
		/// <summary>
		/// Set by SaveDSDData to the trimmed invoice text, or to a timestamp when that text is
		/// blank; GetDeliveryDetails copies it out.
		/// </summary>
		public string name = "";
		public bool clicked = true;
      
		/// <summary>
		/// Character codes compared against KeyPressEventArgs.KeyChar in the amount and date key
		/// filters.
		/// </summary>
		private const int BACKSPACE_KEY = 8;
		private const int CARRIAGERETURN_KEY = 13;
		private const int DELETE_KEY = 127;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Label label2;
      public System.Windows.Forms.TextBox txtInvoice;
      public System.Windows.Forms.TextBox txtTotalAmt;
      private System.Windows.Forms.Button btnOk;
      private System.Windows.Forms.Button btnCancel;
	   private System.Windows.Forms.Label label3;
	   /// <summary>
	   /// Created in frmInv_Load and used by txtTotalAmt_LostFocus to format the amount to two
	   /// decimals.
	   /// </summary>
	   private FormatMoney formatMoney;
	   private FormatString formatString;
	   private System.Windows.Forms.Panel pnlEditList;
      private System.Windows.Forms.Label lblEditList;
      public System.Windows.Forms.RadioButton optAlways;
      public System.Windows.Forms.RadioButton optNever;
	   public System.Windows.Forms.RadioButton optChange;
      private System.Windows.Forms.Label label4;
      /// <summary>
      /// Read from the main database in frmInv_Load, then updated and written back by SaveDSDData.
      /// </summary>
      private PDAClient.Models.UserSite usersite;
      /// <summary>
      /// Set only by frmInv_Closing and passed to both combo handlers on every timer tick.
      /// </summary>
      private bool bClosing = false;
      private System.Windows.Forms.Label label5;
      private System.Windows.Forms.CheckBox chkAllowNew;
      public System.Windows.Forms.RadioButton optSeparateRedemptions;
      public System.Windows.Forms.RadioButton optIncludeRedemptions;
      public System.Windows.Forms.RadioButton optNoRedemptions;
      private System.Windows.Forms.Label lblRedemptions;
	    private System.Windows.Forms.Panel panel1;
	   

      /// <summary>
      /// Wanted redemption mode. frmInv_Load seeds it from the user site, SelectRedemption rewrites
      /// it whenever a redemption radio changes, and SetTrackRedem pushes it back onto the radios.
      /// </summary>
      private DSDHeaderModel.TrackRedemptionTypes tRedem;


        public TextBox txtDate;
        private Label label6;
        public ComboBox cboVendor;
        public ComboBox cboSite;
        private Timer VTextTimer;
        private Timer SiteTextTimer;
        /// <summary>
        /// Set by txtDate_TextChanged and cleared by txtDate_LostFocus; the date text is re-parsed
        /// and reformatted only while this is true.
        /// </summary>
        private bool dateChanged = false;
        private ComboHandlers.clsDeliveryVendorComboHandler VendorComboHandler;
        private Timer VSelectionTimer;
        private Timer SiteSelectionTimer;
        private ComboHandlers.clsFilteredSiteComboHandler SiteComboHandler;

	    private System.Collections.Hashtable VendorHash = new System.Collections.Hashtable();

		/// <summary>
		/// Computed once when the form is constructed and reused as the caption of the vendor and
		/// duplicate-invoice messages.
		/// </summary>
		private string MESSAGEBOX_CAPTION = IXTALIA.GetFormTitle("", "", "");
        /// <summary>
        /// Delivery date and time. It defaults to the construction time and is replaced when
        /// txtDate parses successfully. It also supplies the invoice name fallback and the header's
        /// deliveryDate.
        /// </summary>
        public System.DateTime dtCurrent = System.DateTime.Now;
        /// <summary>
        /// Site value whose vendors are currently loaded in cboVendor; cboSite_SelectedIndexChanged
        /// compares against it so the vendor list is rebuilt only when the site actually changes.
        /// </summary>
        private string VendorSite = "";

		/// <summary>
		/// Only builds the controls; all data loading waits for frmInv_Load. The "frmInv" action
		/// begun here is ended in frmInv_Closed, so it spans the life of the form.
		/// </summary>
		public frmInv()
		{
			ExceptionLoggingService.Instance.BeginAction("frmInv");
			ExceptionLoggingService.Instance.BeginAction("frmInv constructor");
			try
			{
				//
				// Required for Windows Form Designer support
				//
				ExceptionLoggingService.Instance.WriteLog(3, "frmInv.InitializeComponent>");
				InitializeComponent();
				ExceptionLoggingService.Instance.WriteLog(3, "frmInv.InitializeComponent<");
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmInv.frmInv");
			}
			finally
			{
				ExceptionLoggingService.Instance.EndAction("frmInv constructor");
			}
		}

        /// <summary>
        /// Reads the controls into one DeliveryDetails; item and ret are the same object.
        /// SiteNumber is -1 when no site is selected, and Vendor is null when SelectedValue is not
        /// a string. If no radio in a group is checked, that enum keeps whatever default
        /// DeliveryDetails gives it.
        /// </summary>
        public DeliveryDetails GetDeliveryDetails()
        {
            var item = new DeliveryDetails();
            var ret = item;
            item.InvoiceNumber = name;
            item.InvoiceTotalAmmount = txtTotalAmt.Text;
            item.Vendor = cboVendor.SelectedValue as string;
            item.Clicked = clicked;
            item.Canceled = cancelled;
            // The cast requires the bound site_no value to be a boxed int; any other type throws
            // here.
            item.SiteNumber = cboSite.SelectedValue == null ? -1 : (int) cboSite.SelectedValue;
            if (optAlways.Checked)
                ret.ChangeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.Always;
            else if (optChange.Checked)
                ret.ChangeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.CostChange;
            else if (optNever.Checked)
                ret.ChangeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.Never;

            if (optNoRedemptions.Checked)
                ret.TrackRedemption = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.NoTracking;
            else if (optIncludeRedemptions.Checked)
                ret.TrackRedemption = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.WithCost;
            else if (optSeparateRedemptions.Checked)
                ret.TrackRedemption = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.SeparateLine;
            return ret;
        }



        /// <summary>
        /// Maps tRedem onto the radios, falling back to Ignore when the wanted option is disabled
        /// for the current site. If checking a radio changes its state, Redemptions_CheckedChanged
        /// runs and SelectRedemption rewrites tRedem from the radios. For example, with tRedem
        /// SeparateLine, Separate Line disabled and Include checked, Ignore becomes checked and
        /// tRedem becomes NoTracking.
        /// </summary>
        private void SetTrackRedem()
		{
			ExceptionLoggingService.Instance.BeginAction("SetTrackRedem>" + tRedem.ToString());
			try
			{
				switch (tRedem)
				{
					case DSDHeaderModel.TrackRedemptionTypes.SeparateLine :
						if (optSeparateRedemptions.Enabled) 
						{
							optSeparateRedemptions.Checked = true;
						}
						else 
						{
							optNoRedemptions.Checked = true;
						}
						break;
					case DSDHeaderModel.TrackRedemptionTypes.WithCost :
						if (optIncludeRedemptions.Enabled) 
						{
							optIncludeRedemptions.Checked = true;
						}
						else 
						{
							optNoRedemptions.Checked = true;
						}
						break;
					default :
						optNoRedemptions.Checked = true;
						break;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("SetTrackRedem: EX");
				throw ex;
			}
			finally
			{
				ExceptionLoggingService.Instance.EndAction("SetTrackRedem");
			}
		}

      #region Windows Form Designer generated code
		protected override void Dispose( bool disposing )
      {
         base.Dispose( disposing );
      }
		
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.txtInvoice = new System.Windows.Forms.TextBox();
         this.txtTotalAmt = new System.Windows.Forms.TextBox();
         this.label1 = new System.Windows.Forms.Label();
         this.label2 = new System.Windows.Forms.Label();
         this.label3 = new System.Windows.Forms.Label();
         this.btnOk = new System.Windows.Forms.Button();
         this.btnCancel = new System.Windows.Forms.Button();
         this.pnlEditList = new System.Windows.Forms.Panel();
         this.optChange = new System.Windows.Forms.RadioButton();
         this.optNever = new System.Windows.Forms.RadioButton();
         this.optAlways = new System.Windows.Forms.RadioButton();
         this.lblEditList = new System.Windows.Forms.Label();
         this.label4 = new System.Windows.Forms.Label();
         this.label5 = new System.Windows.Forms.Label();
         this.chkAllowNew = new System.Windows.Forms.CheckBox();
         this.optSeparateRedemptions = new System.Windows.Forms.RadioButton();
         this.optIncludeRedemptions = new System.Windows.Forms.RadioButton();
         this.optNoRedemptions = new System.Windows.Forms.RadioButton();
         this.lblRedemptions = new System.Windows.Forms.Label();
         this.panel1 = new System.Windows.Forms.Panel();
         this.txtDate = new System.Windows.Forms.TextBox();
         this.label6 = new System.Windows.Forms.Label();
         this.cboVendor = new System.Windows.Forms.ComboBox();
         this.VTextTimer = new System.Windows.Forms.Timer();
         this.SiteTextTimer = new System.Windows.Forms.Timer();
         this.cboSite = new System.Windows.Forms.ComboBox();
         this.VSelectionTimer = new System.Windows.Forms.Timer();
         this.SiteSelectionTimer = new System.Windows.Forms.Timer();
         this.pnlEditList.SuspendLayout();
         this.panel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // txtInvoice
         // 
         this.txtInvoice.AcceptsReturn = true;
         this.txtInvoice.AcceptsTab = true;
         this.txtInvoice.Location = new System.Drawing.Point(88, 8);
         this.txtInvoice.MaxLength = 20;
         this.txtInvoice.Name = "txtInvoice";
         this.txtInvoice.Size = new System.Drawing.Size(224, 23);
         this.txtInvoice.TabIndex = 0;
         this.txtInvoice.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtInvoice_KeyDown);
         this.txtInvoice.LostFocus += new System.EventHandler(this.txtInvoice_LostFocus);
         // 
         // txtTotalAmt
         // 
         this.txtTotalAmt.AcceptsReturn = true;
         this.txtTotalAmt.AcceptsTab = true;
         this.txtTotalAmt.Location = new System.Drawing.Point(88, 56);
         this.txtTotalAmt.Name = "txtTotalAmt";
         this.txtTotalAmt.Size = new System.Drawing.Size(224, 23);
         this.txtTotalAmt.TabIndex = 2;
         this.txtTotalAmt.Text = "0.00";
         this.txtTotalAmt.GotFocus += new System.EventHandler(this.txtTotalAmt_GotFocus);
         this.txtTotalAmt.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtTotalAmt_KeyDown);
         this.txtTotalAmt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTotalAmt_KeyPress);
         this.txtTotalAmt.LostFocus += new System.EventHandler(this.txtTotalAmt_LostFocus);
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(8, 8);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(80, 20);
         this.label1.Text = "Invoice #";
         // 
         // label2
         // 
         this.label2.Location = new System.Drawing.Point(8, 80);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(80, 20);
         this.label2.Text = "Vendor ID";
         // 
         // label3
         // 
         this.label3.Location = new System.Drawing.Point(8, 56);
         this.label3.Name = "label3";
         this.label3.Size = new System.Drawing.Size(80, 20);
         this.label3.Text = "Total Amt $";
         // 
         // btnOk
         // 
         this.btnOk.Location = new System.Drawing.Point(176, 240);
         this.btnOk.Name = "btnOk";
         this.btnOk.Size = new System.Drawing.Size(64, 24);
         this.btnOk.TabIndex = 12;
         this.btnOk.Text = "OK";
         this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
         this.btnOk.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnOk_KeyDown);
         // 
         // btnCancel
         // 
         this.btnCancel.Location = new System.Drawing.Point(248, 240);
         this.btnCancel.Name = "btnCancel";
         this.btnCancel.Size = new System.Drawing.Size(64, 24);
         this.btnCancel.TabIndex = 13;
         this.btnCancel.Text = "Cancel";
         this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
         this.btnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnCancel_KeyDown);
         // 
         // pnlEditList
         // 
         this.pnlEditList.Controls.Add(this.optChange);
         this.pnlEditList.Controls.Add(this.optNever);
         this.pnlEditList.Controls.Add(this.optAlways);
         this.pnlEditList.Controls.Add(this.lblEditList);
         this.pnlEditList.Location = new System.Drawing.Point(8, 128);
         this.pnlEditList.Name = "pnlEditList";
         this.pnlEditList.Size = new System.Drawing.Size(256, 40);
         // 
         // optChange
         // 
         this.optChange.Location = new System.Drawing.Point(120, 16);
         this.optChange.Name = "optChange";
         this.optChange.Size = new System.Drawing.Size(96, 20);
         this.optChange.TabIndex = 7;
         this.optChange.Text = "Cost Change";
         // 
         // optNever
         // 
         this.optNever.Location = new System.Drawing.Point(64, 16);
         this.optNever.Name = "optNever";
         this.optNever.Size = new System.Drawing.Size(56, 20);
         this.optNever.TabIndex = 6;
         this.optNever.Text = "Never";
         // 
         // optAlways
         // 
         this.optAlways.Checked = true;
         this.optAlways.Location = new System.Drawing.Point(0, 16);
         this.optAlways.Name = "optAlways";
         this.optAlways.Size = new System.Drawing.Size(64, 20);
         this.optAlways.TabIndex = 5;
         this.optAlways.Text = "Always";
         // 
         // lblEditList
         // 
         this.lblEditList.Location = new System.Drawing.Point(0, 0);
         this.lblEditList.Name = "lblEditList";
         this.lblEditList.Size = new System.Drawing.Size(100, 20);
         this.lblEditList.Text = "Edit List";
         // 
         // label4
         // 
         this.label4.Location = new System.Drawing.Point(8, 104);
         this.label4.Name = "label4";
         this.label4.Size = new System.Drawing.Size(72, 20);
         this.label4.Text = "Site #";
         // 
         // label5
         // 
         this.label5.Location = new System.Drawing.Point(8, 224);
         this.label5.Name = "label5";
         this.label5.Size = new System.Drawing.Size(72, 32);
         this.label5.Text = "Allow New Items";
         // 
         // chkAllowNew
         // 
         this.chkAllowNew.Location = new System.Drawing.Point(88, 224);
         this.chkAllowNew.Name = "chkAllowNew";
         this.chkAllowNew.Size = new System.Drawing.Size(16, 20);
         this.chkAllowNew.TabIndex = 11;
         // 
         // optSeparateRedemptions
         // 
         this.optSeparateRedemptions.Location = new System.Drawing.Point(176, 16);
         this.optSeparateRedemptions.Name = "optSeparateRedemptions";
         this.optSeparateRedemptions.Size = new System.Drawing.Size(104, 20);
         this.optSeparateRedemptions.TabIndex = 10;
         this.optSeparateRedemptions.Text = "Separate Line";
         this.optSeparateRedemptions.CheckedChanged += new System.EventHandler(this.Redemptions_CheckedChanged);
         // 
         // optIncludeRedemptions
         // 
         this.optIncludeRedemptions.Location = new System.Drawing.Point(64, 16);
         this.optIncludeRedemptions.Name = "optIncludeRedemptions";
         this.optIncludeRedemptions.Size = new System.Drawing.Size(104, 20);
         this.optIncludeRedemptions.TabIndex = 9;
         this.optIncludeRedemptions.Text = "Include in Cost";
         this.optIncludeRedemptions.CheckedChanged += new System.EventHandler(this.Redemptions_CheckedChanged);
         // 
         // optNoRedemptions
         // 
         this.optNoRedemptions.Checked = true;
         this.optNoRedemptions.Location = new System.Drawing.Point(0, 16);
         this.optNoRedemptions.Name = "optNoRedemptions";
         this.optNoRedemptions.Size = new System.Drawing.Size(64, 20);
         this.optNoRedemptions.TabIndex = 8;
         this.optNoRedemptions.Text = "Ignore";
         this.optNoRedemptions.CheckedChanged += new System.EventHandler(this.Redemptions_CheckedChanged);
         // 
         // lblRedemptions
         // 
         this.lblRedemptions.Location = new System.Drawing.Point(0, 0);
         this.lblRedemptions.Name = "lblRedemptions";
         this.lblRedemptions.Size = new System.Drawing.Size(100, 20);
         this.lblRedemptions.Text = "Redemptions";
         // 
         // panel1
         // 
         this.panel1.BackColor = System.Drawing.Color.Silver;
         this.panel1.Controls.Add(this.optSeparateRedemptions);
         this.panel1.Controls.Add(this.optIncludeRedemptions);
         this.panel1.Controls.Add(this.optNoRedemptions);
         this.panel1.Controls.Add(this.lblRedemptions);
         this.panel1.Location = new System.Drawing.Point(8, 176);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(304, 40);
         // 
         // txtDate
         // 
         this.txtDate.AcceptsReturn = true;
         this.txtDate.AcceptsTab = true;
         this.txtDate.Location = new System.Drawing.Point(88, 32);
         this.txtDate.Name = "txtDate";
         this.txtDate.Size = new System.Drawing.Size(224, 23);
         this.txtDate.TabIndex = 1;
         this.txtDate.TextChanged += new System.EventHandler(this.txtDate_TextChanged);
         this.txtDate.GotFocus += new System.EventHandler(this.txtDate_GotFocus);
         this.txtDate.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDate_KeyDown);
         this.txtDate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDate_KeyPress);
         this.txtDate.LostFocus += new System.EventHandler(this.txtDate_LostFocus);
         // 
         // label6
         // 
         this.label6.Location = new System.Drawing.Point(8, 32);
         this.label6.Name = "label6";
         this.label6.Size = new System.Drawing.Size(80, 20);
         this.label6.Text = "Date";
         // 
         // cboVendor
         // 
         this.cboVendor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
         this.cboVendor.Location = new System.Drawing.Point(88, 80);
         this.cboVendor.Name = "cboVendor";
         this.cboVendor.Size = new System.Drawing.Size(224, 23);
         this.cboVendor.TabIndex = 3;
         this.cboVendor.SelectedIndexChanged += new System.EventHandler(this.cboVendor_SelectedIndexChanged);
         this.cboVendor.GotFocus += new System.EventHandler(this.cboVendor_GotFocus);
         this.cboVendor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboVendor_KeyDown);
         this.cboVendor.TextChanged += new System.EventHandler(this.cboVendor_TextChanged);
         // 
         // VTextTimer
         // 
         this.VTextTimer.Tick += new System.EventHandler(this.VTextTimer_Tick);
         // 
         // SiteTextTimer
         // 
         this.SiteTextTimer.Tick += new System.EventHandler(this.SiteTextTimer_Tick);
         // 
         // cboSite
         // 
         this.cboSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
         this.cboSite.Location = new System.Drawing.Point(87, 106);
         this.cboSite.Name = "cboSite";
         this.cboSite.Size = new System.Drawing.Size(224, 23);
         this.cboSite.TabIndex = 4;
         this.cboSite.SelectedIndexChanged += new System.EventHandler(this.cboSite_SelectedIndexChanged);
         this.cboSite.GotFocus += new System.EventHandler(this.cboSite_GotFocus);
         this.cboSite.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboSite_KeyDown);
         this.cboSite.TextChanged += new System.EventHandler(this.cboSite_TextChanged);
         // 
         // VSelectionTimer
         // 
         this.VSelectionTimer.Interval = 1;
         this.VSelectionTimer.Tick += new System.EventHandler(this.VSelectionTimer_Tick);
         // 
         // SiteSelectionTimer
         // 
         this.SiteSelectionTimer.Interval = 1;
         this.SiteSelectionTimer.Tick += new System.EventHandler(this.SiteSelectionTimer_Tick);
         // 
         // frmInv
         // 
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
         this.ClientSize = new System.Drawing.Size(322, 271);
         this.Controls.Add(this.cboSite);
         this.Controls.Add(this.cboVendor);
         this.Controls.Add(this.label6);
         this.Controls.Add(this.txtDate);
         this.Controls.Add(this.panel1);
         this.Controls.Add(this.label4);
         this.Controls.Add(this.txtInvoice);
         this.Controls.Add(this.txtTotalAmt);
         this.Controls.Add(this.pnlEditList);
         this.Controls.Add(this.label3);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.btnOk);
         this.Controls.Add(this.btnCancel);
         this.Controls.Add(this.chkAllowNew);
         this.Controls.Add(this.label5);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "frmInv";
         this.Text = "Invoice";
         this.Closing += new System.ComponentModel.CancelEventHandler(this.frmInv_Closing);
         this.Closed += new System.EventHandler(this.frmInv_Closed);
         this.Load += new System.EventHandler(this.frmInv_Load);
         this.pnlEditList.ResumeLayout(false);
         this.panel1.ResumeLayout(false);
         this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Checks run in order: invoice trim, then site (only when site mappings exist), then
		/// vendor, then the save. Any failure returns and leaves the form open, with cancelled
		/// still true.
		/// </summary>
		private void btnOk_Click(System.Object sender, System.EventArgs e)
		{
            if (!CkInvoice())
                return;

            var siteMappings = DBInstance.MainDB.GetSiteMappings();
            if (siteMappings.Count > 0)
            {
                var siteNumber = cboSite.SelectedValue == null ? -1 : (int)cboSite.SelectedValue;
                // Covers both no selection (-1) and a selected site numbered zero or below.
                if (siteNumber <= 0)
                {
                    // The handler's text tells a blank entry apart from typed text that matched no
                    // site, so each case gets its own message.
                    if (SiteComboHandler.Text.Trim() == "")
                    {
                        HHSUtils2.ShowMessageBox("Please select a site", IXTALIA.GetFormTitle("", "", ""));
                    }
                    else
                    {
                        HHSUtils2.ShowMessageBox(String.Format("The site '{0}' is not in the list, please re-enter", SiteComboHandler.Text.Trim()), IXTALIA.GetFormTitle("", "", ""));
                    }
                    return;
                }
            }
            // Blank vendor text is allowed and saves an empty vendor id. Non-blank text with no
            // selected index means the typed text matched no list entry.
            if ((cboVendor.Text.Trim() != "" && cboVendor.SelectedIndex < 0))
            {
                HHSUtils2.ShowMessageBox(String.Format("The vendor '{0}' is not in the list, please re-enter", cboVendor.Text), MESSAGEBOX_CAPTION);
                return;
            }
            if (!SaveDSDData()) return;
            // The allow-new-items preference is stored only after the header saved, so a failed
            // save leaves the stored setting unchanged.
            frmCentral.AllowNewItems = chkAllowNew.Checked;
            DBInstance.MainDB.SaveSetting("AllowNewItems", chkAllowNew.Checked ? "Allow" : "Disallow");
            closeForm();
		}

		/// <summary>
		/// This is the only place that clears cancelled. The DialogResult is set before Close so
		/// the caller sees OK.
		/// </summary>
		private void closeForm()
		{
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			cancelled = false;
			this.Close();
		}


		/// <summary>
		/// Only trims the invoice text and always returns true; a blank name does not stop OK
		/// because SaveDSDData substitutes a timestamp.
		/// </summary>
		private bool CkInvoice()
		{
            txtInvoice.Text = txtInvoice.Text.Trim();

            return true;
        }
          
           
		/// <summary>
		/// Compares the trimmed textbox text, upper-cased, against the upper-cased names of
		/// work-table entries, so "inv1" and "INV1" count as the same name. Returns false after a
		/// message on a match, and also when any exception is raised.
		/// </summary>
		private bool saveData_CKDuplicateInvoice()
		{
            var workTableEntries = DBInstance.MainDB.GetWorkTableEntries();
            try
            {
                string sName = txtInvoice.Text.Trim().ToUpper();
                //Look for current invoice name in db, if it exists, it is a duplicate
                foreach (var workTableEntry in workTableEntries.Where(workTableEntry => (int)workTableEntry.fileType == 0))
                {
                    if (workTableEntry.Name.ToUpper() == sName)
                    {
                        HHSUtils2.ShowMessageBox(string.Concat("'", workTableEntry.Name, "' already used. Use the 'Edit' button on main screen to update this, or enter a new invoice name and continue."), MESSAGEBOX_CAPTION);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        return false; 
                        
                    }
				}
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmInv.SaveDSDData.CKDuplicateInvoice");
			    return false;
			}
			return true;
		}


		/// <summary>
		/// Gathers the form values and writes them in two places: the user site record in the main
		/// database and the DSD header of the work table for this invoice. With no site selected it
		/// returns false without a message. btnOk_Click shows a site message only when site
		/// mappings exist, so with no mappings OK simply does nothing.
		/// </summary>
		private bool SaveDSDData()
		{
			string sAmt;
			string sVendorId;
			int iSiteNumber;
			PDAClient.Models.DSDHeaderModel.ChangeListTypes changeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.None;
			PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes trackRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.None;

			try
			{
			    if (cboSite.SelectedValue == null)
			        return false;
                iSiteNumber = (int)cboSite.SelectedValue;
                name = (txtInvoice.Text).ToString();
                sAmt = (txtTotalAmt.Text).ToString();
                // An empty vendor id is stored when no vendor entry is selected.
                sVendorId = cboVendor.SelectedIndex >= 0 ? cboVendor.SelectedValue.ToString() : "";
                var n = name.Trim();
                name = n;
                if (name == null || name.Length < 1)
                {
                    // The fallback name is twelve digits: two-digit month, day and year, then
                    // 24-hour hour, minute and second taken from dtCurrent.
                    name = dtCurrent.ToString("MMddyyHHmmss");
                }
                if (!saveData_CKDuplicateInvoice())
                {
                    return false;
                }

                // frmInv_Load reads this value back through GetCurrentSiteNumber, so the next time
                // the form opens it preselects this site.
                DBInstance.MainDB.SetCurrentSiteNumber(iSiteNumber.ToString());
                
		    if (optAlways.Checked) {
					changeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.Always;
		    } else if (optChange.Checked) {
					changeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.CostChange;
		    } else if (optNever.Checked) {
					changeListType = PDAClient.Models.DSDHeaderModel.ChangeListTypes.Never;
				}

				if (optNoRedemptions.Checked) {
					trackRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.NoTracking;
				} else if (optIncludeRedemptions.Checked) {
					trackRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.WithCost;
				} else if (optSeparateRedemptions.Checked) {
					trackRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.SeparateLine;
				}

                usersite.site_no_int = iSiteNumber;
				usersite.change_list_enum = changeListType;
				// Ignore is enabled only for sites that have redemption records, so for a site
				// without them the stored redemption preference is kept rather than overwritten
				// with the forced Ignore.
				if (optNoRedemptions.Enabled) {
					usersite.trackRedem_enum = trackRedem;
				}
		        DBInstance.MainDB.SaveUserSite(usersite);

                // The work table is identified by the invoice name, the allow-new flag and the
                // site number as a string; its header is fetched, filled and saved back.
                var workTable = DBInstance.DeliveryWorkTable(name, chkAllowNew.Checked, iSiteNumber.ToString());

                PDAClient.Models.DSDHeaderModel dsdHeader = workTable.GetDSDHeader();
                dsdHeader.vendorAmtString = sAmt;
                dsdHeader.vendorId = sVendorId;
                dsdHeader.changeListEnum = changeListType;
                dsdHeader.trackRedemEnum = trackRedem;
                // Uses DateTime's default ToString, so the stored text follows the current
                // culture's format.
                dsdHeader.deliveryDate = dtCurrent.ToString();
                workTable.SaveDSDHeader();
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmInv.SaveDSDData");
				return false;
			}
			return true;
		}
		  

		/// <summary>
		/// Closes without setting DialogResult, so cancelled stays true.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}


		/// <summary>
		/// Enter moves forward through Invoice, Date, Total, Vendor, Site and then OK, while
		/// Shift+Enter moves backward. From the invoice box Shift+Enter jumps to Cancel. Setting
		/// Handled stops the Enter key from reaching the text box.
		/// </summary>
		private void txtInvoice_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				if (args.KeyCode == Keys.Enter) 
			    {
			        if (!args.Shift)
			        {
                        txtDate.Focus();
                    } 
                    else
                    {
                        btnCancel.Focus();
                    }
                    args.Handled = true;
                }
			}
                catch (Exception ex)
			{
			    IXTALIA.ExceptionHandler(ex, "frmEntry.txtInvoice.KeyPress");
             }
		}

		private void txtTotalAmt_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
                if (args.KeyCode == Keys.Enter) 
                {
                    if (!args.Shift)
                    {
                        cboVendor.Focus();
                    } 
                    else
                    {
                        txtDate.Focus();
                    }
                    args.Handled = true;
                }
            }
			catch (Exception ex)
			{
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtTotalAmt.KeyPress");
            }
		}

        /// <summary>
        /// Backspace with the caret at position 0 arms the text timer the same way
        /// cboVendor_TextChanged does. The bSettingText guard keeps a pending refresh from being
        /// armed twice.
        /// </summary>
        private void cboVendor_KeyDown(object sender, KeyEventArgs args)
        {
            try
			{
			    if (args.KeyCode == Keys.Enter)
			    {
			        if (!args.Shift)
			        {
                        cboSite.Focus();
                    }
			        else
			        {
                        txtTotalAmt.Focus();
                    }
			        args.Handled = true;
                }
			    else if (args.KeyCode == Keys.Back && cboVendor.SelectionStart == 0)
			    {
			        if (VendorComboHandler.bSettingText)
			            return;
                    VendorComboHandler.bSettingText = true;
			        VTextTimer.Enabled = true;
			    }
            }
			catch (Exception ex)
			{
                IXTALIA.ExceptionHandler(ex, "cboVendor_KeyDown");
            }
        }


		private void txtInvoice_LostFocus(object sender, System.EventArgs e)
		{
			try
			{
				txtInvoice.Text = txtInvoice.Text.Trim();
            }
			catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmInv.txtInvoice.LostFocus");
            }
        }

		/// <summary>
		/// A blank amount becomes "0" before formatting, so the box never stays empty after it
		/// loses focus.
		/// </summary>
		private void txtTotalAmt_LostFocus(object sender, System.EventArgs e)
		{
			try
			{
                string sAmt = txtTotalAmt.Text.ToString();
                if (sAmt.Length < 1)
                {
                    sAmt = "0";
                }
                txtTotalAmt.Text = formatMoney.setDecimalPlace(sAmt, 2);
				formatMoney.Close();
			}
			catch (Exception ex)
			{
                IXTALIA.ExceptionHandler(ex, "frmInv.txtTotalAmt.LostFocus");
            }
        }

        /// <summary>
        /// Selecting all lets the first typed digit replace the existing amount, such as the
        /// default "0.00".
        /// </summary>
        private void txtTotalAmt_GotFocus(System.Object sender, System.EventArgs e)
		{
            txtTotalAmt.SelectAll();
        }

        /// <summary>
        /// Enter on a focused Cancel button runs the click handler through Invoke; other keys are
        /// left unhandled so normal button handling applies.
        /// </summary>
        private void btnCancel_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				if (args.KeyCode == Keys.Enter) 
				{
					args.Handled = true;
					this.Invoke(new EventHandler(btnCancel_Click));
				} 
				else 
				{
					args.Handled = false;
				}
            }
			catch (Exception ex)
			{
                IXTALIA.ExceptionHandler(ex, "frmEntry.btnCancel.KeyDown");
            }
        }

        /// <summary>
        /// Lets Enter on a focused OK button run the full validation and save path in btnOk_Click.
        /// </summary>
        private void btnOk_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				if (args.KeyCode == Keys.Enter) 
				{
					args.Handled = true;
					this.Invoke(new EventHandler(btnOk_Click));
				} 
				else 
				{
					args.Handled = false;
				}
            }
			catch (Exception ex)
			{
                IXTALIA.ExceptionHandler(ex, "frmInv.btnOK.KeyDown");
            }
        }

        /// <summary>
        /// Blocks for about 49 × 150 ms = 7350 ms, pumping the message queue after each sleep so
        /// the UI keeps repainting and handling input meanwhile.
        /// </summary>
        public void OnTimer()
		{
            for (var i = 0; i < 49; i++)
			{
				System.Threading.Thread.Sleep(150);
				Application.DoEvents();
			}

		}

		public void OnTimerClose(object sender, System.EventArgs e)
        { }


        /// <summary>
        /// Discards any character except digits, '.', backspace (8), delete (127) and Enter (13,
        /// from Convert.ToByte(Keys.Enter)). For example, '5' passes and '-' is dropped. More than
        /// one '.' is not prevented here.
        /// </summary>
        private void txtTotalAmt_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs args)
		{
            if (txtTotalAmt.Focused)
            {
				args.Handled = !Char.IsDigit(args.KeyChar) 
                    && args.KeyChar != '.'
					&& BACKSPACE_KEY != args.KeyChar 
					&& DELETE_KEY != args.KeyChar
					&& args.KeyChar != Convert.ToByte(Keys.Enter);
            }
        }

		/// <summary>
		/// Parses the text as month, day and year, with optional hour, minute and second, into
		/// dtCurrent. Any parse failure, such as an empty part from two separators in a row or an
		/// out-of-range month, goes to ExceptionHandler and leaves dtCurrent unchanged. The finally
		/// block then rewrites the box from dtCurrent, so bad input is replaced by the last good
		/// value.
		/// </summary>
		private void txtDate_LostFocus(object sender, System.EventArgs e)
		{
		    var typeChar = 'd';
			try
			{
                var s = txtDate.Text.ToString();
                if ((s.Length > 1 && dateChanged == true))
                {
                    string[] d = s.Split(new char[] { ',', ' ', '/', '.', '-', ':', ';' });
                    // With no separators and at least six characters, the first two characters
                    // become the month, the next two the day and the rest the year.
                    if (d.Length < 3 && s.Length >= 6)
                    {
                        d = new string[3];
                        d[0] = s.Substring(0, 2);
                        d[1] = s.Substring(2, 2);
                        d[2] = s.Substring(4);
                    }
                    if (d.Length >= 3)
                    {
                        // The year is padded: '9' becomes '09' and then '2009', and a
                        // two-character year gets the "20" prefix. A three- or four-character year
                        // is used as typed.
                        if (d[2].Length < 2)
                        {
                            d[2] = '0' + d[2];
                        }
                        if (d[2].Length < 3)
                        {
                            d[2] = "20" + d[2];
                        }
                        int yr = Convert.ToInt32(d[2]);
                        int dayTemp =Convert.ToInt32(d[1]);
                        int monTemp = Convert.ToInt32(d[0]);
                        var hr = dtCurrent.Hour;
                        var min = dtCurrent.Minute;
                        var sec = dtCurrent.Second;
                        // Five or more parts add hour and minute and switch the display to the 'g'
                        // pattern, and six add seconds with 'G'. Otherwise the time of day already
                        // in dtCurrent is kept and only the date is shown.
                        if (d.Length >= 5)
                        {
                            hr = Convert.ToInt32(d[3]);
                            min = Convert.ToInt32(d[4]);
                            typeChar = 'g';
                            if (d.Length >= 6)
                            {
                                sec = Convert.ToInt32(d[5]);
                                typeChar = 'G';
                            }
                        }

                        var tempDate = new DateTime( yr,monTemp, dayTemp, hr, min, sec);
                        dtCurrent = tempDate;
                    }
                }
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmInv.txtDate.LostFocus");
			}
			finally
			{
				if (dateChanged == true)
				{
                    // Assigning Text raises TextChanged, which sets dateChanged again. It is
                    // cleared on the next line so this programmatic rewrite does not trigger
                    // another parse.
                    txtDate.Text = dtCurrent.ToString(typeChar.ToString());
					dateChanged = false;
				}
			}
		}


     
		/// <summary>
		/// Enter goes forward to the amount and Shift+Enter goes back to the invoice box; Handled
		/// stops the key from reaching the text box.
		/// </summary>
		private void txtDate_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				
				if (args.KeyCode == Keys.Enter)
				{
					if (!args.Shift)
					{
						txtTotalAmt.Focus();
					}
					else
					{
						txtInvoice.Focus();
					}
					args.Handled = true;
				}
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmEntry.txtDate.KeyPress");
			}
		}

		private void txtDate_GotFocus(System.Object sender, System.EventArgs e)
		{
			txtDate.SelectAll();
		}
        

        
		/// <summary>
		/// Allows digits, the separators that txtDate_LostFocus splits on ('.', space, ',', '-',
		/// ':', ';', '/'), backspace, delete and Enter. s holds the '/' test so it can join the
		/// same chain.
		/// </summary>
		private void txtDate_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs args)
		{
			var s =   args.KeyChar != '/';
			if (txtDate.Focused)
			{
				args.Handled = !Char.IsDigit(args.KeyChar) 
	                && args.KeyChar != '.' 
	                && args.KeyChar != '\x0020'
	                && args.KeyChar != ','
	                && args.KeyChar != '-'
	                && args.KeyChar != ':'
	                && args.KeyChar != ';'
                    && s
	                && BACKSPACE_KEY != args.KeyChar
	                && DELETE_KEY != args.KeyChar
	                && args.KeyChar != Convert.ToByte(Keys.Enter);
			}
		}

		/// <summary>
		/// Any change sets the flag, including the programmatic assignment in frmInv_Load, so the
		/// first focus loss after loading re-parses that text.
		/// </summary>
		private void txtDate_TextChanged(System.Object sender, System.EventArgs e)
		{
            dateChanged = true;

        }

		/// <summary>
		/// Shared by all three redemption radios; it runs for the radio being unchecked as well as
		/// the one being checked.
		/// </summary>
		private void Redemptions_CheckedChanged(System.Object sender, System.EventArgs e)
		{
            SelectRedemption();
		}

		/// <summary>
		/// An option that is checked but disabled is never recorded; in that case tRedem falls back
		/// to NoTracking.
		/// </summary>
		private void SelectRedemption()
		{
			if (optSeparateRedemptions.Enabled && optSeparateRedemptions.Checked) 
			{
				tRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.SeparateLine;
			}
			else if (optIncludeRedemptions.Enabled && optIncludeRedemptions.Checked) 
			{
				tRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.WithCost;
			}
			else 
			{
				tRedem = PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.NoTracking;
			}
		}

        /// <summary>
        /// Armed by text edits and Backspace in cboVendor; each tick passes the closing flag to the
        /// vendor handler.
        /// </summary>
        private void VTextTimer_Tick(object sender, EventArgs e)
        {
            VendorComboHandler.HandleTimer(bClosing);
        }

        private void SiteTextTimer_Tick(object sender, EventArgs e)
        {
            SiteComboHandler.HandleTimer(bClosing);
        }

        /// <summary>
        /// Stops all four timers and raises bClosing so no tick reaches a combo handler while the
        /// form is shutting down. The close itself is not cancelled.
        /// </summary>
        private void frmInv_Closing(object sender, CancelEventArgs e)
        {
            bClosing = true;
            VTextTimer.Enabled = false;
            SiteTextTimer.Enabled = false;
            VSelectionTimer.Enabled = false;
            SiteSelectionTimer.Enabled = false;
        }

        /// <summary>
        /// The handler's iStartText is reset on every focus entry before the existing text is
        /// selected.
        /// </summary>
        private void cboVendor_GotFocus(object sender, EventArgs e)
        {
            VendorComboHandler.iStartText = 0;
            cboVendor.SelectAll();
        }

        private void cboSite_GotFocus(object sender, EventArgs e)
        {
            SiteComboHandler.iStartText = 0;
            cboSite.SelectAll();
        }

        /// <summary>
        /// While the handler's bSettingText is true, further text changes do not re-arm the timer.
        /// frmInv_Load sets it true to stop text refreshes while the lists are being filled.
        /// </summary>
        private void cboVendor_TextChanged(object sender, EventArgs e)
        {
            if (VendorComboHandler.bSettingText)
                return;
            VendorComboHandler.bSettingText = true;
            VTextTimer.Enabled = true;
        }

        private void cboSite_TextChanged(object sender, EventArgs e)
        {
            if (SiteComboHandler.bSettingText)
                return;
            SiteComboHandler.bSettingText = true;
            SiteTextTimer.Enabled = true;
        }

        /// <summary>
        /// Enter goes forward to OK and Shift+Enter goes back to the vendor combo. Backspace at
        /// position 0 arms the site text timer with the same guard as cboSite_TextChanged.
        /// </summary>
        private void cboSite_KeyDown(object sender, KeyEventArgs args)
        {
            try
            {
                if (args.KeyCode == Keys.Enter)
                {
                    if (!args.Shift)
                    {
                        btnOk.Focus();
                    }
                    else
                    {
                        cboVendor.Focus();
                    }
                    args.Handled = true;
                }
                else if (args.KeyCode == Keys.Back && cboSite.SelectionStart == 0)
                {
                    if (SiteComboHandler.bSettingText)
                        return;
                    SiteComboHandler.bSettingText = true;
                    SiteTextTimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmInv.cboSite_KeyDown");
            }
        }

        /// <summary>
        /// Arms the 1 ms selection timer to clear a full-text highlight after the combo finishes
        /// updating. If a text refresh was pending, the selection change cancels it and clears the
        /// flag; otherwise the flag keeps its earlier value.
        /// </summary>
        private void cboVendor_SelectedIndexChanged(object sender, EventArgs e)
        {
            var bText = VendorComboHandler.bSettingText;

            VSelectionTimer.Enabled = true;
            VendorComboHandler.bSettingText = true;

            if (bText && VTextTimer.Enabled)
            {
                VTextTimer.Enabled = false;
                bText = false;
            }
            VendorComboHandler.bSettingText = bText;
        }

        /// <summary>
        /// Besides the timer handling shared with the vendor combo, this recomputes which
        /// redemption options the site allows, reapplies tRedem to the radios and reloads the
        /// vendor list when the site value changes.
        /// </summary>
        private void cboSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            var bText = SiteComboHandler.bSettingText;
            var siteNo = cboSite.SelectedValue == null ? 0 : (int)cboSite.SelectedValue;
            var db = siteNo > 0 ? DBInstance.SiteDB(siteNo) : null;

            SiteSelectionTimer.Enabled = true;
            SiteComboHandler.bSettingText = true;
            if (bText && SiteTextTimer.Enabled)
            {
                SiteTextTimer.Enabled = false;
                bText = false;
            }
            SiteComboHandler.bSettingText = bText;

            // Include and Ignore are enabled when the site database has any Redemptions rows, and
            // Separate Line only when some row has a non-empty ItemID. With no selection or a site
            // numbered 0 or below, all three are disabled.
            if (db != null && DBInstance.SiteDB(siteNo).RecordCount("Redemptions", "RedemptionID") > 0)
            {
                optSeparateRedemptions.Enabled = db.RecordCount("Redemptions", "ItemID<>''") > 0;
                optIncludeRedemptions.Enabled = true;
                optNoRedemptions.Enabled = true;
            } else
            {
                optSeparateRedemptions.Enabled = false;
                optIncludeRedemptions.Enabled = false;
                optNoRedemptions.Enabled = false;
            }

            // Reapplies the wanted mode against the newly enabled options, which can force Ignore.
            SetTrackRedem();

            var stringValue = cboSite.SelectedIndex >= 0 ? cboSite.SelectedValue.ToString() : "";

            if (cboSite.SelectedIndex >= 0 && stringValue != VendorSite)
            {
                VendorSite = stringValue;
                frmCentral.SetupSiteVendorCombo(stringValue, cboVendor);
                // Clearing the flag after the rebuild lets later typing in cboVendor arm
                // VTextTimer again, since cboVendor_TextChanged returns early while it is true.
                VendorComboHandler.bSettingText = false;
            }
            else if (cboSite.SelectedIndex < 0 && stringValue != VendorSite)
            {
                VendorSite = "";
                cboVendor.DataSource = null;
            }
        }


        /// <summary>
        /// One-shot timer: it disables itself on the first tick and removes the highlight only when
        /// the whole text is selected.
        /// </summary>
        private void VSelectionTimer_Tick(object sender, EventArgs e)
        {
            VSelectionTimer.Enabled = false;
            if (cboVendor.SelectionLength == cboVendor.Text.Length)
            {
                cboVendor.SelectionLength = 0;
            }
        }

        private void SiteSelectionTimer_Tick(object sender, EventArgs e)
        {
            SiteSelectionTimer.Enabled = false;
            if (cboSite.SelectionLength == cboSite.Text.Length)
            {
                cboSite.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Ends the "frmInv" action begun in the constructor.
        /// </summary>
        private void frmInv_Closed(object sender, EventArgs e)
        {
            ExceptionLoggingService.Instance.EndAction("frmInv");
        }

		/// <summary>
		/// The handlers are created and their flags raised before any combo is bound, so binding
		/// does not arm text timers. The order that follows is: site list and selection, vendor
		/// list for that site, edit-list radio, redemption radios, then the date text.
		/// </summary>
		private void frmInv_Load(object sender, EventArgs e)
		{
			ExceptionLoggingService.Instance.BeginAction("frmInv_Load");
			try
			{
                var cboAllowNew = DBInstance.MainDB.GetSetting("AllowNewItems");
				formatMoney = new FormatMoney();
				formatString = new FormatString();
                VendorComboHandler = new ComboHandlers.clsDeliveryVendorComboHandler(cboVendor, VTextTimer);
				SiteComboHandler = new ComboHandlers.clsFilteredSiteComboHandler(cboSite, SiteTextTimer);
                VendorComboHandler.bSettingText = true;
				SiteComboHandler.bSettingText = true;

				
				var siteNumString = DBInstance.MainDB.GetCurrentSiteNumber();
				// The box is checked when the setting is missing, empty or "Allow"; any other
				// stored value, such as "Disallow", leaves it unchecked.
				chkAllowNew.Checked = string.IsNullOrEmpty(cboAllowNew) || cboAllowNew == "Allow";

                // The Count check keeps RemoveAt from throwing on an empty list.
                var sites = DBInstance.MainDB.GetSortedSitesWithInventory().Values.ToList();
                if (sites.Count > 0)
                    sites.RemoveAt(0);
                
                cboSite.DisplayMember = "display_location_station";
                cboSite.ValueMember = "site_no";
                cboSite.DataSource = sites;

                // Selects by site number. If no entry matches, the first entry is selected
                // instead.
                cboSite.SelectedValue = HHSUtils2.TryConvertToInt32(siteNumString);
                if (cboSite.SelectedIndex < 0 || cboSite.SelectedValue == null)
                    cboSite.SelectedIndex = 0;
                SiteComboHandler.bSettingText = false;

                // VendorSite is set from the combo's selected value, so the vendor list matches
                // the site actually shown, including a fallback site.
                var selectedSiteString = cboSite.SelectedIndex >= 0 ? cboSite.SelectedValue.ToString() : siteNumString;
                VendorSite = selectedSiteString;
                frmCentral.SetupSiteVendorCombo(selectedSiteString, cboVendor);
                VendorComboHandler.bSettingText = false;

				usersite = DBInstance.MainDB.GetUserSite();
				// CostChange and Never map to their radios; any other stored value, including
				// None, selects Always.
				switch (usersite.change_list_enum)
				{
					case DSDHeaderModel.ChangeListTypes.CostChange:
				        optChange.Checked = true;
				        break;
				    case DSDHeaderModel.ChangeListTypes.Never:
				        optNever.Checked = true;
				        break;
				    default:
				        optAlways.Checked = true;
				        break;
				}

				// SetTrackRedem is called again here because the site selection handler runs it
				// whenever the site changes, which can happen before usersite is read.
				tRedem = usersite.trackRedem_enum;
				SetTrackRedem();
				txtDate.Text = dtCurrent.ToString("d");
				txtInvoice.Focus();
			}
			catch (Exception ex) 
			{
				IXTALIA.ExceptionHandler(ex, "frmInv.frmInv");
			} 
			finally 
			{
				ExceptionLoggingService.Instance.EndAction("frmInv_Load");
			}
		}
	}
}
