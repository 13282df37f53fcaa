/*
 * Turns typed money or quantity entries into formatted decimal strings. getCalCostValue and
 * getCalValue accept a plain number or a simple expression using X, * or /, and read an entry
 * typed without a decimal point as hundredths. getCalValue then passes its result to
 * setDecimalPlace, which parses the string and hands the double to setDecimalFormat for rounding
 * to 0, 2 or 3 places. onlyNbrs checks whether an entry parses as a number once those operators,
 * '.' and '-' are counted as digits. No state is kept between calls; caught errors are logged
 * through IXTALIA.ExceptionHandler, after which the calculation methods return an empty string
 * while setDecimalPlace formats zero.
 */
using System;
using PDAClient;

namespace PDAClient
{
    public class FormatMoney
    {
        public FormatMoney()
        {
        }

        /// <summary>
        /// To detect multiplications and divisions operations
        /// </summary>
        /// <param name="compValue"></param>
        /// <returns></returns>
        public string getCalCostValue(string compValue)
        {
            // Stays empty if anything below throws, so a non-numeric piece such as the "A" in
            // "3XA" yields an empty string.
            string sCost = "";
            try
            {
                string sETACostValue = "";
                // dAdder is both the scale and the running result of the expression; starting at
                // 0.01 for an entry with no '.' makes "1250" mean 12.50, while "12.50" keeps a
                // scale of 1.
                double dAdder = 1;
                if (compValue.IndexOf(".") == -1)
                {
                    dAdder = 0.01;
                }

                sETACostValue = compValue.ToUpper();
                // A lowercase x was upper-cased above, so it also multiplies; empty pieces from a
                // leading, trailing or doubled operator are skipped as if absent.
                if (sETACostValue.IndexOf("X") != -1 ||
                    sETACostValue.IndexOf("/") != -1 ||
                    sETACostValue.IndexOf("*") != -1)
                {
                    if (sETACostValue.IndexOf("X") != -1)
                    {
                        foreach (string s in sETACostValue.Split('X'))
                        {
                            if (s != "")
                            {
                                dAdder = (Convert.ToDouble(s)) * dAdder;
                            }
                        }
                    }
                    if (sETACostValue.IndexOf("*") != -1)
                    {
                        foreach (string s in sETACostValue.Split('*'))
                        {
                            if (s != "")
                            {
                                dAdder = (Convert.ToDouble(s)) * dAdder;
                            }
                        }
                    }
                    if (sETACostValue.IndexOf("/") != -1)
                    {
                        // The first piece is a multiplier and every later piece a divisor, so
                        // "9.0/2/3" gives 1 × 9 / 2 / 3 = 1.5.
                        int i = 1;
                        foreach (string s in sETACostValue.Split('/'))
                        {
                            if (i == 1 && s != "")
                            {
                                dAdder *= (Convert.ToDouble(s));
                            }
                            if (i > 1 && s != "")
                            {
                                dAdder /= (Convert.ToDouble(s));
                            }
                            i++;
                        }

                    }

                    // Trace: "2.5X4" has a point, so dAdder starts at 1, then 1 × 2.5 × 4 = 10, so
                    // compValue becomes "10" and gets a trailing point below.
                    compValue = Convert.ToString(dAdder);
                }
                else if (Math.Abs(dAdder - 1) > HHSUtils.EPSILON)
                {
                    // Plain entry with no point: "1250" becomes 0.01 × 1250 = 12.5; the EPSILON
                    // comparison only tests whether dAdder was moved off 1.
                    compValue = Convert.ToString(dAdder * Convert.ToDouble(compValue));
                }

                // The result always carries a '.', so "10" is returned as "10."; a value already
                // in decimal form passes through unchanged.
                if (compValue.IndexOf(".") == -1)
                {
                    compValue = compValue + ".";
                }

                sCost = compValue;
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "FormatMoney.getCalValue");
            }
            return sCost;
        }

        /// <summary>
        /// To detect multiplications and divisions operations
        /// </summary>
        /// <param name="compValue"></param>
        /// <returns></returns>
        public string getCalValue(string compValue, int nbrPlaces)
        {
            string sCost = "";
            try
            {
                string sMultValue = "";
                double dAdder = 1;
                // Unlike getCalCostValue, hundredths apply only when more than one decimal place
                // is wanted; with nbrPlaces 0 or 1, "3X4" stays 12.
                if (nbrPlaces > 1 && compValue.IndexOf(".") == -1)
                {
                    dAdder = 0.01;
                }

                sMultValue = compValue.ToUpper();
                if (sMultValue.IndexOf("X") != -1 ||
                    sMultValue.IndexOf("/") != -1 ||
                    sMultValue.IndexOf("*") != -1)
                {
                    if (sMultValue.IndexOf("X") != -1)
                    {
                        foreach (string s in sMultValue.Split('X'))
                        {
                            if (s != "")
                            {
                                dAdder = (Convert.ToDouble(s)) * dAdder;
                            }
                        }
                        // Adding 0.00001 after each operator group pushes a result that lands just
                        // below a rounding boundary up before setDecimalFormat rounds it; "3X250"
                        // with two places becomes 7.50001 and prints as "7.50". The nudge is added
                        // once per operator kind present.
                        dAdder = dAdder + 0.00001;
                    }
                    if (sMultValue.IndexOf("*") != -1)
                    {
                        foreach (string s in sMultValue.Split('*'))
                        {
                            if (s != "")
                            {
                                dAdder = (Convert.ToDouble(s)) * dAdder;
                            }
                        }
                        dAdder = dAdder + 0.00001;
                    }
                    if (sMultValue.IndexOf("/") != -1)
                    {
                        int i = 1;
                        foreach (string s in sMultValue.Split('/'))
                        {
                            if (i == 1 && s != "")
                            {
                                dAdder *= (Convert.ToDouble(s));
                            }
                            if (i > 1 && s != "")
                            {
                                dAdder /= (Convert.ToDouble(s));
                            }
                            i++;
                        }
                        dAdder = dAdder + 0.00001;

                    }
                    compValue = Convert.ToString(dAdder);
                }

                // Entries without an operator reach setDecimalPlace unchanged, and it applies the
                // hundredths rule itself: "1250" with two places becomes "12.50".
                sCost = setDecimalPlace(compValue, nbrPlaces);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "FormatMoney.getCalValue");
            }
            return sCost;
        }

        /// <summary>
        /// Picks the format by nbrPlaces: 0 gives no decimals, more than 2 gives three, and
        /// anything else, including 1, gives two; 7.25 prints as "7", "7.250" and "7.25".
        /// </summary>
        public string setDecimalFormat(double money, int nbrPlaces)
        {
            string s = "";
            try
            {
                if (nbrPlaces == 0)
                {
                    s = string.Format("{0:#0}", money);
                }

                else if (nbrPlaces > 2)
                {
                    s = string.Format("{0:#0.000}", money);
                }
                else
                {
                    s = string.Format("{0:#0.00}", money);
                }
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "FormatMoney.setDecimalFormat");
            }
            return s;
        }

        public string setDecimalPlace(string money, int nbrPlaces)
        {
            double dMoney = 0;
            try
            {
                if (money == "0")
                {
                    money = "0.0";
                }

                // A bare integer is read as hundredths when more than one place is wanted: "1250"
                // becomes "12.50" and "7" becomes ".07"; with 0 or 1 places it stays whole.
                if (money.IndexOf(".") == -1)
                {
                    int len = money.Length;
                    if (len >= 2 && nbrPlaces > 1)
                    {
                        money = money.Insert(len - 2, ".");
                    }
                    else if (len == 1 && nbrPlaces > 1)
                    {
                        money = ".0" + money;
                    }
                }

                // If parsing fails the error is logged and dMoney stays 0, so the method still
                // returns a formatted zero such as "0.00" rather than an empty string.
                dMoney = Convert.ToDouble(money);
            }
            catch (Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "FormatMoney.setDecimalPlace");
            }
            return setDecimalFormat(dMoney, nbrPlaces);
        }

        //This function returns true if a string is only composed of numbers or not.
        public bool onlyNbrs(string dirtyString)
        {

            //is it an operand?
            dirtyString = dirtyString.ToUpper();
            // Operators, the point and minus signs become digits so only the remaining characters
            // decide the result; "3X2.5" is tested as "30205".
            dirtyString = dirtyString.Replace(".", "0");
            dirtyString = dirtyString.Replace("X", "0");
            dirtyString = dirtyString.Replace("/", "0");
            dirtyString = dirtyString.Replace("*", "0");
            dirtyString = dirtyString.Replace("-", "0");

            bool isANumber;
            try
            {
                // Up to 15 characters are parsed at once; longer strings are cut into 15-character
                // pieces that must each parse, e.g. 40 characters give Math.Ceiling(40 / 15.0) = 3
                // pieces: 0–14, 15–29 and the last 10.
                if (dirtyString.Length <= 15)
                {
                    double tryDouble = double.Parse(dirtyString);
                }
                else
                {
                    int nPieces = Convert.ToInt32(Math.Ceiling(dirtyString.Length / 15.0));
                    for (int iCtr = 0; iCtr < nPieces - 1; iCtr++)
                    {
                        double tryDouble = double.Parse(dirtyString.Substring(iCtr * 15, 15));
                    }
                    double someDouble = double.Parse(dirtyString.Substring((nPieces - 1) * 15));
                }
                isANumber = true;
            }
            catch   //we did not get a number
            {
                isANumber = false;
            }
            return isANumber;
        }
 
        public void Close()
        {
        }
    }
}
