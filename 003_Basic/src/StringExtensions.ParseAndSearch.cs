using System;

/// <summary>
/// Класс методов расширения
/// </summary>
public static partial class StringExtensions
{
    /// <summary>
    /// При невозможности сконвертировать его записать в лог
    /// </summary>
    /// <param name="convert"> Значение, которое мы конвертируем </param>
    /// <param name="byDefault"> Значение по умолчанию </param>
    /// <returns> Возвращает int из строки, если конвертация невозможна - byDefault и пишется уведомление в лог с Guid </returns>
    [Obsolete("Устарело от 19.02.2015. Используй int.Parse", false)]
    public static int ParseIntOrDefault(this String convert, Int32 byDefault = 0)
    {
        Int32 converted;

        // On failure, a null or malformed string, or an overflowing value, returns byDefault and
        // writes a log entry.
        if (!Int32.TryParse(convert, out converted))
        {
            Logger.Log(String.Format("Не удалось сконвертировать string в int, исходная строка {0}", convert), "{A88A759B-4BD1-4DA2-8BB2-AFA3CFAFDA0A}");
            converted = byDefault;
        }

        return converted;
    }

    /// <summary>
    /// Содержит подстроку?
    /// </summary>
    /// <param name="source">Исходная строка</param>
    /// <param name="toCheck">Подстрока</param>
    /// <returns>Содержит или не содержит</returns>
    public static Boolean ContainsIgnoreCase(this String source, String toCheck)
    {
        // Throws if either argument is null, and an empty toCheck always gives true.
        return source.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) != -1;
    }
}
