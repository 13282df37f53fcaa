using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    /// <summary>
    /// Item group combo for the login form; it fills ItemGroupID and ig_guess and re-checks whether
    /// OK may be enabled. The list is the combo's own DataSource, which the form sets per site.
    /// </summary>
    public class clsCredentialsItemGroupComboHandler : clsComboHandler
    {
        frmCredentials credform;
        ItemGroupModel selected;
        ItemGroupModel current;

        public clsCredentialsItemGroupComboHandler(ComboBox comboBox, Timer comboTimer, frmCredentials credfrm)
            : base(comboBox, comboTimer)
        {
            credform = credfrm;
        }

        private List<ItemGroupModel> ItemGroups
        {
            get { return cbo.DataSource as List<ItemGroupModel>; }
        }

        public override int GetDataSourceCount()
        {
            if (ItemGroups != null)
                return ItemGroups.Count;
            return 0;
        }

        public override void NoEntries()
        {
            // With no item group list, the typed text is kept as the item group guess.
            credform.credentials.ig_guess = cbo.Text.Trim();
            this.credform.EnableOKButton("enableok");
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
            {
                credform.credentials.ItemGroupID = selected.item_group_id;
                credform.credentials.ig_guess = (cbo.SelectedIndex > 0) ? selected.item_group_id : this.Text;
                cbo.SelectedValue = selected.item_group_id;
                ExceptionLoggingService.Instance.WriteLog(5, "clsCredentialsItemGroupComboHandler.SetSelectedValue ig_guess>" + credform.credentials.ig_guess);
                this.credform.EnableOKButton("enableok");
            }
        }

        public override void ResetSelectedValue(string ctext)
        {
            // Free text clears the item group, leaving only the typed guess.
            credform.credentials.ItemGroupID = "";
            credform.credentials.ig_guess = ctext;
            bSettingText = true;
            ExceptionLoggingService.Instance.WriteLog(5, "clsCredentialsItemGroupComboHandler.ResetSelectedValue ig_guess>" + credform.credentials.ig_guess);
            this.credform.EnableOKButton("enableok");
        }

        public override void SetCurrent(int index)
        {
            current = ItemGroups[index];
        }

        public override string CurrentDisplayedID()
        {
            return current.item_group_id;
        }

        public override string CurrentDisplay()
        {
            return current.display_item_group;
        }
    }
}
