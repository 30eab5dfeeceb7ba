// Stands in for VIBlend.WPF.Editors' NumberEditor (a vendor WPF control library, not served): a text box for a number.
using System.Windows.Controls;

namespace VIBlend.WPF.Controls
{
    public class NumberEditor : TextBox
    {
    }
}
