/*
 * Lets a XAML Button close its window with a chosen dialog result. Setting the attached
 * DialogResult value on a Button hooks its Click event. Each click reads the value set at that
 * moment and assigns it to the containing window's DialogResult, which in WPF closes a window
 * shown with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PlateRecognition.Client.Configurator.Common
{
    internal static class CloseDialogHelper
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?),
                typeof(CloseDialogHelper), new UIPropertyMetadata
                {
                    PropertyChangedCallback = (obj, e) =>
                    {
                        var target = obj as Button;
                        // The attached value may only be set on a Button; on any other element it
                        // throws as soon as the value changes.
                        if (target == null)
                        {
                            throw new InvalidOperationException(
                                "ButtonHelper.DialogResult is only valid on Button controls");
                        }
                        target.Click += (sender, e2) =>
                        {
                            // A Button that is not inside a window gives null here, and the click
                            // then does nothing.
                            var window = Window.GetWindow(target);
                            if (window != null)
                            {
                                window.DialogResult = GetDialogResult(target);
                            }
                        };
                    }
                });
        public static bool? GetDialogResult(DependencyObject obj)
        {
            return (bool?)obj.GetValue(DialogResultProperty);
        }
        public static void SetDialogResult(DependencyObject obj, bool? value)
        {
            obj.SetValue(DialogResultProperty, value);
        }
    }
}
