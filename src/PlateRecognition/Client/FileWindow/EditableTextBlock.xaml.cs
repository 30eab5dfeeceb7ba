/*
 * A user control that shows a text value and lets it be edited in place while IsEditable is true.
 * Entering edit mode through the IsInEditMode setter records the current text. Leaving edit mode
 * trims the text, and StopEdit then raises TextChanged. Enter or losing focus commits the edit.
 * Escape ends editing and then puts back the recorded text. FormattedText applies TextFormat to
 * Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlateRecognition.Client.FileWindow
{
    public partial class EditableTextBlock : UserControl
    {
        /// <summary>
        /// Text captured when edit mode is entered through the IsInEditMode setter and restored by
        /// Escape; it stays null until that setter has run with true at least once.
        /// </summary>
        private string _oldText;

        public EditableTextBlock()
        {
            InitializeComponent();
            // Focusable lets the control itself take keyboard focus, and a null FocusVisualStyle
            // removes WPF's default dashed focus rectangle.
            Focusable = true;
            FocusVisualStyle = null;
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (EditableTextBlock), new PropertyMetadata(""));

        public string Text
        {
            get { return ((string) (GetValue(TextProperty))); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof (bool), typeof (EditableTextBlock), new PropertyMetadata(true));

        public bool IsEditable
        {
            get { return ((bool) (GetValue(IsEditableProperty))); }
            set { SetValue(IsEditableProperty, value); }
        }

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            "IsInEditMode", typeof (bool), typeof (EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// The getter reports false whenever IsEditable is false, even if true is stored. Bindings
        /// and direct SetValue calls write the dependency property without running this setter, so
        /// they skip the text capture and trimming.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return IsEditable && (bool) GetValue(IsInEditModeProperty);
            }
            set
            {
                if (IsEditable)
                {
                    if (value)
                    {
                        _oldText = Text;
                    }
                    if (!value)
                    {
                        // Example: "  AB 12 " becomes "AB 12"; text that is empty or only
                        // whitespace is replaced by a fixed run of spaces rather than left empty.
                        Text = Text.Trim() == "" ? "                                            " : Text.Trim();
                    }
                    // Stored only after Text has been adjusted, so Text is already final when the
                    // mode flag changes.
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }

        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            // When the edit TextBox loads, it takes focus and selects all its text, so typing
            // replaces the whole value; later losing that focus commits through TextBoxLostFocus.
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register(
            "TextFormat", typeof (string), typeof (EditableTextBlock), new PropertyMetadata("{0}"));

        public string TextFormat
        {
            get { return ((string)(GetValue(TextFormatProperty))); }
            set
            {
                // Only the empty string falls back to "{0}"; null is stored unchanged.
                if (value == "")
                {
                    value = "{0}";
                }
                SetValue(TextFormatProperty, value);
            }
        }

        public string FormattedText
        {
            get
            {
                // Example: TextFormat "Plate {0}" with Text "AB123" gives "Plate AB123"; a format
                // without {0} ignores Text, and unbalanced braces make string.Format throw
                // FormatException.
                return string.Format(TextFormat, Text);
            }
        }

        public event System.EventHandler TextChanged;

        private void OnTextChanged()
        {
            // Copying the delegate to a local keeps a subscriber that removes itself between the
            // null check and the call from causing a null invocation.
            var handler = TextChanged;
            if (handler != null) handler(this, new System.EventArgs());
        }

        /// <summary>
        /// Leaving edit mode first applies the trimming, so TextChanged handlers see the committed,
        /// trimmed text.
        /// </summary>
        private void StopEdit()
        {
            IsInEditMode = false;
            OnTextChanged();
        }

        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            StopEdit();
        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                StopEdit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // StopEdit runs first, so TextChanged is raised with the edited text; Text is then
                // set back to _oldText without raising TextChanged again.
                StopEdit();
                Text = _oldText;
                e.Handled = true;
            }
        }
    }
}
