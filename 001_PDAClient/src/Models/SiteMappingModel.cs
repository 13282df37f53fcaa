/*
 * Holds one site's location number and station details, and derives text for sorting and display
 * from them. sortKey and display_location_station read static maxima shared by every instance, so
 * those must be set from the whole list before keys or labels are built. While
 * max_preceding_digits is 0, sortKey returns location_num unchanged.
 */
using System;

namespace PDAClient.Models
{
    /// <summary>
    /// Summary description for siteMapping.
    /// </summary>
    public class SiteMappingModel
    {
        public int site_no { get; set; }
        public string location_num { get; set; }
        public string station_name { get; set; }
        public string station_street { get; set; }
        public string station_city { get; set; }

        public static int max_location_len = 0;
        public static int max_preceding_digits = 0;

        public int precedingDigits
        {
            get
            {
                int i = 0;
                // Counts leading digits, e.g. "12B" gives 2 and "B12" gives 0.
                for (; i < location_num.Length && Char.IsDigit(location_num, i); i++)
                {
                    // nothing to do here; just counting the digits
                }
                return i;
            }
        }
        public string sortKey
        {
            get
            {
                int precedingDigits = this.precedingDigits;
                if (precedingDigits <= 0 || precedingDigits >= SiteMappingModel.max_preceding_digits)
                {
                    return this.location_num; // nothing to do
                }
                else
                {
                    // Left-pads with zeros so the leading digit run reaches max_preceding_digits:
                    // with a maximum of 3, "7A" has 1 digit and pads to length 2+3-1=4, giving
                    // "007A".
                    return this.location_num.PadLeft(this.location_num.Length + SiteMappingModel.max_preceding_digits - precedingDigits, '0');
                }
            }
        }

        public string site_no_string
        {
            get
            {
                return this.site_no.ToString();
            }
            set
            {
                // Reset first so text that fails to convert leaves 0 rather than the old number.
                this.site_no = 0;
                try
                {
                    this.site_no = Convert.ToInt32(value);
                }
                catch (Exception)
                {
                }
            }
        }
        public string site_name
        {
            get
            {
                return this.station_name;
            }
            set
            {
                this.station_name = value;
            }
        }

        public string display_location_station
        {
            get
            {
                string sLocation = this.location_num;
                if (sLocation == "")
                    return sLocation;
                else
                {
                    // Width is one past the longer of this location and max_location_len, so
                    // stations line up: "12" with a maximum of 4 pads to 5, giving "12   Main";
                    // Trim drops the padding when station_name is empty.
                    int iMaxLoc = sLocation.Length > SiteMappingModel.max_location_len ? sLocation.Length + 1 : SiteMappingModel.max_location_len + 1;
                    return (sLocation.PadRight(iMaxLoc) + this.station_name).Trim();
                }
            }
        }
    }
}
