/*
 * Declares an abstract factory whose subclasses decide which BarcodeScanner implementation
 * GetBarcodeScanner returns.
 */
using System.Windows.Forms;

namespace PDAClient
{
    public abstract class BarcodeScannerFactory
    {
        public abstract BarcodeScanner GetBarcodeScanner();
    }
}
