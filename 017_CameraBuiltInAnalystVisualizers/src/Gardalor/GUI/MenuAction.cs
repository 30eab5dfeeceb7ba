using System.Windows.Controls;
using System.Windows.Media;

namespace Gardalor.GUI
{
    /// <summary>
    /// An item a visualizer adds to the menu of the channel's video (PluginVisualiser.RegisterPluginMenuAction): its
    /// place (priority, group), its text and picture, whether it is a check item and what it runs (a menu item of its own).
    /// </summary>
    public class MenuAction : MenuItem
    {
        public MenuAction(object behavior)
        {
            Behavior = behavior;
        }

        public MenuAction(int priority, int groupOfActions, object behavior)
        {
            Priority = priority;
            GroupOfActions = groupOfActions;
            Behavior = behavior;
        }

        public int Priority { get; private set; }

        public int GroupOfActions { get; private set; }

        public object Behavior { get; private set; }

        public bool IsPlugin { get; set; }

        public bool IsImage { get; set; }

        public Geometry PathImage { get; set; }
    }

    /// <summary>What a visualizer keeps between its uses on one view (ParamsRef: the visualizer's own parameters).</summary>
    public class PluginVisualizerParams
    {
        public object ParamsRef { get; set; }
    }
}
