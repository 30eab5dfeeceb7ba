/*
 * Handles the authenticated "mobilepush" raw request by reading five required parameters, building
 * a device record for the named mobile OS, and then subscribing, unsubscribing or checking that
 * device through the mobile push service. The response body is the service result as "True" or
 * "False". A missing parameter yields 400 and an unknown OS yields 403.
 */
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;
using Gardalor.MobilePush;

[RawRequestProcessorRegInfo(RequestName = "mobilepush", NeedLicense = false, NeedAuth = true,
    RequestProcessorType = typeof(MobilePushRequestProcessor))]
internal class MobilePushRequestProcessor : RawRequestProcessorBase
{
    private const string SubscribeDevice = "SubscribeDevice";
    private const string UnsubscribeDevice = "UnsubscribeDevice";
    private const string IsDeviceSubscribed = "IsDeviceSubscribed";
    private readonly Gardalor.MobilePush.IMobilePushService _mobilePush;

    public MobilePushRequestProcessor(PlatformServicesProvider platformServicesProvider,
        Gardalor.MobilePush.IMobilePushService mobilePush, IServerSettingsCache serverSettingsCache,
        VideoServerProvider videoServerProvider)
        : base(platformServicesProvider, serverSettingsCache, videoServerProvider)
    {
        _mobilePush = mobilePush;
    }

    /// <summary>
    /// Looks the name up in GetParameters and, when it is absent, has already sent a 400 response,
    /// so callers must return at once on false. A parameter that is present with an empty value
    /// passes.
    /// </summary>
    private bool ParseParamValue(string paramName, out string paramValue)
    {
        paramValue = string.Empty;
        if (!GetParameters().ContainsKey(paramName))
        {
            SendResponse(HttpStatusCode.BadRequest, $"Can't parse {paramName} parameter");
            return false;
        }

        paramValue = GetParameters()[paramName];
        return true;
    }

    public override void ProcessRequest()
    {
        // Parameters are checked in this order, so only the first missing one is reported; a
        // request lacking both token and os gets the token error.
        if (!ParseParamValue("mode", out string requestMode))
        {
            return;
        }

        if (!ParseParamValue("token", out string token))
        {
            return;
        }

        if (!ParseParamValue("id", out string subscriberId))
        {
            return;
        }

        if (!ParseParamValue("devicename", out string deviceName))
        {
            return;
        }

        if (!ParseParamValue("os", out string deviceType))
        {
            return;
        }

        GetRequest().GetInputStream().Close();
        MobilePushDeviceInfo deviceInfo;
        // The OS match ignores case, so "iOS" and "IOS" both select the Apple device record.
        if (deviceType.ToLowerInvariant() == "ios")
        {
            deviceInfo = new MobilePushAppleDeviceInfo();
        }
        else if (deviceType.ToLowerInvariant() == "android")
        {
            deviceInfo = new MobilePushAndroidDeviceInfo();
        }
        else if (deviceType.ToLowerInvariant() == "iosdebug")
        {
            deviceInfo = new MobilePushDebugAppleDeviceInfo();
        }
        else
        {
            SendResponse(HttpStatusCode.Forbidden, "Unsupported mobile OS");
            return;
        }

        deviceInfo.DeviceId = subscriberId;
        deviceInfo.DeviceName = deviceName;
        deviceInfo.Token = token;
        // The user name comes from the request's authentication, not from the query parameters.
        deviceInfo.UserName = GetAuthInfo().UserName;
        bool result = false;
        // Mode is matched case-sensitively; an unmatched mode calls no service method and still
        // replies 200 with "False".
        switch (requestMode)
        {
            case SubscribeDevice:
                result = _mobilePush.SubscribeDevice(deviceInfo);
                break;
            case UnsubscribeDevice:
                result = _mobilePush.UnsubscribeDevice(deviceInfo);
                break;
            case IsDeviceSubscribed:
                result = _mobilePush.IsDeviceSubscribed(deviceInfo);
                break;
        }

        SendResponse(HttpStatusCode.OK, result.ToString());
    }
}
