/*
 * Maps the JSON login reply onto two properties: the "error" flag and the "id" string, which is
 * kept as the session identifier.
 */
using Newtonsoft.Json;

internal class LoginResponse
{
    private bool _error;
    private string _session;

    [JsonProperty("error")]
    public bool Error
    {
        get { return _error; }
        set { _error = value; }
    }

    [JsonProperty("id")]
    public string SessionId
    {
        get { return _session; }
        set { _session = value; }
    }
}
