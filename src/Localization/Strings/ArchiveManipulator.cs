/*
 * Supplies one translated playback-speed label, looked up on each read under
 * "GUI.ArchiveManipulator.PlaySpeed".
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        public static class ArchiveManipulator
        {
            public static string PlaySpeed
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveManipulator.PlaySpeed"); }
            }
        }
    }
}
