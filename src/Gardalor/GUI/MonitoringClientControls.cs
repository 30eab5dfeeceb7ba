using System.Windows.Controls.Primitives;

namespace Gardalor.GUI
{
    /// <summary>A toggle button of the client's tool bar (the main window's monitoring and settings pages).</summary>
    public class LockableToggleButton : ToggleButton
    {
    }

    /// <summary>The text box that lets only the characters of its type in (FaceVACSPlugin.GUI's), under the GUI namespace the screens name.</summary>
    public class FilteredTextBox : FaceVACSPlugin.GUI.FilteredTextBox
    {
    }
}
