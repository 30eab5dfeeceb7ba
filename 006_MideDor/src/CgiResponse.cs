/*
 * Maps a JSON reply's "error" flag and "id" string onto properties.
 */
using Newtonsoft.Json;

internal class CgiResponse
{
    [JsonProperty("error")]
    public bool Error { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

}
