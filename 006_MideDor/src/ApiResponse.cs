/*
 * Envelope around each device API reply: a success flag and an untyped result that callers cast to
 * JObject.
 */
using Newtonsoft.Json;

class ApiResponse
{
    private bool _success;
    private object _result;

    [JsonProperty("success")]
    public bool Success { get { return _success; } set { _success = value; } }

    [JsonProperty("result")]
    public object Result { get { return _result; } set { _result = value; } }
}
