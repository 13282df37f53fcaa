/*
 * Prints one price label on an Epson printer reached over Bluetooth. The label bytes come from
 * clsEpsonCodes, which is told whether the stored "labelType" setting is "gap". Every attempt ends
 * with Cleanup, whether or not it succeeds.
 */
using System;
using PDAClient.Printing;
using System.IO.Ports;
using System.Windows.Forms;

namespace PDAClient.Printing
{
    public class bthEpsonTMP60Printer : BluetoothPrinter
    {
        public bthEpsonTMP60Printer()
            : base()
        {
        }

        public bthEpsonTMP60Printer(frmBluetoothDiscovery fBth)
            : base(fBth)
        {
        }

        public override void PrintLabel(string price, string description, string barcode)
        {
            try
            {
                // Nothing is built or sent when the connection cannot be made, though Cleanup
                // still runs.
                if (MakeConnection())
                {

                    clsEpsonCodes epson = new clsEpsonCodes();
                    System.Collections.ArrayList abc = epson.CreateLabel(price, description, barcode,
                        DBInstance.MainDB.GetSetting("labelType") == "gap");

                    // Only the first element of the generated list is sent.
                    ByteConverter bc = (ByteConverter)abc[0];
                    int i = SendBytes(bc, true);
                    // Logs the returned byte count at level 5.
                    ExceptionLoggingService.Instance.WriteLog(5, "SendBytes sent " + i.ToString() + " bytes");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and are not rethrown.
                System.Windows.Forms.MessageBox.Show("Error=" + ex.Message);
            }
            finally
            {
                Cleanup();

            }

        }
    }
}
