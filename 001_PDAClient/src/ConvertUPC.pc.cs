using System;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
namespace PDAClient
{
	public class ConvertUPC
	{
		string UPC = "";
		/// <summary>
		/// Expands a short barcode to its full form; a 7-digit code drops its first character, an
		/// 8-digit code its first two, leaving six digits to expand.
		/// </summary>
		public ConvertUPC(string UPC) //uses upc code; ie; 6, 7, or 8 digit UPC
		{
			try
			{
			//Retrieve the UPC Code and the PSC code
			int lenUPC = 0;
			string tempUPC = "";
			string convertedUPC = "";
			int pscCode = 0;

			//remove all markings
			tempUPC = UPC.Trim();

			//get length of string
			lenUPC = UPC.Length;

            FormatString fs = new FormatString();
            // Any letter in the trimmed code forces length 11, so the code skips expansion and is
            // stored as given.
            if (fs.containsAlpha(tempUPC) != -1) lenUPC = 11;

			if (lenUPC == 7)
			{
				tempUPC = UPC.Substring(1,6);
			}
			else if (lenUPC == 8)
			{
				tempUPC = UPC.Substring(2,6);
			}
			else if (lenUPC == 6)
			{
				tempUPC = UPC;
			}

			// Lengths 9 and above are kept unchanged; a code shorter than six characters makes
			// Substring throw, and the catch leaves the stored code empty.
			if (lenUPC < 9)
			{
                // The sixth digit picks the layout. Example: "123452" gives "12" + "2" + "0000" +
                // "345", and the leading "0" then makes "0122000345".
                pscCode = Convert.ToInt32(tempUPC.Substring(5,1));
				switch(pscCode)
				{
				case 0:case 1:case 2:
					convertedUPC = tempUPC.Substring(0,2)+
						tempUPC.Substring(5,1)+"0000"+tempUPC.Substring(2,3);
					break;
				case 3:
					convertedUPC = tempUPC.Substring(0,3)+
						"00000"+tempUPC.Substring(3,2);
					break;
				case 4:
					convertedUPC = tempUPC.Substring(0,4)+
						"00000"+tempUPC.Substring(4,1);
					break;
				case 5:case 6:case 7:case 8:case 9:
					convertedUPC = tempUPC.Substring(0,5)+
						"0000"+tempUPC.Substring(5,1);
					break;
				default:
					break;
				}
				// A zero is always put in front, so a six-digit input gives an eleven-character
				// result.
				convertedUPC = "0"+convertedUPC;
				setUPC(convertedUPC);
			}
			else setUPC(UPC);
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "ConvertUPC.ConvertUPC(UPC)");
			}
		}

		/// <summary>
		/// Unlike the single-argument form, a 7-digit code drops its last character and an 8-digit
		/// code its first and last, and every length goes through expansion.
		/// </summary>
		public ConvertUPC(string UPC, string PSC) //uses psc code (2, 3 digit)
		{
			try {
			//Retrieve the UPC Code and the PSC code
			int lenUPC = 0;
			string tempUPC = "";
			string convertedUPC = "";
			int pscCode = 0;

			//remove all markings
			tempUPC = UPC.Trim();

			//get length of string
			lenUPC = UPC.Length;

			if (lenUPC == 7)
			{
				tempUPC = UPC.Substring(0,6);
			}
			else if (lenUPC == 8)
			{
				tempUPC = UPC.Substring(1,6);
			}
			else if (lenUPC == 6)
			{
				tempUPC = UPC;
			}

			pscCode = Convert.ToInt32(tempUPC.Substring(5,1));
			switch(pscCode)
			{
			case 0:case 1:case 2:
				convertedUPC = tempUPC.Substring(0,2)+
					tempUPC.Substring(5,1)+"0000"+tempUPC.Substring(2,3);
				break;
			case 3:
				convertedUPC = tempUPC.Substring(0,3)+
					"00000"+tempUPC.Substring(3,2);
				break;
			case 4:
				convertedUPC = tempUPC.Substring(0,4)+
					"00000"+tempUPC.Substring(4,1);
				break;
			case 5:case 6:case 7:case 8:case 9:
				convertedUPC = tempUPC.Substring(0,5)+
					"0000"+tempUPC.Substring(5,1);
				break;
			default:
				break;
			}
			convertedUPC = "0"+convertedUPC;
			setUPC(convertedUPC);
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "ConvertUPC.ConvertUPC(UPC,PSC)");
			}
		}

		public void setUPC(string tmpUPC)
		{
			UPC = tmpUPC;
		}

		public string getUPC()
		{
			return UPC;
		}
 
        public void Close()
        {
        }
	}
}
