/*
 * Classifies PTZ commands for the request processor: start commands that need a delayed stop,
 * query commands that expect a reply event, and the event type each query waits for.
 */
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Runtime.CompilerServices;

internal static class PtzCommandExtensions2
{
    public static bool IsStartCommand(this PtzCommand a)
    {
        if (a is StartChangeFocusPtzCommand
            || a is StartMovePtzCommand
            || a is StartZoomPtzCommand)
        {
            return true;
        }
        
        return false;
    }

    public static bool IsQueryCommand(this PtzCommand a)
    {
        if (a is GetCapabilitiesPtzCommand
            || a is PresetsQueryPtzCommand)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null for any command that is not a query, so it is meaningful only for commands
    /// where IsQueryCommand is true.
    /// </summary>
    public static Type GetExpectedEventType(this PtzCommand a)
    {
        if (a is GetCapabilitiesPtzCommand)
        {
            return typeof(PtzCapabilitiesEvent);
        }
        else if (a is PresetsQueryPtzCommand)
        {
            return typeof(PtzPresetRefreshEvent);
        }

        return null;
    }
}
