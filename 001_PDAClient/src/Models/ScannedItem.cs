using System;
using System.Collections.Generic;
using System.Text;

namespace PDAClient.Models
{
    public class ScannedItem
    {
        #region Constatns
        /// <summary>
        /// Composite formats used both for display and for validation. DeptSubFormat renders
        /// department.subdepartment with two decimals so the department setter can split it at the
        /// point. PackSizeFormat has no decimal point, which is why ValidateDecimalValue rejects
        /// any pack size that contains one.
        /// </summary>
        public const string DeptSubFormat = "{0:0.00}";
        public const string SubdeptFormat = "{0:00}";
        public const string UnitCostFormat = "{0:0.0000}";
        public const string ExtendedCostFormat = "{0:0.00}";
        public const string ExtendedCostLongFormat = "{0:0.0000}";
        public const string InvTotalFormat = "{0:0.00}";
        public const string CurTotalFormat = "{0:0.00}";
        public const string UnitListFormat = "{0:0.00}";
        public const string UnitQtyFormat = "{0:0.00}";
        public const string DiscountFormat = "{0:0.00}";
        public const string RedemptionFormat = "{0:0.00}";
        public const string MarginFormat = "{0:0.0000}";
        public const string PackSizeFormat = "{0:#####}";
        #endregion

        #region Fields
        /// <summary>
        /// Baseline values loaded through the *_orig properties; their setters also copy into the
        /// current values, and hasChanged compares the two sets.
        /// </summary>
        protected int _pack_size_orig;
        protected int _upc_pack_size_orig;
        protected float _unit_cost_orig;
        protected float _unit_list_orig;
        protected float _unit_qty_orig;
        protected float _discount_orig;
        protected float _redemption_orig;
        /// <summary>
        /// Re-entrancy guard: while true, CalculateQty, CalculateExtendedCost, CalculateCost,
        /// CalculateMargin and CalculateList return without doing anything, so unit_qty_extracted
        /// can push a divisor into unit_qty_str without triggering a recalculation.
        /// </summary>
        private bool bCalculating;
        /// <summary>
        /// Public field behind pack_size_found; writing it directly skips the property setter that
        /// also copies the value into pack_size_looked_up.
        /// </summary>
        public int _pack_size_found;
        protected string _upc_looked_up;
        protected int _pack_size_looked_up;
        protected string _upc_code;
        protected string _description;
        protected float _department;
        protected string _deptonly;
        protected string _subdept;
        protected string _extended_cost_str;
        private string _unit_cost_str;
        private string _unit_list_str;
        protected string _unit_qty_str;
        /// <summary>
        /// Set by the last ParseValue call only when the expression was exactly 'a/b'; static, so
        /// shared by every instance and overwritten by the next parse of any field.
        /// </summary>
        private static string _Numerator;
        private static string _Divisor;
        private string _redemption_id_str;
        private string _redemption_str;
        private string _inv_total_str;
        private string _cur_total_str;
        private string _discount_str;
        private string _margin_str;
        protected string _id_orig = "";
        protected string _redemptionID_orig = "";
        protected string _description_orig = "";
        protected string _deptonly_orig = "";
        protected string _subdept_orig = "";
        /// <summary>
        /// Parse-state flags start true, so a freshly created item counts as parsed until a setter
        /// fails to convert its text.
        /// </summary>
        private bool _extended_cost_parsed = true;
        private bool _unit_cost_parsed = true;
        private bool _unit_list_parsed = true;
        private bool _unit_qty_parsed = true;
        private bool _redemption_parsed = true;
        private bool _discount_parsed = true;
        private bool _margin_parsed = true;
        /// <summary>
        /// Error texts are static and shared across all items; each Parse* method clears its own
        /// message first and then sets it from ParseValue's outcome or from a caught exception.
        /// </summary>
        protected static string _UpcCodeErrorMessage = "";
        /// <summary>
        /// True after ParseExtendedCost split off a quantity divisor; unit_qty_extracted consumes
        /// it and CalculateExtendedCost clears it.
        /// </summary>
        private static bool _qty_extracted = false;
        protected static string _RedemptionErrorMessage = "";
        protected static string _DiscountErrorMessage = "";
        protected static string _UnitQtyErrorMessage = "";
        protected static string _UnitCostErrorMessage = "";
        protected static string _UnitListErrorMessage = "";
        protected static string _ExtendedCostErrorMessage = "";
        #endregion

        #region PublicPropertiesSimple
        public string code_type { get; set; }
        public string code_type_looked_up { get; set; }
        public int line_id { get; set; }
        public string inventory_no { get; set; }
        public string vendor_id { get; set; }
        public string upc_found { get; set; }
        public string vendor_upc { get; set; }
        public int pack_size { get; set; }
        public string id { get; set; }
        public float unit_cost { get; set; }
        public string calculated_unit_cost { get; set; }
        public float unit_list { get; set; }
        public float unit_qty { get; set; }
        public string calculated_unit_qty { get; set; }
        public double extended_cost { get; set; }
        public string calculated_extended_cost { get; set; }
        public float inv_total { get; set; }
        public float cur_total { get; set; }
        public float margin { get; set; }
        public int new_item { get; set; }
        public string redemptionID { get; set; }
        public float redemption { get; set; }
        public float discount { get; set; }
        public string fileDate { get; set; }
        public bool useRedemptionInCostCalculation { get; set; }
        public bool isMultipack { get; set; }
        #endregion
        #region PublicPropertiesComplex
        #region PublicLookedUp
        /// <summary>
        /// True only when a lookup has been recorded for the current code: the code is non-empty,
        /// the looked-up code type matches the current one, and the code equals upc_looked_up for
        /// 'UPC/PLU' or vendor_upc for any other type. A multipack, or a lookup that returned no
        /// pack size, accepts any pack size; otherwise pack_size must equal the looked-up one, so
        /// editing the pack size after a lookup makes this false again.
        /// </summary>
        public bool LookedUp
        {
            get
            {
                //lookup must have been done
                if (_upc_code != "" && code_type_looked_up != "" && code_type == code_type_looked_up )
                {
                    if (code_type_looked_up == "UPC/PLU" ? _upc_code == upc_looked_up : _upc_code == vendor_upc)
                    {
                        if (isMultipack || pack_size_looked_up <= 0)
                            return true;

                        return pack_size == pack_size_looked_up;                    
                    }
                }
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Wipes the lookup results before a new lookup. Assigning pack_size_found also zeroes
        /// pack_size_looked_up through its setter, and clearing code_type_looked_up is enough on
        /// its own to make LookedUp false.
        /// </summary>
        public void ClearForLookup()
        {
            line_id = 0;
            upc_looked_up = "";
            upc_found = "";
            pack_size_found = 0;
            new_item_bool = false;
            fileDate = "";
            code_type_looked_up = "";
            calculated_extended_cost = "";
            calculated_unit_cost = "";
            calculated_unit_qty = "";
            isMultipack = false;
        }
        /// <summary>
        /// Example: the lookup found '123' while upc_looked_up holds '1234'; LookedUp is true and
        /// the codes differ, so the item is new. Because pack_size_found's setter copies into
        /// pack_size_looked_up, the pack sizes differ here only when pack_size_looked_up was
        /// assigned afterwards.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return LookedUp && ( isMultipack || (upc_found != upc_looked_up || pack_size_found != pack_size_looked_up ));
            }
        }
        //_pack_size_found
        public int pack_size_found
        {
            get { return _pack_size_found; }
            // Keeps the looked-up pack size in step with the found one, which LookedUp, IsNew and
            // pack_size_update read.
            set { _pack_size_found = value; pack_size_looked_up = value;  }
        }
        //_upc_looked_up
        public string upc_looked_up
        {
            get { return _upc_looked_up; }
            set { _upc_looked_up = value; }
        }

        //_pack_size_looked_up
        public int pack_size_looked_up
        {
            get { return _pack_size_looked_up; }
            set { _pack_size_looked_up = value; }
        }

        //pack_size_update
        public int pack_size_update
        {
            // A positive looked-up pack size wins over the typed pack_size: looked-up 12 with
            // typed 6 yields 12, while looked-up 0 yields 6.
            get
            {
                if (pack_size_looked_up > 0)
                    return pack_size_looked_up;
                else
                    return pack_size;
            }
        }

        #region PublicReset
        /// <summary>
        /// Returns the item to an empty baseline through the *_orig setters, each of which also
        /// resets the current value and its text mirror. Pack sizes survive unless bClearAll is
        /// set. Discount is cleared on the current value only, leaving discount_orig untouched.
        /// Setting redemption_orig runs redemption_str, which recalculates from the zeroed quantity
        /// and cost. With a numeric deptDefault the department ends as deptDefault with
        /// subdepartment '00'. SetCalculationMode runs last so the markers reflect the zeroed
        /// fields.
        /// </summary>
        public void ResetValues(bool bClearAll, string deptDefault)
        {
            if (bClearAll)
                this.pack_size_orig = 0;

            if (bClearAll)
                this.upc_pack_size_orig = 0;

            this.id_orig = "";

            this.unit_cost_orig = 0;

            this.unit_list_orig = 0;

            this.unit_qty_orig = 0;

            this.discount = 0;

            this.redemptionID_orig = "";
            this.redemption_orig = 0;

            this.description_orig = "";

            this.deptonly_orig = deptDefault;
            this.subdept_orig = "0";
            isMultipack = false;
            SetCalculationMode();
        }
        #endregion
        #region SetCalculationMode
        /// <summary>
        /// Chooses which of quantity, unit cost and extended cost is to be derived by filling that
        /// field's calculated_* marker with its current formatted text; QtyCalculated,
        /// UnitCostCalculated and ExtCostCalculated later compare against it. Does nothing unless
        /// extended cost is in use.
        /// </summary>
        public void SetCalculationMode()
        {
                if (!HHSConsts.USE_EXTENDED_COST)
                {
                    return;
                }

                //if qty is blank then clear the calc mode of the unit cost fld

                if (unit_qty == 0)
                {
                    calculated_unit_cost = "";
                    // With no quantity: if cost or extended cost is still missing, extended cost
                    // becomes the derived field. With both present, quantity does: cost 2.50 and
                    // extended 25.00 set calculated_unit_qty to '0.00', so QtyCalculated is true
                    // and, with calculation modes off, the next cost or extended-cost edit calls
                    // CalculateQty and gets 10.
                    if (unit_cost == 0 || extended_cost == 0)
                    {
                        calculated_unit_qty = "";
                        calculated_extended_cost = this.extended_cost_formatted;
                    }
                    else
                    {
                        calculated_unit_qty = this.unit_qty_formatted;
                        calculated_extended_cost = "";
                    }
                }
                else
                    if (unit_cost == 0)
                    {
                        calculated_unit_qty = "";
                        calculated_extended_cost = "";
                        // Quantity present but no cost: unit cost becomes the derived field once
                        // an extended cost exists, and stays unmarked while the total is zero.
                        if (extended_cost == 0)
                        {
                            calculated_unit_cost = "";
                        }
                        else
                        {
                            calculated_unit_cost = this.unit_cost_formatted;
                        }
                    }
                    else
                    {
                        //we don't have enough info yet to determine what field is calculated
                        calculated_unit_qty = "";
                        calculated_unit_cost = "";
                        calculated_extended_cost = "";
                    }
            
        }
        #endregion
        #region PublicHasChanged
        /// <summary>
        /// Compares the current cost, list, quantity, redemption id and amount, full trimmed
        /// description, department text and subdepartment text with their baselines. Discount, pack
        /// size and id are not part of this comparison. The float comparisons are exact equality.
        /// </summary>
        public bool hasChanged
        {
            get
            {
                return this._unit_cost_orig != unit_cost || this._unit_list_orig != unit_list || this._unit_qty_orig != unit_qty ||
                    this._redemptionID_orig != redemptionID || this._redemption_orig != redemption || this._description_orig != this._description.Trim()
                    || this._deptonly_orig != deptonly || this._subdept_orig != subdept;
            }
        }
        public bool hasChangedQty
        {
            get
            {
                return !(this._unit_qty_orig == unit_qty);
            }
        }
        #endregion
        #region PublicCanContinue
        public bool CanContinue
        {
            get
            {
                // Logs at INFO when the lookup debugging switch is on and at level 4 otherwise.
                // Requires a looked-up code, a pack size from 1 to 32767 (the same range
                // ValidatePackSize enforces) and a non-empty id.
                ExceptionLoggingService.Instance.WriteLog(HHSConsts.SET_UPC_LOOKEDUP_DEBUGGING_1 ? ExceptionLoggingService.logevent_INFO : 4, "CanContinue>upc_looked_up='" + upc_looked_up + "' pack_size=" + pack_size_str + " id='" + id + "'");
                if (upc_looked_up == "") return false;
                if (pack_size < 1 || pack_size > 32767) return false;
                if (string.IsNullOrEmpty(id)) return false;
                return true;
            }
        }
        #endregion
        #region PublicValidNewItem
        public bool ValidNewItem
        {
            get
            {
                if (HHSConsts.SET_UPC_LOOKEDUP_DEBUGGING_1)
                {
                    ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_INFO, "ValidNewItem>CanContinue=" + CanContinue.ToString() + " or new_item_bool=" + new_item_bool.ToString());
                }
                if (CanContinue)
                {
                    // A usable item qualifies as new either because the lookup returned a
                    // different code or pack size (IsNew) or because it was flagged new through
                    // new_item.
                    return IsNew || new_item_bool;
                }
                return false;
            }
        }

        #endregion

        #region PublicIsValid
        public bool IsValid
        {
            get
            {
                // Building this log message evaluates ValidNewItem, which in turn logs through
                // CanContinue.
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "ScannedItem.IsValid>upc_looked_up=" + upc_looked_up + " pack_size_update=" + pack_size_update.ToString() + " id=" + id + " iDeptOnly=" + iDeptOnly.ToString() + " iSubdept=" + iSubdept.ToString() + " _redemption_id_str=" + _redemption_id_str + " redemptionID=" + redemptionID + " valid new item=" + this.ValidNewItem.ToString() + " qty=" + unit_qty.ToString() + " extcost=" + extended_cost.ToString());
                //lookup may not have been done (UPC is blank)
                if (upc_looked_up == "") { return true; }
            // Checks the effective pack size, so a looked-up size counts even when the typed
            // pack_size is zero.
            if (pack_size_update < 1 || pack_size_update > 32767) return false;
                if (string.IsNullOrEmpty(id)) return false;

                // Department and subdepartment matter only for items that are not being created as
                // new: the department must be 2 to 32767 and the subdepartment 0 to 99, so 12.05
                // passes while 1.05 fails.
                if (!ValidNewItem)
                {
                    if (iDeptOnly < 2 || iDeptOnly > 32767) return false;
                    if (iSubdept < 0 || iSubdept > 99) return false;
                }

                // An extended cost needs a quantity, but a quantity without an extended cost is
                // accepted.
                if (extended_cost != 0 && unit_qty == 0) return false;

                // The redemption id text must match redemptionID; redemptionID_orig sets both
                // together, so only a later edit to one of them can fail this check.
                if (_redemption_id_str != redemptionID) return false;



                return true;
            }
        }

        #endregion
        #region PublicCanSave
        public bool CanSave
        {
            get
            {
                // BeginAction and EndAction are paired on both return paths. The success path
                // evaluates IsValid twice, once inside the log text and once for the result, so
                // IsValid's own logging appears twice.
                ExceptionLoggingService.Instance.BeginAction(ExceptionLoggingService.logevent_DEBUG, "CanSave>upc_looked_up=" + (upc_looked_up == null ? "(null)" : upc_looked_up));
                if (string.IsNullOrEmpty(upc_looked_up))
                {
                    ExceptionLoggingService.Instance.EndAction(ExceptionLoggingService.logevent_DEBUG, "CanSave<false");
                    return false;
                }
                ExceptionLoggingService.Instance.EndAction(ExceptionLoggingService.logevent_DEBUG, "CanSave<IsValid=" + IsValid.ToString() );
                return IsValid;
            }
        }

        #endregion
        #endregion

        #region ValidateDecimalValue
        /// <summary>
        /// Accepts a lone '.' so an entry can start with a point. Any other text must parse as
        /// non-negative and carry no minus sign. It may contain a point only if the format has one,
        /// and it must survive formatting unchanged, which limits decimal places. With
        /// MarginFormat, '12.3456' round-trips and passes, while '12.34567' formats to '12.3457'
        /// and fails.
        /// </summary>
        private static bool ValidateDecimalValue(string newval, string format)
        {
            if (newval == ".")
                return true;

            float val = HHSUtils2.TryConvertToSingle(newval, -1);
            if (val < 0 || newval.Contains("-")) return false;

            if ((!format.Contains(".")) && newval.Contains("."))
                return false;
            string temp = string.Format(format, val);

            return (val == HHSUtils2.TryConvertToSingle(temp));
        }
        #endregion

        #region UpcCodeValidation

        /// <summary>
        /// Counts rejected UPC entries since upc_code was last assigned; static, so every item
        /// shares the same count.
        /// </summary>
        private static int _InvalidUpcCount = 0;
    
        /// <summary>
        /// Reading the count also sets the shared UPC error message once two or more rejections
        /// have accumulated; below that the message keeps whatever it held before.
        /// </summary>
        public static int InvalidUpcCount
        {
            get
            {
                if (_InvalidUpcCount > 1)
                {
                    _UpcCodeErrorMessage = "' (apostrophe) and ; (semi-colon) are invalid in UPCs.";
                }

                return _InvalidUpcCount;
            }
        }

        /// <summary>
        /// The looked-up code takes precedence over the typed one whenever a lookup has filled it.
        /// </summary>
        public string upc_code_update
        {
            get
            {
                if (string.IsNullOrEmpty(upc_looked_up))
                {
                    return upc_code;
                }

                return upc_looked_up;
            }
        }
        
        public string upc_code
        {
            get
            {
                return _upc_code;
            }
            set
            {
                // Any assignment of a code, valid or not, restarts the rejection count.
                _InvalidUpcCount = 0;
                _upc_code = value;
            }
        }

        /// <summary>
        /// Rejects codes containing an apostrophe or a semicolon and counts each rejection for
        /// InvalidUpcCount.
        /// </summary>
        public static bool ValidateUpcCode(string newval)
        {
            bool fOk = !newval.Contains("'") && !newval.Contains(";");
            if (!fOk)
                _InvalidUpcCount++;
            return fOk;
        }


        public static string UpcCodeErrorMessage
        {
            get
            {
                return _UpcCodeErrorMessage;
            }
        }

        #endregion

        #region Pack_size

        //pack_size_orig
        public int pack_size_orig
        {
            get { return _pack_size_orig; }
            set { _pack_size_orig = value; pack_size = value; }
        }

        //pack_size_str_orig
        public string pack_size_str_orig
        {
            get { return _pack_size_orig.ToString(); }
            // Unparseable text loads a zero baseline, which also zeroes pack_size through
            // pack_size_orig.
            set { pack_size_orig = HHSUtils2.TryConvertToInt32(value, 0); }
        }
        //upc_pack_size
        public int upc_pack_size
        {
            // A stored positive UPC pack size wins. Otherwise the effective pack size applies only
            // when the item id equals the effective UPC code. A blank or different id or code
            // yields 1: id '1234' with code '5678' gives 1, while matching codes give
            // pack_size_update.
            get
            {
                if (upc_pack_size_orig > 0)
                    return upc_pack_size_orig;
                else
                {
                    if (id == "" || upc_code_update == "")
                        return 1;
                    else
                        if (id != upc_code_update)
                            return 1;
                        else
                            return pack_size_update;
                }
            }
        }

        //_upc_pack_size_orig
        public int upc_pack_size_orig
        {
            get { return _upc_pack_size_orig; }
            set { _upc_pack_size_orig = value; }
        }


        //upc_pack_size_str_orig
        public string upc_pack_size_str_orig
        {
            get { return _upc_pack_size_orig.ToString(); }
            set { upc_pack_size_orig = HHSUtils2.TryConvertToInt32(value, 0); }
        }
        #endregion

        #region OrigValues
        //id_orig
        public string id_orig
        {
            get { return _id_orig; }
            set { _id_orig = value; id = value; }
        }

        //unit_cost_orig
        public float unit_cost_orig
        {
            get { return _unit_cost_orig; }
            // The baseline setters write the baseline, the current value and a text mirror built
            // with float.ToString, so the mirror holds unformatted text such as '2.5' rather than
            // '2.5000'.
            set { _unit_cost_orig = value; unit_cost = value; _unit_cost_str = value.ToString(); }
        }
        //unit_list_orig
        public float unit_list_orig
        {
            get { return _unit_list_orig; }
            set { _unit_list_orig = value; unit_list = value; _unit_list_str = value.ToString(); }
        }


        //unit_qty_orig
        public float unit_qty_orig
        {
            get { return _unit_qty_orig; }
            set { _unit_qty_orig = value; unit_qty = value; _unit_qty_str = value.ToString(); }
        }

        public float discount_orig
        {
            get
            {
                return _discount_orig;
            }
            set
            {
                _discount_orig = value; discount = value; _discount_str = value.ToString();
            }
        }


        public string redemptionID_orig
        {
            get { return _redemptionID_orig; }
            // Seeds both redemptionID and _redemption_id_str, so IsValid's equality check starts
            // out true.
            set { _redemptionID_orig = value; redemptionID = value; _redemption_id_str = value; }
        }

        //redemption_orig
        public float redemption_orig
        {
            get { return _redemption_orig; }
            // Unlike the other baselines, this one routes through redemption_str, so loading it
            // reparses the text, sets redemption and triggers a cost or extended-cost
            // recalculation.
            set { _redemption_orig = value; redemption_str = value.ToString(); }
        }

        //redemption_str_orig
        public string redemption_str_orig
        {
            get { return this.redemption_orig.ToString(); }
            set { redemption_orig = HHSUtils2.TryConvertToSingle(value); }
        }




        //description_orig
        public string description_orig
        {
            get { return _description_orig; }
            // Both assignments trim the raw value, so surrounding spaces never reach the baseline
            // or the current description.
            set { _description_orig = value.Trim(); description = value.Trim(); }
        }
        #endregion

        #region description
        //description
        public string description
        {
            get
            {
                // Caps the exposed description at 35 characters; the full trimmed text stays in
                // _description, and hasChanged compares that full text.
                if (_description.Length <= 35)
                {
                    return _description;
                }
                else
                {
                    return _description.Substring(0, 35);
                }
            }
            set { _description = value.Trim(); }
        }


        //line_id_str
        public string line_id_str
        {
            get { return line_id.ToString(); }
            // Non-numeric text leaves line_id at 0 because the conversion exception is swallowed.
            set { line_id = 0; try { line_id = Convert.ToInt32(value); } catch (Exception) { } }
        }

        //deptonly
        public string deptonly
        {
            get { return _deptonly; }
            // Assigning iDeptOnly first rebuilds department from the number and the current
            // subdepartment, which overwrites _deptonly with the split result. The raw text is
            // then stored over it, so deptonly keeps what was typed, such as '012', while
            // department holds 12.xx.
            set { iDeptOnly = HHSUtils2.TryConvertToInt32(value); _deptonly = value;  }
        }

        //deptonly_orig
        public string deptonly_orig
        {
            get { return _deptonly_orig; }
            set { _deptonly_orig = value; deptonly = value; }
        }

        public int iDeptOnly
        {
            get
            {
                return HHSUtils2.TryConvertToInt32(this.deptonly);
            }
            set
            {
                // Reads iSubdept before department is rebuilt, so the subdepartment carries over:
                // with _subdept '05', setting 12 builds '12.05' and department becomes 12.05.
                _deptonly = value.ToString();
                department_str = value.ToString() + "." + string.Format(SubdeptFormat, iSubdept);
            }
        }
        //subdept
        public string subdept
        {
            get { return _subdept; }
            // Never stores the text directly. The value goes through iSubdept, which rebuilds
            // department_str, and _subdept is refilled from department's split. Text that is not
            // an integer from 0 to 99 becomes subdepartment '00'.
            set { iSubdept = HHSUtils2.TryConvertToInt32(value, -1);}
        }

        public string formattedSubdept
        {
            get 
            {
                // Shows the stored text unchanged only when it parses to a negative number;
                // otherwise it returns two digits, so '5' shows as '05' and unparseable text as
                // '00'.
                if (iSubdept < 0)
                    return _subdept;
                else
                    return string.Format(SubdeptFormat, iSubdept);
               
            }
        }

        //subdept_orig
        public string subdept_orig
        {
            get { return _subdept_orig; }
            set { _subdept_orig = value; subdept = value; }
        }

        public int iSubdept
        {
            get
            {
                return HHSUtils2.TryConvertToInt32(this.subdept,0);
            }
            set
            {
                // Out-of-range values fall back to subdepartment 00 rather than failing: deptonly
                // '12' with 150 builds '12.00'.
                department_str = deptonly + "." + string.Format(SubdeptFormat, value >= 0 && value <= 99? value : 0);
            }
        }

        //department
        public float department
        {
            get { return _department; }
            set
            {
                // Splits the two-decimal rendering at the point to refill _deptonly and _subdept:
                // 12.05 renders '12.05', giving '12' and '05', and 7.1 renders '7.10', giving
                // subdepartment '10'.
                _department = value;
                string val = formattedDeptSubdept;
                char[] sep = { '.' };
                string[] stringParts = val.Split(sep);

                _deptonly = stringParts[0];
                _subdept = stringParts[1];
            }
        }

        public string formattedDeptSubdept
        {
            get
            {
                return string.Format(DeptSubFormat, _department);
            }
        }


        //department_str
        public string department_str
        {
            get { return department.ToString(); }
            set
            {
                // Department falls back to 2.00 (deptonly '2', subdept '00') when the text does
                // not convert; the failure is only logged, and a successful conversion overwrites
                // the fallback.
                department = 2;
                try { department = Convert.ToSingle(value); }
                catch (Exception)
                {
                    ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "ERROR department_str could not convert " + value);
                }
            }
        }

        //department_str_orig
        public string department_str_orig
        {
            get
            {
                // Rebuilds the baseline as department text plus a two-digit subdepartment,
                // treating an unparseable subdepartment baseline as 00.
                return _deptonly_orig + "." + string.Format(ScannedItem.SubdeptFormat, HHSUtils2.TryConvertToInt32(_subdept_orig, 0)); 
            }
            set
            {
                // Parses through department_str and then copies the split parts into the
                // baselines, so the current and baseline department match afterwards.
                department_str = value;
                _deptonly_orig = _deptonly;
                _subdept_orig = _subdept;
            }
        }
        #endregion

        #region pack_size

        public string pack_size_str
        {
            get 
            {
                return pack_size.ToString(); 
            }
        }

        /// <summary>
        /// Empty text is allowed while editing. Otherwise the text may have no decimal point and no
        /// leading zero. It must then pass the decimal check against the pointless pack format and
        /// fall in the 1 to 32767 range. '24' passes, while '024', '2.5' and '40000' fail.
        /// </summary>
        public static bool ValidatePackSize(string newval)
        {
            if (newval == "")
                return true;

            {
                if (newval.Contains(".") || newval.StartsWith("0"))
                    return false;
            }

            bool result = ScannedItem.ValidateDecimalValue(newval, PackSizeFormat);
            if (result)
            {
                int val = HHSUtils2.TryConvertToInt32(newval);
                if (val < 1 || val > 32767) return false; 
            }
            return result;
        }
        //upc_pack_size_str
        public string upc_pack_size_str
        {
            get
            {
                // Blank when the derived UPC pack size is not positive, which can happen only
                // through the pack_size_update branch.
                if (upc_pack_size > 0)
                    return upc_pack_size.ToString();
                else
                    return "";
            }
        }

        #endregion

        #region extended_cost

        public string extended_cost_formatted
        {
            get
            {
                return string.Format(ExtendedCostFormat, this.extended_cost);
            }
        }

        public bool extended_cost_parsed
        {
            get { return _extended_cost_parsed; }
        }

        public bool qty_extracted
        {
            // Reports the shared static flag, so it reflects the last ParseExtendedCost call made
            // for any item.
            get { return _qty_extracted; }
        }


        //extended_cost_str
        public string extended_cost_str
        {
            get
            {
                    return _extended_cost_str;
            }
            set
            {
                // Parses a typed extended cost, allowing a leading minus and reading digits
                // without a point as cents, stores it, and then recalculates whichever of unit
                // cost or quantity is the derived field. lastformatted captures the previous value
                // so recalculation happens only when the two-decimal display actually changes.
                int sign = 1;
                ImpliedDecimalConverter conv = new ImpliedDecimalConverter(value);

                {

                    string lastformatted = extended_cost_formatted;

                    extended_cost = 0;
                    ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "extended_cost_str>conv.trimmed='" + (conv.trimmed) + "'");
                    // A blank entry or a lone minus leaves extended_cost at 0 and marks it
                    // unparsed, while keeping the text for the field.
                    if (conv.trimmed == "-" || conv.trimmed == "")
                    {
                        this._extended_cost_str = conv.trimmed;
                        this._extended_cost_parsed = false;
                    }
                    else
                    {
                        string trimmedValue = conv.trimmed;
                        // The sign is stripped and the remaining digits are re-wrapped so the
                        // implied-decimal rule applies to them: '-2500' becomes -25.00.
                        if (conv.trimmed[0] == ('-'))
                        {
                            string wrkstr = conv.trimmed.Substring(1);
                            sign = -1;
                            conv = new ImpliedDecimalConverter(wrkstr);

                        }

                        if (conv.Convert())
                        {
                            // Magnitudes above Int32.MaxValue are rejected with the shared error
                            // message and leave extended_cost at 0.
                            if (conv.parsed > Int32.MaxValue)
                            {
                                _ExtendedCostErrorMessage = "Valid extended cost is " + (-Int16.MaxValue).ToString() + " to " + Int16.MaxValue.ToString();
                                _extended_cost_parsed = false;
                            }
                            else
                            {
                                extended_cost = sign * conv.parsed;
                                _extended_cost_parsed = true;

                                // A zero total, other than a bare point being typed, forgets the
                                // derived cost and total markers. With no quantity but both cost
                                // and total present, quantity becomes the derived field: cost 2.50
                                // and total 25.00 mark qty '0.00', so with calculation modes off
                                // the branch below computes 10.
                                if ((this.extended_cost == 0) && (value != "."))
                                {
                                    calculated_extended_cost = "";
                                    calculated_unit_cost = "";
                                }
                                else if ((unit_qty == 0) && (unit_cost != 0) && (extended_cost != 0))
                                {
                                    calculated_extended_cost = "";
                                    calculated_unit_cost = "";
                                    calculated_unit_qty = unit_qty_formatted;
                                }
                               

                                // With calculation modes on, or when quantity is not derived, a
                                // changed total that was typed rather than derived recomputes unit
                                // cost and margin; otherwise quantity is derived from the total
                                // and cost.
                                if (HHSConsts.ENABLE_CALCULATION_MODES || !QtyCalculated)
                                {
                                    if (!ExtCostCalculated && extended_cost_formatted != lastformatted)
                                    {
                                        CalculateCost();
                                        CalculateMargin();
                                    }
                                }
                                else
                                {
                                    CalculateQty();
                                }
                            }
                        }
                        else
                        {
                            this._extended_cost_parsed = false;
                        }
                        // The field keeps the trimmed text as typed, including its sign, not the
                        // reformatted value.
                        this._extended_cost_str = trimmedValue;
                    }
                    // On failure the dependent field is zeroed under the same choice as above, so
                    // a bad total cannot leave a stale cost or quantity behind.
                    if (!this._extended_cost_parsed)
                    {
                        if (HHSConsts.ENABLE_CALCULATION_MODES || !QtyCalculated)
                        {
                            if (!ExtCostCalculated && extended_cost_formatted != lastformatted)
                            {
                                unit_cost = 0;
                            }
                        }
                        else
                        {
                            unit_qty = 0;
                        }
                    }
                }
            }
        }
        #endregion

        #region unit_cost

        public string unit_cost_formatted
        {
            get
            {
                return string.Format(UnitCostFormat, this.unit_cost);
            }
        }

        public bool unit_cost_parsed
        {
            get { return _unit_cost_parsed; }
        }
        public bool unit_cost_changed
        {
            get { return !(unit_cost == unit_cost_orig); }
        }
        //unit_cost_str
        public string unit_cost_str
        {
            get
            {
                return _unit_cost_str;
            }
            set
            {
                // Digits without a point are read as cents: '250' becomes 2.50, and the stored
                // text becomes '2.50'.
                string lastformatted = this.unit_cost_formatted;
                ImpliedDecimalConverter conv = new ImpliedDecimalConverter(value);
                unit_cost = 0;
                if (conv.trimmed == "")
                {
                    this._unit_cost_parsed = false;
                }
                else
                {
                    if (conv.Convert())
                    {
                        unit_cost = (float)conv.parsed;
                        this._unit_cost_parsed = true;
                        // && binds tighter than ||, so this reads: calculation modes off, or the
                        // cost was typed rather than derived and its four-decimal display changed.
                        // Inside, extended cost is recomputed, unless quantity is the derived
                        // field with modes off, in which case quantity is derived instead.
                        if (!HHSConsts.ENABLE_CALCULATION_MODES || !this.UnitCostCalculated && unit_cost_formatted != lastformatted)
                        {
                            if ((this.unit_cost == 0) && (value != "."))
                            {
                                calculated_unit_qty = "";
                                calculated_unit_cost = "";
                            }

                            if (HHSConsts.ENABLE_CALCULATION_MODES || !QtyCalculated)
                            {
                                this.CalculateExtendedCost();
                            }
                            else
                            {
                                CalculateQty();
                            }

                        }
                        // Margin is refreshed after every successful cost parse, even when the
                        // recalculation above was skipped.
                        CalculateMargin();
                    }
                    else
                    {
                        this._unit_cost_parsed = false;
                    }
                }
                this._unit_cost_str = conv.trimmed;
                // An unparsed cost zeroes extended cost, or zeroes quantity when quantity is the
                // derived field and modes are off.
                if (!this._unit_cost_parsed)
                {
                    if (HHSConsts.ENABLE_CALCULATION_MODES || !QtyCalculated)
                    {
                        this.extended_cost = 0;
                    }
                    else
                    {
                        this.unit_qty = 0;
                    }
                }
            }
        }

        //unit_cost_str_orig
        public string unit_cost_str_orig
        {
            get { return this.unit_cost_orig.ToString(); }
            // Baseline text goes through TryConvertToSingle without the implied-decimal rule, so
            // '250' loads 250, not 2.50.
            set { unit_cost_orig = HHSUtils2.TryConvertToSingle(value); }
        }
        #endregion
        #region unit_list

        public bool unit_list_parsed
        {
            get { return _unit_list_parsed; }
        }

        public string unit_list_formatted
        {
            get
            {
                return String.Format(UnitListFormat, this.unit_list);
            }
        }

        //unit_list_str
        public string unit_list_str
        {

            get
            {
                return _unit_list_str;
            }
            set
            {
                // Uses the same implied-cent parsing as cost, but list price only feeds margin, so
                // nothing else is recalculated.
                ImpliedDecimalConverter conv = new ImpliedDecimalConverter(value);

                unit_list = 0;

                if (conv.trimmed == "")
                {
                    this._unit_list_parsed = false;
                }
                else
                    if (conv.Convert())
                    {
                        unit_list = (float)conv.parsed;
                        this._unit_list_parsed = true;
                        CalculateMargin();

                    }
                    else
                    {
                        this._unit_list_parsed = false;
                    }

                this._unit_list_str = conv.trimmed;

            }
        }

        //unit_list_str_orig
        public string unit_list_str_orig
        {
            get { return this.unit_list_orig.ToString(); }
            set { unit_list_orig = HHSUtils2.TryConvertToSingle(value); }
        }
        #endregion

        #region unit_qty

        // unit_qty
        public string unit_qty_formatted
        {
            get
            {

                return String.Format(UnitQtyFormat, this.unit_qty);
            }
        }

        /// <summary>
        /// Expects a single-character string: LastIndexOfAny returns 0 exactly when that character
        /// is a digit, a point, a minus or one of the operators x, X, * and /.
        /// </summary>
        private static bool ValidCalcChar(string chkchr)
        {
            return (0 == chkchr.LastIndexOfAny(new char[] { 'x','X','*','/',
                                                            '.',
                                                            '-',
                                                            '0','1','2','3','4','5','6','7','8','9'}));
        }

        /// <summary>
        /// Same test without the multiplication operators, for fields that accept only division.
        /// </summary>
        public static bool ValidDivCalcChar(string chkchr)
        {
            return (0 == chkchr.LastIndexOfAny(new char[] { '/',
                                                            '.',
                                                            '-',
                                                            '0','1','2','3','4','5','6','7','8','9'}));
        }
        /// <summary>
        /// Checks the character just inserted at position in newval. A minus is allowed only as the
        /// first character and only with bAllowNegative. A point straight after a point is refused,
        /// and so are two operators in a row, because both map to -1 here: '3x/' fails at '/',
        /// while '3x.' passes since a point counts as 0.
        /// </summary>
        public static bool CanInsertInCalcField(string newval, int position, bool bAllowNegative)
        {
            if (position < newval.Length && position >= 0)
            {
                string newChr = newval.Substring(position, 1);
                // A minus anywhere but the first position makes every insertion fail.
                int iMinus = newval.IndexOf("-");
                if (iMinus <= 0 && ValidCalcChar(newChr))
                {
                    if (newChr != "-" || bAllowNegative)
                    {
                        if (position > 0)
                        {
                            string lastChr = newval.Substring(position - 1, 1);
                            if (newChr == "." && lastChr == ".")
                            {
                                return false;
                            }
                            int newCode = (newChr == "." ? 0 : HHSUtils2.TryConvertToInt32(newChr, -1));
                            int lastCode = (lastChr == "." ? 0 : HHSUtils2.TryConvertToInt32(lastChr, -1));
                            if (newChr == "-")
                            {
                                return false;
                            }
                            if (newCode == -1 && lastCode == -1)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        public static string RedemptionErrorMessage
        {
            get
            {
                return _RedemptionErrorMessage;
            }
        }

        public static string DiscountErrorMessage
        {
            get
            {
                return _DiscountErrorMessage;
            }
        }

        public static string UnitQtyErrorMessage
        {
            get
            {
                return _UnitQtyErrorMessage;
            }
        }

        public static string UnitCostErrorMessage
        {
            get
            {
                return _UnitCostErrorMessage;
            }
        }

        public static string UnitListErrorMessage 
        {
            get
            {
                return _UnitListErrorMessage;
            }
        }

        public static string ExtendedCostErrorMessage
        {
            get
            {
                return _ExtendedCostErrorMessage;
            }
        }

        /// <summary>
        /// Scratch message written by ParseValue and copied by each Parse* wrapper into its own
        /// field.
        /// </summary>
        private static string _ErrorMessage = string.Empty;
        /// <summary>
        /// Evaluates numbers joined by x, X, * or / strictly left to right, without precedence. It
        /// uses longs scaled by 10,000 so results keep four decimals. lVal starts at 1.0 (10000),
        /// and each term multiplies or divides into it. On any bad term it returns the echoed
        /// expression with '?' marking the faulty parts and sets _ErrorMessage; otherwise it
        /// returns the result formatted with format.
        /// </summary>
        private static string ParseValue(string newval, string format, bool bImpliedDecimal)
        {
            string retValue = string.Empty;
            bool bError = false;
            bool bDivZero = false;
            int iPos = 0;
            string[] pArgs = newval.Split(new char[] { 'x','X','*','/'});
            string strMathOp = string.Empty;
            long lVal = 10000;
            string numerator = string.Empty;
            _ErrorMessage = string.Empty;
            _Divisor = string.Empty;
            _Numerator = string.Empty;

            // Example: '1234x3' with implied decimals rewrites the first term to '12.34', giving
            // '12.34x3'. The rest of newval is reattached so operator positions still line up with
            // the terms.
            if (bImpliedDecimal && pArgs.Length > 0 && !pArgs[0].Contains("."))
            {
                long l = HHSUtils2.TryConvertToInt64(pArgs[0].Trim(), Int64.MinValue);
                if (l != Int64.MinValue)
                {
                    double d = l / 100 + ((double)(l % 100) / 100);
                    int orgLen = pArgs[0].Length;
                    pArgs[0] = string.Format("{0:0.00}", d);
                    newval = pArgs[0] + newval.Substring(orgLen);
                }
            }
            
            foreach( string arg in pArgs )
            {
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG , "ParseValue>part='" + arg + "'");
                if (!string.IsNullOrEmpty(arg))
                {
                    // Each term may carry its own leading minus, and the rest must parse as a
                    // number; val can be negative here only through TryConvertToDouble's -1
                    // fallback.
                    int iSign = (arg.Substring(0, 1) == "-" ? -1 : 1);
                    string work = arg.Substring(iSign < 0 ? 1 : 0);
                    double val = HHSUtils2.TryConvertToDouble(work, -1);
                    if (val < 0)
                    {
                        bError = true;
                        retValue = retValue + '?';
                    }
                    else if (val == 0 && strMathOp == "/" )
                    {
                        // A zero divisor is flagged before any arithmetic, echoing the term
                        // followed by '?'.
                        bError = true;
                        bDivZero = true;
                        retValue = retValue + arg + '?';
                    }
                    else
                    {
                        retValue = retValue + arg;


                        if (strMathOp == "/")
                        {
                            // Numerator and divisor are recorded only for a single 'a/b', so
                            // ParseExtendedCost can treat b as a quantity.
                            if (pArgs.Length == 2)
                            {
                                _Divisor = arg;
                                _Numerator = numerator;
                            }

                            // Division scales up by another 10,000 before dividing and back down
                            // after. The divisor is first rounded to a whole number with halves
                            // going down, so '10/4' gives 2.5 but '10/2.5' divides by 2 and gives
                            // 5. A nonzero divisor of about 0.5 or less rounds to zero and throws,
                            // which the Parse* wrappers catch.
                            lVal = lVal * 10000;
                            lVal = (long)(lVal / ((iSign) * (long)(val + .499999)));
                            lVal = lVal / 10000;
                        }
                        else
                        {
                            // Multiplication rounds the term to four decimals and rescales: lVal
                            // 10000 times 12.34 gives 123400 (12.34), then times 3 gives 370200
                            // (37.02).
                            lVal = lVal * ((iSign) * ((long)(val * 10000 + .499999)));
                            lVal = lVal / 10000;
                        }
                    }
                }
                else
                {
                    bError = true;
                    retValue = retValue + '?';
                }
                // iPos advances by each term's length plus one operator, picking up the operator
                // that precedes the next term; the last term has none.
                iPos += arg.Length;
                if (iPos < newval.Length)
                {
                    strMathOp = newval.Substring(iPos, 1);
                    retValue = retValue + strMathOp;
                }
                iPos++;

                // The previous term is kept so the division branch can record it as the numerator.
                numerator = arg;
            }

            // On error the saved numerator and divisor are cleared, so qty extraction cannot use
            // them.
            if (bError)
            {
                _Divisor = string.Empty;
                _Numerator = string.Empty;

                if (bDivZero) { _ErrorMessage = "Attempt to divide by zero in the calculation."; }
                else { _ErrorMessage = "Missing or invalid values in the calculation."; }
                return retValue;
            }

            // Unscales the result, so 370200 gives 37 + 0.02 = 37.02 before formatting.
            float val2 = (lVal / 10000) + ((lVal % 10000) / 10000.0f);
            return string.Format(format, val2);
        }

        /// <summary>
        /// Evaluates an extended-cost expression with implied cents. When qty extraction is enabled
        /// and the entry was 'a/b', the result is a, not a/b, and the shared flag tells the caller
        /// to read b through unit_qty_extracted. For example, '2500/10' becomes '25.00/10', returns
        /// '25.00' and leaves divisor '10'. An empty entry returns blank and prompts only when
        /// neither quantity nor cost has focus. An exception yields '0.00' with the message.
        /// </summary>
        public static string ParseExtendedCost(string newval, bool focusOnQty, bool focusOnCost)
        {
            _ExtendedCostErrorMessage = string.Empty;
            _qty_extracted = false;
            if (string.IsNullOrEmpty(newval))
            {
                if (!focusOnQty && !focusOnCost)
                {
                    _ExtendedCostErrorMessage = "Please supply an Extended Cost, Qty or Cost.";
                }

                return "";
            }

            try
            {
                string retValue = ParseValue(newval, ExtendedCostFormat, true);
                _ExtendedCostErrorMessage = ScannedItem._ErrorMessage;

                if (string.IsNullOrEmpty(ExtendedCostErrorMessage) && HHSConsts.ENABLE_EXTCOST_QTY_CALCULATION && !string.IsNullOrEmpty(ScannedItem._Divisor))
                {
                    _qty_extracted = true;
                }
                if (_qty_extracted)
                {
                    if (string.IsNullOrEmpty(ScannedItem._Numerator))
                    {
                        _qty_extracted = false;
                    }
                    else
                    {
                        double dVal = HHSUtils2.TryConvertToDouble(ScannedItem._Numerator, -1);
                        // If the numerator text does not parse, it is returned as it stands.
                        return (dVal < 0 ? _Numerator : string.Format(ExtendedCostFormat, dVal)); 
                    }
                }
                return retValue;
            }
            catch (System.Exception e)
            {
                _ExtendedCostErrorMessage = "Unable to parse the Extended Cost calculation.\n\n" + e.Message;

            }

            return string.Format(ExtendedCostFormat, 0);
        }


        /// <summary>
        /// Quantity expressions have no implied decimal, so '12' means twelve. An empty entry
        /// returns blank with a prompt, and an exception returns '0.00'.
        /// </summary>
        public static string ParseUnitQty(string newval)
        {
            _UnitQtyErrorMessage = string.Empty;
            if (string.IsNullOrEmpty(newval))
            {
                _UnitQtyErrorMessage = "Please supply a Qty.";
                return "";
            }

            try
            {
                string retValue = ParseValue(newval, UnitQtyFormat, false);
                _UnitQtyErrorMessage = ScannedItem._ErrorMessage;
                return retValue;
            }
            catch (System.Exception e)
            {
                _UnitQtyErrorMessage = "Unable to parse the Qty calculation.\n\n" + e.Message;

            }

            return string.Format(UnitQtyFormat, 0);
        }

        /// <summary>
        /// Cost, list and discount use implied cents, so '250' becomes '2.5000' in the four-decimal
        /// cost format; each wrapper copies ParseValue's shared message into its own field.
        /// </summary>
        public static string ParseUnitCost(string newval)
        {
            _UnitCostErrorMessage = string.Empty;
            if (string.IsNullOrEmpty(newval))
            {
                _UnitCostErrorMessage = "Please supply a Cost.";
                return "";
            }

            try
            {
                string retValue = ParseValue(newval, UnitCostFormat, true);
                _UnitCostErrorMessage = ScannedItem._ErrorMessage;
                return retValue;
            }
            catch (System.Exception e )
            {
                _UnitCostErrorMessage = "Unable to parse the Cost calculation.\n\n" + e.Message;
                
            }

            return string.Format(UnitCostFormat,  0);
        }

        public static string ParseUnitList(string newval)
        {
            _UnitListErrorMessage = string.Empty;
            if (string.IsNullOrEmpty(newval))
            {
                _UnitListErrorMessage = "Please supply a List price.";
                return "";
            }

            try
            {
                string retValue = ParseValue( newval, UnitListFormat, true);
                _UnitListErrorMessage = ScannedItem._ErrorMessage;
                return retValue; 
            }
            catch( System.Exception e)
            {
                _UnitListErrorMessage = "Unable to parse the List calculation.\n\n" + e.Message;
            }

            return string.Format(UnitListFormat, 0);
        }

        public static string ParseDiscount(string newval)
        {
            _DiscountErrorMessage = string.Empty;
            if (string.IsNullOrEmpty(newval))
            {
                _DiscountErrorMessage = "Please supply a Discount.";
                return "";
            }

            try
            {
                string retValue = ParseValue(newval, DiscountFormat, true); 
                _DiscountErrorMessage = ScannedItem._ErrorMessage;
                return retValue; 
            }
            catch (System.Exception e)
            {
                _DiscountErrorMessage = "Unable to parse the Discount calculation.\n\n" + e.Message;
                
            }

            return string.Format(DiscountFormat, 0);
        }

        /// <summary>
        /// Like quantity, redemption is parsed without implied cents, so '250' stays 250.00.
        /// </summary>
        public static string ParseRedemption(string newval)
        {
            _RedemptionErrorMessage = string.Empty;
            if (string.IsNullOrEmpty(newval))
            {
                _RedemptionErrorMessage = "Please supply a Redemption Amount.";
                return "";
            }

            try
            {
                string retValue = ParseValue(newval, RedemptionFormat, false);

                _RedemptionErrorMessage = ScannedItem._ErrorMessage;
                    return retValue; 
            }
            catch (System.Exception e)
            {
                _RedemptionErrorMessage = "Unable to parse the Redemption calculation.\n\n" + e.Message;
                
            }

            return string.Format(RedemptionFormat, 0);
        }

        public bool unit_qty_parsed
        {
            get { return _unit_qty_parsed; }
        }

        /// <summary>
        /// Consumes the shared flag set by ParseExtendedCost. The saved divisor is written through
        /// unit_qty_str while bCalculating is raised, so the setter stores the quantity without
        /// deriving anything from it. Returns the formatted quantity whether or not a divisor was
        /// applied.
        /// </summary>
        public string unit_qty_extracted
        {
            get
            {
                if (_qty_extracted)
                {
                    _qty_extracted = false;
                    bCalculating = true;
                    unit_qty_str = _Divisor;
                    bCalculating = false;
                }
                return unit_qty_formatted;
            }
        }

        //unit_qty_str
        public string unit_qty_str
        {
            get
            {
                return _unit_qty_str;
            }
            set
            {

                // Quantities are parsed as typed, with no implied decimal, and are limited to
                // ±32767; a parse failure shows up as the float.MaxValue fallback.
                string temp = value.Trim();
                unit_qty = 0;
                if (temp == "-" || temp == "")
                {
                    this._unit_qty_str = temp;
                    this._unit_qty_parsed = false;
                }
                else
                {
                    float dval = HHSUtils2.TryConvertToSingle(temp, float.MaxValue);
                    if (dval == float.MaxValue)
                    {
                        this._unit_qty_parsed = false;
                    }
                    else
                    {
                        float val = dval < 0 ? -dval : dval;
                        if (val > Int16.MaxValue)
                        {
                            _UnitQtyErrorMessage = "Valid quantity is " + (-Int16.MaxValue).ToString() + " to " + Int16.MaxValue.ToString();
                            this._unit_qty_parsed = false;
                        }
                        else
                        {
                            unit_qty = dval;
                            this._unit_qty_parsed = true;
                            // A zero quantity forgets the derived cost and quantity markers.
                            if ((this.unit_qty == 0) && (value != "."))
                            {
                                calculated_unit_cost = "";
                                calculated_unit_qty = "";
                            }
                            // With calculation modes on, or with a typed cost, extended cost is
                            // recomputed; with modes off and a derived cost, cost and margin are
                            // recomputed from the total and the quantity.
                            if (HHSConsts.ENABLE_CALCULATION_MODES || !this.UnitCostCalculated)
                            {
                                CalculateExtendedCost();
                            }
                            else
                            {
                                CalculateCost();
                                CalculateMargin();
                            }
                        }
                    }
                    // The raw, untrimmed input is kept as the field text, even when it failed to
                    // parse.
                    this._unit_qty_str = value;
                }
                // On failure the field that would have been derived is zeroed, but only if its own
                // last parse succeeded, so an unparsed total or cost keeps its state.
                if (!this._unit_qty_parsed)
                {
                    if (HHSConsts.ENABLE_CALCULATION_MODES || !this.UnitCostCalculated)
                    {
                        if (this.extended_cost_parsed)
                        {
                            this.extended_cost = 0;
                        }
                    }
                    else
                    {
                        if (this.unit_cost_parsed)
                        {
                            unit_cost = 0;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Derives quantity = extended cost / (cost - discount + redemption), with redemption only
        /// when useRedemptionInCostCalculation is set. Costs are scaled by 100,000 and the total by
        /// 1,000,000,000, so the long quotient carries four decimals: total 25.00 over cost 2.50
        /// gives 25,000,000,000 / 250,000 = 100,000, i.e. 10.0000. A net cost of zero leaves the
        /// quantity untouched but still marks quantity as the derived field.
        /// </summary>
        private void CalculateQty()
        {
            if (!this.bCalculating)
            {
                long ldisc = (long)(this.discount * 100000 + .49999999);
                long lredem = this.useRedemptionInCostCalculation ? (long)(this.redemption * 100000 + .49999999) : 0L;
                long lcost = (long)(unit_cost * 100000 + .49999999);
                long lextcost = (long)(extended_cost * 1000000000 + .5);      //yea 5 zeros, the 0 will be truncated after the * 10,000 as long as total cost stays below 2,147,483,647
                long lcomplexcost = lcost - ldisc + lredem;
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "CalculateQty lextcost=" + lextcost.ToString() + " lcostcomplex=" + lcomplexcost.ToString());
                if (lcomplexcost != 0)
                {
                    long lval = lextcost / lcomplexcost;    //this is still less than 2,147,483,647
                    bCalculating = true;
                    unit_qty = (float)((lval / 10000) + ((lval % 10000) / 10000.0));
                    this._unit_qty_parsed = true;
                    bCalculating = false;
                }
                calculated_unit_qty = unit_qty_formatted;
                calculated_extended_cost = "";
                calculated_unit_cost = "";

            }

        }
        /// <summary>
        /// Derives extended cost = quantity x (cost - discount + redemption). Quantity is scaled by
        /// 10,000 and money by 1,000,000, so the product is scaled by 10^10: 10 units at 2.50 gives
        /// 100,000 x 2,500,000 = 250,000,000,000, i.e. 25.00. There is no zero check, so it assigns
        /// every time it runs, marks extended cost as derived and clears the shared qty-extracted
        /// flag.
        /// </summary>
        private void CalculateExtendedCost()
        {
            if (!this.bCalculating)
            {
                long lqty = (long)(unit_qty * 10000 + .499999F);      //modified to 4 decimal place
                long lcost = (long)(unit_cost * 1000000 + .499999999);   //modified for 4 decimal places
                long ldisc = (long)(discount * 1000000 + .499999999);
                long lredem = this.useRedemptionInCostCalculation ? (long)(redemption * 1000000 + .499999999) : 0L;
                long lextcost = lqty * (lcost - ldisc + lredem);
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "CalculateExtendedCost lqty=" + lqty.ToString() + " lcost=" + lcost.ToString() + " ldisc=" + ldisc.ToString() + " lredem=" + lredem.ToString() + " lextcost=" + lextcost.ToString());
                {
                    bCalculating = true;
                    extended_cost = (double)((lextcost / 10000000000) + ((lextcost % 10000000000) / 10000000000.0));    //$ calc accurate for up to 99,999,999,999$ ext cost!!!
                    this._extended_cost_parsed = true;
                    _qty_extracted = false;
                    calculated_extended_cost = extended_cost_formatted;
                    calculated_unit_cost = "";
                    calculated_unit_qty = "";
                    ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "CalculateExtendedCost>" + extended_cost.ToString());
                    bCalculating = false;
                }
            }
        }

        /// <summary>
        /// True while the field still shows exactly the value last derived for it; once the user
        /// types a different total, the formatted text no longer matches and the field counts as
        /// entered.
        /// </summary>
        public bool ExtCostCalculated
        {
            get { 
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "ExtCostCalculated calc extcost='" + (string.IsNullOrEmpty(calculated_extended_cost) ? "" : calculated_extended_cost) + "' ext cost='" + (string.IsNullOrEmpty(extended_cost_formatted) ? "" : extended_cost_formatted) + "'");
                return !string.IsNullOrEmpty(calculated_extended_cost) && !string.IsNullOrEmpty(extended_cost_formatted) && calculated_extended_cost == extended_cost_formatted; 
            }
        }

        /// <summary>
        /// Inverse of CalculateExtendedCost: cost = total / quantity + discount - redemption, so
        /// the result is the price before discount. Total 25.00 over 10 units gives 25,000,000,000
        /// / 100,000 = 250,000, i.e. 2.50000, and a 0.10 discount adds 10,000 for 2.60. Zero
        /// quantity leaves cost unchanged but still marks it as derived.
        /// </summary>
        public void CalculateCost()
        {
            if (!this.bCalculating)
            {
                long lqty = (long)(unit_qty * 10000 + .499999F);      //modified to 4 decimal places
                long ldisc = (long)(discount * 100000 + .49999999);
                long lredem = this.useRedemptionInCostCalculation ? (long)(redemption * 100000 + .49999999) : 0L;
                long lextcost = (long)(extended_cost * 1000000000 + .5);      //yea 5 zeros, the 0 will be truncated after the * 10,000 as long as total cost stays below 2,147,483,647
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "CalculateCost lqty=" + lqty.ToString() + " lextcost=" + lextcost.ToString());
                if (lqty != 0)
                {
                    long lcost = (long)(lextcost / lqty) + ldisc - lredem;
                    bCalculating = true;
                    unit_cost = (float)((lcost / 100000) + ((lcost % 100000) / 100000.0));
                    this._unit_cost_parsed = true;
                    ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "CalculateCost>" + unit_cost.ToString());
                    bCalculating = false;
                }
                calculated_unit_cost = unit_cost_formatted;
                calculated_extended_cost = "";
                calculated_unit_qty = "";
            }

        }

        /// <summary>
        /// Same matching rule as ExtCostCalculated, applied to the four-decimal cost text.
        /// </summary>
        public bool UnitCostCalculated
        {
            get
            {
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "UnitCostCalculated calc cost='" + (string.IsNullOrEmpty(calculated_unit_cost) ? "" : calculated_unit_cost) + "' unit cost='" + (string.IsNullOrEmpty(unit_cost_formatted) ? "" : unit_cost_formatted) + "'");
                return !string.IsNullOrEmpty(calculated_unit_cost) && !string.IsNullOrEmpty(unit_cost_formatted) && calculated_unit_cost == unit_cost_formatted; 
            }
        }

        public bool QtyCalculated
        {
            get 
            {
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "QtyCalculated calc qty='" + (string.IsNullOrEmpty(calculated_unit_qty) ? "" : calculated_unit_qty) + "' qty='" + (string.IsNullOrEmpty(unit_qty_formatted) ? "" : unit_qty_formatted) + "'");
                return !string.IsNullOrEmpty(calculated_unit_qty) && !string.IsNullOrEmpty( unit_qty_formatted) && calculated_unit_qty == unit_qty_formatted; 
            }
        }

        /// <summary>
        /// Margin is a percentage of list price: 10000 x (list - cost) / (list / 100), with both
        /// scaled by 10,000. List 5.00 and cost 4.00 give 100,000,000 / 500 = 200,000, i.e.
        /// 20.0000. A zero or negative list or cost sets margin 0, and the margin is marked parsed
        /// either way.
        /// </summary>
        public void CalculateMargin()
        {
            if (!this.bCalculating)
            {
                long lcost = (long)(unit_cost * 10000 + .4999999);
                long llist = (long)(unit_list * 10000 + .4999999);   //modified for 4 decimal places
                this.bCalculating = true;
                if (llist > 0 && lcost > 0)
                {
                    long lmargin = 10000 * (llist - lcost) / (llist / 100);   //modified for 4 decimal places
                    margin = (float)((lmargin / 10000) + ((lmargin % 10000) / 10000.0));   //modified for 4 decimal places
                }
                else
                {
                    margin = 0;
                }
                ExceptionLoggingService.Instance.WriteLog(ExceptionLoggingService.logevent_DEBUG, "CalculateMargin>" + this.margin_formatted);
                this._margin_parsed = true;
                this.bCalculating = false;
            }
        }
        /// <summary>
        /// Inverts the margin: list = cost / (1 - margin/100), applied only for margins strictly
        /// between 0 and 100. Cost 4.00 and margin 20 give 100,000 x 40,000 / 800,000 = 5,000,
        /// scaled by 1,000, so 5.000. Outside that range unit_list keeps its previous value.
        /// </summary>
        private void CalculateList()
        {
            if (!this.bCalculating)
            {
                long lcost = (long)(unit_cost * 10000 + .4999999);
                long lmargin = (long)(margin * 10000 + .4999999);   //modified for 4 decimal places
                
                this.bCalculating = true;
                if (lmargin > 0 && lmargin < 1000000)
                {
                    long llist = 100000 * lcost / (100 * 10000 - lmargin);   //modified for 4 decimal places
                    unit_list = (float)((llist / 1000) + ((llist % 1000) / 1000.0));   //modified for 4 decimal places
                    this._unit_list_parsed = true;
                }
                this.bCalculating = false;
            }
        }

        //unit_qty_str_orig
        public string unit_qty_str_orig
        {
            get { return this.unit_qty_orig.ToString(); }
            set { unit_qty_orig = HHSUtils2.TryConvertToSingle(value); }
        }
        #endregion
        #region new_item
        public string new_item_str
        {
            get { return new_item.ToString(); }
            // As with line_id_str, text that does not convert leaves 0.
            set { new_item = 0; try { new_item = Convert.ToInt32(value); } catch (Exception) { } }
        }

        public bool new_item_bool
        {
            get { return new_item != 0; }
            // True is stored as -1 and false as 0; any nonzero stored value reads as true.
            set { new_item = value ? -1 : 0; }
        }

        public string redemption_id_str
        {
            get { return _redemption_id_str; }
            set
            {
                _redemption_id_str = value;
            }
        }

        public bool redemption_parsed
        {
            get { return _redemption_parsed; }
        }

        public string redemption_str
        {
            get { return _redemption_str; }
            set
            {
                // Parses the text as typed, with float.MinValue as the failure value; on failure
                // redemption stays 0 and nothing is recalculated. A valid amount recomputes cost
                // and margin when modes are on and cost is derived, and extended cost otherwise.
                // Redemption only enters those totals when useRedemptionInCostCalculation is set.
                string temp = value.Trim();
                float val = HHSUtils2.TryConvertToSingle(temp, float.MinValue);
                redemption = 0;
                if (val == float.MinValue)
                {
                    this._redemption_parsed = false;
                }
                else
                {
                    redemption = val;
                    this._redemption_parsed = true;
                    if (HHSConsts.ENABLE_CALCULATION_MODES && this.UnitCostCalculated)
                    {
                        CalculateCost();
                        CalculateMargin();
                    }
                    else
                    {
                        this.CalculateExtendedCost();
                    }
                }
                this._redemption_str = temp;
            }
        }

        public string formattedRedemption
        {
            get
            {
                return string.Format(RedemptionFormat, this.redemption); 
            }
        }

        public string inv_total_str
        {
            get { return _inv_total_str; }
            set
            {
                // Totals are stored for display only: unparseable text becomes 0 and triggers no
                // recalculation.
                string temp = value.Trim();
                float val = HHSUtils2.TryConvertToSingle(temp, float.MinValue);
                inv_total = 0;
                if (val != float.MinValue)
                {
                    inv_total = val;
                }

                this._inv_total_str = temp;
            }
        }

        public string formattedInvTotal
        {
            get
            {
                return string.Format(InvTotalFormat, this.inv_total);
            }
        }

        public string cur_total_str
        {
            get { return _cur_total_str; }
            set
            {
                string temp = value.Trim();
                float val = HHSUtils2.TryConvertToSingle(temp, float.MinValue);
                cur_total = 0;
                if (val != float.MinValue)
                {
                    cur_total = val;
                }

                this._cur_total_str = temp;
            }
        }

        public string formattedCurTotal
        {
            get
            {
                return string.Format(CurTotalFormat, this.cur_total);
            }
        }

        public bool discount_parsed
        {
            get { return _discount_parsed; }
        }
        //discount_str
        public string discount_str
        {

            get
            {
                return _discount_str;
            }
            set
            {
                // Discount uses implied cents like cost, so '10' means 0.10, and it recalculates
                // the same way redemption_str does.
                ImpliedDecimalConverter conv = new ImpliedDecimalConverter(value);
                discount = 0;

                if (conv.trimmed == "")
                {
                    this._discount_parsed = false;
                }
                else
                    if (conv.Convert())
                    {

                        this.discount = (float)conv.parsed;
                        this._discount_parsed = true;
                        if (HHSConsts.ENABLE_CALCULATION_MODES && this.UnitCostCalculated)
                        {
                            CalculateCost();
                            CalculateMargin();
                        }
                        else
                        {
                            this.CalculateExtendedCost();
                        }
                    }
                    else
                    {
                        this._discount_parsed = false;
                    }
                this._discount_str = conv.trimmed;
            }
        }

        //discount_str_orig
        public string discount_str_orig
        {
            get { return this.discount_orig.ToString(); }
            set { discount_orig = HHSUtils2.TryConvertToSingle(value); }
        }

        public string discount_formatted
        {
            get
            {
                return string.Format(DiscountFormat, this.discount);
            }
        }


        public string margin_formatted
        {
            get
            {
                return string.Format(MarginFormat, this.margin);
            }
        }

        public bool margin_parsed
        {
            get { return _margin_parsed; }
        }

        //margin_str
        public string margin_str
        {

            // Write-only: a typed margin drives list price through CalculateList, while
            // CalculateMargin fills margin from cost and list in the other direction. Blank or
            // unparseable text leaves margin 0 and clears the parsed flag.
            set
            {
                string temp = value.Trim();

                this.margin = 0;

                if (temp == "")
                {
                    this._margin_str = temp;
                    this._margin_parsed = false;
                }
                else
                {
                    float val = HHSUtils2.TryConvertToSingle(temp, float.MinValue);

                    if (val == float.MinValue)
                    {
                        this._margin_parsed = false;
                    }
                    else
                    {
                        margin = val;
                        this._margin_parsed = true;
                        this.CalculateList();
                    }
                }
                this._margin_str = value;
            }
        }

        /// <summary>
        /// Margins may have at most four decimals and no sign, and must be below 100, which is also
        /// the upper bound CalculateList accepts.
        /// </summary>
        public static bool ValidateMargin(string newval)
        {
            if (ValidateDecimalValue(newval, ScannedItem.MarginFormat))
            {
                float val = HHSUtils2.TryConvertToSingle(newval);
                return (val < 100);
            }
            return false;
        }

        #endregion
        #region ImpliedDecimalConverter
        /// <summary>
        /// Wraps one typed value. Construction only trims, so callers test trimmed for blank first.
        /// Convert then parses it and, when there is no decimal point, reads the digits as cents
        /// and rewrites trimmed in two-decimal form: '1234' gives 12.34 and '12.34', while '12.345'
        /// is kept as typed. parsed is meaningful only after Convert returns true.
        /// </summary>
        protected class ImpliedDecimalConverter
        {
            string _trimmed;

            double _parsed;

            string _OriginalValue;

            public string OriginalValue
            {
                get { return _OriginalValue; }
                set { _OriginalValue = value; }
            }
            public string trimmed
            {
                get { return _trimmed; }
            }

            public double parsed
            {
                get { return _parsed; }
            }

            public ImpliedDecimalConverter(string value)
            {
                this.OriginalValue = value;
                _trimmed = value.Trim();
            }

            public bool Convert()
            {
                _parsed = HHSUtils2.TryConvertToDouble(_trimmed, double.MinValue);
                // double.MinValue is the parse-failure fallback.
                if (_parsed == double.MinValue) return false;

                if (!_trimmed.Contains("."))
                {
                    // Negative input keeps its sign in both parts: '-250' gives -2 + -0.50 =
                    // -2.50.
                    long l = (long)_parsed;
                    _parsed = l / 100 + ((float)(l % 100) / 100);
                    _trimmed = string.Format(ScannedItem.ExtendedCostFormat, _parsed);
                }
                return true;
            }
        }

        #endregion
    }
}
