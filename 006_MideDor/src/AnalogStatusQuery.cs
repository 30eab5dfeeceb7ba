/*
 * Fetches a device's analog channel status XML over HTTP and parses it into a video-present flag
 * per channel. GetAllCamerasStatusesString caches each reply per address for one second in a
 * static dictionary guarded by a lock. Callers for the same device within that window therefore
 * share one request. The parsing methods work only on the returned string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using System.Xml.Linq;

class AnalogStatusQuery
{
    #region Nested
    class CameraStatusCache
    {
        private string _lastCameraStatus;
        private DateTime _lastCameraStatusRequestTime;

        public string Payload
        {
            get { return _lastCameraStatus; }
            set { _lastCameraStatus = value; }
        }
        public DateTime CachedAt
        {
            get { return _lastCameraStatusRequestTime; }
            set { _lastCameraStatusRequestTime = value; }
        }
    }
    #endregion
    #region Constants
    private const int cameraCacheTimeInMs = 1000; //Максимум раз в столько милисекунд можно запросить статус аналоговых камер статус аналоговых камер
    private const string queryPath = "/ISAPI/ContentMgmt/InputProxy/analogchanstatus";
    #endregion
    #region Static Data
    /// <summary>
    /// Keyed by connection address; entries are overwritten on refresh and never removed.
    /// </summary>
    private static readonly Dictionary<string, CameraStatusCache> cachesDictionary = new Dictionary<string, CameraStatusCache>();
    private static readonly object cacheSyncRoot = new object();
    private static readonly HttpResponseReader HttpCgiClient = new HttpResponseReader();
    #endregion

    public static string GetAllCamerasStatusesString(ConnectionParameters conParams)
    {
        // The lock is held during the HTTP request too, so concurrent callers for any address wait
        // on one another.
        lock (cacheSyncRoot)
        {
            CameraStatusCache cache;
            string address = conParams.Address;
            if (cachesDictionary.TryGetValue(address, out cache))
            {
                var timeInterval = DateTime.UtcNow - cache.CachedAt;
                // Example: data cached at t and requested at t+0.6 s comes from the cache, while a
                // request at t+1.2 s fetches again. UTC keeps local clock changes out of the age
                // check.
                if (timeInterval < TimeSpan.FromMilliseconds(cameraCacheTimeInMs))
                {
                    return cache.Payload;
                }
            }
            // If this request throws, the older cache entry stays in place and nothing is stored.
            string result = CgiRequestExecutor.ExecuteGetRequest(HttpCgiClient, conParams, queryPath);

            cachesDictionary[address] = new CameraStatusCache { Payload = result, CachedAt = DateTime.UtcNow };
            return result;
        }

    }

    public static Dictionary<int, bool> ParseAnalogStatuses(string xmlString)
    {
        XDocument doc = XDocument.Parse(xmlString);
        var ns = doc.Root.GetDefaultNamespace();
        var items = doc.Descendants(ns + "AnalogInputProxyChannel");
        var dictionary = new Dictionary<int, bool>();

        foreach (var element in items)
        {
            var idElement = element.Descendants(ns + "id").FirstOrDefault();
            var analogVideoStatus = element.Descendants(ns + "AnalogVideoStatus").FirstOrDefault();

            // Channels lacking an id or a status element are skipped.
            if (idElement != null && analogVideoStatus != null)
            {
                int camNum = int.Parse(idElement.Value);
                bool status = bool.Parse(analogVideoStatus.Value);
                // Add throws on a duplicate id, and bool.Parse accepts only true or false, in any
                // case.
                dictionary.Add(camNum, status);
            }
        }

        return dictionary;
    }

    public static bool IsAnalogVideoActive(string xmlString, int camNum)
    {
        Dictionary<int, bool> statusesDictionary = ParseAnalogStatuses(xmlString);
        // The indexer throws KeyNotFoundException when camNum is not in the reply.
        return statusesDictionary[camNum];
    }
}
