/*
 * Event handlers for the item entry form, covering focus, key, text and close events for its
 * fields. Most LostFocus handlers don't validate on the spot: they store a validation method in
 * LostFocusCallback and enable LostFocusTimer, while GotFocus handlers pass the field to
 * SetGotFocusTimer. Validation pushes field text into observers such as obsPackSize or obsDiscount
 * and then checks the ScannedItemDTO result. The flags closingWindowNoValidationMsg and ModalMode,
 * together with the Syncing and Changing flags, suppress messages and re-entry. Closing stops
 * every timer, requires an id whenever a UPC is present, and then saves either at once or after
 * the queued lost-focus work. The department, subdepartment and redemption combos use a
 * bSettingText flag and text timers to separate typed text from list selection.
 */
namespace PDAClient
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
	using PDAClient.Models;

	#region Description

	/// <summary>
	/// This is the main screen where all the data entry is performed.
	/// 
	/// Form Fields:
	///  id - This is the item id form field
	///  upc - This is the item upc field
	///  
	/// </summary>
	#endregion

	public partial class frmEntry : System.Windows.Forms.Form
	{
        private void EndScanCycleProfiling()
        {
        }

        /// <summary>
        /// Reaching quantity clears the global HHSConsts.InScanCycle flag and hides the input panel
        /// if it is showing. The field then goes to SetGotFocusTimer. Any exception is passed to
        /// the shared handler so it doesn't escape the event.
        /// </summary>
        private void txtQty_GotFocus(object sender, EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(1, "txtQty_GotFocus");

            try
            {
                HHSConsts.InScanCycle = false;
                if (deviceInfo.isKeyboardShown())
                {
                    SipShowIM((uint)SourceType.None);
                }
                SetGotFocusTimer(txtQty);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtQty.GotFocus");
            }
        }

        /// <summary>
        /// Records the pack size on entry so that SizeLostFocus can tell whether it changed. A
        /// current value of 0 is stored as 1, the smallest valid size. For example, an item whose
        /// size reads 0 is left unchanged at 1, compares equal on exit, and triggers no lookup.
        /// </summary>
        private void txtSize_GotFocus(object sender, EventArgs e)
        {
            try
            {
                SetGotFocusTimer(txtSize);
                oldSize = obsPackSize.CurrentValue_int;
                if (oldSize == 0)
                {
                    oldSize = 1;
                }
            }
            catch (Exception ex)
            {
                // On failure oldSize becomes 0, which lies outside 1..32767. Any pack size that
                // passes validation will therefore count as changed and can trigger the pack-size
                // lookup.
                oldSize = 0;
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtSize.GotFocus");
            }
        }

        /// <summary>
        /// Like the list and description handlers, focusing cost sets saveInv before the focus
        /// timer starts.
        /// </summary>
        private void txtCost_GotFocus(object sender, EventArgs e)
        {
            try
            {
                saveInv = true;
                SetGotFocusTimer(txtCost);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtCost.GotFocus");
            }
        }

        private void txtList_GotFocus(object sender, EventArgs e)
        {
            try
            {
                saveInv = true;             // inventory result may have changed. Save it when the form closes.
                SetGotFocusTimer(txtList);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtList.GotFocus");
            }
        }

        private void txtDesc_GotFocus(object sender, EventArgs e)
        {
            try
            {
                saveInv = true;
                SetGotFocusTimer(txtDesc);
                // The MIP input panel opens only on a real device. txtDesc_LostFocus hides it
                // again on the same condition.
                if (!deviceInfo.isEmulator())
                {
                    SipShowIM((uint)SourceType.MIP);
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtDesc.GotFocus");
            }
        }

        private void txtUPC_GotFocus(object sender, EventArgs e)
        {
            // The sequence trace is written only when HHSConsts.CAPTURE_SEQUENCE is on. The focus
            // timer is started either way.
            if (HHSConsts.CAPTURE_SEQUENCE)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "SEQUENCE: txtUPC_GotFocus");
            }

            try
            {
                SetGotFocusTimer(txtUPC);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtUPC.GotFocus");
            }
        }

		/// <summary>
		/// Unlike the other text fields, the description is processed immediately rather than
		/// through LostFocusTimer. The highlight is cleared before the guard, so the field turns
		/// white even when closing or in modal mode; in those cases the text isn't pushed to
		/// obsDescription. The log entry shows the DTO description as it stands after
		/// ProcessChange.
		/// </summary>
		private void txtDesc_LostFocus(object sender, System.EventArgs e)
		{
            txtDesc.BackColor = Color.White;

			if(closingWindowNoValidationMsg || ModalMode)
				return;

            obsDescription.ProcessChange(txtDesc.Text);
            ExceptionLoggingService.Instance.WriteLog(1, "txtDesc_LostFocus>'" + ScannedItemDTO.description + "'");

            try
            {
                if (!closingWindowNoValidationMsg && !deviceInfo.isEmulator())
                {
                    SipShowIM((uint)SourceType.None);
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtDesc.LostFocus");
            }
		}

        /// <summary>
        /// Deferred handler that txtSize_LostFocus queues on LostFocusTimer. It does nothing while
        /// a pack-size action is active or a barcode is being processed. Valid sizes run from 1 to
        /// 32767, the Int16 maximum. An out-of-range size is re-read from the text box once, and if
        /// it is still invalid the user is sent back to the field. While the form is closing, no
        /// message is shown.
        /// </summary>
        private void SizeLostFocus()
        {
            if (isPackSizeActive)
                return;

            //Only process the package size when the value has changed, if the item is found
            if (bProcessingBarcode)
                return;

            if (ScannedItemDTO.pack_size < 1 || ScannedItemDTO.pack_size > 32767)
            {
                if (!closingWindowNoValidationMsg)
                {
                    // Blank text is never pushed, and "0" is not pushed again when the size is
                    // already 0. In both cases the second range check fails. For example, typing
                    // "12" pushes "12", and if the DTO then holds 12 the check passes.
                    if (txtSize.Text != "")
                        if (ScannedItemDTO.pack_size != 0 || txtSize.Text != "0")
                            obsPackSize.ProcessChange(txtSize.Text);

                    if (ScannedItemDTO.pack_size < 1 || ScannedItemDTO.pack_size > 32767)
                    {
                        LostFocusInvalid(validPackSizeRange, MESSAGEBOX_CAPTION);
                        txtSize.Focus();
                        txtSize.SelectAll();
                        return;
                    }
                }
            }

            ExceptionLoggingService.Instance.WriteLog(5, "SizeLostFocus closing=" + closingWindowNoValidationMsg.ToString() + " oldSize=" + oldSize.ToString() + " pack_size=" + ScannedItemDTO.pack_size_str + " id=" + ScannedItemDTO.id);

            // perform the detail lookup for the alternate pack size?
            // This code assumes that the alternate pack size code has been looked up (multipack was set
            if (!closingWindowNoValidationMsg && (oldSize != ScannedItemDTO.pack_size && !ScannedItemDTO.isMultipack  ||
                                                     string.IsNullOrEmpty(ScannedItemDTO.id)))
            {
                // Reached when the form isn't closing and either the size differs from oldSize on
                // a non-multipack item or the item has no id yet; && binds tighter than ||. For
                // example, with oldSize 1, an entry of 6 and a single item, this re-runs
                // ProcessBarcode in packsize mode, and ignoreBeep is set only for that lookup.
                ignoreBeep = true;
                ProcessBarcode(LookupMode.packsize);
                ignoreBeep = false;

            }
            else if (ScannedItemDTO.isMultipack)
            {
                // A multipack item keeps the typed size as its original string and resets
                // pack_size_looked_up to 0. This branch is also taken while closing, because it
                // doesn't check closingWindowNoValidationMsg.
                ScannedItemDTO.pack_size_str_orig = txtSize.Text.Trim();
                ScannedItemDTO.pack_size_looked_up = 0;
            }
        }

        /// <summary>
        /// Always clears the highlight, then queues SizeLostFocus for LostFocusTimer. Nothing is
        /// queued if a callback is already pending, the form is closing, or a modal dialog is up,
        /// because LostFocusCallback holds only one method at a time.
        /// </summary>
        private void txtSize_LostFocus(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(5, "frmEntry.txtSize_LostFocus");

            txtSize.BackColor = Color.White;

            if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode)
                return;

            LostFocusCallback = new LostFocusDelegate(SizeLostFocus);
            LostFocusTimer.Enabled = true;
        }

        /// <summary>
        /// Enter saves through DoSave(true) and consumes the key. Any other key is left for normal
        /// handling.
        /// </summary>
        private void btnSave_KeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
        {
            try
            {
                if (args.KeyCode == Keys.Enter)
                {
                    args.Handled = true;
                    DoSave(true);
                }
                else
                    args.Handled = false;
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.btnSave.KeyDown");
            }
        }


        /// <summary>
        /// Enter is routed through the same btnClose_Click path as a mouse click, so any pending
        /// lost-focus callback is dropped the same way.
        /// </summary>
        private void btnClose_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.Handled = true;
                    this.Invoke(new EventHandler(btnClose_Click));
                }
                else
                    e.Handled = false;
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.btnClose.KeyDown");
            }
        }

		private void txtInv_TextChanged(object sender, System.EventArgs e)
		{
		}

        /// <summary>
        /// Unsubscribes the scan handler before dropping the scanner reference. Both Closing and
        /// Closed call this method, and a second call finds the reference null and does nothing.
        /// </summary>
        private void CloseScanner()
        {
            if (barcodeScanner != null)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "Closing scanner...");
                barcodeScanner.BarcodeScan -=
                    new BarcodeScanner.BarcodeScanEventHandler(
                        barcodeScanner_BarcodeScan);
                barcodeScanner = null;
                ExceptionLoggingService.Instance.WriteLog(1, "...Scanner nulled");
            }
        }

        /// <summary>
        /// Moves focus to btnSave so that the current field's LostFocus fires, unless a deferred
        /// callback is already queued. Whether one is queued is captured in bLostFocusTimer before
        /// the timers are stopped, so the deferred path below can still be chosen.
        /// </summary>
        private void frmEntry_Closing(object sender, System.ComponentModel.CancelEventArgs args)
		{
            ExceptionLoggingService.Instance.BeginAction("frmEntry_Closing");

            // force focus to commit the last bit of data
            if (!LostFocusTimer.Enabled)
                btnSave.Focus();

            // if the last event was LostFocus, the above statement doesn't yield focus changes to the desired controls
            bool bLostFocusTimer = LostFocusTimer.Enabled;

            try
            {
                // bClosing is what the department and subdepartment text timer ticks pass to
                // HandleTimer.
                bClosing = true;

                // All eight timers are stopped so that none fires on a form that is closing.
                // LostFocusTimer is restarted below only on the deferred-save path.
                DeptTextTimer.Enabled = false;
                SubDeptTextTimer.Enabled = false;
                RedemptionTextTimer.Enabled = false;
                RedemptionSelectionTimer.Enabled = false;
                DeptSelectionTimer.Enabled = false;
                SubDeptSelectionTimer.Enabled = false;
                LostFocusTimer.Enabled = false;             // we don't want to do processing this late
                GotFocusTimer.Enabled = false;

                // Once this flag is set, every check is skipped and the close proceeds. This
                // return comes before CloseScanner, although the finally block still sets bClosed.
                // The flag set on the deferred path below makes a later Closing pass take this
                // return.
                if (this.closingWindowNoValidationMsg)
                {
                    return;
                }

                // Only an item with a UPC needs saving. An empty UPC closes without saving.
                if (ScannedItemDTO.upc_code != "")
                {
                    // make sure that they have entered an id
                    if (ScannedItemDTO.id == "")
                    {
                        // A UPC without an id cancels the close and puts the user on the id field.
                        ShowEntryMessageBox("Please scan the pack single before saving.", MESSAGEBOX_CAPTION);
                        txtID.Focus();
                        args.Cancel = true;
                        return;
                    }

                    // A lost-focus callback was pending. Validation messages are turned off,
                    // DoSaveThenClear is queued to run after that callback, LostFocusTimer is
                    // restarted (it was stopped above), and this close is cancelled.
                    if (bLostFocusTimer)
                    {
                        // delay closing until lost focus event completes
                        closingWindowNoValidationMsg = true;
                        SaveAfterLostFocusCallback = new LostFocusDelegate(DoSaveThenClear);
                        LostFocusTimer.Enabled = true;
                        args.Cancel = true;
                    }
                    else
                        DoSave(false);
                }
                // Runs on both the immediate-save path and the deferred path. Setting the flag
                // afterwards makes the later lost-focus handlers and validators skip their
                // messages.
                CloseScanner();
                closingWindowNoValidationMsg = true;
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.Closing");
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("frmEntry_Closing cancel=" + args.Cancel.ToString());
                // bClosed is set only when the close goes ahead. A cancelled close leaves the form
                // usable.
                if (!args.Cancel)
                    bClosed = true;
            }
        }

        /// <summary>
        /// Marks the form closed before anything else, so the combo timer ticks return early. It
        /// then releases the scanner again, clears the persistent connection on this site's
        /// database, hides the input panel, and ends this handler's logging action and the
        /// form-wide "frmEntry" action.
        /// </summary>
        private void frmEntry_Closed(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.BeginAction("frmEntry_Closed");
            this.bClosed = true;
            try
            {
                CloseScanner();
                DBInstance.SiteDB(SiteNo).PersistentConnection = null;

                if (deviceInfo.isKeyboardShown())
                {
                    SipShowIM((uint)SourceType.None);
                }

            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry_Closed");
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("frmEntry_Closed");
                ExceptionLoggingService.Instance.EndAction("frmEntry");

                // When HHSConsts.FORM_MITIGATION is on, the simulated dialog on the main form is
                // also closed.
                if (HHSConsts.FORM_MITIGATION)
                    PDAClient.HHSUtils2.CloseSimulatedDialog(HHSConsts.MainForm);
            }
        }

        #region New Profit Margin fields

        /// <summary>
        /// A blank field pushes "" to obsMargin. Otherwise the DTO's current formatted margin is
        /// pushed, not the raw typed text. For example, "  " trims to "" and clears the margin.
        /// </summary>
        private void MarginLostFocus()
        {
            string txt = txtMgn.Text.Trim();
            obsMargin.ProcessChange( txt == "" ? "" : ScannedItemDTO.margin_formatted);
            ExceptionLoggingService.Instance.WriteLog(1, "MarginLostFocus>" + ScannedItemDTO.margin_formatted);
        }

        /// <summary>
        /// MarginColors runs before the guard, so the margin colours update even when no callback
        /// is queued.
        /// </summary>
        private void txtMgn_LostFocus(object sender, System.EventArgs e)
        {
            MarginColors();
            if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode)
                return;

            LostFocusCallback = new LostFocusDelegate(MarginLostFocus);
            LostFocusTimer.Enabled = true;
        }

        #endregion

        #region Misc Field Events

        /// <summary>
        /// The type combo is highlighted directly here and on LostFocus, without going through the
        /// focus timers.
        /// </summary>
        private void comboType_GotFocus(object sender, System.EventArgs e)
        {
            comboType.BackColor = Color.Yellow;
        }

        private void comboType_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void comboType_LostFocus(object sender, System.EventArgs e)
        {
            comboType.BackColor = Color.White;
        }

        private void txtMgn_GotFocus(object sender, System.EventArgs e)
        {
            SetGotFocusTimer(txtMgn);
        }

        #endregion

        #region Tablet Keyboard trivial optimizations

        /// <summary>
        /// Every KeyDown handler in this region hands the key to HHSUtils2.SimulateTabPreventPaste
        /// with this form.
        /// </summary>
        private void txtUPC_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtID_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtSize_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtDesc_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtExtendedCost_KeyDown(object sender, KeyEventArgs args)
        {
            // When extended cost is off, keys in that field are left untouched.
            if (!PDAClient.HHSConsts.USE_EXTENDED_COST)
                return;
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtCost_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtMgn_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtList_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        #endregion

		#region Item Entry Form Load

        /// <summary>
        /// Write-only property. It stores the type, lets EnableRedemptions update the redemption
        /// controls, and, when an item is loaded, makes redemptions count in the cost only for
        /// TrackRedemptionTypes.WithCost. If ScannedItemDTO is null, only the first two steps
        /// happen.
        /// </summary>
        public PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes TrackRedemptions
        {
            set
            {
                try
                {
                    trackRedemptionType = value;
                    EnableRedemptions();
                    if (ScannedItemDTO != null)
                        ScannedItemDTO.useRedemptionInCostCalculation =
                            trackRedemptionType == PDAClient.Models.DSDHeaderModel.TrackRedemptionTypes.WithCost;
                }
                catch (Exception ex)
                {
                    IXTALIA.ExceptionHandler(ex, "frmEntry.ChangeList.Set");
                }
            }
        }

        /// <summary>
        /// Wraps SiteNo, which frmEntry_Closed uses to find the site database whose persistent
        /// connection it clears.
        /// </summary>
        public string SiteNumber
        {
            get
            { return SiteNo; }
            set
            { SiteNo = value; }
        }

        #endregion

        #region Item Entry Form Load Aux

        #region Qty Found

        /// <summary>
        /// Shows the total quantity already recorded in CurrentWorkTable for the looked-up UPC. The
        /// total is 0 when there is no record type, no looked-up UPC, or when the sum throws. It is
        /// formatted to two decimals, so 3 shows as "3.00" and 2.5 as "2.50".
        /// </summary>
        private void SetQtyFound()
        {
            double counted = 0;

            try
            {
                if (recordType != HHSConsts.RecordTypes.None && !String.IsNullOrEmpty(ScannedItemDTO.upc_looked_up))
                {
                    counted = CurrentWorkTable.SumQuantities(ScannedItemDTO.upc_looked_up);
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.SetQtyFound");
            }

            txtQtyFound.Text = counted.ToString("0.00");
        }

        #endregion

        #endregion

        #region Cost change handling

        private void txtCost_TextChanged(object sender, System.EventArgs args)
        {
            // These guards stop the change from looping back. Text written into txtCost by the
            // extended cost, quantity or cost sync, or by this handler's own ProcessChange,
            // returns at one of these checks. Text that TextForming reports as still being formed
            // is also ignored.
            if (SyncingExtendedCost || ChangingExtendedCost)    // ignore the update caused by the extended cost calculation
                return;

            if (SyncingQty || ChangingQty)
                return;

            if (SyncingCost || ChangingCost)
                return;

            if (TextForming(txtCost.Text, true))
                return;

            // Because ChangingCost stays set during ProcessChange, any TextChanged it raises on
            // txtCost returns at the check above.
            ChangingCost = true;
            obsUnitCost.ProcessChange(txtCost.Text);
            ChangingCost = false;
        }
        #endregion

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(1, "btnClose_Click");
            // If LostFocusTimer is still enabled, frmEntry_Closing sees it and, when a UPC is
            // present, takes its deferred-save path.
            LostFocusCallback = null;       // forget the event that prompted the button
            Close();
        }

        #region Redemptions control

        private void txtRedemption_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtRedemption_KeyPress(object sender, KeyPressEventArgs args)
        {
            try
            {
                // Accepts Enter, digits, backspace (8) and DELETE_KEY, and swallows every other
                // character by marking it handled. For example, '5' is accepted and '.' is
                // rejected.
                bool valid = args.KeyChar == '\r' || Char.IsDigit(args.KeyChar) || 8 == (int)args.KeyChar || DELETE_KEY == (int)args.KeyChar;
                args.Handled = !valid;

            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtRedemption.KeyPress");
            }
        }

        private bool txtRedemption_Validating()
        {
            return true;
        }

        private void txtRedemptionAmount_GotFocus(object sender, System.EventArgs e)
        {
            try
            {
                SetGotFocusTimer(txtRedemptionAmount);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtRedemptionAmount.GotFocus");
            }
        }

        /// <summary>
        /// Deferred handler for the redemption amount. The text is parsed by
        /// ScannedItem.ParseRedemption and pushed to obsRedemption. A parse failure with a message
        /// sends the user back to the field, unless the form is closing. The error doesn't end the
        /// method, so the calculation mode and underline are still updated.
        /// </summary>
        private void RedemptionAmtLostFocus()
        {
            obsRedemption.ProcessChange(ScannedItem.ParseRedemption(txtRedemptionAmount.Text));
            ExceptionLoggingService.Instance.WriteLog(1, "RedemptionAmtLostFocus>" + ScannedItemDTO.formattedRedemption);

            // show an error message if the amount was messed up:

            if (! ScannedItemDTO.redemption_parsed  && ScannedItem.RedemptionErrorMessage != "" && ! closingWindowNoValidationMsg)    // error found during entry; user leaving the dialog
            {
                // ignore the error if the form is going to be closed (save or close button pressed)
                LostFocusInvalid(ScannedItem.RedemptionErrorMessage);
                txtRedemptionAmount.Focus();
                txtRedemptionAmount.SelectAll();
            }

            // The calculation mode is reset only once focus has left the group of cost fields, as
            // FocusOutsideCostComplex decides. UnderlineCalcTarget runs in every case.
            if (FocusOutsideCostComplex())
                ScannedItemDTO.SetCalculationMode();

            UnderlineCalcTarget();
        }

        private void txtRedemptionAmount_LostFocus(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(5, "frmEntry.txtRedemptionAmount_LostFocus");

            // The selection is cleared before the highlight is removed. The deferred queuing that
            // follows uses the same guards as the other fields.
            txtRedemptionAmount.Select(0, 0);
            txtRedemptionAmount.BackColor = Color.White;

            if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode)
                return;

            LostFocusCallback = new LostFocusDelegate(RedemptionAmtLostFocus);
            LostFocusTimer.Enabled = true;
        }

        private void txtRedemptionAmount_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        private void txtDiscount_GotFocus(object sender, System.EventArgs e)
        {
            try
            {
                SetGotFocusTimer(txtDiscount);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmEntry.txtDiscount.GotFocus");
            }
        }

        private void txtDiscount_KeyDown(object sender, KeyEventArgs args)
        {
            HHSUtils2.SimulateTabPreventPaste(this, args);
        }

        /// <summary>
        /// Works like RedemptionAmtLostFocus, but uses ParseDiscount, obsDiscount, discount_parsed
        /// and DiscountErrorMessage.
        /// </summary>
        private void DiscountLostFocus()
        {
            obsDiscount.ProcessChange(ScannedItem.ParseDiscount(txtDiscount.Text));
            ExceptionLoggingService.Instance.WriteLog(1, "DiscountLostFocus>" + ScannedItemDTO.discount_formatted);

            // show an error message if the amount was messed up:

            if (!ScannedItemDTO.discount_parsed && ScannedItem.DiscountErrorMessage != "" && !closingWindowNoValidationMsg)    // error found during entry; user leaving the dialog
            {
                // ignore the error if the form is going to be closed (save or close button pressed)
                LostFocusInvalid(ScannedItem.DiscountErrorMessage);
                txtDiscount.Focus();
                txtDiscount.SelectAll();
            }

            if (FocusOutsideCostComplex())
                ScannedItemDTO.SetCalculationMode();

            UnderlineCalcTarget();
        }

        private void txtDiscount_LostFocus(object sender, System.EventArgs e)
        {
            ExceptionLoggingService.Instance.WriteLog(5, "frmEntry.txtDiscount_LostFocus");

            txtDiscount.Select(0, 0);
            txtDiscount.BackColor = Color.White;

            if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode)
                return;

            LostFocusCallback = new LostFocusDelegate(DiscountLostFocus);
            LostFocusTimer.Enabled = true;
        }

        #endregion

        #region Save vars for printing callbacks (to overcome the exiting form), also add/reset printing

        private void btnPrint_Click(object sender, EventArgs args)
        {
            // The button stays disabled until the finally block in SaveAndPrint re-enables it,
            // which blocks a second press. On the deferred path it stays disabled until the queued
            // call runs.
            btnPrint.Enabled = false;

            // let the data form nest
            if (LostFocusTimer.Enabled)
                SaveAfterLostFocusCallback = new LostFocusDelegate(SaveAndPrint);
            else
               SaveAndPrint();
        }

        /// <summary>
        /// Saves the list price, description and UPC before DoSave, so the label is printed from
        /// these values and not from the DTO after saving.
        /// </summary>
        private void SaveKeyValsForPrinting()
        {
            curList = ScannedItemDTO.unit_list_formatted;       // save for future printing
            curDesc = ScannedItemDTO.description.Trim();
            curUPC = ScannedItemDTO.upc_code.Trim();
        }

        private void SaveAndPrint()
        {
            ExceptionLoggingService.Instance.BeginAction("SaveAndPrint");

            try
            {
                // The button is refused only when both the loaded item and the saved print values
                // lack a UPC. With no loaded item but a saved UPC, the values captured earlier are
                // printed.
                if (ScannedItemDTO.upc_code == "" && curUPC == "")
                {
                    ShowEntryMessageBox("Please enter a value in the item field", IXTALIA.GetFormTitle("", "", ""));
                    return;
                }

                if (ScannedItemDTO.upc_code != "")
                    SaveKeyValsForPrinting();
                // A label is printed only when DoSave(true) reports success. A new printer object
                // is built from the factory for each print.
                if (DoSave(true))
                {
		            PrintUtils.IBeltPrinterFactory printFactory = new PrintUtils.BeltPrinterFactory();
		            PrintUtils.IBeltPrinter print = printFactory.NewBeltPrinter();
                    print.PrintLabel(curList, curDesc, curUPC);
                }
            }
            catch (Exception ex)
            {
                // On an exception the action is ended here and again in finally, so two end
                // entries are logged.
                ExceptionLoggingService.Instance.EndAction("SaveAndPrint error");
                IXTALIA.ExceptionHandler(ex, "frmEntry.SaveAndPrint()");
            }
            finally
            {
                btnPrint.Enabled = true;
                // The finally block runs even after the early return above. It re-enables
                // printing, resets the saved print values, and returns the user to quantity with
                // its text selected.
                SetPrintVarsToDefaultVals();
                txtQty.Focus();
                txtQty.SelectAll();
                ExceptionLoggingService.Instance.EndAction("SaveAndPrint");
            }
        }

        private void frmEntry_Load(object sender, System.EventArgs e)
        {
            btnPrint.Enabled = EnablePrintButton(true);
        }

        private bool EnablePrintButton(bool enable)
        {
            PrintUtils.BeltPrinterType printerMode = PrintUtils.printerChoice;

            // Returns false when enable is false; otherwise the result depends on whether a
            // printer is chosen. For example, EnablePrintButton(true) returns false when
            // PrintUtils.printerChoice is BeltPrinterType.None.
            return !enable ? false : printerMode != PrintUtils.BeltPrinterType.None;
        }

        #endregion

        #region Dept & SubDept controls

        private void cboDept_KeyDown(object sender, KeyEventArgs e)
        {
            HHSUtils2.SimulateTabPreventPaste(this, e);
        }

        private void DeptTextTimer_Tick(object sender, EventArgs e)
        {
            // Once the form is closed or a modal dialog is up, pending typed text is not handled.
            if (bClosed || ModalMode)
                return;

            DeptComboHandler.HandleTimer(bClosing);
        }

        private void cboDept_TextChanged(object sender, System.EventArgs e)
        {
            // bSettingText works as a pending-text gate. The first edit sets it and starts the
            // timer, and later edits are ignored until it is cleared, for example by
            // cboDept_SelectedIndexChanged.
            if (DeptComboHandler.bSettingText)
                return;

            DeptComboHandler.bSettingText = true;
            DeptTextTimer.Enabled = true;       // wait for UI to handle the keys
        }

        private void cboDept_KeyUp(object sender, KeyEventArgs e)
        {
            // Only if the user is hitting the backspace key and the cursor is already at the far left
            // do we need to set the value.  There are three cases where the user could hit backspace
            // and the cursor is at position 0:
            //  -typing a new value down to nothing
            //  -attempting to delete with nothing there
            //  -there is just a single character and its selected

            //  If the user used the mouse to place the cursor at position 0 and there
            //  is still text in the box, we won't touch it
            if (e.KeyCode == Keys.Back && cboDept.SelectionStart == 0)
            {
                if (DeptComboHandler.bSettingText)
                    return;

                DeptComboHandler.bSettingText = true;
                DeptTextTimer.Enabled = true;       // wait for UI to handle the keys
            }
        }

        private void cboDept_GotFocus(object sender, System.EventArgs e)
        {
            // Resets the handler's start position and selects all the text, so typing replaces the
            // current department. The combo and its label are highlighted together.
            DeptComboHandler.iStartText = 0;
            cboDept.SelectAll();
            cboDept.BackColor = Color.Yellow;
            lblDept.BackColor = Color.Yellow;
        }

        /// <summary>
        /// Deferred check that a department is chosen from the list. With no selection the user
        /// gets a message and returns to the combo. While closing, the method does nothing.
        /// </summary>
        private void DeptLostFocus()
        {
            if (!closingWindowNoValidationMsg)
            {
                if (cboDept.SelectedIndex < 0)
                {
                    string txt = "Please select a valid department.";
                    LostFocusInvalid(txt);
                    cboDept.Focus();
                    return;
                }

                ExceptionLoggingService.Instance.WriteLog(1, "DeptLostFocus>" + ScannedItemDTO.deptonly);
            }
        }

        private void cboDept_LostFocus(object sender, System.EventArgs e)
        {
            cboDept.Select(0, 0);
            cboDept.BackColor = Color.White;
            // The label goes back to the system control colour, while the combo itself turns
            // white.
            lblDept.BackColor = SystemColors.Control;

            if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode)
                return;

            LostFocusCallback = new LostFocusDelegate(DeptLostFocus);
            LostFocusTimer.Enabled = true;
        }

        private void cboDept_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (obsDeptOnly != null)    // don't react until the compound init is through
            {
                // A real selection replaces pending typed text: the text timer is stopped and the
                // gate cleared, DeptSelectionTimer is started, and the index is pushed as a
                // string, which is "-1" when nothing is selected.
                DeptTextTimer.Enabled = false;
                DeptComboHandler.bSettingText = false;
                DeptSelectionTimer.Enabled = true;
                obsDeptOnly.ProcessChange(cboDept.SelectedIndex.ToString());
            }
        }

        private void cboSubDept_GotFocus(object sender, System.EventArgs e)
        {
            // Works like cboDept_GotFocus for the subdepartment combo and its label.
            SubDeptComboHandler.iStartText = 0;
            cboSubDept.SelectAll();
            cboSubDept.BackColor = Color.Yellow;
            lblSubDept.BackColor = Color.Yellow;
        }

        private void SubDeptLostFocus()
        {
            string txt = cboSubDept.Text.Trim();
            // Valid input is at most two characters that convert to a non-negative number. The
            // default int.MinValue makes non-numeric text fail. For example, "7" passes, "123"
            // fails on length, and "ab" and "-1" fail as negative.
            if(txt.Length > 2 || HHSUtils2.TryConvertToInt32(txt, int.MinValue) < 0)
            {
                string txt2 = "Please enter a subdepartment between 0 and 99.";

                // iSubdept is set to -1 even while closing. Only the message and the refocus are
                // skipped then.
                ScannedItemDTO.iSubdept = -1;
                if (!closingWindowNoValidationMsg)
                {
                    LostFocusInvalid(txt2);
                    cboSubDept.Focus();
                    return;
                }
            }
            else
            {
                // Setting bSettingText around the write keeps cboSubDept_TextChanged from treating
                // the formatted text as typing.
                SubDeptComboHandler.bSettingText = true;
                ScannedItemDTO.subdept = txt;
                cboSubDept.Text = ScannedItemDTO.formattedSubdept;
                SubDeptComboHandler.bSettingText = false;
                ExceptionLoggingService.Instance.WriteLog(1, "SubDeptLostFocus>" + ScannedItemDTO.formattedSubdept);
            }
        }

        private void cboSubDept_LostFocus(object sender, System.EventArgs e)
        {
            cboSubDept.Select(0, 0);
            cboSubDept.BackColor = Color.White;
            lblSubDept.BackColor = SystemColors.Control;

            //validate the numeric entry
            if (cboSubDept.SelectedIndex < 0)
            {
                if (LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode)
                    return;

                LostFocusCallback = new LostFocusDelegate(SubDeptLostFocus);
                LostFocusTimer.Enabled = true;
            }
        }

        private void cboSubDept_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back && cboSubDept.SelectionStart == 0)
            {
                if (SubDeptComboHandler.bSettingText)
                    return;

                SubDeptComboHandler.bSettingText = true;
                SubDeptTextTimer.Enabled = true;       // wait for UI to handle the keys
            }
        }

        private void cboSubDept_TextChanged(object sender, System.EventArgs e)
        {
            if (SubDeptComboHandler.bSettingText)
                return;

            SubDeptComboHandler.bSettingText = true;
            SubDeptTextTimer.Enabled = true;       // wait for UI to handle the keys
        }

        private void SubDeptTextTimer_Tick(object sender, EventArgs e)
        {
            if (bClosed || ModalMode)
                return;

            SubDeptComboHandler.HandleTimer(bClosing);
        }

        /// <summary>
        /// Loads the subdepartments for the department from the current site's database and binds
        /// them. It then selects the two-digit value, so subdepartment 5 selects "05".
        /// </summary>
        private void SetSubDeptDataSource(int dept, int subdept)
        {
            SubDeptList = DBInstance.SiteDB(DBInstance.MainDB.GetCurrentSiteNumber()).GetDepartmentSubdepts(dept.ToString());
            cboSubDept.DisplayMember = "display_subdept";
            cboSubDept.ValueMember = "sId";
            cboSubDept.DataSource = SubDeptList;
            cboSubDept.SelectedValue = subdept.ToString("00");
            ScannedItemDTO.iSubdept = subdept;

            // No match, or a selected value other than the requested code, falls back to showing
            // the DTO subdepartment as text. The timer is stopped and the gate set so this write
            // isn't taken as typing.
            if (cboSubDept.SelectedIndex < 0 || cboSubDept.SelectedValue != null &&
                cboSubDept.SelectedValue.ToString() != subdept.ToString("00"))
            {
                SubDeptComboHandler.bSettingText = true;
                SubDeptTextTimer.Enabled = false;
                cboSubDept.Text = ScannedItemDTO.subdept;
                SubDeptComboHandler.bSettingText = false;
            }
        }

        private void SyncSubDeptWithDept(string name)
        {
            // The name argument isn't used. The list is rebuilt from the DTO's current department
            // and subdepartment.
            SetSubDeptDataSource(ScannedItemDTO.iDeptOnly, ScannedItemDTO.iSubdept);
        }

        private void SyncRedemptionAmount(string name)
        {
            // A non-negative index copies that entry's amount from RedemptionsList and shows it
            // formatted. An index of -1 sets the redemption to 0 and clears the field.
            if (obsRedemptionID.CurrentValue_int >= 0)
            {
                ScannedItemDTO.redemption = RedemptionsList[obsRedemptionID.CurrentValue_int].Amount;
                txtRedemptionAmount.Text = ScannedItemDTO.formattedRedemption;
            }
            else
            {
                ScannedItemDTO.redemption = 0;
                txtRedemptionAmount.Text = "";
            }
        }

        private void SetSubDeptSelectedIndex(string name)
        {
            // Stores the gate state and the typed text, then sets the gate so the index change
            // doesn't start the text timer. A pending text timer is cancelled, and the gate is
            // restored as cleared.
            bool bPreviousState = SubDeptComboHandler.bSettingText;
            string oldText = cboSubDept.Text.Trim();
            SubDeptComboHandler.bSettingText = true;
            if (bPreviousState && SubDeptTextTimer.Enabled)
            {
                SubDeptTextTimer.Enabled = false;
                bPreviousState = false;
            }
            cboSubDept.SelectedIndex = obsSubDept.CurrentValue_int;
            // When the observer's index matches no entry, the typed text is kept as the
            // subdepartment and put back into the combo.
            ScannedItemDTO.subdept = cboSubDept.SelectedIndex < 0 ? oldText : (string)cboSubDept.SelectedValue;
            if (cboSubDept.SelectedIndex < 0)
                cboSubDept.Text = oldText;
            SubDeptComboHandler.bSettingText = bPreviousState;
        }

        private void cboSubDept_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same pattern as cboDept_SelectedIndexChanged, using the subdepartment timers and
            // obsSubDept.
            if (obsSubDept != null)    // don't react until the compound init is through
            {
                SubDeptTextTimer.Enabled = false;
                SubDeptComboHandler.bSettingText = false;
                SubDeptSelectionTimer.Enabled = true;
                obsSubDept.ProcessChange(cboSubDept.SelectedIndex.ToString());
            }
        }

        private void cboRedemptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same pattern for redemptions. The chosen redemption id is logged after it is pushed
            // to obsRedemptionID.
            if (obsRedemptionID != null)    // don't react until the compound init is through
            {
                RedemptionTextTimer.Enabled = false;
                RedemptionComboHandler.bSettingText = false;
                RedemptionSelectionTimer.Enabled = true;
                obsRedemptionID.ProcessChange(cboRedemptions.SelectedIndex.ToString());
                ExceptionLoggingService.Instance.WriteLog(5, "cboRedemptions_SelectedIndexChanged>'" + ScannedItemDTO.redemption_id_str + "'");
            }
        }

        private void cboRedemptions_GotFocus(object sender, EventArgs e)
        {
            // Works like cboDept_GotFocus for the redemption combo and its label.
            RedemptionComboHandler.iStartText = 0;
            cboRedemptions.SelectAll();
            cboRedemptions.BackColor = Color.Yellow;
            lblRedemption.BackColor = Color.Yellow;
        }

        #endregion
    }
}
