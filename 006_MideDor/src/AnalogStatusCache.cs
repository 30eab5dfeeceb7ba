/*
 * Fetches the analog video status of all channels of a recorder over ISAPI. The raw XML reply is
 * cached per device address for one second, so streams polling the same device share one HTTP
 * request. GetAllCamerasStatusesString holds a single static lock across both the cache lookup and
 * the GET, so callers for different addresses also wait on each other. ParseAnalogVideoStatuses
 * turns the reply into a map from channel id to signal state, and GetAnalogVideoStatus reads one
 * channel from that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Получение статуса аналоговой камеры от регистратора через ISAPI
/// </summary>
class AnalogStatusCache
{
    /// <summary>
    /// Получение статусов камер не чаще, чем 1 запрос в 1000 мс
    /// </summary>
    private const int GettingStatusTimeoutMilliseconds = 1000;
    /// <summary>
    /// ISAPI запрос, выдающий статусы камеры, подключены (true)/отключены(false)
    /// </summary>
    private const string IsapiRequestStringForGettingAnalogCamerasStatus =
        "/ISAPI/ContentMgmt/InputProxy/analogchanstatus";

    /// <summary>
    /// Keyed by device address, each entry holds the reply with its UTC fetch time; entries are
    /// replaced but never removed.
    /// </summary>
    private static readonly Dictionary<String, CacheEntry>
        _addressAnalogCameraStatusStates = new Dictionary<string, CacheEntry>();
    private static readonly object GetAllCamerasStatusesStringLockObject = new object();
    private static readonly HttpRequester RequestExecutor = new HttpRequester();

    public static string GetAllCamerasStatusesString(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        lock (GetAllCamerasStatusesStringLockObject)
        {
            CacheEntry state;
            string addr = conParams.Address;
            if (_addressAnalogCameraStatusStates.TryGetValue(addr, out state))
            {
                // Возвращаем предыдущий результат, если он не устарел
                TimeSpan delay = DateTime.UtcNow - state.IsapiAnalogCameraStatusString_Time;
                // A reply fetched 400 ms ago is reused, while one 1000 ms old or older triggers a
                // new request; if that request throws, the old entry stays as it was.
                if (delay < TimeSpan.FromMilliseconds(GettingStatusTimeoutMilliseconds))
                    return state.Status;
            }

            string res = CameraCommandSender.ExecuteGetRequest(
                RequestExecutor, conParams, IsapiRequestStringForGettingAnalogCamerasStatus);

            // Сохраняем результат и возвращаем его
            _addressAnalogCameraStatusStates[addr] = new CacheEntry()
            {
                Status = res,
                IsapiAnalogCameraStatusString_Time = DateTime.UtcNow
            };
            return res;
        }
    }

    public static Dictionary<int, bool> ParseAnalogVideoStatuses(string isapiAnalogCameraStatusesString)
    {
        var document = XDocument.Parse(isapiAnalogCameraStatusesString);
        XNamespace defaultNamespace = document.Root.GetDefaultNamespace();

        IEnumerable<XElement> innerElements =
            document.Descendants(defaultNamespace + "AnalogInputProxyChannel");

        var res = new Dictionary<Int32, Boolean>();
        foreach (var item in innerElements)
        {
            var xId = item.Descendants(defaultNamespace + "id").FirstOrDefault();
            var xStatus = item.Descendants(defaultNamespace + "AnalogVideoStatus").FirstOrDefault();
            // Channels lacking id or AnalogVideoStatus are skipped. A non-numeric id or a status
            // that is not a boolean makes parsing throw, and a repeated id makes Add throw.
            if (xId != null && xStatus != null)
            {
                int id = Int32.Parse(xId.Value);
                bool video_is_ok = Boolean.Parse(xStatus.Value);
                res.Add(id, video_is_ok);
            }
        }
        return res;
    }

    public static bool GetAnalogVideoStatus(string isapiAnalogCameraStatusesString, int channelNumber)
    {
        Dictionary<Int32, Boolean> res = ParseAnalogVideoStatuses(isapiAnalogCameraStatusesString);
        // The indexer throws KeyNotFoundException when the reply has no entry for channelNumber.
        return res[channelNumber];
    }

    private class CacheEntry
    {
        private string _isapiAnalogCameraStatusString;
        private DateTime _isapiAnalogCameraStatusString_Time;

        public string Status
        {
            get { return _isapiAnalogCameraStatusString; }
            set { _isapiAnalogCameraStatusString = value; }
        }

        public DateTime IsapiAnalogCameraStatusString_Time
        {
            get { return _isapiAnalogCameraStatusString_Time; }
            set { _isapiAnalogCameraStatusString_Time = value; }
        }
    }
}
