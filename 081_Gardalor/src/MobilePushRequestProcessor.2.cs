/*
 * Handles the authenticated mobilepush request. It requires the mode, token, id, devicename and os
 * query parameters, then builds a device description of the matching platform type carrying the
 * caller's user name. That description goes to IMobilePushService to subscribe, unsubscribe or
 * check the device. The outcome is written back as True or False through SendBadRequest.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;
using Gardalor.MobilePush;

/// <summary>
/// Регистрация устройства для получения push-уведомлений
/// </summary> 
[RawRequestProcessorRegInfo(RequestName = "mobilepush", RequestProcessorType = typeof(MobilePushRequestProcessor), NeedAuth = true)]
class MobilePushRequestProcessor : SiteRequestProcessor
{
  readonly IMobilePushService _mobilePush;

  const string SubscribeMessage = "SubscribeDevice";
  const string UnsubscribeMessage = "UnsubscribeDevice";
  const string IsDeviceSubscribedMessage = "IsDeviceSubscribed";

  public MobilePushRequestProcessor(PlatformServicesProvider platformServicesProvider, IMobilePushService mobilePush, IServerSettingsCache serverSettingsCache)
    : base(platformServicesProvider, serverSettingsCache)
  {
    _mobilePush = mobilePush;
  }
  
  /// <summary>
  /// A missing parameter sends a reply naming it and returns false, so ProcessRequest stops at the
  /// first false; a present but empty value still counts as found.
  /// </summary>
  private bool TryGetArgument(string name, out string value)
  {
    value = string.Empty;
    if (!QueryParameters.ContainsKey(name))
    {
      SendBadRequest(string.Format("Can't parse {0} parameter", name));
      return false;
    }

    value = QueryParameters[name];

    return true;
  }

  public override void ProcessRequest()
  {
    string mode;
    if (!TryGetArgument("mode", out mode))
    {
      return;
    }

    string token;
    if (!TryGetArgument("token", out token))
    {
      return;
    }

    string id;
    if (!TryGetArgument("id", out id))
    {
      return;
    }

    string name;
    if (!TryGetArgument("devicename", out name))
    {
      return;
    }

    string osType;
    if (!TryGetArgument("os", out osType))
    {
      return;
    }

    // All input comes from the query string, so the request body is closed unread.
    HttpRequestContext.InputStream.Close();
    
    MobilePushDeviceInfo deviceInfo;
    
    // OS matching ignores case, so IOS and ios both choose the Apple type, and iosdebug chooses
    // the debug Apple type.
    if (osType.ToLowerInvariant() == "ios")
    {
      deviceInfo = new MobilePushAppleDeviceInfo();
    }
    else if (osType.ToLowerInvariant() == "android")
    {
      deviceInfo = new MobilePushAndroidDeviceInfo();
    }
    else if (osType.ToLowerInvariant() == "iosdebug")
    {
      deviceInfo = new MobilePushDebugAppleDeviceInfo();
    }
    else
    {
      SendBadRequest("Unsupported mobile OS");
      return;
    }

    deviceInfo.DeviceId = id;
    deviceInfo.DeviceName = name;
    deviceInfo.Token = token;
    deviceInfo.UserName = ChannelAccessContext.UserName;

    bool succeded = false;
    // Mode is matched case-sensitively; an unknown mode leaves succeded false and reports False
    // without calling the service.
    switch (mode)
    {
      case SubscribeMessage:
        succeded = _mobilePush.SubscribeDevice(deviceInfo);
        break;
      case UnsubscribeMessage:
        succeded = _mobilePush.UnsubscribeDevice(deviceInfo);
        break;
      case IsDeviceSubscribedMessage:
        succeded = _mobilePush.IsDeviceSubscribed(deviceInfo);
        break;
    }

    SendBadRequest(succeded.ToString());
  }
}
