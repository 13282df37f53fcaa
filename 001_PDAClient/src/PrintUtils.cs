/*
 * Chooses and drives a belt label printer and prepares barcode data for it. The chosen printer
 * type is held in the static printerChoice. SetCurrentPrinterEnumVal fills it from the stored
 * "beltPrinter" setting via ReturnBeltPrinterType, and BeltPrinterFactory then reads it to build a
 * matching printer, so the setting must be loaded first. ReturnBeltPrinterTypeName goes the other
 * way, turning a type back into a display string that ReturnBeltPrinterType accepts, and it blanks
 * Bluetooth types when no Bluetooth support is found. Small helpers give per-type Bluetooth name
 * strings, send raw commands over a serial port, classify barcodes by length and compute a
 * modulo-10 check digit.
 */
using System.Collections.Generic;
using System.IO.Ports;
using PDAClient.Printing;

namespace PDAClient
{
    public class PrintUtils
    {
        public enum BeltPrinterType
        {
            None, ZebraQLn220, EpsonTM_P60_Bluetooth, ZebraQLn200_Bluetooth
        }
        
        public const string EpsonP60Prefix = "P60";
        public const string ZebraQLn200BTPrefix = "Z220";
        
        /// <summary>
        /// Shared by the whole process; it stays None, the enum default, until
        /// SetCurrentPrinterEnumVal runs.
        /// </summary>
        public static BeltPrinterType printerChoice;
        
        enum BluetoothCheck
        {
            NotChecked, NotAvailable, Available
        }            
        /// <summary>
        /// Caches the Bluetooth probe so BluetoothAvailable is called at most once per process; it
        /// starts as NotChecked, the enum default.
        /// </summary>
        static BluetoothCheck BluetoothStatus;

        /// <summary>
        /// Several spellings map to each type; anything else, including null (a switch on a null
        /// string takes the default), falls to None.
        /// </summary>
        public static BeltPrinterType ReturnBeltPrinterType(string selection)
        {
            switch(selection)
            {
                case "ZebraQL220":
                case "Zebra QLn220":
                case "ZebraQLn220":
                    return BeltPrinterType.ZebraQLn220;
                case "EpsonTM_P60_Bluetooth":
                case "Epson TM-P60 Bluetooth":
                    return BeltPrinterType.EpsonTM_P60_Bluetooth;
                case "Zebra QLn200 Bluetooth":
                    return BeltPrinterType.ZebraQLn200_Bluetooth;
                default:
                    return BeltPrinterType.None;
            }
        }
            
        public static string ReturnBeltPrinterTypeName(BeltPrinterType btype)
        {
            // Probes on the first call only; later calls reuse the cached result.
            if (BluetoothStatus == BluetoothCheck.NotChecked)
            {
                if (BluetoothPrinter.BluetoothAvailable())
                {
                    BluetoothStatus = BluetoothCheck.Available;
                }
                else
                {
                    BluetoothStatus = BluetoothCheck.NotAvailable;
                }
            }

            switch(btype)
            {
                case BeltPrinterType.ZebraQLn220:
                    return "Zebra QLn220";
                case BeltPrinterType.EpsonTM_P60_Bluetooth:
                    // Without Bluetooth an empty string is returned instead of the name, and
                    // ReturnBeltPrinterType maps "" back to None.
                    if (BluetoothStatus == BluetoothCheck.Available)
                    {
                        return "Epson TM-P60 Bluetooth";
                    }
                    else
                    {
                        return "";
                    }
                case BeltPrinterType.ZebraQLn200_Bluetooth:
                    // The QLn200 Bluetooth name is offered only in LOCAL mode and only with
                    // Bluetooth present.
                    if (HHSConsts.Mode == "LOCAL")
                    {
                        if (BluetoothStatus == BluetoothCheck.Available)
                        {
                            return "Zebra QLn200 Bluetooth";
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        return "";
                    }
                // None lands here and gets the "None" label.
                default:
                    return "None";
            }
        }
        
        /// <summary>
        /// Only the two Bluetooth types have a prefix; ZebraQLn220 and None get "".
        /// </summary>
        public static string ReturnBluetoothPrefix(BeltPrinterType bptype)
        {
            switch(bptype)            
            {
                case BeltPrinterType.EpsonTM_P60_Bluetooth:
                    return EpsonP60Prefix;
                case BeltPrinterType.ZebraQLn200_Bluetooth:
                    return ZebraQLn200BTPrefix;
                default:
                    return "";
            }
        }        

        public static string ReturnBluetoothFilter(BeltPrinterType bptype)
        {
            switch(bptype)
            {
                case BeltPrinterType.EpsonTM_P60_Bluetooth:
                    return "TM-P60";
                default:
                    return "";
            }
        }

        /// <summary>
        /// A new list is built on each call, so callers may change it; it is empty for every type
        /// except the QLn200 Bluetooth, which excludes "EPSON".
        /// </summary>
        public static List<string> ReturnBluetoothFilterOut(BeltPrinterType bptype)
        {
            List<string> noList = new List<string>();
            switch(bptype)
            {
                case BeltPrinterType.ZebraQLn200_Bluetooth:
                    noList.Add("EPSON");
                    return noList;
                default:
                    return noList;
            }
        }
        
        public interface IBeltPrinter
        {
            void PrintLabel(string price, string description, string barcode);
        }            
        public interface IBeltPrinterFactory
        {
            IBeltPrinter NewBeltPrinter();
        }
        
        public class BeltPrinterFactory : IBeltPrinterFactory
        {
            /// <summary>
            /// Reads the static printerChoice at call time, so each call follows the latest
            /// setting; None yields null, which callers must handle.
            /// </summary>
            public IBeltPrinter NewBeltPrinter()
            {
                switch(printerChoice)
                {
                    case BeltPrinterType.ZebraQLn220:
                        return new ZebraQLn220Printer();
                    case BeltPrinterType.EpsonTM_P60_Bluetooth:
                        return new bthEpsonTMP60Printer();
                    case BeltPrinterType.ZebraQLn200_Bluetooth:
                        return new bthZebraQLn200Printer();
                    default:
                        return null;
                }
            }
        }           
        
        public static bool SendCommandToPrinter(string cmd)
        {
            
            // Any failure opening or writing the port is caught and reported as false rather than
            // thrown.
            try
            {
                // COM1, the handheld's default port, named: Mono's default is the host's first serial device.
                using (SerialPort port = new SerialPort("COM1"))
                {
                    port.BaudRate = 19200;
                    port.Handshake = Handshake.XOnXOff;
                    port.Open();
                    port.Write(cmd);
                    port.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        
        public static void SetCurrentPrinterEnumVal()
        {
            string curr = DBInstance.MainDB.GetSetting("beltPrinter");
            printerChoice = ReturnBeltPrinterType(curr);
        }
        
        /// <summary>
        /// Chosen purely by length. A 7-character code starting with 0 or 1 is UPCE, and other
        /// 7-character codes are EAN8. Lengths other than 7, 11, 12 and 13, including empty, give
        /// "128" without reading any character.
        /// </summary>
        public static string GetBarcodeType(string barcode)
        {
            switch(barcode.Length)
            {
                case 7:
                    return firstChar0Or1(barcode)? "UPCE" : "EAN8";
                case 11:
                    return "UPCA";
                case 12:
                    return "EAN13";
                case 13:
                    return "RSS";
                default:
                    return "128";
            }
        }
        
        static bool firstChar0Or1(string barcode)
        {
            string first = barcode.Substring(0,1);
            return first == "0"| first == "1";
        }
        
        /// <summary>
        /// Weights digits by position counted from the right. The index set that holds the last
        /// character is summed and tripled, and the other set is added once. The check digit is (10
        /// − sum mod 10) mod 10. Example "03600029145" (length 11, odd): even indexes give
        /// 0+6+0+2+1+5=14, tripled to 42; odd indexes give 3+0+0+9+4=16; the sum is 58, mod 10 is
        /// 8, so the digit is 2.
        /// </summary>
        public static string GetBarcodeChecksum(string barcode)
        {
            int insideSum, insideValue, outside;
            bool even = isStringOfEvenLen(barcode);
                
            if (even)
            {
                insideSum = sumInsideOrdinals(barcode);
                insideValue = insideSum * 3;
                outside = sumOutsideOrdinals(barcode);
            }
            else
            {
                insideSum = sumOutsideOrdinals(barcode);
                insideValue = insideSum * 3;
                outside = sumInsideOrdinals(barcode);
             }

            int sum = insideValue + outside;
            int mod = sum % 10;
            int digit = 10 - mod;
            // A sum already divisible by 10 gives 10 here, which is reported as "0".
            if (digit == 10)
            {
                return "0";
            }
            return digit.ToString();
        }
        
        static bool isStringOfEvenLen(string barcode)
        {
            int len = barcode.Length;
            return len % 2 == 0;
        }
        
        static int sumInsideOrdinals(string barcode)
        {
            int insideSum = 0;
            for (int i = barcode.Length -1; i > -1; i--)
            {
                if (i % 2 != 0)
                {
                    // Subtracting 48, the code of '0', turns a digit character into its numeric
                    // value.
                    insideSum += System.Convert.ToInt16(barcode[i] - 48);
                }
            }
            return insideSum;
        }
        
        static int sumOutsideOrdinals(string barcode)
        {
            int outsideSum = 0;
            for (int j = barcode.Length -1; j > -1; j--)
            {
                // Even zero-based indexes; with an odd length these include the last character.
                if (j % 2 == 0)
                {
                    outsideSum += System.Convert.ToInt16(barcode[j] - 48);
                }
            }                        
            return outsideSum;
        }            
    }
}
