// Stand-in for the handheld's barcode scanner and its class library (Symbol, Symbol.Generic,
// Symbol.Barcode, Symbol.StandardForms, Symbol.Exceptions): the members the program calls.
// The scanner's "laser" is a feed file: every line appended to it is one scan. The file is
// $SYMBOL_SCANNER_FEED, else symbol-scanner.feed in the temp directory ($TMPDIR or /tmp).
// A line is "data", or "LABEL|data" where LABEL is the symbology (UPCA when left out), so that
// ReaderData.Source reads "SCN1:LABEL" (e.g. "EAN13|4006381333931" gives "SCN1:EAN13").
// Lines written before the reader is created are not read; lines that come while the reader is
// disabled are lost (the scanner is off); a line that comes while the reader is enabled waits for
// the program's next Read. A completed read is announced through Reader.ReadNotify on the thread
// that created the reader (through its SynchronizationContext, as the form's message loop), and
// taken with Reader.GetNextReaderData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Symbol
{
    public enum Results
    {
        SUCCESS,
        CANCELED,
    }
}

namespace Symbol.Exceptions
{
    public class OperationFailureException : Exception
    {
        public OperationFailureException(string message) : base(message) { }
    }

    public class UnimplementedFunctionException : Exception
    {
        public UnimplementedFunctionException(string message) : base(message) { }
    }

    public class InvalidDataTypeException : Exception
    {
        public InvalidDataTypeException(string message) : base(message) { }
    }
}

namespace Symbol.Generic
{
    public class Device
    {
        public Device() : this("SCN1") { }

        internal Device(string deviceName) { DeviceName = deviceName; }

        internal string DeviceName { get; private set; }
    }
}

namespace Symbol.StandardForms
{
    public static class SelectDevice
    {
        /// <summary>
        /// The device to use out of <paramref name="devices"/>; null when there is none. This host
        /// has one scanner, so no list is shown.
        /// </summary>
        public static Symbol.Generic.Device Select(string title, Symbol.Generic.Device[] devices)
        {
            return devices != null && devices.Length > 0 ? devices[0] : null;
        }
    }
}

namespace Symbol.Barcode
{
    public static class Device
    {
        public static string Title { get { return "Select a scanner"; } }

        public static Symbol.Generic.Device[] AvailableDevices
        {
            get { return new Symbol.Generic.Device[] { new Symbol.Generic.Device("SCN1") }; }
        }
    }

    public enum ReaderDataTypes
    {
        Text,
    }

    public enum ReaderDataLengths
    {
        DefaultText = 2710,
    }

    public class ReaderData : IDisposable
    {
        private readonly int length;

        public ReaderData(ReaderDataTypes type, ReaderDataLengths length)
        {
            this.length = (int)length;
            Text = "";
            Source = "";
        }

        public Results Result { get; internal set; }
        public string Source { get; internal set; }
        public string Text { get; internal set; }
        public bool IsPending { get; internal set; }

        internal void Complete(string source, string text)
        {
            Source = source;
            Text = text.Length > length ? text.Substring(0, length) : text;
            Result = Results.SUCCESS;
            IsPending = false;
        }

        public void Dispose() { }
    }

    public class ReaderInfo
    {
        private readonly Reader reader;

        internal ReaderInfo(Reader reader) { this.reader = reader; }

        public bool IsEnabled { get { return reader.Enabled; } }
        public int PendingReads { get { return reader.PendingCount; } }
    }

    public class ReaderActions
    {
        private readonly Reader reader;

        internal ReaderActions(Reader reader) { this.reader = reader; }

        public void Enable() { reader.SetEnabled(true); }
        public void Disable() { reader.SetEnabled(false); }
        /// <summary>Queues <paramref name="data"/> for the next scan; ReadNotify tells when it is filled.</summary>
        public void Read(ReaderData data) { reader.QueueRead(data); }
        /// <summary>Cancels every pending read.</summary>
        public void Flush() { reader.CancelReads(null); }
        public void CancelRead(ReaderData data) { reader.CancelReads(data); }
    }

    public class FeedbackSpec
    {
        /// <summary>Length of the beep in ms (0: silent); this host has no beeper, so it is only kept.</summary>
        public int BeepTime { get; set; }
    }

    public class ReaderFeedback
    {
        private readonly FeedbackSpec success = new FeedbackSpec();

        public FeedbackSpec Success { get { return success; } }
    }

    public class ReaderParameters
    {
        private readonly ReaderFeedback feedback = new ReaderFeedback();

        public ReaderFeedback Feedback { get { return feedback; } }
    }

    public class Reader : IDisposable
    {
        private readonly object sync = new object();
        private readonly string deviceName;
        private readonly SynchronizationContext context;
        private readonly Queue<ReaderData> pending = new Queue<ReaderData>();
        private readonly Queue<ReaderData> completed = new Queue<ReaderData>();
        private readonly Queue<string> scans = new Queue<string>();
        private readonly string feedPath;
        private readonly Timer watcher;
        private long feedOffset;
        private int polling;
        private bool enabled;
        private bool disposed;

        public Reader(Symbol.Generic.Device device)
        {
            if (device == null)
                throw new Symbol.Exceptions.OperationFailureException("No scanner device given.");
            deviceName = device.DeviceName;
            context = SynchronizationContext.Current;
            Info = new ReaderInfo(this);
            Actions = new ReaderActions(this);
            Parameters = new ReaderParameters();
            feedPath = FeedPath;
            feedOffset = File.Exists(feedPath) ? new FileInfo(feedPath).Length : 0;
            watcher = new Timer(delegate { Poll(); }, null, 50, 50);
        }

        /// <summary>The file whose appended lines are scans (see the top of this file).</summary>
        public static string FeedPath
        {
            get {
                string path = Environment.GetEnvironmentVariable("SYMBOL_SCANNER_FEED");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "symbol-scanner.feed") : path;
            }
        }

        public ReaderInfo Info { get; private set; }
        public ReaderActions Actions { get; private set; }
        public ReaderParameters Parameters { get; private set; }

        public event EventHandler ReadNotify;

        /// <summary>The next completed read, or null when there is none.</summary>
        public ReaderData GetNextReaderData()
        {
            lock (sync)
                return completed.Count > 0 ? completed.Dequeue() : null;
        }

        internal bool Enabled { get { lock (sync) return enabled; } }
        internal int PendingCount { get { lock (sync) return pending.Count; } }

        internal void SetEnabled(bool on)
        {
            lock (sync) {
                if (disposed)
                    throw new Symbol.Exceptions.OperationFailureException("The reader is disposed.");
                enabled = on;
                if (!on) {
                    CancelReads(null);
                    scans.Clear();
                }
            }
        }

        internal void QueueRead(ReaderData data)
        {
            lock (sync) {
                if (!enabled)
                    throw new Symbol.Exceptions.OperationFailureException("Read failed: the reader is not enabled.");
                if (data.IsPending)
                    throw new Symbol.Exceptions.OperationFailureException("Read failed: the reader data is already pending.");
                data.IsPending = true;
                pending.Enqueue(data);
            }
            Deliver();
        }

        internal void CancelReads(ReaderData only)
        {
            lock (sync) {
                int count = pending.Count;
                for (int i = 0; i < count; i++) {
                    ReaderData data = pending.Dequeue();
                    if (only != null && data != only) {
                        pending.Enqueue(data);
                        continue;
                    }
                    data.IsPending = false;
                    data.Result = Results.CANCELED;
                }
            }
        }

        /// <summary>Reads the lines appended to the feed since the last look.</summary>
        private void Poll()
        {
            if (Interlocked.Exchange(ref polling, 1) == 1)
                return;
            try {
                ReadFeed();
            }
            finally {
                Interlocked.Exchange(ref polling, 0);
            }
        }

        private void ReadFeed()
        {
            List<string> lines = new List<string>();
            try {
                if (!File.Exists(feedPath))
                    return;
                using (FileStream stream = new FileStream(feedPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
                    if (stream.Length < feedOffset)
                        feedOffset = 0;     // the feed was emptied or made anew
                    if (stream.Length == feedOffset)
                        return;
                    stream.Seek(feedOffset, SeekOrigin.Begin);
                    byte[] bytes = new byte[stream.Length - feedOffset];
                    int read = 0, n;
                    while (read < bytes.Length && (n = stream.Read(bytes, read, bytes.Length - read)) > 0)
                        read += n;
                    // only whole lines; a line still being written is read next time
                    int end = Array.LastIndexOf(bytes, (byte)'\n', read - 1);
                    if (end < 0)
                        return;
                    feedOffset += end + 1;
                    foreach (string line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n')) {
                        string scan = line.TrimEnd('\r');
                        if (scan.Length > 0)
                            lines.Add(scan);
                    }
                }
            }
            catch (IOException) {
                return;
            }
            lock (sync) {
                if (!enabled || disposed)
                    return;
                foreach (string line in lines)
                    scans.Enqueue(line);
            }
            Deliver();
        }

        /// <summary>Fills pending reads with waiting scans and announces each one.</summary>
        private void Deliver()
        {
            int done = 0;
            lock (sync) {
                while (pending.Count > 0 && scans.Count > 0) {
                    string line = scans.Dequeue();
                    int bar = line.IndexOf('|');
                    string label = bar < 0 ? "UPCA" : line.Substring(0, bar);
                    string text = bar < 0 ? line : line.Substring(bar + 1);
                    ReaderData data = pending.Dequeue();
                    data.Complete(deviceName + ":" + label, text);
                    completed.Enqueue(data);
                    done++;
                }
            }
            for (int i = 0; i < done; i++) {
                if (context != null)
                    context.Post(delegate { RaiseReadNotify(); }, null);
                else
                    RaiseReadNotify();
            }
        }

        private void RaiseReadNotify()
        {
            EventHandler handler = ReadNotify;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            lock (sync) {
                if (disposed)
                    return;
                enabled = false;
                CancelReads(null);
                disposed = true;
            }
            watcher.Dispose();
        }
    }
}
