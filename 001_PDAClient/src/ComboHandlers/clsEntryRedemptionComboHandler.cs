/*
 * Adapts the entry form's redemption list to the base combo-box handler and copies a chosen
 * redemption's ID into the form's scanned-item record. Selection takes three steps: SetCurrent
 * picks a list entry, SetSelected promotes it to selected, and SetSelectedValue writes it out.
 * SetSelectedValue therefore does nothing unless SetSelected ran after a SetCurrent. When there
 * are no entries, or on reset, both redemption ID fields of the record are blanked.
 */
using System.Windows.Forms;
using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    class clsEntryRedemptionComboHandler : clsComboHandler
    {
        private frmEntry entryform;

        private RedemptionModel selected = null;
        private RedemptionModel current = null;

        public clsEntryRedemptionComboHandler(ComboBox comboBox, Timer comboTimer, frmEntry entryfrm) : base(comboBox, comboTimer)
        {
            entryform = entryfrm;

            bNumericID = true;

            iMinEntries = 0;
        }

        /// <summary>
        /// A null list on the form counts as empty, giving 0.
        /// </summary>
        public override int GetDataSourceCount()
        {
            if (entryform.RedemptionsList != null)
                return entryform.RedemptionsList.Count;
            else
                return 0;
        }

        public override void NoEntries() 
        {
            entryform.ScannedItemDTO.redemptionID = "";
            entryform.ScannedItemDTO.redemption_id_str = "";
        }

        public override void ResetSelected() { selected = null; }
        public override void SetSelected() { selected = current; }

        public override void SetSelectedValue() 
        {
            if (selected != null)
            {
                // The same ID string goes into both fields, so the two stay equal after a
                // selection.
                entryform.ScannedItemDTO.redemptionID = selected.RedemptionID;
                entryform.ScannedItemDTO.redemption_id_str = selected.RedemptionID;
            }
        }
        public override void ResetSelectedValue(string ctext)
        {
            entryform.ScannedItemDTO.redemptionID = "";
            entryform.ScannedItemDTO.redemption_id_str = "";
        }

        /// <summary>
        /// SetCurrent has to run before CurrentDisplayedID or CurrentDisplay, because both of them
        /// read fields of current.
        /// </summary>
        public override void SetCurrent(int index) { current = entryform.RedemptionsList[index]; }
        public override string CurrentDisplayedID() { return current.RedemptionID; }
        public override string CurrentDisplay() 
        {
            return current.display_id_name;
        }

        /// <summary>
        /// The index goes to the form's observer as text first. A negative index (no list item
        /// chosen) then keeps whatever the user typed, trimmed, as the redemption string, and
        /// redemptionID is left untouched.
        /// </summary>
        public override void ProcessComboChange(int index)
        {
            entryform.obsRedemptionID.ProcessChange((index).ToString());
            if (index < 0)
            {
                entryform.ScannedItemDTO.redemption_id_str = entryform.cboRedemptions.Text.Trim();
            }
        }
    }
}
