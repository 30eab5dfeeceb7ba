/*
 * Plain JSON data shapes mapped by Newtonsoft.Json attributes to camel-case fields; SafeMark nests
 * a UserInfo.
 */
using Newtonsoft.Json;

internal class UserInfo
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

internal class SafeMark
{
    [JsonProperty("userId")]
    public int UserId { get; set; }

    [JsonProperty("markedSafeBy")]
    public UserInfo MarkedSafeBy { get; set; }
}

internal class MusterMark
{
    [JsonProperty("userId")]
    public int UserId { get; set; }

    /// <summary>
    /// Held as a raw string, so deserialization does no date parsing or format check.
    /// </summary>
    [JsonProperty("musteredAt")]
    public string MusteredAt { get; set; }
}
