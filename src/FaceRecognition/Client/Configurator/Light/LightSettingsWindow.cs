using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace FaceRecognition.Client.Configurator.Light
{
    /// <summary>
    /// The face recognition settings dialog of a channel: the view model's values in rows, bound both ways, and
    /// OK/Cancel (OK gives DialogResult true, which the clients read as "take the settings").
    /// </summary>
    internal class LightSettingsWindow : Window
    {
        private readonly StackPanel _rows = new StackPanel { Margin = new Thickness(8) };

        public LightSettingsWindow(Guid channel)
        {
            Title = Localization.Strings.FaceRecognitionPlugin.ModuleName;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Tag = channel;
            AddField("UnknownFaceThreshold");
            AddField("MinTrajLengthForAnalysis");
            AddField("DetectorSenstivity");
            AddField("TimeBetweenDetections");
            AddField("DbId");
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            ok.Click += (s, e) => DialogResult = true;
            var cancel = new Button { Content = Localization.Strings.FaceRecognitionPlugin.Catalog.Cancel, IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(_rows);
            Content = root;
        }

        /// <summary>A row: the property's name and a text box bound to it.</summary>
        protected void AddField(string property)
        {
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            row.Children.Add(new TextBlock { Text = property, MinWidth = 180 });
            var box = new TextBox { MinWidth = 120 };
            box.SetBinding(TextBox.TextProperty, new Binding(property) { Mode = BindingMode.TwoWay });
            row.Children.Add(box);
            _rows.Children.Add(row);
        }

        /// <summary>A check box bound to a flag of the view model.</summary>
        protected void AddCheckBox(string property)
        {
            var box = new CheckBox { Content = property, Margin = new Thickness(0, 2, 0, 2) };
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(property) { Mode = BindingMode.TwoWay });
            _rows.Children.Add(box);
        }
    }
}
