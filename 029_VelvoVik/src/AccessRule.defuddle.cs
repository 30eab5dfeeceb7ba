/*
 * Holds a name and integer id read from the JSON "name" and "id" keys.
 */
using Newtonsoft.Json;

internal class NamedItem
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("id")]
    public int Id { get; set; }
}
