/*
 * Sort comparers for FileInfo objects. CompareLogFileNames ranks files by the number after an
 * "hhs" prefix in the name, with the largest number first. CompareFileCreationDates ranks files by
 * creation time, with the oldest first. Both cast their arguments directly to FileInfo, so passing
 * any other type throws InvalidCastException.
 */
using System;
using System.Collections;

namespace PDAClient
{
    public class CompareLogFileNames : IComparer
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public CompareLogFileNames()
        { } //=======================================


        /// <summary>
        /// implemenation of the comparison between 2 system files
        /// </summary>
        int IComparer.Compare(Object x, Object y)
        {   //===============//===============//===============//===============

            int iInt1 = 0;
            int iInt2 = 0;

            System.IO.FileInfo fi1 = (System.IO.FileInfo)x;
            System.IO.FileInfo fi2 = (System.IO.FileInfo)y;
            string sFile1 = fi1.Name;
            string sFile2 = fi2.Name;
            // A name without an "hhs" prefix (checked case-insensitively) is replaced by "0.", so
            // it parses to 0. For example, "HHS12.log" becomes "12.log" and then "12", while
            // "trace.log" becomes "0." and then "0".
            string s1 = sFile1.ToLower().StartsWith("hhs") ? sFile1.Substring(3) : "0.";
            string s2 = sFile2.ToLower().StartsWith("hhs") ? sFile2.Substring(3) : "0.";

            int i1 = s1.IndexOf(".");
            int i2 = s2.IndexOf(".");
            // When the remaining text has no dot, or starts with one, the index is not above 0, so
            // the value stays 0 and the file ranks as number 0.
            if (i1 > 0)
            {
                s1 = s1.Substring(0, i1);
                iInt1 = HHSUtils2.TryConvertToInt32(s1, 0);
            }

            if (i2 > 0)
            {
                s2 = s2.Substring(0, i2);
                iInt2 = HHSUtils2.TryConvertToInt32(s2, 0);
            }

            // Natural sort order with newest file first
            if (iInt1 != iInt2)
            {
                // The result is reversed so that larger numbers sort first: hhs12 comes before
                // hhs3.
                if (iInt1 > iInt2)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }

        } //implemenation of the comparison between 2 system files =======================================
    }

    public class CompareFileCreationDates : IComparer
    {
        public CompareFileCreationDates()
        { } //=======================================

        int IComparer.Compare(Object x, Object y)
        {   //===============//===============//===============//===============
            // Ascending order, so the earliest-created file comes first.
            return (DateTime.Compare(((System.IO.FileInfo)x).CreationTime, ((System.IO.FileInfo)y).CreationTime));
        }
    }
}
