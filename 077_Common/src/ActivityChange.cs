/*
 * A single zone activity state and the time it took effect.
 */
using System;
using ActivityMonitoring.Common;

public struct ActivityChange
{
    public DateTime Time;
    public Activity State;
}
