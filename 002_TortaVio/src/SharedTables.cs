/*
 * Holds two static hash tables shared process-wide; both stay null until assigned.
 */
using System.Collections;
using System.Windows.Forms;

internal class SharedTables
{
    internal static Hashtable ValueTable;
    internal static Hashtable NameTable;
}
