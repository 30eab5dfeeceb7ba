/*
 * Removes devices that the push service reports as inactive from the shared device registry. A
 * pass runs once when Execute is called and then each time a daily timer fires. If the registry
 * holds devices, the pass asks the push HTTP client for inactive Android devices and then inactive
 * Apple devices. It deserializes each XML reply into a token list and calls RemoveDevice once per
 * token. Dispose undoes Execute by stopping, detaching and releasing the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using Gardalor;
using Gardalor.MobilePush;

/// <summary>
/// Класс, отвечающий за ежедневную проверку неактивных устройств
/// </summary>
public class InactiveDeviceSweeper : IDisposableService, IService, IDisposable {
    /// <summary>
    /// 24 h × 3600 s × 1000 ms, used as the timer interval, so passes after the first repeat
    /// roughly once a day.
    /// </summary>
    private const int DayInMilliseconds = 86400000;
    private readonly System.Timers.Timer _timer;
    private readonly IMobilePushDeviceRegistry _deviceRegistry;

    public InactiveDeviceSweeper(IMobilePushDeviceRegistry deviceRegistry) {
        _deviceRegistry = deviceRegistry;
        _timer = new System.Timers.Timer(DayInMilliseconds);
    }

    /// <summary>
    /// Subscribes before starting, then runs the first pass at once on the caller's thread. Later
    /// passes run in the Elapsed callback, which System.Timers.Timer raises on a thread-pool
    /// thread.
    /// </summary>
    public void Execute() {
        _timer.Elapsed += OnTimerElapsed;
        _timer.Start();
        HandleDevices();
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e) {
        HandleDevices();
    }

    private void HandleDevices() {
        var storedDevices = _deviceRegistry.MobilePushDevices;
        // A null or empty registry ends the pass before any HTTP request is made.
        if(storedDevices == null || !storedDevices.Any()) {
            return;
        }

        HandleAndroidDevices();
        HandleAppleDevices();
    }

    private void HandleAndroidDevices() {
        // GetDevicesTokens is called right here, so the HTTP request and parsing finish before the
        // loop starts. Select is lazy and builds each device info only when the foreach pulls it,
        // with only the token filled in.
        var inactiveDevices = GetDevicesTokens(MobilePushOs.Android).Select(token => {
            var inactiveDevice = new MobilePushAndroidDeviceInfo();
            inactiveDevice.Token = token;
            return inactiveDevice;
        });
        foreach(var inactiveDevice in inactiveDevices) {
            _deviceRegistry.RemoveDevice(inactiveDevice);
        }
    }

    private void HandleAppleDevices() {
        var inactiveDevices = GetDevicesTokens(MobilePushOs.Apple).Select(token => {
            var inactiveDevice = new MobilePushAppleDeviceInfo();
            inactiveDevice.Token = token;
            return inactiveDevice;
        });
        foreach(var inactiveDevice in inactiveDevices) {
            _deviceRegistry.RemoveDevice(inactiveDevice);
        }
    }

    private IEnumerable<string> GetDevicesTokens(MobilePushOs deviceOs) {
        var httpClient = new MobilePushHttpClient();
        var devicesTokens = new List<string>();
        var deviceXml = httpClient.GetInactiveDevices(deviceOs);
        // An empty reply skips deserialization and leaves the token list empty, so no removals
        // follow.
        if(deviceXml != string.Empty) {
            var storedDevices = DeserializeDevices(deviceXml);
            devicesTokens.AddRange(storedDevices.GetDeviceTokens());
        }

        return devicesTokens;
    }

    private InactiveDeviceList DeserializeDevices(string xml) {
        try {
            var xmlSerializer = new XmlSerializer(typeof(InactiveDeviceList));
            using(var stringReader = new StringReader(xml)) {
                return (InactiveDeviceList) xmlSerializer.Deserialize(stringReader);
            }
        } catch(Exception exception) {
            LoggerFactory.LogException(exception, "exception while deserialize inactive devices");
        }

        return new InactiveDeviceList();
    }

    /// <summary>
    /// Stops the timer, detaches the Elapsed handler and releases the timer.
    /// </summary>
    public void Dispose() {
        _timer.Stop();
        _timer.Elapsed -= OnTimerElapsed;
        _timer.Dispose();
    }
}
