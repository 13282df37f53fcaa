using System;

namespace SBUtils
{
	/// <summary>
	/// One instance shared by its users and counted by them (the units' shared managers): made
	/// on the first AddRef, freed when the last user calls Release.
	/// </summary>
	internal sealed class TSBSharedInstance<T> where T : class, new()
	{
		private T FInstance;
		private int FUseCount;
		private readonly object FLock = new object();

		public T AddRef()
		{
			lock (FLock)
			{
				if (FInstance == null)
					FInstance = new T();
				FUseCount++;
				return FInstance;
			}
		}

		public void Release()
		{
			lock (FLock)
			{
				if (FUseCount > 0)
					FUseCount--;
				if ((FUseCount == 0) && (FInstance != null))
				{
					object Tmp = FInstance;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					FInstance = null;
				}
			}
		}
	}
}
