using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PDAClient.ComboHandlers;
using PDAClient.Models;

namespace PDAClient
{
	/// <summary>
	/// Item entry form: the controls InitializeComponent assigns, the form's state and its
	/// constructor. The other parts hold the handlers.
	/// </summary>
	public partial class frmEntry : System.Windows.Forms.Form
	{
		#region controls

		internal System.Windows.Forms.ComboBox comboType;
		internal System.Windows.Forms.TextBox txtUPC;
		private System.Windows.Forms.TextBox txtDesc;
		private System.Windows.Forms.Label lblQty;
		private System.Windows.Forms.TextBox txtQty;
		private System.Windows.Forms.TextBox txtID;
		private System.Windows.Forms.Label lblPkSize;
		private System.Windows.Forms.TextBox txtList;
		private System.Windows.Forms.Label lblCost;
		private System.Windows.Forms.Label lblList;
		private System.Windows.Forms.TextBox txtCost;
		private System.Windows.Forms.Label lblMgn;
		private System.Windows.Forms.TextBox txtSize;
		private System.Windows.Forms.Label lblDept;
		private System.Windows.Forms.Label lblInv;
		private System.Windows.Forms.Label lblInvValue;
		private System.Windows.Forms.Label lblVendor;
		private System.Windows.Forms.Label txtVendor;
		private System.Windows.Forms.Label txtInvTotal;
		private System.Windows.Forms.Label lblTotAmt;
		private System.Windows.Forms.Button btnFind;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label txtCurTot;
		private System.Windows.Forms.Label lblCurTot;
		private System.Windows.Forms.Label txtItemCount;
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.Label lblID;
		private System.Windows.Forms.TextBox txtExtendedCost;
		private System.Windows.Forms.Label lblExtendedCost;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblSubDept;
		private System.Windows.Forms.Label txtQtyFound;
		private System.Windows.Forms.Panel pnlQtyFound;
		private System.Windows.Forms.Label lblQtyFound;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox txtMgn;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtRedemptionAmount;
		private System.Windows.Forms.Label lblRedemption;
		private System.Windows.Forms.TextBox txtDiscount;
		private System.Windows.Forms.Label lblDiscount;
		private System.Windows.Forms.Button btnPrint;
		internal System.Windows.Forms.ComboBox cboDept;
		private System.Windows.Forms.Timer DeptTextTimer;
		internal System.Windows.Forms.ComboBox cboSubDept;
		private System.Windows.Forms.Timer SubDeptTextTimer;
		internal System.Windows.Forms.ComboBox cboRedemptions;
		private System.Windows.Forms.Timer RedemptionTextTimer;
		private System.Windows.Forms.Timer LostFocusTimer;
		private System.Windows.Forms.Timer GotFocusTimer;
		private System.Windows.Forms.Timer DeptSelectionTimer;
		private System.Windows.Forms.Timer SubDeptSelectionTimer;
		private System.Windows.Forms.Timer RedemptionSelectionTimer;

		#endregion

		#region constants and device calls

		private const int DESCRIPTION_MAX_LENGTH = 35;	// description nvarchar(35) in the work tables
		private const int DELETE_KEY = 127;
		private uint beepExclamation = 0x30;		// MB_ICONEXCLAMATION
		private uint beepAsterisk = 0x40;			// MB_ICONASTERISK
		private string upcpluCodeType = "UPC/PLU";
		private string validPackSizeRange = "Please enter a pack size between 1 and 32767.";
		private string defDeptOnly = "0";

		private enum SourceType : uint { None = 0x0, MIP = 0x1 }

		/// <summary>
		/// coredll.dll is the Windows CE system library; the call resolves only on that platform.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern void SipShowIM(UInt32 dwFlag);

		#endregion

		#region state

		private frmCentral parentForm;
		private string SiteNo = "";
		private string MESSAGEBOX_CAPTION = "";
		private HHSConsts.RecordTypes recordType = HHSConsts.RecordTypes.None;
		private DSDHeaderModel.ChangeListTypes changeList = DSDHeaderModel.ChangeListTypes.None;
		private DSDHeaderModel.TrackRedemptionTypes trackRedemptionType = DSDHeaderModel.TrackRedemptionTypes.None;
		private int qtyOne;
		private int showDesc;
		private int showList;
		private DeviceInfo deviceInfo;
		private BarcodeScanner barcodeScanner;
		private BarcodeScannerEventArgs bsea;

		public ScannedItem ScannedItemDTO;
		/// <summary>
		/// Null when ScannedItemDTO is of the other kind; the constructor makes a Delivery for
		/// delivery records and an Inventory for all others.
		/// </summary>
		private Delivery DeliveryDTO { get { return ScannedItemDTO as Delivery; } }
		private Inventory InventoryDTO { get { return ScannedItemDTO as Inventory; } }

		private SQLCEWorkTable CurrentWorkTable;
		private SQLCEDeliveryWorkTable DeliveryWorkTable;
		private SQLCEInventoryWorkTable InventoryWorkTable;

		public List<DepartmentModel> DeptList = new List<DepartmentModel>();
		public List<SubdepartmentModel> SubDeptList;
		public List<RedemptionModel> RedemptionsList = new List<RedemptionModel>();
		private SortedList<int, RedemptionModel> SortedRedemptions;

		private clsEntryDeptComboHandler DeptComboHandler;
		private clsEntrySubDeptComboHandler SubDeptComboHandler;
		private clsEntryRedemptionComboHandler RedemptionComboHandler;

		private clsObservable obsCodeType;
		private clsObservable obsUpcCode;
		private clsObservable obsID;
		private clsObservable obsDescription;
		private clsObservable obsPackSize;
		private clsObservable obsUnitQty;
		private clsObservable obsUnitCost;
		private clsObservable obsExtendedCost;
		private clsObservable obsUnitList;
		private clsObservable obsMargin;
		private clsObservable obsDiscount;
		private clsObservable obsRedemption;
		public clsObservable obsRedemptionID;
		public clsObservable obsDeptOnly;
		public clsObservable obsSubDept;

		private SiteInventory sqUPC;
		private string[] PkSizeArry;
		private int UPCcnt;
		private int oldSize;
		private int currentLineID;
		private bool RecordExists;
		private bool editingRecord;
		private bool saveInv;
		private float FoundRedem;
		private float FoundRedemQty;
		private string FoundRedemID = String.Empty;
		private string curUPC = String.Empty;
		private string curList = "0.00";
		private string curDesc = String.Empty;

		public bool closingWindowNoValidationMsg;
		public bool bClosing;
		private bool bClosed;
		private bool ModalMode;
		private bool ignoreBeep;
		private bool bIgnoreScan;
		private bool bProcessingBarcode;
		private bool bDisplayingLookupResults;
		private bool isPackSizeActive;
		private bool PackSizeKeying;

		private bool SyncingQty;
		private bool SyncingCost;
		private bool SyncingExtendedCost;
		private bool SyncingMargin;
		private bool SyncingList;
		private bool ChangingQty;
		private bool ChangingCost;
		private bool ChangingExtendedCost;

		private LostFocusDelegate LostFocusCallback;
		private LostFocusDelegate SaveAfterLostFocusCallback;
		private TextBox TextGotFocus;
		private UnderlineMode CurrentUnderlineMode;

		/// <summary>
		/// True while a scan is processed or a looked-up record is shown; the fields are then
		/// filled from code and not by the user.
		/// </summary>
		private bool ScanningOrDisplaying
		{
			get { return bProcessingBarcode || bDisplayingLookupResults; }
		}

		#endregion

		public frmEntry(frmCentral parent, string siteNo, string invNbr, string invTotalAmt, string invVendor,
						DSDHeaderModel.ChangeListTypes chgList, DSDHeaderModel.TrackRedemptionTypes tRedeem,
						HHSConsts.RecordTypes recType, int qtyOne, int showDesc, int showList)
		{
			ExceptionLoggingService.Instance.BeginAction("frmEntry");
			// Only the "frmEntry constructor" action is ended in finally below; the "frmEntry"
			// action stays open after the constructor returns.
			ExceptionLoggingService.Instance.BeginAction("frmEntry constructor");
			try
			{
				parentForm = parent;
				SiteNo = siteNo;
				recordType = recType;
				changeList = chgList;
				this.qtyOne = qtyOne;
				this.showDesc = showDesc;
				this.showList = showList;
				MESSAGEBOX_CAPTION = IXTALIA.GetFormTitle("", "", SiteNo);
				deviceInfo = DeviceInfo.GetInstance();

				// InitializeComponent runs before the record-type block, which writes into lblInv,
				// lblVendor and txtVendor.
				InitializeComponent();

				// The work table is the one frmInv/frmInventory created or the main form's Edit
				// opened just before; otherwise it is looked up by its name.
				if (recordType == HHSConsts.RecordTypes.Delivery)
				{
					DeliveryWorkTable = DBInstance.CurrentDeliveryWorkTable as SQLCEDeliveryWorkTable;
					// The current table is reused only when both its filtered name and its site
					// match; either mismatch opens the table by the name FindWorkTableName gives.
					if (DeliveryWorkTable == null || DeliveryWorkTable.FilteredName() != invNbr || DeliveryWorkTable.siteNo.ToString() != SiteNo)
						DeliveryWorkTable = DBInstance.DeliveryWorkTable(FindWorkTableName(invNbr), SiteNo);
					CurrentWorkTable = DeliveryWorkTable;
					Delivery delivery = new Delivery();
					delivery.invoice_no = invNbr;
					ScannedItemDTO = delivery;
					Text = IXTALIA.GetFormTitle("Delivery", "", SiteNo);
					lblInv.Text = "Inv #";
					lblVendor.Text = "Vendor";
					txtVendor.Text = invVendor;
				}
				else
				{
					InventoryWorkTable = DBInstance.CurrentInventoryWorkTable as SQLCEInventoryWorkTable;
					if (InventoryWorkTable == null || InventoryWorkTable.FilteredName() != invNbr || InventoryWorkTable.siteNo.ToString() != SiteNo)
						InventoryWorkTable = DBInstance.InventoryWorkTable(FindWorkTableName(invNbr), SiteNo);
					CurrentWorkTable = InventoryWorkTable;
					Inventory inventory = new Inventory();
					inventory.ref_no = invNbr;
					ScannedItemDTO = inventory;
					Text = IXTALIA.GetFormTitle("Inventory", "", SiteNo);
					lblInv.Text = "Ref #";
					lblVendor.Visible = false;
					txtVendor.Visible = false;
				}
				lblInvValue.Text = invNbr;
				ScannedItemDTO.vendor_id = invVendor;
				// An empty or null total is stored as "0", so formattedInvTotal always has a
				// number to show.
				ScannedItemDTO.inv_total_str = string.IsNullOrEmpty(invTotalAmt) ? "0" : invTotalAmt;
				txtInvTotal.Text = ScannedItemDTO.formattedInvTotal;
				ScannedItemDTO.code_type = upcpluCodeType;

				// The handlers exist before the lists are bound, since binding raises TextChanged.
				DeptComboHandler = new clsEntryDeptComboHandler(cboDept, DeptTextTimer, this);
				SubDeptComboHandler = new clsEntrySubDeptComboHandler(cboSubDept, SubDeptTextTimer, this);
				RedemptionComboHandler = new clsEntryRedemptionComboHandler(cboRedemptions, RedemptionTextTimer, this);

				// The lists are bound before the observables exist, so a set on obsDeptOnly or
				// obsRedemptionID already finds the combo items it indexes.
				LoadLists();

				CreateObservables();

				TrackRedemptions = tRedeem;

				comboType.SelectedIndex = 0;
				ReinitForm(true, false);
				SetTotalControlsProperties();

				// The scanner is only there on a scanner device; elsewhere UPCs are typed.
				if (deviceInfo.isSymbol() || deviceInfo.isPSC())
				{
					barcodeScanner = BarcodeScannerFacade.GetBarcodeScanner();
					// A null scanner leaves the form without a scan handler; UPCs are then only
					// typed.
					if (barcodeScanner != null)
					{
						barcodeScanner.BarcodeScan += new BarcodeScanner.BarcodeScanEventHandler(barcodeScanner_BarcodeScan);
					}
				}
			}
			catch (Exception ex)
			{
				// The exception ends here and the form is still built; steps after the failing one
				// do not run, so ScannedItemDTO stays null when the work-table lookup throws.
				IXTALIA.ExceptionHandler(ex, "frmEntry.frmEntry");
			}
			finally
			{
				ExceptionLoggingService.Instance.EndAction("frmEntry constructor");
			}
		}

		/// <summary>
		/// The work table's name in the site database, found from its entry in the main database;
		/// the given name when there is no entry.
		/// </summary>
		private string FindWorkTableName(string name)
		{
			// The first entry matching name, site and file type wins; later duplicates are never
			// reached.
			foreach (WorkTableEntry entry in DBInstance.MainDB.GetWorkTableEntries())
			{
				if (entry.Name == name && entry.siteNoString == SiteNo && entry.fileType == recordType)
					return entry.TableName;
			}
			// With no entry the given name is used as the table name itself.
			return name;
		}

		/// <summary>
		/// Departments (with the expenses usable on items) and redemptions of the site feed the
		/// combos.
		/// </summary>
		private void LoadLists()
		{
			SQLCEHHSDBUtils siteDB = DBInstance.SiteDB(SiteNo);
			// Departments come first in their sorted order, then the expenses; obsDeptOnly holds
			// an index into this combined order.
			DeptList = siteDB.GetSortedDepartments().Values.ToList();
			foreach (ExpenseModel expense in siteDB.GetSortedExpenses().Values)
			{
				// ExpenseModel is a DepartmentModel, so expenses bind by the same display_dept and
				// account_id members.
				DeptList.Add(expense);
			}
			cboDept.DisplayMember = "display_dept";
			cboDept.ValueMember = "account_id";
			// DataSource is set last so the first binding already uses the display and value
			// members.
			cboDept.DataSource = DeptList;

			SortedRedemptions = siteDB.GetSortedRedemptions();
			RedemptionsList = SortedRedemptions.Values.ToList();
			cboRedemptions.DisplayMember = "display_id_name";
			cboRedemptions.ValueMember = "RedemptionID";
			cboRedemptions.DataSource = RedemptionsList;
		}

		/// <summary>
		/// Each box has an observable; "set" writes the value into the box and the DTO, the other
		/// subscriptions bring the dependent boxes up to date.
		/// </summary>
		private void CreateObservables()
		{
			// The code type observable holds the combo index; "0" is the first entry.
			obsCodeType = new clsObservable("0");
			obsCodeType.subscribe("set", SetCodeType, true);

			obsUpcCode = new clsObservable("");
			obsUpcCode.subscribe("set", SetUPC, true);

			obsID = new clsObservable("");
			obsID.subscribe("set", SetID, true);

			obsDescription = new clsObservable("");
			obsDescription.subscribe("set", SetDescription, true);

			obsPackSize = new clsObservable("1");
			obsPackSize.subscribe("set", SetPackSize, true);

			obsUnitQty = new clsObservable("0.00");
			obsUnitQty.subscribe("set", SetUnitQty, true);
			// Quantity, unit cost and extended cost subscribe to each other in a cycle, so a
			// change to one reaches the other two and can come back to itself.
			obsUnitQty.subscribe("extcost", SyncExtendedCost, false);
			obsUnitQty.subscribe("cost", SyncCost, false);

			obsUnitCost = new clsObservable("0.00");
			obsUnitCost.subscribe("set", SetUnitCost, true);
			obsUnitCost.subscribe("extcost", SyncExtendedCost, false);
			obsUnitCost.subscribe("qty", SyncQty, false);
			obsUnitCost.subscribe("margin", SyncMargin, false);

			obsExtendedCost = new clsObservable("");
			obsExtendedCost.subscribe("set", SetExtendedCost, true);
			obsExtendedCost.subscribe("cost", SyncCost, false);
			obsExtendedCost.subscribe("qty", SyncExtractedQty, false);
			obsExtendedCost.subscribe("margin", SyncMargin, false);

			obsUnitList = new clsObservable("0.00");
			obsUnitList.subscribe("set", SetUnitList, true);
			obsUnitList.subscribe("margin", SyncMargin, false);

			obsMargin = new clsObservable("");
			// Margin and list depend on each other both ways: a list change recomputes margin, a
			// margin change recomputes list.
			obsMargin.subscribe("set", SetMargin, true);
			obsMargin.subscribe("list", SyncList, false);

			obsDiscount = new clsObservable("0.00");
			obsDiscount.subscribe("set", SetDiscount, true);
			obsDiscount.subscribe("extcost", SyncExtendedCost, false);

			obsRedemption = new clsObservable("");
			obsRedemption.subscribe("set", SetRedemption, true);
			obsRedemption.subscribe("extcost", SyncExtendedCost, false);

			// -1 starts the redemption combo, like the subdepartment one below, with no selection.
			obsRedemptionID = new clsObservable("-1");
			obsRedemptionID.subscribe("set", SetRedemptionSelectedIndex, true);
			obsRedemptionID.subscribe("amount", SyncRedemptionAmount, false);

			obsSubDept = new clsObservable("-1");
			obsSubDept.subscribe("set", SetSubDeptSelectedIndex, false);

			obsDeptOnly = new clsObservable(defDeptOnly);
			obsDeptOnly.subscribe("set", SetDeptSelectedIndex, true);
			// A department change brings the subdepartment into line through SyncSubDeptWithDept.
			obsDeptOnly.subscribe("sync", SyncSubDeptWithDept, false);
		}

		private void SetCodeType(string name)
		{
			// Values at or past the item count leave the selection as it is; -1 clears it.
			if (comboType.SelectedIndex != obsCodeType.CurrentValue_int && obsCodeType.CurrentValue_int < comboType.Items.Count)
				comboType.SelectedIndex = obsCodeType.CurrentValue_int;
			// With nothing selected the DTO falls back to "UPC/PLU".
			ScannedItemDTO.code_type = comboType.SelectedIndex < 0 ? upcpluCodeType : comboType.Items[comboType.SelectedIndex].ToString();
		}

		/// <summary>
		/// Text not in the list is kept as typed, as for the subdepartment.
		/// </summary>
		private void SetDeptSelectedIndex(string name)
		{
			// bSettingText is raised for the changes below and put back to its old value at the
			// end, so a call nested in another setting pass leaves the flag as it found it.
			bool bPreviousState = DeptComboHandler.bSettingText;
			string oldText = cboDept.Text.Trim();
			DeptComboHandler.bSettingText = true;
			// When a text timer is still pending under an earlier setting pass, it is stopped and
			// the flag is put back as false instead.
			if (bPreviousState && DeptTextTimer.Enabled)
			{
				DeptTextTimer.Enabled = false;
				bPreviousState = false;
			}
			if (obsDeptOnly.CurrentValue_int < cboDept.Items.Count)
				cboDept.SelectedIndex = obsDeptOnly.CurrentValue_int;
			// With no selection the typed text becomes the department and is written back into the
			// box, since changing the index can clear it.
			ScannedItemDTO.deptonly = cboDept.SelectedIndex < 0 ? oldText : (string)cboDept.SelectedValue;
			if (cboDept.SelectedIndex < 0)
				cboDept.Text = oldText;
			DeptComboHandler.bSettingText = bPreviousState;
		}

		/// <summary>
		/// Field enabling that ReinitForm and DoLookup skip while a scan or display is under way
		/// runs here once it has ended.
		/// </summary>
		private void EnableContinuation(string caller)
		{
			ExceptionLoggingService.Instance.WriteLog(5, "EnableContinuation>" + caller);
			EnableRedemptions();
			EnableListAndMargin();
			EnableCostAndDiscount();
			EnableExtendedCost();
		}

		private void IXTALIABeep(uint uType)
		{
			HHSUtils2.DoIXTALIABeep(uType);
		}
	}
}
