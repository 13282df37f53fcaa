/*
 * Shows a dialog that edits a shared Credentials object in place: the user chooses a fetch filter
 * (a department range or an item group) and enters a user name, a password and a site. Each field
 * is wrapped in a clsObservable that keeps the control, the matching credentials property and the
 * OK button state in step, and each control event feeds its text or index back into that
 * observable. The two combo boxes share the typing logic of their combo handler classes, and
 * one-millisecond timers run follow-up work after the current event has finished. On any close
 * other than Cancel, the site, query and user settings are saved to the main database through
 * SaveCredentials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PDAClient.ComboHandlers;
using PDAClient.Models;

namespace PDAClient
    {
    /// <summary>
    /// Modal form. The constructor needs a Credentials object, which the form then changes
    /// directly, and the record type, which picks the site list and the window title.
    /// </summary>
    public class frmCredentials : Form
        {
        /// <summary>
        /// Chooses which control gets focus at the end of the constructor, after the site and
        /// item-group lists have been filled.
        /// </summary>
        public enum InitialFocus
            {
            StartDept,
            ItemGroup,
            Site,
            UserName,
            Password
            }


        /// <summary>
        /// The caller's Credentials instance. Every "set" callback and combo handler writes into
        /// it, so its fields hold the dialog's current values at all times.
        /// </summary>
        public Credentials credentials = null;
        public bool MonitorEntered = false;
        /// <summary>
        /// One observable per field. Callbacks are subscribed by name: "set" pushes the value into
        /// the control, and the other names trigger cross-field effects such as radio selection, OK
        /// enablement or list syncing.
        /// </summary>
        clsObservable UseDeptRange = null;
        clsObservable StartDept = null;
        clsObservable EndDept = null;
        clsObservable ItemGroupID = null;
        clsObservable UserName = null;
        clsObservable Password = null;
        clsObservable SiteNumber = null;
        clsObservable SerialNumber = null;
        /// <summary>
        /// Stays true until the last line of the constructor. The site combo's selection handler
        /// checks it so that it does not clear the handler's bSettingText flag during setup.
        /// </summary>
        bool bInitializing = true;
        /// <summary>
        /// True while the item-group list is being rebuilt for a newly selected site, so that the
        /// resulting selection events do not switch the radio buttons to item-group mode.
        /// </summary>
        bool bSyncingIGList = false;
        /// <summary>
        /// Set when closing starts. It is passed to both combo handlers' HandleTimer calls and
        /// checked by GotFocusTimer_Tick, so that ticks already queued do nothing once the form is
        /// going away.
        /// </summary>
        bool bClosing = false;

        /// <summary>
        /// Site list bound to cboSiteNumber. Its list index matches the combo's SelectedIndex,
        /// which is why code elsewhere indexes it with cboSiteNumber.SelectedIndex.
        /// </summary>
        public List<SiteMappingModel> SiteMappings = null;
        
        string VerifyMessage = "";
        
        frmCentral parentForm = null;
        
        /// <summary>
        /// Each handler wraps a combo box and its text timer. Its bSettingText flag marks that
        /// typed-text handling is either pending or being suppressed.
        /// </summary>
        clsCredentialsSiteComboHandler SiteNumberComboHandler;
        clsCredentialsItemGroupComboHandler ItemGroupComboHandler;

        /// <summary>
        /// Text box whose whole text is selected on the next GotFocusTimer tick. It is set by the
        /// GotFocus handlers of the four text boxes.
        /// </summary>
        TextBox TextGotFocus = null;

        private IContainer components = null;
        private Panel panelFetchParms;
        private Panel panel1;
        private RadioButton optItemGroupID;
        private RadioButton optUseDeptRange;
        private TextBox txtStartDept;
        private ComboBox cboItemGroupID;
        private Label label1;
        private TextBox txtEndDept;
        private Panel panelCredentials;
        private Panel panelLower;
        private Label label3;
        private Label label2;
        private TextBox txtPassword;
        private TextBox txtUserName;
        private ComboBox cboSiteNumber;
        private Label labelSiteNumber;
        private Label labelSerialNumber;
        private Label label5;
        private Button cmdFetchSend;
        private Button cmdCancel;
        /// <summary>
        /// All six timers use a 1 ms interval. They are one-shot deferrals that let the current UI
        /// event finish before the follow-up work runs.
        /// </summary>
        private Timer IGTextTimer;
        private Timer SNTextTimer;
        private Timer MessageTimer;
        private Timer GotFocusTimer;
        private Timer IGSelectionTimer;
        private Timer SNSelectionTimer;
        
        //-----------------------------------------------------------------------------

        public frmCredentials(frmCentral parent, Credentials creds, string message, InitialFocus initialFocus, HHSConsts.RecordTypes rectype)
            {
            // Paired with the EndAction call in frmCredentials_Closing.
            ExceptionLoggingService.Instance.BeginAction("frmCredentials");
            
            // These values are captured before any control is bound, because the combo selection
            // events fired during setup write SiteNumber, ItemGroupID and the guess fields back
            // into credentials.
            int initialSite = creds.SiteNumber;
            string initialIGID = creds.ItemGroupID;
            string initialLocationGuess = creds.location_guess;
            string initialIGGuess = creds.ig_guess;

            parentForm = parent;
            
            InitializeComponent();
            SiteNumberComboHandler = new clsCredentialsSiteComboHandler(cboSiteNumber,SNTextTimer,this);
            ItemGroupComboHandler = new clsCredentialsItemGroupComboHandler(cboItemGroupID,IGTextTimer,this);
            
            // While this flag is true, the combos' TextChanged and KeyUp handlers return early, so
            // text set by data binding does not start the typed-text timers.
            SiteNumberComboHandler.bSettingText = true; // will be reset in initialization at bottom
            ItemGroupComboHandler.bSettingText = true;
                                                   //----------------------------

            credentials = creds;
            // The message box is raised from MessageTimer_Tick rather than here, so it appears
            // once the form is running instead of inside the constructor.
            VerifyMessage = message;
            if( VerifyMessage != "" )
                MessageTimer.Enabled = true;

            // Without fetch parameters, the dept and item-group panel is hidden and everything
            // below moves up.
            if( !credentials.GetParms )
                {
                panelFetchParms.Visible = false;
                // This reads as Height -= (panel height - 3). With the designer height of 67, the
                // form shrinks by 64 while the credentials panel moves up by the full 67.
                Height -= panelFetchParms.Height - 3;
                panelCredentials.Top -= panelFetchParms.Height;
                txtUserName.Focus();

                Text = "Login";
                // For login only, the site controls are hidden. EnableOKButton also drops the site
                // requirement when LoginOnly is set.
                if( credentials.LoginOnly )
                    {
                    labelSiteNumber.Visible = false;
                    cboSiteNumber.Visible = false;
                    cmdFetchSend.Text = "Log In";
                    }
                else
                    {
                    cmdFetchSend.Text = "Send";

                    // Record types not listed here keep the "Login" title.
                    switch (rectype)
                        {
                        case HHSConsts.RecordTypes.Delivery:
                            Text = "Send Delivery";
                            break;
                        case HHSConsts.RecordTypes.Inventory:
                            Text = "Send Inventory";
                            break;
                        }
                    }
                }
            else
                {
                // This may be overridden by the initialFocus switch further down.
                txtStartDept.Focus();
                }
            //--------------------

            WindowState = FormWindowState.Maximized;

            // Read before the observables are created, because the observables' callbacks write
            // into credentials.
            string usedeptrange = credentials.UseDeptRange_str;
            // Each observable starts from the stored credentials value. The dept fields also
            // select the dept-range radio button under "Dept".
            StartDept = new clsObservable(credentials.StartDept_str );
            StartDept.subscribe("set", SetStartDept, true);
            StartDept.subscribe("Dept", SelectRadioButton, false);
            StartDept.subscribe("enableok", EnableOKButton, false);
                                                             
            EndDept = new clsObservable(credentials.EndDept_str );
            EndDept.subscribe("set", SetEndDept, true );
            EndDept.subscribe("Dept", SelectRadioButton, false );
            EndDept.subscribe("enableok", EnableOKButton, false );

            // ItemGroupID and SiteNumber hold combo indexes as strings, and "-1" means no
            // selection. Real values arrive through the combos' SelectedIndexChanged handlers once
            // the lists are bound.
            ItemGroupID = new clsObservable( "-1" );
            ItemGroupID.subscribe("set", SetItemGroupIDSelectedIndex, true );
            ItemGroupID.subscribe("Item Group", SelectRadioButton, false );
            ItemGroupID.subscribe("enableok", EnableOKButton, false );
                                                               
            UseDeptRange = new clsObservable( usedeptrange );
            UseDeptRange.subscribe("set", SetUseDeptRange, true );
            UseDeptRange.subscribe("enableok", EnableOKButton, false );


            SerialNumber = new clsObservable( credentials.SerialNumber.ToString() );
            SerialNumber.subscribe("set", SetSerialNumber, true );
            SerialNumber.subscribe("enableok", EnableOKButton, false );

            UserName = new clsObservable( credentials.UserName );
            UserName.subscribe("set", SetUserName, true );
            // Under "extract", ExtractSerialNumber refreshes the serial label from
            // credentials.SerialNumber after a user-name change.
            UserName.subscribe("extract", ExtractSerialNumber, true );
            UserName.subscribe("enableok", EnableOKButton, false );

            Password = new clsObservable( credentials.Password );
            Password.subscribe("set", SetPassword, true );
            Password.subscribe("enableok", EnableOKButton, false );

            SiteNumber = new clsObservable( "-1" );
            SiteNumber.subscribe("set", SetSiteNumberSelectedIndex, true );
            // Under "sync", a change of site rebuilds the item-group list from that site's own
            // database.
            SiteNumber.subscribe("sync", SyncItemGroupListWithSite, false );
            SiteNumber.subscribe("enableok", EnableOKButton, false );

            
            // DisplayMember and ValueMember are set before DataSource, so the binding uses them
            // from the first item onward.
            SiteMappings = DBInstance.MainDB.GetSortedLocationStations(rectype).Values.ToList();
            cboSiteNumber.DisplayMember = "display_location_station";
            cboSiteNumber.ValueMember = "site_no";
            cboSiteNumber.DataSource = SiteMappings;

            cboItemGroupID.DisplayMember = "display_item_group";
            cboItemGroupID.ValueMember = "item_group_id";
                                                          
            // Restores the saved site. location_guess is put back because the selection handler
            // has overwritten it, either clearing it or setting it from the selected item.
            if( initialSite > 0 )
                {
                cboSiteNumber.SelectedValue = initialSite;
                credentials.location_guess = initialLocationGuess;
                }

            // If the saved site matched no entry, the combo text is empty, and the first mapping
            // is selected instead.
            if (cboSiteNumber.Text == "" && SiteMappings.Count > 0)
                {
                cboSiteNumber.SelectedValue = SiteMappings[0].site_no;
                credentials.location_guess = SiteMappings[0].display_location_station;
                }

            // Index 0 is never taken as a chosen site, here or anywhere else in this form. For
            // example, a restored site at index 2 sets SiteNumber to that entry's site_no and
            // location_guess to its location_num.
            if( cboSiteNumber.SelectedIndex > 0 )
                {
                credentials.SiteNumber = (int) cboSiteNumber.SelectedValue;
                credentials.location_guess = SiteMappings[cboSiteNumber.SelectedIndex].location_num;
                }
            else if( !String.IsNullOrEmpty( initialLocationGuess ) && cboSiteNumber.Text == "" )
                {
                credentials.location_guess = initialLocationGuess;
                cboSiteNumber.Text = initialLocationGuess;
                }

            // In dept-range mode the item-group list is filled without preselecting an id or a
            // guess.
            SetItemGroupDataSource( initialSite, (credentials.UseDeptRange ? "" : initialIGID), (credentials.UseDeptRange ? "" : initialIGGuess) );


            // From here on, typing in either combo starts its text timer again.
            ItemGroupComboHandler.bSettingText = false; // resets state to what it was before SetItemGroupDataSource
            SiteNumberComboHandler.bSettingText = false; // resets state to what it was before SetItemGroupDataSource
                                                    //----------------------------------------------

            switch( initialFocus )
                {
                case InitialFocus.StartDept:
                    txtStartDept.Focus();
                    break;
                case InitialFocus.ItemGroup:
                    cboItemGroupID.Focus();
                    break;
                case InitialFocus.Site:
                    cboSiteNumber.Focus();
                    break;
                case InitialFocus.UserName:
                    txtUserName.Focus();
                    break;
                case InitialFocus.Password:
                    txtPassword.Focus();
                    break;
                default:
                    break;
                }
            
            //----------------------------------------

            UseDeptRange.ForceChange(usedeptrange);
            // Evaluated once with every observable in place. Before this point, calls could see
            // null fields and leave the button disabled.
            EnableOKButton("enableok");

            // After this, a site selection change clears the site handler's bSettingText flag.
            bInitializing = false;
        }
        //---------------------------------------------------------

        void MessageTimer_Tick(object sender, EventArgs e)
            {
            // Disabled before showing the box, so the one-shot timer does not fire again while the
            // modal box is open.
            MessageTimer.Enabled = false;
            MessageBox.Show(VerifyMessage);
            }
            
        //---------------------------------------------------------

        void frmCredentials_KeyDown(object sender, KeyEventArgs e)
            {               
            // KeyPreview is true, so Escape reaches the form from any control and closes it as
            // Cancel, which skips saving in the Closing handler.
            if( e.KeyCode == Keys.Escape )
                {
                e.Handled = true;
                DialogResult = DialogResult.Cancel;
                Close();
                return;
                }

          }
        //---------------------------------------------------------

        public void SelectRadioButton(string name)
            {
            // Selection events raised while the item-group list is rebuilt for a new site must not
            // force item-group mode.
            if( bSyncingIGList )
                return;

            // The observables pass their subscription name. "Dept" comes from the two dept fields
            // and "Item Group" from ItemGroupID.
            switch( name )
                {
                case "Dept":
                    optUseDeptRange.Checked = true;
                    break;
                case "Item Group":
                    optItemGroupID.Checked = true;
                    break;
                default:
                    break;
                }
            }
        //---------------------------------------------------------

        public void EnableOKButton( string name )
            {
            // Kept only so that a log line is written when the enabled state actually changes.
            bool oldValue = cmdFetchSend.Enabled;
            try
                {
                // Subscriptions made in the constructor can call this method before the later
                // observables or SiteMappings exist, so any null keeps the button disabled.
                if( UseDeptRange == null ||
                    StartDept == null ||
                    EndDept == null ||
                    ItemGroupID == null ||
                    UserName == null ||
                    Password == null ||
                    SiteMappings == null ||
                    SerialNumber == null )
                    {
                    cmdFetchSend.Enabled = false;
                    return;
                    }

                // With zero or one item groups, or when the site has no database, a typed or
                // guessed item group is enough. With several groups, a real list selection is
                // needed.
                List<ItemGroupModel> igs = cboItemGroupID.DataSource == null ? null : (List<ItemGroupModel>) cboItemGroupID.DataSource;
                bool multiples = igs != null && igs.Count > 1;

                // In dept mode, start and end must both be at least 2 and end must not be below
                // start: 2.00 to 99999.99 passes, while 5 to 3 fails. In item-group mode with
                // several groups, the selected index must be above 0. A non-empty user name and
                // password, a site or location guess unless LoginOnly, and a positive serial
                // number are always needed.
                cmdFetchSend.Enabled =
                    ((credentials.GetParms &&
                      ((UseDeptRange.CurrentValue_bool && StartDept.CurrentValue_float >= 2 && EndDept.CurrentValue_float >= 2 && EndDept.CurrentValue_float >= StartDept.CurrentValue_float) ||
                       (!UseDeptRange.CurrentValue_bool && (            (!multiples && !string.IsNullOrEmpty(credentials.ig_guess)) || (multiples && ItemGroupID.CurrentValue_int > 0)) )))
                    || !credentials.GetParms) &&
                    !string.IsNullOrEmpty(UserName.CurrentValue) &&
                    !string.IsNullOrEmpty(Password.CurrentValue) &&
                    (credentials.LoginOnly || credentials.SiteNumber > 0 || !string.IsNullOrEmpty(credentials.location_guess)) &&
                    SerialNumber.CurrentValue_int > 0;
                }
            catch( Exception ex )
                {
                throw ex;
                }
            finally
                {
                // Runs even when the null guard above returned early.
                if( cmdFetchSend.Enabled != oldValue )
                    ExceptionLoggingService.Instance.WriteLog( (int) ExceptionLoggingService.SeverityType.Debug, "EnableOKButton changed to " + cmdFetchSend.Enabled.ToString());
                }
            }
            

        //---------------------------------------------------------

        void SetUseDeptRange(string name)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "SetUseDeptRange>" + UseDeptRange.CurrentValue);
            // Both radio buttons are set explicitly, so the displayed mode never depends on the
            // radio group switching the other button automatically.
            optUseDeptRange.Checked = UseDeptRange.CurrentValue_bool;
            optItemGroupID.Checked = !UseDeptRange.CurrentValue_bool;
            credentials.UseDeptRange = UseDeptRange.CurrentValue_bool;
            }
        //-----------------------------------

        void optUseDeptRange_CheckedChanged(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "optUseDeptRange_CheckedChanged>" + optUseDeptRange.Checked.ToString());
            // Only this radio button handles CheckedChanged. Checking optItemGroupID unchecks this
            // one, which sends "false".
            UseDeptRange.ProcessChange(optUseDeptRange.Checked ? "true" : "false");
            }
        //---------------------------------------------------------

        void SetStartDept(string name)
            {
            txtStartDept.Text = StartDept.CurrentValue;
            // The float form goes into credentials, and the text form stays in the box.
            credentials.StartDept = StartDept.CurrentValue_float;
            }
        //-----------------------------------

        void txtStartDept_LostFocus(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "txtStartDept_LostFocus>" + credentials.StartDept_str);
            // When focus leaves, the value is resubmitted in the text form that credentials
            // produces, so the box shows the stored value and not the half-typed text.
            StartDept.ProcessChange(credentials.StartDept_str);
            }
            
        //-----------------------------------

        void txtStartDept_TextChanged(object sender, EventArgs e)
            {            
            // Every keystroke is trimmed and passed on, so OK enablement follows the typing live.
            StartDept.ProcessChange(txtStartDept.Text.Trim());
            }
            
        //---------------------------------------------------------

        void SetEndDept(string name)
            {  
            txtEndDept.Text = EndDept.CurrentValue;
            credentials.EndDept = EndDept.CurrentValue_float;
            }
        //-----------------------------------

        void txtEndDept_LostFocus(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "txtEndDept_LostFocus>" + credentials.EndDept_str);
            EndDept.ProcessChange(credentials.EndDept_str);
            }

        //-----------------------------------

        void txtEndDept_TextChanged(object sender, EventArgs e)
            {
            EndDept.ProcessChange(txtEndDept.Text.Trim());
            }

        //---------------------------------------------------------

        void SetItemGroupDataSource( int siteno, string itemgrpid, string igguess )
            {
            // Fills the item-group list only if the site has a local database. It then tries an
            // exact id, and after that a case-insensitive substring match of the guess. For
            // example, the guess "ab" against the sorted ids "XAB1" and "AB2" selects "XAB1", the
            // first id that contains "AB".
            if( SQLCEHHSDBUtils.SiteDBExists( siteno ) )
                {
                List<ItemGroupModel> groups = DBInstance.SiteDB(siteno).GetSortedItemGroups().Values.ToList();

                cboItemGroupID.DisplayMember = "display_item_group";
                cboItemGroupID.ValueMember = "item_group_id";
                cboItemGroupID.DataSource = groups;

                // An exact id match also restores the guess that belongs with it.
                if( !String.IsNullOrEmpty( itemgrpid ) )
                    {
                    cboItemGroupID.SelectedValue = itemgrpid;
                    credentials.ig_guess = igguess;
                    }

                // If the id was not found, both the selection and the guess are cleared, so no
                // earlier value lingers.
                if (cboItemGroupID.Text == "")
                    {
                    cboItemGroupID.SelectedValue = "";
                    credentials.ig_guess = "";
                    }

                // A null value means nothing is selected, and then credentials.ItemGroupID keeps
                // its earlier value.
                if (cboItemGroupID.SelectedValue != null)
                    {
                    credentials.ItemGroupID = cboItemGroupID.SelectedValue.ToString();
                    }

                if( !String.IsNullOrEmpty( igguess ) && cboItemGroupID.Text == "" )
                    {
                    string igguess2 = igguess.ToUpper();
                    foreach( var sm in groups )
                        {                        
                        if( sm.item_group_id.ToUpper().Contains( igguess2 ) )
                            {
                            // On a match, the guess becomes the full matched id.
                            igguess = sm.item_group_id;
                            credentials.ItemGroupID = sm.item_group_id;
                            cboItemGroupID.SelectedValue = sm.item_group_id;
                            break;
                            }
                        }

                    // If no entry contains the guess, it is kept as free combo text so the user
                    // can still see it and correct it.
                    if (cboItemGroupID.SelectedValue == null || String.IsNullOrEmpty( cboItemGroupID.SelectedValue.ToString() ) )
                        {
                        //--------------------------
                        // no match found
                        //--------------------------                        
                        credentials.ig_guess = igguess;
                        cboItemGroupID.Text = igguess;
                        return;
                        }
                    }
                }
            else
                {
                // With no site database there is no list. The id, or failing that the guess, is
                // shown as plain text and stored unchanged.
                cboItemGroupID.DataSource = null;
                cboItemGroupID.Text = !String.IsNullOrEmpty( itemgrpid ) ? itemgrpid : igguess;
                credentials.ItemGroupID = itemgrpid;
                credentials.ig_guess = igguess;
                }
            }
        //---------------------------------------------------------

        void SetItemGroupIDSelectedIndex(string name)
            {
            // The flag is kept and forced to true, so the TextChanged event raised by the index
            // change does not start a text timer. If typed text was pending, that work is dropped
            // and the flag is left cleared.
            bool settingText = ItemGroupComboHandler.bSettingText;
            ItemGroupComboHandler.bSettingText = true;
            if (settingText && IGTextTimer.Enabled)
                {
                IGTextTimer.Enabled = false;
                settingText = false;
                }

            cboItemGroupID.SelectedIndex = ItemGroupID.CurrentValue_int;
            ItemGroupComboHandler.bSettingText = settingText;
            // Index -1 stores an empty id. Only an index above 0 also copies the id into ig_guess.
            credentials.ItemGroupID = cboItemGroupID.SelectedIndex < 0 ? "" : (string) cboItemGroupID.SelectedValue;

            if (cboItemGroupID.SelectedIndex > 0)
                {
                credentials.ig_guess = credentials.ItemGroupID;
                }
            }
        //------------------------------------

        void cboItemGroupID_SelectedIndexChanged(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "cboItemGroupID_SelectedIndexChanged>" +
                        cboItemGroupID.SelectedIndex.ToString() + ":" + (cboItemGroupID.SelectedValue == null ? "(null}" : cboItemGroupID.SelectedValue.ToString()));

            // A list selection replaces whatever the user was typing, so the pending text timer is
            // cancelled and typing is allowed again.
            IGTextTimer.Enabled = false; // ignore any prior entries
            ItemGroupComboHandler.bSettingText = false;
            // Clears the whole-text highlight the combo leaves after a selection, once this event
            // has returned.
            IGSelectionTimer.Enabled = true;
            ItemGroupID.ProcessChange(cboItemGroupID.SelectedIndex.ToString());
            }
        //------------------------------------

        void cboItemGroupID_GotFocus(object sender, EventArgs e)
            {
            // Resets the handler's typed-prefix start, and the whole text is selected so new
            // typing replaces it.
            ItemGroupComboHandler.iStartText = 0;
            cboItemGroupID.SelectAll();
            }        
        //------------------------------------

        void cboItemGroupID_LostFocus(object sender, EventArgs e)
            {
            // if combo is reinitialized, skip out of here          
            if( cboItemGroupID.DataSource != null )
                {
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "cboItemGroupID_LostFocus>" + credentials.ItemGroupID);
                // Snaps the combo back to the stored id, discarding any text that did not resolve
                // to a selection.
                cboItemGroupID.SelectedValue = credentials.ItemGroupID;
                }
            }
        //---------------------------------------------------------

        void SNTextTimer_Tick(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int) ExceptionLoggingService.SeverityType.Trace, "SNTextTimer_Tick>HandleTimer");
            // The handler does the deferred matching of typed text. bClosing lets it skip that
            // work while the form closes.
            SiteNumberComboHandler.HandleTimer(bClosing);
            }
            
        //---------------------------------------------------------
      
        void cboSiteNumber_TextChanged(object sender, EventArgs e)
            {
            }
        //---------------------------------------------------------
        
        void cboSiteNumber_KeyUp(object sender, KeyEventArgs e)
            {
            // Enter is ignored so that confirming the value does not start a new text lookup.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
                return;

            // A lookup is already pending, or text is being set by code.
            if (SiteNumberComboHandler.bSettingText)
                return;

            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trace, "cboSiteNumber_KeyUp enabling SNTextTimer keyCode=" + e.KeyCode.ToString());

            // The flag blocks further KeyUp events from restarting the timer until the handler or
            // a selection change clears it.
            SiteNumberComboHandler.bSettingText = true;
            SNTextTimer.Enabled = true;
            }
        //------------------------------------

        void IGTextTimer_Tick(object sender, EventArgs e)
            {
            ItemGroupComboHandler.HandleTimer(bClosing);
            }
        //------------------------------------

        void cboItemGroupID_KeyUp(object sender, KeyEventArgs e)
            {
            // Covers Backspace with the caret at the start, where the text may not change and
            // TextChanged then does not fire. TextChanged handles all other edits.
            if (e.KeyCode == Keys.Back)
                {
                if (cboItemGroupID.SelectionStart == 0)
                    {
                    if (ItemGroupComboHandler.bSettingText)
                        {
                        return;
                        }

                    ItemGroupComboHandler.bSettingText = true;
                    IGTextTimer.Enabled = true;
                    }
                }
            }
        //------------------------------------

        void cboItemGroupID_TextChanged(object sender, EventArgs e)
            {
            // Ignored while text is being set by code or a lookup is already pending.
            if( ItemGroupComboHandler.bSettingText )
                return;

            ItemGroupComboHandler.bSettingText = true;
            IGTextTimer.Enabled = true;
            return;
            }
        //------------------------------------

        void SetUserName(string callbackname)
            {
            txtUserName.Text = UserName.CurrentValue;
            // credentials.UserName is set here, and the "extract" callback then reads
            // credentials.SerialNumber.
            credentials.UserName = UserName.CurrentValue;
            }
        //-------------------------------

        void ExtractSerialNumber(string name)
            {
            // A serial number of 0 puts the prompt text on the serial label in place of a number.
            if (credentials.SerialNumber == 0)
                {
                SerialNumber.ProcessChange("User Name must include Serial #");
                return;
                }

            SerialNumber.ProcessChange(credentials.SerialNumber.ToString());
            }
        //-------------------------------

        void txtUserName_TextChanged(object sender, EventArgs e)
            {
            UserName.ProcessChange(txtUserName.Text.Trim());
            }

        //---------------------------------------------------------

        void SetPassword(string name)
            {
            txtPassword.Text = Password.CurrentValue;
            credentials.Password = Password.CurrentValue;
            }
        //-------------------------------

        void txtPassword_TextChanged(object sender, EventArgs e)
            {
            // Unlike the user name, the password is not trimmed, so leading and trailing spaces
            // are kept.
            Password.ProcessChange(txtPassword.Text);
            }

        //---------------------------------------------------------

        void SetSiteNumberSelectedIndex(string name)
            {
            // Same guard pattern as SetItemGroupIDSelectedIndex: the index change is applied with
            // text handling suppressed, and any pending typed lookup is dropped.
            bool settingText = SiteNumberComboHandler.bSettingText;
            SiteNumberComboHandler.bSettingText = true;
            if (settingText && SNTextTimer.Enabled)
                {
                SNTextTimer.Enabled = false;
                settingText = false;
                }
            

            cboSiteNumber.SelectedIndex = SiteNumber.CurrentValue_int;
            SiteNumberComboHandler.bSettingText = settingText;
            // An index of 0 or below stores site 0, which EnableOKButton treats as no site unless
            // a location guess exists.
            credentials.SiteNumber = cboSiteNumber.SelectedIndex <= 0 ? 0 : (int) cboSiteNumber.SelectedValue;
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "SetSiteNumberSelectedIndex<SiteNumber=" + credentials.SiteNumber);
            }
        //-------------------------------

        void SyncItemGroupListWithSite(string name)
            {
            // Rebuilt with no id or guess, so a change of site always starts with no item group
            // chosen.
            bSyncingIGList = true;
            SetItemGroupDataSource( credentials.SiteNumber, "", "" );
            bSyncingIGList = false;
            }
        //-------------------------------

        void cboSiteNumber_SelectedIndexChanged(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "cboSiteNumber_SelectedIndexChanged from>" 
                                                        + SiteNumber.CurrentValue + " to>" 
                                                        + cboSiteNumber.SelectedIndex.ToString()
                                                        + " SNTextTimer disabled");
            // Disabled before the observable is updated, so a later timer tick cannot reapply
            // older typed text over this selection.
            SNTextTimer.Enabled = false; // at end we want to forget any previous text typed by user
            // During the constructor the flag stays set, so that bound text does not start
            // lookups.
            if( !bInitializing )
                SiteNumberComboHandler.bSettingText = false;
            SNSelectionTimer.Enabled = true;

            // For index 0 or below, the guess is cleared and ForceChange is used, so that the
            // site's callbacks run even for an empty selection. Real entries pass their
            // location_num and go through ProcessChange.
            if( cboSiteNumber.SelectedIndex <= 0  )
                {
                credentials.location_guess = "";
                SiteNumber.ForceChange(cboSiteNumber.SelectedIndex.ToString());
                }
            else
                {
                credentials.location_guess = ((SiteMappingModel) cboSiteNumber.SelectedItem).location_num;
                SiteNumber.ProcessChange(cboSiteNumber.SelectedIndex.ToString());
                }
            }
        //------------------------------------

        void cboSiteNumber_GotFocus(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Verbose, "cboSiteNumber_GotFocus SNTextTimer disabled");
            // Focus entry cancels any pending lookup and resets the typed-prefix start. The whole
            // text is selected so that typing replaces it.
            SNTextTimer.Enabled = false;
            SiteNumberComboHandler.iStartText = 0;
            cboSiteNumber.SelectAll();
            }
        //------------------------------------

        void cboSiteNumber_LostFocus(object sender, EventArgs e)
            {
            // if combo is reinitialized, skip out of here          
            if( cboSiteNumber.DataSource != null && credentials.SiteNumber > 0 )
                {
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "cboSiteNumber_LostFocus>" + credentials.SiteNumber_str);
                // Reselects the stored site so that half-typed text reverts. Index 0 leaves the
                // guess as the combo text.
                cboSiteNumber.SelectedValue = credentials.SiteNumber;
                credentials.location_guess = (cboSiteNumber.SelectedIndex > 0 ? SiteMappings[cboSiteNumber.SelectedIndex].location_num : cboSiteNumber.Text);
                ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "cboSiteNumber_LostFocus>location_guess=" + credentials.location_guess);
                }
            }
        //------------------------------------

        void SetSerialNumber(string name)
            {
            // The label's TextChanged event passes this text back into the same observable.
            labelSerialNumber.Text = SerialNumber.CurrentValue;
            }
        //-------------------------------

        void labelSerialNumber_TextChanged(object sender, EventArgs e)
            {
            // This also fires when code sets the label, so the observable always sees the
            // displayed text.
            SerialNumber.ProcessChange(labelSerialNumber.Text);
            }

        //------------------------------------------------------

        void HandleDeptKeypress( KeyPressEventArgs e, TextBox tbox )
            {
            // Allows digits, control keys, and a single '.'. For example, with "12." already
            // typed, a second '.' or a letter is swallowed.
            if(    Char.IsDigit(e.KeyChar) || 
                ( e.KeyChar == '.' && !tbox.Text.Contains('.') ) ||
                ( Char.IsControl(e.KeyChar)) 
              )
                return;

            e.Handled = true;            
            return;
            }

        //------------------------------------------------------

        void txtStartDept_KeyPress( object sender, KeyPressEventArgs e )
            {
            // Key presses are filtered only while the box has focus.
            if( !txtStartDept.Focused )
                return;

            HandleDeptKeypress( e, txtStartDept );
            }
        //------------------------

        void txtEndDept_KeyPress( object sender, KeyPressEventArgs e )
            {
            if( !txtEndDept.Focused )
                return;

            HandleDeptKeypress( e, txtEndDept );
            }
        //------------------------------------------------------

        public static void SaveCredentials(Credentials credentials)
            {
            // Saves two records: the user row, holding the login, site and guesses, and the site
            // query row, holding the dept range or item-group choice.
            UserSite user = DBInstance.MainDB.GetUserSite();
            user.ID = credentials.UserName;
            user.pword = credentials.Password;
            user.serial_no = credentials.SerialNumber.ToString();
            user.site_no_int = credentials.SiteNumber;
            user.location_guess = credentials.location_guess;
            user.ig_guess = credentials.ig_guess;
            DBInstance.MainDB.SaveUserSite(user);
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Info, "SaveCredentials>ID=" + user.ID);

            SiteQueryInfo info = new SiteQueryInfo();
            info.siteno = credentials.SiteNumber_str;
            info.sDept = credentials.StartDept_str;
            info.eDept = credentials.EndDept_str;
            info.ItemGroupID = credentials.ItemGroupID;
            // The item-group mode is stored as an int flag taken from credentials.
            info.useItemGroupID = credentials.UseItemGroupID_int;
            DBInstance.MainDB.SaveSiteQueryInfo(info);
            }
        //-------------------------------

        void frmCredentials_Closing(object sender, CancelEventArgs e)
            {
            // Set first, so that timer ticks already queued see it and return.
            bClosing = true;
            Hide();
            // A wrapper around the parent form is brought forward while this dialog hides.
            InvokableForm splash = new InvokableForm(parentForm);
            splash.Enabled = true;
            splash.Foreground();
            
            // Every timer is stopped, so that no deferred work runs against a closing form.
            IGTextTimer.Enabled = false;
            SNTextTimer.Enabled = false;
            MessageTimer.Enabled = false;
            GotFocusTimer.Enabled = false;
            IGSelectionTimer.Enabled = false;
            SNSelectionTimer.Enabled = false;

            // Cancel, either through the button or Escape, leaves the stored credentials and
            // queries as they were. Any other result saves them.
            if (DialogResult != DialogResult.Cancel)
                {
                // As elsewhere, index 0 is not a chosen site, and the location guess then keeps
                // its current value.
                SiteMappingModel site = (cboSiteNumber.SelectedIndex > 0 ? SiteMappings[cboSiteNumber.SelectedIndex] : null);
                if (site != null)
                    {
                    credentials.location_guess = site.location_num;
                    }

                SaveCredentials(credentials);
                splash.Text = IXTALIA.GetFormTitle("IXTALIA HHS", "", "");
                }
            ExceptionLoggingService.Instance.EndAction("frmCredentials");
            }

        //------------------------------------

        void frmCredentials_GotFocus(object sender, EventArgs e)
            {
            // Each time this form gains focus, the wrapped parent form is disabled so that it
            // cannot be used behind the dialog.
            InvokableForm splash = new InvokableForm(parentForm);
            splash.Enabled = false;
            }
        //------------------------------------

        void txtUserName_LostFocus(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int)ExceptionLoggingService.SeverityType.Trivial, "txtUserName_LostFocus>" + credentials.UserName);
            }

        //------------------------------------

        void txtPassword_LostFocus(object sender, EventArgs e)
            {
            ExceptionLoggingService.Instance.WriteLog((int) ExceptionLoggingService.SeverityType.Trivial, "txtPassword_LostFocus>len=" + credentials.Password.Length);
            }

        void cmdCancel_Click( object sender, EventArgs e )
            {
            ExceptionLoggingService.Instance.WriteLog( (int) ExceptionLoggingService.SeverityType.Trivial, "Cancel clicked" );
            }

        /// <summary>
        /// The button's DialogResult of OK, set in the designer, closes the form. This handler only
        /// logs.
        /// </summary>
        void cmdFetchSend_Click( object sender, EventArgs e )
            {
            ExceptionLoggingService.Instance.WriteLog( (int) ExceptionLoggingService.SeverityType.Trivial, "Fetch clicked" );
            }

        private void GotFocusTimer_Tick( object sender, EventArgs e )
            {
            // One-shot: the timer is stopped before the selection is made.
            GotFocusTimer.Enabled = false;
            if( bClosing )
                return;
            if (TextGotFocus != null)
                {
                // Done after the GotFocus event has finished, so the select-all is not undone by
                // the focus handling of the text box.
                TextGotFocus.SelectAll();
                TextGotFocus = null;
                }
            }

        /// <summary>
        /// Each text box's GotFocus handler queues it for select-all on the next tick.
        /// </summary>
        private void txtStartDept_GotFocus( object sender, EventArgs e )
            {
            TextGotFocus = txtStartDept;
            GotFocusTimer.Enabled = true;
            }

        private void txtEndDept_GotFocus( object sender, EventArgs e )
            {
            TextGotFocus = txtEndDept;
            GotFocusTimer.Enabled = true;
            }

        private void txtUserName_GotFocus( object sender, EventArgs e )
            {
            TextGotFocus = txtUserName;
            GotFocusTimer.Enabled = true;
            }

        private void txtPassword_GotFocus( object sender, EventArgs e )
            {
            TextGotFocus = txtPassword;
            GotFocusTimer.Enabled = true;
            }
          //------------------------

        private void IGSelectionTimer_Tick( object sender, EventArgs e )
            {
            // If the whole text is highlighted after a selection, the highlight is cleared and the
            // text is left intact.
            IGSelectionTimer.Enabled = false;
            if( cboItemGroupID.SelectionLength == cboItemGroupID.Text.Length )
                cboItemGroupID.SelectionLength = 0;
            }
        //------------------------

        private void SNSelectionTimer_Tick( object sender, EventArgs e )
            {
            SNSelectionTimer.Enabled = false;
            if( cboSiteNumber.SelectionLength == cboSiteNumber.Text.Length )
                cboSiteNumber.SelectionLength = 0;
            }

        //------------------------------------

        private void optUseDeptRange_KeyDown( object sender, KeyEventArgs e )
            {
            // The KeyDown of every focusable control goes through the same HHSUtils2 helper.
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }


        private void txtStartDept_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }

        private void txtEndDept_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }

        private void optItemGroupID_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }

        private void cboItemGroupID_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }

        private void txtUserName_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }

        private void txtPassword_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }

        private void cboSiteNumber_KeyDown( object sender, KeyEventArgs e )
            {
            HHSUtils2.SimulateTabPreventPaste( this, e );
            }
        //--------------------------------

        void frmCredentials_Closed( object sender, EventArgs e )
            {
            // Only when FORM_MITIGATION is set is the main form told that the dialog has closed.
            if( HHSConsts.FORM_MITIGATION )
                HHSUtils2.CloseSimulatedDialog( HHSConsts.MainForm );
            }
        //--------------------------------

        protected override void Dispose( bool disposing )
            {
            // Disposes the designer's component container, which exists only if the designer
            // created one.
            if( disposing && components != null )
                {
                components.Dispose();
                }
            base.Dispose( disposing );
            }
        //--------------------------------

        private void InitializeComponent()
            {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( frmCredentials ) );
            panelFetchParms = new Panel();
            panel1 = new Panel();
            cboItemGroupID = new ComboBox();
            label1 = new Label();
            txtEndDept = new TextBox();
            txtStartDept = new TextBox();
            optItemGroupID = new RadioButton();
            optUseDeptRange = new RadioButton();
            panelCredentials = new Panel();
            panelLower = new Panel();
            cmdCancel = new Button();
            cmdFetchSend = new Button();
            labelSerialNumber = new Label();
            label5 = new Label();
            cboSiteNumber = new ComboBox();
            labelSiteNumber = new Label();
            txtPassword = new TextBox();
            txtUserName = new TextBox();
            label3 = new Label();
            label2 = new Label();
            IGTextTimer = new Timer();
            SNTextTimer = new Timer();
            MessageTimer = new Timer();
            GotFocusTimer = new Timer();
            IGSelectionTimer = new Timer();
            SNSelectionTimer = new Timer();
            panelFetchParms.SuspendLayout();
            panel1.SuspendLayout();
            panelCredentials.SuspendLayout();
            panelLower.SuspendLayout();
            SuspendLayout();
            //
            // panelFetchParms
            //
            panelFetchParms.Controls.Add( panel1 );
            panelFetchParms.Dock = DockStyle.Top;
            panelFetchParms.Location = new Point( 0, 0 );
            panelFetchParms.Name = "panelFetchParms";
            panelFetchParms.Size = new Size( 318, 67 );
            //
            // panel1
            //
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.Controls.Add( cboItemGroupID );
            panel1.Controls.Add( label1 );
            panel1.Controls.Add( txtEndDept );
            panel1.Controls.Add( txtStartDept );
            panel1.Controls.Add( optItemGroupID );
            panel1.Controls.Add( optUseDeptRange );
            panel1.Location = new Point( 3, 3 );
            panel1.Name = "panel1";
            panel1.Size = new Size( 312, 64 );
            //
            // cboItemGroupID
            //
            cboItemGroupID.DropDownStyle = ComboBoxStyle.DropDown;
            cboItemGroupID.Font = new Font( "Courier New", 9F, FontStyle.Regular );
            cboItemGroupID.Location = new Point( 112, 33 );
            cboItemGroupID.Name = "cboItemGroupID";
            cboItemGroupID.Size = new Size( 198, 20 );
            cboItemGroupID.TabIndex = 4;
            cboItemGroupID.LostFocus += new EventHandler( cboItemGroupID_LostFocus );
            cboItemGroupID.SelectedIndexChanged += new EventHandler( cboItemGroupID_SelectedIndexChanged );
            cboItemGroupID.KeyUp += new KeyEventHandler( cboItemGroupID_KeyUp );
            cboItemGroupID.GotFocus += new EventHandler( cboItemGroupID_GotFocus );
            cboItemGroupID.KeyDown += new KeyEventHandler( cboItemGroupID_KeyDown );
            cboItemGroupID.TextChanged += new EventHandler( cboItemGroupID_TextChanged );
            //
            // label1
            //
            label1.Location = new Point( 179, 6 );
            label1.Name = "label1";
            label1.Size = new Size( 62, 20 );
            label1.Text = "End Dept";
            label1.TextAlign = ContentAlignment.TopRight;
            //
            // txtEndDept
            //
            txtEndDept.Location = new Point( 245, 5 );
            txtEndDept.Name = "txtEndDept";
            txtEndDept.Size = new Size( 64, 23 );
            txtEndDept.TabIndex = 2;
            txtEndDept.Text = "99999.99";
            txtEndDept.TextChanged += new EventHandler( txtEndDept_TextChanged );
            txtEndDept.GotFocus += new EventHandler( txtEndDept_GotFocus );
            txtEndDept.KeyDown += new KeyEventHandler( txtEndDept_KeyDown );
            txtEndDept.KeyPress += new KeyPressEventHandler( txtEndDept_KeyPress );
            txtEndDept.LostFocus += new EventHandler( txtEndDept_LostFocus );
            //
            // txtStartDept
            //
            txtStartDept.Location = new Point( 113, 5 );
            txtStartDept.Name = "txtStartDept";
            txtStartDept.Size = new Size( 64, 23 );
            txtStartDept.TabIndex = 1;
            txtStartDept.Text = "2.00";
            txtStartDept.TextChanged += new EventHandler( txtStartDept_TextChanged );
            txtStartDept.GotFocus += new EventHandler( txtStartDept_GotFocus );
            txtStartDept.KeyDown += new KeyEventHandler( txtStartDept_KeyDown );
            txtStartDept.KeyPress += new KeyPressEventHandler( txtStartDept_KeyPress );
            txtStartDept.LostFocus += new EventHandler( txtStartDept_LostFocus );
            //
            // optItemGroupID
            //
            optItemGroupID.Location = new Point( 2, 34 );
            optItemGroupID.Name = "optItemGroupID";
            optItemGroupID.Size = new Size( 112, 20 );
            optItemGroupID.TabIndex = 3;
            optItemGroupID.Text = "Item Group ID";
            optItemGroupID.KeyDown += new KeyEventHandler( optItemGroupID_KeyDown );
            //
            // optUseDeptRange
            //
            optUseDeptRange.Checked = true;
            optUseDeptRange.Location = new Point( 2, 6 );
            optUseDeptRange.Name = "optUseDeptRange";
            optUseDeptRange.Size = new Size( 112, 20 );
            optUseDeptRange.TabIndex = 0;
            optUseDeptRange.Text = "Start Dept";
            optUseDeptRange.CheckedChanged += new EventHandler( optUseDeptRange_CheckedChanged );
            optUseDeptRange.KeyDown += new KeyEventHandler( optUseDeptRange_KeyDown );
            //
            // panelCredentials
            //
            panelCredentials.Controls.Add( panelLower );
            panelCredentials.Dock = DockStyle.Top;
            panelCredentials.Location = new Point( 0, 67 );
            panelCredentials.Name = "panelCredentials";
            panelCredentials.Size = new Size( 318, 167 );
            //
            // panelLower
            //
            panelLower.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            panelLower.Controls.Add( cmdCancel );
            panelLower.Controls.Add( cmdFetchSend );
            panelLower.Controls.Add( labelSerialNumber );
            panelLower.Controls.Add( label5 );
            panelLower.Controls.Add( cboSiteNumber );
            panelLower.Controls.Add( labelSiteNumber );
            panelLower.Controls.Add( txtPassword );
            panelLower.Controls.Add( txtUserName );
            panelLower.Controls.Add( label3 );
            panelLower.Controls.Add( label2 );
            panelLower.Location = new Point( 3, 3 );
            panelLower.Name = "panelLower";
            panelLower.Size = new Size( 312, 161 );
            //
            // cmdCancel
            //
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point( 222, 125 );
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size( 72, 26 );
            cmdCancel.TabIndex = 9;
            cmdCancel.Text = "Cancel";
            cmdCancel.Click += new EventHandler( cmdCancel_Click );
            //
            // cmdFetchSend
            //
            cmdFetchSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdFetchSend.DialogResult = DialogResult.OK;
            cmdFetchSend.Enabled = false;
            cmdFetchSend.Location = new Point( 140, 125 );
            cmdFetchSend.Name = "cmdFetchSend";
            cmdFetchSend.Size = new Size( 72, 26 );
            cmdFetchSend.TabIndex = 8;
            cmdFetchSend.Text = "Fetch";
            cmdFetchSend.Click += new EventHandler( cmdFetchSend_Click );
            //
            // labelSerialNumber
            //
            labelSerialNumber.BackColor = Color.Gainsboro;
            labelSerialNumber.Location = new Point( 85, 93 );
            labelSerialNumber.Name = "labelSerialNumber";
            labelSerialNumber.Size = new Size( 232, 20 );
            labelSerialNumber.Text = "User Name must include Serial #";
            labelSerialNumber.TextChanged += new EventHandler( labelSerialNumber_TextChanged );
            //
            // label5
            //
            label5.Location = new Point( 4, 93 );
            label5.Name = "label5";
            label5.Size = new Size( 73, 20 );
            label5.Text = "Serial #";
            label5.TextAlign = ContentAlignment.TopRight;
            //
            // cboSiteNumber
            //
            cboSiteNumber.DropDownStyle = ComboBoxStyle.DropDown;
            cboSiteNumber.Font = new Font( "Courier New", 9F, FontStyle.Regular );
            cboSiteNumber.Location = new Point( 83, 63 );
            cboSiteNumber.Name = "cboSiteNumber";
            cboSiteNumber.Size = new Size( 226, 20 );
            cboSiteNumber.TabIndex = 7;
            cboSiteNumber.LostFocus += new EventHandler( cboSiteNumber_LostFocus );
            cboSiteNumber.SelectedIndexChanged += new EventHandler( cboSiteNumber_SelectedIndexChanged );
            cboSiteNumber.KeyUp += new KeyEventHandler( cboSiteNumber_KeyUp );
            cboSiteNumber.GotFocus += new EventHandler( cboSiteNumber_GotFocus );
            cboSiteNumber.KeyDown += new KeyEventHandler( cboSiteNumber_KeyDown );
            cboSiteNumber.TextChanged += new EventHandler( cboSiteNumber_TextChanged );
            //
            // labelSiteNumber
            //
            labelSiteNumber.Location = new Point( 4, 65 );
            labelSiteNumber.Name = "labelSiteNumber";
            labelSiteNumber.Size = new Size( 73, 20 );
            labelSiteNumber.Text = "Site #";
            labelSiteNumber.TextAlign = ContentAlignment.TopRight;
            //
            // txtPassword
            //
            txtPassword.Location = new Point( 84, 35 );
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size( 224, 23 );
            txtPassword.TabIndex = 6;
            txtPassword.TextChanged += new EventHandler( txtPassword_TextChanged );
            txtPassword.GotFocus += new EventHandler( txtPassword_GotFocus );
            txtPassword.KeyDown += new KeyEventHandler( txtPassword_KeyDown );
            txtPassword.LostFocus += new EventHandler( txtPassword_LostFocus );
            //
            // txtUserName
            //
            txtUserName.Location = new Point( 84, 7 );
            txtUserName.Name = "txtUserName";
            txtUserName.Size = new Size( 224, 23 );
            txtUserName.TabIndex = 5;
            txtUserName.TextChanged += new EventHandler( txtUserName_TextChanged );
            txtUserName.GotFocus += new EventHandler( txtUserName_GotFocus );
            txtUserName.KeyDown += new KeyEventHandler( txtUserName_KeyDown );
            txtUserName.LostFocus += new EventHandler( txtUserName_LostFocus );
            //
            // label3
            //
            label3.Location = new Point( 4, 37 );
            label3.Name = "label3";
            label3.Size = new Size( 73, 20 );
            label3.Text = "Password";
            label3.TextAlign = ContentAlignment.TopRight;
            //
            // label2
            //
            label2.Location = new Point( 4, 9 );
            label2.Name = "label2";
            label2.Size = new Size( 73, 20 );
            label2.Text = "User Name";
            label2.TextAlign = ContentAlignment.TopRight;
            //
            // timers
            //
            IGTextTimer.Interval = 1;
            IGTextTimer.Tick += new EventHandler( IGTextTimer_Tick );
            SNTextTimer.Interval = 1;
            SNTextTimer.Tick += new EventHandler( SNTextTimer_Tick );
            MessageTimer.Interval = 1;
            MessageTimer.Tick += new EventHandler( MessageTimer_Tick );
            GotFocusTimer.Interval = 1;
            GotFocusTimer.Tick += new EventHandler( GotFocusTimer_Tick );
            IGSelectionTimer.Interval = 1;
            IGSelectionTimer.Tick += new EventHandler( IGSelectionTimer_Tick );
            SNSelectionTimer.Interval = 1;
            SNSelectionTimer.Tick += new EventHandler( SNSelectionTimer_Tick );
            //
            // frmCredentials
            //
            AutoScaleMode = AutoScaleMode.Inherit;
            ClientSize = new Size( 318, 231 );
            Controls.Add( panelCredentials );
            Controls.Add( panelFetchParms );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon) resources.GetObject( "$this.Icon" );
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmCredentials";
            Text = "Fetch Site Data";
            Closed += new EventHandler( frmCredentials_Closed );
            GotFocus += new EventHandler( frmCredentials_GotFocus );
            Closing += new CancelEventHandler( frmCredentials_Closing );
            KeyDown += new KeyEventHandler( frmCredentials_KeyDown );
            panelFetchParms.ResumeLayout( false );
            panel1.ResumeLayout( false );
            panelCredentials.ResumeLayout( false );
            panelLower.ResumeLayout( false );
            ResumeLayout( false );
            }
        }
    }
