/*
 * JSON shapes for an item with id and name, and a container holding a list of such items.
 */
using Newtonsoft.Json;

internal class OnvifNamedItem
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

internal class NamedItemContainer
{
    public System.Collections.Generic.List<OnvifNamedItem> Items
    {
        get;
        set;
    }
}
