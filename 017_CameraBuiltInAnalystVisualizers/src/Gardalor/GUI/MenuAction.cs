using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Gardalor.GUI
{
    /// <summary>
    /// An item a plug-in's visualizer adds to its viewer's menu (PluginVisualiser.RegisterPluginMenuAction): its place
    /// (group, then order), text or icon, command and check state. CreateAdorner asks the item for the panel it shows
    /// over the menu element.
    /// </summary>
    public class MenuAction
    {
        public MenuAction(int group, int order, MenuAction parent)
        {
            Group = group;
            Order = order;
            Parent = parent;
        }

        public int Group { get; private set; }

        public int Order { get; private set; }

        public MenuAction Parent { get; private set; }

        public object Header { get; set; }

        public bool IsPlugin { get; set; }

        /// <summary>Shown over archive video too.</summary>
        public bool IsPluginArchiveAvailable { get; set; }

        public int IconIndex { get; set; }

        public bool IsImage { get; set; }

        public bool IsOnlyImage { get; set; }

        public Geometry PathImage { get; set; }

        public ICommand Command { get; set; }

        public bool IsCheckable { get; set; }

        public bool IsChecked { get; set; }

        /// <summary>Raised by the menu with the element showing the item, for the panel to put over it.</summary>
        public event Action<UIElement> CreateAdorner;

        public void RaiseCreateAdorner(UIElement element)
        {
            CreateAdorner?.Invoke(element);
        }
    }
}
