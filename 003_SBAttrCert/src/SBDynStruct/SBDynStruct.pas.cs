/*
 * Pins a byte array in memory with a GC handle so its address can be used, and later releases that
 * pin. GetArrayPtr fills a TSBArrayPointer with both the handle and the address of element 0. The
 * struct converts implicitly to IntPtr, and FreePointer must be called with it to unpin the array.
 */
namespace SBDynStruct
{
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class __Global
{

	public static System.IntPtr NullPtr()
	{
		System.IntPtr Result;
		Result = System.IntPtr.Zero;
		return Result;
	}
	
	public static TSBArrayPointer GetArrayPtr(byte[] Buf)
	{
		TSBArrayPointer Result = default(TSBArrayPointer);
		Result.Handle = System.Runtime.InteropServices.GCHandle.Alloc(Buf, System.Runtime.InteropServices.GCHandleType.Pinned);
		Result.Ptr = SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Result.Handle, 0);
		return Result;
	}
	
	public static void FreePointer(ref TSBArrayPointer Value)
	{
		// A default TSBArrayPointer has a zero Ptr and was never pinned, so it is skipped here
		// rather than freeing an unallocated handle.
		if (!Value.Ptr.Equals(System.IntPtr.Zero))
		{
			Value.Handle.Free();
		}
	}
	
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class Unit : __Global
{
}

public struct TSBArrayPointer
{
	public System.Runtime.InteropServices.GCHandle Handle;
	public System.IntPtr Ptr;
	
	public static implicit operator System.IntPtr(TSBArrayPointer AValue)
	{
		return AValue.Ptr;
	}
}
}
