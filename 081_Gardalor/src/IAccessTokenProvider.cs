/// <summary>
/// Supplies an access token as a string whenever it is asked.
/// </summary>
internal interface IAccessTokenProvider
{
  string GetAccessToken();
}
