/*
 * Reads the status object in a BioStar reply body and turns any nonzero code into an exception.
 */
using System.Net.Http;
using Newtonsoft.Json;


#region Newtonsoft.Json messages

class BiostarApiResponse
{
    [JsonProperty("Response")]
    public ResponseStatus Response { get; set; }
}

class ResponseStatus
{
    [JsonProperty("code")]
    public int Code { get; set; }

    [JsonProperty("link")]
    public string Link { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
}
#endregion


class ResponseChecker
{
    public static void ValidateResponse(string content)
    {
        // A null or empty body passes without any check.
        if (string.IsNullOrEmpty(content))
            return;

        var result = JsonConvert.DeserializeObject<BiostarApiResponse>(content);

        var wrongSubscription = 101;
        // Tested before the general nonzero check, so code 101 raises LoginSessionException rather
        // than WebSocketFailure.
        if (result.Response.Code == wrongSubscription)
        {
            throw new LoginSessionException(result.Response.Message);
        }

        var noError = 0;
        if (result.Response.Code != noError)
        {
            throw new WebSocketFailure(result.Response.Message);
        }
    }
}
