using System.Windows;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// A settings editor shown as a dialog over its owner: the editor, then OK (the dialog's result true) and Cancel.
    /// </summary>
    public class DialogWindow : Window
    {
        public DialogWindow(Window owner, string title, UIElement content)
        {
            Owner = owner;
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;

            var ok = new Button { Content = Localization.Strings.Configurator.ConfigStorage.Ok, IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) => DialogResult = true;
            var cancel = new Button { Content = Localization.Strings.Configurator.ConfigStorage.Cancel, IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var layout = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            layout.Children.Add(buttons);
            layout.Children.Add(content);
            Content = layout;
        }
    }
}
