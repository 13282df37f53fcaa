/*
 * Context type that adds one native handle field, Context, to the base context.
 */
using System;
using SBUtils;
using SBGSSAPIBase;
using System.Runtime.InteropServices;

namespace SBGSSAPI
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElGSSAPIContext : TElGSSCustomContext
    {
    public IntPtr Context;

    public TElGSSAPIContext()
    {
    }
    }
}
