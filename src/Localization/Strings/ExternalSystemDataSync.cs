/*
 * Groups one translated text per synchronization source under nested static classes, so callers
 * write ExternalSystemDataSync.Parsec.SynchronizationAdditionalInfo and the like. Each getter
 * passes a dotted key that mirrors its full nesting path to LocalizationManager.Instance.Translate
 * on every read.
 */
namespace Localization.Strings
{
    /// <summary>
    /// @ExternalSystemDataSync
    /// </summary>
    public static class ExternalSystemDataSync
    {
        /// <summary>
        /// @ExternalSystemDataSync.Parsec
        /// </summary>
        public static class Parsec
        {
            /// <summary>
            /// @ExternalSystemDataSync.Parsec.SynchronizationAdditionalInfo
            /// </summary>
            public static string SynchronizationAdditionalInfo
            {
                // The three getters differ only in the middle segment of the key.
                get
                {
                    return global::Localization.LocalizationManager.Instance.Translate(@"ExternalSystemDataSync.Parsec.SynchronizationAdditionalInfo");
                }
            }
        }

        /// <summary>
        /// @ExternalSystemDataSync.Orion
        /// </summary>
        public static class Orion
        {
            /// <summary>
            /// @ExternalSystemDataSync.Orion.SynchronizationAdditionalInfo
            /// </summary>
            public static string SynchronizationAdditionalInfo
            {
                // The property name is the same in Parsec and FileSystem; only the enclosing class
                // and its key segment keep the three texts apart.
                get
                {
                    return global::Localization.LocalizationManager.Instance.Translate(@"ExternalSystemDataSync.Orion.SynchronizationAdditionalInfo");
                }
            }
        }

        /// <summary>
        /// @ExternalSystemDataSync.FileSystem
        /// </summary>
        public static class FileSystem
        {
            /// <summary>
            /// @ExternalSystemDataSync.FileSystem.SynchronizationAdditionalInfo
            /// </summary>
            public static string SynchronizationAdditionalInfo
            {
                get
                {
                    // Adding a source means copying a nested class and changing both its name and
                    // the middle part of the key.
                    return global::Localization.LocalizationManager.Instance.Translate(@"ExternalSystemDataSync.FileSystem.SynchronizationAdditionalInfo");
                }
            }
        }
    }
}
