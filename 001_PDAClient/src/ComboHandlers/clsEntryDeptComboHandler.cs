/*
 * Connects the department combo on the entry form to the shared combo-handler base, translating
 * choices into ScannedItemDTO.iDeptOnly. A selected department writes its account_id_int, a reset
 * writes 0, and an empty list writes 2. The constructor marks IDs as numeric and allows zero
 * entries for the base class. ProcessComboChange forwards every index to obsDeptOnly and, when no
 * list item is picked, keeps the typed text in deptonly.
 */
using System;
using System.Windows.Forms;
using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    class clsEntryDeptComboHandler : clsComboHandler
    {
        frmEntry entryform;
        DepartmentModel selected;
        DepartmentModel current;

        public clsEntryDeptComboHandler(ComboBox comboBox, Timer comboTimer, frmEntry entryfrm)
            : base(comboBox, comboTimer)
        {
            entryform = entryfrm;
            this.bNumericID = true;
            this.iMinEntries = 0;
        }

        public override int GetDataSourceCount()
        {
            // A null DeptList counts as zero entries.
            if (entryform.DeptList != null)
                return entryform.DeptList.Count;
            return 0;
        }

        public override void NoEntries()
        {
            entryform.ScannedItemDTO.iDeptOnly = 2; // selecting all departments
        }

        public override void ResetSelected()
        {
            selected = null;
        }

        public override void SetSelected()
        {
            selected = this.current;
        }

        public override void SetSelectedValue()
        {
            if (selected != null)
                entryform.ScannedItemDTO.iDeptOnly = selected.account_id_int;
        }

        public override void ResetSelectedValue(string ctext)
        {
            // A reset writes 0, which differs from the 2 that NoEntries writes.
            entryform.ScannedItemDTO.iDeptOnly = 0;
        }

        public override void SetCurrent(int index)
        {
            // There is no bounds check, so an index outside DeptList throws.
            current = entryform.DeptList[index];
        }

        public override string CurrentDisplayedID()
        {
            return current.account_id;
        }

        public override string CurrentDisplay()
        {
            return current.display_dept;
        }

        public override void ProcessComboChange(int index)
        {
            entryform.obsDeptOnly.ProcessChange(index.ToString());
            // A negative index means no list row is chosen, so the trimmed combo text is stored as
            // the department filter.
            if (index < 0)
                entryform.ScannedItemDTO.deptonly = entryform.cboDept.Text.Trim();
        }
    }
}
