using System.Windows.Input;
using System.Windows.Media;

namespace Gardalor.GUI
{
    /// <summary>
    /// An item a visualizer adds to the menu of the channel's video (PluginVisualiser.RegisterPluginMenuAction): its
    /// place (priority, group), its text and picture, whether it is a check item and what it runs.
    /// </summary>
    public class MenuAction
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

        public string Header { get; set; }

        public bool IsPlugin { get; set; }

        public bool IsCheckable { get; set; }

        public bool IsChecked { get; set; }

        public bool IsImage { get; set; }

        public Geometry PathImage { get; set; }

        public ICommand Command { get; set; }
    }

    /// <summary>What a visualizer keeps between its uses on one view (ParamsRef: the visualizer's own parameters).</summary>
    public class PluginVisualizerParams
    {
        public object ParamsRef { get; set; }
    }
}
