using System.Windows;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// GUISDK's text box with a hint shown while it is empty (the groups editor's filter); the hint is its WatermarkText,
    /// shown as the tool tip.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register(nameof(WatermarkText), typeof(string), typeof(WatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ToolTip = e.NewValue));

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }
    }
}
