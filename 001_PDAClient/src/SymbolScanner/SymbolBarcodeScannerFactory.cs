/*
 * Factory override that hands out a new SymbolBarcodeScanner on each request.
 */
namespace PDAClient.SymbolScanner
{
    public class SymbolBarcodeScannerFactory : BarcodeScannerFactory
    {
        public override BarcodeScanner GetBarcodeScanner()
        {
            return new SymbolBarcodeScanner();
        }
    }
}
