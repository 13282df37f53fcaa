using System;

namespace SBUtils
{
	/// <summary>
	/// An object that TElDisposalHelper tears down through Destroy.
	/// </summary>
	public interface IElDisposalTarget
	{
		void Destroy();
	}

	/// <summary>
	/// A disposal target that also frees unmanaged state when disposed from a finalizer.
	/// </summary>
	public interface IElDisposalTargetEx : IElDisposalTarget
	{
		void DestroyUnmanaged();
	}
}
