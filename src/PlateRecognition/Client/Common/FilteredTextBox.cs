/*
 * A TextBox that drops typed input which does not fit a character class chosen through the Type
 * dependency property. Filtering happens in OnPreviewTextInput, before the text reaches the box,
 * by marking the input event as handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlateRecognition.Client.Common
{
    public class FilteredTextBox : TextBox
    {
        /// <summary>
        /// Registered with Any as its default, so a box with no Type set in markup accepts every
        /// character.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
            nameof(Type),
            typeof(FilteredTextBoxType),
            typeof(FilteredTextBox),
            new FrameworkPropertyMetadata(FilteredTextBoxType.Any));

        public FilteredTextBoxType Type
        {
            get
            {
                return (FilteredTextBoxType)GetValue(TypeProperty);
            }
            set
            {
                SetValue(TypeProperty, value);
            }
        }

        /// <summary>
        /// Setting e.Handled to true stops WPF from inserting the composed text. A single failing
        /// character therefore rejects the whole chunk; for example, with Digits the input "1a"
        /// inserts nothing, not just "1".
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            // One text input event may carry several characters, so each one is checked.
            foreach (char ch in e.Text)
            {
                switch (Type)
                {
                    case FilteredTextBoxType.Digits:
                        if (!char.IsDigit(ch))
                            e.Handled = true;
                        break;
                    case FilteredTextBoxType.Letters:
                        if (!char.IsLetter(ch))
                            e.Handled = true;
                        break;
                    case FilteredTextBoxType.Punctuation:
                        if (!char.IsPunctuation(ch))
                            e.Handled = true;
                        break;
                    case FilteredTextBoxType.Symbol:
                        if (!char.IsSymbol(ch))
                            e.Handled = true;
                        break;
                    // Text mode allows letters, digits, whitespace and the hyphen only, so "AB-12
                    // 3" passes but "AB_12" is rejected because of the underscore.
                    case FilteredTextBoxType.Text:
                        if (!char.IsDigit(ch) && !char.IsLetter(ch) && !char.IsWhiteSpace(ch) && ch != '-')
                            e.Handled = true;
                        break;
                    case FilteredTextBoxType.Any:
                        break;
                }
            }
        }
    }
}
