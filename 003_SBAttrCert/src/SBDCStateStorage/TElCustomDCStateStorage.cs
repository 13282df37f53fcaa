/*
 * Defines the operations for creating, closing, discarding, reopening and deleting streams of
 * pre-signed data, with reopening and deleting looked up by transaction ID. Every method here
 * throws EElDCStateStorageError with code 131137. A usable storage must therefore override each
 * operation it relies on.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;

namespace SBDCStateStorage
{
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElCustomDCStateStorage : TSBComponentBase
	{
		public TElCustomDCStateStorage() : base()
		{
		}
		
		/// <summary>
		/// Adds nothing beyond the base cleanup.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
		}
		
		public virtual Stream CreateStreamForPreSignedData()
		{
			throw new EElDCStateStorageError(131137, "Feature is not implemented");
		}
		
		public virtual void ClosePreSignedStream(Stream Stream, string TransactionID)
		{
			throw new EElDCStateStorageError(131137, "Feature is not implemented");
		}
		
		public virtual void DiscardPreSignedStream(Stream Stream)
		{
			throw new EElDCStateStorageError(131137, "Feature is not implemented");
		}
		
		public virtual Stream OpenPreSignedStream(string TransactionID)
		{
			throw new EElDCStateStorageError(131137, "Feature is not implemented");
		}
		
		public virtual void DeletePreSignedStream(string TransactionID)
		{
			throw new EElDCStateStorageError(131137, "Feature is not implemented");
		}
	}
}
