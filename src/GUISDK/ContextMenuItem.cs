using System;
using System.Windows.Input;
using GUISDK.Controls;

namespace GUISDK
{
    /// <summary>What a context menu item does; the item hands it to its handlers when it is clicked.</summary>
    public enum ContextMenuAction
    {
        NotDefined,
        Remove,
        AddImageFromArchive,
        runConfig
    }

    /// <summary>One item of a view model's context menu: its text, whether it can be clicked, and the command the menu
    /// calls, which raises <see cref="ActionExecuted"/> with the item's action.</summary>
    public class ContextMenuItem
    {
        private ContextMenuItem(string header, ContextMenuAction action, bool isEnabled)
        {
            Header = header;
            Action = action;
            IsEnabled = isEnabled;
            Command = new RelayCommand(o => ActionExecuted?.Invoke(Action), o => IsEnabled);
        }

        public string Header { get; }

        public ContextMenuAction Action { get; }

        public bool IsEnabled { get; set; }

        public ICommand Command { get; }

        public event Action<ContextMenuAction> ActionExecuted;

        public static ContextMenuItem CreateContextMenuItem(string header, ContextMenuAction action, bool isEnabled)
        {
            return new ContextMenuItem(header, action, isEnabled);
        }
    }
}
