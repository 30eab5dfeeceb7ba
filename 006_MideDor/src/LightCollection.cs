/*
 * Json.NET shape of a data object whose items array becomes a LightStatus list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal class LightCollection
{
    #region properties

    [JsonProperty("items")]
    public List<LightStatus> Items { get; set; }

    #endregion //properties
}
