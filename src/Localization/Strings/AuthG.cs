/*
 * Returns the OK button text of AuthG from Translate under the key "GUI.AuthG.OkBtnText".
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class AuthG {
            public static string OkBtnText { get { return LocalizationManager.Instance.Translate("GUI.AuthG.OkBtnText"); } }
        }
    }
}
