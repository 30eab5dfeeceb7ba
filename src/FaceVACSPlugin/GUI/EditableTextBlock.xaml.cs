/*
 * Text block that switches into an edit mode where a TextBox edits the Text property, with
 * IsEditable gating the mode and IsInEditMode driving it. Entering edit mode saves the current
 * text, and leaving it trims the text. The TextBox handlers end editing on lost focus, Enter or
 * Escape, and each of these raises TextChanged. After Escape, the text saved when editing began is
 * put back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FaceVACSPlugin.GUI
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        public EditableTextBlock()
        {
            InitializeComponent();
            // Focusable lets the control itself take keyboard focus, and a null FocusVisualStyle
            // hides the dotted focus rectangle.
            Focusable = true;
            FocusVisualStyle = null;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
            new PropertyMetadata(""));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(true));

        public bool IsInEditMode
        {
            get
            {
                // Reads as false whenever IsEditable is false, even if the stored value is true.
                return IsEditable && (bool)GetValue(IsInEditModeProperty);
            }
            set
            {
                // The saving and trimming below run only through this wrapper; WPF code that sets
                // IsInEditModeProperty directly, such as a binding, skips them. While IsEditable
                // is false the assignment is ignored.
                if (IsEditable)
                {
                    if (value)
                    {
                        //Начало редактирования
                        oldText = Text;
                    }
                    if (!value)
                    {
                        //Заврешение редактирования
                        if (Text.Trim() == "")
                            Text = "                                            ";
                        else Text = Text.Trim();
                    }
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(false));

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // An empty format falls back to "{0}", which shows Text unchanged.
                if (value == "")
                    value = "{0}";

                SetValue(TextFormatProperty, value);
            }
        }

        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(EditableTextBlock),
            new PropertyMetadata("{0}"));

        public string FormattedText
        {
            // Example: TextFormat "Name: {0}" with Text "Bob" gives "Name: Bob".
            get { return String.Format(TextFormat, Text); }
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {

            var box = sender as TextBox;
            box.Focus();
            // Selecting all text makes the first keystroke replace the current value.
            box.SelectAll();
        }

        public event EventHandler TextChanged;

        private void OnTextChanged()
        {
            EventHandler handler = TextChanged;
            if (handler != null)
                handler(this, new EventArgs());
        }

        private string oldText;

        private void StopEdit()
        {
            IsInEditMode = false;
            OnTextChanged();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {

            StopEdit();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Финиширование ввода на Enter
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                StopEdit();
                // Marking the key handled stops further routing of it.
                e.Handled = true;
            }
            // Отмена ввода на ESC
            else if (e.Key == Key.Escape)
            {
                StopEdit();
                // StopEdit has already trimmed the text and raised TextChanged; the text saved
                // when editing began is then written back over it.
                Text = oldText;
                e.Handled = true;
            }
        }
    }
}
