/*
 * A WPF user control with an AdditionalStr dependency property that shows or collapses the element
 * named AdditionalText, depending on whether the string is empty. Its button handler finds the
 * enclosing Window and closes it with DialogResult true, so a host that shows the control in a
 * dialog can read the click as confirmation.
 */
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUISDK;

namespace Gardalor.GUI
{
    public partial class McInputBoxControl : UserControl
    {
        public static readonly DependencyProperty AdditionalStrProperty =
                DependencyProperty.Register(
                        "AdditionalStr",
                        typeof(string),
                        typeof(McInputBoxControl), new PropertyMetadata("", OnAdditionalTextChanged));

        /// <summary>
        /// WPF calls this only when the value changes, not for the default "", so AdditionalText
        /// keeps its XAML visibility until AdditionalStr is first set.
        /// </summary>
        private static void OnAdditionalTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var mc = obj as McInputBoxControl;

            if (mc != null)
            {
                mc.AdditionalText.Visibility = string.IsNullOrEmpty((string)args.NewValue)
                                                       ? Visibility.Collapsed
                                                       : Visibility.Visible;
            }
        }

        public string AdditionalStr
        {
            get => (string)GetValue(AdditionalStrProperty);

            set => SetValue(AdditionalStrProperty, value);
        }

        public McInputBoxControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var window = GUIcommon.FindAncestor<Window>(this);
            // If no enclosing Window is found, the click does nothing.
            if (window != null)
            {
                window.DialogResult = true;
                window.Close();
            }
        }
    }
}
