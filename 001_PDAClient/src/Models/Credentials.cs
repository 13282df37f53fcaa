/*
 * Holds one user's login details and search criteria. Several properties are only other views of
 * the same backing value: SiteNumber_str over SiteNumber, and UseDeptRange_str, UseItemGroupID and
 * UseItemGroupID_int over UseDeptRange. Setting UserName also derives a serial number from it. The
 * department bounds are stored as floats but pass through their two-decimal string forms, which
 * filter out-of-range values.
 */
using System;

namespace PDAClient.Models
{
    public class Credentials
    {
        private string _UserName = "";
        private string _Password = "";
        /// <summary>
        /// Defaults match the lowest and highest values the string getters accept, and 99999.99
        /// formats back as "99999.99".
        /// </summary>
        private float _StartDept = 2f;
        private float _EndDept = 99999.99f;
        private string _ItemGroupID = "";
        /// <summary>
        /// Only the UserName setter fills this, and it is read through SerialNumber.
        /// </summary>
        private string _SerialNumber_str = "";

        /// <summary>
        /// should get parms after login?
        /// </summary>
        public bool GetParms { get; set; }

        /// <summary>
        /// just login?
        /// </summary>
        public bool LoginOnly { get; set; }

        /// <summary>
        /// use department range or item group ID?
        /// </summary>
        public bool UseDeptRange { get; set; }

        /// <summary>
        /// store number           
        /// </summary>
        public int SiteNumber { get; set; }
        public string SiteNumber_str
        {
            get
            {
                return SiteNumber.ToString();
            }
            set
            {
                // The text goes through HHSUtils2.TryConvertToInt32 rather than int.Parse.
                SiteNumber = HHSUtils2.TryConvertToInt32(value);
            }
        }

        /// <summary>
        /// location station guess
        /// </summary>
        public string location_guess { get; set; }

        /// <summary>
        /// item group guess for AdHoc search
        /// </summary>
        public string ig_guess { get; set; }

        /// <summary>
        /// User name
        /// 
        /// for serial numbers, usernames start with "v" 
        /// i.e "v1401156S"
        /// </summary>
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this._UserName = value;
                // The serial is cleared first, so a serial from a previous name never survives a
                // new one.
                this._SerialNumber_str = "";
                // The name needs more than two characters and a leading v or V. For "v1401156S"
                // the digits "1401156" are collected, then 'S' ends the loop and the serial is
                // kept.
                if (value.Length > 2 && value.ToLower().StartsWith("v"))
                {
                    char[] rest = value.Substring(1).ToCharArray();
                    bool numeric = true;
                    foreach (char c in rest)
                    {
                        if (numeric)
                        {
                            if (Char.IsDigit(c))
                            {
                                this._SerialNumber_str += c;
                            }
                            else
                            {
                                numeric = false;
                            }
                        }
                        // The character that just switched numeric off is checked again in this
                        // same pass. A letter ends the serial; anything else, such as '-' in
                        // "v12-3", discards it. A name like "vAB" stops at once with no serial.
                        if (!numeric)
                        {
                            if (Char.IsLetter(c))
                            {
                                // if we get here, we're done and have 
                                // completed the serial number
                                break;
                            }
                            else
                            {
                                this._SerialNumber_str = "";
                                break;
                            }
                        }
                    }
                    // If the loop never met a non-digit, as with "v123", there was no closing
                    // letter, so the serial is discarded.
                    if (numeric)
                    {
                        this._SerialNumber_str = "";
                    }
                }
            }
        }

        /// <summary>
        /// User password
        /// </summary>
        public string Password
        {
            get 
            {
                return _Password;
            }
            set
            {
                this._Password = value;
            }
        }

        /// <summary>
        /// Item Group ID
        /// </summary>
        public string ItemGroupID
        {
            get
            {
                return _ItemGroupID;
            }
            set
            {
                this._ItemGroupID = value;
            }
        }

        /// <summary>
        /// UserName serial number
        /// </summary>
        public int SerialNumber 
        {
            get
            {
                return HHSUtils2.TryConvertToInt32(_SerialNumber_str);
            }
        }

        public string UseDeptRange_str
        {
            get
            {
                if (!UseDeptRange)
                    return "false";
                else
                    return "true";
            }
            set
            {
                // Only the exact lowercase "true" turns the range on; "True", "yes" or null all
                // select the item group.
                this.UseDeptRange = (value == "true");
            }
        }

        /// <summary>
        /// use item group?
        /// </summary>
        public bool UseItemGroupID
        {
            get
            {
                return !UseDeptRange;
            }
            set
            {
                this.UseDeptRange = !value;
            }
        }

        public int UseItemGroupID_int
        {
            get
            {
                if (!UseDeptRange)
                    return 1;
                else
                    return 0;
            }
            set
            {
                // 0 means department range, and any other value means item group.
                this.UseDeptRange = (value == 0);
            }
        }

        /// <summary>
        /// for the search criteria - beginning dept #
        /// </summary>
        public float StartDept
        {
            get
            {
                return _StartDept;
            }
            set
            {
                _StartDept = value;
                // The new value is read back through StartDept_str and converted again. This
                // rounds to two decimals (5.456 becomes "5.46", then 5.46), and a value outside
                // [2, 32768) becomes an empty string before conversion.
                _StartDept = HHSUtils2.TryConvertToSingle(StartDept_str);
            }
        }
        public string StartDept_str
        {
            get
            {
                // The checks are written negated so that NaN also fails and yields an empty
                // string.
                if (!(StartDept >= 2f) ||
                    !(StartDept < 32768f))
                    return "";
                else
                    return String.Format("{0:0.00}", StartDept);
            }
            set
            {
                // The string setter stores the converted value directly, with no rounding or range
                // step.
                _StartDept = HHSUtils2.TryConvertToSingle(value);
            }
        }

        /// <summary>
        /// for the search criteria - ending dept #
        /// </summary>
        public float EndDept
        {
            get
            {
                return _EndDept;
            }
            set
            {
                _EndDept = value;
                // This follows the same read-back as StartDept, but the getter's upper bound here
                // is 100000.
                _EndDept = HHSUtils2.TryConvertToSingle(EndDept_str);
            }
        }
        public string EndDept_str
        {
            get
            {
                // Values outside [2, 100000), including NaN, format as an empty string.
                if (!(EndDept >= 2f) ||
                    !(EndDept < 100000f))
                    return "";
                else
                    return String.Format("{0:0.00}", EndDept);
            }
            set
            {
                _EndDept = HHSUtils2.TryConvertToSingle(value);
            }
        }
    }
}
