/*
 * Connects a site combo box on the credentials form to the shared combo-handler base, reading its
 * entries from the form's SiteMappings list. SetCurrent picks an entry by index, SetSelected
 * copies it into selected, and SetSelectedValue then writes that site's number and a location
 * guess into the form's credentials. ResetSelectedValue and NoEntries instead clear or skip the
 * site number and keep typed text as the guess. Every path that changes the credentials also
 * enables the form's OK button.
 */
using System;
using System.Windows.Forms;
using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    public class clsCredentialsSiteComboHandler : clsComboHandler
    {
        frmCredentials credform;
        SiteMappingModel selected;
        SiteMappingModel current;

        public clsCredentialsSiteComboHandler(ComboBox comboBox, Timer comboTimer, frmCredentials credfrm)
            : base(comboBox, comboTimer)
        {
            credform = credfrm;
        }

        public override int GetDataSourceCount()
        {
            // A null SiteMappings list counts as zero entries rather than throwing.
            if (credform.SiteMappings != null)
                return credform.SiteMappings.Count;
            return 0;
        }

        public override void NoEntries()
        {
            credform.credentials.location_guess = cbo.Text.Trim();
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
                credform.credentials.SiteNumber = selected.site_no;
                // When the combo's selected index is 0 or -1, the handler's own Text is stored
                // instead of the mapping's location number.
                credform.credentials.location_guess = (cbo.SelectedIndex > 0) ? selected.location_num : this.Text;
                cbo.SelectedValue = selected.site_no;
                ExceptionLoggingService.Instance.WriteLog(5, "clsCredentialsSiteComboHandler.SetSelectedValue location_guess>" + credform.credentials.location_guess);
                this.credform.EnableOKButton("enableok");
            }
        }

        public override void ResetSelectedValue(string ctext)
        {
            // Site number 0 marks that no mapping is chosen, and the raw text becomes the only
            // location guess.
            credform.credentials.SiteNumber = 0;
            credform.credentials.location_guess = ctext;
            bSettingText = true;
            ExceptionLoggingService.Instance.WriteLog(5, "clsCredentialsSiteComboHandler.ResetSelectedValue location_guess>" + credform.credentials.location_guess);
            this.credform.EnableOKButton("enableok");
        }

        public override void SetCurrent(int index)
        {
            // There is no bounds check, so an index outside SiteMappings throws.
            current = credform.SiteMappings[index];
        }

        public override string CurrentDisplayedID()
        {
            // SetCurrent must run first; with current still null this throws.
            return current.location_num;
        }

        public override string CurrentDisplay()
        {
            return current.display_location_station;
        }
    }
}
