/*
 * Builds the byte stream for one printed price label. A series of command sequences is prepared,
 * the description is wrapped and a text size is chosen from how it fits, and the barcode command
 * is picked from the barcode's detected type. Everything is then appended in print order to a
 * single ByteConverter. AddStuff accepts numbers, strings and other ByteConverters and returns the
 * converter, which lets calls chain. The result is an ArrayList holding that one label.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PDAClient.Printing
{
    /// <summary>
    /// Implements IPrinterCodes with a single label layout; the class has no fields, so each
    /// CreateLabel call rebuilds every command from scratch.
    /// </summary>
    class clsEpsonCodes : IPrinterCodes
    {
        /// <summary>
        /// Returns a list with exactly one entry, the assembled label. The description decides the
        /// text size and the line count; the barcode string decides which barcode command is
        /// emitted and, for unrecognised types, is rewritten before printing.
        /// </summary>
        public System.Collections.ArrayList CreateLabel(string price, string description, string barcode, bool bGapLabelType)
        {

            System.Collections.ArrayList codeList = new System.Collections.ArrayList();
            ByteConverter bc = new ByteConverter();

            // Emulation configuration
            ByteConverter emulation;
            // Each named sequence below is assembled once and later embedded by reference into the
            // label; the items of an AddStuff array are appended in the order given.
            emulation = bc.AddStuff(new object[] { 0x1B, 0x3D, 2 });
            ByteConverter label_start;
            label_start = new ByteConverter().AddStuff(new object[] { 0x10, 0x14, 8, 1, 3, 0x14, 1, 6, 2, 8 });

            ByteConverter line_move2;
            line_move2 = new ByteConverter().AddStuff(new object[] { 0x1B, 0x61, 2 });
            ByteConverter line_move_clear;
            line_move_clear = new ByteConverter().AddStuff(new object[] { 0x1B, 0x61, 0 });
            ByteConverter line_move_center;
            line_move_center = new ByteConverter().AddStuff(new object[] { 0x1B, 0x61, 1 });


            ByteConverter line_bold_start;
            line_bold_start = new ByteConverter().AddStuff(new object[] { 0x1B, 0x45, 1 });

            ByteConverter line_bold_stop;
            line_bold_stop = new ByteConverter().AddStuff(new object[] { 0x1B, 0x45, 0 });

            ByteConverter line_height;
            line_height = new ByteConverter().AddStuff(new object[] { 0x1B, 0x45, 1 });

            ByteConverter line_invert;
            line_invert = new ByteConverter().AddStuff(new object[] { 0x1D, 0x62, 1 });

            ByteConverter lineDoubleSize;
            lineDoubleSize = new ByteConverter().AddStuff(new object[] { 0x1D, 0x21, 34 });

            ByteConverter lineNormalSize;
            lineNormalSize = new ByteConverter().AddStuff(new object[] { 0x1D, 0x21, 0 });

            ByteConverter lineDoubleWidth;
            lineDoubleWidth = new ByteConverter().AddStuff(new object[] { 0x1B, 0x20, 0 });

            ByteConverter lineDoubleWidthClear;
            lineDoubleWidthClear = new ByteConverter().AddStuff(new object[] { 0x1B, 0x20, 0 });

            ByteConverter lineNormalWidth;
            lineNormalWidth = new ByteConverter().AddStuff(new object[] { 0x1B, 0x20, 1 });

            ByteConverter lineTrippleWidth;
            lineTrippleWidth = new ByteConverter().AddStuff(new object[] { 0x1B, 0x20, 3 });

            ByteConverter lineNormalHeight;
            lineNormalHeight = new ByteConverter().AddStuff(new object[] { 0x1D, 0x21, 0 });

            ByteConverter lineDoubleHeightAndWidth;
            lineDoubleHeightAndWidth = new ByteConverter().AddStuff(new object[] { 0x1D, 0x21, 17 });

            ByteConverter line_font12x24;
            line_font12x24 = new ByteConverter().AddStuff(new object[] { 0x1B, 0x4D, 0x00 });

            ByteConverter linefeed2;
            linefeed2 = new ByteConverter().AddStuff(new object[] { 0x1B, 0x64, 0x2 });

            ByteConverter linefeed1;
            linefeed1 = new ByteConverter().AddStuff(new object[] { 0x1B, 0x64, 0x1 });

            ByteConverter linefeed0;
            linefeed0 = new ByteConverter().AddStuff(new object[] { 0x1B, 0x64, 0x0 });
            linefeed0 = new ByteConverter().AddStuff(new object[] { 0x1B, 0x64, 0x1 });

            ByteConverter pdf417CommandSetStandardSize;
            // Strings such as "(L" or "k" sit between numeric items and are appended at the same
            // position they hold in the array.
            pdf417CommandSetStandardSize = new ByteConverter().AddStuff(new object[] { 28, "(L", 2, 0, 65, 48 });

            ByteConverter qrCommandOn;
            qrCommandOn = new ByteConverter().AddStuff(new object[] { 28, "(L", 2, 0, 67, 50 });

            ByteConverter maxiCodeCommandOn;
            maxiCodeCommandOn = new ByteConverter().AddStuff(new object[] { 28, "(L", 2, 0, 66, 49 });

            ByteConverter set2DBarcodeHorzDotSizeCommand;
            set2DBarcodeHorzDotSizeCommand = new ByteConverter().AddStuff(new object[] { 29, "f", 2 });

            ByteConverter set2DWidthMultipierCommand;
            set2DWidthMultipierCommand = new ByteConverter().AddStuff(new object[] { 29, "w", 3 });

            ByteConverter set2DHeightMultiplierCommand;
            set2DHeightMultiplierCommand = new ByteConverter().AddStuff(new object[] { 29, "h", 50 });

            ByteConverter set2DMaxLengthCommand;
            set2DMaxLengthCommand = new ByteConverter().AddStuff(new object[] { 29, "H", 2 });

            ByteConverter command2DTypeUpcE;
            command2DTypeUpcE = new ByteConverter().AddStuff(new object[] { 29, "k", 68, 7 });

            ByteConverter command2DTypeEan13;
            command2DTypeEan13 = new ByteConverter().AddStuff(new object[] { 29, "k", 66, 7 });

            ByteConverter command2DTypeUpcA;
            command2DTypeUpcA = new ByteConverter().AddStuff(new object[] { 29, "k", 65, 11 });

            ByteConverter command2DTypeUpcAEan13Symb;
            command2DTypeUpcAEan13Symb = new ByteConverter().AddStuff(new object[] { 29, "k", 67, 12 });

            ByteConverter command2DTypeUpcEEan13Symb;
            command2DTypeUpcEEan13Symb = new ByteConverter().AddStuff(new object[] { 29, "k", 67, 13 });

            ByteConverter barcodeCommand;
            barcodeCommand = new ByteConverter().AddStuff(new object[] { 29, "k", 73 });

            ByteConverter barcodeCode;
            // Left empty here; it is filled by the barcode type switch below.
            barcodeCode = new ByteConverter();




            ByteConverter line_double_linefeed;
            line_double_linefeed = new ByteConverter().AddStuff(new object[] { 0x1B, 0x33, 0x0F });

            ByteConverter line_triple_linefeed;
            line_triple_linefeed = new ByteConverter().AddStuff(new object[] { 0x1B, 0x33, 0x1E });

            ByteConverter label;
            // Receives all output in print order and is the only item placed in the returned list.
            label = new ByteConverter();

            ByteConverter dlineDoubleWidthMode;
            // Starts out holding linefeed0 and is emitted after the description; the narrow
            // single-line case below appends more spacing to it.
            dlineDoubleWidthMode = new ByteConverter().AddStuff(new object[] { linefeed0 });

            // The two wrap settings are tried in order: plw1 for the large text style, and plw2 as
            // the fallback for descriptions that do not fit it. Both carry the same 374 that the
            // width checks below compare against.
            HHSUtils2.PrintLabelWrap plw1 = new HHSUtils2.PrintLabelWrap(24, 1, 374, true); 
            HHSUtils2.PrintLabelWrap plw2 = new HHSUtils2.PrintLabelWrap(12, 3, 374, true); 
            List<string> dlines = HHSUtils2.WrapText(plw1, description); 

            // Default text style for the description, kept only when the first wrap gives one line
            // that passes the width test.
            ByteConverter dlineModeStart = lineDoubleHeightAndWidth;
            ByteConverter dlineModeStop = lineNormalWidth;
            ExceptionLoggingService.Instance.WriteLog(5, "dlines count=" + dlines.Count);
            // Falls back when wrapping gave several lines or the single line is too wide at 25 per
            // character: 14 characters give 350, which fits within 374, while 15 give 375 and
            // switch to the smaller style. Reading dlines[0] assumes WrapText returns at least one
            // line.
            if (dlines.Count > 1 || (dlines[0].Length * 25 > 374))
            {
                dlineModeStart = lineNormalHeight;
                dlineModeStop = lineTrippleWidth;


                // The description is wrapped again with the smaller settings, replacing the first
                // result.
                dlines = HHSUtils2.WrapText(plw2, description);
                // A single line of up to 24 characters in the smaller style (24 times 15 is 360,
                // while 25 give 375) gets line_triple_linefeed plus another linefeed0 added after
                // the description.
                if (dlines.Count == 1 && (dlines[0].Length * 15) <= 374)
                {
                    dlineDoubleWidthMode.AddStuff(new object[] { line_triple_linefeed, linefeed0 });
                }

            }



            // The returned type string selects exactly one case of the switch; any string other
            // than the five listed goes to the default branch.
            string barcodeType = PrintUtils.GetBarcodeType(barcode);
            ExceptionLoggingService.Instance.WriteLog(5, "CreateLabel barcode type=" + barcodeType);
            barcodeCode.Clear();


            switch (barcodeType)
            {
                case "UPCE": barcodeCode.AddStuff(new object[] { command2DTypeEan13, }); break;
                case "EAN8": barcodeCode.AddStuff(new object[] { command2DTypeUpcE, }); break;
                case "UPCA": barcodeCode.AddStuff(new object[] { command2DTypeUpcA, }); break;
                case "EAN13": barcodeCode.AddStuff(new object[] { command2DTypeUpcAEan13Symb, }); break;
                case "RSS": barcodeCode.AddStuff(new object[] { command2DTypeUpcEEan13Symb, }); break;
                default:
                    // Unrecognised types get a "{B" prefix and every existing brace doubled; for
                    // example "AB{1" becomes "{BAB{{1".
                    barcode = "{B" + barcode.Replace("{", "{{");
                    // The length is taken after the rewrite, so it counts the prefix and the
                    // doubled braces: "{BAB{{1" gives 7, added as the next item after
                    // barcodeCommand.
                    barcodeCode.AddStuff(new object[] { barcodeCommand }).AddStuff(new object[] { barcode.Length });
                    break;
            }

            string barcodeChecksum = PrintUtils.GetBarcodeChecksum(barcode);

            string barcodeWChecksum = string.Format("{0}{1}", barcode, barcodeChecksum);

            // Setup sequences come first, then the price in its own style with spacing after it,
            // then the alignment and font for the description, then the text style chosen above.
            label.AddStuff(new object[] { emulation }).AddStuff(new object[] { label_start }).AddStuff(new object[] { qrCommandOn })
                .AddStuff(new object[] { line_move2, line_bold_start, line_invert, lineDoubleSize, lineNormalWidth, price, linefeed1, line_double_linefeed, linefeed1 })
                .AddStuff(new object[] { line_move_clear, line_bold_start, line_font12x24 })
                .AddStuff(new object[] { dlineModeStart, dlineModeStop });

            // Each wrapped line is followed by the same spacing, so the number of description
            // lines printed equals dlines.Count.
            foreach (string s in dlines)
            {
                label.AddStuff(new object[] { s }).AddStuff(new object[] { line_double_linefeed, linefeed0 });

            }

            // After the description the height returns to normal and the spacing from
            // dlineDoubleWidthMode is applied. Then come the barcode settings, the selected
            // barcode command and the barcode text, which in the default case is the rewritten
            // string.
            label.AddStuff(new object[] { lineNormalHeight, line_double_linefeed, dlineDoubleWidthMode })
                .AddStuff(new object[] { line_move_center, line_bold_start, set2DBarcodeHorzDotSizeCommand, set2DWidthMultipierCommand, set2DHeightMultiplierCommand, set2DMaxLengthCommand, barcodeCode, barcode })
                .AddStuff(new object[] { maxiCodeCommandOn });

            codeList.Add(label);
            return codeList;
        }
    }
}
