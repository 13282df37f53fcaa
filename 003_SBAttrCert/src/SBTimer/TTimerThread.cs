/*
 * Runs a timer loop on whatever thread calls Execute. The loop polls until TerminateNow is set.
 * While Enabled, it waits up to Interval on an AutoResetEvent and raises OnTimer when the wait
 * times out. Disabling signals the event, so a pending wait ends early without firing. OnFinish is
 * raised once the loop exits. The Thread property only stores a reference, and this class itself
 * starts no thread.
 */
namespace SBTimer
{
	using System;
	using System.Threading;
	using SBUtils;

	public class TTimerThread : TSBDisposableBase  
	{
		internal Thread FThread;
		internal AutoResetEvent FEvent;
		internal TNotifyEvent FOnTimer;
		internal TNotifyEvent FOnFinish;
		internal int FInterval;
		internal bool FTerminate;
		internal bool FEnabled;

		protected void DoTimer()
		{
			if (FOnTimer != null)
				FOnTimer(this);
		}

		protected void SetInterval(int Interval)
		{
			FInterval = Interval;
		}

		protected void SetEnabled(bool Value)
		{
			// Signalling wakes a loop that is waiting, so a disable takes effect at once instead
			// of after the rest of the interval.
			if (Value == false && FEnabled)
				FEvent.Set();
			// The event is created signalled, so this reset is what makes the first wait after
			// enabling last a full Interval instead of returning at once.
			if (Value)
				FEvent.Reset();
			FEnabled = Value;
		}

		protected bool GetEnabled()
		{
			bool result;
			result = FEnabled;
			return result;
		}

		public TTimerThread()
		{
			
			FEvent = new AutoResetEvent(true);
			FInterval = 1000;
			FTerminate = false;
			FEnabled = false;
		}

		public override void Destroy()
		{
			// Cleared before the event is freed, so the loop's next pass sleeps instead of waiting
			// on the event.
			FEnabled = false;
			base.Destroy();
			object value = FEvent;
			SBUtils.Unit.FreeAndNil(ref value);
			FEvent = (AutoResetEvent)value;
		}

		/// <summary>
		/// Blocks the caller until TerminateNow is set. The flag is seen within 500 ms when
		/// disabled, or within Interval when enabled; with Interval 1000, a flag set just after a
		/// wait starts is noticed up to 1000 ms later.
		/// </summary>
		public void Execute()
		{
			while (true)
			{
				if (TerminateNow)
					break;
				if (FEnabled)
				{
					if (!TerminateNow)
					{
						// WaitOne returns false on timeout and true when SetEnabled(false)
						// signalled the event. FEnabled is checked again so that a disable racing
						// with a timeout does not fire.
						if (!FEvent.WaitOne(FInterval, false) && FEnabled)
							DoTimer();
					}
					else
						break;
				}
				else
					Thread.Sleep(500);
			}

			// Raised on the Execute thread, after the loop has ended.
			if (FOnFinish != null)
				FOnFinish(this);
		}

		public event TNotifyEvent OnTimer
		{
			add
			{
				FOnTimer = Delegate.Combine(FOnTimer, value) as TNotifyEvent;
			}
			remove
			{
				FOnTimer = Delegate.Remove(FOnTimer, value) as TNotifyEvent;
			}
		}

		public event TNotifyEvent OnFinish
		{
			add
			{
				FOnFinish = Delegate.Combine(FOnFinish, value) as TNotifyEvent;
			}
			remove
			{
				FOnFinish = Delegate.Remove(FOnFinish, value) as TNotifyEvent;
			}
		}

		public int Interval
		{
			get
			{
				return FInterval;
			}
			set
			{
				SetInterval(value);
			}
		}

		public bool TerminateNow
		{
			get
			{
				return FTerminate;
			}
			set
			{
				FTerminate = value;
			}
		}
		public Thread Thread
		{
			get
			{
				return FThread;
			}
			set
			{
				FThread = value;
			}
		}
		public bool Enabled
		{
			get
			{
				return GetEnabled();
			}
			set
			{
				SetEnabled(value);
			}
		}
	}
}
