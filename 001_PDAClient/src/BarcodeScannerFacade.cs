using PDAClient.PSCScanner;
using PDAClient.SymbolScanner;

namespace PDAClient
{
    /// <summary>
    /// Holds the one scanner of the device, made by the factory for its family (Symbol or PSC).
    /// </summary>
    public static class BarcodeScannerFacade
    {
        private static BarcodeScanner barcodeScanner = null;

        /// <summary>
        /// The device's scanner, initialized and started on first use; null on a
        /// device without a scanner or when it cannot be initialized.
        /// </summary>
        public static BarcodeScanner GetBarcodeScanner()
        {
            if (barcodeScanner == null)
            {
                DeviceInfo deviceInfo = DeviceInfo.GetInstance();
                BarcodeScannerFactory factory = null;
                if (deviceInfo.isSymbol())
                    factory = new SymbolBarcodeScannerFactory();
                else if (deviceInfo.isPSC())
                    factory = new PSCBarcodeScannerFactory();
                if (factory == null)
                    return null;
                BarcodeScanner scanner = factory.GetBarcodeScanner();
                if (!scanner.Initialize())
                {
                    scanner.Terminate();
                    return null;
                }
                barcodeScanner = scanner;
                // Each scan queues the next read, so one Start keeps the scanner reading.
                barcodeScanner.Start();
            }
            return barcodeScanner;
        }

        public static void CloseScanner()
        {
            if (barcodeScanner != null)
            {
                barcodeScanner.Terminate();
                barcodeScanner.Dispose();
                barcodeScanner = null;
            }
        }
    }
}
