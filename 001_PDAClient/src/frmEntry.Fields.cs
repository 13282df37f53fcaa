/*
 * Keeps the entry form's text boxes, redemption combo box and the ScannedItemDTO in step with one
 * another. User edits go from TextChanged handlers to the matching obs object's ProcessChange, and
 * the Set methods copy each obs CurrentValue back into its box and the DTO. Shared Syncing and
 * Changing flags make handlers return early while another change is in progress. Lost-focus
 * checks, select-all on focus and combo selection clean-up are deferred to timer ticks, and every
 * tick returns early while ModalMode is set. That flag is raised while ShowEntryMessageBox or
 * ShowEntryDialog is open.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using PDAClient.Models;
using Symbol.Barcode;

namespace PDAClient
{
	//Scanned item entry page
	public partial class frmEntry : System.Windows.Forms.Form
	{
		protected enum LookupMode 
		{
			scanned,
			upc,
			packsize
		}

		/// <summary>
		/// Runs from LostFocusTimer_Tick, not directly from the LostFocus event. Typed text that
		/// matches no list entry leaves SelectedIndex at -1, so the user is warned and focus goes
		/// back to the combo.
		/// </summary>
		private void RedemptionLostFocus()
		{
			if ( ! closingWindowNoValidationMsg )
			{
				if ( cboRedemptions.SelectedIndex < 0 && cboRedemptions.Text.Trim() != "" )
				{
					LostFocusInvalid( "Please select a valid redemption." );
					cboRedemptions.Focus();
				}
				// The calculation mode is reset only once focus has left the cost fields, and the
				// labels are underlined again afterwards so they show the new mode.
				if ( FocusOutsideCostComplex() )
				{
					ScannedItemDTO.SetCalculationMode();
				}
				UnderlineCalcTarget();
			}
		}

		private void cboRedemptions_LostFocus(object sender, System.EventArgs e)
		{
			cboRedemptions.Select(0,0);
			cboRedemptions.BackColor = Color.White;
			lblRedemption.BackColor = SystemColors.Control;
			// If the timer is already armed, a callback is already waiting, so it is not replaced.
			// Closing and modal states skip validation entirely.
			if ( LostFocusTimer.Enabled || closingWindowNoValidationMsg || ModalMode )
			{
				return;
			}
			LostFocusCallback = new LostFocusDelegate(RedemptionLostFocus);
			LostFocusTimer.Enabled = true;
		}
		private void cboRedemptions_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Due to a platform bug, surpress txt cleared if null SelectionStart 
			if ( e.KeyCode == Keys.Back && cboRedemptions.SelectionStart == 0 )
			{
				// Backspace at caret 0 is routed through the same deferred text handling as
				// TextChanged. The bSettingText guard stops a second timer start while one is
				// pending.
				if ( RedemptionComboHandler.bSettingText )
				{
					return;
				}
				RedemptionComboHandler.bSettingText = true;
				RedemptionTextTimer.Enabled = true;
			}
		}

		// Due to a platform bug, comboboxes cannot call their BeginUpdate() and EndUpdate() methods
		// The combobox handlers alter flags that disable other behavior

		private void SetRedemptionSelectedIndex(string name)
		{
			// bSettingText is forced on while the combo is written, so cboRedemptions_TextChanged
			// ignores the programmatic change. The earlier value is restored on both exits.
			bool bSave = RedemptionComboHandler.bSettingText;
			RedemptionComboHandler.bSettingText = true;
			// A pending typed-text timer is cancelled here because the value being set replaces
			// the typed text. The flag is then restored to false rather than left on.
			if ( bSave && RedemptionTextTimer.Enabled )
			{
				RedemptionTextTimer.Enabled = false;
				bSave = false;
			}
			// Both an empty value and any id below -1 clear the combo and normalise the obs value
			// to "-1".
			if ( obsRedemptionID.CurrentValue_int < HHSUtils2.TryConvertToInt32( "-1" ) || obsRedemptionID.CurrentValue == "" )
			{
				cboRedemptions.SelectedValue = "";
				obsRedemptionID.ProcessChange( "-1" );
				cboRedemptions.Text = "";
				RedemptionComboHandler.bSettingText = bSave;
				return;
			}
			// The obs value is used directly as the list index. A value of -1 leaves the combo
			// with no selection.
			cboRedemptions.SelectedIndex = obsRedemptionID.CurrentValue_int;
			RedemptionComboHandler.bSettingText = bSave;
			// Don't call SetRedemption, will create a value loop
			ScannedItemDTO.redemptionID           = cboRedemptions.SelectedIndex < 0? "": (string)cboRedemptions.SelectedValue;
			// With no selection, the id string falls back to the typed combo text, while
			// redemptionID is left empty.
			ScannedItemDTO.redemption_id_str   = cboRedemptions.SelectedIndex < 0? cboRedemptions.Text.Trim(): (string)cboRedemptions.SelectedValue ;
		}
		
		private void cboSubDept_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			HHSUtils2.SimulateTabPreventPaste( this, e );
		}

		private void cboRedemptions_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			HHSUtils2.SimulateTabPreventPaste( this, e );
		}

		private void cboRedemptions_TextChanged(object sender, System.EventArgs e)
		{
			if ( RedemptionComboHandler.bSettingText )
			{
				return;
			}
			RedemptionComboHandler.bSettingText = true;
			RedemptionTextTimer.Enabled = true;
		}

		private void RedemptionTextTimer_Tick(object sender, System.EventArgs e)
		{
			if ( bClosed || ModalMode )
			{
				return;
			}
			// bClosing is passed through so the handler can tell whether the form is being closed.
			// The bClosed check above stops all handling once the form is closed.
			RedemptionComboHandler.HandleTimer( bClosing );
		}

		// Text Handlers

		private void SetPackSize( string name )
		{
			// Must check package size mitigation - while keying pack size
			// is setting not to empty
			if ( ! PackSizeKeying )
			{
				// While txtSize_KeyPress is pushing a keyed value, the box text is left alone,
				// because the pending keystroke has not yet been applied to it. The DTO is still
				// updated.
				this.txtSize.Text = obsPackSize.CurrentValue;
			}
			// The name argument is not read by this method or the Set methods below; each one
			// copies its obs CurrentValue into its box and the DTO.
			ScannedItemDTO.pack_size = obsPackSize.CurrentValue_int;
		}

		private void SetID(string name)
		{
			this.txtID.Text = obsID.CurrentValue;
			ScannedItemDTO.id = obsID.CurrentValue;
		}

		private void SetUPC(string name)
		{
			this.txtUPC.Text = obsUpcCode.CurrentValue;
			ScannedItemDTO.upc_code = obsUpcCode.CurrentValue;
		}

		private void SetDescription(string name)
		{
            // Do not limit description here.
            // The system can handle longer descriptions, the user can
            // copy longer descriptions and they may be desirable to enter.

			this.txtDesc.Text = obsDescription.CurrentValue;
			// Only the DTO copy is trimmed; the box keeps the text exactly as entered.
			ScannedItemDTO.description = obsDescription.CurrentValue.Trim();
		}

		private void SetUnitCost( string name )
		{
			this.txtCost.Text = obsUnitCost.CurrentValue;
			ScannedItemDTO.unit_cost_str = obsUnitCost.CurrentValue;
			// List and margin are enabled again only for changes made outside scanning or display.
			if ( ! ScanningOrDisplaying )
			{
				if ( HHSConsts.CAPTURE_SEQUENCE )
				{
					ExceptionLoggingService.Instance.WriteLog( 1, "SEQUENCE: SetUnitCost not scanning (do enable)" );
				}
				EnableListAndMargin();
			}
		}

		private void SetUnitList( string name )
		{
			this.txtList.Text = obsUnitList.CurrentValue;
			ScannedItemDTO.unit_list_str = obsUnitList.CurrentValue;
		}

		private void SetUnitQty( string name )
		{
			this.txtQty.Text = obsUnitQty.CurrentValue;
			ScannedItemDTO.unit_qty_str = obsUnitQty.CurrentValue;
		}

		private void SetExtendedCost( string name ) 
		{
			ExceptionLoggingService.Instance.WriteLog( 5,  "SetExtendedCost>" + obsExtendedCost.CurrentValue );
			// When extended cost is turned off, the value is logged but nothing is copied to the
			// box or the DTO.
			if ( ! HHSConsts.USE_EXTENDED_COST )
			{
				return;
			}
			this.txtExtendedCost.Text = obsExtendedCost.CurrentValue;
			ScannedItemDTO.extended_cost_str = obsExtendedCost.CurrentValue;
		}

		private void SetMargin(string name)
		{
			this.txtMgn.Text = obsMargin.CurrentValue;
			ScannedItemDTO.margin_str = obsMargin.CurrentValue;
			// Colours are recalculated after each write because MarginColors reads both the box
			// text and the DTO margin.
			MarginColors();
		}

		private void SetRedemption(string name)
		{
			this.txtRedemptionAmount.Text = obsRedemption.CurrentValue;
			ScannedItemDTO.redemption_str = obsRedemption.CurrentValue;
		}

		private void SetDiscount(string name)
		{
			this.txtDiscount.Text = obsDiscount.CurrentValue;
			ScannedItemDTO.discount_str = obsDiscount.CurrentValue;
		}

		// Text changed handlers:
		// These should only handle user, *not* programmatical changes

		private void txtID_TextChanged(object sender, System.EventArgs e)
		{
			obsID.ProcessChange( this.txtID.Text );
		}

		private void txtDesc_TextChanged(object sender, System.EventArgs e)
		{
			obsDescription.ProcessChange( this.txtDesc.Text );
		}

		private bool TextForming( string text, bool bAllowEmpty )
		{
			// Returns true for text that is still being formed and should not be processed yet.
			// Empty text counts only when bAllowEmpty is false. Text starting with "." counts
			// while it converts to zero: ".0" returns true, but ".5" converts to 0.5 and returns
			// false.
			text = text.Trim();
			if ( text == "" && ! bAllowEmpty )
			{
				return true;
			}
			if ( text.StartsWith( "." ) )
			{
				double val = HHSUtils2.TryConvertToDouble( text );
				return val == 0;
			}
			return false;
		}

		private void txtQty_TextChanged(object sender, System.EventArgs e)
		{
			ExceptionLoggingService.Instance.WriteLog( 5, "txtQty_TextChanged>'" + this.txtQty.Text 
				+ "' SyncingQty=" + SyncingQty.ToString() 
				+ " SyncingExtendedCost=" + SyncingExtendedCost.ToString() 
				+ " SyncingCost=" + SyncingCost.ToString() 
				+ " ChangingExtendedCost=" + ChangingExtendedCost.ToString() 
				);
			if ( HHSConsts.CAPTURE_SEQUENCE )
			{
				ExceptionLoggingService.Instance.WriteLog( 1, "SEQUENCE a: txtQty_TextChanged>" + this.txtQty.Text );
			}
			// Any sync or change already running on quantity, unit cost or extended cost blocks
			// this handler, so a write-back made by that work is not processed again as a user
			// edit.
			if ( SyncingQty )
			{
				return;
			}
			if ( ChangingQty )
			{
				return;
			}
			if ( SyncingCost )
			{
				return;
			}
			if ( ChangingCost )
			{
				return;
			}
			if ( SyncingExtendedCost )
			{
				return;
			}
			if ( ChangingExtendedCost )
			{
				return;
			}
			// Empty text is allowed here, so clearing the quantity is still passed to obsUnitQty.
			if ( TextForming( txtQty.Text, true ) )
			{
				return;
			}
			// ChangingQty stays set while ProcessChange runs, so txtExtendedCost_TextChanged and
			// this handler return early for any text written during it.
			ChangingQty = true;
			ExceptionLoggingService.Instance.WriteLog( 5, "txtQty_TextChanged ProcessChange" );
			if ( HHSConsts.CAPTURE_SEQUENCE )
			{
				ExceptionLoggingService.Instance.WriteLog( 1, "SEQUENCE b: txtQty_TextChanged>" + this.txtQty.Text );
			}
			obsUnitQty.ProcessChange( this.txtQty.Text );
			ChangingQty = false;
		}

		private void txtDiscount_TextChanged(object sender, System.EventArgs e)
		{
			// Empty text is not forwarded, so an emptied discount box leaves the obs value as it
			// was.
			if ( TextForming( txtDiscount.Text, false ) )
			{
				return;
			}
			obsDiscount.ProcessChange( this.txtDiscount.Text );
		}

		private void txtRedemptionAmount_TextChanged(object sender, System.EventArgs e)
		{
			if ( TextForming( txtRedemptionAmount.Text, false ) )
			{
				return;
			}
			obsRedemption.ProcessChange( this.txtRedemptionAmount.Text );
		}

		private void txtMgn_TextChanged(object sender, System.EventArgs e)
		{
			if ( SyncingMargin )
			{
				return;
			}
			if ( TextForming( txtMgn.Text, false ) )
			{
				return;
			}
			// SyncingMargin blocks re-entry into this handler while obsMargin processes the edit.
			SyncingMargin = true;
			obsMargin.ProcessChange( this.txtMgn.Text );
			SyncingMargin = false;
		}

		private void txtList_TextChanged(object sender, System.EventArgs e)
		{
			if ( SyncingList )
			{
				return;
			}
			if ( TextForming( txtList.Text, false ) )
			{
				return;
			}
			// SyncingList does the same job for the list price box.
			SyncingList = true;
			obsUnitList.ProcessChange( this.txtList.Text );
			SyncingList = false;
		}

		private void txtExtendedCost_TextChanged(object sender, System.EventArgs e)
		{
			// These guards mirror txtQty_TextChanged, so only one of quantity, unit cost and
			// extended cost is driven by the user at any one time.
			if ( ! HHSConsts.USE_EXTENDED_COST )
			{
				return;
			}
			if ( SyncingExtendedCost )
			{
				return;
			}
			if ( ChangingExtendedCost )
			{
				return;
			}
			if ( SyncingQty )
			{
				return;
			}
			if ( ChangingQty )
			{
				return;
			}
			if ( SyncingCost )
			{
				return;
			}
			if ( ChangingCost )
			{
				return;
			}
			if ( TextForming( txtExtendedCost.Text, true ) )
			{
				return;
			}
			ChangingExtendedCost = true;
			// The DTO's extended_cost is logged before and after ProcessChange, which shows the
			// value it derived.
			ExceptionLoggingService.Instance.BeginAction( 4, "txtExtendedCost_TextChanged processing change>txt=" + txtExtendedCost.Text + " dto=" + ScannedItemDTO.extended_cost.ToString() );
			obsExtendedCost.ProcessChange( this.txtExtendedCost.Text );
			ExceptionLoggingService.Instance.EndAction ( 4, "txtExtendedCost_TextChanged processed change<txt=" + txtExtendedCost.Text + " dto=" + ScannedItemDTO.extended_cost.ToString() );
			ChangingExtendedCost = false;
		}

		// Key intercepting - stop invalid text from influencing
		// Many other key handlers can influence the text change events, so we have to stop them before

		private void txtCost_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Backspace (8) and DELETE_KEY are always allowed. For other keys, the text the box
			// would hold after the key is checked, and Handled = true drops the key.
			if ( txtCost.Focused && e.KeyChar != 8 && e.KeyChar != DELETE_KEY )
			{
				e.Handled  = ! ScannedItem.CanInsertInCalcField( HHSUtils2.PreviewText( txtCost, e ), txtCost.SelectionStart, true );
				if ( e.Handled )
				{
					IXTALIABeep( beepExclamation );
				}
			}
		}

		private void txtList_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ( txtList.Focused && e.KeyChar != 8 && e.KeyChar != DELETE_KEY )
			{
				e.Handled  = ! ScannedItem.CanInsertInCalcField( HHSUtils2.PreviewText( txtList, e ), txtList.SelectionStart, true );
				if ( e.Handled )
				{
					IXTALIABeep( beepExclamation );
				}
			}
		}

		// Charset handlers

		private void txtSize_TextChanged(object sender, System.EventArgs e)
		{
			obsPackSize.ProcessChange( this.txtSize.Text );
		}

		private void txtSize_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// The preview is taken before validation, because it is needed again below to push the
			// change.
			string newValue = HHSUtils2.PreviewText( txtSize, e );
			if ( txtSize.Focused )
			{
				e.Handled = ! ScannedItem.ValidatePackSize( newValue );
			}
			if ( e.Handled )
			{
				IXTALIABeep( beepExclamation );
				return;
			}
			// Need to prevent scanning invalid pack sizes
			// Cannot trap in text changed, and or just data
			if ( txtSize.Focused && newValue != obsPackSize.CurrentValue )
			{
				// A keyed pack size is pushed straight away so a scan cannot use a stale value. A
				// new value of "1" is skipped unless the current size is above 1. For example,
				// backspacing "12" to "1" is pushed, but typing "1" into an empty box is not.
				if ( newValue != "1" || obsPackSize.CurrentValue_int > 1 )
				{
					ExceptionLoggingService.Instance.WriteLog( 5, "txtSize_KeyPress>obsPackSize.ProcessChange text=" + newValue 
						+ " current pksz=" + obsPackSize.CurrentValue_int.ToString() );
					// PackSizeKeying stops SetPackSize from overwriting txtSize while the key is
					// still pending.
					PackSizeKeying = true;
					obsPackSize.ProcessChange( newValue );
					PackSizeKeying = false;
				}
			}
		}

		private void txtUPC_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ( txtUPC.Focused )
			{
				e.Handled = ! ScannedItem.ValidateUpcCode( HHSUtils2.PreviewText( txtUPC, e ) );
			}
			if ( e.Handled )
			{
				IXTALIABeep( beepExclamation );
				// A rejected key always beeps; the message box appears only once
				// ScannedItem.InvalidUpcCount exceeds 1.
				if ( ScannedItem.InvalidUpcCount > 1 )
				{
					ShowEntryMessageBox( ScannedItem.UpcCodeErrorMessage );
				}
			}
		}

		private void txtDiscount_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ( txtDiscount.Focused && e.KeyChar != 8 && e.KeyChar != DELETE_KEY )
			{
				e.Handled  = ! ScannedItem.CanInsertInCalcField( HHSUtils2.PreviewText( txtDiscount, e ), txtDiscount.SelectionStart, true );
				if ( e.Handled )
				{
					IXTALIABeep( beepExclamation );
				}
			}
		}

		private void txtRedemptionAmount_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ( txtRedemptionAmount.Focused && e.KeyChar != 8 && e.KeyChar != DELETE_KEY )
			{
				e.Handled  = ! ScannedItem.CanInsertInCalcField( HHSUtils2.PreviewText( txtRedemptionAmount, e ), txtRedemptionAmount.SelectionStart, true );
				if ( e.Handled )
				{
					IXTALIABeep( beepExclamation );
				}
			}
		}

		private void txtMgn_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ( txtMgn.Focused )
			{
				// Unlike the cost fields, the margin box also validates backspace and delete.
				e.Handled = ! ScannedItem.ValidateMargin( HHSUtils2.PreviewText( txtMgn, e ) );
			}
			if ( e.Handled )
			{
				IXTALIABeep( beepExclamation );
			}
		}

		private void txtQty_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Typing into quantity before the got-focus tick cancels that tick, so the select-all
			// and highlight do not fall on the keystroke just entered.
			if ( GotFocusTimer.Enabled && TextGotFocus == txtQty )
			{
				TextGotFocus = null;
				GotFocusTimer.Enabled = false;
			}
			if ( txtQty.Focused && e.KeyChar != 8 && e.KeyChar != DELETE_KEY )
			{
				e.Handled  = ! ScannedItem.CanInsertInCalcField( HHSUtils2.PreviewText( txtQty, e ), txtQty.SelectionStart, true );
				if ( e.Handled )
				{
					IXTALIABeep( beepExclamation );
				}
			}
		}

		private void txtExtendedCost_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ( ! HHSConsts.USE_EXTENDED_COST )
			{
				return;
			}
			// Nothing is validated when extended cost is turned off, and the earlier return leaves
			// e.Handled false.
			if ( txtExtendedCost.Focused && e.KeyChar != 8 && e.KeyChar != DELETE_KEY )
			{
				string newValue = HHSUtils2.PreviewText( txtExtendedCost, e );
				e.Handled  = ! ScannedItem.CanInsertInCalcField( newValue, txtExtendedCost.SelectionStart, true );
				if ( e.Handled )
				{
					IXTALIABeep( beepExclamation );
				}
			}
		}

		// GotFocus, LostFocus, and ChangedFocus handlers

		private delegate void LostFocusDelegate();
		private void LostFocusTimer_Tick(object sender, System.EventArgs e)
		{
			ExceptionLoggingService.Instance.WriteLog( 5, "LostFocusTimer_Tick" );
			try
			{
				// The timer is disabled first, so each arming runs the callbacks once.
				LostFocusTimer.Enabled = false;
				if ( bClosed || ModalMode )
				{
					return;
				}
				// Each callback is copied and cleared before it is called. Field validation runs
				// before the deferred save.
				if ( LostFocusCallback != null )
				{
					LostFocusDelegate del = LostFocusCallback;
					LostFocusCallback = null;
					del();
				}
				if ( SaveAfterLostFocusCallback != null )
				{
					LostFocusDelegate del = SaveAfterLostFocusCallback;
					ExceptionLoggingService.Instance.WriteLog( 5, "LostFocusTimer_Tick>calling SaveAfterLostFocusCallback" );
					SaveAfterLostFocusCallback = null;
					del();
					// The form closes only after the deferred save has run.
					if ( closingWindowNoValidationMsg )
					{
						Close();
					}
				}
			}
			catch( Exception ex )
			{
				throw ex;
			}
			finally
			{
				// Both callbacks are cleared on every exit, including the early return, so a
				// pending validation or save is dropped rather than run later.
				LostFocusCallback = null;
				SaveAfterLostFocusCallback = null;
			}
		}

		//Color change for when the text boxes are disabled
		private void txtID_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtID.BackColor = this.txtID.Enabled == true ? SystemColors.Window : SystemColors.Control;
		}

		private void txtMgn_EnabledChanged(object sender, System.EventArgs e)
		{
			MarginColors();
		}
		
		private void MarginColors()
		{
			if ( txtMgn.Focused )
			{
				txtMgn.BackColor = Color.Yellow;
				txtMgn.ForeColor = Color.Black;
			}
			else
			{
				// When not focused and enabled: an empty box or null DTO gives the normal window
				// colour; a positive list price with a positive margin gives light green; anything
				// else gives red. For example, list 2.00 with margin 0 shows red. A disabled box
				// gets the control colour.
				this.txtMgn.BackColor = this.txtMgn.Enabled == true? ScannedItemDTO == null || txtMgn.Text == ""? SystemColors.Window : ScannedItemDTO.unit_list > 0 && ScannedItemDTO.margin > 0? Color.FromArgb(192, 255, 192) : Color.Red: SystemColors.Control;
				// White text is used only on the red background.
				this.txtMgn.ForeColor = this.txtMgn.Enabled == true && this.txtMgn.BackColor == Color.Red? Color.White: SystemColors.WindowText;
			}
		}

		private void txtRedemptionAmount_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtRedemptionAmount.BackColor = this.txtRedemptionAmount.Enabled == true ? SystemColors.Window : SystemColors.Control;
		}

		private void txtDesc_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtDesc.BackColor = this.txtDesc.Enabled == true ? SystemColors.Window : SystemColors.Control;
			// "NEW ITEM" descriptions are drawn in red. When disabled, the text colour equals the
			// disabled back colour.
			this.txtDesc.ForeColor = this.txtDesc.Enabled == true ? (this.ScannedItemDTO != null && this.ScannedItemDTO.description == "NEW ITEM" ? Color.Red: SystemColors.WindowText) : SystemColors.Control;
		}

		private void txtCost_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtCost.BackColor = this.txtCost.Enabled == true? SystemColors.Window : SystemColors.Control;
		}

		private void cboDept_EnabledChanged(object sender, System.EventArgs e)
		{
			// An enabled department combo stays yellow while it has focus.
			cboDept.BackColor = cboDept.Enabled == true? cboDept.Focused? Color.Yellow : SystemColors.Window : SystemColors.Control;
		}

		private void cboSubDept_EnabledChanged(object sender, System.EventArgs e)
		{
			cboSubDept.BackColor = cboSubDept.Enabled == true? SystemColors.Window : SystemColors.Control;
		}

		private void SetGotFocusTimer(TextBox txt)
		{
			if ( ! ModalMode )
			{
				// Select-all and highlight are deferred to GotFocusTimer_Tick; in modal mode
				// nothing is scheduled.
				TextGotFocus = txt;
				GotFocusTimer.Enabled = true;
			}
		}

		private void GotFocusTimer_Tick(object sender, System.EventArgs e)
		{
			GotFocusTimer.Enabled = false;
			if ( bClosing || ModalMode )
			{
				return;
			}
			if ( TextGotFocus != null )
			{
				TextGotFocus.SelectAll();
				// The margin box takes its colours from MarginColors instead of plain yellow, so
				// the focused state is applied there.
				if ( TextGotFocus == txtMgn )
				{
					MarginColors();
				}
				else
				{
					TextGotFocus.BackColor = Color.Yellow;
				}
				TextGotFocus = null;
			}
		}

		private void txtDiscount_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtDiscount.BackColor = this.txtDiscount.Enabled == true ? SystemColors.Window : SystemColors.Control;
		}

		private void txtList_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtList.BackColor = this.txtList.Enabled == true? SystemColors.Window : SystemColors.Control;
		}

		private void RedemptionSelectionTimer_Tick(object sender, System.EventArgs e)
		{
			RedemptionSelectionTimer.Enabled = false;
			if ( bClosed || ModalMode )
			{
				return;
			}
			// The selection is collapsed only when it spans the whole text; a partial selection is
			// left as it is.
			if ( this.cboRedemptions.SelectionLength == this.cboRedemptions.Text.Length )
			{
				this.cboRedemptions.SelectionLength = 0;
			}
		}

		private void DeptSelectionTimer_Tick(object sender, System.EventArgs e)
		{
			DeptSelectionTimer.Enabled = false;
			if ( bClosed || ModalMode )
			{
				return;
			}
			if ( this.cboDept.SelectionLength == this.cboDept.Text.Length )
			{
				this.cboDept.SelectionLength = 0;
			}
		}

		private void SubDeptSelectionTimer_Tick(object sender, System.EventArgs e)
		{
			SubDeptSelectionTimer.Enabled = false;
			if ( bClosed || ModalMode )
			{
				return;
			}
			if ( this.cboSubDept.SelectionLength == this.cboSubDept.Text.Length )
			{
				this.cboSubDept.SelectionLength = 0;
			}
		}

		private DialogResult ShowEntryMessageBox(string msg)
		{
			ExceptionLoggingService.Instance.BeginAction( "ShowMessageBox=" + msg );
			// ModalMode holds HHSConsts.FORM_MITIGATION while the box is open, so timer ticks
			// return early, and it is reset to false afterwards.
			ModalMode = HHSConsts.FORM_MITIGATION;
			DialogResult result = MessageBox.Show(msg);
			ExceptionLoggingService.Instance.EndAction( "ShowMessageBox" );
			ModalMode = false;
			return result;
		}

		private DialogResult ShowEntryMessageBox(string msg, string caption)
		{
			ExceptionLoggingService.Instance.BeginAction( "ShowMessageBox=" + msg );
			ModalMode = HHSConsts.FORM_MITIGATION;
			DialogResult result = MessageBox.Show(msg, caption);
			ExceptionLoggingService.Instance.EndAction( "ShowMessageBox" );
			ModalMode = false;
			return result;
		}

		private DialogResult ShowEntryMessageBox(string msg, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			ExceptionLoggingService.Instance.BeginAction( "ShowMessageBox=" + msg );
			ModalMode = HHSConsts.FORM_MITIGATION;
			DialogResult result = MessageBox.Show(msg, caption, buttons, icon, defaultButton);
			ExceptionLoggingService.Instance.EndAction( "ShowMessageBox" );
			ModalMode = false;
			return result;
		}

		private DialogResult ShowEntryDialog(Form frm)
		{
			ExceptionLoggingService.Instance.BeginAction( "ShowEntryDialog>" + frm.Name );
			try
			{
				ModalMode = HHSConsts.FORM_MITIGATION;
				DialogResult result = frm.ShowDialog();
				ModalMode = false;
				return result;
			}
			catch (Exception)
			{
				// The exception is rethrown unchanged. The finally block still logs the end of the
				// action when ShowDialog throws.
				throw;
			}
			finally
			{
				ExceptionLoggingService.Instance.EndAction( "ShowEntryDialog>" + frm.Name );
			}
		}

		private void txtExtendedCost_EnabledChanged(object sender, System.EventArgs e)
		{
			this.txtExtendedCost.BackColor = this.txtExtendedCost.Enabled == true ? SystemColors.Window : SystemColors.Control;
			this.txtExtendedCost.ForeColor = this.txtExtendedCost.Enabled == true ? Color.Black : SystemColors.WindowText;
			// Enabling or disabling extended cost can change which label is underlined.
			UnderlineCalcTarget();
		}

		private enum UnderlineMode
		{
			None,
			UnitCost,
			ExtCost,
			Qty,
			Default
		}

		private void UnderlineCalcTarget()
		{
			// The underline applies only when extended cost is in use. The DTO flags are checked
			// in order: unit cost, then extended cost, then quantity, and extended cost is the
			// default.
			if ( ! HHSConsts.USE_EXTENDED_COST )
			{
				return;
			}
			if ( ScannedItemDTO.UnitCostCalculated )
			{
				// CurrentUnderlineMode caches the last mode, so fonts are rebuilt only when the
				// mode changes.
				if ( CurrentUnderlineMode != UnderlineMode.UnitCost )
				{
					CurrentUnderlineMode = UnderlineMode.UnitCost;
					UnderlineLabel( lblExtendedCost, false );
					UnderlineLabel( lblCost, true );
					UnderlineLabel( lblQty, false );
				}
			}
			else if ( ScannedItemDTO.ExtCostCalculated )
			{
				if ( CurrentUnderlineMode != UnderlineMode.ExtCost )
				{
					CurrentUnderlineMode = UnderlineMode.ExtCost;
					UnderlineLabel( lblExtendedCost, true );
					UnderlineLabel( lblCost, false );
					UnderlineLabel( lblQty, false );
				}
			}
			else if ( ScannedItemDTO.QtyCalculated )
			{
				if ( CurrentUnderlineMode != UnderlineMode.Qty )
				{
					CurrentUnderlineMode = UnderlineMode.Qty;
					UnderlineLabel( lblExtendedCost, false );
					UnderlineLabel( lblCost, false );
					UnderlineLabel( lblQty, true );
				}
			}
			else
			{
				if ( CurrentUnderlineMode != UnderlineMode.Default )
				{
					CurrentUnderlineMode = UnderlineMode.Default;
					UnderlineLabel( lblExtendedCost, true );
					UnderlineLabel( lblCost, false );
					UnderlineLabel( lblQty, false );
				}
			}
		}

		private void UnderlineLabel( Label lbl, bool bUnderline )
		{
			// Hidden labels are skipped, so a label that becomes visible later keeps the font it
			// had.
			if ( ! lbl.Visible )
			{
				return;
			}
			try
			{
				if ( bUnderline )
				{
					// A new Font is built with the underline bit set or cleared. The other style
					// bits are kept, so bold stays bold.
					lbl.Font = new Font( lbl.Font.Name, lbl.Font.Size, lbl.Font.Style | FontStyle.Underline );
				}
				else
				{
					lbl.Font = new Font( lbl.Font.Name, lbl.Font.Size, lbl.Font.Style & ~FontStyle.Underline );
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
