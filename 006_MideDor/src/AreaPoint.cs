/*
 * Camera point as integers scaled by CoordinateScale to represent fractions.
 */
using Newtonsoft.Json;

internal class AreaPoint
{
    public const int CoordinateScale = 10000;

    [JsonProperty("X")]
    public int X { get; set; }

    [JsonProperty("Y")]
    public int Y { get; set; }
}
