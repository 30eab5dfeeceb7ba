using System;
using System.Text.RegularExpressions;

/// <summary>
/// Возвращает, если информация в сообщении о занятости дорожки.
/// Если != null, то информация определена удачно и она - это true, если занята и false, если свободна
/// Если = null, то информация не определена
/// </summary>
public static class MotionStateParser
{
    /// <summary>
    /// Returns null unless the text starts with "Motion" and has a State, IsMotion or motion Value
    /// attribute.
    /// </summary>
    public static bool? IsLaneBusy(string str)
    {
        if (!StringMatcher.StartsWith(str, "Motion")) 
            return null;

        var m = Regex.Match(str, @"Name=(""State""|""IsMotion""|""motion"")\s*Value=""(?<value>\w+)""", RegexOptions.IgnoreCase);

        if (!m.Success)
            return null;

        var value = m.Groups["value"].Value;

        if (string.IsNullOrEmpty(value))
            return null;

        bool bval;

        // "true" and "false" are tried first, case-insensitively. Numbers count as busy only when
        // greater than zero, so "0" and "-1" both give false.
        if (bool.TryParse(value, out bval))
        {
            return bval;
        }

        int ival;

        if (int.TryParse(value, out ival))
        {
            return ival > 0;
        }

        return null;
    }
}
