/*
 * Provides the localized texts of the demo questionnaire: five star labels, question and comment
 * labels, the send button, and waiting, error and success messages. Each getter calls
 * LocalizationManager.Instance.Translate with "GUI.DemoQuestionary." plus its own name and returns
 * the result.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class DemoQuestionary {
            /// <summary>
            /// Star1 to Star5 are five separate keys, one per property, so Star3 reads
            /// "GUI.DemoQuestionary.Star3"; the number exists only in the key text, and no code
            /// here maps a rating number to a property.
            /// </summary>
            public static string Star1 { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.Star1"); } }
            public static string Star2 { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.Star2"); } }
            public static string Star3 { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.Star3"); } }
            public static string Star4 { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.Star4"); } }
            public static string Star5 { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.Star5"); } }
            public static string UserQuestion { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.UserQuestion"); } }
            public static string SendBtn { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.SendBtn"); } }
            public static string UserCommentLabel { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.UserCommentLabel"); } }
            public static string UserQuestionLabel { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.UserQuestionLabel"); } }
            public static string UserQuestionQuestion { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.UserQuestionQuestion"); } }
            public static string ReviewBrirarel { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.ReviewBrirarel"); } }
            public static string WaitWindowText { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.WaitWindowText"); } }
            /// <summary>
            /// SendErrorOccured and SendSucces keep the property spelling in their keys.
            /// </summary>
            public static string SendErrorOccured { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.SendErrorOccured"); } }
            public static string SendSucces { get { return LocalizationManager.Instance.Translate("GUI.DemoQuestionary.SendSucces"); } }
        }
    }
}
