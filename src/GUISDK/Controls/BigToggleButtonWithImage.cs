using System.Windows.Controls.Primitives;

namespace GUISDK.Controls
{
    /// <summary>
    /// GUISDK's large toggle button with a picture (the car catalogue's search toggle); a plain toggle button.
    /// </summary>
    public class BigToggleButtonWithImage : ToggleButton
    {
    }
}
