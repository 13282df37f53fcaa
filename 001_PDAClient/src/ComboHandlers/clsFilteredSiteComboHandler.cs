/*
 * Runs combo-box handling over whatever list of site mappings is the combo's data source. Each
 * site is shown by its location number and its display text. On selection, the handler sets the
 * combo's SelectedValue to that site's number. Nothing outside the combo is updated, and NoEntries
 * and ResetSelectedValue do nothing.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PDAClient.Models;

namespace PDAClient.ComboHandlers
{
    public class clsFilteredSiteComboHandler : clsComboHandler
    {
        private List<SiteMappingModel> sites;
        private SiteMappingModel selected = null;
        private SiteMappingModel current = null;

        public clsFilteredSiteComboHandler(ComboBox comboBox, Timer comboTimer)
            : base(comboBox, comboTimer)
        {
            iMinEntries = 0;
        }

        /// <summary>
        /// Re-reads the data source on every call and caches it in sites, which SetCurrent indexes.
        /// The cast throws InvalidCastException if the data source is a list of any other type.
        /// </summary>
        public override int GetDataSourceCount()
        {
            sites = null;
            if (cbo.DataSource != null)
                sites = (List<SiteMappingModel>)cbo.DataSource;

            if (sites != null)
                return sites.Count;
            else
                return 0;
        }

        public override void NoEntries() { }

        public override void ResetSelected() { selected = null; }
        public override void SetSelected() { selected = current; }

        public override void SetSelectedValue() 
        { 
            if (selected != null) 
                cbo.SelectedValue = selected.site_no; 
        }
        public override void ResetSelectedValue(string ctext) { }


        /// <summary>
        /// Relies on GetDataSourceCount having filled sites first. An index beyond that list
        /// throws.
        /// </summary>
        public override void SetCurrent(int index) { current = sites[index]; }
        public override string CurrentDisplayedID() { return current.location_num; }
        public override string CurrentDisplay() { return current.display_location_station; }
    }
}
