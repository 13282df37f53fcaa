/*
 * Implements combo box type-ahead shared by the handler subclasses: when the timer fires,
 * HandleTimer takes the text typed before the caret, finds a matching entry by ID or display text,
 * and rewrites the combo to that entry with the caret after the typed part. Subclasses supply the
 * data through the abstract members, and the scan relies on GetDataSourceCount running before
 * SetCurrent. Index iMinEntries - 1 acts as the default entry, chosen when the list has choices
 * but the text is empty or unmatched.
 */
using System.Windows.Forms;

namespace PDAClient
{
    using ComboHandlers;
    using System;

    /// <summary>
    /// Summary description for clsComboHandler.
    /// </summary>
    public abstract class clsComboHandler : clsComboHandlerInterface
    {
        public string Text = "";
        /// <summary>
        /// Counts at or below this mean no real choices; with the default 1, index 0 is the default
        /// entry.
        /// </summary>
        public int iMinEntries = 1;
        public bool bSettingText;
        /// <summary>
        /// Offset of the typed text inside the shown text, set after a match inside the display so
        /// the next tick can cut the shown prefix away.
        /// </summary>
        public int iStartText;
        public bool bNumericID;
        public bool bFullNumericID;
        protected System.Windows.Forms.ComboBox cbo;
        private System.Windows.Forms.Timer timer;

        public clsComboHandler(ComboBox comboBox, Timer comboTimer)
        {
            this.cbo = comboBox;
            this.timer = comboTimer;
        }

        public void HandleTimer(bool bClosing)
        {
            // Disabled first so each arming gives one search.
            this.timer.Enabled = false;
            if (bClosing)
            {
                return;
            }
            int dsCount = GetDataSourceCount();
            this.Text = this.cbo.Text;
            ExceptionLoggingService.Instance.WriteLog(4, "HandleTimer>'" + this.Text + "'");
            if (dsCount <= iMinEntries)
            {
                NoEntries();
            }
            else
            {
                string sNewText = "";
                string ctext = this.cbo.Text;
                bool bFoundIt = false;
                if (string.IsNullOrEmpty(ctext))
                {
                    this.cbo.SelectedIndex = iMinEntries - 1;
                    this.iStartText = 0;
                    ResetSelectedValue(ctext);
                    ProcessComboChange(iMinEntries - 1);
                }
                else
                {
                    if (this.cbo.SelectionStart <= this.iStartText)
                    {
                        ctext = "";
                    }
                    if (this.cbo.SelectionStart > this.iStartText)
                    {
                        if (this.cbo.SelectionStart <= 0)
                        {
                            ctext = "";
                        }
                        else
                        {
                            // Typed text is what lies before the caret minus the first iStartText
                            // characters: after "SUP" matched inside "ACME Supply", iStartText is
                            // 5 and the caret 8, so "ACME Sup" becomes "Sup".
                            ctext = ctext.Substring(0, this.cbo.SelectionStart);
                        }
                    }
                    if (ctext.Length >= this.iStartText)
                    {
                        if (this.iStartText >= ctext.Length)
                        {
                            ctext = "";
                        }
                        else
                        {
                            ctext = ctext.Substring(this.iStartText);
                        }
                    }
                    string upcased = ctext.ToUpper();
                    ExceptionLoggingService.Instance.WriteLog(4, "HandleTimer ctext='" + upcased + "' iStartText=" + this.iStartText.ToString() + " selection start=" + this.cbo.SelectionStart.ToString());
                    if (upcased == "")
                    {
                        this.cbo.Text = "";
                        this.cbo.SelectedIndex = iMinEntries - 1;
                        this.iStartText = 0;
                        ResetSelectedValue(upcased);
                        ProcessComboChange(iMinEntries - 1);
                    }
                    else
                    {
                        // int.MinValue marks text that is not a number; outside numeric mode iId
                        // is unused.
                        int iId = this.bNumericID ? HHSUtils2.TryConvertToInt32(upcased, int.MinValue) : 0;
                        ExceptionLoggingService.Instance.WriteLog(4, "HandleTimer iId=" + iId.ToString());
                        ResetSelected();
                        for (int i = 0; i < dsCount; i++)
                        {
                            SetCurrent(i);
                            ExceptionLoggingService.Instance.WriteLog(4, "HandleTimer i=" + i.ToString() + " CurrentDisplayedID=" + CurrentDisplayedID());
                            // An ID prefix match wins and ends the scan, unless bFullNumericID
                            // requires the whole number.
                            if (CurrentDisplayedID().ToUpper().StartsWith(upcased) && !this.bFullNumericID)
                            {
                                bFoundIt = true;
                                this.iStartText = 0;
                                sNewText = CurrentDisplay();
                                SetSelected();
                                break;
                            }
                            else if (this.bNumericID && iId != int.MinValue && iId == HHSUtils2.TryConvertToInt32(CurrentDisplayedID(), int.MinValue))
                            {
                                // In numeric mode an ID equal to the typed number also wins, e.g.
                                // "42" matches ID "0042"; the offset becomes where the typed text
                                // sits in the ID (2 here), or 0.
                                bFoundIt = true;
                                this.iStartText = CurrentDisplayedID().IndexOf(upcased);
                                if (this.iStartText < 0)
                                {
                                    this.iStartText = 0;
                                }
                                sNewText = CurrentDisplay();
                                SetSelected();
                                break;
                            }
                            else if (!this.bNumericID || iId == int.MinValue)
                            {
                                // Only the first display containing the text is kept, and the scan
                                // goes on so a later ID match can replace it; numeric input skips
                                // this rule.
                                if (!bFoundIt && CurrentDisplay().ToUpper().Contains(upcased))
                                {
                                    bFoundIt = true;
                                    this.iStartText = CurrentDisplay().ToUpper().IndexOf(upcased);
                                    sNewText = CurrentDisplay();
                                    SetSelected();
                                }
                            }
                        }
                        // Writes whatever SetSelected recorded into the combo.
                        SetSelectedValue();
                        if (!bFoundIt)
                        {
                            bFoundIt = true;
                            this.iStartText = 0;
                            // No match keeps the typed text but selects the default entry.
                            sNewText = ctext;
                            this.cbo.SelectedIndex = iMinEntries - 1;
                            ResetSelectedValue(upcased);
                            ProcessComboChange(iMinEntries - 1);
                        }
                    }
                }
                // Text and caret change only while the combo has focus; the caret lands at
                // iStartText plus the typed length, e.g. 5 + 3 = 8 for "SUP" in "ACME Supply".
                if (bFoundIt && this.cbo.Focused)
                {
                    this.cbo.Text = sNewText;
                    this.Text = sNewText;
                    this.cbo.SelectionLength = 0;
                    this.cbo.SelectionStart = 0;
                    this.cbo.SelectionStart = this.iStartText + ctext.Length;
                }
            }
            // Cleared on every path except the early bClosing return.
            this.bSettingText = false;
        }

        /// <summary>
        /// Empty default, called with the default entry's index when the text is cleared or
        /// unmatched; subclasses may override it.
        /// </summary>
        public override void ProcessComboChange(int index)
        {
        }

    }
}
