/*
 * JSON reply carrying a list of archive fragments in aaData plus two record counts, mapped by
 * Newtonsoft.Json property names. Echo is nullable, so a missing or null sEcho leaves it null.
 */
using Newtonsoft.Json;

namespace MideDor.MimeNo.Milesight.Models.MS_C2972_xxx.Archive.DataObjects
{
    class ArchiveFragmentsResponse
    {
        [JsonProperty("sEcho")]
        public long? Echo { get; set; }

        [JsonProperty("iTotalRecords")]
        public long TotalRecords { get; set; }

        [JsonProperty("iTotalDisplayRecords")]
        public long TotalDisplayRecords { get; set; }

        [JsonProperty("aaData")]
        public System.Collections.Generic.List<ArchiveFragmentParameters> Data { get; set; }
    }
}
