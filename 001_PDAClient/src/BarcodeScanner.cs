using System;

namespace PDAClient
{
    /// <summary>
    /// A scan, carrying the code as the lookup uses it.
    /// </summary>
    public class BarcodeScannerEventArgs : EventArgs
    {
        string data;

        public BarcodeScannerEventArgs(string data)
        {
            this.data = data;
        }

        public string Data
        {
            get
            {
                return data;
            }
        }
    }

    /// <summary>
    /// Base of the device scanners: Initialize once, Start queues a read, each read is raised
    /// through BarcodeScan, Stop drops pending reads, Terminate releases the device.
    /// </summary>
    public abstract class BarcodeScanner : IDisposable
    {
        public delegate void BarcodeScanEventHandler(object sender, BarcodeScannerEventArgs e);

        public event BarcodeScanEventHandler BarcodeScan;

        public abstract bool Initialize();
        public abstract void Start();
        public abstract void Stop();
        public abstract void Terminate();
        public abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnBarcodeScan(BarcodeScannerEventArgs e)
        {
            BarcodeScanEventHandler handler = BarcodeScan;
            if (handler != null)
                handler(this, e);
        }
    }
}
