/*
 * Shows the rows of one delivery or inventory work table in a grid and lets the user find rows by
 * a typed or scanned UPC, then pick one to edit. Load reads the table name, site and record type
 * from the SQLCEWorkTable given to the constructor, subscribes to the scanner and fills the grid.
 * After the form closes, the caller reads Canceled, SelectedUpc and SelectedLineId. Closing
 * unsubscribes the scanner and ends the logging action begun in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

namespace PDAClient
{
	public class frmList : System.Windows.Forms.Form
	{
		// designer variables
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Label lblItem;
		private System.Windows.Forms.TextBox txtFindUPC;
		private DeviceInfo deviceInfo;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnFind;
		/// <summary>
		/// This is the row count of whatever the grid is currently bound to; Edit uses it to tell
		/// an empty grid from a real first row.
		/// </summary>
		int recCnt = 0;
		string tablename;
		/// <summary>
		/// Only Delivery and Inventory load or search anything; any other type leaves the grid
		/// unbound.
		/// </summary>
		HHSConsts.RecordTypes recordType;
		string siteNo;
		private System.Windows.Forms.DataGrid dtGridUPC;
        private System.Windows.Forms.Label lblTitle;
        private BarcodeScanner barcodeScanner;
        SQLCEWorkTable WorkTable;

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        private static extern bool MessageBeep(UInt32 uType);

        /// <summary>
        /// Load sets this to true, and only Edit sets it to false, so Cancel or any other close
        /// leaves it true.
        /// </summary>
        public bool Canceled { get; private set; }
        public string SelectedUpc { get; private set; }
        public int SelectedLineId { get; private set; }

        public frmList(SQLCEWorkTable wtable, BarcodeScanner barcodeScan)
		{
            // The "frmList" action stays open until frmList_Closed, while the constructor action
            // closes in the finally block below.
            ExceptionLoggingService.Instance.BeginAction("frmList");
            ExceptionLoggingService.Instance.BeginAction("frmList constructor");
			try
			{
				InitializeComponent();
                WorkTable = wtable;
                barcodeScanner = barcodeScan;	
			}
			catch(Exception ex)
			{
				IXTALIA.ExceptionHandler(ex,"frmList.frmList");
			}
			finally
			{
                ExceptionLoggingService.Instance.EndAction("frmList constructor");
			}
		}
        /// <summary>
        /// Detaching the handler and dropping the reference stops scans after closing from reaching
        /// this form.
        /// </summary>
        private void CloseScanner()
        {
            if (barcodeScanner != null)
            {
                barcodeScanner.BarcodeScan -= barcodeScanner_BarcodeScan;
                barcodeScanner = null;
            }
        }
		/// <summary>
		/// Required designer method.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmList));
            this.dtGridUPC = new System.Windows.Forms.DataGrid();
            this.btnEdit = new System.Windows.Forms.Button();
            this.lblItem = new System.Windows.Forms.Label();
            this.txtFindUPC = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // dtGridUPC
            //
            this.dtGridUPC.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dtGridUPC.Location = new System.Drawing.Point(8, 48);
            this.dtGridUPC.Name = "dtGridUPC";
            this.dtGridUPC.Size = new System.Drawing.Size(304, 176);
            this.dtGridUPC.TabIndex = 6;
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(192, 240);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(56, 24);
            this.btnEdit.TabIndex = 4;
            this.btnEdit.Text = "Edit";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // lblItem
            // 
            this.lblItem.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblItem.Location = new System.Drawing.Point(8, 0);
            this.lblItem.Name = "lblItem";
            this.lblItem.Size = new System.Drawing.Size(40, 32);
            this.lblItem.Text = "Scan Item";
            // 
            // txtFindUPC
            // 
            this.txtFindUPC.Location = new System.Drawing.Point(48, 8);
            this.txtFindUPC.Name = "txtFindUPC";
            this.txtFindUPC.Size = new System.Drawing.Size(200, 23);
            this.txtFindUPC.TabIndex = 2;
            this.txtFindUPC.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFindUPC_KeyDown);
            this.txtFindUPC.LostFocus += new System.EventHandler(this.txtFindUPC_LostFocus);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(256, 240);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 24);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnCancel_KeyDown);
            // 
            // btnFind
            // 
            this.btnFind.Location = new System.Drawing.Point(256, 8);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(56, 24);
            this.btnFind.TabIndex = 3;
            this.btnFind.Text = "Find";
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            this.btnFind.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnFind_KeyDown);
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.DarkRed;
            this.lblTitle.Location = new System.Drawing.Point(8, 32);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(208, 16);
            this.lblTitle.Text = "Items Found";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // frmList
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 275);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblItem);
            this.Controls.Add(this.txtFindUPC);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.dtGridUPC);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmList";
            this.Text = "List";
            this.Load += new System.EventHandler(this.frmList_Load);
            this.Closed += new System.EventHandler(this.frmList_Closed);
            this.ResumeLayout(false);

		}

		/// <summary>
		/// method called when key on textbox pressed
		/// </summary>
		private void txtFindUPC_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				// Enter moves focus to Find and Shift+Enter moves it to Cancel. The key is marked
				// handled so it goes no further.
				if (args.KeyCode == Keys.Enter)
				{
					if (! args.Shift)
					{
						btnFind.Focus();
					}
					else
					{
						btnCancel.Focus();
					}
					args.Handled = true;
				}
			}
			catch(Exception ex)
			{			
				IXTALIA.ExceptionHandler(ex,"frmList.txtFindUPC.KeyPress");
			}
		}

		/// <summary>
		/// method called when key on textbox pressed
		/// </summary>
		private void btnCancel_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{
				
				if (args.KeyCode == Keys.Enter)
				{
					args.Handled = true;
                    // Enter on the focused Cancel button runs the same handler as a click.
                    Invoke((EventHandler)btnCancel_Click);
				}
				else
				{
					args.Handled = false;
				}
			}
			catch(Exception ex)
			{			
				IXTALIA.ExceptionHandler(ex,"frmList.btnCancel.KeyDown");
			}
		}

		/// <summary>
		/// method called when key on textbox pressed
		/// </summary>
		private void btnFind_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{
			try
			{				
				// Only Enter is handled, and it runs the search as a click on Find would.
				args.Handled = args.KeyCode == Keys.Enter;
			if(args.Handled)
			{	
				Invoke((EventHandler)btnFind_Click);
			}
			}
			catch(Exception ex)
			{			
				IXTALIA.ExceptionHandler(ex,"frmList.btnFind.KeyDown");
			}
		}

		/// <summary>
		/// Build the list DSD data 
		/// </summary>
		private void setDSDList()
		{
			try
			{
				DataSet dset = DBInstance.DeliveryWorkTable(tablename, siteNo).GetDeliveryView();
				this.dtGridUPC.DataSource = dset.Tables[0].DefaultView;
				recCnt = dset.Tables[0].Rows.Count;
				if (recCnt > 0)
				{
					// The first row is selected only when the view has rows.
					dtGridUPC.Select(0);
				}
			}
			catch(Exception ex)
			{
				IXTALIA.ExceptionHandler(ex,"frmList.setDSDList");
			}
		}

		/// <summary>
		/// Build the list INV data 
		/// </summary>
		private void setINVList()
		{
			try
			{
				DataSet dset = DBInstance.InventoryWorkTable(tablename, siteNo).GetInventoryView();
				this.dtGridUPC.DataSource = dset.Tables[0].DefaultView;
				recCnt = dset.Tables[0].Rows.Count;
				if (recCnt > 0)
				{
					dtGridUPC.Select(0);
				}
			}
			catch(Exception ex)
			{
				IXTALIA.ExceptionHandler(ex,"frmList.setINVList");
			}
		}

		/// <summary>
		/// method called when cancel button clicked
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Method called when Edit button clicked
		/// Get scan item from grid
		/// </summary>
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			try
			{
				int r;
				bool dataOK = false;
                // Canceled and DialogResult are set before the grid is read, so an Edit on an
                // empty grid still closes as OK, with an empty SelectedUpc and line ID 0.
                Canceled = false;
				DialogResult = DialogResult.OK;
				r = dtGridUPC.CurrentRowIndex; 
				SelectedUpc = "";
                SelectedLineId = 0;
				if (r >= 0)
				{
					// make sure at least one item entered
					if (r > 0) dataOK = true;
					// Row 0 counts only when rows exist, because an empty grid can also report row
					// 0.
					if (r == 0 && recCnt > 0) dataOK = true;
					if (dataOK)
					{
						// Column 1 holds the UPC and column 0 the line ID; the line ID must
						// convert to an integer, or the exception skips Close.
						SelectedUpc = dtGridUPC[r,1].ToString();
						r = dtGridUPC.CurrentCell.RowNumber; 
                        SelectedLineId = Convert.ToInt32(dtGridUPC[r, 0].ToString()); 

					}
					else
					{
						SelectedUpc = "";
                        SelectedLineId = 0;
					}
				}
				Close();
			}
			catch(Exception ex)
			{								
				IXTALIA.ExceptionHandler(ex,"frmList.btnEdit.Click");
			}
		}


		/// <summary>
		/// Method called when UPC text lost focus
		/// </summary>
		private void txtFindUPC_LostFocus(object sender, EventArgs e)
		{
			// Text of two or more characters is copied, but Edit later overwrites SelectedUpc.
			if (this.txtFindUPC.TextLength > 1)
			{
				SelectedUpc = txtFindUPC.Text.ToString();
			}
		}
        /// <summary>
        /// Method called when scanner pressed 
        /// </summary>
        private void IXTALIABeep(uint uType)
        {
            HHSUtils2.DoIXTALIABeep(uType);
        }
        /// <summary>
        /// Method called when scanner pressed 
        /// </summary>
		private void barcodeScanner_BarcodeScan(object sender, BarcodeScannerEventArgs args)
		{
			try
			{
				String scanResult = "";
				scanResult = args.Data;
				// The text box update is marshalled onto the form's thread with Invoke.
				Invoke((EventHandler)delegate { this.txtFindUPC.Text = scanResult; });
                const uint beepExclamation = 0x30;		// MB_ICONEXCLAMATION
                const uint beepAsterisk = 0x40;		// MB_ICONASTERISK
                IXTALIABeep(beepExclamation);
                IXTALIABeep(beepAsterisk);
                // A scan runs the search right away, with no press of Find.
                Invoke((EventHandler)btnFind_Click);
			}
			catch(Exception ex)
			{								
				IXTALIA.ExceptionHandler(ex,"frmList.barcodeScanner.BarcodeScan");
			}
		}
		/// <summary>
		/// Method called when find button clicked
		/// </summary>
		private void btnFind_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
                // These are two independent checks, so other record types run no search.
                if (recordType == HHSConsts.RecordTypes.Delivery) // delivery
				{
					FindDSD();
				}
				if (recordType == HHSConsts.RecordTypes.Inventory) // inventory
				{
					FindINV();
				}
            }
			catch(Exception ex)
			{								
				IXTALIA.ExceptionHandler(ex,"frmList.btnFind.Click");
			}
			// Exceptions are caught above, so the cursor and title are always restored.
			Cursor.Current = Cursors.Default;
            lblTitle.Text = "Items Found";
        }
		/// <summary>
		/// method to find DSD
		/// </summary>
		private void FindDSD()
		{
			try
			{
				string upc = "";
				upc = this.txtFindUPC.Text.ToString();
				// The typed text filters the delivery view. Unlike the initial load, no row is
				// selected after rebinding.
				DataSet dset = DBInstance.DeliveryWorkTable(tablename, siteNo).GetDeliveryView(upc);
				recCnt = dset.Tables[0].Rows.Count;
				this.dtGridUPC.DataSource = dset.Tables[0].DefaultView;
			}
			catch(Exception ex)
			{
				IXTALIA.ExceptionHandler(ex,"frmList.FindDSD");
			}
		}
		/// <summary>
		/// method to find Inventory 
		/// </summary>
		private void FindINV()
		{
			try
			{
				string upc = "";
				upc = this.txtFindUPC.Text.ToString();
				// The typed text filters the inventory view; no row is selected afterwards.
				DataSet dset = DBInstance.InventoryWorkTable(tablename, siteNo).GetInventoryView(upc);
				recCnt = dset.Tables[0].Rows.Count;
				this.dtGridUPC.DataSource = dset.Tables[0].DefaultView;
			}
			catch(Exception ex)
			{
				IXTALIA.ExceptionHandler(ex,"frmList.FindINV");
			}
		}

        /// <summary>
        /// Method called on form closing 
        /// </summary>
        private void frmList_Closed(object sender, EventArgs e)
        {
            CloseScanner();
            ExceptionLoggingService.Instance.EndAction("frmList");
        }
		/// <summary>
		/// method called when form loads
		/// </summary>
		private void frmList_Load(object sender, System.EventArgs e)
		{
            ExceptionLoggingService.Instance.BeginAction("frmList_Load");
			try
			{
				deviceInfo = DeviceInfo.GetInstance();
				// Cancel flag by default
				this.Canceled = true;
				// The work table is read here rather than in the constructor, so it must be
				// non-null by load time.
				siteNo = WorkTable.siteNo.ToString();
				tablename = WorkTable.WorkTableName();
				recordType = WorkTable.RecordType();
				// With no scanner, only typed UPCs can be searched.
				if (barcodeScanner != null)
				{
					this.barcodeScanner.BarcodeScan += new PDAClient.BarcodeScanner.BarcodeScanEventHandler(this.barcodeScanner_BarcodeScan);
				}
                if (recordType==HHSConsts.RecordTypes.Delivery) // delivery
				{
					this.setDSDList();		// fill list view
					lblTitle.Text="Items in DSD";
				}

                if (recordType == HHSConsts.RecordTypes.Inventory) // inventory
				{
					this.setINVList();		// fill list view
					lblTitle.Text="Scan Item to Find";
				}
				// lets cursor go to upc
				this.txtFindUPC.Focus();
			}
			catch(Exception ex)
			{				
				IXTALIA.ExceptionHandler(ex,"frmList.frmList");
			}
            finally
            {
                ExceptionLoggingService.Instance.EndAction("frmList_Load");
            }
		}
	}

    /// <summary>
    /// Has no members beyond an empty parameterless constructor.
    /// </summary>
    public class FoundRecordDetail
    {
        public FoundRecordDetail()
        {
        }
    }
}
