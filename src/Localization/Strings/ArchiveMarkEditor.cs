/*
 * Supplies the translated texts of the archive mark editor: six priority level names, category
 * names and labels, and a template mark name, each looked up on every read by a literal
 * "GUI.ArchiveMarkEditor.*" key.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        public static class ArchiveMarkEditor
        {
            /// <summary>
            /// The priority getters are declared Low, Medium, High, Critical, then Zero and
            /// Important; declaration order plays no part in lookup, since each one carries its own
            /// key.
            /// </summary>
            public static string LowPriority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.LowPriority"); }
            }
            public static string MediumPriority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.MediumPriority"); }
            }
            public static string HighPriority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.HighPriority"); }
            }
            public static string CriticalPriority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.CriticalPriority"); }
            }
            public static string ZeroPriority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.ZeroPriority"); }
            }
            public static string ImportantPriority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.ImportantPriority"); }
            }
            /// <summary>
            /// Priority and MarkPriorityLabel are separate keys, as are Category and
            /// MarkCategoryLabel, so a heading and its label text can be translated differently.
            /// </summary>
            public static string Priority
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.Priority"); }
            }
            public static string Category
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.Category"); }
            }
            public static string AlarmCategory
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.AlarmCategory"); }
            }
            public static string ArchiveCategory
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.ArchiveCategory"); }
            }
            public static string MarkCategoryLabel
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.MarkCategoryLabel"); }
            }
            public static string MarkPriorityLabel
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.MarkPriorityLabel"); }
            }
            /// <summary>
            /// WithoutCategory reads "GUI.ArchiveMarkEditor.WithoutCategory", a key apart from
            /// AlarmCategory and ArchiveCategory; this class maps none of them to a category value.
            /// </summary>
            public static string WithoutCategory
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.WithoutCategory"); }
            }
            /// <summary>
            /// TemplateMarkName is returned exactly as Translate gives it; nothing here fills in or
            /// alters the text before it reaches the caller.
            /// </summary>
            public static string TemplateMarkName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarkEditor.TemplateMarkName"); }
            }
        }
    }
}
