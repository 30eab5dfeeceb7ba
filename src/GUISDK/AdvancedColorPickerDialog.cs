using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK
{
    public enum AdvancedColorPickerDialogResult
    {
        Ok,
        Cancel
    }

    public class AdvancedColorPickerDialogEventArgs : EventArgs
    {
        public AdvancedColorPickerDialogResult DialogResult { get; set; }

        public SolidColorBrush SelectedColor { get; set; }
    }

    /// <summary>
    /// Picks a colour by its red, green and blue parts, starting from CurrentColor; OK or Cancel raise
    /// DialogResultEvent (with AdvancedColorPickerDialogEventArgs) for the window that holds it.
    /// </summary>
    public class AdvancedColorPickerDialog : UserControl
    {
        private readonly Slider[] _parts = new Slider[3];
        private readonly Border _preview = new Border { Height = 24, Margin = new Thickness(0, 4, 0, 4) };

        public AdvancedColorPickerDialog()
        {
            var panel = new StackPanel { MinWidth = 200 };
            for (int i = 0; i < _parts.Length; i++)
            {
                _parts[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                _parts[i].ValueChanged += (sender, e) => _preview.Background = new SolidColorBrush(CurrentColor);
                panel.Children.Add(_parts[i]);
            }
            panel.Children.Add(_preview);
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (sender, e) => RaiseResult(AdvancedColorPickerDialogResult.Ok);
            var cancel = new Button { Content = "Cancel", IsCancel = true };
            cancel.Click += (sender, e) => RaiseResult(AdvancedColorPickerDialogResult.Cancel);
            panel.Children.Add(ok);
            panel.Children.Add(cancel);
            Content = panel;
        }

        public event EventHandler DialogResultEvent;

        public Color CurrentColor
        {
            get { return Color.FromRgb((byte)_parts[0].Value, (byte)_parts[1].Value, (byte)_parts[2].Value); }
            set
            {
                _parts[0].Value = value.R;
                _parts[1].Value = value.G;
                _parts[2].Value = value.B;
            }
        }

        private void RaiseResult(AdvancedColorPickerDialogResult result)
        {
            DialogResultEvent?.Invoke(this, new AdvancedColorPickerDialogEventArgs
            {
                DialogResult = result,
                SelectedColor = new SolidColorBrush(CurrentColor)
            });
        }
    }
}
