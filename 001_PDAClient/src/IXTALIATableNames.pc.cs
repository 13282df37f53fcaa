using System;

namespace PDAClient
{
	/// <summary>
	/// Builds the site specific table names.
	/// </summary>
    public class IXTALIATableNames
    {
        /// <summary>
        /// An empty site number is filled from the stored user session; the result is always "_"
        /// plus the site, e.g. "_12".
        /// </summary>
        private static string AppendName(String siteNo)
        {
            string retStr = "";
            // If siteno is empty, get it from the user session
            if (siteNo == "")
            {
                User userSession = new User();
                userSession.getUserFromTable();
                if (siteNo == "") siteNo = userSession.getSiteNo();
            }
            retStr = retStr + "_" + siteNo;
            return retStr;
        }
        public static String Inventory(String siteNo)
        {
            String retStr = "inventory";
            retStr += AppendName(siteNo);
            return retStr;
        }

        /// <summary>
        /// Example: INV("5", "12") gives "INV_5_12".
        /// </summary>
        public static String INV(String invNo, String siteNo)
        {
            String retStr = "INV_" + invNo;
            retStr += AppendName(siteNo);
            return retStr;
        }

        public static String DSD(String dsdNo, String siteNo)
        {
            String retStr = "DSD_" + dsdNo;
            retStr += AppendName(siteNo);
            return retStr;
        }

        public static String QS(String qsNo, String siteNo)
        {
            String retStr = "QS_" + qsNo;
            retStr += AppendName(siteNo);
            return retStr;
        }
    }
}
