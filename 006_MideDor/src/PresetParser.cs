/*
 * Builds numbered preset entries from a camera response that holds a registration digit string and
 * per-position name fields. BuildPresets pairs each status digit with the name at the same index.
 * FindActivePresetNumber and GetActivePresetNames then work on the registered entries only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class PresetInfo
{
    public string Name { get; set; }

    public bool IsActive { get; set; }
}

internal static class PresetParser
{
    internal static List<PresetInfo> BuildPresets(string response)
    {
        List<string> _presetNames = ParsePresetNames(response);
        List<PresetInfo> lstPreset = new List<PresetInfo>();
        List<bool> _presetStatuses = ParsePresetStatuses(response);
        // The statuses set the count; the names list must be at least as long, or indexing it
        // throws ArgumentOutOfRangeException. If no status digits are found, the result is empty.
        for (int i = 0; i < _presetStatuses.Count; ++i)
        {
            string presetName = FormatPresetName(_presetNames[i], i, _presetStatuses[i]);
            PresetInfo preset = new PresetInfo { Name = presetName, IsActive = _presetStatuses[i] };
            lstPreset.Add(preset);
        }

        return lstPreset;
    }

    /// <summary>
    ///     Формирует название пресета: номер + название пресета.
    /// </summary>
    internal static string FormatPresetName(string name, int id, bool status)
    {
        // Example: "Door" at index 0 gives "1:Door" when registered and "1:None" when not.
        string presetFullName = status ? name : "None";
        presetFullName = string.Format("{0}:{1}", id + 1, presetFullName);
        return presetFullName;
    }

    /// <summary>
    ///     Парсит все статусы заданных позиций.
    /// </summary>
    internal static List<bool> ParsePresetStatuses(string cameraResponse)
    {
        var regex = new System.Text.RegularExpressions.Regex(@"PRESET_POSITION_REGISTRATION=(?<presetStatuses>\d+)");
        System.Text.RegularExpressions.Match match = regex.Match(cameraResponse);
        var statusesStr = match.Groups["presetStatuses"].Value;
        var statuses = new List<bool>();
        foreach (char ch in statusesStr)
        {
            // Any digit other than '0' counts as registered, so "1020" gives true, false, true,
            // false.
            var status = ch != '0';
            statuses.Add(status);
        }

        return statuses;
    }

    /// <summary>
    ///     Парсит все имена заданных позиций.
    /// </summary>
    internal static List<string> ParsePresetNames(string cameraResponse)
    {
        // The end-anchor alternative yields empty matches, which the loop below skips; the names
        // keep the order in which they appear.
        var regex = new System.Text.RegularExpressions.Regex(@"POSI\d+_ID=(?<presetName>\S*|.*)\s|$");
        System.Text.RegularExpressions.MatchCollection matches = regex.Matches(cameraResponse);
        var names = new List<string>();
        foreach (System.Text.RegularExpressions.Match match in matches)
        {
            if (!String.IsNullOrEmpty(match.Value))
            {
                var name = match.Groups["presetName"].Value;
                names.Add(name);
            }
        }

        return names;
    }

    /// <summary>
    ///     Возвращает истинный номер pos'а.
    /// </summary>
    internal static int FindActivePresetNumber(List<PresetInfo> lstPreset, int position)
    {
        // position is a zero-based index among registered presets; the result is the one-based
        // index in the full list. Example: statuses false, true, false, true with position 1
        // returns 4. A position past the last registered preset comes back unchanged.
        int result = position;
        for (int i = 0; i < lstPreset.Count; ++i)
        {
            if (lstPreset[i].IsActive)
            {
                if (position == 0)
                {
                    return i + 1;
                }

                position -= 1;
            }
        }

        return result;
    }

    /// <summary>
    ///     Возвращает массив наименований установленных пресетов.
    /// </summary>
    internal static string[] GetActivePresetNames(List<PresetInfo> lstPreset)
    {
        // The names keep the number prefix added by FormatPresetName.
        return lstPreset.Where(p => p.IsActive).Select(p => p.Name).ToArray();
    }
}
