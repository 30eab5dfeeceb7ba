using Newtonsoft.Json;

namespace MideDor.DevCon.Uniview.Models.UniviewCam.Analysts.CommonDto.JsonResponse
{
    /// <summary>
    /// The camera's LAPI answer: {"Response": {..., "Data": ...}}, the envelope the other Uniview readers
    /// take apart by "Response.Data"; T is the shape of Data.
    /// </summary>
    internal class UniviewApiJson<T>
    {
        [JsonProperty("Response")]
        public UniviewApiResponse<T> Response { get; set; }
    }

    internal class UniviewApiResponse<T>
    {
        [JsonProperty("Data")]
        public T Data { get; set; }
    }
}
