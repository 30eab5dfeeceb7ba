/*
 * JSON model for a paged table reply: the short JSON names map to an optional echo counter, total
 * and displayed record counts, and the list of archive fragment parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MideDor.DevCon.Milesight.Models.MS_C2972_xxx.Archive.DataObjects;

class DataTablesResponse
{
    [JsonProperty("sEcho")]
    public long? Echo { get; set; }

    [JsonProperty("iTotalRecords")]
    public long TotalRecords { get; set; }

    [JsonProperty("iTotalDisplayRecords")]
    public long TotalDisplayRecords { get; set; }

    [JsonProperty("aaData")]
    public List<ArchiveFragmentParameters> Data { get; set; }
}
