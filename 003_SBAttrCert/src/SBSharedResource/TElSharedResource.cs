using System;
using System.Runtime.InteropServices;
using System.Threading;
using SBUtils;

namespace SBSharedResource
{
	/// <summary>
	/// A many-readers / one-writer lock. Done ends whichever access the calling thread took last;
	/// a thread may take the lock again while it holds it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSharedResource : TSBDisposableBase
	{
		private readonly ReaderWriterLockSlim FLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public TElSharedResource()
		{
		}

		public void WaitToRead()
		{
			FLock.EnterReadLock();
		}

		public void WaitToWrite()
		{
			FLock.EnterWriteLock();
		}

		public void Done()
		{
			if (FLock.IsWriteLockHeld)
				FLock.ExitWriteLock();
			else
			if (FLock.IsReadLockHeld)
				FLock.ExitReadLock();
		}

		public override void Destroy()
		{
			FLock.Dispose();
			base.Destroy();
		}
	}
}
