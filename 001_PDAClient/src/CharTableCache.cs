/*
 * Holds one shared, static string-to-integer lookup for the whole process.
 */
using System.Collections.Generic;

internal class CharTableCache
{
    internal static Dictionary<string, int> StartChars;
}
