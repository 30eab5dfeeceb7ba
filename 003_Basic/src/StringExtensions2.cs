using System;

/// <summary>
/// Класс расширений для класса <see cref="string"/>
/// </summary>
public static class StringExtensions2
{
    /// <summary>
    /// Заменяет в строке все переносы строки на символы <c>\n</c>
    /// </summary>
    public static string NormalizeLineEndings(this string str)
    {
        if (str == null)
            throw new ArgumentNullException("str");

        // Only CRLF pairs are replaced. A lone CR is left as it is.
        return str.Replace("\r\n", "\n");
    }
}
