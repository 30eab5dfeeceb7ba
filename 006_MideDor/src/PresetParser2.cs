using System.Text.RegularExpressions;

public static class PresetParser2
{
    /// <summary>
    /// Returns one name per matching option element, in document order. Input with no matches
    /// yields an empty array, and a null html makes Regex.Matches throw ArgumentNullException.
    /// Names are returned as captured, without trimming or HTML decoding.
    /// </summary>
    public static string[] ParsePresetNames(string html)
    {
        MatchCollection matches = PresetNameRegEx.Matches(html);

        var presetList = new string[matches.Count];
        for (int i = 0; i < matches.Count; i++)
        {
            presetList[i] = matches[i].Groups["presetName"].Value;
        }

        return presetList;
    }

    /// <summary>
    /// The option value must be digits. The name group is greedy and "." does not cross newlines,
    /// so with several options on one line a single match runs to the last &lt;/option&gt; on that
    /// line.
    /// </summary>
    private static readonly Regex PresetNameRegEx = new Regex("<option\\s+value=\"\\d+\"\\s*>(?<presetName>.+)</option>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
