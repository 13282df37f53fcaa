using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SBThreading
{
	/// <summary>
	/// A mutual-exclusion lock a thread may enter again while it holds it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TCriticalSection
	{
		private readonly object FLock = new object();

		public void Enter()
		{
			Monitor.Enter(FLock);
		}

		public void Leave()
		{
			Monitor.Exit(FLock);
		}
	}

	/// <summary>
	/// A worker thread running Execute. Created suspended it starts on Resume; otherwise at once.
	/// Terminate only sets Terminated, which Execute is expected to watch.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElThread
	{
		private readonly Thread FThread;
		private volatile bool FTerminated;
		private int FStarted;
		private bool FFreeOnTerminate;

		protected TElThread(bool CreateSuspended)
		{
			FThread = new Thread(Run);
			FThread.IsBackground = true;
			if (!CreateSuspended)
				Resume();
		}

		private void Run()
		{
			Execute();
		}

		protected abstract void Execute();

		public void Resume()
		{
			if (Interlocked.Exchange(ref FStarted, 1) == 0)
				FThread.Start();
		}

		public void Terminate()
		{
			FTerminated = true;
		}

		/// <summary>
		/// Waits until Execute has returned; returns at once for a thread that never started.
		/// </summary>
		public void WaitFor()
		{
			if (FStarted != 0)
				FThread.Join();
		}

		public ThreadPriority Priority
		{
			get { return FThread.Priority; }
			set { FThread.Priority = value; }
		}

		/// <summary>
		/// Kept for callers; a finished thread is left to the garbage collector either way.
		/// </summary>
		public bool FreeOnTerminate
		{
			get { return FFreeOnTerminate; }
			set { FFreeOnTerminate = value; }
		}

		public bool Terminated
		{
			get { return FTerminated; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			public MetaClass()
			{
			}

			public static MetaClass Instance
			{
				get { return null; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElThread); }
			}
		}

		public virtual MetaClass GetMetaClass()
		{
			return null;
		}
	}
}
