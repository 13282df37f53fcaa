/*
 * Prints a price label on a belt printer over a serial port. PrintLabel asks
 * clsZebraQLCodes.CreateLabel for a list of printer command strings, opens COM1 at 19200 baud and
 * writes them in order. CreateLabel shortens the description and builds four elements: price,
 * description, barcode-text setting and barcode. ConvertElementsForZebraQLn220 turns them into a
 * header carrying the label height, alignment switches, TEXT and BARCODE commands placed by a
 * running vertical offset, and closing FORM and PRINT lines. Errors at either stage go to
 * IXTALIA.ExceptionHandler rather than to the caller.
 */
using System;
using System.IO.Ports;
using System.Collections;

namespace PDAClient.Printing
{
   public class ZebraQLn220Printer : PrintUtils.IBeltPrinter
   {
      #region IBeltPrinter Members

      public void PrintLabel(string price, string description, string barcode)
      {
         try
         {
            clsZebraQLCodes Codes = new clsZebraQLCodes();
            // The labelType setting is read on every print and passed as true only when it equals
            // "gap".
            ArrayList arStrings = Codes.CreateLabel(price, description, barcode, DBInstance.MainDB.GetSetting("labelType") == "gap");

            // Only the port, the baud rate and the handshake are set, so every other port setting
            // keeps the SerialPort default; the port is the handheld's default, COM1, named because
            // Mono's default is the host's first serial device.
            using (SerialPort serialPort = new SerialPort("COM1"))
            {
               serialPort.BaudRate = 19200;
               serialPort.Handshake = Handshake.XOnXOff;

               serialPort.Open();
               System.Threading.Thread.Sleep(500);

               // Commands go out one by one in list order; an empty list from a failed CreateLabel
               // opens and closes the port without printing anything.
               foreach (string strCommand in arStrings)
               {
                  serialPort.Write(strCommand);
               }

               if (serialPort.IsOpen)
               {
                  serialPort.Close();
               }
            }
         }
         catch (Exception exc)
         {
            // Port and write errors end here and are not rethrown, so callers cannot tell that a
            // print failed.
            IXTALIA.ExceptionHandler(exc, "ZebraQLn220Printer.PrintLabel()");
         }
      }
      #endregion
   }

   /// <summary>
   /// Turns abstract label elements into printer command strings; the enums describe each element,
   /// and the static helpers map relative sizes to font numbers, heights and dots.
   /// </summary>
   class clsZebraQLCodes : PDAClient.Printing.IPrinterCodes
   {
      public enum ElementToPrintType
      {
         None,
         Text,
         Barcode,
         BarcodeText
      }

      public enum ElementToPrintAlignment
      {
         None,
         Right,
         Left,
         Center
      }

      public enum FontSizeType
      {
         BarcodeTextMedium,
         XSmall,
         Small,
         Medium,
         Large,
         XLarge,
         XXLarge
      }

      /// <summary>
      /// Return the height of the string that will be printed given the specifed fontnum and size ID.
      /// </summary>
      /// <param name="fontNum">The font number.</param>
      /// <param name="fontSizeId">The font size id.</param>
      /// <returns></returns>
      static private int GetHeightForFontNumAndSizeID(int fontNum, int fontSizeId)
      {
         // Gives the vertical space a line in the given font takes; every font pair chosen by the
         // switch in ConvertElementsForZebraQLn220 has an entry here, and any other pair counts as
         // 24.
         if (fontNum == 0 && fontSizeId == 0) return 12;
         if (fontNum == 0 && fontSizeId == 2) return 18;
         if (fontNum == 5 && fontSizeId == 0) return 24;
         if (fontNum == 0 && fontSizeId == 5) return 36;
         if (fontNum == 4 && fontSizeId == 0) return 47;
         if (fontNum == 4 && fontSizeId == 3) return 90;
         return 24;
      }

      /// <summary>
      /// One line or barcode on the label; ConvertElementsForZebraQLn220 reads its type, alignment,
      /// font size and value.
      /// </summary>
      public class ElementToPrint
      {
         public ElementToPrintType elementType;
         public ElementToPrintAlignment elementAlignment;
         public int XPos;
         public string DisplayVal;
         public FontSizeType RelativeFontSize;
      };

      public ArrayList CreateLabel(string price, string description, string barcode, bool bGapLabelType)
      {
         string strFirstLine = description;

         // A null description throws inside this try, either in the helper or at Length, and the
         // method then returns an empty list.
         try
         {
            // Text that the helper flags with threshold 6 is cut to 21 characters and other text
            // to 32; shorter text is kept whole.
            bool bManyUpperCaseOrNumericChars = HHSUtils.ContainsManyUpperCaseOrNumericChars(strFirstLine, 6);

            if (bManyUpperCaseOrNumericChars)
            {
               if (strFirstLine.Length > 21)
               {
                  strFirstLine = strFirstLine.Substring(0, 21);
               }
            }
            else
            {
               if (strFirstLine.Length > 32)
               {
                  strFirstLine = strFirstLine.Substring(0, 32);
               }
            }

            ArrayList arElementsToPrint = new ArrayList();

            // Elements are stacked top to bottom in list order, so the price prints first, then
            // the description, then the barcode.
            ElementToPrint newElementToPrint1 = new ElementToPrint();
            newElementToPrint1.DisplayVal = price;
            newElementToPrint1.elementAlignment = ElementToPrintAlignment.Right;
            newElementToPrint1.elementType = ElementToPrintType.Text;
            newElementToPrint1.RelativeFontSize = clsZebraQLCodes.FontSizeType.XXLarge;
            newElementToPrint1.XPos = 0;
            arElementsToPrint.Add(newElementToPrint1);

            ElementToPrint newElementToPrint2 = new ElementToPrint();
            newElementToPrint2.DisplayVal = strFirstLine;
            newElementToPrint2.elementAlignment = ElementToPrintAlignment.Left;
            newElementToPrint2.elementType = ElementToPrintType.Text;
            newElementToPrint2.RelativeFontSize = clsZebraQLCodes.FontSizeType.Medium;
            newElementToPrint2.XPos = 0;
            arElementsToPrint.Add(newElementToPrint2);

            // This element emits only the BARCODE-TEXT setting and reserves 18 + 5 dots; it is
            // placed immediately before the barcode element so its command precedes the BARCODE
            // command.
            ElementToPrint newElementToPrint3 = new ElementToPrint();
            newElementToPrint3.DisplayVal = barcode;
            newElementToPrint3.elementAlignment = ElementToPrintAlignment.Center;
            newElementToPrint3.elementType = ElementToPrintType.BarcodeText;
            newElementToPrint3.RelativeFontSize = clsZebraQLCodes.FontSizeType.BarcodeTextMedium;
            newElementToPrint3.XPos = 0;
            arElementsToPrint.Add(newElementToPrint3);

            ElementToPrint newElementToPrint4 = new ElementToPrint();
            newElementToPrint4.DisplayVal = barcode;
            newElementToPrint4.elementAlignment = ElementToPrintAlignment.Center;
            newElementToPrint4.elementType = ElementToPrintType.Barcode;
            newElementToPrint4.RelativeFontSize = clsZebraQLCodes.FontSizeType.Large;
            newElementToPrint4.XPos = 0;
            arElementsToPrint.Add(newElementToPrint4);

            // Traced heights for this label: the price in font 4 size 3 sits at y 0 and takes 90,
            // the description in font 5 sits at y 90 and takes 24, and the barcode text adds 23 to
            // reach 137. The barcode therefore runs from y 137 to 187, within the 241-dot height
            // derived from 1.25 inches.
            return ConvertElementsForZebraQLn220(arElementsToPrint, 1.25);
         }
         catch (Exception exc)
         {
            IXTALIA.ExceptionHandler(exc, "ZebraQLn220Printer.PrintLabel()");
         }
         // Reached only after a caught exception, so callers get an empty list rather than null.
         return new ArrayList();
      }

      /// <summary>
      /// This method accepts a list of elements to be printed.
      /// It also accepts a label height; currently the DPI is hardcoded to use 
      /// 203 pixels to the inch
      /// </summary>
      /// <param name="elementsToPrint"></param>
      /// <param name="labelHeight">Height of printer label in Inches</param>
      /// <returns>
      /// An arraylist of strings that represent the string codes to control the printer.
      /// </returns>
      public static ArrayList ConvertElementsForZebraQLn220(ArrayList elementsToPrint, double labelHeight)
      {
         ArrayList returnStrings = new ArrayList();
         int DPIheight = ConvertInchesToZebraQLn220DPI(labelHeight);
         int heightToPrint = 0;
         // Alignment starts as Left, and a command is emitted only when it changes. A first
         // left-aligned element emits none, and a run of centered elements emits a single CENTER.
         ElementToPrintAlignment prevAlignment = ElementToPrintAlignment.Left;

         // The header carries the label height in dots from ConvertInchesToZebraQLn220DPI; its
         // other fields are fixed.
         returnStrings.Add(string.Format("! 0 200 200 {0} 1\r\n", DPIheight));

         foreach (ElementToPrint element in elementsToPrint)
         {
            if (element.elementAlignment.Equals(ElementToPrintAlignment.Center))
            {
               if (!prevAlignment.Equals(ElementToPrintAlignment.Center))
               {
                  returnStrings.Add("CENTER\r\n");
                  prevAlignment = ElementToPrintAlignment.Center;
               }
            }
            else if (element.elementAlignment.Equals(ElementToPrintAlignment.Right))
            {
               if (!prevAlignment.Equals(ElementToPrintAlignment.Right))
               {
                  returnStrings.Add("RIGHT\r\n");
                  prevAlignment = ElementToPrintAlignment.Right;
               }
            }
            else
            {
               if (!prevAlignment.Equals(ElementToPrintAlignment.Left))
               {
                  returnStrings.Add("LEFT\r\n");
                  prevAlignment = ElementToPrintAlignment.Left;
               }
            }

            // Convert from my relative font sizes to font numbers and sizes.
            int fontNum;
            int fontSizeID;
            // Small, BarcodeTextMedium and any unlisted size all map to font 0 size 2.
            switch (element.RelativeFontSize)
            {
               case clsZebraQLCodes.FontSizeType.BarcodeTextMedium:
                  fontNum = 0;
                  fontSizeID = 2;
                  break;

               case clsZebraQLCodes.FontSizeType.XSmall:
                  fontNum = 0;
                  fontSizeID = 0;
                  break;

               case clsZebraQLCodes.FontSizeType.Small:
                  fontNum = 0;
                  fontSizeID = 2;
                  break;

               case clsZebraQLCodes.FontSizeType.Medium:
                  fontNum = 5;
                  fontSizeID = 0;
                  break;

               case clsZebraQLCodes.FontSizeType.Large:
                  fontNum = 0;
                  fontSizeID = 5;
                  break;

               case clsZebraQLCodes.FontSizeType.XLarge:
                  fontNum = 4;
                  fontSizeID = 0;
                  break;

               case clsZebraQLCodes.FontSizeType.XXLarge:
                  fontNum = 4;
                  fontSizeID = 3;
                  break;

               default:
                  fontNum = 0;
                  fontSizeID = 2;
                  break;
            }

            if (element.elementType.Equals(clsZebraQLCodes.ElementToPrintType.BarcodeText))
            {
               // Emits no position or text and advances the offset by the font height plus 5.
               returnStrings.Add(string.Format("BARCODE-TEXT {0} {1} {2}\r\n", fontNum, fontSizeID, 5));
               heightToPrint += clsZebraQLCodes.GetHeightForFontNumAndSizeID(fontNum, fontSizeID) + 5;
            }
            else if (element.elementType.Equals(clsZebraQLCodes.ElementToPrintType.Barcode))
            {
               // A null DisplayVal throws here; this method has no catch, so the exception reaches
               // the caller.
               string strBarcode = element.DisplayVal.Trim();

               string strBarcodeType = PrintUtils.GetBarcodeType(strBarcode);
               string strBarcodeChecksum = PrintUtils.GetBarcodeChecksum(strBarcode);

               // The checksum text from PrintUtils is appended directly after the trimmed barcode.
               string strBarcodeString = string.Format("{0}{1}", strBarcode, strBarcodeChecksum);

               // The barcode height is fixed at 50 dots and placed at the current offset, which
               // then advances by the same 50.
               returnStrings.Add(string.Format("BARCODE {0} 1 1 {1} 0 {2} {3}\r\n", strBarcodeType, 50, heightToPrint, strBarcodeString));
               heightToPrint += 50;
            }
            else if (element.elementType.Equals(clsZebraQLCodes.ElementToPrintType.Text))
            {
               // Text goes at x 0 and the current offset, follows the last alignment command, and
               // DisplayVal is inserted as-is.
               returnStrings.Add(string.Format("TEXT {0} {1} 0 {2} {3}\r\n", fontNum, fontSizeID, heightToPrint, element.DisplayVal));
               heightToPrint += clsZebraQLCodes.GetHeightForFontNumAndSizeID(fontNum, fontSizeID);
            }
         }
         // FORM and PRINT close every list, even one with no elements.
         returnStrings.Add("FORM\r\n");
         returnStrings.Add("PRINT\r\n");
         return returnStrings;
      }

      /// <summary>
      /// Convert an inch measurement to Zebra DPI pixels (203 DPI)
      /// </summary>
      /// <param name="labelHeightInInches">Number of inches to convert</param>
      private static int ConvertInchesToZebraQLn220DPI(double labelHeightInInches)
      {
         // Multiplies by 203 dots per inch, floors, then subtracts 12: 1.25 inches gives
         // floor(253.75) = 253, then 241.
         return (int)Math.Floor((labelHeightInInches * 203.0)) - 12;
      }

      /// <summary>
      /// Calculate the barcode checksum using the legacy calculation.
      /// </summary>
      /// <param name="barcodeWithoutcheckSum">Barcode to which we are to append the checksum</param>
      /// <returns>Checksum value</returns>
      private static char GetBarcodeChecksumWithLegacyCode(string barcodeWithoutcheckSum)
      {
         // Barcodes of six characters or fewer get a space instead of a digit.
         if (barcodeWithoutcheckSum.Length > 6)
         {
            Int32 nOddIndexSum = 0;
            Int32 nEvenIndexSum = 0;

            Int32 n = barcodeWithoutcheckSum.Length - 1;
            // Walks from the rightmost character leftwards in steps of two; these positions are
            // weighted by 3 below, and the others by 1.
            for (; n >= 0; n -= 2)
            {
               // Characters are taken as their offset from '0', so non-digit characters skew the
               // sum rather than raising an error.
               nOddIndexSum += barcodeWithoutcheckSum[n] - (int)'0';
            }

            n = barcodeWithoutcheckSum.Length - 2;
            for (; n >= 0; n -= 2)
            {
               nEvenIndexSum += barcodeWithoutcheckSum[n] - (int)'0';
            }

            // For "1234568" the right-anchored sums are 8+5+3+1 = 17 and 6+4+2 = 12, so the total
            // is 51+12 = 63.
            Int32 nTotalSum = (3 * nOddIndexSum) + nEvenIndexSum;

            nEvenIndexSum = nTotalSum % 10;

            if (nEvenIndexSum != 0)
            {
               // Completes the total to a multiple of 10: a remainder of 3 gives '7', and a
               // remainder of 0 stays '0'.
               nEvenIndexSum = 10 - nEvenIndexSum;
            }

            char chRetVal = (char)(nEvenIndexSum + '0');

            return chRetVal;
         }

         return ' ';
      }
   }
}
