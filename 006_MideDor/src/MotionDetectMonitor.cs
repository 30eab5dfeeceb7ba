/*
 * Keeps a local copy of a camera's motion-detection zones, read over HTTP, and turns each motion
 * status bitmask into rectangles for the caller's callbacks. Initialize reads the zones
 * synchronously and, if none are enabled, writes a default full-frame zone 1 to the camera.
 * ReportMotionState maps flag bits 0–2 to zones 1–3, raises onMotion or a single onMotionEnd, and
 * queues a background re-read when the 60000 interval check passes. The regions dictionary is
 * shared with thread-pool refreshes and is locked on itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Discovery;
using System.Timers;

using SysWinRect = System.Windows.Rect;
using System.Drawing.Imaging;

public class MotionDetectMonitor
{
    /// <summary>
    /// True from a report with matching zones until the first report without any, so onMotionEnd
    /// fires once per motion episode.
    /// </summary>
    private bool motionActive;

    private int? lastQueryTime;

    /// <summary>
    /// Set by each refresh, including background ones; Initialize reads it right after its
    /// synchronous call.
    /// </summary>
    private bool refreshFailed;

    /// <summary>
    /// Zone number (1–3) to bounds in normalized coordinates; also the lock object for every
    /// access.
    /// </summary>
    private Dictionary<int, ViewBounds> regions;

    private NetworkCredential credentials;
    private string host;
    private int port;

    private Action<SysWinRect[]> onMotion;
    private Action onMotionEnd;

    /// <summary>
    /// Divides by the default frame size, so a pixel value equal to DefaultWidth becomes 1.0.
    /// </summary>
    private double NormalizeX(double b) { return b / (double)ViewBounds.DefaultWidth; }
    private double NormalizeY(double b) { return b / (double)ViewBounds.DefaultHeight; }

    public MotionDetectMonitor(
        NetworkCredential credentials,
        string host,
        int port,
        Action<SysWinRect[]> onMotion,
        Action onMotionEnd)
    {
        this.credentials = credentials;
        this.host = host;
        this.port = port;

        lastQueryTime = 0;
        motionActive = false;

        regions = new Dictionary<int, ViewBounds>();

        this.onMotion = onMotion;
        this.onMotionEnd = onMotionEnd;
    }

    public void ReportMotionState(ShortHeader resolution)
    {
        var rects = new List<SysWinRect>();
        lock (regions)
        {
            // Bit n selects zone n+1; for example Flags 0x05 gives {1, 0, 1}, which reports zones
            // 1 and 3 if both are enabled.
            var results = new int[3] {
                (resolution.Flags & 0x01),
                (resolution.Flags & 0x02) >> 1,
                (resolution.Flags & 0x04) >> 2 };
            for (int i = 0; i < results.Length; ++i)
            {
                if (regions.ContainsKey(i + 1) && results[i] != 0)
                    rects.Add(new SysWinRect(
                        regions[i + 1].Left,
                        regions[i + 1].Top,
                        regions[i + 1].Width,
                        regions[i + 1].Height));
            }
        }
        if (rects.Count > 0)
        {
            motionActive = true;
            var regionArray = new SysWinRect[rects.Count];
            rects.CopyTo(regionArray);

            onMotion(regionArray);
        }
        else
        {
            if (motionActive)
            {
                motionActive = false;
                onMotionEnd();
            }
        }
        // The refresh runs on a thread-pool thread, so the HTTP request does not block the caller
        // reporting motion.
        if (IntervalTimer.HasTimedOut(ref lastQueryTime, 60000, false))
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshRegions));
        }
    }

    public Boolean Initialize()
    {
        try
        {
            RefreshRegions(null);

            // A failed read is logged inside RefreshRegions and reported through refreshFailed,
            // so the camera's zones are not replaced.
            if (refreshFailed)
                return false;
            // After a successful read, an empty dictionary means the camera has no enabled zone.
            if (regions.Count == 0)
            {
                //First time. set default motion detection regions.
                var query = String.Format(
                    "http://{0}:{1}{2}",
                     host,
                     port,
                     "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1");
                // The reply is not inspected. An exception here reaches the catch, so no local
                // zone is added and false is returned.
                CameraHttpClient3.SendRequest(credentials, query);
                lock (regions)
                    regions.Add(1,
                        new ViewBounds(
                        0.0,
                        0.0,
                        NormalizeX(ViewBounds.DefaultWidth),
                        NormalizeY(ViewBounds.DefaultHeight)));
            }
            return true;
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(
                            e,
                            String.Format(
                                "http://{0}:{1}{2}",
                                host,
                                port,
                                "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1"));
            return false;
        }
    }

    private void RefreshRegions(Object state)
    {
        try
        {
            var rawStrings = CameraHttpClient3.SendRequest(
                credentials,
                String.Format(
                    "http://{0}:{1}{2}",
                    host,
                    port,
                    "/GetMotionDetect.cgi"));
            // Turns "a=1<br>b=2<br>" into ["a=1", "b=2", ""]. The loop skips the last element,
            // which a trailing separator leaves empty.
            rawStrings = rawStrings.Replace("<br>", "\n");
            var results = rawStrings.Split('\n');
            var strings = new Dictionary<string, string>(results.Length - 1);
            for (int i = 0; i < results.Length - 1; ++i)
            {
                var pair = results[i].Split('=');
                // A line without '=' or a repeated key throws, so the catch sets refreshFailed and
                // the old zones stay.
                strings.Add(pair[0], pair[1]);
            }
            lock (regions)
            {
                // Zones are rebuilt and swapped in inside one lock. A missing key or parse error
                // keeps the old zones.
                var newZones = new Dictionary<int, ViewBounds>();
                // Every md1–md3 "_ena" key must be present. Coordinate keys are read only for
                // enabled zones: X comes from "_ulr"/"_lrr" and Y from "_ulc"/"_lrc".
                for (int i = 1; i < 4; ++i)
                    if (strings["md" + i.ToString() + "_ena"] == "1")
                        newZones.Add(i, new ViewBounds(
                        NormalizeX(double.Parse(strings["md" + i.ToString() + "_ulr"])),
                        NormalizeY(double.Parse(strings["md" + i.ToString() + "_ulc"])),
                        NormalizeX(double.Parse(strings["md" + i.ToString() + "_lrr"])),
                        NormalizeY(double.Parse(strings["md" + i.ToString() + "_lrc"]))));
                regions.Clear();
                foreach (var zone in newZones)
                {
                    regions.Add(zone.Key, zone.Value);
                }
            }
            refreshFailed = false;
        }
        catch (Exception e)
        {
            refreshFailed = true;
            Logger.WriteExceptionInfo(
                            e,
                            String.Format(
                                "http://{0}:{1}{2}",
                                host,
                                port,
                                "/GetMotionDetect.cgi"));
        }
    }
}
