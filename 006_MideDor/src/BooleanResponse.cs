/*
 * Adds the boolean "result" field of an RPC reply to the session message.
 */
using Newtonsoft.Json;

public class BooleanResponse : SessionMessage
{
    private bool _result;

    [JsonProperty("result")]
    public bool Result
    {
        get => _result;
        set => _result = value;
    }
}
