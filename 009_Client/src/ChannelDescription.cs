/*
 * Holds a channel's display name, its Guid and a zone count limit, all set once by the constructor
 * and exposed through properties whose private setters keep them fixed from outside.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GUISDK;
using GUISDK.Controls.StatisticControl;
using Gardalor;
using QueueCounter.Common;
using System.Diagnostics;

public class ChannelDescription : IChannelContentDescription, ISecObjectOrChanelDescription
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _zoneMaxAllowedCount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _id;
    public int ZoneMaxAllowedCount
    {
        get => _zoneMaxAllowedCount;
        private set => _zoneMaxAllowedCount = value;
    }
    public string Name
    {
        get => _name;
        private set => _name = value;
    }
    public Guid Id
    {
        get => _id;
        private set => _id = value;
    }
    /// <summary>
    /// Values are stored as given, with no check for a null name or a negative limit.
    /// </summary>
    public ChannelDescription(string name, Guid id, int zoneMaxAllowedCount)
    {
        Name = name;
        Id = id;
        ZoneMaxAllowedCount = zoneMaxAllowedCount;
    }
}
