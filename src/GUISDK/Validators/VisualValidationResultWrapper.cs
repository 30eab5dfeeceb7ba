using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK.Validators
{
    /// <summary>Shows a check's outcome under a settings field: its message in red while the status is invalid, nothing
    /// while it is valid.</summary>
    public class VisualValidationResultWrapper : ContentControl
    {
        private readonly TextBlock _message = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        private ValidationStatus _validationStatus = ValidationStatus.Valid;

        public VisualValidationResultWrapper()
        {
            Content = _message;
        }

        public ValidationStatus ValidationStatus
        {
            get { return _validationStatus; }
            set
            {
                _validationStatus = value;
                _message.Visibility = value == ValidationStatus.Invalid ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string ValidationMessage
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }
    }
}
