/*
 * One page of device records, with the total count kept as a string beside the rows.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

class DevicePage
{
    [JsonProperty("total")]
    public string Total { get; set; }

    [JsonProperty("rows")]
    public List<Device2> Rows { get; set; }
}
