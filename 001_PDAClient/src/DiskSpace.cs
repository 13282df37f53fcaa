/*
 * Declares two structs that each pair a directory string with three disk-space byte counts, held
 * as doubles or as ulongs.
 */
using PDAClient;

public struct DOUBLEDISKSPACE
{
    public string directory;
    public double lpFreeBytesAvailableToCaller;
    public double lpTotalNumberOfBytes;
    public double lpTotalNumberOfFreeBytes;
}

public struct DISKSPACE
{
    public string directory;
    public ulong lpFreeBytesAvailableToCaller;
    public ulong lpTotalNumberOfBytes;
    public ulong lpTotalNumberOfFreeBytes;
}
