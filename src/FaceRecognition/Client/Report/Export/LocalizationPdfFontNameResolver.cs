/*
 * Chooses a PDF font family from the current culture's name, with Noto fonts for Traditional
 * Chinese and Korean.
 */
using System.Globalization;

namespace FaceRecognition.Client.Report.Export
{
    /// <summary>
    /// Разрешает имя PDF-шрифта по текущему языку.
    /// </summary>
    internal static class LocalizationPdfFontNameResolver
    {
        private const string DefaultFontName = "Arial";
        private const string ChineseFontName = "Noto Sans TC Light";
        private const string KoreanFontName = "Noto Sans KR Light";

        public static string GetFontName()
        {
            CultureInfo info = Localization.LocalizationManager.Instance.CurrentLanguage;
            // This is an exact, case-sensitive match, so culture names such as zh-Hant-TW or zh-TW
            // fall through to Arial.
            if (info.Name.Equals("zh-Hant"))
                return ChineseFontName;

            if (info.Name.Equals("ko-KR"))
                return KoreanFontName;

            return DefaultFontName;
        }
    }
}
