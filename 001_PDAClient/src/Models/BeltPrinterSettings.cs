/*
 * Holds the belt printer's name and label type, with a string form of the type where none maps to
 * an empty string.
 */
using System;

namespace PDAClient.Models
{
    public class BeltPrinterSettings
    {
        public enum enumLabelType { none, bar, gap}
        public String BeltPrinter { get; set; }
        public enumLabelType LabelType { get; set; }

        public String stringLabelType
        {
            get
            {
                return LabelType == enumLabelType.none ? "" : LabelType.ToString();
            }

            // Resets to none first, then parses case-insensitively. So 'GAP' gives gap, while
            // empty or unknown text leaves none.
            set
            {
                LabelType = enumLabelType.none;
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        LabelType = (enumLabelType)Enum.Parse(typeof(enumLabelType), value, true);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
    }
}
