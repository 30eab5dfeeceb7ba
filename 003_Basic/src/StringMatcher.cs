/*
 * String extensions: a parse to int that logs and falls back to a default instead of throwing, and
 * a culture-invariant, case-insensitive substring test.
 */
using System;

public static partial class StringMatcher {

    [Obsolete("Устарело от 19.02.2015. Используй int.Parse", false)]
    public static int ToInt32(this String stringToConvert, int defaultValue = 0) {
        int result;
        if (!Int32.TryParse(stringToConvert, out result)) {
            LogFacade.LogErrorMessage(string.Format("Не удалось сконвертировать string в int, исходная строка {0}",
                                      stringToConvert), "{A88A759B-4BD1-4DA2-8BB2-AFA3CFAFDA0A}");
            // For example, "12a" fails to parse, is logged, and yields defaultValue, which is 0
            // unless the caller gives one.
            result = defaultValue;
        }
        return result;
    }


    public static bool Contains(this String source, String toCheck) {
        return source.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) != -1;
    }
}
