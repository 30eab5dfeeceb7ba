/*
 * Attaches a nullable bool to a WPF Button so that clicking the button sets the containing
 * window's DialogResult to that value. When the attached value is set, the change callback checks
 * that the target is a Button and subscribes a Click handler. At click time the handler finds the
 * window and copies the button's current attached value into it, which closes a window shown with
 * ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PlateRecognition.Client.Configurator.Common
{
    public static class CloseDialogHelper
    {
        public static readonly DependencyProperty DialogResultProperty =
              DependencyProperty.RegisterAttached("DialogResult", typeof(bool?),
                                                  typeof(CloseDialogHelper),
                                                  new UIPropertyMetadata(
                                                      delegate(DependencyObject obj,
                                                               DependencyPropertyChangedEventArgs e)
                                                                  {
                                                                      // Any element other than a Button makes the property
                                                                      // change throw, so the value can only be set on
                                                                      // buttons.
                                                                      var button = obj as Button;
                                                                      if (button == null)
                                                                          throw new InvalidOperationException(
                                                                              "ButtonHelper.DialogResult is only valid on Button controls");
                                                                      // A new handler is subscribed on each change of the
                                                                      // value; every handler reads the value again when
                                                                      // clicked, so all of them write the same current
                                                                      // result.
                                                                      button.Click += delegate(object sender,
                                                                                               RoutedEventArgs e2)
                                                                                          {
                                                                                              // The window is looked up on every click, so the
                                                                                              // button only has to be inside a window when it is
                                                                                              // clicked; with no window, nothing is set.
                                                                                              Window w = Window.GetWindow(button);
                                                                                              if (w != null)
                                                                                                  w.DialogResult = GetDialogResult(button);
                                                                                          };
                                                                  }));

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
