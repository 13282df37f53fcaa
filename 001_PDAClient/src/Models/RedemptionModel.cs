/*
 * Redemption record used as a list item for display and editing. String wrappers convert the
 * numeric fields to and from text. There are also null-safe views of the name and item ID.
 * display_id_name pads each ID to a width shared through the static max_id_len, so that names line
 * up in a list.
 */
using System;

using PDAClient;

namespace PDAClient.Models
{
    public class RedemptionModel
    {
        public string RedemptionID
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string ItemID
        {
            get;
            set;
        }

        public string ItemID_non_null
        {
            get
            {
                if (ItemID != null)
                {
                    return ItemID;
                }
                return "";
            }
        }

        public string Name_non_null
        {
            get
            {
                if (Name != null)
                {
                    return Name;
                }
                return "";
            }
        }

        public float Amount
        {
            get;
            set;
        }

        /// <summary>
        /// Reading converts the string ID through HHSUtils2.TryConvertToInt32. Writing replaces the
        /// string ID with the number's decimal text, e.g. 42 becomes "42".
        /// </summary>
        public int RedemptionID_int
        {
            get
            {
                return HHSUtils2.TryConvertToInt32(RedemptionID);
            }
            set
            {
                RedemptionID = value.ToString();
            }
        }

        public string Amount_str
        {
            // Always shows two decimals, e.g. 3.5 becomes "3.50".
            get { return Amount.ToString("0.00"); }
            set { Amount = HHSUtils2.TryConvertToSingle(value); }
        }

        public int Department
        {
            get;
            set;
        }

        public int Subdepartment
        {
            get;
            set;
        }

        /// <summary>
        /// Text that does not parse leaves Department at 2, not 0: "x" gives 2 and "14" gives 14.
        /// </summary>
        public string Department_str
        {
            get { return Department.ToString(); }
            set
            {
                Department = 2;
                try
                {
                    Department = System.Convert.ToInt32(value);
                }
                catch (Exception)
                {
                }
            }
        }

        public string Subdepartment_str
        {
            // The getter pads to two digits, e.g. 5 becomes "05". The setter parses through
            // HHSUtils2.
            get { return Subdepartment.ToString("00"); }
            set { Subdepartment = HHSUtils2.TryConvertToInt32(value); }
        }

        /// <summary>
        /// Because it is static, one width applies to every instance. display_id_name reads it, but
        /// nothing in this class sets it.
        /// </summary>
        public static int max_id_len;

        public string display_id_name
        {
            get 
            {
                string sRedemptionID = RedemptionID;
                // An empty ID returns empty, without the name appended.
                if (sRedemptionID == "") return sRedemptionID;
                // Pads to max_id_len + 1, or to the ID length + 1 when the ID is longer, so at
                // least one space separates ID and name. With max_id_len 4, "12" becomes "12" plus
                // three spaces (5 characters), and "123456" becomes "123456 ".
                string sOriginalPadded = sRedemptionID.PadRight(sRedemptionID.Length > max_id_len ? sRedemptionID.Length + 1 : max_id_len + 1);
                string sOriginalWithName = sOriginalPadded + Name;
                return sOriginalWithName;
            }
        }
    }
}
