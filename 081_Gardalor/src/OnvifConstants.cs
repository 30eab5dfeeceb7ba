/*
 * Shared literals for the ONVIF server: service URL paths, the fixed login name, a vendor name,
 * and the two SOAP 1.2 message versions used for hosts with and without WS-Addressing.
 */
using System.ServiceModel.Channels;

internal static class OnvifConstants
{
    public const string AnyAddress = "0.0.0.0";
    /// <summary>
    /// An ISO 8601 duration of zero seconds.
    /// </summary>
    public const string ZeroTimeout = "PT0S";
    public const string ServerName = "ONVIF Server";
    /// <summary>
    /// OnvifAuthorizator.IsOnvifUser compares against its own "onvif" literal, not this constant.
    /// </summary>
    public const string OnvifUserName = "onvif";
    public const string DeviceServicePath = "/onvif/device_service";
    public const string MediaServicePath = "/onvif/media";
    public const string Media2ServicePath = "/onvif/media2";
    public const string EventsServicePath = "/onvif/events";
    public const string AnalyticsDeviceServicePath = "/onvif/analytics_device";
    public const string AnalyticsServicePath = "/onvif/analytics";
    public const string ReceiverServicePath = "/onvif/receiver";
    public const string AuthPath = "auth";
    public const string VendorName = "Brirarel";

    public static readonly MessageVersion Soap12WsAddressing10Version = MessageVersion.Soap12WSAddressing10;
    public static readonly MessageVersion Soap12Version = MessageVersion.Soap12;
}
