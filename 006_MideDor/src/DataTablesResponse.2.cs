/*
 * JSON shape for a paged table response, deserialized with Newtonsoft.Json: echo value, total and
 * filtered counts, and archive fragment parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MideDor.DevCon.Milesight.Models.MS_C2972_xxx.Archive.DataObjects;

internal class DataTablesResponse
{
    [JsonProperty("sEcho")] public long? Echo { get; set; }

    [JsonProperty("iTotalRecords")] public long TotalRecords { get; set; }

    [JsonProperty("iTotalDisplayRecords")] public long TotalDisplayRecords { get; set; }

    [JsonProperty("aaData")] public List<ArchiveFragmentParameters> Data { get; set; }
}
