/*
 * Supplies the mark-name prompt and the window title for the archive mark inserter, each read
 * through Translate with a literal "GUI.ArchiveMarkInserter.*" key.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        public static class ArchiveMarkInserter
        {
            public static string EnterMarkName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkInserter.EnterMarkName"); }
            }
            public static string WindowTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkInserter.WindowTitle"); }
            }
        }
    }
}
