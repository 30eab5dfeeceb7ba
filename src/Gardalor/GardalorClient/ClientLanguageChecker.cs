/*
 * Decides whether the application may run in the current localization language by wrapping a
 * LanguageChecker built with one allowed culture. The constructor subscribes three handlers to the
 * checker's events, and each handler formats a localized message, stores it and writes it to the
 * debug log. Check clears the stored message, calls CanRunApplication on the current language, and
 * pairs the failure flag with whatever message a handler has stored by the time the result is
 * built.
 */
using System;
using System.Globalization;
using Gardalor.GUI.LanguageChecker;
using Localization;

namespace Gardalor.GardalorClient
{
    internal class ClientLanguageChecker
    {
        private readonly LanguageChecker _languageChecker;
        /// <summary>
        /// Set only by the event handlers and reset to null at the start of each Check, so it stays
        /// null when no event fires.
        /// </summary>
        private string _errorMessage;

        public ClientLanguageChecker(CultureInfo allowedLanguage)
        {
            ILocalizationProvider localizationProvider = LocalizationManager.Instance.LocalizationProvider;
            TranslationDataValidator translationDataValidator = new TranslationDataValidator();
            _languageChecker = new LanguageChecker(localizationProvider, translationDataValidator, allowedLanguage);
            _languageChecker.LanguageMustBeChanged += OnLanguageMustBeChanged;
            _languageChecker.LanguageNotSupported += OnLanguageNotSupported;
            _languageChecker.LanguageFileCorrupted += OnLanguageFileCorrupted;
        }

        public LanguageCheckResult Check()
        {
            // Clearing first keeps a message left over from an earlier check out of this result.
            _errorMessage = null;
            CultureInfo currentLanguage = LocalizationManager.Instance.LocalizationProvider.CurrentLanguage;
            bool checkFail = !_languageChecker.CanRunApplication(currentLanguage);

            return new LanguageCheckResult(checkFail, _errorMessage);
        }

        private void OnLanguageMustBeChanged(CultureInfo language)
        {
            // Switches the application culture to the language the checker demands, and logs this
            // case as information rather than as an error.
            ApplicationCulture.SetCurrentCulture(language);

            _errorMessage = String.Format(Strings.GUI.LanguageCheck.LanguageMustBeChangedMessage, language.NativeName);
            DebugLog.GetInstance().LogInfo(_errorMessage);
        }

        private void OnLanguageNotSupported(CultureInfo language)
        {
            // If more than one event fires during a check, the last handler's message replaces the
            // earlier ones.
            _errorMessage = String.Format(Strings.GUI.LanguageCheck.LanguageNotSupportedMessage, language.NativeName);
            DebugLog.GetInstance().LogError(_errorMessage);
        }

        private void OnLanguageFileCorrupted(CultureInfo language)
        {
            _errorMessage = String.Format(Strings.GUI.LanguageCheck.LanguageFileCorruptedMessage, language.NativeName);
            DebugLog.GetInstance().LogError(_errorMessage);
        }
    }
}
