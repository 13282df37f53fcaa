using System;
using System.Drawing;
using System.Windows.Forms;

using PDAClient.Models;

namespace PDAClient
{
	public partial class frmEntry : System.Windows.Forms.Form
	{
        #region event handlers

        #region button clicks


        private void btnFind_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Scans are only suppressed when a scanner exists. This keeps a scan that arrives
                // while the Find list is open from being treated as a lookup on this form.
                if (barcodeScanner != null)
                {
                    this.bIgnoreScan = true;
                }
                string searchUpc = null;

                bool canceled = false;


                DialogResult SearchResult;
                int lineId;

                // The list is disposed before the chosen record is loaded. SelectedUpc and
                // SelectedLineId are copied out first because they are read after the dialog is
                // gone.
                using (frmList lf = new frmList(CurrentWorkTable, barcodeScanner))
                {
                    lf.Text = IXTALIA.GetFormTitle("Find", "", this.SiteNumber);
                    lf.Height = deviceInfo.GetScreenHeight();
                    SearchResult = ShowEntryDialog(lf);
                    canceled = lf.Canceled;
                    searchUpc = lf.SelectedUpc;
                    lineId = lf.SelectedLineId;
                }

                try
                {
                    // A record is loaded only when the dialog was not cancelled in any way and a
                    // UPC was actually chosen.
                    if ((canceled == false) && (SearchResult != DialogResult.Cancel) && (string.IsNullOrEmpty(searchUpc) == false))
                    {
                        SetFoundRecord(searchUpc, lineId);
                    }
                }
                catch (Exception ex)
                {
                    IXTALIA.ExceptionHandler(ex, "frmEntry.SetFoundRecord");
                }
                finally
                {
                    // Scanning is re-enabled in both finally blocks, so it resumes even if loading
                    // the record throws.
                    if (barcodeScanner != null)
                    {
                        bIgnoreScan = false;
                    }
                    // This closes the action that SetFoundRecord begins. It runs even when
                    // SetFoundRecord was never called.
                    ExceptionLoggingService.Instance.EndAction("SetFoundRecord");
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.ftnFind.Click");
            }
            finally
            {
                if (barcodeScanner != null)
                {
                    this.bIgnoreScan = false;
                }
            }
        }

        public void SetFoundRecord(string upc, int lineId)
        {
            ExceptionLoggingService.Instance.BeginAction("SetFoundRecord");

            // try to make sure event doesn't get queued and processed after this event such as may happen if
            // barcode scan took place, then this method got called via a delegate before the scan event was processed,
            // undoing our reinit
            HHSConsts.ReadNotifyPending = false;


            // The form is cleared first so no values from the previous line leak into the found
            // record.
            this.ReinitForm(true, true);

            // The DTO is marked as already looked up for this UPC before the UPC change is pushed.
            // The later checks against upc_looked_up then skip a fresh lookup of the same code.
            ScannedItemDTO.upc_looked_up = upc;
            ScannedItemDTO.code_type_looked_up = "UPC/PLU";
            this.currentLineID = lineId;

            obsUpcCode.ProcessChange(upc);
            LoadFoundRecord(this.currentLineID);
            // These flags are set after LoadFoundRecord, so a save updates the existing line
            // instead of adding a new one.
            RecordExists = true;
            editingRecord = true;

            EnableRedemptions();
            EnableListAndMargin();
            EnableCostAndDiscount();
            EnableExtendedCost();

            SetQtyFound();

            if (!this.txtQty.Focused)
            {
                this.txtQty.Focus();
                this.txtQty.SelectAll();
            }
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(1, "btnSave_Click");

            // While the lost-focus timer is pending, the field's validation has not run yet. The
            // save is queued to run after that callback instead of saving values that are still
            // stale.
            if (LostFocusTimer.Enabled)
            {
                SaveAfterLostFocusCallback = DoSaveThenClear;
            }
            else
            {
                DoSave(true);
            }
        }

        private void DoSaveThenClear()
        {
            DoSave(true);
        }
  

        public void SetTotalControlsProperties()
        {
            try
            {
                // The invoice total is captured before the work-table totals are written into the
                // DTO.
                double curTotal = ScannedItemDTO.inv_total;
                txtItemCount.Text = CurrentWorkTable.TotalItems().ToString();

                double curTot = CurrentWorkTable.TotalAmount();
                ScannedItemDTO.cur_total_str = curTot.ToString();

                txtCurTot.Text = ScannedItemDTO.formattedCurTotal;

                // Totals are compared in whole cents so float noise cannot make equal totals look
                // different. For example, 12.345 gives 1234.5 plus 0.4999, which truncates to
                // 1234, while 12.346 rounds up to 1235. Casting to long truncates toward zero, so
                // negative totals are not rounded the same way.
                long cur = (long)((ScannedItemDTO.cur_total * 100) + 0.4999f);
                long inv_tot = (long)((curTotal * 100) + 0.4999f);

                // Maroon marks the side that has reached or passed the other. When the totals
                // match, both boxes are maroon.
                if (cur == inv_tot)
                {
                    txtCurTot.BackColor = System.Drawing.Color.Maroon;
                    txtCurTot.ForeColor = System.Drawing.Color.White;

                    txtInvTotal.BackColor = System.Drawing.Color.Maroon;
                    txtInvTotal.ForeColor = System.Drawing.Color.White;
                }
                else if (cur > inv_tot)
                {
                    txtCurTot.BackColor = System.Drawing.Color.Maroon;
                    txtCurTot.ForeColor = System.Drawing.Color.White;

                    txtInvTotal.BackColor = System.Drawing.SystemColors.Control;
                    txtInvTotal.ForeColor = System.Drawing.SystemColors.ControlText;
                }
                else if (cur < inv_tot)
                {
                    txtCurTot.BackColor = System.Drawing.SystemColors.Control;
                    txtCurTot.ForeColor = System.Drawing.SystemColors.ControlText;

                    txtInvTotal.BackColor = System.Drawing.Color.Maroon;
                    txtInvTotal.ForeColor = System.Drawing.Color.White;
                }

                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.MessageEntry, "SetTotalControlsProperties " + ScannedItemDTO.formattedCurTotal + "/" + ScannedItemDTO.formattedInvTotal);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.SetTotalControlsProperties");
            }
        }

        #endregion

        #region text changed

        private void txtUPC_TextChanged(object sender, System.EventArgs e)
        {
            if (HHSConsts.CAPTURE_SEQUENCE)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: txtUPC_TextChanged>" + txtUPC.Text);
            }
            obsUpcCode.ProcessChange(this.txtUPC.Text.Trim());
        }
        #endregion



        #region combo box selection

		private void comboType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (obsCodeType != null)
			{
				obsCodeType.ProcessChange(this.comboType.SelectedIndex.ToString());
			}
		}
        #endregion

        #region other stuff

        private void SetWorkfileTotals()
        {
            try
            {
                // A line counts as a separate redemption only when tracking is SeparateLine, a
                // redemption ID is set, and the redemption is at least one cent. Anything below
                // one cent truncates to 0 and takes the ordinary path.
                if ((trackRedemptionType == DSDHeaderModel.TrackRedemptionTypes.SeparateLine)
                    && (ScannedItemDTO.redemptionID != "")
                    && (((long)(((float)(100) * ScannedItemDTO.redemption)))) != 0
                )
                {
                    // redemptions tracked as separate line items
                    CurrentWorkTable.RecalcValues(trackRedemptionType);
                }
                else
                {
                    // not a redemption
                    CurrentWorkTable.IncrementTotalItems();

                    double curQty = ScannedItemDTO.unit_qty;
                    // literally NetCost
                    double intoStoreCost = ((double)ScannedItemDTO.unit_cost) - ((double)ScannedItemDTO.discount);

                    if (trackRedemptionType == DSDHeaderModel.TrackRedemptionTypes.WithCost)
                    {
                        // this adjusts IntoStore based on config option
                        intoStoreCost = intoStoreCost + ScannedItemDTO.redemption;
                    }

                    CurrentWorkTable.AddToTotalAmount(curQty * intoStoreCost);
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.SetWorkfileTotals");
            }
        }

        private decimal ConvertToDecimalWithTwoPlaces(string valToFloat)
        {
            // A value of zero is returned as 0.00 (scale 2) without dividing. Otherwise the input
            // is read as a count of cents, so "1234" becomes 12.34.
            if (System.Convert.ToDecimal(valToFloat) == new decimal(0, 0, 0, false, 2))
            {
                return new decimal(0, 0, 0, false, 2);
            }
            else
            {
                return System.Convert.ToDecimal(valToFloat) / 100;
            }
        }

        private void UPCLostFocus()
        {
            if (HHSConsts.CAPTURE_SEQUENCE)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: UPCLostFocus>dto=" + ScannedItemDTO.upc_code);
            }
            try
            {
                obsUpcCode.ProcessChange(ScannedItemDTO.upc_code.Trim());

                if ((ScannedItemDTO.upc_code != "") && (ScannedItemDTO.upc_code != ScannedItemDTO.upc_looked_up))
                {

                    ProcessBarcode(LookupMode.upc);
                    ignoreBeep = false;
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.UPCLostFocus");
            }
        }



        private void txtUPC_LostFocus(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.MessageEntry, "frmEntry.txtUPC_LostFocus");
            txtUPC.BackColor = Color.White;

            // A single timer callback handles deferred validation. A second lost focus while it is
            // armed, or any lost focus during closing or a modal dialog, is ignored.
            if ((LostFocusTimer.Enabled == true) || (closingWindowNoValidationMsg == true) || (this.ModalMode == true))
            {
                return;
            }

            LostFocusCallback = UPCLostFocus;
            LostFocusTimer.Enabled = true;
        }

        private void barcodeScanner_BarcodeScan(object sender, BarcodeScannerEventArgs args)
        {
            ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.MessageEntry, "barcodeScanner_BarcodeScan ModalMode=" + this.ModalMode.ToString());
            // Scans are dropped while a dialog is up or while the Find list is active.
            if ((!this.ModalMode) && (!this.bIgnoreScan))
            {
                bsea = args;
                barcodeScanner_BarcodeScan1(null, null);
            }
        }


        #region barcode scanning


        private void barcodeScanner_BarcodeScan1(object sender, System.EventArgs args)
        {
            // user may have scanned without focusing, so we'll focus it for them if needed, otherwise capture
            // may occur in the wrong control
            if  ( (this.txtUPC.Focused == false) 
                &&  (this.txtID.Focused == false) 
                &&  (bsea.Data != this.ScannedItemDTO.upc_looked_up) )
            {
                this.txtUPC.Focus();
                if (this.txtUPC.Focused == false)
                {
                    // can't focus for some reason, skip processing
                    return;
                }
            }
            try
            {
                if (txtID.Focused)
                {
                    // see ReadNotify function
                    HHSConsts.ReadNotifyPending = false;
                    obsID.ProcessChange(bsea.Data);
                    IXTALIABeep(beepExclamation);
                    IXTALIABeep(beepAsterisk);
                    // Focus goes to the size box when the pack size is unset (below 1), or when
                    // the ID differs from the UPC and the pack size is still 1. A pack size of 1
                    // is cleared so the user has to enter it.
                    if ((ScannedItemDTO.pack_size < 1) || ((ScannedItemDTO.upc_code != ScannedItemDTO.id) && (ScannedItemDTO.pack_size < 2)))
                    {
                        if (ScannedItemDTO.pack_size == 1)
                        {
                            obsPackSize.ProcessChange("");
                        }
                        this.txtSize.Focus();
                    }
                    else
                    {
                        this.txtDesc.Focus();
                        this.txtDesc.SelectAll();
                    }
                }
                else
                {
                    processBarcode1(null, null);
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.barcodeScanner.BarcodeScan");
            }
        }

        private void processBarcode1(object sender, System.EventArgs e)
        {
            if (HHSConsts.CAPTURE_SEQUENCE)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE a: processBarcode1>" + bsea.Data);
            }

            // The quantity being typed is pushed into the DTO before the scan, so it is saved with
            // the current line.
            if (txtQty.Focused == true)
            {
                if (HHSConsts.CAPTURE_SEQUENCE)
                {
                    ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE b: processBarcode1 capture QTY>" +  txtQty.Text);
                }
                // force in case they click focus out, then scan, we don't want to lose the QTY before processing
                obsUnitQty.ProcessChange(this.txtQty.Text);
            }

            if (LostFocusTimer.Enabled == true)
            {
                SaveAfterLostFocusCallback = ProcessScan;
            }
            else
            {

                ProcessBarcode(LookupMode.scanned);
            }
        }

        private void ProcessScan()
        {
            ProcessBarcode(LookupMode.scanned);
        }


        private void ProcessBarcode(LookupMode lookupMode)
        {
            // This is a reentrancy guard. Observer changes made inside this method can call back
            // into it.
            if (bProcessingBarcode)
            {
                HHSConsts.ReadNotifyPending = false;
                return;
            }

            if (lookupMode == LookupMode.scanned)
            {
                // An empty scan, or a rescan of the code already looked up, does nothing.
                if ((bsea.Data == "") || (bsea.Data == ScannedItemDTO.upc_looked_up))
                {
                    HHSConsts.ReadNotifyPending = false;
                    return;
                }
            }

            bProcessingBarcode = true;

            if (lookupMode == LookupMode.scanned)
            {
                HHSConsts.InScanCycle = true;
            }

            ExceptionLoggingService.Instance.BeginAction("ProcessBarcode lookupMode=" + lookupMode.ToString());
            // see ReadNotify function for reasoning behind this
            HHSConsts.ReadNotifyPending = false;
            try
            {
                if (closingWindowNoValidationMsg == false)
                {
                    bool SentPrompt = false;

                    // only prompt if not blank (prevent possible reentrance)
                    // also only prompt if data entered in fields
                    if ((ScannedItemDTO.IsValid == false) && ScannedItemDTO.hasChanged)
                    {
                        IXTALIABeep(beepExclamation); IXTALIABeep(beepExclamation);

                        // if not looked up, we send them back to the form to either say DA or press Cancel,
                        // but if we did cancel we return a dto with the original values (which we don't want to
                        // save as is because all the values are valid but there would be changes to save if
                        // the user thought by cancelling they could get back to entering their data)
                        if (ScannedItemDTO.LookedUp == false)
                        {   // DA
                            obsUpcCode.ForceChange(
                                ScannedItemDTO.code_type_looked_up == upcpluCodeType
                                    ? ScannedItemDTO.upc_looked_up
                                    : ScannedItemDTO.vendor_upc);
                            obsPackSize.ForceChange(ScannedItemDTO.pack_size_looked_up > 0
                                ? ScannedItemDTO.pack_size_looked_up.ToString() : "");
                            return;
                        }
                    }

                    // just an "empty" check basically because the form shouldn't even be in a state where no pack size
                        
                    if (ScannedItemDTO.CanSave)
                    
                    {
                        // Leaving the pack size field saves only when something changed. Scans and
                        // UPC lookups always save a line that can be saved.
                        if ((lookupMode != LookupMode.packsize) || (ScannedItemDTO.hasChanged))
                        {
                            ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.MessageEntry, "ProcessBarcode>DoSave lookupMode=" + lookupMode.ToString());
                            DoSave(false);
                            SentPrompt = true;
                        }
                        // once we save we either clear the form, in which case we lose everything, or
                        // we try to do a lookup (such as pressing tab/enter from vendor upc, in which case
                        // we need to preserve certain values

                        // if we'll be doing a lookup, save previous data because the lookup may clear the form (on error),
                        // and we're going to want to repopulate some of the values before going back in, since we're not saving
                        // as we're looking up
                        // current = the new one entered that may or may not be same as last one saved


                    }

                    // regardless of valid, save these to see if we want to default the packsize to the upc entered
                    // a UPC of only several digits may be a packsize (even though this field is validated, it's believe
                    // that the returns hopper will likely contain PLUs).

                    // 2015.10.01 BUG 31714
                    // pretty sure this note (^^^) was not accurate because even before the change (to check length greater than 4),
                    // entry of the value in the packsize field and tab off it would set the packsize to what was in the packsize field,
                    // so never mind, check for upc lengths
                    // something we added, it looks like, to prevent dual lookups, is checking the packsize 'empty' text and if they are looking each other up,
                    // break out (since they'll recurse)            
                    string current_upc = ScannedItemDTO.upc_code.Trim();
                    int upc_length = current_upc.Length;
                    // Only codes shorter than 5 characters are parsed as a possible pack size.
                    // Longer codes give 0, which disables defaulting further down.
                    int current_upc_i = (upc_length < 5) ? HHSUtils2.TryConvertToInt32(current_upc) : 0;

                    int current_ui = ScannedItemDTO.pack_size;
                    string current_upc_looked_up = ScannedItemDTO.upc_looked_up;

                    if (lookupMode == LookupMode.scanned)
                    {
                        if (HHSConsts.CAPTURE_SEQUENCE)
                        {
                            ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ProcessBarcode changing UPC to " + bsea.Data + " from box=" + txtUPC.Text + " dto=" + ScannedItemDTO.upc_code);
                        }
                        obsUpcCode.ProcessChange(bsea.Data);
                    }

                    if (ScannedItemDTO.code_type == "Vendor")
                    {
                        ScannedItemDTO.vendor_upc = ScannedItemDTO.upc_code;
                    }

                    // normally looked_up will get cleared on upc entry, but in some other scenarios we need to clear it as well
                    switch (lookupMode)
                    {
                        case LookupMode.scanned:
                            if (ScannedItemDTO.upc_looked_up != "")
                            {
                                // block recursive lookup by way of the 'id changed' code from breaking out our sequential lookups in processBarcode
                                obsPackSize.ProcessChange("");   // we are doing this a lot, should pass the change in another parameter for better control on recursion
                            }
                            break;
                        case LookupMode.upc:
                            obsPackSize.ProcessChange("");
                            break;
                        case LookupMode.packsize:
                            break;
                        default:
                            break;
                    }

                    // The DTO already holds a looked-up item, so the captured pack size is put
                    // back and no new lookup is made.
                    if (ScannedItemDTO.LookedUp == true)
                    {
                        obsPackSize.ProcessChange(current_ui.ToString());

                        if (String.IsNullOrEmpty(ScannedItemDTO.id))
                        {
                            // Should only get to the new item code if DA was selected at prompt
                            AskIfMultipack();
                        }
                        else if ((ScannedItemDTO.IsNew == false) || (txtDesc.Focused == false))
                        {
                            // if the type is 'id' we won't set the focus unless this is an update
                            // because setting the focus to the desc on DA will lose the packsize
                            // for these
                            if (txtQty.Focused == false)
                            {
                                if (HHSConsts.CAPTURE_SEQUENCE)
                                {
                                    ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ProcessBarcode selecting QTY");
                                }
                                this.txtQty.Focus();
                                this.txtQty.SelectAll();
                            }
                        }
                        return;
                    }

                    // A short numeric scan on a blank form defaults the pack size to that number.
                    if (   (lookupMode == LookupMode.scanned) 
                        && (ScannedItemDTO.code_type == upcpluCodeType) 
                        && current_upc_i > 0 
                        && current_upc_looked_up == "" 
                        && txtUPC.Focused)
                    {
                        obsPackSize.ProcessChange(current_upc_i.ToString());

                    }
                    

                    // After a save, the quantity or the whole form is reset so the saved line's
                    // values are not carried into the next lookup.
                    if (SentPrompt)
                    {
                        // The UPC and pack size are captured before ClearForm so they can be
                        // restored for the lookup that follows.
                        var prev_upc_code = ScannedItemDTO.upc_code;
                        var prev_packsize = ScannedItemDTO.pack_size;

                        if (lookupMode == LookupMode.scanned)
                        {
                            if (HHSConsts.CAPTURE_SEQUENCE)
                            {
                                ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ProcessBarcode set qty=0.00");
                            }
                            // we don't want this value to stick around in case it is not carried forward by a subsequent control (such as the 0 qty shortenting logic)), qty will
                            // then get populated from the textbox by whatever reads it, we prevent: qty: 1.00, pack: two enters, moved to vendor, re-enter, qty: 2.00
                            // we want qty valid for pack, maybe not for upc since we may have just moved from an invalid upc to an unknown pack into the vendor field and back again
                            this.obsUnitQty.ForceChange("0.00");
                        }
                        else
                        {
                            ClearForm();
                        }

                        // ClearForm shouldn't be doing this as of 9/11/15
                        SetTotalControlsProperties();

                        if (lookupMode != LookupMode.scanned)
                        {
                            // if not scanned, these will have been wiped after prompt sent in ClearForm call
                            obsUpcCode.ProcessChange(prev_upc_code);
                            obsPackSize.ProcessChange(prev_packsize.ToString());
                        }

                    }

                    DoLookup(lookupMode);
                }


            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.processBarcode");
            }
            finally
            {
                // The guard and the scan-cycle flag are always released, even when the lookup
                // throws. Otherwise every later scan would be ignored.
                bProcessingBarcode = false;
                HHSConsts.InScanCycle = false;
                ExceptionLoggingService.Instance.EndAction("ProcessBarcode " + ScannedItemDTO.upc_code + "/" + ScannedItemDTO.pack_size_str );
            }
        }
        
        #endregion


		#endregion

        #region display logic

        private void EnableExtendedCost()
        {
            if (HHSConsts.USE_EXTENDED_COST)
            {
                // Extended cost is enabled only for a delivery record whose item has been looked
                // up and is in a state that can continue.
                if ((ScannedItemDTO == null) || (string.IsNullOrEmpty(ScannedItemDTO.upc_looked_up)) || (!ScannedItemDTO.CanContinue))
                {
                    this.txtExtendedCost.Enabled = false;
                }
                else
                {
                    if (this.recordType == HHSConsts.RecordTypes.Delivery)
                    {
                        this.txtExtendedCost.Enabled = true;
                    }
                    else
                    {
                        this.txtExtendedCost.Enabled = false;
                    }

                }

            }
        }

        private void EnableCostAndDiscount()
        {
            if (this.ScanningOrDisplaying == true)
            {
                return;
            }

            if ((ScannedItemDTO == null) || (string.IsNullOrEmpty(ScannedItemDTO.upc_looked_up)) || (!ScannedItemDTO.CanContinue))
            {
                this.txtDiscount.Enabled = false;
                this.txtCost.Enabled = false;
            }
            else
            {
                // Cost and discount are editable on deliveries, and on new items of any record
                // type.
                if ((this.recordType == HHSConsts.RecordTypes.Delivery) || this.ScannedItemDTO.new_item_bool)
                {
                    this.txtDiscount.Enabled = true;
                    this.txtCost.Enabled = true;
                }
                else
                {
                    this.txtDiscount.Enabled = false;
                    this.txtCost.Enabled = false;
                }
            }
        }



        private void EnableDescription()
        {
            this.txtDesc.Enabled = ScannedItemDTO.ValidNewItem;
        }

        private void EnableDept()
        {
            this.cboDept.Enabled = ScannedItemDTO.ValidNewItem;
            this.cboSubDept.Enabled = ScannedItemDTO.ValidNewItem;
        }

        private void EnableListAndMargin()
        {
            try
            {

                ExceptionLoggingService.Instance.BeginAction(ExceptionLoggingService.SeverityNum.interfunctionData, "EnableListAndMargin");
                if (this.ScanningOrDisplaying == true)
                {
                    return;
                }

                if (this.recordType == HHSConsts.RecordTypes.Delivery)
                {
                    // When list changes are always allowed, list and margin open for any looked-up
                    // item that is not an expense department.
                    if (  changeList == DSDHeaderModel.ChangeListTypes.Always
                        && !(this.cboDept.SelectedItem is PDAClient.Models.ExpenseModel)
                        && ( ScannedItemDTO != null && !String.IsNullOrEmpty(ScannedItemDTO.upc_looked_up)) )
                    {
                        this.txtList.Enabled = (ScannedItemDTO == null || ScannedItemDTO.CanContinue);
                        this.txtMgn.Enabled = (ScannedItemDTO == null || ScannedItemDTO.CanContinue);
                        ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.interfunctionData, "Change list always and etc...");
                    }
                    else
                    {
                        // Otherwise they open only for new items, or when a cost change was made
                        // under the CostChange setting.
                        if (  ScannedItemDTO != null
                            && ( ScannedItemDTO.IsNew ||  ScannedItemDTO.new_item_bool  || ( changeList == DSDHeaderModel.ChangeListTypes.CostChange &&  ScannedItemDTO.unit_cost_changed ) )
                            && !(this.cboDept.SelectedItem is PDAClient.Models.ExpenseModel) )
                        {
                            this.txtList.Enabled = ScannedItemDTO.CanContinue;
                            this.txtMgn.Enabled = ScannedItemDTO.CanContinue;
                        }
                        else
                        {
                            this.txtList.Enabled = false;
                            this.txtMgn.Enabled = false;
                        }
                        ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.interfunctionData, "Not change list always or etc...");
                    }
                }
                else if  (!(cboDept.SelectedItem is ExpenseModel)
                    && ( ScannedItemDTO != null && (ScannedItemDTO.IsNew || ScannedItemDTO.new_item_bool) )
                    && ( ScannedItemDTO == null || ScannedItemDTO.CanContinue ) )
                {
                    this.txtList.Enabled = (ScannedItemDTO == null || ScannedItemDTO.CanContinue);
                    this.txtMgn.Enabled = (ScannedItemDTO == null || ScannedItemDTO.CanContinue);
                }
                else
                {
                    this.txtList.Enabled = false;
                    this.txtMgn.Enabled = false;
                }

                if (HHSConsts.CAPTURE_SEQUENCE)
                {
                    ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: EnableListAndMargin list enabled=" + this.txtList.Enabled.ToString() + " displaying=" + this.bDisplayingLookupResults.ToString());
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction(ExceptionLoggingService.SeverityNum.interfunctionData, "EnableListAndMargin");
            }
        }

        private void EnableRedemptions()
        {
            /// If they can save then enable note: ctrl.enable must have dto.CanContinue rather than vise versa
            if ((ScannedItemDTO == null || string.IsNullOrEmpty(ScannedItemDTO.upc_looked_up) || cboDept.DataSource == null || cboDept.SelectedItem is PDAClient.Models.ExpenseModel || !ScannedItemDTO.CanContinue) )
            {
                txtRedemptionAmount.Enabled = false;
                cboRedemptions.Enabled = false;
            }
            else if(recordType == HHSConsts.RecordTypes.Delivery)
            {
                bool bAllow = 
                    (
                        (DeliveryDTO != null
                            && DeliveryDTO.new_item_bool
                    )
                    || (trackRedemptionType == DSDHeaderModel.TrackRedemptionTypes.SeparateLine
                        || trackRedemptionType == DSDHeaderModel.TrackRedemptionTypes.WithCost)
                    );

                txtRedemptionAmount.Enabled = bAllow;
                cboRedemptions.Enabled = bAllow;
            }
            else
            {
                bool newItm = InventoryDTO != null && InventoryDTO.new_item_bool;
                txtRedemptionAmount.Enabled = newItm;
                cboRedemptions.Enabled = newItm;
            }
        }

        #endregion
        private void ResetDTO(bool bClearAll)
        {
            ScannedItemDTO.ClearForLookup();
            // With no departments loaded, the reset uses an empty account ID instead of indexing
            // into an empty list.
            ScannedItemDTO.ResetValues(bClearAll, DeptList.Count == 0 ? "" : DeptList[0].account_id);
        }


        private void SetQtyFocus()
        {
            if (!txtQty.Focused)
            {
                if (HHSConsts.CAPTURE_SEQUENCE)
                {
                    ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ReinitForm selecting QTY");
                }
                this.txtQty.Focus();
                this.txtQty.SelectAll();
            }
        }


        private void ReinitForScan()
        {
            ResetDTO(false);
            txtDiscount.Text = "0.00";
            txtMgn.Text = "";
            obsRedemption.ForceChange("");
            // An ID of -2 is the same reset value that ReinitForm uses for the redemption ID.
            obsRedemptionID.ForceChange("-2");
            obsUnitCost.ResetCurrentValue();
            obsUnitList.ResetCurrentValue();

            SetQtyFocus();
            RecordExists = false;

            FoundRedem = 0;
            FoundRedemQty = 0;
            FoundRedemID = String.Empty;

            oldSize = 0;
        }

        private void ReinitForm(bool bClearAll, bool bFocusQty)
        {
            ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.SeverityNum.MessageEntry, "ReinitForm clear all=" + bClearAll.ToString());
            if (HHSConsts.CAPTURE_SEQUENCE)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ReinitForm bClearAll=" + bClearAll.ToString() + " bFocusQty=" + bFocusQty.ToString());
            }
            try
            {
                ResetDTO(bClearAll);

                UnderlineCalcTarget();

                obsDescription.ForceChange("");
                obsDiscount.ForceChange("0.00");
                obsID.ForceChange("");
                obsRedemption.ForceChange("");
                obsRedemptionID.ForceChange("-2");
                obsUnitCost.ForceChange("0.00");
                obsUnitList.ForceChange("0.00");

                // A partial reinit keeps the quantity, UPC and pack size. A full reinit clears
                // them, and the pack size goes back to 1.
                if (bClearAll)
                {
                    if (HHSConsts.CAPTURE_SEQUENCE)
                    {
                        ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: ReinitForm set qty=0.00");
                    }
                    obsUnitQty.ForceChange("0.00");
                }
                obsMargin.ForceChange("");
                if (bClearAll)
                {
                    obsUpcCode.ForceChange("");
                }
                if (bClearAll)
                {
                    obsPackSize.ForceChange("1");
                }
                if (bFocusQty)
                {
                    SetQtyFocus();
                }
                FoundRedem = 0;
                FoundRedemQty = 0;
                FoundRedemID = String.Empty;

                oldSize = 0;

                txtDesc.Enabled = false;
                cboDept.Enabled = false;
                cboSubDept.Enabled = false;
                txtID.Enabled = false;
                txtSize.Enabled = true;

                txtQtyFound.Text = "0.00";

                RecordExists = false;

                // While a scan or a display is in progress, the field enabling is skipped, because
                // it would act on a DTO that is only partly filled.
                if (!this.ScanningOrDisplaying)
                {
                    EnableRedemptions();
                    EnableListAndMargin();
                    EnableCostAndDiscount();
                    EnableExtendedCost();
                }
                else if (bClearAll)
                {
                    EnableContinuation("ReinitFormEnableContinuation");
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.ReinitForm");
            }
        }

        #endregion
	}
}
