using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// GUISDK's tab control that the plug-ins' settings editors place in their XAML; it is a plain tab control.
    /// </summary>
    public class TabControlEx : TabControl
    {
    }
}
