/*
 * Polls the camera's relay inputs over HTTP with Basic authentication and reports their levels
 * through OnInputSignalLevelChanged. GetRelayStates reads the reply line by line and pairs each
 * channel line with the alarmin.status line after it, giving a channel-to-level map. OpenStream
 * takes a first snapshot and reports every entry in it. PlaybackLoop then polls again every 400
 * ms, reports only entries that are new or changed against relayStates, and stops when
 * ClearSources clears isRunning or a poll returns no relays.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.CameraService;
using System.Net;
using Basic.Utils.Cgi;
using System.Threading;

/// <summary>
/// Реализация поддержки опроса реле в общем потоке данных камеры.
/// </summary>
public class AlarmInputStream : CameraStreamBase
{
    /// <summary>
    /// PlaybackLoop checks this flag on each pass instead of the cancellation token; ClearSources
    /// sets it to false to end the loop.
    /// </summary>
    private volatile bool isRunning;
    private Dictionary<int, int> relayStates = new Dictionary<int, int>(4);

    public AlarmInputStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }
    /// <summary>
    /// Получает данные о состоянии реле.
    /// </summary>
    /// <returns></returns>
    private Dictionary<int, int> GetRelayStates()
    {
        Dictionary<int, int> res = new Dictionary<int, int>();
        // The format string uses only argument 1, so the resulting text is just
        // "/goform/device?cmd=get" and the address argument is ignored.
        RequestSettings loginData = new RequestSettings(ConParams,
            string.Format("{1}", conParams.Address, "/goform/device?cmd=get"));
        loginData.AuthenticationType = WebRequestAuthenticationType.Basic;
        WebRequest request = WebRequestFactory.CreateGetRequest(loginData);
        try
        {
            var responseStream = request.GetResponse().GetResponseStream();
            using (var reader = new System.IO.StreamReader(responseStream, Encoding.UTF8))
            {
                string responseString;
                int reley_id = -1;
                while (!String.IsNullOrEmpty(responseString = reader.ReadLine()))
                {
                    // Example: the lines "channel=2" and then "alarmin.status=1" give res[2] = 1.
                    // The text after the first '=' must parse as an int; otherwise a
                    // FormatException leaves the method, with Abort still run.
                    if (responseString.IndexOf("channel",StringComparison.InvariantCultureIgnoreCase)!=-1) 
                        reley_id = int.Parse(responseString.Substring(responseString.IndexOf('=')+1)); 
                    else if (responseString.IndexOf("alarmin.status", StringComparison.InvariantCultureIgnoreCase)!=-1 && reley_id!=-1) {
                        
                        // A repeated channel makes Add throw. Resetting the id afterwards means a
                        // status line with no channel line before it is skipped.
                        res.Add(reley_id,int.Parse(responseString.Substring(responseString.IndexOf('=') + 1)));
                        reley_id = -1;
                    }
                }
            }
        }
        finally
        {
            request.Abort();
        }
        return res;
    }
    /// <summary>
    /// Инициирует запуск работы потока, позволяющего отслеживать
    /// состояние реле.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken ct)
    {
        isRunning = true;
        relayStates = GetRelayStates();
        // If the camera reports no relays, opening fails.
        if (relayStates.Count == 0) return false;
        foreach (var kvp in relayStates)
        {
            OnInputSignalLevelChanged(kvp.Key, kvp.Value);
        }
        return true;
    }
    protected override void ClearSources()
    {
        isRunning = false;
    }
    /// <summary>
    /// Текст потока, опрашивающего реле.
    /// </summary>
    /// <param name="ct"></param>
    protected override void PlaybackLoop(CancellationToken ct)
    {
        while (isRunning)
        {
            var rezh = GetRelayStates();
            if (rezh.Count == 0) break;
            foreach (var kvp in rezh)
            {
                if (!relayStates.ContainsKey(kvp.Key) || kvp.Value != relayStates[kvp.Key])
                    OnInputSignalLevelChanged(kvp.Key, kvp.Value);
            }
            // The whole snapshot is replaced, so a channel missing from this poll is reported as
            // new if it comes back later.
            relayStates = rezh;
            ThreadHelper.SleepSafely(400);
        }
    }

    protected string GetStreamPath()
    {
        return null;
    }

    protected string GetSecondaryPath()
    {
        return null;
    }
}
