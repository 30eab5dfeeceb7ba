using System.Drawing;

namespace Gate.VideoBridge.Properties
{
    /// <summary>
    /// The bridge's resources (AppConstructor's tray icon). The folder holds no icon file: the program's icon is the
    /// system's application icon.
    /// </summary>
    internal static class Resources
    {
        internal static Icon ProgramIcon
        {
            get { return SystemIcons.Application; }
        }
    }
}
