/*
 * Reads a camera's motion detection settings. ParseRegionIds takes the region id list from the
 * JSON part of a reply. ParseMotionAreas turns Region lines of a MotionDetect config into alarm
 * areas on a 22 by 18 grid, one for each window with an enabled block. Each Region value is a bit
 * mask for one grid row, which GetEnabledPoints and CreateArea reduce to a bounding rectangle.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;

static class MotionDetectParser
{
    /// <summary>
    /// Only lines under MotionDetect[0] match. Each gives the window index, the row index and the
    /// row's bit mask as a decimal number.
    /// </summary>
    private static readonly Regex _regionLineRegex = new Regex(@"table.MotionDetect\[0\]\.MotionDetectWindow\[(?<AreaIndex>\d+)\]\.Region\[(?<LineIndex>\d+)\]=(?<Blocks>\d+)");
    private const int GridRows = 18;
    private const int GridColumns = 22;

    public static int[] ParseRegionIds(string info)
    {
        // Text before the first { is skipped so that only the JSON is deserialized. If there is no
        // brace, an empty array is returned.
        var startIndex = info.IndexOf("{", System.StringComparison.Ordinal);
        if (startIndex == -1) { return new int[0]; }
        var motionDetectInfo = info.Substring(startIndex);
        try
        {
            var deserializedObject = JsonConvert.DeserializeObject<MotionRegionInfo>(motionDetectInfo);
            if (deserializedObject?.Ids == null) { return new int[0]; }
            var detectedIndexes = deserializedObject.Ids
                .Select(id => id)
                .ToArray();
            return detectedIndexes;
        }
        catch (JsonReaderException)
        {
            Logger.Warn("Can't parse motion detection info:" + motionDetectInfo);
            return new int[0];
        }
    }

    public static List<IAlarmArea> ParseMotionAreas(string config)
    {
        var matches = _regionLineRegex.Matches(config);
        if (matches.Count == 0) { return new List<IAlarmArea>(); }
        var regionLines = matches.Cast<Match>()
            .Select(match => ParseLine(match))
            .GroupBy(line => line.AreaIndex);
        // Windows whose rows are all zero have no enabled block and produce no area.
        var masks = regionLines
            .Where(orderedLines => orderedLines.Any(line => line.Blocks > 0))
            .Select(orderedLines => CreateArea(orderedLines))
            .ToList();
        return masks;
    }

    private static MotionDetectLine ParseLine(Match match)
    {
        var maskAreaIndex = int.Parse(match.Groups["AreaIndex"].Value);
        var lineIndex = int.Parse(match.Groups["LineIndex"].Value);
        var lineBlocks = int.Parse(match.Groups["Blocks"].Value);
        return new MotionDetectLine(maskAreaIndex, lineIndex, lineBlocks);
    }

    private static IAlarmArea CreateArea(IGrouping<int, MotionDetectLine> lines)
    {
        // Rows are sorted by index so that First and Last give the top and bottom rows. The filter
        // in ParseMotionAreas ensures at least one row has a nonzero mask.
        var orderedLines = lines.OrderBy(line => line.LineIndex).ToList();
        var rawPoints = orderedLines.SelectMany(line => GetEnabledPoints(line)).ToList();
        var top = orderedLines.First(line => line.Blocks > 0).LineIndex;
        var bottom = orderedLines.Last(line => line.Blocks > 0).LineIndex;
        // Bit i stands for column 21 - i, so the grid is mirrored. With bits 2 to 4 set, right is
        // 22 - 2 = 20 and left is 22 - 4 - 1 = 17, which covers columns 17 to 19 with right
        // exclusive.
        var right = GridColumns - rawPoints.Min();
        var left = GridColumns - rawPoints.Max() - 1;
        // bottom + 1 makes the bottom edge exclusive, like the right edge.
        var mask = new IAlarmArea(lines.Key, left, top, right, bottom + 1, GridColumns, GridRows, 50, false);
        return mask;
    }

    private static IEnumerable<int> GetEnabledPoints(MotionDetectLine line)
    {
        var enabledPoints = new List<int>();
        for (var i = 0; i < GridColumns; i++)
        {
            // Only bits 0 to 21 are tested, so higher bits of the mask are ignored. i never
            // reaches the sign bit, so rowValue > 0 is a valid test.
            var rowMask = 1 << i;
            var rowValue = line.Blocks & rowMask;
            if (rowValue > 0)
            {
                enabledPoints.Add(i);
            }
        }
        return enabledPoints;
    }
}

/// <summary>
/// Holds one parsed Region line: its window index, row index and row bit mask, all read-only.
/// </summary>
class MotionDetectLine
{
    private readonly int _areaIndex;
    private readonly int _lineIndex;
    private readonly int _blocks;

    public int AreaIndex => _areaIndex;

    public int LineIndex => _lineIndex;

    public int Blocks => _blocks;

    public MotionDetectLine(int areaIndex, int lineIndex, int blocks)
    {
        _areaIndex = areaIndex;
        _lineIndex = lineIndex;
        _blocks = blocks;
    }
}

/// <summary>
/// Target of ParseRegionIds' deserialization, in which the JSON id array maps to Ids and RegionName
/// maps to RegionNames.
/// </summary>
public class MotionRegionInfo
{
    [JsonProperty("id")]
    public int[] Ids { get; set; }

    [JsonProperty("RegionName")]
    public string[] RegionNames { get; set; }
}
