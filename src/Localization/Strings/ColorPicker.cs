/*
 * Returns the color picker's MoreColors text from Translate under the key
 * "GUI.ColorPicker.MoreColors".
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ColorPicker {
            public static string MoreColors { get { return LocalizationManager.Instance.Translate("GUI.ColorPicker.MoreColors"); } }
        }
    }
}
