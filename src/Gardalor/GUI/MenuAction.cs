using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Gardalor.GUI
{
    /// <summary>
    /// An item a plug-in's visualizer adds to its viewer's menu (PluginVisualiser.RegisterPluginMenuAction): the menu
    /// item (text, command, check state, sub-items) with its place (group, then order) and icon. CreateAdorner asks the
    /// item for the panel it shows over the menu element.
    /// </summary>
    public class MenuAction : MenuItem, IMenuActionBehavior
    {
        public MenuAction(int group, int order, MenuAction parent = null)
        {
            Group = group;
            Order = order;
            Parent = parent;
        }

        public MenuAction() : this(0, 0)
        {
        }

        /// <summary>An item whose behaviour (how it shows and what its click does besides Click) is the given one; null: none.</summary>
        public MenuAction(int group, int order, IMenuActionBehavior behavior) : this(group, order)
        {
            Behavior = behavior;
        }

        public IMenuActionBehavior Behavior { get; private set; }

        /// <summary>A sub-item of the parent's.</summary>
        public MenuAction(MenuAction parent) : this(0, 0, parent)
        {
        }

        public int Group { get; private set; }

        public int Order { get; private set; }

        public new MenuAction Parent { get; private set; }

        public bool IsPlugin { get; set; }

        /// <summary>Shown over archive video too.</summary>
        public bool IsPluginArchiveAvailable { get; set; }

        public int IconIndex { get; set; }

        public bool IsImage { get; set; }

        public bool IsOnlyImage { get; set; }

        public Geometry PathImage { get; set; }

        /// <summary>The brush the item's image (PathImage) is drawn with.</summary>
        public Brush PathBrush { get; set; }

        /// <summary>Raised by the menu with the element showing the item, for the panel to put over it.</summary>
        public event Action<UIElement> CreateAdorner;

        public void RaiseCreateAdorner(UIElement element)
        {
            CreateAdorner?.Invoke(element);
        }
    }
}
