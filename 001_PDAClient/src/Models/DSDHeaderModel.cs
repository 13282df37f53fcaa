/*
 * Header values for a DSD work table: the vendor amount and id, change-list and
 * redemption-tracking modes, and the delivery date. Each enum property and each string property
 * reads and writes the same int or float field, so setting one changes the others. The string
 * setters reset their field to 0 first, so text that cannot be converted leaves 0. In legacy mode,
 * Name hides a leading "DSD", while LegacyName and WorkTableName put the prefix back.
 */
using System;

namespace PDAClient.Models
{
    public class DSDHeaderModel
    {
        public float vendorAmt { get; set; }
        public string vendorId { get; set; }
        public int changeList { get; set; }
        public int trackRedem { get; set; }
        public bool legacy { get; set; }
        public string deliveryDate { get; set; }

        public enum ChangeListTypes
        {
            None = 0,
            Always = 1,
            Never = 2,
            CostChange = 3
        }

        public enum TrackRedemptionTypes
        {
            None = 0,
            NoTracking = 1,
            WithCost = 2,
            SeparateLine = 3
        }

        private string _Name = "";

        /// <summary>
        /// The default modes are ChangeListTypes.Always (1) and TrackRedemptionTypes.NoTracking
        /// (1).
        /// </summary>
        public DSDHeaderModel(string name, bool bLegacy)
        {
            this.legacy = bLegacy;
            Name = name;
            vendorAmt = 0f;
            vendorId = "";
            changeListEnum = ChangeListTypes.Always;
            trackRedemEnum = TrackRedemptionTypes.NoTracking;
        }

        public string Name
        { 
            get
            {
                // Example: with legacy set and _Name "DSD100", this returns "100". Without legacy
                // it returns "DSD100" unchanged.
                if (legacy && _Name.StartsWith("DSD")) return _Name.Substring(3);
                else return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string LegacyName
        {
            get { return "DSD" + Name;  }
        }

        public string WorkTableName 
        { 
            get { return "DSD" + Name; }
            // One leading "DSD" is stripped, so "DSD100" and "100" both store "100", and the
            // getter returns "DSD100".
            set { _Name = value.StartsWith("DSD") ? value.Substring(3) : value; }
        }

        public string vendorAmtString
        {
            get { return vendorAmt.ToString(); }
            set
            {
                vendorAmt = 0;
                try
                {
                    // Convert.ToSingle parses using the current culture's number format.
                    vendorAmt = Convert.ToSingle(value);
                }
                catch (Exception e) { }
            }
        }

        public ChangeListTypes changeListEnum
        {
            // The cast does not validate, so an int outside 0 to 3 gives an unnamed enum value.
            get { return (ChangeListTypes)changeList ; }
            set { changeList = (int)value; }
        }

        public string changeListString
        {
            get { return changeList.ToString(); }
            set
            {
                changeList = 0;
                try
                {
                    changeList = Convert.ToInt32(value);
                }
                catch (Exception e) { }
            }
        }

        public TrackRedemptionTypes trackRedemEnum
        {
            get { return (TrackRedemptionTypes)trackRedem; }
            set { trackRedem = (int)value; }
        }

        public string trackRedemString
        {
            get { return trackRedem.ToString(); }
            set
            {
                trackRedem = 0;
                try
                {
                    trackRedem = Convert.ToInt32(value);
                }
                catch (Exception e) { }
            }
        }
    }
}
