/*
 * Defines combinable bit-flag states, each nonzero member a distinct single bit, so one value can
 * hold several conditions at once.
 */
using System;

namespace TortaVio
{
    [Flags]
	public enum states : int
	{
        /// <summary>
        /// Zero, so HasFlag(InitState) is always true; test it with equality instead.
        /// </summary>
        InitState   = 0x00000,
        Available   = 0x00001,
        Opening     = 0x00004,
        Open        = 0x00002, 
        Closed      = 0x00008,
        LoggingOn   = 0x00020,
        LoggedOn    = 0x00010,
        LoggedOff   = 0x00040,  
        ReadFinished= 0x00100,
        Reading     = 0x00080,   
        Linked      = 0x00200,  
        GotUsers    = 0x00400,  
        InSynch     = 0x00800,
        FileSynched = 0x01000,
        
        FetchFile   = 0x04000,
        FileFetched = 0x08000,
        SendingFile = 0x02000,
        FileSent    = 0x10000,
        UpdateFile  = 0x20000,
        PowerDown   = 0x800000,

        Unknown     = 0x10000000 
	}
}
