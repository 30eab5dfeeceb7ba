using System.Globalization;
using System.Threading;
using Localization;
using Xunit;

namespace Backend.Tests
{
    public class LocalizationStringsTests
    {
        private static T InCulture<T>(string culture, System.Func<T> read)
        {
            CultureInfo old = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try { return read(); }
            finally { Thread.CurrentThread.CurrentUICulture = old; }
        }

        [Fact]
        public void StringsFollowTheCurrentLanguage()
        {
            Assert.Equal("Некорректная конфигурация.", InCulture("ru-RU", () => Localization.Strings.Common.MsgIncorrectConfig));
            Assert.Equal("Incorrect configuration.", InCulture("en-US", () => Localization.Strings.Common.MsgIncorrectConfig));
            Assert.True(InCulture("ru-RU", () => LocalizationManager.Instance.LocalizationProvider.IsCurrentLanguageRussian));
        }

        [Fact]
        public void OtherLanguagesFallBackToEnglishAndUnknownKeysComeBackAsTheyAre()
        {
            Assert.Equal("en-US", InCulture("de-DE", () => LocalizationManager.Instance.CurrentLanguage.Name));
            Assert.Equal("Сервер недоступен.", InCulture("ru", () => Localization.Strings.Common.MsgServerUnavailable));
            Assert.Equal("Common.MsgOutOfMemory", InCulture("en-US", () => Localization.Strings.Common.MsgOutOfMemory));
        }
    }
}
