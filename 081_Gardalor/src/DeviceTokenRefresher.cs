/*
 * Removes the devices that a web service reports as inactive from the push service's device list.
 * Shutdown subscribes the timer's Elapsed handler, starts the timer and runs one pass at once;
 * each later tick runs the same pass, and Dispose stops the timer. A pass asks for inactive
 * Android tokens and then inactive Apple tokens, reads each XML reply into a token list, and
 * removes one device per token.
 */
using System;
using System.Linq;
using System.Timers;
using Gardalor;
using Gardalor.MobilePush;

public class DeviceTokenRefresher : IService, IDisposable, IShutdownable
{
    private const int RefreshIntervalMs = 86400000;           // раз в день

    private readonly Timer timer;
    private readonly IMobilePushService mobilePushService;

    public DeviceTokenRefresher(IMobilePushService pushService)
    {
        mobilePushService = pushService;
        timer =
            new Timer(RefreshIntervalMs);
    }

    public void Shutdown()
    {
        timer.Elapsed +=
            OnTimerElapsed;
        timer.Start();
        RemoveInactiveDevices();
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        RemoveInactiveDevices();
    }

    private void RemoveInactiveDevices()
    {
        // With a null or empty device list, neither platform is queried and nothing is removed.
        if (mobilePushService.Devices == null ||
            !mobilePushService.Devices.Any())
            return;

        RemoveInactiveAndroidDevices();
        RemoveInactiveAppleDevices();
    }

    private void RemoveInactiveAndroidDevices()
    {
        // The device passed to RemoveDevice is built from the token alone, with no other field
        // set.
        foreach (MobilePushAndroidDeviceInfo device in GetInactiveTokens(
            MobilePushOs.Android).Select(
                token => new MobilePushAndroidDeviceInfo
                {
                    Token = token
                }))
            mobilePushService.RemoveDevice(device);
    }

    private void RemoveInactiveAppleDevices()
    {
        foreach (MobilePushAppleDeviceInfo device in GetInactiveTokens(
            MobilePushOs.IOs).Select(
                token => new MobilePushAppleDeviceInfo
                {
                    Token = token
                }))
            mobilePushService.RemoveDevice(device);
    }

    /// <summary>
    /// A new sender is made on each call. An empty response skips deserialization and gives an
    /// empty list, so no devices are removed for that platform.
    /// </summary>
    private System.Collections.Generic.IEnumerable<string> GetInactiveTokens(
        MobilePushOs os)
    {
        var sender = new MobilePushWebRequestSender();
        var tokens = new System.Collections.Generic.List<string>();
        string response = sender.GetInactiveDevices(os);
        if (response != string.Empty)
        {
            InactiveDevices inactiveDevices =
                DeserializeInactiveDevices(response);
            tokens.AddRange(inactiveDevices.GetTokens());
        }
        return tokens;
    }

    /// <summary>
    /// An XML error is logged and not rethrown, so a bad reply for one platform does not stop the
    /// other platform's pass.
    /// </summary>
    private InactiveDevices DeserializeInactiveDevices(string xml)
    {
        try
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(InactiveDevices));
            using (var reader = new System.IO.StringReader(xml))
            {
                return (InactiveDevices)serializer.Deserialize(reader);
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogErrorWithMessage(ex,
                "exception while deserialize inactive devices");
        }
        return new InactiveDevices();
    }

    public void Dispose()
    {
        timer.Stop();
    }
}
