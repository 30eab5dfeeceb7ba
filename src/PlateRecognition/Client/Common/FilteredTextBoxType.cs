/*
 * Kinds of character input a filtered text box may accept.
 */
namespace PlateRecognition.Client.Common
{
    public enum FilteredTextBoxType
    {
        Digits,
        Letters,
        Punctuation,
        Symbol,
        Text,
        Any
    }
}
