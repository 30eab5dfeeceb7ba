/*
 * Exposes four translated texts for the About window, each fetched by passing a fixed
 * "GUI.AboutWindow.*" key to the shared LocalizationManager instance.
 */
using System;

namespace Localization.Strings
{
    public static partial class GUI
    {
        public static class AboutWindow
        {
            public static string DrawMode
            {
                // Nothing is cached here, so every read calls Translate again with the literal
                // key, and renaming the property leaves that key unchanged.
                get { return LocalizationManager.Instance.Translate("GUI.AboutWindow.DrawMode"); }
            }
            public static string Version
            {
                get { return LocalizationManager.Instance.Translate("GUI.AboutWindow.Version"); }
            }
            public static string User
            {
                get { return LocalizationManager.Instance.Translate("GUI.AboutWindow.User"); }
            }
            public static string EditionVersion
            {
                get { return LocalizationManager.Instance.Translate("GUI.AboutWindow.EditionVersion"); }
            }
        }
    }
}
