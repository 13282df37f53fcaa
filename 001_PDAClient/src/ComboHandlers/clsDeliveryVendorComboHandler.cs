/*
 * Adapts the shared type-ahead search to a combo box bound to a List of VendorModel, matching on
 * vendor_id and showing DisplayVendor. HandleTimer calls GetDataSourceCount first, which caches
 * the bound list; SetCurrent then indexes that cache during the scan, SetSelected records the
 * scanned entry, and SetSelectedValue writes its vendor_id back to the combo.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    /// <summary>
    /// Summary description for clsDeliveryVendorComboHandler.
    /// </summary>
    public class clsDeliveryVendorComboHandler : clsComboHandler
    {
        private List<VendorModel> vens;
        private VendorModel selected;
        private VendorModel current;

        public clsDeliveryVendorComboHandler(ComboBox comboBox, Timer comboTimer)
            : base(comboBox, comboTimer)
        {
        }

        public override int GetDataSourceCount()
        {
            // Re-read on every count so SetCurrent indexes the list bound now; an unbound combo
            // gives null and a count of 0.
            vens = this.cbo.DataSource == null ? null : (List<VendorModel>)this.cbo.DataSource;
            if (vens != null)
            {
                return vens.Count;
            }
            return 0;
        }

        public override void NoEntries()
        {
        }

        public override void ResetSelected()
        {
            selected = null;
        }

        public override void SetSelected()
        {
            selected = current;
        }

        public override void SetSelectedValue()
        {
            // When nothing matched, ResetSelected left this null and the combo's value is
            // untouched.
            if (selected != null)
            {
                this.cbo.SelectedValue = selected.vendor_id;
            }
        }

        public override void ResetSelectedValue(string ctext)
        {
        }

        public override void SetCurrent(int index)
        {
            current = vens[index];
        }

        public override string CurrentDisplayedID()
        {
            return current.vendor_id;
        }

        public override string CurrentDisplay()
        {
            return current.DisplayVendor;
        }
    }
}
