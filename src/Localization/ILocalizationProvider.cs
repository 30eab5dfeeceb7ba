using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Xml.Serialization;
using Localization.Xml;


namespace Localization
{
    /// <summary>
    /// Contract for picking a language and translating keys. Which languages exist and how
    /// CurrentLanguage is chosen is left to the implementation.
    /// </summary>
    public interface ILocalizationProvider
    {
        /// <summary>
        /// Получить все доступные языки.
        /// </summary>
        IEnumerable<CultureInfo> AvailableLanguages { get; }

        /// <summary>
        /// Получить текущий выбранный язык локализации.
        /// </summary>
        CultureInfo CurrentLanguage { get; }

        /// <summary>
        /// Возвращает <c>True</c>, если текущий язык локализации является русским.
        /// </summary>
        bool IsCurrentLanguageRussian { get; }

        /// <summary>
        /// Получить ассоциативный массив локализации для указанного языка.
        /// </summary>
        /// <param name="language">Язык локализации.</param>
	    IDictionary<string, string> GetLanguageLocalizationMap(CultureInfo language);

        /// <summary>
        /// Выполняет локализацию указанной строки по идентификатору.
        /// </summary>
        /// <param name="key">Идентификатор строки локализации.</param>
        string Translate(string key);
    }
}
