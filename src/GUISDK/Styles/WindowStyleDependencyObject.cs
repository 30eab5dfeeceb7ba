using System;
using System.Windows;

namespace GUISDK.Styles
{
    /// <summary>
    /// The client's window style's settings, attached to a window (091's and 111's catalogue windows): with
    /// MinimizeEnabled false the window is not left minimized.
    /// </summary>
    public static class WindowStyleDependencyObject
    {
        public static readonly DependencyProperty MinimizeEnabledProperty =
            DependencyProperty.RegisterAttached("MinimizeEnabled", typeof(bool), typeof(WindowStyleDependencyObject),
                new PropertyMetadata(true, OnMinimizeEnabledChanged));

        public static bool GetMinimizeEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(MinimizeEnabledProperty);
        }

        public static void SetMinimizeEnabled(DependencyObject element, bool value)
        {
            element.SetValue(MinimizeEnabledProperty, value);
        }

        private static void OnMinimizeEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window == null)
                return;
            window.StateChanged -= RestoreIfMinimized;
            if (!(bool)e.NewValue)
                window.StateChanged += RestoreIfMinimized;
        }

        private static void RestoreIfMinimized(object sender, EventArgs e)
        {
            var window = (Window)sender;
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
        }
    }
}
