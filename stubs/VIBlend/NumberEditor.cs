// Stands in for VIBlend.WPF.Editors' NumberEditor (a vendor WPF control library, not served): a text box for a number.
using System.Windows;
using System.Windows.Controls;

namespace VIBlend.WPF.Controls
{
    public class NumberEditor : TextBox
    {
        // The edited value (100's abandoned object settings window binds it), shown as the box's text.
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(NumberEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumberEditor)d).Text = e.NewValue == null ? string.Empty : e.NewValue.ToString()));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
