/*
 * One row of the item group dropdown. display_item_group pads the ID with spaces to the shared
 * static max_id_len so that names line up. For example, with max_id_len 5, ID "12" and name
 * "Milk", it returns "12    Milk". An empty ID returns an empty string.
 */
using System;

namespace PDAClient.Models
{
    /// <summary>
    /// for the item group dropdown data source
    /// </summary>
    public class ItemGroupModel
    {
        /// <summary>
        /// This field is static and shared by every instance, so it must be set for the longest ID
        /// before the rows are displayed.
        /// </summary>
        public static int max_id_len;

        public string item_group_id { get; set; }
        public string name { get; set; }
        public string name_non_null
        {
            get
            {
                if (name != null)
                    return name;
                return "";
            }
        }
        public string display_item_group
        {
            get
            {
                string display_text = this.item_group_id;
                if (display_text == "")
                    return display_text;
                for (int i = display_text.Length; i < max_id_len; i++)
                    display_text += " ";
                return (display_text + " " + name).Trim();
            }
        }

    }

}
