// SetUseCredentials, as the 006 drivers call it on a RequestSettings (MjpegStream2, RelayOutputController): whether the
// request carries the camera's login. A RequestSettings made from ConnectionParameters always carries it, so true keeps
// it and false drops it.
public static class RequestSettingsExtensions
{
    public static void SetUseCredentials(this RequestSettings settings, bool useCredentials)
    {
        if (!useCredentials)
            settings.Credentials = null;
    }

    // AddHeader/SetCookie, as SurveonCameraClient and IpCardDigitalOutputs call them with "loginUser=<login>; sessionId=<id>":
    // the cookie the request carries.
    public static void AddHeader(this RequestSettings settings, string cookie)
    {
        settings.Cookie = cookie;
    }

    public static void SetCookie(this RequestSettings settings, string cookie)
    {
        settings.Cookie = cookie;
    }
}
