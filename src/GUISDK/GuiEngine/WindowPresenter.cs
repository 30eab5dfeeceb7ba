using System;
using System.Windows;
using System.Windows.Controls;

namespace GUISDK.GuiEngine
{
    /// <summary>
    /// Shows a dialog view model (ViewModelWithOkCancelOptions) in a window: 111's face filters and 091's parking zone
    /// hand it theirs; the answer is the model's.
    /// </summary>
    public interface IWindowPresenter
    {
        bool ShowOkCancel(ViewModelWithOkCancelOptions viewModel, WindowPresenterOptions options);
    }

    public enum WindowBottomButtons
    {
        None,
        OkCancel
    }

    public enum WindowPresenterColorScheme
    {
        White,
        Dark
    }

    public sealed class WindowPresenterOptions
    {
        public WindowPresenterOptions(bool hideCloseCross, WindowBottomButtons bottomButtons, WindowPresenterColorScheme colorScheme, bool modal)
        {
            HideCloseCross = hideCloseCross;
            BottomButtons = bottomButtons;
            ColorScheme = colorScheme;
            Modal = modal;
        }

        public bool HideCloseCross { get; }
        public WindowBottomButtons BottomButtons { get; }
        public WindowPresenterColorScheme ColorScheme { get; }
        public bool Modal { get; }
    }

    /// <summary>
    /// The view is the type the model's [View] attribute names, its DataContext the model; the window closes when the
    /// model asks to (its OK or Cancel).
    /// </summary>
    public class WindowPresenter : IWindowPresenter
    {
        public bool ShowOkCancel(ViewModelWithOkCancelOptions viewModel, WindowPresenterOptions options)
        {
            var viewAttribute = (ViewAttribute)Attribute.GetCustomAttribute(viewModel.GetType(), typeof(ViewAttribute));
            var view = viewAttribute != null ? (FrameworkElement)Activator.CreateInstance(viewAttribute.ViewType) : new ContentControl { Content = viewModel };
            view.DataContext = viewModel;
            var panel = new DockPanel();
            if (options == null || options.BottomButtons == WindowBottomButtons.OkCancel)
            {
                var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                buttons.Children.Add(new Button { Content = "OK", Command = viewModel.OkCommand, IsDefault = true, MinWidth = 75 });
                buttons.Children.Add(new Button { Content = "Cancel", Command = viewModel.CancelCommand, IsCancel = true, MinWidth = 75 });
                DockPanel.SetDock(buttons, Dock.Bottom);
                panel.Children.Add(buttons);
            }
            panel.Children.Add(view);
            var window = new Window
            {
                Title = viewModel.Header,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = options != null && options.HideCloseCross ? WindowStyle.None : WindowStyle.SingleBorderWindow,
                Owner = Application.Current?.MainWindow
            };
            Action<bool?> close = result => window.Dispatcher.BeginInvoke(new Action(window.Close));
            viewModel.CloseRequested += close;
            try
            {
                if (options == null || options.Modal)
                    window.ShowDialog();
                else
                    window.Show();
            }
            finally
            {
                if (options == null || options.Modal)
                    viewModel.CloseRequested -= close;
            }
            return viewModel.DialogResult == true;
        }
    }
}
