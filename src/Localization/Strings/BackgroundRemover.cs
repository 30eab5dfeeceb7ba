/*
 * Returns the background remover hint text from Translate under the key
 * "GUI.BackgroundRemover.Hint".
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class BackgroundRemover {
            public static string Hint { get { return LocalizationManager.Instance.Translate("GUI.BackgroundRemover.Hint"); } }
        }
    }
}
