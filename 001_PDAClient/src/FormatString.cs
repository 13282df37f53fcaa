/*
 * Escapes and unescapes single quotes for SQL text literals, optionally capping the length without
 * leaving half of an escaped pair, and builds a letter code from a date by mapping every digit of
 * each two-digit date part to a letter. Blank or unparseable dates fall back to the caller's old
 * name.
 */
using System;

namespace PDAClient
{
	public class FormatString
	{

		public FormatString()
		{
		}


		public string SQLString(string dirtyString)
		{
			string returnVal = "";
			string wrkVal = "";


			wrkVal = dirtyString.Replace("'", "''");
			returnVal = wrkVal.Replace("\"", "\"");

			return returnVal;
		}


		public string SQLStringLimit(string dirtyString, int limit)
		{
			var returnVal = "";

			//this is here because we need to allow the single quote but have to deal 
			// with the fact that SQL uses it for delimiting the data.
			var wrkVal = dirtyString.Replace("'", "''");
			returnVal = wrkVal.Replace("\"", "\"");

			if (returnVal.Length > limit)
			{
				returnVal = returnVal.Substring(0, limit);
				// An odd count of trailing quotes means the cut split an escaped pair, so the lone
				// quote is dropped: "ab''" with limit 3 becomes "ab'", which has one trailing
				// quote, and ends as "ab".
				if ((returnVal.Length - returnVal.TrimEnd('\'').Length) % 2 == 1)
				{
					returnVal = returnVal.Substring(0, returnVal.Length - 1);
				}
			}

			return returnVal;
		}

		/// <summary>
		/// ToString("00") pads to at least two digits, so 7 becomes "07" and yields ValChars[0]
		/// then ValChars[7]. Values over 99 give three letters, and a negative value gives a '-'
		/// whose index is negative, so the lookup throws.
		/// </summary>
		private static string CharsForNum(int num)
		{
			char[] chars = num.ToString("00").ToCharArray();

			string returnVal = "";
			char[] ValChars = "OlZEHSdTBq".ToCharArray();

			int baseNum = Convert.ToInt32('0');
			int iIndex;

			foreach (char ch in chars)
			{
				iIndex = Convert.ToInt32(ch) - baseNum;
				returnVal += ValChars[iIndex].ToString();
			}

			return returnVal;
		}

		public static string WorkTableName(string pfileDate, string oldName)
		{
			string fileDate = (pfileDate == null || pfileDate.Trim() == "")
				? ""
				: pfileDate.Trim();

			if (fileDate == "")
			{
				return oldName;
			}

			DateTime dtRecdDate;
			string sRet;

			try
			{
				dtRecdDate = Convert.ToDateTime(fileDate);


				// A year before 2000 makes CharsForNum throw, which the catch turns into oldName;
				// a full date gives six parts of two letters each.
				var val = CharsForNum(dtRecdDate.Year - 2000) +
					CharsForNum(dtRecdDate.Month) +
					CharsForNum(dtRecdDate.Day) +
					CharsForNum(dtRecdDate.Hour) +
					CharsForNum(dtRecdDate.Minute) +
					CharsForNum(dtRecdDate.Second);
				sRet = val;
			}
			catch (Exception)
			{
				sRet = oldName;
			}
			return sRet;
		}




		public string unSQLString(string dirtyString)
		{
			string returnVal = "";

			try
			{
				var wrkVal = dirtyString.Replace("''", "'");
				returnVal = wrkVal.Replace("\"", "\"");
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "FormatString.unSQLString");
			}


			return returnVal;
		}

		public int containsAlpha(string strToCheck)
		{
			try
			{
				char[] charsToFind = "abcdefghijklmnopqrstuvwxyz".ToCharArray();

				return strToCheck.ToLower().IndexOfAny(charsToFind);
			}
			catch (Exception e)
			{
				IXTALIA.ExceptionHandler(e, "FormatString.containsAlpha");
				return 0;
			}
		}



	}
}
