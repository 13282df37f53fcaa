/*
 * Vendor item record linking a vendor's item ID to an internal item ID with a pack size.
 * PackSizeStr falls back to 1 when the text does not parse: "abc" gives 1 and "12" gives 12.
 */
using System;

namespace PDAClient.Models
{
    public class VendorItemModel
    {
        public string VendorID
        {
            get;
            set;
        }
        public string VendorItemID
        {
            get;
            set;
        }
        public string ItemID
        {
            get;
            set;
        }
        public int PackSize
        {
            get;
            set;
        }

        public string PackSizeStr
        {
            get { return PackSize.ToString(); }
            set
            {
                PackSize = 1;
                try
                {
                    PackSize = System.Convert.ToInt32(value);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
