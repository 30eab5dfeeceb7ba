/*
 * Holds the JSON reply of the login and session-save requests: Json.NET fills HasError from
 * "error" and SessionId from "id", and absent fields stay false or null.
 */
using Gardalor;
using Basic.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class LoginResponse
{
    private bool hasError;

    private string sessionId;

    [JsonProperty(PropertyName = "error")]
    public bool HasError
    {
        get
        {
            return hasError;
        }
        set
        {
            hasError = value;
        }
    }

    [JsonProperty(PropertyName = "id")]
    public string SessionId
    {
        get
        {
            return sessionId;
        }
        set
        {
            sessionId = value;
        }
    }
}
