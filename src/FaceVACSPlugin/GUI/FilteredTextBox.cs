/*
 * TextBox subclass that rejects typed text the Type property does not allow; Type defaults to Any.
 * OnPreviewTextInput tests each character of the incoming text against the chosen class. Marking
 * the event handled blocks the input, so it is not inserted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FaceVACSPlugin.GUI
{
    /// <summary>
    /// Типы фильтрации текста для текстбокса
    /// </summary>
    public enum FilteredTextBoxType
    {
        /// <summary>
        /// Any applies no filtering.
        /// </summary>
        Any,
        Letters,
        Punctuation,
        Symbol,
        Digits,
        /// <summary>
        /// Float accepts digits and commas only.
        /// </summary>
        Float,
        /// <summary>
        /// Text accepts letters, digits, whitespace, hyphen, period, double quote, comma and
        /// exclamation mark.
        /// </summary>
        Text
    }

    /// <summary>
    /// Расширенный TextBox, с возможностью фильтрации вводимых символов
    /// </summary>
    public class FilteredTextBox : TextBox
    {
        public FilteredTextBox() : base() { }

        public FilteredTextBoxType Type
        {
            get { return (FilteredTextBoxType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register(
                "Type",
                typeof(FilteredTextBoxType),
                typeof(FilteredTextBox),
                new FrameworkPropertyMetadata(FilteredTextBoxType.Any));

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The base handler runs first, and if it has already handled the input, the loop does
            // not start.
            base.OnPreviewTextInput(e);
            // Each character of the input is checked, and the first one the type refuses refuses
            // the whole input, so multi-character input such as IME text is filtered too.
            for (var i = 0; i < e.Text.Length && !e.Handled; i++)
            {
                char c = e.Text[i];
                // Example with Digits: for "12a", the characters '1' and '2' leave Handled false
                // and 'a' sets it true, so none of "12a" is inserted.
                switch (Type)
                {
                    case FilteredTextBoxType.Letters:
                        e.Handled = !Char.IsLetter(c);
                        break;
                    case FilteredTextBoxType.Punctuation:
                        e.Handled = !Char.IsPunctuation(c);
                        break;
                    case FilteredTextBoxType.Symbol:
                        e.Handled = !Char.IsSymbol(c);
                        break;
                    case FilteredTextBoxType.Digits:
                        e.Handled = !Char.IsDigit(c);
                        break;
                    case FilteredTextBoxType.Text:
                        {
                            e.Handled = !(Char.IsDigit(c) ||
                                          Char.IsLetter(c) ||
                                          Char.IsWhiteSpace(c) ||
                                          c == '-' ||
                                          c == '.' ||
                                          c == '"' ||
                                          c == ',' ||
                                          c == '!');
                        };
                        break;
                    case FilteredTextBoxType.Float:
                        // Example: "3,5" passes, while "3.5" is refused at the period.
                        if (!Char.IsDigit(c) && c != ',')
                            e.Handled = true;
                        break;
                    default:
                        {
                            // Any, and any unlisted value, returns at once and accepts the whole
                            // input.
                            return;
                        }
                }
            }
        }
    }
}
