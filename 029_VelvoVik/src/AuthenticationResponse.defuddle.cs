/*
 * Maps the token endpoint's JSON reply; obtaining a token reads only AccessToken.
 */
using Newtonsoft.Json;

internal class TokenResponse
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("token_type")]
    public string TokenType { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }

    [JsonProperty("expiry_datetime")]
    public string ExpiryDatetime { get; set; }
}
