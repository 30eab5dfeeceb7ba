/*
 * Holds a list of car groups and a list of car records together, set once at construction.
 */
using System.Collections.Generic;
using PlateRecognition.Common;

// ReSharper disable once CheckNamespace
internal class CarGroupSnapshot
{
    public List<CarGroup> Groups { get; }
    public List<CarRecord> Records { get; }

    /// <summary>
    /// Keeps both lists by reference without copying or null checks, so the caller's later edits
    /// show through.
    /// </summary>
    public CarGroupSnapshot(List<CarGroup> groups, List<CarRecord> records)
    {
        Groups = groups;
        Records = records;
    }
}
