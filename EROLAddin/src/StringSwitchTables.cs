/*
 * Holds a single static map from strings to integers, null until assigned.
 */
using Extensibility;

internal class StringSwitchTables
{
    internal static System.Collections.Generic.Dictionary<string, int> switchMap;
}
