// SetUseCredentials, as the 006 drivers call it on a RequestSettings (MjpegStream2, RelayOutputController): whether the
// request carries the camera's login. A RequestSettings made from ConnectionParameters always carries it, so true keeps
// it and false drops it.
// AddToHeaders and SetTimeout, as CameraCgiSession calls them: AddToHeaders("ISPN=<id>") adds a cookie to the request's
// Cookie header (after those already there, "; " between), SetTimeout(true) gives the request the long timeout that
// WebRequestFactory gives a narrow link (45 s instead of 15 s).
// SetNarrow and SetCredentials, as BersanDeviceClient calls them: its IsNarrow and Credentials (its SetCookie is RequestSettings' own).
public static class RequestSettingsExtensions
{
    public static void SetUseCredentials(this RequestSettings settings, bool useCredentials)
    {
        if (!useCredentials)
            settings.Credentials = null;
    }

    public static void AddToHeaders(this RequestSettings settings, string cookie)
    {
        settings.Cookie = string.IsNullOrEmpty(settings.Cookie) ? cookie : settings.Cookie + "; " + cookie;
    }

    public static void SetTimeout(this RequestSettings settings, bool longTimeout)
    {
        settings.IsNarrow = longTimeout;
    }

    public static void SetNarrow(this RequestSettings settings, bool isNarrow)
    {
        settings.IsNarrow = isNarrow;
    }

    // AddHeader, as SurveonCameraClient calls it with "loginUser=<login>; sessionId=<id>": the cookie the request carries
    // (RequestSettings.SetCookie, which IpCardDigitalOutputs calls, does the same).
    public static void AddHeader(this RequestSettings settings, string cookie)
    {
        settings.Cookie = cookie;
    }

    public static void SetCredentials(this RequestSettings settings, System.Net.NetworkCredential credentials)
    {
        settings.Credentials = credentials;
    }

    // UpdateHttpParametersString, as the LTV T series' camera clients call it with "ipcamera=test" (LtvCameraClient, the
    // out MideDor.3.cs's CameraClient): the parameters appended to the request's query ("&" after a query already there,
    // as CameraPageClient's DigestHttpClient appends them).
    public static void UpdateHttpParametersString(this RequestSettings settings, string parameters)
    {
        if (string.IsNullOrEmpty(parameters))
            return;
        int q = settings.Address.IndexOf('?');
        settings.Address += q < 0 ? "?" + parameters : (q == settings.Address.Length - 1 ? parameters : "&" + parameters);
    }
}
