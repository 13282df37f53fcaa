namespace PDAClient {
  using System;
  using Symbol.Barcode;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  public partial class frmEntry {
    private void InitializeComponent() {
    		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEntry));
    		this.comboType = new System.Windows.Forms.ComboBox();
    		this.txtUPC = new System.Windows.Forms.TextBox();
    		this.txtDesc = new System.Windows.Forms.TextBox();
    		this.lblQty = new System.Windows.Forms.Label();
    		this.txtQty = new System.Windows.Forms.TextBox();
    		this.txtID = new System.Windows.Forms.TextBox();
    		this.lblPkSize = new System.Windows.Forms.Label();
    		this.txtList = new System.Windows.Forms.TextBox();
    		this.lblCost = new System.Windows.Forms.Label();
    		this.lblList = new System.Windows.Forms.Label();
    		this.txtCost = new System.Windows.Forms.TextBox();
    		this.lblMgn = new System.Windows.Forms.Label();
    		this.txtSize = new System.Windows.Forms.TextBox();
    		this.lblDept = new System.Windows.Forms.Label();
    		this.lblInv = new System.Windows.Forms.Label();
    		this.lblInvValue = new System.Windows.Forms.Label();
    		this.lblVendor = new System.Windows.Forms.Label();
    		this.txtVendor = new System.Windows.Forms.Label();
    		this.txtInvTotal = new System.Windows.Forms.Label();
    		this.lblTotAmt = new System.Windows.Forms.Label();
    		this.btnFind = new System.Windows.Forms.Button();
    		this.btnSave = new System.Windows.Forms.Button();
    		this.panel1 = new System.Windows.Forms.Panel();
    		this.txtCurTot = new System.Windows.Forms.Label();
    		this.lblCurTot = new System.Windows.Forms.Label();
    		this.txtItemCount = new System.Windows.Forms.Label();
    		this.btnClear = new System.Windows.Forms.Button();
    		this.lblID = new System.Windows.Forms.Label();
    		this.txtExtendedCost = new System.Windows.Forms.TextBox();
    		this.lblExtendedCost = new System.Windows.Forms.Label();
    		this.lblDescription = new System.Windows.Forms.Label();
    		this.panel2 = new System.Windows.Forms.Panel();
    		this.panel3 = new System.Windows.Forms.Panel();
    		this.label1 = new System.Windows.Forms.Label();
    		this.lblSubDept = new System.Windows.Forms.Label();
    		this.txtQtyFound = new System.Windows.Forms.Label();
    		this.pnlQtyFound = new System.Windows.Forms.Panel();
    		this.lblQtyFound = new System.Windows.Forms.Label();
    		this.btnClose = new System.Windows.Forms.Button();
    		this.txtMgn = new System.Windows.Forms.TextBox();
    		this.label2 = new System.Windows.Forms.Label();
    		this.txtRedemptionAmount = new System.Windows.Forms.TextBox();
    		this.lblRedemption = new System.Windows.Forms.Label();
    		this.txtDiscount = new System.Windows.Forms.TextBox();
    		this.lblDiscount = new System.Windows.Forms.Label();
    		this.btnPrint = new System.Windows.Forms.Button();
    		this.cboDept = new System.Windows.Forms.ComboBox();
    		this.DeptTextTimer = new System.Windows.Forms.Timer();
    		this.cboSubDept = new System.Windows.Forms.ComboBox();
    		this.SubDeptTextTimer = new System.Windows.Forms.Timer();
    		this.cboRedemptions = new System.Windows.Forms.ComboBox();
    		this.RedemptionTextTimer = new System.Windows.Forms.Timer();
    		this.LostFocusTimer = new System.Windows.Forms.Timer();
    		this.GotFocusTimer = new System.Windows.Forms.Timer();
    		this.DeptSelectionTimer = new System.Windows.Forms.Timer();
    		this.SubDeptSelectionTimer = new System.Windows.Forms.Timer();
    		this.RedemptionSelectionTimer = new System.Windows.Forms.Timer();
    		this.panel3.SuspendLayout();
    		this.SuspendLayout();
    		// 
    		// comboType
    		// 
    		this.comboType.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.comboType.Items.Add(this.upcpluCodeType);
    		this.comboType.Items.Add("Vendor");
    		this.comboType.Location = new System.Drawing.Point(32, 8);
    		this.comboType.Name = "comboType";
    		this.comboType.Size = new System.Drawing.Size(88, 21);
    		this.comboType.TabIndex = 1;
    		this.comboType.DataSourceChanged += new System.EventHandler(this.comboType_SelectedIndexChanged);
    		this.comboType.LostFocus += new System.EventHandler(this.comboType_LostFocus);
    		this.comboType.SelectedIndexChanged += new System.EventHandler(this.comboType_SelectedIndexChanged);
    		this.comboType.GotFocus += new System.EventHandler(this.comboType_GotFocus);
    		this.comboType.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboType_KeyDown);
    		// 
    		// txtUPC
    		// 
    		this.txtUPC.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtUPC.Location = new System.Drawing.Point(120, 8);
    		this.txtUPC.MaxLength = 19;
    		this.txtUPC.Name = "txtUPC";
    		this.txtUPC.Size = new System.Drawing.Size(200, 21);
    		this.txtUPC.TabIndex = 2;
    		this.txtUPC.WordWrap = false;
    		this.txtUPC.TextChanged += new System.EventHandler(this.txtUPC_TextChanged);
    		this.txtUPC.GotFocus += new System.EventHandler(this.txtUPC_GotFocus);
    		this.txtUPC.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUPC_KeyDown);
    		this.txtUPC.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtUPC_KeyPress);
    		this.txtUPC.LostFocus += new System.EventHandler(this.txtUPC_LostFocus);
    		// 
    		// txtDesc
    		// 
    		this.txtDesc.BackColor = System.Drawing.SystemColors.Control;
    		this.txtDesc.Enabled = false;
    		this.txtDesc.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtDesc.Location = new System.Drawing.Point(32, 56);
    		this.txtDesc.MaxLength = DESCRIPTION_MAX_LENGTH;
    		this.txtDesc.Name = "txtDesc";
    		this.txtDesc.Size = new System.Drawing.Size(288, 21);
    		this.txtDesc.TabIndex = 5;
    		this.txtDesc.WordWrap = false;
    		this.txtDesc.TextChanged += new System.EventHandler(this.txtDesc_TextChanged);
    		this.txtDesc.GotFocus += new System.EventHandler(this.txtDesc_GotFocus);
    		this.txtDesc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDesc_KeyDown);
    		this.txtDesc.LostFocus += new System.EventHandler(this.txtDesc_LostFocus);
    		this.txtDesc.EnabledChanged += new System.EventHandler(this.txtDesc_EnabledChanged);
    		// 
    		// lblQty
    		// 
    		this.lblQty.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblQty.Location = new System.Drawing.Point(0, 83);
    		this.lblQty.Name = "lblQty";
    		this.lblQty.Size = new System.Drawing.Size(32, 16);
    		this.lblQty.Text = "Qty";
    		// 
    		// txtQty
    		// 
    		this.txtQty.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtQty.Location = new System.Drawing.Point(32, 80);
    		this.txtQty.Name = "txtQty";
    		this.txtQty.Size = new System.Drawing.Size(70, 21);
    		this.txtQty.TabIndex = 6;
    		this.txtQty.Text = "0";
    		this.txtQty.TextChanged += new System.EventHandler(this.txtQty_TextChanged);
    		this.txtQty.GotFocus += new System.EventHandler(this.txtQty_GotFocus);
    		this.txtQty.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtQty_KeyDown);
    		this.txtQty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtQty_KeyPress);
    		this.txtQty.LostFocus += new System.EventHandler(this.txtQty_LostFocus);
    		// 
    		// txtID
    		// 
    		this.txtID.BackColor = System.Drawing.SystemColors.Control;
    		this.txtID.Enabled = false;
    		this.txtID.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtID.Location = new System.Drawing.Point(32, 32);
    		this.txtID.MaxLength = 19;
    		this.txtID.Name = "txtID";
    		this.txtID.Size = new System.Drawing.Size(152, 21);
    		this.txtID.TabIndex = 3;
    		this.txtID.Text = "test";
    		this.txtID.TextChanged += new System.EventHandler(this.txtID_TextChanged);
    		this.txtID.GotFocus += new System.EventHandler(this.txtID_GotFocus);
    		this.txtID.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtID_KeyDown);
    		this.txtID.LostFocus += new System.EventHandler(this.txtID_LostFocus);
    		this.txtID.EnabledChanged += new System.EventHandler(this.txtID_EnabledChanged);
    		// 
    		// lblPkSize
    		// 
    		this.lblPkSize.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblPkSize.Location = new System.Drawing.Point(192, 35);
    		this.lblPkSize.Name = "lblPkSize";
    		this.lblPkSize.Size = new System.Drawing.Size(34, 16);
    		this.lblPkSize.Text = "PkSz";
    		// 
    		// txtList
    		// 
    		this.txtList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtList.Location = new System.Drawing.Point(128, 128);
    		this.txtList.Name = "txtList";
    		this.txtList.Size = new System.Drawing.Size(70, 21);
    		this.txtList.TabIndex = 12;
    		this.txtList.Text = "0.00";
    		this.txtList.TextChanged += new System.EventHandler(this.txtList_TextChanged);
    		this.txtList.GotFocus += new System.EventHandler(this.txtList_GotFocus);
    		this.txtList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtList_KeyDown);
    		this.txtList.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtList_KeyPress);
    		this.txtList.LostFocus += new System.EventHandler(this.txtList_LostFocus);
    		this.txtList.EnabledChanged += new System.EventHandler(this.txtList_EnabledChanged);
    		// 
    		// lblCost
    		// 
    		this.lblCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblCost.Location = new System.Drawing.Point(216, 83);
    		this.lblCost.Name = "lblCost";
    		this.lblCost.Size = new System.Drawing.Size(32, 16);
    		this.lblCost.Text = "Cost";
    		this.lblCost.TextAlign = System.Drawing.ContentAlignment.TopRight;
    		// 
    		// lblList
    		// 
    		this.lblList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblList.Location = new System.Drawing.Point(96, 131);
    		this.lblList.Name = "lblList";
    		this.lblList.Size = new System.Drawing.Size(32, 16);
    		this.lblList.Text = "List";
    		this.lblList.TextAlign = System.Drawing.ContentAlignment.TopRight;
    		// 
    		// txtCost
    		// 
    		this.txtCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtCost.Location = new System.Drawing.Point(248, 80);
    		this.txtCost.Name = "txtCost";
    		this.txtCost.Size = new System.Drawing.Size(72, 21);
    		this.txtCost.TabIndex = 7;
    		this.txtCost.Text = "0.00";
    		this.txtCost.TextChanged += new System.EventHandler(this.txtCost_TextChanged);
    		this.txtCost.GotFocus += new System.EventHandler(this.txtCost_GotFocus);
    		this.txtCost.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtCost_KeyDown);
    		this.txtCost.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtCost_KeyPress);
    		this.txtCost.LostFocus += new System.EventHandler(this.txtCost_LostFocus);
    		this.txtCost.EnabledChanged += new System.EventHandler(this.txtCost_EnabledChanged);
    		// 
    		// lblMgn
    		// 
    		this.lblMgn.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblMgn.Location = new System.Drawing.Point(0, 131);
    		this.lblMgn.Name = "lblMgn";
    		this.lblMgn.Size = new System.Drawing.Size(32, 16);
    		this.lblMgn.Text = "Mgn";
    		// 
    		// txtSize
    		// 
    		this.txtSize.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtSize.Location = new System.Drawing.Point(228, 32);
    		this.txtSize.MaxLength = 5;
    		this.txtSize.Name = "txtSize";
    		this.txtSize.Size = new System.Drawing.Size(92, 21);
    		this.txtSize.TabIndex = 4;
    		this.txtSize.Text = "1";
    		this.txtSize.TextChanged += new System.EventHandler(this.txtSize_TextChanged);
    		this.txtSize.GotFocus += new System.EventHandler(this.txtSize_GotFocus);
    		this.txtSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSize_KeyDown);
    		this.txtSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSize_KeyPress);
    		this.txtSize.LostFocus += new System.EventHandler(this.txtSize_LostFocus);
    		// 
    		// lblDept
    		// 
    		this.lblDept.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblDept.Location = new System.Drawing.Point(0, 155);
    		this.lblDept.Name = "lblDept";
    		this.lblDept.Size = new System.Drawing.Size(48, 20);
    		this.lblDept.Text = "Dept";
    		// 
    		// lblInv
    		// 
    		this.lblInv.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
    		this.lblInv.Location = new System.Drawing.Point(2, 184);
    		this.lblInv.Name = "lblInv";
    		this.lblInv.Size = new System.Drawing.Size(38, 16);
    		this.lblInv.Text = "Inv #";
    		// 
    		// lblInvValue
    		// 
    		this.lblInvValue.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblInvValue.Location = new System.Drawing.Point(52, 184);
    		this.lblInvValue.Name = "lblInvValue";
    		this.lblInvValue.Size = new System.Drawing.Size(80, 16);
    		this.lblInvValue.Text = "1";
    		this.lblInvValue.TextChanged += new System.EventHandler(this.txtInv_TextChanged);
    		// 
    		// lblVendor
    		// 
    		this.lblVendor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
    		this.lblVendor.Location = new System.Drawing.Point(140, 184);
    		this.lblVendor.Name = "lblVendor";
    		this.lblVendor.Size = new System.Drawing.Size(52, 16);
    		this.lblVendor.Text = "Vendor";
    		// 
    		// txtVendor
    		// 
    		this.txtVendor.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtVendor.Location = new System.Drawing.Point(194, 184);
    		this.txtVendor.Name = "txtVendor";
    		this.txtVendor.Size = new System.Drawing.Size(116, 16);
    		this.txtVendor.Text = "1";
    		// 
    		// txtInvTotal
    		// 
    		this.txtInvTotal.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtInvTotal.Location = new System.Drawing.Point(52, 202);
    		this.txtInvTotal.Name = "txtInvTotal";
    		this.txtInvTotal.Size = new System.Drawing.Size(80, 16);
    		this.txtInvTotal.Text = "0000.00";
    		// 
    		// lblTotAmt
    		// 
    		this.lblTotAmt.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
    		this.lblTotAmt.Location = new System.Drawing.Point(2, 202);
    		this.lblTotAmt.Name = "lblTotAmt";
    		this.lblTotAmt.Size = new System.Drawing.Size(40, 16);
    		this.lblTotAmt.Text = "Total$";
    		// 
    		// btnFind
    		// 
    		this.btnFind.Location = new System.Drawing.Point(135, 232);
    		this.btnFind.Name = "btnFind";
    		this.btnFind.Size = new System.Drawing.Size(48, 28);
    		this.btnFind.TabIndex = 18;
    		this.btnFind.Text = "Find";
    		this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
    		// 
    		// btnSave
    		// 
    		this.btnSave.Location = new System.Drawing.Point(71, 232);
    		this.btnSave.Name = "btnSave";
    		this.btnSave.Size = new System.Drawing.Size(48, 28);
    		this.btnSave.TabIndex = 17;
    		this.btnSave.Text = "Save";
    		this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
    		this.btnSave.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnSave_KeyDown);
    		// 
    		// panel1
    		// 
    		this.panel1.BackColor = System.Drawing.Color.Blue;
    		this.panel1.Location = new System.Drawing.Point(8, 176);
    		this.panel1.Name = "panel1";
    		this.panel1.Size = new System.Drawing.Size(304, 2);
    		// 
    		// txtCurTot
    		// 
    		this.txtCurTot.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtCurTot.ForeColor = System.Drawing.Color.Maroon;
    		this.txtCurTot.Location = new System.Drawing.Point(194, 202);
    		this.txtCurTot.Name = "txtCurTot";
    		this.txtCurTot.Size = new System.Drawing.Size(60, 16);
    		this.txtCurTot.Text = "0000.00";
    		// 
    		// lblCurTot
    		// 
    		this.lblCurTot.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
    		this.lblCurTot.Location = new System.Drawing.Point(140, 202);
    		this.lblCurTot.Name = "lblCurTot";
    		this.lblCurTot.Size = new System.Drawing.Size(52, 24);
    		this.lblCurTot.Text = "Cur Tot";
    		// 
    		// txtItemCount
    		// 
    		this.txtItemCount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtItemCount.ForeColor = System.Drawing.Color.MediumBlue;
    		this.txtItemCount.Location = new System.Drawing.Point(278, 202);
    		this.txtItemCount.Name = "txtItemCount";
    		this.txtItemCount.Size = new System.Drawing.Size(31, 16);
    		this.txtItemCount.Text = "0";
    		// 
    		// btnClear
    		// 
    		this.btnClear.Location = new System.Drawing.Point(202, 232);
    		this.btnClear.Name = "btnClear";
    		this.btnClear.Size = new System.Drawing.Size(48, 28);
    		this.btnClear.TabIndex = 19;
    		this.btnClear.Text = "Clear";
    		this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
    		// 
    		// lblID
    		// 
    		this.lblID.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblID.Location = new System.Drawing.Point(0, 35);
    		this.lblID.Name = "lblID";
    		this.lblID.Size = new System.Drawing.Size(32, 16);
    		this.lblID.Text = "ID";
    		// 
    		// txtExtendedCost
    		// 
    		this.txtExtendedCost.BackColor = System.Drawing.SystemColors.Control;
    		this.txtExtendedCost.Enabled = false;
    		this.txtExtendedCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtExtendedCost.ForeColor = System.Drawing.Color.Black;
    		this.txtExtendedCost.Location = new System.Drawing.Point(248, 128);
    		this.txtExtendedCost.Name = "txtExtendedCost";
    		this.txtExtendedCost.Size = new System.Drawing.Size(72, 21);
    		this.txtExtendedCost.TabIndex = 13;
    		this.txtExtendedCost.Text = "0.00";
    		this.txtExtendedCost.TextChanged += new System.EventHandler(this.txtExtendedCost_TextChanged);
    		this.txtExtendedCost.GotFocus += new System.EventHandler(this.txtExtendedCost_GotFocus);
    		this.txtExtendedCost.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtExtendedCost_KeyDown);
    		this.txtExtendedCost.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtExtendedCost_KeyPress);
    		this.txtExtendedCost.LostFocus += new System.EventHandler(this.txtExtendedCost_LostFocus);
    		this.txtExtendedCost.EnabledChanged += new System.EventHandler(this.txtExtendedCost_EnabledChanged);
    		// 
    		// lblExtendedCost
    		// 
    		this.lblExtendedCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblExtendedCost.ForeColor = System.Drawing.Color.Black;
    		this.lblExtendedCost.Location = new System.Drawing.Point(192, 131);
    		this.lblExtendedCost.Name = "lblExtendedCost";
    		this.lblExtendedCost.Size = new System.Drawing.Size(56, 24);
    		this.lblExtendedCost.Text = "Ex Cost";
    		this.lblExtendedCost.TextAlign = System.Drawing.ContentAlignment.TopRight;
    		// 
    		// lblDescription
    		// 
    		this.lblDescription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblDescription.Location = new System.Drawing.Point(0, 59);
    		this.lblDescription.Name = "lblDescription";
    		this.lblDescription.Size = new System.Drawing.Size(40, 16);
    		this.lblDescription.Text = "Desc";
    		// 
    		// panel2
    		// 
    		this.panel2.BackColor = System.Drawing.Color.Gray;
    		this.panel2.Location = new System.Drawing.Point(48, 182);
    		this.panel2.Name = "panel2";
    		this.panel2.Size = new System.Drawing.Size(88, 38);
    		// 
    		// panel3
    		// 
    		this.panel3.BackColor = System.Drawing.Color.Gray;
    		this.panel3.Controls.Add(this.label1);
    		this.panel3.Location = new System.Drawing.Point(192, 182);
    		this.panel3.Name = "panel3";
    		this.panel3.Size = new System.Drawing.Size(120, 38);
    		// 
    		// label1
    		// 
    		this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
    		this.label1.Location = new System.Drawing.Point(62, 20);
    		this.label1.Name = "label1";
    		this.label1.Size = new System.Drawing.Size(27, 16);
    		this.label1.Text = "Qty";
    		// 
    		// lblSubDept
    		// 
    		this.lblSubDept.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblSubDept.Location = new System.Drawing.Point(160, 155);
    		this.lblSubDept.Name = "lblSubDept";
    		this.lblSubDept.Size = new System.Drawing.Size(32, 20);
    		this.lblSubDept.Text = "Sub";
    		this.lblSubDept.TextAlign = System.Drawing.ContentAlignment.TopRight;
    		// 
    		// txtQtyFound
    		// 
    		this.txtQtyFound.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtQtyFound.ForeColor = System.Drawing.Color.Black;
    		this.txtQtyFound.Location = new System.Drawing.Point(146, 82);
    		this.txtQtyFound.Name = "txtQtyFound";
    		this.txtQtyFound.Size = new System.Drawing.Size(68, 18);
    		this.txtQtyFound.Text = "0";
    		// 
    		// pnlQtyFound
    		// 
    		this.pnlQtyFound.BackColor = System.Drawing.Color.Gray;
    		this.pnlQtyFound.Location = new System.Drawing.Point(144, 80);
    		this.pnlQtyFound.Name = "pnlQtyFound";
    		this.pnlQtyFound.Size = new System.Drawing.Size(72, 22);
    		// 
    		// lblQtyFound
    		// 
    		this.lblQtyFound.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblQtyFound.ForeColor = System.Drawing.Color.Black;
    		this.lblQtyFound.Location = new System.Drawing.Point(104, 83);
    		this.lblQtyFound.Name = "lblQtyFound";
    		this.lblQtyFound.Size = new System.Drawing.Size(48, 24);
    		this.lblQtyFound.Text = "Count";
    		// 
    		// btnClose
    		// 
    		this.btnClose.Location = new System.Drawing.Point(265, 232);
    		this.btnClose.Name = "btnClose";
    		this.btnClose.Size = new System.Drawing.Size(48, 28);
    		this.btnClose.TabIndex = 20;
    		this.btnClose.Text = "Close";
    		this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
    		this.btnClose.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnClose_KeyDown);
    		// 
    		// txtMgn
    		// 
    		this.txtMgn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
    		this.txtMgn.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtMgn.Location = new System.Drawing.Point(32, 128);
    		this.txtMgn.Name = "txtMgn";
    		this.txtMgn.Size = new System.Drawing.Size(70, 21);
    		this.txtMgn.TabIndex = 11;
    		this.txtMgn.Text = "0.0000";
    		this.txtMgn.TextChanged += new System.EventHandler(this.txtMgn_TextChanged);
    		this.txtMgn.GotFocus += new System.EventHandler(this.txtMgn_GotFocus);
    		this.txtMgn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtMgn_KeyDown);
    		this.txtMgn.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtMgn_KeyPress);
    		this.txtMgn.LostFocus += new System.EventHandler(this.txtMgn_LostFocus);
    		this.txtMgn.EnabledChanged += new System.EventHandler(this.txtMgn_EnabledChanged);
    		// 
    		// label2
    		// 
    		this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
    		this.label2.Location = new System.Drawing.Point(216, 202);
    		this.label2.Name = "label2";
    		this.label2.Size = new System.Drawing.Size(56, 24);
    		this.label2.Text = "Quantity";
    		// 
    		// txtRedemptionAmount
    		// 
    		this.txtRedemptionAmount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtRedemptionAmount.Location = new System.Drawing.Point(248, 104);
    		this.txtRedemptionAmount.Name = "txtRedemptionAmount";
    		this.txtRedemptionAmount.Size = new System.Drawing.Size(72, 21);
    		this.txtRedemptionAmount.TabIndex = 10;
    		this.txtRedemptionAmount.Text = "0.00";
    		this.txtRedemptionAmount.TextChanged += new System.EventHandler(this.txtRedemptionAmount_TextChanged);
    		this.txtRedemptionAmount.GotFocus += new System.EventHandler(this.txtRedemptionAmount_GotFocus);
    		this.txtRedemptionAmount.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtRedemptionAmount_KeyDown);
    		this.txtRedemptionAmount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRedemptionAmount_KeyPress);
    		this.txtRedemptionAmount.LostFocus += new System.EventHandler(this.txtRedemptionAmount_LostFocus);
    		this.txtRedemptionAmount.EnabledChanged += new System.EventHandler(this.txtRedemptionAmount_EnabledChanged);
    		// 
    		// lblRedemption
    		// 
    		this.lblRedemption.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblRedemption.Location = new System.Drawing.Point(104, 107);
    		this.lblRedemption.Name = "lblRedemption";
    		this.lblRedemption.Size = new System.Drawing.Size(56, 20);
    		this.lblRedemption.Text = "Redeem";
    		// 
    		// txtDiscount
    		// 
    		this.txtDiscount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.txtDiscount.Location = new System.Drawing.Point(32, 104);
    		this.txtDiscount.Name = "txtDiscount";
    		this.txtDiscount.Size = new System.Drawing.Size(70, 21);
    		this.txtDiscount.TabIndex = 8;
    		this.txtDiscount.Text = "0.00";
    		this.txtDiscount.TextChanged += new System.EventHandler(this.txtDiscount_TextChanged);
    		this.txtDiscount.GotFocus += new System.EventHandler(this.txtDiscount_GotFocus);
    		this.txtDiscount.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDiscount_KeyDown);
    		this.txtDiscount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDiscount_KeyPress);
    		this.txtDiscount.LostFocus += new System.EventHandler(this.txtDiscount_LostFocus);
    		this.txtDiscount.EnabledChanged += new System.EventHandler(this.txtDiscount_EnabledChanged);

    		// 
    		// lblDiscount
    		// 
    		this.lblDiscount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    		this.lblDiscount.Location = new System.Drawing.Point(0, 107);
    		this.lblDiscount.Name = "lblDiscount";
    		this.lblDiscount.Size = new System.Drawing.Size(32, 16);
    		this.lblDiscount.Text = "Disc";
    		// 
    		// btnPrint
    		// 
    		this.btnPrint.Location = new System.Drawing.Point(8, 232);
    		this.btnPrint.Name = "btnPrint";
    		this.btnPrint.Size = new System.Drawing.Size(48, 28);
    		this.btnPrint.TabIndex = 16;
    		this.btnPrint.TabStop = false;
    		this.btnPrint.Text = "Print";
    		this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
    		// 
    		// cboDept
    		// 
    		this.cboDept.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
    		this.cboDept.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular);
    		this.cboDept.Location = new System.Drawing.Point(32, 152);
    		this.cboDept.Name = "cboDept";
    		this.cboDept.Size = new System.Drawing.Size(128, 20);
    		this.cboDept.TabIndex = 14;
    		this.cboDept.EnabledChanged += new System.EventHandler(this.cboDept_EnabledChanged);
    		this.cboDept.LostFocus += new System.EventHandler(this.cboDept_LostFocus);
    		this.cboDept.SelectedIndexChanged += new System.EventHandler(this.cboDept_SelectedIndexChanged);
    		this.cboDept.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cboDept_KeyUp);
    		this.cboDept.GotFocus += new System.EventHandler(this.cboDept_GotFocus);
    		this.cboDept.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboDept_KeyDown);
    		this.cboDept.TextChanged += new System.EventHandler(this.cboDept_TextChanged);
    		// 
    		// DeptTextTimer
    		// 
    		this.DeptTextTimer.Interval = 1;
    		this.DeptTextTimer.Tick += new System.EventHandler(this.DeptTextTimer_Tick);
    		// 
    		// cboSubDept
    		// 
    		this.cboSubDept.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
    		this.cboSubDept.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular);
    		this.cboSubDept.Location = new System.Drawing.Point(192, 152);
    		this.cboSubDept.Name = "cboSubDept";
    		this.cboSubDept.Size = new System.Drawing.Size(127, 20);
    		this.cboSubDept.TabIndex = 15;
    		this.cboSubDept.EnabledChanged += new System.EventHandler(this.cboSubDept_EnabledChanged);
    		this.cboSubDept.LostFocus += new System.EventHandler(this.cboSubDept_LostFocus);
    		this.cboSubDept.SelectedIndexChanged += new System.EventHandler(this.cboSubDept_SelectedIndexChanged);
    		this.cboSubDept.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cboSubDept_KeyUp);
    		this.cboSubDept.GotFocus += new System.EventHandler(this.cboSubDept_GotFocus);
    		this.cboSubDept.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboSubDept_KeyDown);
    		this.cboSubDept.TextChanged += new System.EventHandler(this.cboSubDept_TextChanged);
    		// 
    		// SubDeptTextTimer
    		// 
    		this.SubDeptTextTimer.Interval = 1;
    		this.SubDeptTextTimer.Tick += new System.EventHandler(this.SubDeptTextTimer_Tick);
    		// 
    		// cboRedemptions
    		// 
    		this.cboRedemptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
    		this.cboRedemptions.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular);
    		this.cboRedemptions.Location = new System.Drawing.Point(160, 104);
    		this.cboRedemptions.Name = "cboRedemptions";
    		this.cboRedemptions.Size = new System.Drawing.Size(88, 20);
    		this.cboRedemptions.TabIndex = 9;
    		this.cboRedemptions.LostFocus += new System.EventHandler(this.cboRedemptions_LostFocus);
    		this.cboRedemptions.SelectedIndexChanged += new System.EventHandler(this.cboRedemptions_SelectedIndexChanged);
    		this.cboRedemptions.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cboRedemptions_KeyUp);
    		this.cboRedemptions.GotFocus += new System.EventHandler(this.cboRedemptions_GotFocus);
    		this.cboRedemptions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboRedemptions_KeyDown);
    		this.cboRedemptions.TextChanged += new System.EventHandler(this.cboRedemptions_TextChanged);
    		// 
    		// RedemptionTextTimer
    		// 
    		this.RedemptionTextTimer.Interval = 1;
    		this.RedemptionTextTimer.Tick += new System.EventHandler(this.RedemptionTextTimer_Tick);
    		// 
    		// LostFocusTimer
    		// 
    		this.LostFocusTimer.Interval = 250;
    		this.LostFocusTimer.Tick += new System.EventHandler(this.LostFocusTimer_Tick);
    		// 
    		// GotFocusTimer
    		// 
    		this.GotFocusTimer.Interval = 1;
    		this.GotFocusTimer.Tick += new System.EventHandler(this.GotFocusTimer_Tick);
    		// 
    		// DeptSelectionTimer
    		// 
    		this.DeptSelectionTimer.Interval = 1;
    		this.DeptSelectionTimer.Tick += new System.EventHandler(this.DeptSelectionTimer_Tick);
    		// 
    		// SubDeptSelectionTimer
    		// 
    		this.SubDeptSelectionTimer.Interval = 1;
    		this.SubDeptSelectionTimer.Tick += new System.EventHandler(this.SubDeptSelectionTimer_Tick);
    		// 
    		// RedemptionSelectionTimer
    		// 
    		this.RedemptionSelectionTimer.Interval = 1;
    		this.RedemptionSelectionTimer.Tick += new System.EventHandler(this.RedemptionSelectionTimer_Tick);
    		// 
    		// frmEntry
    		// 
    		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
    		this.ClientSize = new System.Drawing.Size(322, 271);
    		this.Controls.Add(this.cboRedemptions);
    		this.Controls.Add(this.cboSubDept);
    		this.Controls.Add(this.cboDept);
    		this.Controls.Add(this.btnPrint);
    		this.Controls.Add(this.txtDiscount);
    		this.Controls.Add(this.lblDiscount);
    		this.Controls.Add(this.lblRedemption);
    		this.Controls.Add(this.txtRedemptionAmount);
    		this.Controls.Add(this.label2);
    		this.Controls.Add(this.btnClose);
    		this.Controls.Add(this.txtQtyFound);
    		this.Controls.Add(this.pnlQtyFound);
    		this.Controls.Add(this.comboType);
    		this.Controls.Add(this.txtUPC);
    		this.Controls.Add(this.lblID);
    		this.Controls.Add(this.txtID);
    		this.Controls.Add(this.txtSize);
    		this.Controls.Add(this.txtDesc);
    		this.Controls.Add(this.txtQty);
    		this.Controls.Add(this.lblQty);
    		this.Controls.Add(this.txtCost);
    		this.Controls.Add(this.lblMgn);
    		this.Controls.Add(this.txtMgn);
    		this.Controls.Add(this.txtList);
    		this.Controls.Add(this.btnSave);
    		this.Controls.Add(this.btnFind);
    		this.Controls.Add(this.btnClear);
    		this.Controls.Add(this.txtExtendedCost);
    		this.Controls.Add(this.txtItemCount);
    		this.Controls.Add(this.txtCurTot);
    		this.Controls.Add(this.lblCurTot);
    		this.Controls.Add(this.txtInvTotal);
    		this.Controls.Add(this.lblTotAmt);
    		this.Controls.Add(this.txtVendor);
    		this.Controls.Add(this.lblVendor);
    		this.Controls.Add(this.lblInvValue);
    		this.Controls.Add(this.lblInv);
    		this.Controls.Add(this.panel1);
    		this.Controls.Add(this.lblPkSize);
    		this.Controls.Add(this.lblDept);
    		this.Controls.Add(this.lblCost);
    		this.Controls.Add(this.panel2);
    		this.Controls.Add(this.panel3);
    		this.Controls.Add(this.lblDescription);
    		this.Controls.Add(this.lblList);
    		this.Controls.Add(this.lblExtendedCost);
    		this.Controls.Add(this.lblQtyFound);
    		this.Controls.Add(this.lblSubDept);
    		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    		this.MaximizeBox = false;
    		this.MinimizeBox = false;
    		this.Name = "frmEntry";
    		this.Load += new System.EventHandler(this.frmEntry_Load);
    		this.Closed += new System.EventHandler(this.frmEntry_Closed);
    		this.Closing += new System.ComponentModel.CancelEventHandler(this.frmEntry_Closing);
    		this.panel3.ResumeLayout(false);
    		this.ResumeLayout(false);
    	}
  }
}
