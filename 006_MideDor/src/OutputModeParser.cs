/*
 * Finds which alarm outputs a camera response reports as set to a given terminal mode.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using MideDor.DevCon.Panasonic.Models.IO;

/// <summary>
/// Разбор ответов камер с моделью IO, совместимых с iPro.
/// </summary>
internal static class OutputModeParser
{
    public static IEnumerable<int> ParseAlarmOutputIndexes(
        string response, OutputMode outputMode)
    {
        var outputIndices = new List<int>();

        // The mode's integer value goes inside the quotes; with value 2, ATRMIN3,"2" yields output
        // 3 and ATRMIN,"2" yields output 1.
        string reg = string.Format(@"(?-s)ATRMIN(?<outputIndex>\d?),""{0}""", (int)outputMode);
        MatchCollection matches = Regex.Matches(response, reg, RegexOptions.IgnoreCase);

        // Indices are added in the order they appear in the response, and repeats are kept.
        foreach (Match match in matches)
        {
            string outputIndexStr = match.Groups["outputIndex"].Value;

            // Значит это 1 выход.
            if (outputIndexStr == "")
            {
                outputIndices.Add(1);
                continue;
            }

            int outputIndex;
            // The group holds at most one digit, so only single-digit output numbers can be read.
            if (int.TryParse(outputIndexStr, out outputIndex))
            {
                outputIndices.Add(outputIndex);
            }
            else
            {
                Logger.LogError(
                    string.Format("Can not parse output number {0} for terminal mode {1}.", outputIndexStr, outputMode));
            }
        }

        return outputIndices;
    }
}
