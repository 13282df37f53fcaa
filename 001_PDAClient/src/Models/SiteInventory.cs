using System;

namespace PDAClient.Models
{
    /// <summary>
    /// One row of a site's inventory table (one item at one pack size). The _str members carry the
    /// text form the JSON reply and the database columns use.
    /// </summary>
    public class SiteInventory
    {
        public string ID
        {
            get;
            set;
        }
        public string UPC
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        public string vendor_id
        {
            get;
            set;
        }
        public string crv_id
        {
            get;
            set;
        }
        public int pksize
        {
            get;
            set;
        }
        public int upc_pack_size
        {
            get;
            set;
        }
        public double UnitCost
        {
            get;
            set;
        }
        public double UnitList
        {
            get;
            set;
        }
        public float Qty
        {
            get;
            set;
        }
        public int dept
        {
            get;
            set;
        }
        public int subdept
        {
            get;
            set;
        }

        /// <summary>
        /// Text goes in through HHSUtils2's converters and comes out through ToString() in the
        /// current culture; both must agree on the number format for a value to survive being read
        /// and written back.
        /// </summary>
        public string pksize_str
        {
            get { return pksize.ToString(); }
            set { pksize = HHSUtils2.TryConvertToInt32(value); }
        }
        public string upc_pack_size_str
        {
            get { return upc_pack_size.ToString(); }
            set { upc_pack_size = HHSUtils2.TryConvertToInt32(value); }
        }
        public string UnitCost_str
        {
            get { return UnitCost.ToString(); }
            set { UnitCost = HHSUtils2.TryConvertToDouble(value); }
        }
        public string UnitList_str
        {
            get { return UnitList.ToString(); }
            set { UnitList = HHSUtils2.TryConvertToDouble(value); }
        }
        /// <summary>
        /// Qty is a float, so its text is parsed as a Single and shows float precision, unlike the
        /// double cost and list fields.
        /// </summary>
        public string Qty_str
        {
            get { return Qty.ToString(); }
            set { Qty = HHSUtils2.TryConvertToSingle(value); }
        }
        public string dept_str
        {
            get { return dept.ToString(); }
            set { dept = HHSUtils2.TryConvertToInt32(value); }
        }
        public string subdept_str
        {
            get { return subdept.ToString(); }
            set { subdept = HHSUtils2.TryConvertToInt32(value); }
        }

        /// <summary>
        /// The _non_null getters give "" for a null field to callers that need text; the field
        /// itself stays null.
        /// </summary>
        public string Description_non_null
        {
            get { return Description != null ? Description : ""; }
        }
        public string vendor_id_non_null
        {
            get { return vendor_id != null ? vendor_id : ""; }
        }
        public string crv_id_non_null
        {
            get { return crv_id != null ? crv_id : ""; }
        }
    }
}
