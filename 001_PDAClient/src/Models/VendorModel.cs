/*
 * A vendor id and name, with a null-safe name and a display label.
 */
namespace PDAClient.Models 
{
    public class VendorModel
    {
        public string vendor_id { get; set; }
        public string name { get; set; }

        public string name_non_null
        { get { return name != null ? name : "";  } }

        public string DisplayVendor
        {
            get
            {
                // Gives "id - name", trimmed, or "" when vendor_id is empty. A null vendor_id is
                // not equal to "", so it takes the first branch.
                return ((vendor_id != "" ? vendor_id + " - " + name : "")).Trim();
            }
        }
    }
}
