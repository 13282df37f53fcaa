/*
 * Looks up an item by UPC for the chosen site and shows its ID, description, pack size, cost, list
 * price, margin, department and subdepartment, with the detail boxes disabled. A code arrives
 * either by typing and leaving the UPC box or from a scanner event marshalled onto the UI thread,
 * and both paths reach processBarcode, which checks the site and then calls SetValsForUPC. The
 * justScanned flag keeps the leave-the-box path from looking up a scanned code a second time. When
 * several rows match, a pack-size picker is shown, either modally or as a simulated dialog that
 * later calls SetSelectedPackSize back. Typing in the site combo is filtered through a timer and
 * clsFilteredSiteComboHandler, with bSettingText acting as the guard that stops re-entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PDAClient.ComboHandlers;
using PDAClient.Models;

using Symbol.Barcode;

namespace PDAClient
{
	/// <summary>
	/// Form that verifies a single UPC against one site's inventory and can print a label for it.
	/// </summary>
	public class frmVerify : System.Windows.Forms.Form
	{
		public delegate void UpdateScreenEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Passed to SipShowIM when the form closes, so an open on-screen keyboard is hidden.
		/// </summary>
		private const uint SIPF_OFF = 0x000000;
		private System.Windows.Forms.TextBox cmbDept;
		public System.Windows.Forms.TextBox txtUPC;
		private System.Windows.Forms.TextBox txtDesc, 
											txtID, 
											txtList, 
											txtCost;
		public String tablename;
		public int currentLineID;
		private System.Windows.Forms.Label lblCost;
		private System.Windows.Forms.Label lblList;
		private System.Windows.Forms.Label lblMgn;
		private System.Windows.Forms.Label lblDept;
		private System.Windows.Forms.Label lblID;
		/// <summary>
		/// Row currently displayed; it is replaced by the last row of each query that returns any
		/// rows.
		/// </summary>
		private SiteInventory sqUPC;
		[DllImport("coredll.dll")]
		private extern static bool MessageBeep(uint uType);

		[DllImport("coredll.dll")]
		private static extern void SipShowIM(UInt32 dwFlag);
		private DeviceInfo deviceInfo;
		private BarcodeScanner barcodeScanner;
		/// <summary>
		/// True when the final lookup found no rows, which selects the ITEM NOT FOUND display.
		/// </summary>
		private bool newRecord;
		private FormatMoney formatMoney;
		/// <summary>
		/// Set after a scan so that a following LostFocus on the UPC box does not look the code up
		/// again; any text change clears it.
		/// </summary>
		private bool justScanned = false;
		private System.Windows.Forms.Label lblDescription;
		private String[] PkSizeArry;
		/// <summary>
		/// Picker held from SetPackSize until SetSelectedPackSize reads its value, closes it and
		/// nulls it, so the next lookup builds a fresh one.
		/// </summary>
		private PDAClient.frmPickPackSize PSFrm;
		private System.Windows.Forms.Label lblPkSize;
		private System.Windows.Forms.TextBox txtSubDept;
		private System.Windows.Forms.Label lblSubDept;
		/// <summary>
		/// Count of matching rows, first by UPC alone and then by UPC plus pack size.
		/// </summary>
		private int UPCcnt;

		public void IXTALIABeep(uint uType) { HHSUtils2.DoIXTALIABeep(uType); }
		Hashtable HashSite = new Hashtable();
		public String UPCrecordBarcode = "";
		private double oldCost;
		private double oldList;
		private TextBox txtPkSize;
		private TextBox txtSize;
		/// <summary>
		/// Holds the scanner's event arguments between the scanner callback and the UI-thread
		/// handler that reads them.
		/// </summary>
		private BarcodeScannerEventArgs bsea;
		private Button btnClose;
		private TextBox txtMgn;
		private Button btnClear;
		private Label label8;
		private Label label1;
		private Button btnPrint;
		public ComboBox cboSite;
		public string currentUPC;
		//Combo Box Handler
		private ComboHandlers.clsFilteredSiteComboHandler SiteComboHandler;
		private Timer SiteTextTimer;
		public bool bClosing;
		/// <summary>
		/// Selected site number as text; processBarcode sets it to "" when there are no site
		/// mappings.
		/// </summary>
		private string SiteNo = "0";

		public frmVerify(string SiteNo1)
		{
			// Paired with EndAction in frmVerify_Closing.
			ExceptionLoggingService.Instance.BeginAction("frmVerify");
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();

				//Combo Box Handlers
				bClosing = false;
				SiteNo = SiteNo1;
				// bSettingText stays true while the data source is bound, so the TextChanged
				// events raised by binding do not start the filter timer.
				SiteComboHandler = new clsFilteredSiteComboHandler(this.cboSite, SiteTextTimer);
				SiteComboHandler.bSettingText = true;

				cboSite.DisplayMember = "display_location_station";
				cboSite.ValueMember = "site_no";
				cboSite.DataSource = DBInstance.MainDB.GetSortedSitesWithInventory().Values.ToList();
				// A site number missing from the list leaves SelectedIndex at -1, so the first
				// site is shown instead.
				cboSite.SelectedValue = HHSUtils2.TryConvertToInt32(SiteNo);
				//Display first item if no default item is present
				if (cboSite.SelectedIndex < 0)
					cboSite.SelectedIndex = 0;
				SiteComboHandler.bSettingText = false;
				formatMoney = new FormatMoney();
				deviceInfo = DeviceInfo.GetInstance();

				// Barcode Scanner - Integrated v.2.0.0.0
				if (deviceInfo.isSymbol() || deviceInfo.isPSC())
				{
					barcodeScanner = BarcodeScannerFacade.GetBarcodeScanner();
					if (barcodeScanner == null)
					{
						// Returning here skips the btnClear_Click call after the try block, though
						// the finally still restores the cursor.
						this.Close();
						return;
					}
					// Scanner events are routed through barcodeScanner_BarcodeScan, which marshals
					// them with Invoke.
					barcodeScanner.BarcodeScan += new BarcodeScanner.BarcodeScanEventHandler(barcodeScanner_BarcodeScan);
				}

				txtUPC.Text = "";
				txtUPC.Focus();

			}
			catch (Exception examineException)
			{
				String lineItem = "frmVerify.frmVerify";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			// The form has no window handle yet, and Invoke needs one; on this (the creating)
			// thread Invoke would only call the handler, so it is called directly.
			btnClear_Click(this, EventArgs.Empty);

		}


		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmVerify));
			this.txtUPC = new System.Windows.Forms.TextBox();
			this.txtDesc = new System.Windows.Forms.TextBox();
			this.txtID = new System.Windows.Forms.TextBox();
			this.lblPkSize = new System.Windows.Forms.Label();
			this.txtPkSize = new System.Windows.Forms.TextBox();
			this.txtList = new System.Windows.Forms.TextBox();
			this.lblCost = new System.Windows.Forms.Label();
			this.lblList = new System.Windows.Forms.Label();
			this.txtCost = new System.Windows.Forms.TextBox();
			this.lblMgn = new System.Windows.Forms.Label();
			this.txtSize = new System.Windows.Forms.TextBox();
			this.cmbDept = new System.Windows.Forms.TextBox();
			this.lblDept = new System.Windows.Forms.Label();
			this.lblID = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtSubDept = new System.Windows.Forms.TextBox();
			this.lblSubDept = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.txtMgn = new System.Windows.Forms.TextBox();
			this.btnClear = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnPrint = new System.Windows.Forms.Button();
			this.cboSite = new System.Windows.Forms.ComboBox();
			this.SiteTextTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// txtUPC
			// 
			this.txtUPC.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtUPC.Location = new System.Drawing.Point(51, 40);
			this.txtUPC.MaxLength = 19;
			this.txtUPC.Name = "txtUPC";
			this.txtUPC.Size = new System.Drawing.Size(264, 21);
			this.txtUPC.TabIndex = 1;
			this.txtUPC.WordWrap = false;
			this.txtUPC.TextChanged += new System.EventHandler(this.txtUPC_TextChanged);
			this.txtUPC.GotFocus += new System.EventHandler(this.txtUPC_GotFocus);
			this.txtUPC.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUPC_KeyDown);
			this.txtUPC.LostFocus += new System.EventHandler(this.txtUPC_LostFocus);
			// 
			// txtDesc
			// 
			this.txtDesc.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtDesc.Location = new System.Drawing.Point(51, 88);
			this.txtDesc.MaxLength = 35;
			this.txtDesc.Name = "txtDesc";
			this.txtDesc.Size = new System.Drawing.Size(264, 21);
			this.txtDesc.TabIndex = 4;
			this.txtDesc.WordWrap = false;
			// 
			// txtID
			// 
			this.txtID.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtID.Location = new System.Drawing.Point(51, 64);
			this.txtID.MaxLength = 19;
			this.txtID.Name = "txtID";
			this.txtID.Size = new System.Drawing.Size(136, 21);
			this.txtID.TabIndex = 2;
			// 
			// lblPkSize
			//
			this.lblPkSize.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblPkSize.Location = new System.Drawing.Point(195, 64);
			this.lblPkSize.Name = "lblPkSize";
			this.lblPkSize.Size = new System.Drawing.Size(34, 16);
			this.lblPkSize.Text = "PkSz";
			// 
			// txtPkSize
			// 
			this.txtPkSize.Location = new System.Drawing.Point(283, 64);
			this.txtPkSize.Name = "txtPkSize";
			this.txtPkSize.ReadOnly = true;		
			this.txtPkSize.Visible = false;		
			this.txtPkSize.Size = new System.Drawing.Size(32, 23);
			this.txtPkSize.TabIndex = 24;
			this.txtPkSize.Text = "1";
			//
			// txtList
			// 
			this.txtList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtList.Location = new System.Drawing.Point(251, 112);
			this.txtList.Name = "txtList";
			this.txtList.Size = new System.Drawing.Size(64, 21);
			this.txtList.TabIndex = 7;
			this.txtList.Text = "0.00";
			// 
			// lblCost
			// 
			this.lblCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblCost.Location = new System.Drawing.Point(5, 112);
			this.lblCost.Name = "lblCost";
			this.lblCost.Size = new System.Drawing.Size(32, 16);
			this.lblCost.Text = "Cost";
			// 
			// lblList
			// 
			this.lblList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblList.Location = new System.Drawing.Point(219, 112);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(32, 16);
			this.lblList.Text = "List";
			// 
			// txtCost
			// 
			this.txtCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtCost.Location = new System.Drawing.Point(51, 112);
			this.txtCost.Name = "txtCost";
			this.txtCost.Size = new System.Drawing.Size(64, 21);
			this.txtCost.TabIndex = 4;
			this.txtCost.Text = "0.00";
			// 
			// lblMgn
			// 
			this.lblMgn.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblMgn.Location = new System.Drawing.Point(115, 112);
			this.lblMgn.Name = "lblMgn";
			this.lblMgn.Size = new System.Drawing.Size(32, 16);
			this.lblMgn.Text = "Mgn";
			// 
			// txtSize
			// 
			this.txtSize.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtSize.Location = new System.Drawing.Point(235, 64);
			this.txtSize.Name = "txtSize";
			this.txtSize.Size = new System.Drawing.Size(80, 21);
			this.txtSize.TabIndex = 3;
			this.txtSize.Text = "1";
			// 
			// cmbDept
			// 
			this.cmbDept.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.cmbDept.Location = new System.Drawing.Point(51, 136);
			this.cmbDept.Name = "cmbDept";
			this.cmbDept.Size = new System.Drawing.Size(264, 21);
			this.cmbDept.TabIndex = 8;
			this.cmbDept.Text = "2";
			// 
			// lblDept
			// 
			this.lblDept.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblDept.Location = new System.Drawing.Point(5, 136);
			this.lblDept.Name = "lblDept";
			this.lblDept.Size = new System.Drawing.Size(48, 20);
			this.lblDept.Text = "Dept";
			// 
			// lblID
			// 
			this.lblID.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblID.Location = new System.Drawing.Point(5, 64);
			this.lblID.Name = "lblID";
			this.lblID.Size = new System.Drawing.Size(32, 16);
			this.lblID.Text = "ID";
			// 
			// lblDescription
			// 
			this.lblDescription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblDescription.Location = new System.Drawing.Point(5, 88);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(40, 16);
			this.lblDescription.Text = "Desc";
			// 
			// txtSubDept
			// 
			this.txtSubDept.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtSubDept.Location = new System.Drawing.Point(51, 160);
			this.txtSubDept.Name = "txtSubDept";
			this.txtSubDept.Size = new System.Drawing.Size(264, 21);
			this.txtSubDept.TabIndex = 9;
			this.txtSubDept.Text = "00";
			// 
			// lblSubDept
			// 
			this.lblSubDept.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.lblSubDept.Location = new System.Drawing.Point(5, 160);
			this.lblSubDept.Name = "lblSubDept";
			this.lblSubDept.Size = new System.Drawing.Size(48, 20);
			this.lblSubDept.Text = "Sub";
			//
			// btnClose
			//
			this.btnClose.Location = new System.Drawing.Point(266, 192);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(48, 28);
			this.btnClose.TabIndex = 12;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.btnClose.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnClose_KeyDown);
			// 
			// txtMgn
			// 
			this.txtMgn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.txtMgn.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.txtMgn.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(64)), ((System.Byte)(0)));
			this.txtMgn.Location = new System.Drawing.Point(155, 112);
			this.txtMgn.Name = "txtMgn";
			this.txtMgn.Size = new System.Drawing.Size(56, 21);
			this.txtMgn.TabIndex = 6;
			this.txtMgn.Text = "0.00";
			// 
			// btnClear
			//
			this.btnClear.Location = new System.Drawing.Point(180, 192);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(48, 28);
			this.btnClear.TabIndex = 11;
			this.btnClear.Text = "Clear";
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.btnClear.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnClear_KeyDown);
			// 
			//label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label8.Location = new System.Drawing.Point(5, 16);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(48, 20);
			this.label8.Text = "Site #";
			//
			//label1
			//
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(5, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.Text = "UPC";
			// 
			// btnPrint
			// 
			this.btnPrint.Location = new System.Drawing.Point(51, 192);
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.Size = new System.Drawing.Size(96, 28);
			this.btnPrint.TabIndex = 10;
			this.btnPrint.Text = "Print Label";
			this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
			// 
			// cboSite
			// 
			this.cboSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.cboSite.Location = new System.Drawing.Point(51, 13);
			this.cboSite.Name = "cboSite";
			this.cboSite.Size = new System.Drawing.Size(264, 23);
			this.cboSite.TabIndex = 0;
			this.cboSite.SelectedIndexChanged += new System.EventHandler(this.cboSite_SelectedIndexChanged);
			this.cboSite.GotFocus += new System.EventHandler(this.cboSite_GotFocus);
			this.cboSite.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboSite_KeyDown);
			this.cboSite.TextChanged += new System.EventHandler(this.cboSite_TextChanged);
			// 
			// SiteTextTimer
			// 
			this.SiteTextTimer.Tick += new System.EventHandler(this.SiteTextTimer_Tick);
			// 
			// frmVerify
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			//20100824 TTP 10666 change width from 240 to 322
			this.ClientSize = new System.Drawing.Size(322, 232);
			this.Controls.Add(this.cboSite);
			this.Controls.Add(this.btnPrint);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.btnClear);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.txtUPC);
			this.Controls.Add(this.lblID);
			this.Controls.Add(this.txtID);
			this.Controls.Add(this.txtSize);
			this.Controls.Add(this.txtDesc);
			this.Controls.Add(this.txtCost);
			this.Controls.Add(this.lblMgn);
			this.Controls.Add(this.txtMgn);
			this.Controls.Add(this.txtList);
			this.Controls.Add(this.cmbDept);
			this.Controls.Add(this.lblPkSize);
			this.Controls.Add(this.lblDept);
			this.Controls.Add(this.lblCost);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblList);
			this.Controls.Add(this.txtSubDept);
			this.Controls.Add(this.lblSubDept);
			this.Controls.Add(this.txtPkSize);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmVerify";
			this.Text = "Verify Code";
			this.Load += new System.EventHandler(this.frmVerify_Load);
			this.Closed += new System.EventHandler(this.frmVerify_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmVerify_Closing);
			this.ResumeLayout(false);

		}
		#endregion		

		/// <summary>
		/// Lookup path for manual entry: the form is reset and the trimmed code is put back, so the
		/// lookup runs on the trimmed text.
		/// </summary>
		private void txtUPC_LostFocus(object sender, System.EventArgs e)
		{
			try
			{
				if (!justScanned)
				{
					String bcToCheck = txtUPC.Text.Trim();
					txtUPC.Text = "";
					ReinitForm();
					txtUPC.Text = bcToCheck;
					if (txtUPC.Text != "")
					{
						processBarcode();
					}
					// Undoes the yellow set on focus; after a scan this branch is skipped and the
					// colour stays.
					txtUPC.BackColor = Color.White;
				}
			}//try
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.txtUPC.LostFocus";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		/// <summary>
		/// EventHandler-shaped wrapper so that processBarcode can be passed to Invoke.
		/// </summary>
		private void processBarcode1(object sender, EventArgs e)
		{
			processBarcode();
		}

		/// <summary>
		/// When site mappings exist, a positive selected site is required; otherwise a message
		/// names the problem and focus goes back to the combo without any lookup.
		/// </summary>
		private void processBarcode()
		{
			IXTALIA.GetFormTitle("", "", "");
			try
			{
				List<SiteMappingModel> sites = DBInstance.MainDB.GetSiteMappings();
				if (sites.Count > 0)
				{
					// A null SelectedValue (no item chosen) counts as site 0, which is rejected.
					int iSelectedSite = cboSite.SelectedValue == null ? 0 : (int)cboSite.SelectedValue;
					if (iSelectedSite <= 0)
					{
						if (SiteComboHandler.Text.Trim() == "")
						{
							HHSUtils2.ShowMessageBox("Please select a site", IXTALIA.GetFormTitle("", "", ""));
						}
						else
						{
							HHSUtils2.ShowMessageBox(
								String.Concat("The site '", SiteComboHandler.Text.Trim(), "' is not in the list, please re-enter"),
								IXTALIA.GetFormTitle("", "", "")); //site not in list
						}
						cboSite.Focus();
						return;
					}
					SiteNo = iSelectedSite.ToString();
				}
				else 
				{
					SiteNo = "";
				}
				currentUPC = txtUPC.Text.ToString();

				SetValsForUPC(currentUPC);
			}
			catch (Exception e)
			{
				String lineItem = "frmVerify.processBarcode";
				IXTALIA.ExceptionHandler(e, lineItem);
			}
		}

		/// <summary>
		/// Restores default texts, disables every detail box and clears justScanned, ready for the
		/// next lookup.
		/// </summary>
		private void ReinitForm()
		{
			try
			{
				txtDesc.Text = "";
				txtSize.Text = "1";
				txtID.Text = "";
				txtPkSize.Text = "1";

				ReinitMonetaryVals();

				txtDesc.Enabled = false;
				txtDesc.ForeColor = Color.Black;
				cmbDept.Enabled = false;
				txtSubDept.Enabled = false;
				txtID.Enabled = false;
				txtSize.Enabled = false;
				txtCost.Enabled = false;
				txtList.Enabled = false;
				txtMgn.Enabled = false;
				justScanned = false;
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.ReinitForm";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		private void ReinitMonetaryVals()
		{
			try
			{
				oldCost = 0.0;
				oldList = 0.0;
				txtList.Text = "0.00";
				txtCost.Text = "0.00";
				txtMgn.Text = "0.00";
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.ReinitMonetaryVals";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		/// <summary>
		/// The picker is built once per lookup. Each call flips ALTERNATE_SIMULATION, so with
		/// FORM_MITIGATION on, calls alternate between a simulated dialog and a modal one.
		/// </summary>
		private void SetPackSize(int UPCcnt)
		{
			try 
			{
				if (PSFrm == null)
				{
					PSFrm = new frmPickPackSize(PkSizeArry, UPCcnt);
					PSFrm.Text = IXTALIA.GetFormTitle("Pack Size", "", SiteNo.ToString());
				}

				if (PSFrm != null) 
				{
					if (HHSConsts.FORM_MITIGATION && HHSConsts.ALTERNATE_SIMULATION) 
					{
						HHSConsts.ALTERNATE_SIMULATION = !HHSConsts.ALTERNATE_SIMULATION;
						PSFrm.verifyForm = this;
						// This call does not wait; the picker uses verifyForm to call
						// SetSelectedPackSize once a size is chosen.
						HHSUtils2.SimulateDialog(this, PSFrm);
					} 
					else 
					{
						HHSConsts.ALTERNATE_SIMULATION = !HHSConsts.ALTERNATE_SIMULATION;
						HHSUtils2.ShowDialog(PSFrm);
						// Modal path: ShowDialog has returned, so the chosen size can be read
						// right away.
						this.SetSelectedPackSize();
					}
				}
			}
			catch(Exception e)
			{
                IXTALIA.ExceptionHandler(e, "frmEntry.findPackSize1");
			}
		}

		public void SetSelectedPackSize()
		{
			// When the flag reads false, as it does after the simulated branch flipped it, the
			// simulated dialog is closed first.
			if(!HHSConsts.ALTERNATE_SIMULATION) HHSUtils2.CloseSimulatedDialog(this);
			try
			{
				int PackSize = PSFrm.PackSize;
				// A size of zero or less leaves txtSize unchanged.
				if (PackSize > 0) 
				{
					txtSize.Text = PackSize.ToString();
				}
				PSFrm.Close();
				PSFrm = null;
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmEntry.SetSelectedPackSize";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Two-stage lookup. First every row for the UPC is fetched and the last one is kept. If
		/// that row's ID differs from the UPC, its pack size is used directly. Otherwise the size
		/// is chosen (picker for two or more rows, the row's own size for exactly one), and the
		/// rows are queried again by UPC plus size. Without a positive site no query runs, so the
		/// result is ITEM NOT FOUND.
		/// </summary>
		protected void SetValsForUPC(String currentUPC)
		{
            try 
			{
				List<SiteInventory> SiteQItems = new List<SiteInventory>();
				int iSelectedSite = HHSUtils2.TryConvertToInt32(SiteNo);
                if (currentUPC != null && currentUPC != "") 
				{
                    UInt32 beepExclamation = 0x00000030;
                    UInt32 beepAsterisk = 0x00000040;

                    sqUPC = new SiteInventory();
					sqUPC.UPC = currentUPC;
					if (iSelectedSite > 0)
					{
						SiteQItems = DBInstance.SiteDB(iSelectedSite).GetSiteQueryItems(sqUPC.UPC);
					}
					
					// With no positive site, SiteQItems stays empty and the count is 0.
					UPCcnt = SiteQItems.Count;
					if (SiteQItems.Count > 0)
					{
						sqUPC = SiteQItems[SiteQItems.Count-1];
					}
					if (iSelectedSite > 0)
					{
						PkSizeArry = DBInstance.SiteDB(iSelectedSite).SiteQueryPackSizeArray();
					}
					// If we used a case identifier to scan barcode in frmScan then split ID from package size
					bool bSplit = ((sqUPC.ID != sqUPC.UPC) && (UPCcnt > 0));

					newRecord = UPCcnt == 0;
                    // The second query uses txtSize, so it must not be blank.
                    if (txtSize.Text.Trim() == string.Empty)
                    {
                        txtSize.Text = "1";
                    }
					// Found more than 1 matching item, pick package size
					if (!bSplit)
					{
						if (UPCcnt > 1)
						{
							SetPackSize(UPCcnt);
						}
						else if (UPCcnt == 1)
						{
							txtSize.Text = sqUPC.pksize_str;
						}
						// Narrows the match to the chosen pack size; newRecord is then recomputed
						// from this count.
						SiteQItems = iSelectedSite > 0 ?
							DBInstance.SiteDB(iSelectedSite).GetSiteQueryItemsByUPCPksize(currentUPC, txtSize.Text) :
							new List<SiteInventory>();
						UPCcnt = SiteQItems.Count;
						if (SiteQItems.Count > 0)
						{
							sqUPC = SiteQItems[SiteQItems.Count-1];
						}
						newRecord = UPCcnt == 0;
					}
					// Not found plays a four-beep pattern and blanks every field; found plays two
					// beeps.
					if (newRecord)
					{
						IXTALIABeep(beepExclamation);
						IXTALIABeep(beepAsterisk);
						IXTALIABeep(beepExclamation);
						IXTALIABeep(beepAsterisk);
						txtDesc.Text = "ITEM NOT FOUND";
						txtDesc.ForeColor = Color.Red;
						txtID.Text = "";
						txtCost.Text = "";
						txtList.Text = "";
						txtMgn.Text = "";
						txtSize.Text = "";
						cmbDept.Text = "";
						txtSubDept.Text = "";
					}
					else
					{
						IXTALIABeep(beepExclamation);
						IXTALIABeep(beepAsterisk);
						
						txtID.Text = sqUPC.ID;
						txtDesc.Text = sqUPC.Description;
						oldCost = sqUPC.UnitCost;	
						txtCost.Text = oldCost.ToString();
						// The below is required so we can satisfy the update required for a value like 3.45 instead of 3.450
						int j = txtCost.Text.IndexOf(".");
						// Pads the cost to three decimals: "3" becomes "3.000" and "3.4" becomes
						// "3.4000" cut to "3.400"; "3.4567" is already long enough and is left as
						// it is.
						if (j < 0)
						{
							txtCost.Text = txtCost.Text + ".000";
						}
						else if (j > (txtCost.Text.Length - 4))
						{
							txtCost.Text = (Convert.ToString(txtCost.Text + "000")).Substring(0,j+4);
						}

						oldList = sqUPC.UnitList;
						//20130409 TTP 10959 Fix list price display
						txtList.Text = formatMoney.setDecimalFormat(oldList, 2);
						// Must run after both the cost and list boxes are filled, because
						// SetProfitMargin reads their text.
						SetProfitMargin();
						txtPkSize.Text = sqUPC.upc_pack_size_str;
						// With a split match, the pack size shown comes from the row itself rather
						// than from the picker.
						if (bSplit)
						{
							txtSize.Text = sqUPC.pksize_str;
						}
						cmbDept.Text = sqUPC.dept_str;
						if (iSelectedSite > 0)
						{
							Dictionary<string, DepartmentModel> depts = DBInstance.SiteDB(iSelectedSite).GetDepartmentDictionary();
							if (depts != null)
							{
								String deptName = "";
								// Appends the department name to the code when the code is in the
								// dictionary, giving for example "12 - name"; otherwise the bare
								// code stays.
								if (depts.ContainsKey(cmbDept.Text))
								{
									deptName = depts[cmbDept.Text].name;
								}
								if (deptName != "")
								{
									cmbDept.Text = cmbDept.Text + " - " + deptName;
								}
							}
						}
						txtSubDept.Text = sqUPC.subdept_str;
						if (iSelectedSite > 0)
						{
							List<SubdepartmentModel> subdepts = DBInstance.SiteDB(iSelectedSite).GetDepartmentSubdepts(sqUPC.dept_str);
							if (subdepts != null)
							{
								String subdeptName = "";
								foreach (SubdepartmentModel subdept in subdepts)
								{
									// Convert.ToInt32 throws on non-numeric subdepartment text,
									// and the outer catch then reports it, leaving the rest of the
									// fields as already set.
									if (subdept.account_id == Convert.ToInt32(txtSubDept.Text))
									{
										subdeptName = subdept.name;
										break;
									}
								}
								if (subdeptName != "")
								{
									txtSubDept.Text = txtSubDept.Text + " - " + subdeptName;
								}
							}
						}
					}
				}
                else
                {
                    // An empty code only returns focus to the UPC box.
                    txtUPC.Focus();
                }
			}//try
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.getUPCRecord";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Also run from the constructor and by Enter on the Clear button; it empties the UPC and
		/// resets the form.
		/// </summary>
		private void btnClear_Click(object sender, System.EventArgs e)
		{
			try
			{
				txtUPC.Text = "";
				ReinitForm();
				txtUPC.Focus();
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.btnClear.Click";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
		}

		/// <summary>
		/// Margin as a percentage of list: list 4.00 and cost 3.00 give 100 × 1.00 / 4.00 = 25.
		/// Text that onlyNbrs rejects counts as 0. A zero list shows 0 in red, and a negative
		/// margin is also shown in red.
		/// </summary>
		private void SetProfitMargin()
		{
			try
			{
				String S = txtList.Text.ToString();
				double NL, NC;

				if ((S.Length > 0) && (formatMoney.onlyNbrs(S)))
				{
					NL = Convert.ToDouble(S);
				}
				else
				{
					NL = 0.0;
				}
				
				S = txtCost.Text.ToString();
				if ((S.Length > 0) && (formatMoney.onlyNbrs(S)))
				{
					NC = Convert.ToDouble(S);
				}
				else
				{
					NC = 0.0;
				}

				double mgn;
				// Check for divide by 0
				if (Math.Abs(NL - 0.0) > HHSUtils.EPSILON)
				{
					mgn = 100.0 * (NL - NC) / NL;
					if (mgn < 0)
					{
						txtMgn.BackColor = Color.Red;
						txtMgn.ForeColor = Color.White;
					}
					else
					{
						txtMgn.BackColor = Color.FromArgb(192, 255, 192);
						txtMgn.ForeColor = Color.FromArgb(0, 64, 0);
					}
				}
				else
				{
					mgn = 0;
					txtMgn.BackColor = Color.Red;
					txtMgn.ForeColor = Color.White;
				}
				txtMgn.Text = mgn.ToString();
			}//try
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.SetProfitMargin";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Stores the arguments in a field, then runs the handler on the UI thread through Invoke.
		/// </summary>
		private void barcodeScanner_BarcodeScan(object sender, BarcodeScannerEventArgs e)
		{
			bsea = e;
			Invoke(new EventHandler(barcodeScanner_BarcodeScan1));
		}

		void barcodeScanner_BarcodeScan1(object sender, EventArgs e)
		{
			try
			{
				String upcBarcodeString = bsea.Data;
				UPCrecordBarcode = upcBarcodeString;

				// Setting the text fires TextChanged, which clears justScanned, so the flag must
				// be set after this line.
				this.txtUPC.Text = upcBarcodeString;
				// Resets the pack size so that SetValsForUPC starts from 1 for the new code.
				this.txtSize.Text = "1";
				this.justScanned = true;
				Invoke(new EventHandler(processBarcode1));
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.barcodeScanner.BarcodeScan";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}	
		}

		private void txtUPC_GotFocus(object sender, System.EventArgs e)
		{
			try
			{
				//20120101 - TTP 10916 Upon A Cursor Entering The BarCode Box The Text Should be selected and the box should turn yellow.
				txtUPC.SelectAll();
				txtUPC.BackColor = Color.Yellow;
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.txtUPC.GotFocus";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
			finally
			{
			}
		}

		private void btnClear_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{ 
			try 
			{
				// Enter on the focused button acts like a click; Handled stops further processing
				// of the key.
				if (args.KeyCode == Keys.Enter)
				{
					args.Handled = true;
					Invoke(new EventHandler(btnClear_Click));
				}
			}
			catch ( System.Exception examineException )
			{
				String lineItem = "frmVerify.btnClear.KeyDown";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
		}

		private void btnClose_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{ 
			try 
			{
				// Enter on the focused button closes the form through btnClose_Click.
				if (args.KeyCode == Keys.Enter)
				{
					args.Handled = true;
					Invoke(new EventHandler(btnClose_Click));
				}
			}
			catch ( System.Exception examineException )
			{
				String lineItem = "frmVerify.btnClose.KeyDown";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
		}

		private void txtUPC_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				if (args.KeyCode == Keys.Enter)
				{
					// Moving focus away from the UPC box fires txtUPC_LostFocus, which performs
					// the lookup. Shift+Enter moves back to the site combo instead.
					if (!args.Shift) { btnClear.Focus(); }
					else { cboSite.Focus(); }

					args.Handled = true;
				}
			} 
			catch(Exception e) 
			{
                IXTALIA.ExceptionHandler(e, "frmVerify.txtUPC.KeyPress");
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e) 
		{
			this.Close();
		}

		/// <summary>
		/// The button is disabled while printing and re-enabled in the finally block even if
		/// printing throws; the exception is not caught here.
		/// </summary>
		private void btnPrint_Click(object sender, System.EventArgs e)
		{
			if (txtUPC.Text.Length < 1)
			{
				MessageBox.Show("Please enter a UPC code before attempting to print");
				return;
			}
			try
			{
				btnPrint.Enabled = false;
				PrepareAndPrintLabel();
			}
			finally
			{
				btnPrint.Enabled = true;
			}
		}

		/// <summary>
		/// Prints whatever is on screen, so after a failed lookup the label reads ITEM NOT FOUND,
		/// and a blank list price becomes "0.00".
		/// </summary>
		private void PrepareAndPrintLabel()
		{
			// price (list)
			string price = txtList.Text.Trim();
			if (price.Trim() == string.Empty) price = "0.00";

			// name (desc)
			string name = txtDesc.Text.Trim();
			if (name.Trim() == string.Empty)
                name = "No description found";

			// UPC
			string upc = txtUPC.Text.Trim();
			if (upc.Trim() == string.Empty) return;

			PrintUtils.IBeltPrinterFactory factory = new PrintUtils.BeltPrinterFactory();
			PrintUtils.IBeltPrinter printer = factory.NewBeltPrinter();
			printer.PrintLabel( price, name, upc );
		}

		private void txtUPC_TextChanged(object sender, System.EventArgs e)
		{
			justScanned = false;
		}

		private void frmVerify_Load(object sender, System.EventArgs e)
		{
			// TTP 9717 - These next set of changes allow the print label button to be disabled when there are no printers
			PrintUtils.BeltPrinterType printer = PrintUtils.printerChoice;
			// The print button is enabled only when a belt printer type is configured.
			this.btnPrint.Enabled = (printer != PrintUtils.BeltPrinterType.None);
		}

		private void cboSite_GotFocus(object sender, System.EventArgs e)
		{
			// Resets the handler's start-of-text position each time the combo gains focus.
			SiteComboHandler.iStartText = 0;
			cboSite.SelectAll();
		}

		private void cboSite_KeyDown(object sender, KeyEventArgs args)
		{
			try
			{
				if (args.KeyCode == Keys.Enter)
				{
					if (!args.Shift) { txtUPC.Focus(); }
					else { btnClose.Focus(); }
					args.Handled = true;
				}
				else if (args.KeyCode == Keys.Back && cboSite.SelectionStart == 0)
				{
					if (SiteComboHandler.bSettingText) return;
					SiteComboHandler.bSettingText = true;
					SiteTextTimer.Enabled = true;										
				}
			}
			catch (System.Exception examineException)
			{
				String lineItem = "frmVerify.cboSite_KeyDown";
				IXTALIA.ExceptionHandler(examineException, lineItem);
			}
		}

		private void cboSite_TextChanged(object sender, System.EventArgs e)
		{
			// Starts the filter timer only once; bSettingText blocks restarts until the handler or
			// a selection clears it.
			if (SiteComboHandler.bSettingText) return;
			SiteComboHandler.bSettingText = true;
			SiteTextTimer.Enabled = true;
		}

		private void SiteTextTimer_Tick(object sender, System.EventArgs e)
		{
			// bClosing lets the handler know the form is shutting down.
			SiteComboHandler.HandleTimer(bClosing);
		}

		private void frmVerify_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//Combo Box Handlers
			bClosing = true;
			SiteTextTimer.Enabled = false;
			this.CloseScanner();
			ExceptionLoggingService.Instance.EndAction("frmVerify");
		}

		private void cboSite_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Picking an item ends any pending filter pass and clears the guard.
			if (SiteComboHandler.bSettingText && SiteTextTimer.Enabled)
			{
				SiteTextTimer.Enabled = false;
				SiteComboHandler.bSettingText = false;
			}
		}

		/// <summary>
		/// Unsubscribes from scan events and drops the reference; the scanner object itself is not
		/// disposed here.
		/// </summary>
		private void CloseScanner()
		{
			if (barcodeScanner != null)
			{
				ExceptionLoggingService.Instance.WriteLog(1, "Closing scanner...");
				barcodeScanner.BarcodeScan -= new BarcodeScanner.BarcodeScanEventHandler(barcodeScanner_BarcodeScan);
				barcodeScanner = null;
				ExceptionLoggingService.Instance.WriteLog(1, "...Scanner nulled");
			}
		}

		private void frmVerify_Closed(object sender, System.EventArgs e)
		{
			try {
				formatMoney.Close();
				// Hides the on-screen keyboard if it is still shown when the form closes.
				if(deviceInfo.isKeyboardShown()) {
					SipShowIM(SIPF_OFF);
				}
				if (HHSConsts.FORM_MITIGATION) {
					// With FORM_MITIGATION on, any simulated dialog left on the main form is
					// closed as well.
					HHSUtils2.CloseSimulatedDialog(HHSConsts.MainForm);
				}
			} catch(Exception re) {
                IXTALIA.ExceptionHandler(re, "frmVerify_Closed");
			}
		}

	}//frmVerify
}
