/*
 * Wraps a block of unmanaged memory from AllocHGlobal as a byte buffer with its length. The
 * constructors allocate the block, and the array constructor also fills it. GetBuffer copies the
 * contents back into a managed array, and Dispose frees the block and zeroes both fields.
 */
using System;
using SBUtils;
using System.Runtime.InteropServices;

namespace SBGSSAPI
{
    public struct GSSBufferDesc : IDisposable
    {
    public Int32 len;
    public IntPtr value;

    public GSSBufferDesc(Int32 BufferSize)
    {
        len = BufferSize;
        if (len > 0)
            value = Marshal.AllocHGlobal(len);
        else
            value = IntPtr.Zero;
    }

    public GSSBufferDesc(byte[] Buffer)
    {
        // A null or empty array gives len 0 and a zero pointer, so nothing is allocated.
        len = (Buffer == null) ? 0 : Buffer.Length;
        if (len > 0) 
        {
            value = Marshal.AllocHGlobal(len);
            Marshal.Copy(Buffer, 0, value, len);
        }
        else
            value = IntPtr.Zero;
    }

    public void Dispose()
    {
        // The zero-pointer check makes a second Dispose call do nothing.
        if (value != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(value);
            value = IntPtr.Zero;
            len = 0;
        }
        GC.SuppressFinalize(this);
    }

    public byte[] GetBuffer()
    {
        byte[] result = default(byte[]);
        // When len is 0 the caller gets an empty array rather than null.
        SBUtils.__Global.SetLength(ref result, 0);
        if (len > 0) 
        {
            SBUtils.__Global.SetLength(ref result, len);
            Marshal.Copy(value, result, 0, len);
        }
        return result;        
    }

}
}
