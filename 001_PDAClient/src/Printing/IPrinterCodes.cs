/*
 * Contract for building label data from a price, description and barcode.
 */
using System.Collections;

namespace PDAClient.Printing
{
    public interface IPrinterCodes
    {
        ArrayList CreateLabel(string price, string description, string barcode, bool bGapLabelType);
    }
}
