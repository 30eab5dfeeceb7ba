/*
 * Deserialization target for the token endpoint's JSON reply; TokenRequests reads only
 * AccessToken.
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
	/// <summary>
	/// The expiry stays as raw text and is never parsed into a date.
	/// </summary>
	[JsonProperty("expiry_datetime")]
	public string ExpiryDatetime { get; set; }
}
