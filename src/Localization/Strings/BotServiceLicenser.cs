/*
 * Turns five fixed keys into translated text: each static property passes its own key to
 * LocalizationManager.Instance.Translate and returns whatever string comes back, holding no state
 * of its own.
 */
namespace Localization.Strings
{
    /// <summary>
    /// @BotServiceLicenser
    /// </summary>
    public static class BotServiceLicenser
    {
        /// <summary>
        /// @BotServiceLicenser.AccountNotFound
        /// </summary>
        public static string AccountNotFound
        {
            // The lookup runs again on every read, and no result is stored in this class.
            get
            {
                // The verbatim key string decides what is looked up, not the property name, so the
                // two must be kept in step by hand when either is renamed.
                return global::Localization.LocalizationManager.Instance.Translate(@"BotServiceLicenser.AccountNotFound");
            }
		}

		/// <summary>
		/// @BotServiceLicenser.UnsupportedParameters
		/// </summary>
        public static string UnsupportedParameters
        {
            get
            {
                return global::Localization.LocalizationManager.Instance.Translate(@"BotServiceLicenser.UnsupportedParameters");
            }
        }

        /// <summary>
        /// @BotServiceLicenser.Success
        /// </summary>
        public static string Success
        {
            get
            {
                return global::Localization.LocalizationManager.Instance.Translate(@"BotServiceLicenser.Success");
            }
        }

        /// <summary>
        /// @BotServiceLicenser.Error
        /// </summary>
        public static string Error
        {
            get
            {
                return global::Localization.LocalizationManager.Instance.Translate(@"BotServiceLicenser.Error");
            }
        }

        /// <summary>
        /// @BotServiceLicenser.InvalidAccount
        /// </summary>
        public static string InvalidAccount
        {
            get
            {
                // The key follows the same ClassName.PropertyName pattern as the other properties
                // here.
                return global::Localization.LocalizationManager.Instance.Translate(@"BotServiceLicenser.InvalidAccount");
            }
        }
    }
}
