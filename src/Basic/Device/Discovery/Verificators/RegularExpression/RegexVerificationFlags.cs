using Basic.Device;

using System;





using Basic.Device.RegularExpression;


using Basic.Device.Discovery;

namespace Basic.Device.Discovery.Verificators.RegularExpression
{
  /// <summary>
  /// Bit flags that combine with |. For example, 3 = ForbidUsingAdditionalParameters |
  /// StrongCheckingOnly.
  /// </summary>
  [System.FlagsAttribute]
  public enum RegexVerificationFlags
  {
    None = 0,
    ForbidUsingAdditionalParameters = 1,
    StrongCheckingOnly = 2,
    BrandVerificationOnly = 4,
    // The Dynacolor plug-in's (006 Dynacolor_DevType_Plugin.cs) flag for its ONVIF verificator; nothing reads it or fixes a bit.
    AnyAttributeMatched = 8,
    // SeeCom's (006 SeeComPlugin.cs) flag for its regex verificator; nothing reads it or fixes a bit.
    MatchModeLogicalAndWithoutNegation = 16,
    // The Hillo plug-in's (006 HilloPlugin.cs) flag for its ONVIF verificator, whose regex is case-insensitive itself; nothing reads it or fixes a bit.
    IgnoreCase = 32,
    // IDIS's (006 IdisCameraPlugin) flag for its ONVIF verificator: the model name only is checked; nothing reads it.
    ModelOnly = 64,
    // FLIR's (006 FlirPlugin.cs) flag for its regex verificator: the found device's model is filled in; nothing reads it.
    FillDevModelProperty = 128,
    // ACTi's (006 ActiPlugin) flag for its UPnP regex verificator: the regex is matched against the NetBIOS name; nothing reads it.
    NetBiosName = 256,
    // Berger's (006 BergerPlugin.cs) flag for its ONVIF verificator, whose regexes are matched in the device's vendor data; nothing reads it.
    Vendor = 512,
    // Melnonex's (006 MelnonexPlugin.cs) flag for its HCVI-Series ONVIF verificator: the second regex is matched in the product name; nothing reads it.
    CheckProductName = 1024,
    // iCAM's (006 IcamDevicePlugin.cs) flag for its ONVIF verificator: the first found device that matches is taken; nothing reads it.
    FindFirst = 2048,
    // The Verint plug-in's (006 MacroscopPlugin7.cs) flag for its UPnP regex verificator: the regexes are matched against the model name; nothing reads it.
    ModelName = 4096,
    // EtroVision's (006 EtroVisionPlugin.cs) flag for its UPnP regex verificator: a reply whose model does not match is rejected; nothing reads it.
    ModelRequired = 8192,
    // Mobotix's (006 MobotixPlugin.3.cs) flag for its UPnP regex discovery kit; nothing reads it: the next free bit.
    QueryAll_Request = 16384,
    // The LG L-series plug-in's (006 Plugin_LG.cs) flag for its DNS-SD and ONVIF verificators (both regexes, brand and
    // series, checked); nothing reads it: the next free bit.
    All = 32768,
    // GTvs's (006 MideDor.DevCon.Constructs.cs) flag for its ONVIF verificator: the model regex is matched against the device's addresses (Xaddrs); nothing reads it.
    Xaddrs = 65536,
    // SpezVision's (006 SpezVisionPlugin.cs) flag for its SVI-x4xx regex verificator (the regex is not anchored); nothing reads it: the next free bit.
    NotAnchor = 131072,
    // The Torvizo plug-in's (006 MacroscopPlugin2.cs) flag for its X-series ONVIF verificator (the service's status checked too); nothing reads it: the next free bit.
    VerifyServiceStatus = 262144,
    // The OMNY plug-in's (006 MacroscopPlugin22.cs) flag for its two ONVIF verificators (brand and model, or brand and "OMNY_NVR"); nothing reads it: the next free bit.
    Last = 524288,
    // The older GeoVision plug-in's (006 GeoVisionPlugin.cs) flag for its PTZ ONVIF verificator (the kit's admin/admin login checked too); nothing reads it: the next free bit.
    ValidateLogin = 1048576,
    // The GarvoLix IPC1xS's (006 CameraDevicePlugin3.cs) flag for its UPnP regex verificator (the model matched on the host or IP exactly); nothing reads it: the next free bit.
    ExactHostOrIp = 2097152
  }
}
