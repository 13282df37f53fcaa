/*
 * Name type that adds one native handle field, ServiceName, to the base name.
 */
using System;
using SBUtils;
using SBGSSAPIBase;
using SBGSSAPI;
using System.Runtime.InteropServices;

namespace SBGSSAPI
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElGSSAPIName : TElGSSCustomName
    {
    public IntPtr ServiceName;

    public TElGSSAPIName()
    {
    }
    }
}
