using System;

namespace AutoVPRSPlugin.Core.Commands.Barrier
{
    /// <summary>
    /// Asks the channel's plate analyst to open (raise) its barrier; sent by PlateInfoVisualizer's open button
    /// through SendChannelsCommand.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class RaiseBarrierCmd
    {
    }

    /// <summary>
    /// Asks the channel's plate analyst to close (lower) its barrier; sent by PlateInfoVisualizer's close button.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class LowerBarrierCmd
    {
    }
}
