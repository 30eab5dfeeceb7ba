/*
 * Base for event monitors that poll the camera's EventInfo endpoint over HTTP and hand one key's
 * value to a subclass. OpenStream only sets the address and port, and PlaybackLoop does all the
 * work: it fetches the key-value list, passes the value under EventKey to HandleEventValue, and
 * sleeps half a second before the next request, until cancelled.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;

/// <summary>
/// Provides a base type for metadata streams for IP cameras
/// </summary>
public abstract class CameraEventMonitor : CameraStreamBase
{
    private const int DEFAULT_DELAY = 500;

    public CameraEventMonitor(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        SetServerAndPort(80);

        return true;
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        try
        {
            var metaQueryURL = string.Format("http://{0}:{1}{2}", ipAddress, port, @"/cgi-bin/EventInfo_tag.cgi?EventInfo_tag=get");

            while(!cancelToken.IsCancellationRequested)
            {
                // A failure in one request is logged and polling continues; because the sleep is
                // inside this try, an exception skips the delay and the next request follows at
                // once.
                try
                {
                    var wbData = HttpDeviceHelper.GetKeyValues(credentials, metaQueryURL);

                    // Responses without the subclass's key are ignored, so HandleEventValue only
                    // sees present values.
                    if (wbData.ContainsKey(EventKey))
                    {
                        HandleEventValue(wbData[EventKey]);
                    }

                    ThreadHelper.SleepSafely(DEFAULT_DELAY);
                }
                catch (ThreadAbortException)
                {
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(ex, "6095D34A-8F39-43C1-A10D-614B504B3B80");
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "4344C7C1-E21E-415A-86B7-71FEB37D08B6");
        }
    }

    /// <summary>
    /// The path hooks default to null; the polling here uses its own fixed query and does not call
    /// them.
    /// </summary>
    protected virtual string GetPrimaryPath()
    {
        return null;
    }

    protected virtual string GetFallbackPath()
    {
        return null;
    }

    protected abstract string EventKey { get; }

    protected abstract void HandleEventValue(string str);
}
