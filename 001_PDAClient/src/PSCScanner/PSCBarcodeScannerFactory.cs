/*
 * Concrete factory that logs the call at level 1 and returns a new PSCBarcodeScanner on every
 * call.
 */
using System.Windows.Forms;

namespace PDAClient.PSCScanner
{
	public class PSCBarcodeScannerFactory : BarcodeScannerFactory
	{
		public override BarcodeScanner GetBarcodeScanner()
		{
			ExceptionLoggingService.Instance.WriteLog(1, "PSCBarcodeScannerFactory.GetBarcodeScanner");
			return new PSCBarcodeScanner();
		}
	}
}
