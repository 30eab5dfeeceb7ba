using System;
using Gardalor.GUI;

namespace Gardalor
{
    /// <summary>
    /// What a plug-in's client side asks of the client's own screens (IPluginClientToolSet.InteractionController): the
    /// full-screen area of the viewer grid's cell, and the archive export of a channel from a moment.
    /// </summary>
    public interface IInteractionController
    {
        IFullScreenController GridCellFullScreenController { get; }

        void ExportArchive(DateTime timeUtc, Guid channelId);
    }
}
