using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FaceVACSPlugin.GUI.ColorPicker
{
    /// <summary>
    /// A group's colour chooser (GroupManagement's groupColorPicker): a row of colour swatches;
    /// the one clicked becomes CurrentColor and raises CurrentColorChanged (setting CurrentColor from code raises nothing).
    /// </summary>
    public class ColorPickerControlView : UserControl
    {
        private static readonly Color[] Palette =
        {
            Colors.Red, Colors.Orange, Colors.Yellow, Colors.LimeGreen, Colors.Green, Colors.Cyan,
            Colors.Blue, Colors.Purple, Colors.Magenta, Colors.Brown, Colors.Gray, Colors.Black
        };

        private SolidColorBrush _currentColor = new SolidColorBrush(Colors.Black);

        public event EventHandler CurrentColorChanged;

        public ColorPickerControlView()
        {
            var panel = new WrapPanel { Orientation = Orientation.Vertical };
            foreach (var color in Palette)
            {
                var swatch = new Button { Width = 20, Height = 20, Margin = new Thickness(1), Background = new SolidColorBrush(color) };
                var picked = color;
                swatch.Click += (sender, args) =>
                {
                    CurrentColor = new SolidColorBrush(picked);
                    CurrentColorChanged?.Invoke(this, EventArgs.Empty);
                };
                panel.Children.Add(swatch);
            }
            Content = panel;
        }

        public SolidColorBrush CurrentColor
        {
            get { return _currentColor; }
            set { _currentColor = value ?? new SolidColorBrush(Colors.Black); }
        }
    }
}
