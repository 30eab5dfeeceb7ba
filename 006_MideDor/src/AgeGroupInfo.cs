/*
 * A JSON pair of a numeric value and an age-group label.
 */
using Newtonsoft.Json;

internal class AgeGroupInfo
{
    [JsonProperty("value")]
    public long Value { get; set; }

    [JsonProperty("ageGroup")]
    public string AgeGroup { get; set; }
}
