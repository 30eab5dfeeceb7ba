using Gardalor.GUI;

namespace Gardalor
{
    /// <summary>The client's windows a plug-in's client side may use (IPluginClientToolSet.InteractionController).</summary>
    public interface IPluginInteractionController
    {
        /// <summary>The full screen of the grid cell the plug-in's visualizer draws in.</summary>
        IFullScreenController GridCellFullScreenController { get; }
    }
}
