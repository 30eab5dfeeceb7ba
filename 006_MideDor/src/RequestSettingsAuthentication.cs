/// <summary>
/// EnableAuthentication for RequestSettings (called by JsonPtzController): with false the request goes out
/// anonymous (WebRequestFactory sets up authentication only for non-null credentials).
/// </summary>
internal static class RequestSettingsAuthentication
{
    public static void EnableAuthentication(this RequestSettings settings, bool enable)
    {
        if (!enable)
            settings.Credentials = null;
    }
}
