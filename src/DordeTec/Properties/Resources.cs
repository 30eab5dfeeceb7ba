using System.Drawing;

namespace DordeTec.Properties
{
    /// <summary>The standalone server's resources: its tray icon (the source ships no icon file: the system's application icon).</summary>
    internal static class Resources
    {
        internal static Icon Brirarel
        {
            get { return SystemIcons.Application; }
        }
    }
}
