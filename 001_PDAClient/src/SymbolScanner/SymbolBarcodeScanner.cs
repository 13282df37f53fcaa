/*
 * Wraps a Symbol barcode reader behind the BarcodeScanner base. Initialize lets the user pick a
 * device, opens a reader and hooks its ReadNotify event. Start queues a read into the one shared
 * ReaderData buffer. Each successful read is converted to a UPC string, the next read is queued,
 * and OnBarcodeScan is raised. Stop flushes pending reads, and Terminate unhooks the event,
 * cancels any pending read, disables the reader and disposes both reader and buffer. SymbolReader
 * being non-null marks an initialized scanner, and errors are caught and routed to the log,
 * message boxes or IXTALIA.ExceptionHandler.
 */
using System;
using System.Threading;

using Symbol.Barcode;
using Symbol.StandardForms;


namespace PDAClient.SymbolScanner
{
    public class SymbolBarcodeScanner : BarcodeScanner
    {
        /// <summary>
        /// Non-null from the moment Initialize creates a reader until Terminate clears it; the
        /// other methods check it before touching the device.
        /// </summary>
        private Symbol.Barcode.Reader SymbolReader = null;
        /// <summary>
        /// A single text buffer is reused for every read. Terminate checks IsPending on it before
        /// cancelling.
        /// </summary>
        private ReaderData SymbolReaderData = null;
        private EventHandler SymbolReadNotifyHander;

        public override bool Initialize()
        {
            ExceptionLoggingService.Instance.BeginAction(5, "SymbolBarcodeScanner.Initialize");
            bool bReturn = false;
            // Returns true at once if a reader already exists, so repeated calls neither open a
            // second reader nor hook the event twice.
            if (SymbolReader != null)
            {
                return true;
            }
            try
            {
                ExceptionLoggingService.Instance.WriteLog(5, "Device count=" + Device.AvailableDevices.Length.ToString());
                Symbol.Generic.Device device = new Symbol.Generic.Device();
                // Lets the user choose among the available devices. If nothing is chosen, a
                // message is shown and false is returned, and the finally block still logs the end
                // of the action.
                device = SelectDevice.Select(Symbol.Barcode.Device.Title, Symbol.Barcode.Device.AvailableDevices);

                if (device == null)
                {
                    HHSUtils2.ShowMessageBox("No Device Selected", PDAClient.IXTALIA.GetFormTitle("", "", ""));
                    return false;
                }

                SymbolReader = new Reader(device);
                ExceptionLoggingService.Instance.WriteLog(5, "reader enabled=" + SymbolReader.Info.IsEnabled.ToString() +
                     " pending reads=" + SymbolReader.Info.PendingReads.ToString());

                // Create an instance of ReaderData
                SymbolReaderData = new ReaderData(Symbol.Barcode.ReaderDataTypes.Text, Symbol.Barcode.ReaderDataLengths.DefaultText);

                // Create and hook the event to handle the data
                SymbolReader.ReadNotify += new EventHandler(symbolReader_ReadNotify);

                // Enable the reader
                int retryEnable = 5;
                // Tries enabling until the reader reports enabled, at most five passes. An
                // exception on a pass is logged and followed by a one-second pause. bReturn is set
                // true on both paths, so the result says that a reader was created, not that it
                // ended up enabled.
                do
                {
                    try
                    {
                        SymbolReader.Actions.Enable();
                        // Sets the success-feedback beep time to zero.
                        SymbolReader.Parameters.Feedback.Success.BeepTime = 0;
                        Thread.Sleep(30);
                        bReturn = true;
                    }
                    catch (Exception e)
                    {
                        ExceptionLoggingService.Instance.WriteLog(1, "SymbolBarcodeScanner.Initialize enable exception (ignored)=\n" + e.Message);
                        Thread.Sleep(1000);
                        bReturn = true;
                    }
                } while (!SymbolReader.Info.IsEnabled && --retryEnable > 0);
                ExceptionLoggingService.Instance.WriteLog(5, "...IsEnabled=" + (SymbolReader == null ? "(null)" : SymbolReader.Info.IsEnabled.ToString()));
            }
            catch (Symbol.Exceptions.OperationFailureException ex)
            {
                // Logs the base message, the inner message and the stack trace before showing the
                // failure. On these catch paths the method returns false, unless the enable loop
                // had already set bReturn.
                Exception baseExc = ex.GetBaseException(),
                          innerExc = ex.InnerException;
                if (baseExc != null)
                    ExceptionLoggingService.Instance.WriteLog(1, "base exception=" + baseExc.Message);
                if (innerExc != null)
                    ExceptionLoggingService.Instance.WriteLog(1, "inner exception=" + innerExc.Message);
                if (ex.StackTrace != null)
                    ExceptionLoggingService.Instance.WriteLog(1, ex.StackTrace);

                HHSUtils2.ShowMessageBox("InitReader Operation Failure\n" + ex.Message, PDAClient.IXTALIA.GetFormTitle("", "", ""));
            }
            catch (Symbol.Exceptions.UnimplementedFunctionException ex)
            {
                HHSUtils2.ShowMessageBox("SymbolReader Unimplemented Function\n" + ex.Message, PDAClient.IXTALIA.GetFormTitle("", "", ""));
            }
            catch (Symbol.Exceptions.InvalidDataTypeException ex)
            {
                HHSUtils2.ShowMessageBox("SymbolReader\n" + ex.Message, PDAClient.IXTALIA.GetFormTitle("", "", ""));
            }
            catch (Exception ex)
            {
                PDAClient.IXTALIA.ExceptionHandler(ex, "SymbolScanner.SymbolBarcodeScanner.Initialize");
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction(5, "SymbolBarcodeScanner.Initialize " + bReturn.ToString());
            }
            return bReturn;
        }

        public override void Start()
        {
            Start1(null, null);
        }
        /// <summary>
        /// Makes sure the reader is enabled, then resets the beep time and queues a read into
        /// SymbolReaderData. An exception from the first enable attempt is only logged; one from
        /// the second attempt inside the try block goes to the catch handlers. Without both a
        /// reader and a buffer, nothing is queued.
        /// </summary>
        public void Start1(Object sender, EventArgs e)
        {
             ExceptionLoggingService.Instance.WriteLog(1, "Scanner Start");
            if (SymbolReader != null && !SymbolReader.Info.IsEnabled)
            {
                ExceptionLoggingService.Instance.WriteLog(4, "Start1>Enabling scanner...");
                try
                {
                    SymbolReader.Actions.Enable();
                    Thread.Sleep(30);
                    SymbolReader.Parameters.Feedback.Success.BeepTime = 0;
                }
                catch (Exception en)
                {
                    ExceptionLoggingService.Instance.WriteLog(1, "SymbolBarcodeScanner.Start1 enable exception (ignored)=\n" + en.Message);
                }
                ExceptionLoggingService.Instance.WriteLog(4, "...IsEnabled=" + (SymbolReader == null ? "(null)" : SymbolReader.Info.IsEnabled.ToString()));
            }
            try
            {
                ExceptionLoggingService.Instance.WriteLog(4, "has data object=" + (SymbolReaderData == null ? "no" : "yes"));
                if (SymbolReader != null && SymbolReaderData != null)
                {
                    if (!SymbolReader.Info.IsEnabled)
                    {
                        ExceptionLoggingService.Instance.WriteLog(3, "Start1>Again enabling scanner...");
                        SymbolReader.Actions.Enable();
                        Thread.Sleep(30);
                        ExceptionLoggingService.Instance.WriteLog(3, "...IsEnabled=" + (SymbolReader == null ? "(null)" : SymbolReader.Info.IsEnabled.ToString()));
                    }
                    SymbolReader.Parameters.Feedback.Success.BeepTime = 0;                    
                    ExceptionLoggingService.Instance.WriteLog(5, "Scanner reading...");
                    // The outcome of this read arrives through the ReadNotify event hooked in
                    // Initialize.
                    SymbolReader.Actions.Read(SymbolReaderData);
                }
            }
            catch (Symbol.Exceptions.OperationFailureException ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "InitReader Operation FAILURE\n" + ex.Message);
                HHSUtils2.ShowMessageBox("InitReader Operation Failure\n" + ex.Message, PDAClient.IXTALIA.GetFormTitle("", "", ""));
            }
            catch (Exception ex)
            {
                PDAClient.IXTALIA.ExceptionHandler(ex, "SymbolScanner.SymbolBarcodeScanner.Start");
            }
        }
        /// <summary>
        /// Drops the event's sender and arguments and hands off to symbolReader_ReadNotify1.
        /// </summary>
        private void symbolReader_ReadNotify(object sender, EventArgs e)
        {
            symbolReader_ReadNotify1(null, null);
        }
        private void symbolReader_ReadNotify1(object sender, EventArgs e)
        {
             ExceptionLoggingService.Instance.WriteLog(5, "symbolReader_ReadNotify>" + (SymbolReader == null ? "SymbolReader is null" : ""));
            if (SymbolReader == null)                                                             
                return;
            try
            {
                // Takes the next completed read from the reader. If none is available, the method
                // returns without queueing another read.
                ReaderData readerData = SymbolReader.GetNextReaderData();

                if (readerData == null)
                {
                    ExceptionLoggingService.Instance.WriteLog(5, "symbolReader_ReadNotify1 readerData is null");
                    return;
                }

                if (readerData.Result == Symbol.Results.SUCCESS)
                {
                    // Get and Trim data
                    ConvertSymbolUPC cs = new ConvertSymbolUPC(readerData);
                    // ConvertSymbolUPC turns the raw reader data into a UPC string and is closed
                    // right after use.
                    string strData = cs.getUPC();
                    cs.Close();

                    ExceptionLoggingService.Instance.WriteLog(2, "symbolReader_ReadNotify>" + strData);

                    // Sets the shared ReadNotifyPending flag and queues the next read before
                    // raising OnBarcodeScan, so the scanner is already listening again while
                    // subscribers handle the code.
                    HHSConsts.ReadNotifyPending = true;
    				Start();
	                OnBarcodeScan(new BarcodeScannerEventArgs(strData));
                }
                else
                {
                    // A failed read is only logged. No new read is queued here, so scanning stays
                    // stopped until Start is called again.
                    ExceptionLoggingService.Instance.WriteLog(1, "symbolReader_ReadNotify>UNSUCCESSFUL");
                    
                }
            }
            catch (Exception ex)
            {
                PDAClient.IXTALIA.ExceptionHandler(ex, "SymbolScanner.SymbolBarcodeScanner.SymbolReader.ReadNotify");
            }
        }

        public override void Stop()
        {
            try
            {
                if (SymbolReader != null )
                {
                    ExceptionLoggingService.Instance.WriteLog(4, "SymbolScanner.Stop>pending=" + SymbolReader.Info.PendingReads.ToString());
                    // Flushes pending reads and then waits 100 ms. The reader stays enabled and
                    // the event stays hooked, so a later Start can resume.
                    SymbolReader.Actions.Flush();
                    ExceptionLoggingService.Instance.WriteLog(4, "SymbolScanner.Stop flushed<pending=" + SymbolReader.Info.PendingReads.ToString());
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                PDAClient.IXTALIA.ExceptionHandler(ex, "SymbolScanner.SymbolBarcodeScanner.Stop");
            }
        }

        public override void Terminate()
        {
            try
            {
                if (SymbolReader != null)
                {
                    bool canDisable = true;
                    // Unhooks the event first, so that a read completing during shutdown no longer
                    // reaches the handler. Removing a new delegate instance works because delegate
                    // equality compares the target and the method.
                    SymbolReader.ReadNotify -= new EventHandler(symbolReader_ReadNotify);
                    ExceptionLoggingService.Instance.WriteLog(4, "Terminate has removed ReadNotify");
                    // A pending read is cancelled before disabling. If the cancel throws,
                    // canDisable becomes false, and Stop and Disable are skipped, but the reader
                    // is still disposed.
                    if (SymbolReaderData != null && SymbolReaderData.IsPending)
                    {
                        try
                        {
                            ExceptionLoggingService.Instance.WriteLog(4, "Terminate scanner CancelRead...");
                            SymbolReader.Actions.CancelRead(SymbolReaderData);
                            ExceptionLoggingService.Instance.WriteLog(4, "Terminate scanner CancelRead...success");
                        }
                        catch (Exception ex)
                        {
                            ExceptionLoggingService.Instance.WriteLog(1, "Terminate scanner CancelRead...exception='"+ex.Message+"'");
                            canDisable = false;
                        }
                    }
                    if (canDisable)
                    {
                        Stop();
                    }
                    if (canDisable && SymbolReader.Info.IsEnabled)
                        SymbolReader.Actions.Disable();
                    // Nulling the fields after disposal lets a later Initialize start over instead
                    // of returning early.
                    SymbolReader.Dispose();
                    SymbolReader = null;
                }
                if (SymbolReaderData != null)
                {
                    SymbolReaderData.Dispose();
                    SymbolReaderData = null;
                }
            }
            catch (Exception ex)
            {
                PDAClient.IXTALIA.ExceptionHandler(ex, "SymbolScanner.SymbolBarcodeScanner.Terminate");
            }
        }

        /// <summary>
        /// Empty; the reader and buffer are released by Terminate.
        /// </summary>
        public override void Dispose(bool disposing)
        {
        }
    }
}
