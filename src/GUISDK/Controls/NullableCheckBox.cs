using System.Windows.Controls;

namespace GUISDK.Controls
{
    /// <summary>
    /// GUISDK's check box whose state may be unset (the settings editors' options); a plain check box, its IsChecked a bool?.
    /// </summary>
    public class NullableCheckBox : CheckBox
    {
    }
}
