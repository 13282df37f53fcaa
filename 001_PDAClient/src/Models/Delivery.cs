/*
 * Delivery record built on the scanned-item base. Its invoice number shares storage with the
 * inherited inventory number, and its nonstock value can be pinned. After ForceNonstock(true, n),
 * every setter leaves n in place, including the string and bool forms. That lasts until
 * ForceNonstock(false, m) stores m and releases the pin.
 */
using System;

namespace PDAClient.Models
{
    public class Delivery : ScannedItem
    {
        private int _nonstock = 0;
        private bool _forceNonstock = false; // If this flag is true, then the ForceNonstock is used to assign the value.

        public string vendor_item
        {
            get;
            set;
        }
        public string invoice_no
        {
            get { return inventory_no; }
            set { inventory_no = value; }
        }

        public void ForceNonstock(bool bforce, int nonStock)
        {
            _forceNonstock = bforce;
            _nonstock = nonStock;
        }

        public int nonstock
        {
            get { return _nonstock; }
            set
            {
                if (!_forceNonstock)
                    _nonstock = value;
            }
        }
        /// <summary>
        /// Text that does not parse yields 0: "abc" gives 0 and "7" gives 7. Both assignments pass
        /// through the force check, so a pinned value survives either way.
        /// </summary>
        public string nonstock_str
        {
            get { return nonstock.ToString(); }
            set
            {
                nonstock = 0;
                try
                {
                    nonstock = System.Convert.ToInt32(value);
                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// Any nonzero value reads as true. Setting true stores -1, so a stored 5 reads true but
        /// writing true back changes it to -1.
        /// </summary>
        public bool nonstock_bool
        {
            get
            {
                if (nonstock == 0)
                    return false;
                else
                    return true;
            }
            set
            {
                if (value)
                    nonstock = -1;
                else
                    nonstock = 0;
            }

        }
    }
}
