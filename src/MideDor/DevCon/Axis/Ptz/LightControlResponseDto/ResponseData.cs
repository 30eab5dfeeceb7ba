/*
 * Holds the reply's items array, with one LedItems per light.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MideDor.DevCon.Axis.Ptz.LightControlResponseDto
{
    internal class ResponseData
    {
        [JsonProperty("items")] public List<LedItems> Items { get; set; }
    }
}
