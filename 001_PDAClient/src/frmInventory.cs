/*
 * A dialog that collects an inventory name, a site and an allow-new-items flag, then creates an
 * inventory work table. The constructor loads the saved AllowNewItems setting and the site list.
 * OK validates the site, then SaveInventoryData rejects a name already used by an Inventory
 * work-table entry, stores the site, creates the table and saves the user site. After that the
 * setting is saved and the form closes with DialogResult.OK. Typing in the site combo sets
 * bSettingText and starts SiteTextTimer, whose tick passes control to the shared
 * clsFilteredSiteComboHandler. A second one-tick timer clears a full-text highlight after the
 * selection changes. Closing stops both timers and ends the logging action.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Linq;
using PDAClient.ComboHandlers;
using PDAClient.Models;
using System.Threading;
using System.Collections.Generic;


namespace PDAClient
{
	public class frmInventory : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtInv;
        private FormatString formatString;
        private System.Windows.Forms.Label label4;
        private PDAClient.Models.UserSite usersite;
        private System.Windows.Forms.CheckBox chkAllowNew;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cboSite;
        private Hashtable HashSite = new Hashtable();
        private System.Windows.Forms.Timer SiteTextTimer;
        /// <summary>
        /// Shares the bSettingText flag with this form's combo handlers, so a text change that is
        /// already being processed does not start the timer again.
        /// </summary>
        private ComboHandlers.clsFilteredSiteComboHandler SiteComboHandler;

        public DateTime dtCurrent = DateTime.Now;
        private System.Windows.Forms.Timer SiteSelectionTimer;
        /// <summary>
        /// Set in the Closing handler and passed to the handler on each SiteTextTimer tick.
        /// </summary>
        private bool bClosing;


		public frmInventory()
		{
            // Paired with EndAction in frmInventory_Closing.
            ExceptionLoggingService.Instance.BeginAction("frmInventory");

            try
            {
                string sAllowNew = DBInstance.MainDB.GetSetting("AllowNewItems");

                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                formatString = new FormatString();
                SiteComboHandler = new clsFilteredSiteComboHandler(this.cboSite, this.SiteTextTimer);
                // The flag is held true while the list is bound and a value is selected, so the
                // TextChanged events this raises do not start the filter timer.
                SiteComboHandler.bSettingText = true;

                // A missing or empty setting counts as allowed. Any stored value other than
                // "Allow" leaves the box unchecked.
                chkAllowNew.Checked = (string.IsNullOrEmpty(sAllowNew) || (sAllowNew == "Allow"));

                string sCurrentSiteNumber = DBInstance.MainDB.GetCurrentSiteNumber();
                List<SiteMappingModel> siteMappingList = DBInstance.MainDB.GetSortedSitesWithInventory().Values.ToList();
                // The first entry of the sorted list is dropped before binding. An empty list is
                // left as it is.
                if (siteMappingList.Count > 0) siteMappingList.RemoveAt(0);

                cboSite.DisplayMember = "display_location_station";
                cboSite.ValueMember = "site_no";
                cboSite.DataSource = siteMappingList;
                // Selects by site_no. If the stored number matches no entry, the next line falls
                // back to the first site.
                cboSite.SelectedValue = HHSUtils2.TryConvertToInt32(sCurrentSiteNumber);
                if ((cboSite.SelectedIndex < 0) || (cboSite.SelectedValue == null)) cboSite.SelectedIndex = 0;
                SiteComboHandler.bSettingText = false;

                txtInv.Focus();

                // Read here and written back, with the chosen site number, in SaveInventoryData.
                usersite = DBInstance.MainDB.GetUserSite();
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmInventory.frmInventory");
            }
		} 

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.txtInv = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.chkAllowNew = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cboSite = new System.Windows.Forms.ComboBox();
            this.SiteTextTimer = new System.Windows.Forms.Timer();
            this.SiteSelectionTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // txtInv
            // 
            this.txtInv.AcceptsReturn = true;
            this.txtInv.AcceptsTab = true;
            this.txtInv.Location = new System.Drawing.Point(88, 8);
            this.txtInv.MaxLength = 20;
            this.txtInv.Name = "txtInv";
            this.txtInv.Size = new System.Drawing.Size(224, 23);
            this.txtInv.TabIndex = 0;
            this.txtInv.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtInv_KeyDown);
            this.txtInv.LostFocus += new System.EventHandler(this.txtInvoice_LostFocus);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 32);
            this.label1.Text = "Inventory Name";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(160, 104);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(64, 24);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnOk.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnOk_KeyDown);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(232, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnCancel_KeyDown);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 20);
            this.label4.Text = "Site #";
            // 
            // chkAllowNew
            // 
            this.chkAllowNew.Location = new System.Drawing.Point(88, 72);
            this.chkAllowNew.Name = "chkAllowNew";
            this.chkAllowNew.Size = new System.Drawing.Size(16, 20);
            this.chkAllowNew.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 32);
            this.label2.Text = "Allow New Items";
            // 
            // cboSite
            // 
            this.cboSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cboSite.Location = new System.Drawing.Point(88, 40);
            this.cboSite.Name = "cboSite";
            this.cboSite.Size = new System.Drawing.Size(224, 23);
            this.cboSite.TabIndex = 1;
            this.cboSite.SelectedIndexChanged += new System.EventHandler(this.cboSite_SelectedIndexChanged);
            this.cboSite.GotFocus += new System.EventHandler(this.cboSite_GotFocus);
            this.cboSite.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboSite_KeyDown);
            this.cboSite.TextChanged += new System.EventHandler(this.cboSite_TextChanged);
            // 
            // SiteTextTimer
            // 
            this.SiteTextTimer.Tick += new System.EventHandler(this.SiteTextTimer_Tick);
            // 
            // SiteSelectionTimer
            // 
            this.SiteSelectionTimer.Interval = 1;
            this.SiteSelectionTimer.Tick += new System.EventHandler(this.SiteSelectionTimer_Tick);
            // 
            // frmInventory
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(322, 136);
            this.Controls.Add(this.cboSite);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chkAllowNew);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtInv);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInventory";
            this.Text = "Inventory";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmInventory_Closing);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Only trims the text and always returns true, so btnOk_Click never stops at this check.
        /// </summary>
        private bool CkInvoice()
        {
            txtInv.Text = txtInv.Text.Trim();
            return true;
        }//ckInvoice ======================================


        /// <summary>
        /// Set by SaveInventoryData; the caller can read them after the dialog returns OK.
        /// </summary>
        public string InvoiceNumber { get; private set; }
        public int SiteNumber { get; private set; }

        private void txtInv_KeyDown(object sender, KeyEventArgs args)
        {
            try
            {
                if (args.KeyCode == Keys.Enter)
                {
                    // Enter moves forward to the site combo and Shift+Enter jumps to Cancel.
                    // Marking the key handled keeps it out of the text box.
                    if (!(args.Shift)) cboSite.Focus();
                    else btnCancel.Focus();
                    args.Handled = true;
                }
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmEntry.txtInv.KeyPress");
            }

            return;

        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!CkInvoice()) return;
            List<SiteMappingModel> sites = DBInstance.MainDB.GetSiteMappings();
            // A site is required only when at least one site mapping exists. A null or
            // non-positive value produces one of two messages: for example, typed text "99" that
            // matches no item reports that '99' is not in the list.
            if (sites.Count > 0)
            {
                int siteNo = cboSite.SelectedValue != null ? (int)cboSite.SelectedValue : -1;
                if (siteNo <= 0)
                {
                    if (SiteComboHandler.Text.Trim() == "")
                    {
                        HHSUtils2.ShowMessageBox("Please select a site", IXTALIA.GetFormTitle("", "", ""));
                        return;
                    }
                    else
                    {
                        HHSUtils2.ShowMessageBox("The site '" + SiteComboHandler.Text.Trim() + "' is not in the list, please re-enter", IXTALIA.GetFormTitle("", "", ""));
                        return;
                    }
                }
            }

            // SaveInventoryData shows its own message or logs on failure, and the dialog stays
            // open.
            if (!SaveInventoryData()) return;

            // The setting is stored only after a successful save, so Cancel keeps the previous
            // value.
            frmCentral.AllowNewItems = chkAllowNew.Checked;
            DBInstance.MainDB.SaveSetting("AllowNewItems", chkAllowNew.Checked ? "Allow" : "Disallow");

            closeForm();
        }

        private void closeForm()
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        } 


        private bool saveData_CKDuplicateInvoice()
        {
            // Loaded outside the try block, so a failure here reaches SaveInventoryData's catch
            // instead.
            List<WorkTableEntry> entries = DBInstance.MainDB.GetWorkTableEntries();

            // See if this invoice is already being worked on. If so, don't save.
            try
            {
                string sInvoice = txtInv.Text.Trim().ToUpper();

                foreach( WorkTableEntry e in entries)
                {
                    // Case-insensitive match: "inv1" matches an entry named "INV1". The check uses
                    // the typed text, so an empty name is compared before it is replaced by a
                    // timestamp.
                    if ((e.fileType == HHSConsts.RecordTypes.Inventory) && (e.Name.ToUpper() == sInvoice))
                    {
                        string sMessage = string.Format("{0} already used. Use the 'Edit' button on main screen to update this, or enter a new invoice name and continue.",e.Name);
                        HHSUtils2.ShowMessageBox(sMessage, IXTALIA.GetFormTitle("", "", ""));
                        Cursor.Current = Cursors.Default;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmInventory.SaveInventoryData.CKDuplicateInvoice");
                return false;
            }

            return true;
        }

        private bool SaveInventoryData()
        {
            //	Save the Invoice Header
            try
            {
                // Returns false without a message when no site item is selected.
                if (cboSite.SelectedValue == null) return false;
                SiteNumber = (int)cboSite.SelectedValue;
                // Concatenating "" turns a null Text into an empty string before Trim.
                InvoiceNumber = txtInv.Text + "";
                InvoiceNumber = InvoiceNumber.Trim();
                if (!saveData_CKDuplicateInvoice()) return false;
                // The current site is stored before the work table is created, so it stays saved
                // even if InventoryWorkTable throws.
                DBInstance.MainDB.SetCurrentSiteNumber(SiteNumber.ToString());
                if (InvoiceNumber == null || InvoiceNumber.Length < 1)
                {
                    DateTime dt = DateTime.Now;
                    // An empty name becomes a 12-digit timestamp: month, day, two-digit year,
                    // hour, minute and second.
                    InvoiceNumber = dt.ToString("MMddyyHHmmss");
                }
                DBInstance.InventoryWorkTable(InvoiceNumber, chkAllowNew.Checked, SiteNumber.ToString());
                usersite.site_no_int = SiteNumber;
                DBInstance.MainDB.SaveUserSite(usersite);
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmInventory.SaveInventoryData");
                return false;
            }
            return true;
        }


		/// <summary>
		/// Closes without setting DialogResult to OK, so the caller does not see a successful save.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			chkInput();
			this.Close();
		}

		private void txtInvoice_LostFocus(object sender, System.EventArgs e)
		{
			chkInput();
		}

		private void chkInput()
		{
			try
			{
				txtInv.Text = txtInv.Text.Trim();
			}
			catch(Exception e)
			{
                IXTALIA.ExceptionHandler(e, "frmInventory.chkInput");
			}

			return;
		}

        private void btnOk_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
        {
            try
            {
                if (args.KeyCode == Keys.Enter)
                {
                    args.Handled = true;
                    // Enter on the focused button runs the same handler as a click.
                    this.Invoke(new System.EventHandler(btnOk_Click));
                }
                else args.Handled = false;
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmInventory.btnOK.KeyDown");
            }

            return;
        }

        private void btnCancel_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs args)
        {
            try
            {
                if (args.KeyCode == Keys.Enter)
                {
                    args.Handled = true;
                    this.Invoke(new System.EventHandler(btnCancel_Click));
                }
                else args.Handled = false;
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmInventory.btnCancel.KeyDown");
            }

            return;
        }

        private void cboSite_KeyDown(object sender, KeyEventArgs args)
        {
            try
            {
                if (args.KeyCode == Keys.Enter)
                {
                    if (!(args.Shift)) btnOk.Focus();
                    else txtInv.Focus();
                    args.Handled = true;
                }
                else if (args.KeyCode == Keys.Back)
                {
                    // A backspace at the start of the text changes nothing and raises no
                    // TextChanged, so the filter timer is started here directly.
                    if (cboSite.SelectionStart == 0)
                    {
                        if (SiteComboHandler.bSettingText) return;
                        SiteComboHandler.bSettingText = true;
                        SiteTextTimer.Enabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmEntry.cboSite_KeyDown");
            }

            return;
        }

        private void cboSite_GotFocus(object sender, EventArgs e)
        {
            // Resets the handler's iStartText. SelectAll makes the first typed key replace the
            // whole text.
            SiteComboHandler.iStartText = 0;
            cboSite.SelectAll();
        }

        private void cboSite_TextChanged(object sender, EventArgs e)
        {
            // Ignores changes while the handler is already setting the text, so its own edits do
            // not restart the timer.
            if (SiteComboHandler.bSettingText) return;
            SiteComboHandler.bSettingText = true;
            SiteTextTimer.Enabled = true;
        }

        private void SiteTextTimer_Tick(object sender, EventArgs e)
        {
            // bClosing lets the handler tell when the form is shutting down.
            SiteComboHandler.HandleTimer(bClosing);
        }

        private void frmInventory_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bClosing = true;
            SiteTextTimer.Enabled = false;
            SiteSelectionTimer.Enabled = false;
            ExceptionLoggingService.Instance.EndAction("frmInventory");
        }

        private void cboSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The highlight is cleared one tick later, after the combo has finished its own
            // selection handling. A pending text-filter pass is cancelled, because an item was
            // picked directly.
            SiteSelectionTimer.Enabled = true;
            if ((SiteComboHandler.bSettingText) && (SiteTextTimer.Enabled))
            {
                SiteTextTimer.Enabled = false;
                SiteComboHandler.bSettingText = false;
            }
        }

        private void SiteSelectionTimer_Tick(object sender, EventArgs e)
        {
            // Disabled first so the timer fires only once per selection change.
            SiteSelectionTimer.Enabled = false;
            // If the whole string is highlighted, un-highlight it so that the user can type.
            if (cboSite.SelectionLength == cboSite.Text.Length) cboSite.SelectionLength = 0;
        }

    }//frmInventory

}
