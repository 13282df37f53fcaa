/*
 * Drives a WinForms progress bar and a status line in a list box from worker threads, while
 * tracking whether a web operation should go on. Callers set an overall range and optional
 * fractional subranges, call SetResponseInfo with the expected unit count, report units through
 * Progress or ProgressInc, and finish with Done. Each step maps percent complete into the bar's
 * value and rewrites the top message entry. Control access is marshalled with Invoke when called
 * off the UI thread, and UI-thread accesses also sync WebRequestState.Continue with frmCentral's
 * cancel flag, so a cancel from either side can surface as a false return from Progress.
 */
using System;
using System.Windows.Forms;
using System.Text;
using PDAClient.REST;

namespace PDAClient
{
    public class ProgressException : Exception
    {
        public ProgressException()
            : base()
        {
        }
    }
    public class clsProgressBar
    {
        public delegate int ProgressBarGetOrSetValueCallback(bool bSet, int value);
        /// <summary>
        /// Caller-supplied callback that shows or hides the bar; Show runs it on the form's thread.
        /// </summary>
        public delegate void ShowProgressBarCallback(bool bShow);
        delegate bool CheckContinueCallback();
        delegate void RefreshProgressBar();

        /// <summary>
        /// Used to test InvokeRequired and to marshal CheckContinue and Show onto its UI thread.
        /// </summary>
        private Form _callingForm;
        private ProgressBar _progressBar;
        private ShowProgressBarCallback _show;
        private ProgressBarGetOrSetValueCallback _setvalue;
        private ListBox _messageBox;
        private MessageEntry _messageEntry;
        private string _messageKey;

        private string _status;
        private string _unitType;
        /// <summary>
        /// Expected total units; 0 or less hides the counts in Message and keeps the percentage at
        /// 0.
        /// </summary>
        private Int64 _contentLength;
        private double _pctComplete;
        private int _unitsSoFar;
        /// <summary>
        /// Reporting step set in SetResponseInfo; it stays 0 until then, and Progress takes a
        /// modulo by it, so SetResponseInfo must run before Progress.
        /// </summary>
        private Int64 _progdelta;
        /// <summary>
        /// Next unit count at which Progress refreshes even if the count did not land on a multiple
        /// of _progdelta.
        /// </summary>
        private Int64 _nextPoint;
        /// <summary>
        /// -1 marks no range set; ComputeValue leaves the bar alone until a range whose end is
        /// above its start exists.
        /// </summary>
        private int _rangeStart = -1;
        private int _rangeEnd = -1;
        /// <summary>
        /// Fractions of the range that the current phase covers; Done moves the start to the
        /// previous end.
        /// </summary>
        double _subrangeStart = 0.0;
        double _subrangeEnd = 1.0;
        /// <summary>
        /// Last value passed to the Value setter, used to skip repeated writes; it is not re-read
        /// from the bar.
        /// </summary>
        private int _Value = 0;

        public clsProgressBar(Form callingForm, ProgressBar bar, ShowProgressBarCallback showBar, ProgressBarGetOrSetValueCallback setvalue, ListBox msgbox)
        {
            _callingForm = callingForm;
            _progressBar = bar;
            _show = showBar;
            _setvalue = setvalue;
            _messageBox = msgbox;
        }

        /// <summary>
        /// Starts a fresh range and resets the subrange to the whole range. _Value is set to -1
        /// first so the assignment of start is never skipped by the setter's equality check; a
        /// negative start leaves the bar as it is.
        /// </summary>
        public void SetRange(int start, int end)
        {
            IgnoreDone = false;
            this._rangeStart = start;
            this._rangeEnd = end;
            this._subrangeStart = 0.0;
            this._subrangeEnd = 1.0;
            this._Value = -1;
            if (start >= 0) this.Value = start;
        }

        /// <summary>
        /// No validation here: ComputeValue ignores a start outside 0..1 and resets an end below
        /// the start to 1.0.
        /// </summary>
        public void SetSubrange(double start, double end)
        {
            _subrangeStart = start;
            _subrangeEnd = end;
        }

        /// <summary>
        /// Maps _pctComplete into the bar. Example: range 0..100, subrange 0.5..1.0 and 40 percent
        /// give 0 + 100 * (0.5 + 0.4 * 0.5) = 70. The bar only moves forward, since a result not
        /// above the current value is dropped, and the cast truncates, so 70.9 becomes 70.
        /// </summary>
        void ComputeValue()
        {
            int prevValue = this.Value;
            if (this._rangeStart >= 0 && this._rangeEnd > this._rangeStart)
            {
                double ds = this._rangeEnd - this._rangeStart;
                double newval = this._rangeStart;
                // With a subrange start outside 0..1, newval stays at _rangeStart.
                if (_subrangeStart >= 0.0 && _subrangeStart <= 1.0)
                {
                    if (_subrangeEnd < _subrangeStart) _subrangeEnd = 1.0;

                    double subds = _subrangeEnd - _subrangeStart;
                    newval += ds * (_subrangeStart + _pctComplete / 100.0 * subds);
                }
                if ((int)newval > prevValue)
                {
                    Value = (int)newval;
                }
            }
        }

        /// <summary>
        /// Re-invokes itself on the form's thread when needed, so the cancel sync always runs
        /// there; the result is WebRequestState.Continue after that sync.
        /// </summary>
        public bool CheckContinue()
        {
            if (_callingForm.InvokeRequired)
            {
                return (bool)_callingForm.Invoke(new CheckContinueCallback(CheckContinue));
            }
            CheckCancel();
            return WebRequestState.Continue;
        }

        /// <summary>
        /// Two-way sync: a cleared Continue raises the form-wide cancel flag and copies the
        /// unauthorized state, then Continue is recomputed from that flag, so a cancel set on
        /// frmCentral also clears Continue.
        /// </summary>
        void CheckCancel()
        {
            if (!WebRequestState.Continue)
            {
                frmCentral.CancelWebOperationInProgress = true;
				frmCentral.LoginUnauthorized = WebRequestState.LoginUnauthorized;
			}
			WebRequestState.Continue = !frmCentral.CancelWebOperationInProgress;
		}

        /// <summary>
        /// Clearing Continue and then running CheckContinue pushes the cancel into frmCentral on
        /// the UI thread.
        /// </summary>
        public void Cancel()
        {
            PDAClient.REST.WebRequestState.Continue = false;
            CheckContinue();
        }

        public ListBox MessageBox
        {
            get { return this._messageBox; }
            set { this._messageBox = value; }
        }
        public bool Visible
        {
            get
            {
                // Off the UI thread the visibility is read through a wrapper method delegate, and
                // CheckCancel is not run on that path.
                if (_progressBar.InvokeRequired)
                {
                    InvokableProgressBar bar = new InvokableProgressBar(this._progressBar);
                    return (bool)_progressBar.Invoke(new ProgressIsVisible(bar.IsVisible));
                }
                CheckCancel();
                return _progressBar.Visible;
            }
        }
        public int Value
        {
            get
            {
                if (_progressBar.InvokeRequired)
                {
                    InvokableProgressBar bar = new InvokableProgressBar(this._progressBar);
                    return (int)_progressBar.Invoke(new GetProgressValue(bar.GetValue));
                }
                CheckCancel();
                return _progressBar.Value;
            }
            set
            {
                // The cached value is updated before the comparison, so a repeat of the last value
                // returns without touching the control.
                int prevVal = _Value;
                _Value = value;
                if (_Value == prevVal) return;

                // Only this marshalled path goes through InvokableProgressBar.SetValue, which
                // drops values outside Minimum..Maximum; the direct path below assigns the value
                // as is.
                if (_progressBar.InvokeRequired)
                {
                    InvokableProgressBar bar = new InvokableProgressBar(this._progressBar);
                    _progressBar.Invoke(new SetProgressValue(bar.SetValue), value);
                    return;
                }
                CheckCancel();
                _progressBar.Value = value;
            }
        }
        public void Show(bool bShow)
        {
            if (_callingForm.InvokeRequired)
            {
                _callingForm.Invoke(this._show, bShow);
                return;
            }
            CheckCancel();
            _show.Invoke(bShow);
        }

        delegate void SetProgressValue(int value); 
        /// <summary>
        /// Wraps the bar so its members can be passed to Control.Invoke as parameterless or
        /// single-int delegates.
        /// </summary>
        class InvokableProgressBar
        {
            ProgressBar _bar;
            public InvokableProgressBar(ProgressBar pbar)
            {
                _bar = pbar;
            }
            public bool IsVisible()
            {
                return _bar.Visible;
            }
            public void SetValue(int value)
            {
                // Out-of-range values are logged and ignored rather than applied.
                if (value < _bar.Minimum || value > _bar.Maximum)
                {
                    ExceptionLoggingService.Instance.WriteLog(2, "ERROR Out of range: InvokableProgressBar.SetValue>value=" + value.ToString()+" min="+_bar.Minimum.ToString()+" max="+_bar.Maximum.ToString());
                    return;
                }
                _bar.Value = value; 
            }
            public int GetValue()
            {
                return _bar.Value;
            }
        }
        delegate bool ProgressIsVisible();
        delegate int GetProgressValue();
        /// <summary>
        /// Builds the status line; for example status "Receiving", 500 of 2000 "items" gives
        /// "Status: Receiving 500/2000 items 25.0%". Totals of one million or more omit the status
        /// text, and a total of 0 or less omits the counts.
        /// </summary>
        private String Message()
        {
            StringBuilder buf = new StringBuilder("Status: ");
            if (_contentLength < 1000000)
            {
                buf.Append(_status);
                buf.Append(" ");
            }
            if (_contentLength > 0)
            {
                buf.Append(_unitsSoFar.ToString());
                buf.Append("/");
                buf.Append(_contentLength.ToString());
                buf.Append(" ");
                buf.Append(_unitType);
                buf.Append(" ");
                buf.Append(_pctComplete.ToString("0.0"));
                buf.Append("%");
			}
			return buf.ToString();
		}
		public void SetResponseInfo(string statusDescr, string unitType, Int64 contentLength) {
			ExceptionLoggingService.Instance.WriteLog(2, "clsProgressBar.SetResponseInfo>" + statusDescr +" "+contentLength.ToString()+" "+unitType);
			_status = statusDescr;
			_unitType = unitType;
			_contentLength = contentLength;
			_unitsSoFar = 0;
			_pctComplete = 0.0;
			// Picks how often Progress refreshes from the total: for example 5000 units gives 200,
			// so updates come at 200, 400 and so on; totals of 100 or less update on every unit.
			if (_contentLength > 1000000) _progdelta = 10000;
			else if (_contentLength > 100000) _progdelta = 1000;
			else if (_contentLength > 10000) _progdelta = 400;
			else if (_contentLength > 4000) _progdelta = 200;
			else if (_contentLength > 1000) _progdelta = 100;
			else if (_contentLength > 400) _progdelta = 40;
			else if (_contentLength > 100) _progdelta = 10;
			else _progdelta = 1;
			_nextPoint = _progdelta;
			// An empty key from FirstKey means no message entry, and Progress then never moves the
			// bar, rewrites the message or checks for cancellation.
			_messageKey = MessageEntry.FirstKey(_messageBox);
			if (_messageKey != "") {
				_messageEntry = new MessageEntry(_messageKey, Message(), true);
				_messageEntry.lastContinuation = true;
                _messageEntry.TopEntry(MessageBox);
			}
		}
		public void SetErrorMessage(int code, string desc) {
			string msg;
			// Code 0 gives "Error: desc"; otherwise, for example, 404 gives "Error: 404 [desc]".
			// The description doubles as the message key, and Cancel afterwards stops the
			// operation.
			if (code == 0) msg = string.Format("Error: {0}", desc);
			else msg = string.Format("Error: {0:0} [{1}]", code, desc);
			_messageKey = MessageEntry.FirstKey(_messageBox);
			SetLongMessage(msg, desc, false);
			Cancel();
		}
		public void SetLongMessage(string msg, string key, bool bReplace) {
			// Keeps whatever entry MessageEntry.SetLongMessage returns, so later updates go to
			// that entry.
			_messageEntry = MessageEntry.SetLongMessage(_messageEntry, MessageBox, msg, key, bReplace);
		}
		public bool ProgressInc() {
			return Progress( ++_unitsSoFar );
		}
		public bool IgnoreDone { get; set; }
		public bool Progress(int unitsSoFar) {
			_unitsSoFar = unitsSoFar;
			// Refreshes on the last unit, on exact multiples of _progdelta, or once the count
			// reaches _nextPoint, which covers callers that skip units.
			if (_unitsSoFar >= _contentLength || (_unitsSoFar % _progdelta) == 0 || _unitsSoFar >= _nextPoint) {
				// Rounds up to the next multiple strictly above the count: with _progdelta 200 and
				// 250 units, 200 * (450 / 200) = 400 in integer arithmetic.
				_nextPoint = _progdelta*((_unitsSoFar+_progdelta)/_progdelta);
				if (_messageKey != "") {
					double pct = 0;
					double tot = ((double)_contentLength);
					if (tot > 0.00) {
						pct = (double) _unitsSoFar * 100.0 / tot;
					}
					_pctComplete = pct;
					ComputeValue();
					_messageEntry.msg = Message();
					_messageEntry.TopEntry(MessageBox);
					// Only refresh points check for cancellation; between them Progress returns
					// true.
					return CheckContinue();

				}
			}
			return true;
		}
		public void Done() {
            // A cancelled operation returns without moving the bar or rewriting the message.
            if (!CheckContinue()) return;
            // Unless IgnoreDone is set, the current subrange is filled to its end and the next one
            // begins where it stopped, running to 1.0; SetRange turns IgnoreDone off again.
            if (!IgnoreDone)
            {
                _pctComplete = 100.0;
                ComputeValue();
                _subrangeStart = _subrangeEnd;
                _subrangeEnd = 1.0;
            }
			if (_messageKey != "" && _messageEntry != null) {
                // The final status line shows "Please wait" with the last counts.
                _status = "Please wait";
				_messageEntry.msg = Message();
				_messageEntry.TopEntry(MessageBox);
			}
		}
	}
}
