/*
 * Supplies a barcode scanner that does nothing: Initialize always reports success, and Start,
 * Stop, Terminate and Dispose have no effect.
 */
namespace PDAClient.PSCScanner
{
    public class PSCBarcodeScanner : BarcodeScanner
    {
        public override bool Initialize()
        {
            return true;
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
        }

        public override void Terminate()
        {
        }

        public override void Dispose(bool disposing)
        {
        }
    }
}
