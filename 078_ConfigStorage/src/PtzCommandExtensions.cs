/*
 * Classifies PTZ commands by their runtime type so callers can decide how to handle them: whether
 * a command starts an action, whether it is a query, which event type answers a query, and whether
 * it is continuous. Each method is a stateless type test.
 */
using System;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

internal static class PtzCommandExtensions
{
    public static bool IsStartPtzCommand(this PtzCommand command)
    {
        return command is StartChangeFocusPtzCommand
            || command is StartMovePtzCommand
            || command is StartZoomPtzCommand;
    }

    public static bool IsQueryPtzCommand(this PtzCommand command)
    {
        return command is GetCapabilitiesPtzCommand
            || command is PresetsQueryPtzCommand
            || command is PriorityLevelQueryPtzCommand;
    }

    public static Type GetQueryResponseEventType(this PtzCommand command)
    {
        if (command is GetCapabilitiesPtzCommand)
            return typeof(PtzCapabilitiesEvent);

        if (command is PresetsQueryPtzCommand)
            return typeof(PtzPresetRefreshEvent);

        if (command is PriorityLevelQueryPtzCommand)
            return typeof(PtzPriorityLevelStateEvent);

        // Any command outside the three query types, including a null command, yields null rather
        // than a type.
        return null;
    }

    public static bool IsContinuousPtzCommand(this PtzCommand command)
    {
        // Continuous is defined by exclusion, so start commands and any command type not listed
        // here count as continuous, and a null command also returns true.
        return !(command is StopPtzCommand
            || command is GoToPresetPtzCommand
            || command is PresetsQueryPtzCommand
            || command is GetCapabilitiesPtzCommand
            || command is PriorityLevelQueryPtzCommand);
    }
}
