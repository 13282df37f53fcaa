using System;
using System.Windows.Forms;
using PDAClient.Printing;
using System.Collections;

namespace PDAClient.Printing
{
	/// <summary>
	/// Prints one price label on a Bluetooth printer. It connects, has clsZebraQLCodes build the
	/// label commands, using gap mode when the "labelType" setting is "gap", and sends each command
	/// as bytes, logging the count sent. Any error is shown in a message box.
	/// </summary>
	public class bthZebraQLn200Printer:BluetoothPrinter
	{
		public bthZebraQLn200Printer():base()
		{
		}
		public bthZebraQLn200Printer(frmBluetoothDiscovery fBth):base(fBth)
		{
		}		
		public override void PrintLabel(string price, string description, string barcode)
		{
			try
			{
				if (MakeConnection())
				{					
					clsZebraQLCodes printStuff = new clsZebraQLCodes();
					ArrayList printarr = printStuff.CreateLabel(price, description, barcode, DBInstance.MainDB.GetSetting("labelType") == "gap");
					foreach (object str in printarr)
					{
						ByteConverter bc = new ByteConverter();
						int y = SendBytes(bc.AddStuff(str), true);						
						ExceptionLoggingService.Instance.WriteLog(5,"SendBytes sent "+y.ToString()+" bytes");
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error="+exc.Message);
			}
			finally
			{
				// Cleanup runs on every path, including a failed connection or an exception.
				Cleanup();
			}
		}
	}
}
