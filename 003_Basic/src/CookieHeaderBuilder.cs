/*
 * Joins cookies into one Cookie header value as name=value pairs separated by "; ", in enumeration
 * order. An empty sequence gives an empty string.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;

public static class CookieHeaderBuilder
{
    /// <summary>
    /// Построить значение заголовка Cookie.
    /// </summary>
    /// <param name="cookies">Cookies.</param>
    /// <returns>Строка вида "name1=value1; name2=value2".</returns>
    public static string BuildCookieHeader(this IEnumerable<Cookie> cookies)
    {
        var result = new StringBuilder();
        var isAdd = false;
        foreach (var cookie in cookies)
        {
            // The separator is written before every pair except the first, so neither end of the
            // result has one.
            if (isAdd)
            {
                result.Append("; ");
            }

            result.Append(cookie.Name + "=" + cookie.Value);
            isAdd = true;
        }

        return result.ToString();
    }
}
