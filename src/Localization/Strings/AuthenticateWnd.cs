/*
 * Gives the authentication window its localized button, menu and option texts; each getter hands
 * Translate the key "GUI.AuthenticateWnd." plus its own name and returns the result unchanged.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class AuthenticateWnd {
            public static string OKButton { get { return LocalizationManager.Instance.Translate("GUI.AuthenticateWnd.OKButton"); } }
            public static string ClearHistoryItem { get { return LocalizationManager.Instance.Translate("GUI.AuthenticateWnd.ClearHistoryItem"); } }
            /// <summary>
            /// The two credential choices, UseActiveDirectoryCredentials and
            /// UseBrirarelCredentials, read separate keys, so each option's label is translated on
            /// its own.
            /// </summary>
            public static string UseActiveDirectoryCredentials { get { return LocalizationManager.Instance.Translate("GUI.AuthenticateWnd.UseActiveDirectoryCredentials"); } }
            public static string UseBrirarelCredentials { get { return LocalizationManager.Instance.Translate("GUI.AuthenticateWnd.UseBrirarelCredentials"); } }
            public static string RememberPassword { get { return LocalizationManager.Instance.Translate("GUI.AuthenticateWnd.RememberPassword"); } }
            public static string SecureServerConnectionHelp { get { return LocalizationManager.Instance.Translate("GUI.AuthenticateWnd.SecureServerConnectionHelp"); } }
        }
    }
}
