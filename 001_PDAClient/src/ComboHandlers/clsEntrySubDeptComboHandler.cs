/*
 * Binds the sub-department combo box on the entry form to that form's SubDeptList through the
 * hooks of the base combo handler. SetCurrent picks an item by list index, SetSelected copies it
 * into the selected slot, and SetSelectedValue writes its id into the form's
 * ScannedItemDTO.iSubdept. With no entries the id becomes zero, and free typed text is converted
 * to an integer id.
 */
using System;
using System.Windows.Forms;
using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    class clsEntrySubDeptComboHandler : clsComboHandler
    {
        private frmEntry entryform;
        private SubdepartmentModel selected;
        private SubdepartmentModel current;
        public clsEntrySubDeptComboHandler(ComboBox comboBox, Timer comboTimer, frmEntry entryfrm) : base(comboBox, comboTimer)
        {
            entryform = entryfrm;
            // Flags for the base handler: IDs are fully numeric and no minimum number of entries
            // is required.
            bNumericID = true;
            bFullNumericID = true;
            iMinEntries = 0;
        }

        public override int GetDataSourceCount()
        {
            if (entryform.SubDeptList != null)
                return entryform.SubDeptList.Count;
            else
                return 0;
        }

        public override void NoEntries()
        {
            entryform.ScannedItemDTO.iSubdept = 0;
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
            // Without a selection the DTO keeps whatever id it already had.
            if (selected != null)
                entryform.ScannedItemDTO.iSubdept = selected.id;
        }

        public override void ResetSelectedValue(string ctext)
        {
            ExceptionLoggingService.Instance.WriteLog(4, "subdept combo ResetSelectedValue>'" + ctext + "'");
            // Typed text is turned straight into an id; what a non-numeric value gives depends on
            // HHSUtils2.TryConvertToInt32.
            entryform.ScannedItemDTO.iSubdept = HHSUtils2.TryConvertToInt32(ctext);
        }

        public override void SetCurrent(int index)
        {
            // There is no bounds check, so SubDeptList must be non-null and the index valid for
            // it.
            current = entryform.SubDeptList[index];
        }
        
        public override string CurrentDisplayedID()
        {
            // Both display accessors need SetCurrent to have run first, otherwise current is null.
            return current.sId;
        }

        public override string CurrentDisplay()
        {
            return current.display_subdept;
        }

        public override void ProcessComboChange(int index)
        {
            entryform.obsSubDept.ProcessChange(index.ToString());
            // A negative index means no list item is chosen, so the text typed in the combo is
            // stored as the sub-department instead.
            if (index < 0)
            {
                entryform.ScannedItemDTO.subdept = entryform.cboSubDept.Text.Trim();
            }
        }
    }

}
