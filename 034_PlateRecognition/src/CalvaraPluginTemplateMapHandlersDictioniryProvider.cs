/*
 * Parses text lines of the form "major.build:revision" or "major.minor.build:revision" into
 * VersionEntry objects keyed by revision. Lines matching neither shape, or whose parts fail to
 * parse, are skipped. When a revision repeats, the first line with that revision wins.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class VersionMapParser
{
    /// <summary>
    /// Because [0-9]* also matches nothing, a line such as ".:" fits the pattern. int.TryParse then
    /// fails on the empty parts, so the line is dropped.
    /// </summary>
    private const string _patternSeries4 = @"^[0-9]*\.[0-9]*\:[0-9]*$";
    private const string _patternSeries5 = @"^[0-9]*\.[0-9]*\.[0-9]*\:[0-9]*$";
    private static readonly char[] SplitChars = { '.', ':' };

    public static Dictionary<int, VersionEntry> ParseVersionMap(List<string> lines)
    {
        var re4Series = new Regex(_patternSeries4);
        var re5Series = new Regex(_patternSeries5);
        var result = new Dictionary<int, VersionEntry>();

        foreach (var line in lines)
        {
            // Splitting on both '.' and ':' turns "4.2:15" into ["4", "2", "15"], so the last
            // index is the revision.
            var versionSplits = line.Split(SplitChars);

            if (re4Series.IsMatch(line))
            {
                if (int.TryParse(versionSplits[0], out var major)
                    && int.TryParse(versionSplits[1], out var build)
                    && int.TryParse(versionSplits[2], out var revision)
                    && !result.ContainsKey(revision))
                {
                    result[revision] = new VersionEntry(major, build, revision);
                }
            }
            else
            {
                // The five-part regex is checked before any index is read, so lines with fewer
                // pieces never reach versionSplits[3].
                if (re5Series.IsMatch(line) && int.TryParse(versionSplits[0], out var major)
                                            && int.TryParse(versionSplits[1], out var minor)
                                            && int.TryParse(versionSplits[2], out var build)
                                            && int.TryParse(versionSplits[3], out var revision)
                                            && !result.ContainsKey(revision))
                {
                    result[revision] = new VersionEntry(major, minor, build, revision);
                }
            }
        }

        return result;
    }
}

/// <summary>
/// Minor stays 0 for entries built from the three-number form.
/// </summary>
public class VersionEntry
{
    public readonly int Major;
    public readonly int Build;
    public readonly int Revision;
    public readonly int Minor;

    public VersionEntry(int major, int build, int revision)
    {
        Major = major;
        Revision = revision;
        Build = build;
    }

    public VersionEntry(int major, int minor, int build, int revision) : this(major, build, revision)
    {
        Minor = minor;
    }
}
