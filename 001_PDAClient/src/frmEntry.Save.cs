/*
 * Saves the item entered on the form into the delivery or inventory work table, and keeps the
 * cost, quantity, extended cost, margin and list boxes in step with ScannedItemDTO. DoSave checks
 * that the item can be saved and has a looked-up UPC, then picks saveDSD or saveINV by recordType,
 * and clears the form only after a successful save. Both save paths choose a line ID, may write
 * the item back to site inventory through SaveInventoryRecord, and then store the row. saveDSD
 * also keeps a separate redemption line whose quantity and average unit cost follow the items that
 * point at it. Lost-focus handlers queue a check as LostFocusCallback and enable LostFocusTimer;
 * each check pushes parsed text into an observer, reports errors through LostFocusInvalid and
 * resets the calculation mode, while the Sync methods write DTO values back into the boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using PDAClient.Models;
using Symbol.Barcode;
using Symbol.Exceptions;

namespace PDAClient
{
  public partial class frmEntry : Form
  {

    /// <summary>
    /// Returns true only when the item passed the CanSave and looked-up-UPC checks and the chosen
    /// save did not report failure. A recordType that is neither Delivery nor Inventory leaves
    /// saved at true, so the form is still cleared and true returned without storing anything.
    /// </summary>
    private bool DoSave(bool bClear)
    {
      try
      {
        ExceptionLoggingService.Instance.WriteLog(1, "DoSave>CanSave=" + ScannedItemDTO.CanSave.ToString()
       + " upc looked up='" + ScannedItemDTO.upc_looked_up + "'");

        if (HHSConsts.CAPTURE_SEQUENCE)
        {
          ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE a: DoSave>" + ScannedItemDTO.upc_looked_up);
        }

        // An empty upc_looked_up means no lookup has succeeded for the current entry, so nothing
        // is saved and false is returned.
        if (ScannedItemDTO.CanSave && ScannedItemDTO.upc_looked_up != "")
        {
          if (HHSConsts.CAPTURE_SEQUENCE)
          {
            ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE b: DoSave saving");
          }

          DateTime dt = System.DateTime.Now;
          bool saved = true;
          if (recordType == HHSConsts.RecordTypes.Delivery)
            saved = saveDSD();
          else if (recordType == HHSConsts.RecordTypes.Inventory)
            saved = saveINV();
          // A save that failed leaves the entry on the form.
          if (!saved)
            return false;

          // The form is not cleared while the window is closing without validation messages, even
          // when the caller asked for it.
          if (bClear && !closingWindowNoValidationMsg )
          {
            ClearForm();
            SetTotalControlsProperties();
          }
          return true;
        }
        else
        {
          return false;
        }

      }
      catch (Exception ex)
      {
        // Exceptions are reported under the save button's context and turn into a false result, so
        // the entry stays on the form.
        IXTALIA.ExceptionHandler(ex, "frmEntry.btnSave.Click");
      }
      return false;
    }

    /// <summary>
    /// Writes the delivery line, then adjusts the separate redemption line when redemptions are
    /// tracked that way, and refreshes the work-file totals. Returns false on any exception;
    /// saveInv is always reset on the way out, so a pending inventory write-back is dropped even
    /// after a failure.
    /// </summary>
    public bool saveDSD()
    {
      ExceptionLoggingService.Instance.BeginAction("frmEntry.saveDSD");
      try
      {

        int iLineID = 0;

        if (ScannedItemDTO.upc_looked_up != "")
        {
          // Only items looked up by vendor code keep that code as vendor_item; every other lookup
          // stores an empty vendor item.
          if (DeliveryDTO.code_type_looked_up == "Vendor")
            DeliveryDTO.vendor_item = DeliveryDTO.upc_code;
          else
            DeliveryDTO.vendor_item = "";

          // The delivery date from the DSD header is used as the file date, with the work table's
          // own file date as the fallback when the header has none.
          DeliveryDTO.fileDate = DeliveryWorkTable.GetDSDHeader().deliveryDate;
          if (string.IsNullOrEmpty(DeliveryDTO.fileDate)) {
            DeliveryDTO.fileDate = CurrentWorkTable.FileDate();
          }
          DeliveryDTO.new_item_bool = false;
          // Line-ID choice: a new item gets a fresh line ID and is also written to site inventory;
          // an item not yet in the work table gets a fresh ID; an existing record keeps
          // currentLineID so SaveDelivery overwrites that line.
          if (ScannedItemDTO.IsNew)
          {
            iLineID = DeliveryWorkTable.NewLineID();
            DeliveryDTO.line_id = iLineID;
            DeliveryDTO.new_item_bool = true;
            SaveInventoryRecord();
          }
          else if (!RecordExists)
          {
            iLineID = DeliveryWorkTable.NewLineID();
            DeliveryDTO.line_id = iLineID;
          }
          else
          {
            iLineID = currentLineID;
            DeliveryDTO.line_id = iLineID;
          }
          // saveInv asks for an inventory write-back on a known item; new items were already
          // written above, so this block skips them to avoid a second write.
          if (!ScannedItemDTO.IsNew && saveInv)
          {
            SaveInventoryRecord();
            saveInv = false;
          }

          // RecordExists tells SaveDelivery whether to update the existing line or add a new one,
          // so it has to reflect the item line here, before the redemption code below reassigns
          // it.
          DeliveryWorkTable.SaveDelivery(this.DeliveryDTO, RecordExists);

          bool bMatchingRedemptionChanged = false;
          // When editing a line that had a redemption on a separate line, that redemption's old
          // contribution is backed out first. This happens if the redemption ID changed or if
          // either the new redemption amount or the old quantity is at least one hundredth after
          // truncation.
          if (editingRecord && trackRedemptionType == DSDHeaderModel.TrackRedemptionTypes.SeparateLine &&
            "" != FoundRedemID)
          {
            string sItemID = string.Empty;
            string sNewRedemID = "";
            sNewRedemID = this.DeliveryDTO.redemptionID;
            if (FoundRedemID != sNewRedemID ||
              (long)(100f * DeliveryDTO.redemption) != 0 ||
              (long)(100.0 * FoundRedemQty) > 0)
            {
              bMatchingRedemptionChanged = true;
              // need to recalc qty for the old matching redemption
              string sOldRedemID = FoundRedemID;
              // Redemption IDs are looked up as integers in SortedRedemptions; when the ID is not
              // listed, the raw ID itself is used as the item ID of the redemption line.
              if ( (null != SortedRedemptions) && (SortedRedemptions.ContainsKey(HHSUtils2.TryConvertToInt32(sOldRedemID.Trim()))) )
              {
                sItemID = SortedRedemptions[HHSUtils2.TryConvertToInt32(sOldRedemID.Trim())].ItemID.Trim();
              }
              if (sItemID.Length < 1)
                sItemID = sOldRedemID;
              Delivery deliveryRedemption = DeliveryWorkTable.FindDelivery(sItemID);
              if (deliveryRedemption != null)
              {
                // RecordExists is a form field, so it stays true after this save until something
                // else resets it.
                RecordExists = true;
                double dTotalQty = deliveryRedemption.unit_qty;
                double dTotCost = deliveryRedemption.unit_cost;
                // Removes the old quantity and, when the line's cost differs from the old amount,
                // re-averages the unit cost. Example: a line at 0.10 for 10 units with an old
                // redemption of 0.05 for 4 gives qty 6 and cost (1.00 − 0.20) / 6 ≈ 0.1333, stored
                // as both cost and list.
                double dNewQty = dTotalQty - FoundRedemQty;
                if (Math.Abs(dTotCost - FoundRedem) > HHSUtils.EPSILON)
                {
                  double dNewUnitCost = (dTotCost * dTotalQty - FoundRedem * FoundRedemQty) / dNewQty;
                  deliveryRedemption.unit_cost = (float)dNewUnitCost;
                  deliveryRedemption.unit_list = (float)dNewUnitCost;
                }

                deliveryRedemption.unit_qty = (float)dNewQty;

                DeliveryWorkTable.UpdateDelivery(deliveryRedemption);
              }
            }
          }

          // The new redemption is added when the amount rounds to at least one cent: 0.004 gives
          // 0.4 + 0.4999 → 0 and is skipped, while 0.006 gives 1.0999 → 1 and is added.
          if (trackRedemptionType == DSDHeaderModel.TrackRedemptionTypes.SeparateLine &&
            (long)(DeliveryDTO.redemption * 100.0f + .4999f) > 0)
          {
            // When editing, the new amount is added only if the old one was backed out above;
            // otherwise the line already holds it and adding it again would count it twice.
            if (bMatchingRedemptionChanged || !editingRecord)
            {

              string sItemID = string.Empty;

              string sRedemID = string.Empty;
              sRedemID = this.ScannedItemDTO.redemptionID;
              int key = HHSUtils2.TryConvertToInt32(sRedemID.Trim());
              RedemptionModel redemptionModel = null;
              if (SortedRedemptions.ContainsKey(key))
              {
                redemptionModel = SortedRedemptions[key];
                sItemID = redemptionModel.ItemID;
              }
              if (sItemID.Length < 1)
                sItemID = sRedemID;
              Delivery delivery = DeliveryWorkTable.FindDelivery(sItemID);
              if (delivery != null)
              {
                double dTotalQty = delivery.unit_qty;
                double dTotCost = delivery.unit_cost;
                // The amount comes from the redemption text box, parsed with the current culture;
                // text that does not parse throws, and the catch below turns that into a false
                // result.
                double dAmount = System.Convert.ToDouble(this.txtRedemptionAmount.Text);
                double dQty = this.DeliveryDTO.unit_qty;
                // Adds this item's quantity to the redemption line and re-averages the cost when
                // it differs. Example: a line at 0.05 for 6 units plus 0.10 for 4 gives qty 10 and
                // cost (0.30 + 0.40) / 10 = 0.07.
                double dNewQty = dTotalQty + dQty;
                if (Math.Abs(dTotCost - dAmount) > HHSUtils.EPSILON)
                {
                  double dNewUnitCost = (dTotCost * dTotalQty + dAmount * dQty) / dNewQty;
                  delivery.unit_cost = (float)dNewUnitCost;
                  delivery.unit_list = (float)dNewUnitCost;
                }

                delivery.unit_qty = (float)dNewQty;
                RecordExists = true;

              }
              else
              {
                // No redemption line exists yet, so one is created with a fresh line ID, pack size
                // 1, cost and list equal to the redemption amount and the item's quantity. It
                // carries no redemption of its own.
                RecordExists = false;
                delivery = new Delivery();
                iLineID = DeliveryWorkTable.NewLineID();
                delivery.line_id = iLineID;
                delivery.upc_code = sItemID;
                delivery.pack_size = 1;
                delivery.unit_list = DeliveryDTO.redemption;
                delivery.unit_cost = DeliveryDTO.redemption;
                delivery.invoice_no = DeliveryDTO.invoice_no;
                delivery.unit_qty = DeliveryDTO.unit_qty;
                delivery.id = sItemID;
                delivery.redemptionID = "";
                delivery.redemption_id_str = "";
                delivery.redemption = 0f;

                // A redemption missing from the site's list keeps its ID as the description,
                // as it does as the item ID, and no department.
                string sRedemName = redemptionModel != null ? redemptionModel.Name : sRedemID;
                if (sRedemName.Length > DESCRIPTION_MAX_LENGTH)
                  sRedemName = sRedemName.Substring(0, DESCRIPTION_MAX_LENGTH);
                delivery.description = sRedemName;

                delivery.vendor_id = this.DeliveryDTO.vendor_id;
                // Department and subdepartment come only from the site's redemption list, so an
                // unlisted redemption has none.
                if (redemptionModel != null)
                {
                  delivery.iDeptOnly = redemptionModel.Department;
                  delivery.iSubdept = redemptionModel.Subdepartment;
                }
                delivery.new_item_bool = false;
              }

              // Both the updated and the newly created redemption line are stored with a zero
              // discount.
              delivery.discount_str = "0";
              DeliveryWorkTable.SaveDelivery(delivery, RecordExists);
            }
          }

          // Storage space is checked on every tenth line ID ending in 5 (5, 15, 25 …). iLineID is
          // the redemption line's ID when a new redemption line was created, and the current
          // line's ID otherwise.
          if (iLineID % 10 == 5)
            HHSUtils.CheckStorageSpace(0, 0, "");


          SetWorkfileTotals();

        }
      }
      catch (Exception e)
      {
        // Exceptions whose message mentions NullReferenceException are not passed to the handler,
        // but the save still reports failure.
        if (e.Message.IndexOf("NullReferenceException") < 0)
          IXTALIA.ExceptionHandler(e, "frmEntry.saveDSD");
        return false;
      }
      finally
      {
        saveInv = false;
        ExceptionLoggingService.Instance.EndAction("frmEntry.saveDSD");
      }
      return true;
    }

    /// <summary>
    /// Copies the scanned item's fields, including the updated UPC and pack size, redemption ID and
    /// department strings, into a SiteInventory record and writes it to the database of site
    /// SiteNo. Errors are reported and logged but not rethrown, so the caller goes on to store the
    /// work-table line.
    /// </summary>
    private void SaveInventoryRecord()
    {
      ExceptionLoggingService.Instance.BeginAction("frmEntry.SaveInventoryRecord");
      try
      {
        DateTime dt = System.DateTime.Now;
        Models.SiteInventory sqUPC = new Models.SiteInventory();
        sqUPC.UPC = ScannedItemDTO.upc_code_update;
        sqUPC.Qty = ScannedItemDTO.unit_qty;
        sqUPC.Description = ScannedItemDTO.description;
        sqUPC.pksize = ScannedItemDTO.pack_size_update;
        sqUPC.upc_pack_size = ScannedItemDTO.upc_pack_size;
        sqUPC.UnitList = ScannedItemDTO.unit_list;
        sqUPC.UnitCost = ScannedItemDTO.unit_cost;
        sqUPC.ID = ScannedItemDTO.id;
        sqUPC.vendor_id = ScannedItemDTO.vendor_id;
        sqUPC.crv_id = ScannedItemDTO.redemptionID;
        sqUPC.dept_str = ScannedItemDTO.deptonly;
        sqUPC.subdept_str = ScannedItemDTO.subdept;
        DBInstance.SiteDB(SiteNo).UpdateSiteQueryItem(sqUPC);
        ExceptionLoggingService.Instance.EndAction("frmEntry.SaveInventoryRecord " + sqUPC.UPC + "/" + sqUPC.pksize_str);
      }
      catch (Exception e)
      {
        IXTALIA.ExceptionHandler(e, "frmEntry.saveInventoryRecord");
        ExceptionLoggingService.Instance.EndAction("frmEntry.SaveInventoryRecord error");
      }
    }

    /// <summary>
    /// Stores the inventory line for the scanned item and refreshes the totals; returns false only
    /// when an exception is raised. As in saveDSD, saveInv is reset in every outcome.
    /// </summary>
    public bool saveINV()
    {
      ExceptionLoggingService.Instance.BeginAction("frmEntry.saveINV");
      try
      {

        int iLineID = 0;
        // Ensure that the obs is in sync with the DTO (this is in case DoSave is called while the txt is focused)
        if (HHSConsts.CAPTURE_SEQUENCE)
        {
          ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: saveINV changing UPC to dto=" + ScannedItemDTO.upc_code);
        }
        obsUpcCode.ProcessChange(ScannedItemDTO.upc_code.Trim());
        if (ScannedItemDTO.upc_code != "")
        {
          // For a known item that is being scanned rather than edited, the UPC on the stored site
          // record replaces the DTO's UPC, unless that record has no UPC; a missing sqUPC is
          // replaced with an empty record first so the read cannot fail.
          if (!ScannedItemDTO.IsNew && !editingRecord)
          {
            if (sqUPC == null) sqUPC = new Models.SiteInventory();
            string tempUPC = sqUPC.UPC;
            if (null != tempUPC && tempUPC.Trim() != String.Empty)
            {
              this.InventoryDTO.upc_code = tempUPC;
            }
          }

          // && binds tighter than ||, so the file date is stamped when it is empty, or when an
          // edited record's quantity changed. The stamp is UTC time in the sortable "s" format.
          if (string.IsNullOrEmpty(InventoryDTO.fileDate) || editingRecord && this.InventoryDTO.hasChangedQty) {
            InventoryDTO.fileDate = System.DateTime.UtcNow.ToString("s");
          }
          InventoryDTO.new_item_bool = false;
          // A new item gets a fresh line ID and is written to site inventory. An unsaved known
          // item gets a fresh line ID. An existing record keeps the line_id already on the DTO,
          // and iLineID stays 0, so no storage check runs.
          if (ScannedItemDTO.IsNew)
          {
            iLineID = InventoryWorkTable.NewLineID();
            InventoryDTO.line_id = iLineID;
            InventoryDTO.new_item_bool = true;
            SaveInventoryRecord();
          }
          else if (!RecordExists)
          { 
            iLineID = InventoryWorkTable.NewLineID();
            InventoryDTO.line_id = iLineID;
          }
          if (!ScannedItemDTO.IsNew && saveInv)
          {
            SaveInventoryRecord();
            saveInv = false;
          }

          InventoryWorkTable.SaveInventory( this.InventoryDTO, RecordExists);
          SetWorkfileTotals();

          if (iLineID % 10 == 5)
            HHSUtils.CheckStorageSpace(0, 0, "");

        }
      }
      catch (Exception e)
      {
        IXTALIA.ExceptionHandler(e, "frmEntry.saveINV");
        return false;
      }
      finally
      {
        saveInv = false;
        ExceptionLoggingService.Instance.EndAction("frmEntry.saveINV");
      }
      return true;
    }

    /// <summary>
    /// Stops the timer and drops both callbacks before clearing, so a queued lost-focus check
    /// cannot run against the emptied form.
    /// </summary>
    private void btnClear_Click(object sender, EventArgs e)
    {
      ExceptionLoggingService.Instance.WriteLog(1, "btnClear_Click");

      LostFocusTimer.Enabled = false;
      LostFocusCallback = null;
      SaveAfterLostFocusCallback = null;
      ClearForm();

    }

    /// <summary>
    /// Reinitialises the form and puts focus back on the UPC box. After an edit it recalculates the
    /// work-table totals for the current redemption tracking type; editingRecord is cleared even
    /// when that recalculation fails and its message is shown.
    /// </summary>
    private void ClearForm()
    {
      ExceptionLoggingService.Instance.WriteLog(1, "ClearForm");
      if (HHSConsts.CAPTURE_SEQUENCE)
      {
        ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ClearForm");
      }

      try
      {
        this.ReinitForm(true, !ScanningOrDisplaying);
        this.txtUPC.Focus();
        if (editingRecord)
        {
          try
          {
            CurrentWorkTable.RecalcValues(this.trackRedemptionType);
            SetTotalControlsProperties();
          }
          catch (System.Exception ex)
          {
            ShowEntryMessageBox(ex.Message, MESSAGEBOX_CAPTION);
          }
          editingRecord = false;
        }

      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "frmEntry.btnClear.Click");
      }
    }





    /// <summary>
    /// Resets the values that the print path reads, so a later print shows no stale item.
    /// </summary>
    private void SetPrintVarsToDefaultVals()
    {
      curList = "0.00";
      curDesc = "No Description Found";
      curUPC = string.Empty;
    }




    /// <summary>
    /// Parses the cost text into the DTO through obsUnitCost and shows the parse error, refocusing
    /// the box, when parsing failed with a message. The calculation mode is recomputed only once
    /// focus has left the whole cost group.
    /// </summary>
    private void CostLostFocus()
    {
      ExceptionLoggingService.Instance.BeginAction(4, "CostLostFocus processing change>txt=" + txtCost.Text + " dto=" + ScannedItemDTO.unit_cost.ToString());
      obsUnitCost.ProcessChange(ScannedItem.ParseUnitCost(txtCost.Text));
      ExceptionLoggingService.Instance.WriteLog(1, "CostLostFocus>" + ScannedItemDTO.unit_cost_formatted);
      ExceptionLoggingService.Instance.EndAction(4, "CostLostFocus processed change<txt=" + txtCost.Text + " dto=" + ScannedItemDTO.unit_cost.ToString());

      if (!closingWindowNoValidationMsg && !ScannedItemDTO.unit_cost_parsed && ScannedItem.UnitCostErrorMessage != "")
      {
        LostFocusInvalid(ScannedItem.UnitCostErrorMessage);
        this.txtCost.Focus();
        this.txtCost.SelectAll();
      }

      if (FocusOutsideCostComplex())
      {
        ScannedItemDTO.SetCalculationMode();
      }

      UnderlineCalcTarget();
    }

    /// <summary>
    /// True only when none of cost, discount, redemption amount or the redemption list has focus,
    /// so moving between those four controls does not change the calculation mode.
    /// </summary>
    private bool FocusOutsideCostComplex()
    {
      return !this.txtCost.Focused && !this.txtDiscount.Focused && !this.txtRedemptionAmount.Focused && !this.cboRedemptions.Focused;
    }

    /// <summary>
    /// Cancels any queued lost-focus work, re-enables printing and resets the print values. The
    /// message box appears only for a non-empty message; the overload below differs only by passing
    /// a caption.
    /// </summary>
    private void LostFocusInvalid(string msg)
    {
      ExceptionLoggingService.Instance.BeginAction("LostFocusInvalid");
      LostFocusTimer.Enabled = false;
      this.LostFocusCallback = null;
      this.SaveAfterLostFocusCallback = null;
      this.btnPrint.Enabled = true;
      SetPrintVarsToDefaultVals();

      if (!string.IsNullOrEmpty(msg))
        ShowEntryMessageBox(msg);
      ExceptionLoggingService.Instance.EndAction("LostFocusInvalid, timer disabled, save callback nulled");
    }

    private void LostFocusInvalid(string msg, string caption)
    {
      ExceptionLoggingService.Instance.BeginAction("LostFocusInvalid");
      LostFocusTimer.Enabled = false;
      this.LostFocusCallback = null;
      this.SaveAfterLostFocusCallback = null;
      this.btnPrint.Enabled = true;
      SetPrintVarsToDefaultVals();

      if (!string.IsNullOrEmpty(msg))
        ShowEntryMessageBox(msg, caption);
      ExceptionLoggingService.Instance.EndAction("LostFocusInvalid, timer disabled, save callback nulled");
    }

    /// <summary>
    /// Queues CostLostFocus on the lost-focus timer. It returns early when a check is already
    /// queued, so a pending callback is not overwritten, and also while closing without validation
    /// or in modal mode.
    /// </summary>
    private void txtCost_LostFocus(object sender, System.EventArgs e)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "frmEntry.txtCost_LostFocus");
      txtCost.BackColor = Color.White;
      if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode) return;
      LostFocusCallback = this.CostLostFocus;
      LostFocusTimer.Enabled = true;
    }

    /// <summary>
    /// Fills the extended-cost box from the DTO, or blanks it unless cost, quantity, discount and
    /// redemption all parsed. It returns when another sync or a direct extended-cost change is in
    /// progress, and, with calculation modes on, when unit cost is the calculated value.
    /// </summary>
    private void SyncExtendedCost(string name)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "SyncExtendedCost (if not cost calculating)>syncing=" + this.SyncingExtendedCost.ToString() +
        " ChangingExtendedCost=" + ChangingExtendedCost.ToString() + " unit_cost_parsed=" + ScannedItemDTO.unit_cost_parsed.ToString() + " unit_qty_parsed=" + ScannedItemDTO.unit_qty_parsed.ToString() +
        " discount_parsed=" + ScannedItemDTO.discount_parsed.ToString() +
        " redemption_parsed=" + ScannedItemDTO.redemption_parsed.ToString() + " extended_cost_formatted='" + ScannedItemDTO.extended_cost_formatted + "'");

      UnderlineCalcTarget();
      if (this.SyncingExtendedCost || ChangingExtendedCost || this.SyncingCost || this.SyncingQty) return;
      if (HHSConsts.ENABLE_CALCULATION_MODES && ScannedItemDTO.UnitCostCalculated) return;
      // The flag stays raised while the box is written, so a nested call arriving during the write
      // returns at the guard above.
      SyncingExtendedCost = true;
      this.txtExtendedCost.Text = ScannedItemDTO.unit_cost_parsed && ScannedItemDTO.unit_qty_parsed &&
        ScannedItemDTO.discount_parsed && ScannedItemDTO.redemption_parsed ? ScannedItemDTO.extended_cost_formatted : "";
      SyncingExtendedCost = false;
    }

    /// <summary>
    /// The counterpart of SyncExtendedCost: it writes the unit cost derived from the extended cost
    /// into the cost box. It runs only when extended cost is enabled, and, with calculation modes
    /// on, only when unit cost is the calculated value; it is skipped while scanning or displaying.
    /// </summary>
    private void SyncCost(string name)
    {
      if (ScanningOrDisplaying) return;

      ExceptionLoggingService.Instance.WriteLog(5, "SyncCost (if not ext cost calculating)>SyncingCost=" + SyncingCost.ToString() + " syncing ext cost=" + SyncingExtendedCost.ToString());

      UnderlineCalcTarget();
      if (!HHSConsts.USE_EXTENDED_COST || this.SyncingCost || this.ChangingCost || this.SyncingQty || this.SyncingExtendedCost) return;
      if (HHSConsts.ENABLE_CALCULATION_MODES && !ScannedItemDTO.UnitCostCalculated) return;
      if (HHSConsts.CAPTURE_SEQUENCE)
      {
        ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: SyncCost");
      }

      SyncingCost = true;
      ExceptionLoggingService.Instance.BeginAction(5, "SyncCost processing formatted change>txt=" + txtCost.Text + " formatted=" + ScannedItemDTO.unit_cost_formatted +
        " dto=" + ScannedItemDTO.unit_cost);
      // A blank cost box means the extended cost did not parse, so no derived cost is shown.
      this.txtCost.Text = ScannedItemDTO.extended_cost_parsed ? ScannedItemDTO.unit_cost_formatted : "";
      EnableListAndMargin();
      ExceptionLoggingService.Instance.EndAction(5, "SyncCost processed formatted change<txt=" + txtCost.Text + " formatted=" + ScannedItemDTO.unit_cost_formatted +
        " dto=" + ScannedItemDTO.unit_cost);

      // Re-selecting the text keeps a focused box ready to be overtyped after its contents were
      // replaced.
      if (this.txtCost.Focused)
      {
        this.txtCost.SelectAll();
      }
      SyncingCost = false;
    }

    /// <summary>
    /// Writes the calculated quantity into the quantity box. It runs only when the DTO marks
    /// quantity as the calculated value and no other sync or direct quantity change is in progress.
    /// </summary>
    private void SyncQty(string name)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "SyncQty " + name + ">SyncingQty=" + this.SyncingQty.ToString() +
                " ChangingQty=" + ChangingQty.ToString() + " SyncingCost=" + SyncingCost.ToString() + " SyncingExtendedCost=" + SyncingExtendedCost.ToString() +
                " unit_qty_parsed=" + ScannedItemDTO.unit_qty_parsed.ToString() + " unit_qty_formatted='" + ScannedItemDTO.unit_qty_formatted + "' QtyCalculated must be true");
      UnderlineCalcTarget();
      if (!HHSConsts.USE_EXTENDED_COST || SyncingQty || ChangingQty || SyncingCost || SyncingExtendedCost ||
        !ScannedItemDTO.QtyCalculated) return;

      SyncingQty = true;
      this.txtQty.Text = (ScannedItemDTO.unit_qty_parsed ? ScannedItemDTO.unit_qty_formatted : "");
      SyncingQty = false;
    }


    /// <summary>
    /// When the extended-cost entry also carried a quantity, that quantity is written to the
    /// quantity box and cost and margin are recalculated. SyncingQty stays raised through the
    /// recalculation, so SyncQty calls made meanwhile return at their guard.
    /// </summary>
    private void SyncExtractedQty(string name)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "SyncExtractedQty " + name + ">syncing=" + this.SyncingQty.ToString());
      UnderlineCalcTarget();
      if (!HHSConsts.USE_EXTENDED_COST || SyncingQty) return;

      if (ScannedItemDTO.extended_cost_parsed && ScannedItemDTO.qty_extracted)
      {
        SyncingQty = true;
        this.txtQty.Text = ScannedItemDTO.unit_qty_extracted;
        ExceptionLoggingService.Instance.WriteLog(5, "SyncQty<" + this.txtQty.Text);
        if (this.txtQty.Focused) {
          if (HHSConsts.CAPTURE_SEQUENCE)
          {
            ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: SyncExtractedQty selecting QTY");
          }

          this.txtQty.SelectAll();
        }
        ScannedItemDTO.CalculateCost();
        ScannedItemDTO.CalculateMargin();

        SyncingQty = false;
      }
    }


    /// <summary>
    /// The margin box is blank unless both cost and list parsed; the colours are refreshed after
    /// every write.
    /// </summary>
    private void SyncMargin(string name)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "SyncMargin " + name + ">syncing=" + this.SyncingMargin.ToString());
      if (this.SyncingMargin) return;
      SyncingMargin = true;
      this.txtMgn.Text = ScannedItemDTO.unit_cost_parsed && ScannedItemDTO.unit_list_parsed ? ScannedItemDTO.margin_formatted : "";
      ExceptionLoggingService.Instance.WriteLog(5, "SyncMargin<" + this.txtMgn.Text);
      MarginColors();
      SyncingMargin = false;
    }

    /// <summary>
    /// The list box is rewritten only when the margin parsed, since the list value is derived from
    /// it.
    /// </summary>
    private void SyncList(string name)
    {
      if (this.SyncingList) return;
      if (ScannedItemDTO.margin_parsed)
      {
        SyncingList = true;
        this.txtList.Text = ScannedItemDTO.unit_list_formatted;
        SyncingList = false;
      }
    }

    /// <summary>
    /// Parses the list text into the DTO and, on a parse error with a message, reports it and sends
    /// focus back to the list box.
    /// </summary>
    private void ListLostFocus()
    {
      obsUnitList.ProcessChange(ScannedItem.ParseUnitList(txtList.Text));
      ExceptionLoggingService.Instance.WriteLog(1, "ListLostFocus>" + ScannedItemDTO.unit_list_formatted);

      if (!closingWindowNoValidationMsg && !ScannedItemDTO.unit_list_parsed && ScannedItem.UnitListErrorMessage != "")
      {
        LostFocusInvalid(ScannedItem.UnitListErrorMessage);
        this.txtList.Focus();
        this.txtList.SelectAll();
      }

		}
    private void txtList_LostFocus(object sender, System.EventArgs e)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "frmEntry.txtList_LostFocus");
      txtList.BackColor = Color.White;
      if (LostFocusTimer.Enabled || closingWindowNoValidationMsg|| ModalMode) return;
      LostFocusCallback = this.ListLostFocus;
      LostFocusTimer.Enabled = true;
    }

    /// <summary>
    /// Pushes the trimmed ID into the DTO. A blank ID prompts the multipack question, but only when
    /// focus has not moved to the UPC or size box.
    /// </summary>
    private void IDLostFocus()
    {
      this.obsID.ProcessChange(ScannedItemDTO.id.Trim());
      if (ScannedItemDTO.id == "" && !this.txtUPC.Focused & !this.txtSize.Focused)
      {
        ExceptionLoggingService.Instance.WriteLog(1, "blank ID");
        AskIfMultipack();
      }
    }

    private void txtID_LostFocus(object sender, System.EventArgs e)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "frmEntry.txtID_LostFocus");
      try
      {
        txtID.BackColor = Color.White;
        if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode) return;
        LostFocusCallback = this.IDLostFocus;
        LostFocusTimer.Enabled = true;
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "frmEntry.txtID.LostFocus");
      }
    }

    /// <summary>
    /// While scanning or displaying, the quantity comes from the DTO string rather than the box.
    /// Float comparison is switched on only for that one ProcessChange and then turned off again.
    /// </summary>
    private void QtyLostFocus()
    {
      string s = ScannedItem.ParseUnitQty(ScanningOrDisplaying ? ScannedItemDTO.unit_qty_str : this.txtQty.Text);
      if (HHSConsts.CAPTURE_SEQUENCE)
      {
        ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: QtyLostFocus parsed=" + s);
      }

      this.obsUnitQty.UseFloatForComparison = ScanningOrDisplaying;
      this.obsUnitQty.ProcessChange(s);
      this.obsUnitQty.UseFloatForComparison = false;
      if (!closingWindowNoValidationMsg)
      {
        // An empty parsed quantity counts as invalid too, but a message is shown only when the
        // parser left one; the parsed text is put back into the box before it is refocused.
        if (!ScannedItemDTO.unit_qty_parsed || s == "")
        {
          if (ScannedItem.UnitQtyErrorMessage != "")
          {
            LostFocusInvalid(ScannedItem.UnitQtyErrorMessage);
            this.txtQty.Text = s;
            this.txtQty.Focus();
            this.txtQty.SelectAll();
          }
        }
      }
      if (!this.txtQty.Focused)
      {
        ScannedItemDTO.SetCalculationMode();
      }
      UnderlineCalcTarget();
    }

    private void txtQty_LostFocus(object sender, System.EventArgs e)
    {
      ExceptionLoggingService.Instance.WriteLog(5, "txtQty_LostFocus");
      if (HHSConsts.CAPTURE_SEQUENCE)
      {
        ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE a: txtQty_LostFocus dto=" + ScannedItemDTO.unit_qty_str + " box=" + this.txtQty.Text);
      }

      txtQty.BackColor = Color.White;
      if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode) return;
      ExceptionLoggingService.Instance.WriteLog(5, "txtQty_LostFocus>enabling LostFocusTimer");
      // During scanning or display the quantity is processed at once instead of through the timer.
      if (ScanningOrDisplaying)
      {
        if (HHSConsts.CAPTURE_SEQUENCE)
        {
          ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE b: txtQty_LostFocus calling QtyLostFocus");
        }
        QtyLostFocus();
      }
      else
      {
        if (HHSConsts.CAPTURE_SEQUENCE)
        {
          ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE b: txtQty_LostFocus timer enabled");
        }

        LostFocusCallback = this.QtyLostFocus;
        LostFocusTimer.Enabled = true;
      }
    }

    /// <summary>
    /// Does nothing unless extended cost is enabled. The parser is told whether the quantity or
    /// cost box now holds focus.
    /// </summary>
    private void ExtendedCostLostFocus()
    {
      if (!HHSConsts.USE_EXTENDED_COST) return;
      float q = this.ScannedItemDTO.unit_qty, c = this.ScannedItemDTO.unit_cost;

      ExceptionLoggingService.Instance.BeginAction(4, "ExtendedCostLostFocus processing parsed extended cost>text=" + txtExtendedCost.Text + " dto=" + ScannedItemDTO.extended_cost.ToString());
      obsExtendedCost.ProcessChange(ScannedItem.ParseExtendedCost(txtExtendedCost.Text,
            this.txtQty.Focused, this.txtCost.Focused));
      ExceptionLoggingService.Instance.EndAction(4, "ExtendedCostLostFocus processed parsed extended cost>text=" + txtExtendedCost.Text + " dto=" + ScannedItemDTO.extended_cost.ToString());

      ExceptionLoggingService.Instance.WriteLog(1, "ExtendedCostLostFocus<" + ScannedItemDTO.extended_cost_formatted);

      if (!closingWindowNoValidationMsg)
      {
        ExceptionLoggingService.Instance.WriteLog(5, "ExtendedCostLostFocus>extended_cost_parsed=" + ScannedItemDTO.extended_cost_parsed.ToString() +
          " ExtendedCostErrorMessage='" + ScannedItem.ExtendedCostErrorMessage + "'");
        if (!ScannedItemDTO.extended_cost_parsed && ScannedItem.ExtendedCostErrorMessage != "")
        {
          LostFocusInvalid(ScannedItem.ExtendedCostErrorMessage);
          this.txtExtendedCost.Focus();
          this.txtExtendedCost.SelectAll();
        }
        else if (ScannedItemDTO.extended_cost > 0 && ScannedItemDTO.unit_qty <= 0)
        {
          // Can't have an extended cost if qty is 0. This can occur if they're in cost calculating mode.
          this.ChangingExtendedCost = true;
          ScannedItemDTO.extended_cost = 0;
          this.txtExtendedCost.Text = ScannedItemDTO.extended_cost_formatted;
          IXTALIABeep(beepExclamation); // can't seem to use Message Boxes, which interfere with this, so sound at least.
          IXTALIABeep(beepExclamation);
          ChangingExtendedCost = false;
        }

        if (!txtExtendedCost.Focused)
        {
          ScannedItemDTO.SetCalculationMode();
        }

        UnderlineCalcTarget();
      }
    }

    /// <summary>
    /// Restores the box colour first, then queues ExtendedCostLostFocus under the same guards as
    /// the other boxes, and only when extended cost is enabled.
    /// </summary>
    private void txtExtendedCost_LostFocus(object sender, System.EventArgs e)
    {
      txtExtendedCost.BackColor = Color.White;
      if (!HHSConsts.USE_EXTENDED_COST) return;
      if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode) return;
      LostFocusCallback = this.ExtendedCostLostFocus;
      LostFocusTimer.Enabled = true;
    }


    /// <summary>
    /// Focus handling is delegated to SetGotFocusTimer; exceptions are reported rather than left to
    /// escape the event handler.
    /// </summary>
    private void txtID_GotFocus(object sender, System.EventArgs e)
    {
      try
      {
        SetGotFocusTimer(txtID);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "frmEntry.txtID.GotFocus");
      }
    }

    private void txtExtendedCost_GotFocus(object sender, System.EventArgs e)
    {
      if (!HHSConsts.USE_EXTENDED_COST) return;
      try
      {
        SetGotFocusTimer(txtExtendedCost);
      }
      catch (Exception ex)
      {
        IXTALIA.ExceptionHandler(ex, "frmEntry.txtExtendedCost.GotFocus");
      }
    }




  }
}
