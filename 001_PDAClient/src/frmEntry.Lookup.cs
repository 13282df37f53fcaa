/*
 * Loads an item's details into the entry form, either from an existing delivery or inventory
 * work-table line or from a fresh lookup of the site's item data by UPC, vendor item and pack
 * size. DoLookup runs one or two site queries, may open the pack-size picker through
 * PromptUserForPackSize and SetSelectedPackSize, and may ask whether a new item is a multipack. It
 * then fills ScannedItemDTO and the screen fields through the obs handlers. LoadFoundRecord copies
 * a saved line into the same DTO. Both finish by refreshing which redemption, list, margin, cost,
 * discount and extended-cost controls are enabled. The methods share the form's state:
 * ScannedItemDTO, sqUPC, UPCcnt, PkSizeArry and the pack-size flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Data.Common;
using PDAClient.ComboHandlers;
using PDAClient.Models;

namespace PDAClient
{
    public partial class frmEntry : System.Windows.Forms.Form
    {
        #region Loading a found record

        /// <summary>
        /// Copies the work-table line matching the current ScannedItemDTO.upc_code and lineID into
        /// ScannedItemDTO and the screen, using the delivery table or the inventory table depending
        /// on recordType. If no line matches, or recordType is neither type, nothing is copied, but
        /// the enable-state refresh at the end still runs.
        /// </summary>
        void LoadFoundRecord(int lineID)
        {
            // Opens a logged action; the try and the catch each close it with EndAction, so every
            // exit path ends the action once.
            ExceptionLoggingService.Instance.BeginAction("LoadFoundRecord line_id=" + lineID.ToString());

            try
            {
                // The lookup key is the UPC already held in ScannedItemDTO plus lineID, so
                // upc_code must be set before this is called.
                if (this.recordType == HHSConsts.RecordTypes.Delivery)
                {
                    // Find the delivery record.
                    Delivery dlvFound = this.DeliveryWorkTable.FindDelivery(this.ScannedItemDTO.upc_code, lineID);
                    // A null result means no matching delivery line; the branch is skipped and the
                    // form is left as it was apart from the enable refresh.
                    if (dlvFound != null)
                    {
                        // Collects one name=value line per copied field, with CRLF separators, and
                        // writes it as a single detail-level log entry once the copy is done.
                        StringBuilder s = new StringBuilder();
                        // Transfer the delivery record to a scanned item.
                        this.ScannedItemDTO.ClearForLookup();

                        // ClearForLookup runs before any field is copied, so anything not copied
                        // below keeps the value ClearForLookup leaves rather than data from an
                        // earlier item.
                        this.ScannedItemDTO.line_id = dlvFound.line_id;
                        s.Append("line_id=");
                        s.Append(this.ScannedItemDTO.line_id);
                        s.Append("\r\n");

                        // The code type comes from the form's upcpluCodeType field, not from the
                        // delivery line.
                        this.ScannedItemDTO.code_type_looked_up = upcpluCodeType;
                        s.Append("code_type_looked_up=");
                        s.Append(this.ScannedItemDTO.code_type_looked_up);
                        s.Append("\r\n");

                        // The line's UPC is stored as found, current and looked-up code all at
                        // once, so the three agree for a record loaded this way.
                        this.ScannedItemDTO.upc_found = dlvFound.upc_code;
                        this.ScannedItemDTO.upc_code = dlvFound.upc_code;
                        this.ScannedItemDTO.upc_looked_up = dlvFound.upc_code;
                        s.Append("upc_code=");
                        s.Append(dlvFound.upc_code);
                        s.Append("\r\n");

                        // The fields below copy the *_orig values of the saved line, which hold
                        // what was originally recorded for it.
                        this.ScannedItemDTO.upc_pack_size_str_orig = dlvFound.upc_pack_size_str_orig;
                        s.Append("upc_pack_size_str_orig=");
                        s.Append(this.ScannedItemDTO.upc_pack_size_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.id_orig = dlvFound.id_orig;
                        s.Append("id_orig=");
                        s.Append(this.ScannedItemDTO.id_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.pack_size_found = dlvFound.pack_size;
                        s.Append("pack_size_found=");
                        s.Append(this.ScannedItemDTO.pack_size_found);
                        s.Append("\r\n");

                        this.ScannedItemDTO.pack_size_str_orig = dlvFound.pack_size_str_orig;
                        s.Append("pack_size_str_orig=");
                        s.Append(this.ScannedItemDTO.pack_size_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.description_orig = dlvFound.description_orig;
                        s.Append("description_orig=");
                        s.Append(this.ScannedItemDTO.description_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.department_str_orig = dlvFound.department_str_orig;
                        s.Append("dept=");
                        s.Append(this.ScannedItemDTO.department_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.vendor_id = dlvFound.vendor_id;
                        s.Append("vendor_id=");
                        s.Append(this.ScannedItemDTO.vendor_id);
                        s.Append("\r\n");

                        this.ScannedItemDTO.unit_cost_str_orig = dlvFound.unit_cost_str_orig;
                        s.Append("unit_cost=");
                        s.Append(this.ScannedItemDTO.unit_cost_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.unit_list_str_orig = dlvFound.unit_list_str_orig;
                        s.Append("unit_list=");
                        s.Append(this.ScannedItemDTO.unit_list_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.unit_qty_str_orig = dlvFound.unit_qty_str_orig;
                        s.Append("unit_qty=");
                        s.Append(this.ScannedItemDTO.unit_qty_str_orig);
                        s.Append("\r\n");

                        // nonstock and vendor_item are written to DeliveryDTO rather than
                        // ScannedItemDTO; the vendor-item test further down reads
                        // DeliveryDTO.vendor_item.
                        DeliveryDTO.nonstock = dlvFound.nonstock;
                        s.Append("nonstock=");
                        s.Append(DeliveryDTO.nonstock);
                        s.Append("\r\n");

                        this.ScannedItemDTO.new_item = dlvFound.new_item;
                        s.Append("new_item=");
                        s.Append(this.ScannedItemDTO.new_item);
                        s.Append("\r\n");

                        DeliveryDTO.vendor_item = dlvFound.vendor_item;
                        s.Append("vendor_item=");
                        s.Append(DeliveryDTO.vendor_item);
                        s.Append("\r\n");

                        this.ScannedItemDTO.redemptionID_orig = dlvFound.redemptionID_orig;
                        s.Append("redemptionID=");
                        s.Append(this.ScannedItemDTO.redemptionID_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.redemption_str_orig = dlvFound.redemption_str_orig;
                        s.Append("redemption=");
                        s.Append(this.ScannedItemDTO.redemption_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.discount_str_orig = dlvFound.discount_str_orig;
                        s.Append("discount=");
                        s.Append(this.ScannedItemDTO.discount_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.fileDate = dlvFound.fileDate;
                        s.Append("fileDate=");
                        s.Append(this.ScannedItemDTO.fileDate);

                        // The screen fields are fed only after every field above has been copied,
                        // so the formatted values read here come from the found line and not from
                        // the cleared state.
                        this.obsUnitCost.ProcessChange(this.ScannedItemDTO.unit_cost_formatted);
                        this.obsUnitList.ProcessChange(this.ScannedItemDTO.unit_list_formatted);
                        this.obsDescription.ProcessChange(this.ScannedItemDTO.description);
                        this.obsUnitQty.ProcessChange(this.ScannedItemDTO.unit_qty_formatted);
                        // Department is set by selecting the combo's value directly, not through
                        // an obs handler.
                        this.cboDept.SelectedValue = DeliveryDTO.deptonly;
                        this.obsID.ProcessChange(this.ScannedItemDTO.id);
                        this.obsPackSize.ProcessChange(this.ScannedItemDTO.pack_size_str);
                        this.obsDiscount.ProcessChange(this.ScannedItemDTO.discount_formatted);

                        // When the code-type combo shows "Vendor" and the line has a vendor item
                        // code, that code is shown in the UPC field; otherwise the UPC is shown
                        // and code type "0" is set.
                        if (this.comboType.Text == "Vendor" && DeliveryDTO.vendor_item.Length > 0)
                        {
                            obsUpcCode.ProcessChange(DeliveryDTO.vendor_item);
                        }
                        else
                        {
                            obsUpcCode.ProcessChange(DeliveryDTO.upc_code);
                            this.obsCodeType.ProcessChange("0");
                        }

                        // Redemption values are restored only when redemptions are tracked as a
                        // separate line or with cost; other tracking types leave the redemption
                        // controls alone.
                        if (this.trackRedemptionType ==
                                DSDHeaderModel.TrackRedemptionTypes.SeparateLine ||
                            this.trackRedemptionType ==
                                DSDHeaderModel.TrackRedemptionTypes.WithCost)
                        {
                            // The found redemption ID, quantity and amount are kept in the Found*
                            // fields. obsRedemptionID is reset to "-1" before the combo is pointed
                            // at the saved ID.
                            this.FoundRedemID = DeliveryDTO.redemptionID;
                            obsRedemptionID.ProcessChange("-1");
                            this.cboRedemptions.SelectedValue = this.FoundRedemID;
                            this.FoundRedemQty = DeliveryDTO.unit_qty;
                            this.FoundRedem = DeliveryDTO.redemption;
                            // The original redemption string is overwritten with the found amount,
                            // so it matches the value kept in FoundRedem.
                            ScannedItemDTO.redemption_str_orig =
                                this.FoundRedem.ToString();
                        }

                        // Size and quantity boxes are unlocked only for lines flagged as new
                        // items; otherwise their enabled state is left unchanged here.
                        if (DeliveryDTO.new_item_bool)
                        {
                            this.txtSize.Enabled = true;
                            this.txtQty.Enabled = true;
                        }
                        this.EnableDescription();
                        this.EnableDept();
                        // RecordExists marks the form as editing a saved line.
                        this.RecordExists = true;

                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.detail,
                                s.ToString());
                    }
                }
                else if (recordType == HHSConsts.RecordTypes.Inventory)
                {
                    // Find the inventory record.
                    Inventory invFound = this.InventoryWorkTable.FindInventory(
                            this.ScannedItemDTO.upc_code,
                            lineID);
                    // Same flow as the delivery branch, using the inventory table, and with no
                    // vendor-item or nonstock handling.
                    if (invFound != null)
                    {
                        StringBuilder s = new StringBuilder();
                        // Transfer the inventory record to a scanned item.
                        this.ScannedItemDTO.ClearForLookup();

                        // Same as the delivery branch: a StringBuilder collects one name=value
                        // line per copied field, and ClearForLookup runs before any copy.
                        this.ScannedItemDTO.line_id = invFound.line_id;
                        s.Append("line_id=");
                        s.Append(this.ScannedItemDTO.line_id);
                        s.Append("\r\n");

                        // The inventory line's UPC is stored as looked-up, current and found code.
                        this.ScannedItemDTO.upc_looked_up = invFound.upc_code;
                        s.Append("upc_code=");
                        s.Append(this.ScannedItemDTO.upc_looked_up);
                        s.Append("\r\n");

                        this.ScannedItemDTO.code_type_looked_up = upcpluCodeType;
                        s.Append("code_type=");
                        s.Append(this.ScannedItemDTO.code_type_looked_up);
                        s.Append("\r\n");

                        this.ScannedItemDTO.upc_code = invFound.upc_code;
                        this.ScannedItemDTO.upc_found = invFound.upc_code;
                        s.Append("upc_code=");
                        s.Append(this.ScannedItemDTO.upc_code);
                        s.Append("\r\n");

                        this.ScannedItemDTO.upc_pack_size_str_orig =
                            invFound.upc_pack_size_str_orig;
                        s.Append("upc_pack_size=");
                        s.Append(this.ScannedItemDTO.upc_pack_size_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.id_orig = invFound.id_orig;
                        s.Append("id=");
                        s.Append(this.ScannedItemDTO.id_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.pack_size_found = invFound.pack_size;
                        s.Append("pack_size=");
                        s.Append(this.ScannedItemDTO.pack_size_found);
                        s.Append("\r\n");

                        this.ScannedItemDTO.pack_size_str_orig =
                            invFound.pack_size_str_orig;
                        s.Append("pack_size orig=");
                        s.Append(this.ScannedItemDTO.pack_size_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.description_orig =
                            invFound.description_orig;
                        s.Append("desc=");
                        s.Append(this.ScannedItemDTO.description_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.department_str_orig =
                            invFound.department_str_orig;
                        s.Append("dept=");
                        s.Append(this.ScannedItemDTO.department_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.vendor_id = invFound.vendor_id;
                        s.Append("vendor_id=");
                        s.Append(this.ScannedItemDTO.vendor_id);
                        s.Append("\r\n");

                        this.ScannedItemDTO.unit_cost_str_orig =
                            invFound.unit_cost_str_orig;
                        s.Append("unit_cost=");
                        s.Append(this.ScannedItemDTO.unit_cost_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.unit_list_str_orig =
                            invFound.unit_list_str_orig;
                        s.Append("unit_list=");
                        s.Append(this.ScannedItemDTO.unit_list_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.unit_qty_str_orig =
                            invFound.unit_qty_str_orig;
                        s.Append("unit_qty=");
                        s.Append(this.ScannedItemDTO.unit_qty_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.new_item = invFound.new_item;
                        s.Append("new_item=");
                        s.Append(this.ScannedItemDTO.new_item);
                        s.Append("\r\n");

                        this.ScannedItemDTO.redemptionID_orig =
                            invFound.redemptionID_orig;
                        s.Append("redemptionID=");
                        s.Append(this.ScannedItemDTO.redemptionID_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.redemption_str_orig =
                            invFound.redemption_str_orig;
                        s.Append("redemption=");
                        s.Append(this.ScannedItemDTO.redemption_str_orig);
                        s.Append("\r\n");

                        // The fields above and here copy the *_orig values from the inventory
                        // line, in the same pattern as the delivery branch.
                        this.ScannedItemDTO.discount_str_orig = invFound.discount_str_orig;
                        s.Append("discount=");
                        s.Append(this.ScannedItemDTO.discount_str_orig);
                        s.Append("\r\n");

                        this.ScannedItemDTO.fileDate = invFound.fileDate;
                        s.Append("fileDate=");
                        s.Append(this.ScannedItemDTO.fileDate);
                        s.Append("\r\n");

                        // The screen is fed after the full copy, so the formatted values come from
                        // the found line.
                        this.obsUnitCost.ProcessChange(this.ScannedItemDTO.unit_cost_formatted);
                        this.obsUnitList.ProcessChange(this.ScannedItemDTO.unit_list_formatted);
                        this.obsDescription.ProcessChange(this.ScannedItemDTO.description);
                        this.obsUnitQty.ProcessChange(this.ScannedItemDTO.unit_qty_formatted);
                        // Unlike the delivery branch, department comes from
                        // ScannedItemDTO.deptonly.
                        this.cboDept.SelectedValue = this.ScannedItemDTO.deptonly;
                        this.obsID.ProcessChange(this.ScannedItemDTO.id);
                        this.obsPackSize.ProcessChange(this.ScannedItemDTO.pack_size_str);

                        // The UPC field always shows the UPC here; there is no vendor-item
                        // alternative in this branch.
                        this.obsUpcCode.ProcessChange(this.ScannedItemDTO.upc_code);
                        // The redemption combo is always set for inventory lines, with no check on
                        // trackRedemptionType. The original redemption string is then reset to
                        // ScannedItemDTO.redemption_str.
                        this.cboRedemptions.SelectedValue = this.ScannedItemDTO.redemptionID;
                        this.ScannedItemDTO.redemption_str_orig = this.ScannedItemDTO.redemption_str;
                        RecordExists = true;
                        // The new-item check reads InventoryDTO.new_item_bool to decide whether to
                        // unlock size and quantity.
                        if (this.InventoryDTO.new_item_bool)
                        {
                            txtSize.Enabled = true;
                            txtQty.Enabled = true;
                        }
                        this.EnableDescription();
                        this.EnableDept();
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.detail,
                                s.ToString());
                    }
                }

                // These run after either branch and even when nothing was found, so the enabled
                // state always reflects the current DTO.
                this.EnableRedemptions();
                this.EnableListAndMargin();
                this.EnableCostAndDiscount();
                this.EnableExtendedCost();
                // The closing log entry records the UPC and pack size finally held by
                // ScannedItemDTO.
                ExceptionLoggingService.Instance.EndAction(
                        "LoadFoundRecord " + this.ScannedItemDTO.upc_code + "/" +
                        this.ScannedItemDTO.pack_size_str);
            }
            catch (Exception ex)
            {
                // On any exception the action is closed as an error and the exception is passed to
                // IXTALIA.ExceptionHandler; the screen may be left partly filled.
                ExceptionLoggingService.Instance.EndAction("LoadFoundRecord error");
                IXTALIA.ExceptionHandler(ex, "frmEntry.LoadFoundRecord");
            }
        }

        #endregion Loading a found record

        #region Pack Size Form Methods

        /// <summary>
        /// Opens the pack-size picker over the entry form and applies the chosen size. UPCcnt is
        /// the number of site rows found for the UPC, and the choices come from PkSizeArry, so
        /// DoLookup loads that array before calling this.
        /// </summary>
        private void PromptUserForPackSize(int UPCcnt, string tmpUPC)
        {
            try
            {
                // Sounds two beeps to flag the prompt, unless beeps are suppressed.
                if (!ignoreBeep)
                {
                    IXTALIABeep(this.beepExclamation);
                    IXTALIABeep(this.beepAsterisk);
                }

                // isPackSizeActive is set to true for as long as the picker is open and cleared
                // after it closes.
                this.isPackSizeActive = true;
                // The using block disposes the picker once it closes and its choice has been read.
                using (frmPickPackSize opsForm = new frmPickPackSize(PkSizeArry, UPCcnt))
                {
                    // The picker gets a reference back to this form.
                    opsForm.entryForm = this;
                    opsForm.Text = IXTALIA.GetFormTitle("Pack Size", "", SiteNo);
                    if (opsForm != null)
                    {
                        // ShowEntryDialog shows the picker; the choice is read afterwards by
                        // SetSelectedPackSize.
                        this.ShowEntryDialog(opsForm);
                        this.SetSelectedPackSize(opsForm);
                    }
                }
                this.isPackSizeActive = false;
            }
            catch (Exception Exc)
            {
                IXTALIA.ExceptionHandler(Exc, "frmEntry.findPackSize1");
            }
        }

        /// <summary>
        /// Applies the picker's PackSize to the entry form. Only positive values are applied, so 0
        /// or a negative value leaves the current pack size as it is.
        /// </summary>
        public void SetSelectedPackSize(frmPickPackSize psFrm)
        {
            try
            {
                int nPickedPS = psFrm.PackSize;
                if (nPickedPS > 0)
                {
                    // The pick goes through obsPackSize as a string, for example 12 becomes "12".
                    // The log line then records ScannedItemDTO.pack_size_str.
                    this.obsPackSize.ProcessChange(nPickedPS.ToString());
                    ExceptionLoggingService.Instance.WriteLog(
                            (int)HHSConsts.DebugLevel.normal,
                            "SetSelectedPackSize>" + ScannedItemDTO.pack_size_str);
                }
            }
            catch (Exception Exc)
            {
                IXTALIA.ExceptionHandler(Exc, "frmEntry.SetSelectedPackSize");
            }
        }

        #endregion Pack Size Form Methods

        /// <summary>
        /// Decides whether a new item is a multipack. Yes moves focus to the ID box so the single
        /// unit's code can be scanned. No makes the item its own ID and moves focus to the
        /// description. The result is returned and also stored in ScannedItemDTO.isMultipack.
        /// </summary>
        bool AskIfMultipack()
        {
            // Starts as No, so with pack_size above 1 and an ID already present, no prompt is
            // shown and the answer is No.
            DialogResult drMultiPack = DialogResult.No;

            // Cleared first so isMultipack reflects only this call's answer.
            ScannedItemDTO.isMultipack = false;
            // With a pack size of 0 or 1 the user is asked, and No is the default button.
            if (ScannedItemDTO.pack_size <= 1)
            {
                drMultiPack = ShowEntryMessageBox(
                        "Is this a multi pack?\n(If 'Yes', scan single)",
                        IXTALIA.GetFormTitle(string.Empty, string.Empty, string.Empty),
                        MessageBoxButtons.YesNo, MessageBoxIcon.None,
                        MessageBoxDefaultButton.Button2);
            }
            else if (string.IsNullOrEmpty(ScannedItemDTO.id))
            {
                // With pack_size above 1 but no ID, the item is treated as a multipack without
                // asking. For example, pack_size 6 and empty id shows "Scan single." and answers
                // Yes.
                ShowEntryMessageBox(
                        "Scan single.",
                        MESSAGEBOX_CAPTION);
                drMultiPack = DialogResult.Yes;
            }

            if (drMultiPack == DialogResult.Yes)
            {
                // A pack size of exactly 1 is cleared so it can be set again for the multipack. A
                // pack size of 0 is left as it is.
                if (ScannedItemDTO.pack_size == 1)
                {
                    ScannedItemDTO.pack_size_orig = 0;
                    obsPackSize.ProcessChange(string.Empty);
                }
                // ID entry is enabled and selected so the single unit can be scanned in next.
                txtID.Enabled = true;
                txtID.Focus();
                txtID.SelectAll();
            }
            else
            {
                // When not a multipack, the trimmed UPC becomes the item's ID, so the item is its
                // own single unit.
                this.ScannedItemDTO.id_orig = this.ScannedItemDTO.upc_code.Trim();
                this.obsID.ProcessChange(this.ScannedItemDTO.id_orig);
                txtDesc.Focus();
                txtDesc.SelectAll();
            }

            ExceptionLoggingService.Instance.WriteLog(
                    (int)HHSConsts.DebugLevel.normal,
                    "AskIfMultipack multiPack=" + drMultiPack.ToString());
            // isMultipack is set after logging and mirrors the returned value.
            ScannedItemDTO.isMultipack = (drMultiPack == DialogResult.Yes);

            return (drMultiPack == DialogResult.Yes);
        }

        /// <summary>
        /// Looks up ScannedItemDTO.upc_code in the site data and fills the form from the result. A
        /// first query by UPC (and by vendor for vendor codes) may replace the UPC and choose a
        /// pack size. A second query by UPC and pack size runs when needed. The item is then shown
        /// as found, or as a new item, or rejected. In scanned mode, the enable-state refresh in
        /// the finally block is skipped.
        /// </summary>
        protected void DoLookup(LookupMode lookupMode)
        {
            ExceptionLoggingService.Instance.BeginAction(
                    "DoLookup mode=" + lookupMode.ToString() + " upc_code=" +
                    this.ScannedItemDTO.upc_code);

            // Pack-size lookups log the incoming pack size for tracing.
            if (lookupMode == LookupMode.packsize)
            {
                ExceptionLoggingService.Instance.WriteLog(
                        (int)HHSConsts.DebugLevel.gath,
                        "ScannedItemDTO.pack_size=" + this.ScannedItemDTO.pack_size_str);
            }

            // CAPTURE_SEQUENCE switches on the "SEQUENCE:" trace entries written throughout this
            // method.
            if (HHSConsts.CAPTURE_SEQUENCE)
            {
                ExceptionLoggingService.Instance.WriteLog(
                        (int)HHSConsts.DebugLevel.normal,
                        "SEQUENCE: entering DoLookup");
            }

            // s holds a message for the final log entry. The value "error" is used as a marker by
            // the catch so that the finally block can tell the two cases apart.
            string s = "";
            // Every mode except packsize counts as a keyed lookup. A packsize lookup counts only
            // when both the new and the old size are above 1 and they differ. For example, oldSize
            // 6 and new 12 gives true, while oldSize 1 and new 6 gives false.
            bool bKeyedUpc =
                    (lookupMode != LookupMode.packsize ||
                     (ScannedItemDTO.pack_size > 1 &&
                      this.oldSize > 1 &&
                      ScannedItemDTO.pack_size != this.oldSize));
            try
            {
                // Code type and sub-department text are captured before any reinit, so later
                // checks and the restore of the sub-department use the values from the start of
                // the lookup.
                string tempCodeType = ScannedItemDTO.code_type;
                string subDeptSave = cboSubDept.Text;
                // With an empty UPC nothing is looked up, but the finally block still logs and
                // refreshes the enabled state.
                if (this.ScannedItemDTO.upc_code != "")
                {
                    // For a keyed lookup, the form is reset before querying. Scanned mode uses
                    // ReinitForScan, and other modes use ReinitForm(false, true).
                    if (bKeyedUpc)
                    {
                        if (lookupMode == LookupMode.scanned)
                        {
                            ReinitForScan();
                        }
                        else
                        {
                            ReinitForm(false, true);
                        }
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.gath,
                                "After ReinitForm upc_code=" + ScannedItemDTO.upc_code +
                                    " pack_size=" + ScannedItemDTO.pack_size_str);
                    }
                    // Records the code and code type this lookup was started with.
                    ScannedItemDTO.code_type_looked_up = ScannedItemDTO.code_type;
                    ScannedItemDTO.upc_looked_up = ScannedItemDTO.upc_code;
                    if (lookupMode == LookupMode.packsize)
                    {
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.gath,
                                "DoLookup>pack_size_looked_up=" +
                                    ScannedItemDTO.pack_size_looked_up.ToString());
                    }

                    if (HHSConsts.CAPTURE_SEQUENCE)
                    {
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.normal,
                                "SEQUENCE: DoLookup starting lookup");
                    }

                    // Get the general scanned item data. This is independent of
                    // type of inventory.
                    List<SiteInventory> sqItems;
                    // Delivery lookups with a "Vendor" code type query by code plus vendor_id.
                    // Other delivery lookups, and all inventory lookups, query by code alone, and
                    // inventory clears vendor_id.
                    if (this.recordType == HHSConsts.RecordTypes.Delivery)
                    {
                        // A new sqUPC holding the searched code is created first; if the query
                        // returns nothing, it stays as the current item and its UPC still equals
                        // the searched code.
                        sqUPC = new SiteInventory();
                        this.sqUPC.UPC = this.ScannedItemDTO.upc_code;
                        sqUPC.vendor_id = this.ScannedItemDTO.vendor_id;

                        if (tempCodeType == "Vendor")
                        {
                            sqItems = DBInstance.SiteDB(this.SiteNo).GetSiteQueryItems(sqUPC.UPC, sqUPC.vendor_id);
                        }
                        else
                        {
                            sqItems = DBInstance.SiteDB(this.SiteNo).GetSiteQueryItems(sqUPC.UPC);
                        }
                    }
                    else
                    {
                        sqUPC = new SiteInventory();
                        this.sqUPC.UPC = this.ScannedItemDTO.upc_code;
                        this.sqUPC.vendor_id = "";
                        sqItems = DBInstance.SiteDB(this.SiteNo).GetSiteQueryItems(sqUPC.UPC);
                    }

                    if (HHSConsts.CAPTURE_SEQUENCE)
                    {
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.normal,
                                "SEQUENCE: DoLookup finished lookup");
                    }

                    // UPCcnt keeps the number of rows from the first query; the pack-size prompt
                    // below relies on it.
                    UPCcnt = sqItems.Count;

                    // With at least one row, the last row becomes sqUPC, because it carries the
                    // latest date.
                    if (sqItems.Count > 0)
                    {
                        // Get an item to display. We use the last item. It
                        // has the greatest latest date when searching on latest
                        // pack size.
                        this.sqUPC = sqItems[sqItems.Count - 1];

                        ScannedItemDTO.upc_found = sqUPC.UPC;

                        // Outside packsize mode, the found row's pack size is adopted when the
                        // current pack size is below 2 or when the row's UPC differs from its ID.
                        if (lookupMode != LookupMode.packsize)
                        {
                            if (ScannedItemDTO.pack_size < 2 || sqUPC.UPC != sqUPC.ID)
                            {
                                ScannedItemDTO.pack_size_found = sqUPC.pksize;
                            }
                        }
                        // Logs the found UPC and both pack sizes.
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.gath,
                                "upc_found=" + ScannedItemDTO.upc_found +
                                    " pack_size=" + ScannedItemDTO.pack_size_str +
                                    " pack_size_found=" + ScannedItemDTO.pack_size_found.ToString());
                    }

                    // If the code type search found us a different UPC
                    // then use it.
                    if (sqUPC.UPC.Length > 0 && ScannedItemDTO.upc_code != sqUPC.UPC )
                    {
                        // Reached when the found row's UPC is non-empty and differs from the
                        // searched code. For non-vendor codes, the screen switches to the found
                        // UPC and upc_looked_up is reassigned from upc_code. For vendor codes, the
                        // vendor item stays in the field and upc_looked_up records the found UPC.
                        if (tempCodeType != "Vendor")
                        {
                            if (HHSConsts.CAPTURE_SEQUENCE)
                            {
                                ExceptionLoggingService.Instance.WriteLog(
                                        (int)HHSConsts.DebugLevel.normal,
                                        "SEQUENCE: DoLookup changing to found UPC=" + sqUPC.UPC);
                            }
                            this.obsUpcCode.ProcessChange(sqUPC.UPC);
                            this.ScannedItemDTO.upc_looked_up =
                                    this.ScannedItemDTO.upc_code;
                        }
                        else
                        {
                            ScannedItemDTO.upc_looked_up = sqUPC.UPC;
                        }
                    }

                    // The pack-size choices for the picker are loaded here, after the first query,
                    // whether or not the picker is shown. After this, gotMultiipleItems is true
                    // when the chosen row's ID differs from its UPC and at least one row was
                    // found.
                    PkSizeArry =
                            DBInstance.SiteDB(SiteNo).SiteQueryPackSizeArray();
                    // Prompt the user for a pack size if there are
                    // multiple choices of pack sizes for the UPC.
                    bool gotMultiipleItems =
                            (sqUPC.ID != sqUPC.UPC && UPCcnt > 0);
                    // Records whether the picker was shown, so the found-item path can skip its
                    // own beep.
                    bool promptedPackSize = false;

                    // check if need to prompt for pack size
                    if (lookupMode == LookupMode.packsize ||
                            (tempCodeType != "Vendor" && !gotMultiipleItems))
                    {
                        // If not doing a pack size lookup but we have
                        // multiple items, prompt for the pack size.
                        if (lookupMode != LookupMode.packsize &&
                                UPCcnt > 1 &&
                                ScannedItemDTO.pack_size <= 1)
                        {
                            // Runs only for a second query in a mode other than packsize, with
                            // more than one row and a pack size of 0 or 1. This branch itself is
                            // taken in packsize mode, or for non-vendor codes when
                            // gotMultiipleItems is false. For example, three rows for a UPC with
                            // pack_size 1 opens the picker with UPCcnt 3.
                            PromptUserForPackSize(UPCcnt, ScannedItemDTO.upc_code);
                            promptedPackSize = true;
                        }

                        // The pack size being searched is recorded before the query.
                        ScannedItemDTO.pack_size_looked_up =
                                ScannedItemDTO.pack_size;
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.gath,
                                "DoLookup>before lookup, pack_size_looked_up=" +
                                    ScannedItemDTO.pack_size_looked_up.ToString());

                        // Now look up on code and pack size. The
                        // search is on UPC, pack size. The
                        // SiteQueryItems and SiteQueryPackSizeArray
                        // functions will use it when searching for
                        // available pack sizes so results are consistent.
                        if (ScannedItemDTO.pack_size < 1)
                        {
                            // A pack size below 1 is forced to 1 before the query, so the query
                            // uses "1" instead of 0.
                            ScannedItemDTO.pack_size_orig = 1;
                            obsPackSize.ProcessChange("1");
                        }
                        // The second query matches on both UPC and pack size string, and UPCcnt is
                        // overwritten with its row count.
                        sqItems = DBInstance.SiteDB(SiteNo).GetSiteQueryItemsByUPCPksize(
                                ScannedItemDTO.upc_code, ScannedItemDTO.pack_size_str);
                        UPCcnt = sqItems.Count;

                        // On a hit, the last row replaces sqUPC and the searched size becomes the
                        // found size. On a miss, sqUPC keeps the row from the first query.
                        if (sqItems.Count > 0)
                        {
                            // Get an item to display. Use the last
                            // one since it has the most recent date
                            // and pack size.
                            this.sqUPC = sqItems[sqItems.Count - 1];

                            // Mark it as found since the lookup was
                            // a success.
                            ScannedItemDTO.pack_size_found =
                                    ScannedItemDTO.pack_size;
                            ExceptionLoggingService.Instance.WriteLog(
                                    (int)HHSConsts.DebugLevel.gath,
                                    "DoLookup>found, pack_size_looked_up=" +
                                        ScannedItemDTO.pack_size_looked_up.ToString());
                        }
                    }
                    // done check if need to prompt for pack size
                    else
                    {
                        // A vendor code, or a non-vendor lookup with gotMultiipleItems true, skips
                        // the second query. Only vendor codes get a pack size below 1 forced to 1.
                        if (tempCodeType == "Vendor" && ScannedItemDTO.pack_size < 1)
                        {
                            ScannedItemDTO.pack_size_orig = 1;
                            obsPackSize.ProcessChange("1");
                        }
                    }

                    // Handles the case ScannedItemDTO reports as new, meaning the item was not
                    // matched.
                    if (ScannedItemDTO.IsNew)
                    {
                        // One beep signals the not-found case, unless beeps are suppressed.
                        if (!ignoreBeep)
                        {
                            IXTALIABeep(this.beepExclamation);
                        }
                        // A vendor item that is not found is rejected. The looked-up values are
                        // cleared, the code field is emptied and focus returns to it. The return
                        // still runs the finally block.
                        if (tempCodeType == "Vendor")
                        {
                            s = "Could not find the Vendor Item - please re-enter Vendor Item";
                            ShowEntryMessageBox(s, MESSAGEBOX_CAPTION);
                            ScannedItemDTO.upc_looked_up = string.Empty;
                            ScannedItemDTO.pack_size_looked_up = 0;
                            ScannedItemDTO.code_type_looked_up = string.Empty;
                            obsUpcCode.ProcessChange(string.Empty);
                            txtUPC.Focus();
                            return;
                        }
                        else if (!frmCentral.AllowNewItems)
                        {
                            // New items are not allowed here, so the form is reset with
                            // ReinitForm(true, false) and the lookup ends with focus on the UPC
                            // field.
                            s = "Item not found in fetched inventory and currently new items are not allowed.";
                            ShowEntryMessageBox(s, MESSAGEBOX_CAPTION);
                            this.ReinitForm(true, false);
                            txtUPC.Focus();
                            return;
                        }
                        else
                        {
                            // Codes of 6 to 8 characters are run through ConvertUPCEToUPCA. Only
                            // when that changes the code does the screen show the converted value
                            // and update upc_looked_up.
                            if (ScannedItemDTO.upc_code.Length >= 6 &&
                                ScannedItemDTO.upc_code.Length <= 8)
                            {
                                string upce = ScannedItemDTO.upc_code;
                                string upca = HHSUtils.ConvertUPCEToUPCA(ScannedItemDTO.upc_code);
                                if (upca != upce)
                                {
                                    this.obsUpcCode.ProcessChange(upca);
                                    this.ScannedItemDTO.upc_looked_up =
                                            this.ScannedItemDTO.upc_code;
                                }
                            }
                            // A new item starts with editable description and department, the
                            // description "NEW ITEM", a pack-size original of 0 and zero cost and
                            // list prices.
                            this.EnableDescription();
                            this.EnableDept();
                            this.obsDescription.ProcessChange("NEW ITEM");
                            this.ScannedItemDTO.description_orig = "NEW ITEM";
                            this.ScannedItemDTO.upc_pack_size_orig = 0;
                            this.obsUnitCost.ProcessChange("0.00");
                            this.obsUnitList.ProcessChange("0.00");

                            // AskIfMultipack is only called for keyed lookups, because of the
                            // short-circuit. When it is not called, or it answers No, focus goes
                            // to the description.
                            if (!bKeyedUpc || !AskIfMultipack())
                            {
                                txtDesc.Focus();
                                txtDesc.SelectAll();
                            }
                            // The red description text and the enabled ID box mark the item as
                            // new.
                            txtDesc.ForeColor = Color.Red;
                            txtID.Enabled = true;
                            // Set dept to default.
                            this.obsDeptOnly.ForceChange(
                                    cboDept.SelectedIndex.ToString());
                            // The sub-department text captured at the start is put back.
                            // bSettingText stays true during the assignment, and the timer is
                            // turned off first so it cannot fire during the restore.
                            SubDeptComboHandler.bSettingText = true;
                            SubDeptTextTimer.Enabled = false;    // don't let any timeout end this
                            cboSubDept.Text = subDeptSave;
                            SubDeptComboHandler.bSettingText = false;
                            // The department and sub-department values just set become the
                            // originals for the new item.
                            obsSubDept.ForceChange(cboSubDept.SelectedIndex.ToString());
                            ScannedItemDTO.deptonly_orig = ScannedItemDTO.deptonly;
                            ScannedItemDTO.subdept_orig = ScannedItemDTO.subdept;
                        }
                    }
                    else
                    {
                        // Found an item.
                        // Save to note whether user was prompted.
                        string upc_code_save = ScannedItemDTO.upc_code;
                        // The UPC and pack size are saved before the reinit below, and written
                        // back afterwards as current, looked-up and found values.
                        int pack_size_save = ScannedItemDTO.pack_size;

                        // The found beep is skipped if beeps are suppressed or the picker already
                        // beeped. InScanCycle is cleared only when the beep runs.
                        if (!ignoreBeep && !promptedPackSize)
                        {
                            IXTALIABeep(this.beepExclamation);
                            IXTALIABeep(this.beepAsterisk);
                            HHSConsts.InScanCycle = false;
                        }

                        // The form is reset again before the found row is shown, using the same
                        // choice between scanned and other modes as at the start.
                        if (lookupMode == LookupMode.scanned)
                        {
                            ReinitForScan();
                        }
                        else
                        {
                            ReinitForm(false, true);
                        }

                        if (HHSConsts.CAPTURE_SEQUENCE)
                        {
                            ExceptionLoggingService.Instance.WriteLog(
                                    (int)HHSConsts.DebugLevel.normal,
                                    "SEQUENCE: DoLookup displaying record");
                        }
                        // bDisplayingLookupResults stays true until the found row has been shown,
                        // and is cleared after the sub-department source is set.
                        bDisplayingLookupResults = true;

                        // Set up item properties and inventory collection
                        // item. The ScannedItem properties drive the data
                        // to be displayed and the scanned item is what will
                        // later be used to create and populate a delivery
                        // or inventory record.

                        // Move the data to the scanned item.
                        this.ScannedItemDTO.upc_code = upc_code_save;
                        // The saved values overwrite whatever the reinit left, so the found item
                        // keeps the searched code and pack size.
                        this.ScannedItemDTO.upc_looked_up = upc_code_save;
                        this.ScannedItemDTO.upc_found = upc_code_save;
                        this.ScannedItemDTO.pack_size = pack_size_save;
                        this.ScannedItemDTO.pack_size_found = pack_size_save;
                        this.ScannedItemDTO.pack_size_looked_up = pack_size_save;

                        // Each display value from sqUPC is stored as the *_orig value and also
                        // pushed to the screen through the obs handlers.
                        this.ScannedItemDTO.id_orig = this.sqUPC.ID;
                        this.obsID.ProcessChange(this.sqUPC.ID);
                        this.ScannedItemDTO.description_orig =
                                    this.sqUPC.Description;
                        this.obsDescription.ProcessChange(this.sqUPC.Description);

                        // Cost and list are converted to float before their formatted strings are
                        // pushed to the screen.
                        this.ScannedItemDTO.unit_cost_orig =
                                    (float)this.sqUPC.UnitCost;
                        this.obsUnitCost.ProcessChange(
                                this.ScannedItemDTO.unit_cost_formatted);

                        this.ScannedItemDTO.unit_list_orig =
                                    (float)this.sqUPC.UnitList;
                        this.obsUnitList.ProcessChange(
                                this.ScannedItemDTO.unit_list_formatted);

                        this.ScannedItemDTO.upc_pack_size_orig =
                                    this.sqUPC.upc_pack_size;
                        // When gotMultiipleItems is true, the row's pack size replaces the saved
                        // pack size as original, found and shown value.
                        if (gotMultiipleItems)
                        {
                            this.ScannedItemDTO.pack_size_orig =
                                    this.sqUPC.pksize;
                            this.ScannedItemDTO.pack_size_found =
                                    this.sqUPC.pksize;
                            this.obsPackSize.ProcessChange(
                                    this.sqUPC.pksize_str);
                        }

                        // The default department is applied first, then the row's department and
                        // sub-department numbers take its place in the DTO.
                        this.obsDeptOnly.ProcessChange(this.defDeptOnly);

                        ScannedItemDTO.iDeptOnly = sqUPC.dept;
                        ScannedItemDTO.iSubdept = sqUPC.subdept;
                        ScannedItemDTO.department_str_orig = ScannedItemDTO.department_str;

                        // The combo is pointed at the row's department, and the log records
                        // whether that value matched a list entry.
                        string deptonly = this.ScannedItemDTO.deptonly;
                        this.cboDept.SelectedValue = deptonly;
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.gath,
                                "DoLookup cboDept.SelectedValue=" +
                                    (this.cboDept.SelectedValue == null ?
                                        "(null)" :
                                        (string)this.cboDept.SelectedValue) +
                                " deptonly=" + this.ScannedItemDTO.deptonly);
                        // A null selection means the department is not in the list. A placeholder
                        // entry named "Unknown department" is added, and the combo is rebound so
                        // the value can then be selected.
                        if (this.cboDept.SelectedValue == null)
                        {
                            DepartmentModel dept = new DepartmentModel();
                            dept.account_id = deptonly;
                            dept.name = "Unknown department";
                            // The data source is cleared and the display and value members are
                            // reset before DeptList is bound again.
                            this.cboDept.DataSource = null;
                            this.cboDept.DisplayMember = "display_dept";
                            this.cboDept.ValueMember = "account_id";
                            this.DeptList.Add(dept);
                            this.cboDept.DataSource = this.DeptList;
                            ScannedItemDTO.deptonly = deptonly;
                            this.cboDept.SelectedValue = deptonly;
                        }

                        // Redemption data from the row is applied when redemptions are tracked
                        // separately or with cost, and always for inventory records.
                        if (this.trackRedemptionType ==
                                DSDHeaderModel.TrackRedemptionTypes.SeparateLine ||
                            this.trackRedemptionType ==
                                DSDHeaderModel.TrackRedemptionTypes.WithCost ||
                            this.recordType ==
                                HHSConsts.RecordTypes.Inventory)
                        {
                            // obsRedemptionID is reset to "-1" before the combo selects the row's
                            // crv_id, and the result is stored as the original redemption values.
                            this.obsRedemptionID.ProcessChange("-1");
                            this.cboRedemptions.SelectedValue = this.sqUPC.crv_id;
                            ScannedItemDTO.redemptionID_orig = ScannedItemDTO.redemptionID;
                            ScannedItemDTO.redemption_str_orig = ScannedItemDTO.redemption_str;
                        }

                        // The sub-department list is rebuilt for the found department, with the
                        // row's sub-department selected.
                        SetSubDeptDataSource(ScannedItemDTO.iDeptOnly,
                                             ScannedItemDTO.iSubdept);

                        bDisplayingLookupResults = false;

                        if (HHSConsts.CAPTURE_SEQUENCE)
                        {
                            ExceptionLoggingService.Instance.WriteLog(
                                    (int)HHSConsts.DebugLevel.normal,
                                    "SEQUENCE: DoLookup finished displaying record");
                        }
                        // Marks the continuation point "DoLookupEnd" before focus moves on.
                        this.EnableContinuation("DoLookupEnd");

                        // Moves focus to quantity and selects its text, unless the quantity box
                        // already has focus.
                        if (!this.txtQty.Focused)
                        {
                            if (HHSConsts.CAPTURE_SEQUENCE)
                            {
                                ExceptionLoggingService.Instance.WriteLog(
                                        (int)HHSConsts.DebugLevel.normal,
                                        "SEQUENCE: DoLookup selecting QTY");
                            }
                            this.txtQty.Focus();
                            this.txtQty.SelectAll();
                        }
                    }

                    // Runs for both new and found items, but not after the early returns for a
                    // missing vendor item or blocked new items.
                    SetQtyFound();
                    // new_item_bool records whether this lookup treated the item as new.
                    this.ScannedItemDTO.new_item_bool = ScannedItemDTO.IsNew;
                }
            }
            catch (Exception Exc)
            {
                // The catch marks s as "error" so the finally block closes the action as failed.
                s = "error";
                IXTALIA.ExceptionHandler(Exc, "DoLookup");
            }
            finally
            {
                // The action is closed exactly once here, either as an error or normally; a
                // non-empty message is logged first.
                if (s == "error")
                {
                    ExceptionLoggingService.Instance.EndAction("DoLookup error");
                }
                else
                {
                    if (s.Length > 0)
                    {
                        ExceptionLoggingService.Instance.WriteLog(
                                (int)HHSConsts.DebugLevel.normal,
                                "DoLookup>\n" + s);
                    }
                    ExceptionLoggingService.Instance.EndAction("DoLookup");
                }

                // The enable-state refresh is skipped only in scanned mode and runs for all other
                // modes, even after an early return or an error.
                if (lookupMode != LookupMode.scanned)
                {
                    this.EnableRedemptions();
                    this.EnableListAndMargin();
                    this.EnableCostAndDiscount();
                    this.EnableExtendedCost();
                }
            }
        }
    }
}
