/*
 * Enum of seven text box filter kinds, numbered from Digits at zero to Any at six.
 */
using FaceVACSPlugin;
using System.Windows;
using System.Windows.Controls;
using FaceVACSPlugin.GUI.Controls;
using TextBox = System.Windows.Controls.TextBox;

namespace FaceVACSPlugin.GUI
{
    public enum FilteredTextBoxType
    {
        Digits,
        Letters,
        Punctuation,
        Symbol,
        Text,
        Float,
        Any
    }
}
