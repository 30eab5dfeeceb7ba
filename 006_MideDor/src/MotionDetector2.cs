/*
 * Tracks up to three motion zones read from a camera's HTTP motion settings and turns per-frame
 * sensor flags into motion callbacks. ApplyMotionMask maps flag bits 0 to 2 onto zones 1 to 3 and
 * reports the rectangles of triggered zones. It calls the end callback once when motion stops, and
 * queues RefreshSettings on the thread pool when the 60000 ms interval check passes.
 * EnableMotionDetection refreshes synchronously; if the camera reports no enabled zone, it enables
 * zone 1 over the whole frame. Writes to the zone dictionary and the per-frame read take its lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Threading;

public class MotionDetector2
{
    /// <summary>
    /// Lets the end callback fire only on the change from motion to none, not on every quiet frame.
    /// </summary>
    private Boolean _motionActive;
    private Nullable<Int32> _refreshTimer = new Nullable<int>(0);
    private Dictionary<Int32, MotionRegion4> _regions;
    /// <summary>
    /// Set by RefreshSettings on any failure and cleared on success; EnableMotionDetection reads it
    /// right after a synchronous refresh.
    /// </summary>
    private Boolean _refreshFailed;
    private NetworkCredential _credentials;
    private String _host;
    private Int32 _port;
    private Action<Rect[]> _onMotion;
    private Action _onMotionEnd;

    /// <summary>
    /// Gives a fraction of the 320 by 240 reference: ScaleX(160) is 0.5 and ScaleY(240) is 1.
    /// </summary>
    private Double ScaleX(Double b)
    {
        return (b / MotionRegion4.ReferenceWidth);
    }
    private Double ScaleY(Double b)
    {
        return (b / MotionRegion4.ReferenceHeight);
    }

    public MotionDetector2(NetworkCredential b, String c, Int32 e, Action<Rect[]> f, Action m)
    {
        _credentials = b;
        _host = c;
        _port = e;
        _motionActive = false;
        _regions = new Dictionary<Int32, MotionRegion4>();
        _onMotion = f;
        _onMotionEnd = m;
    }
    public void ApplyMotionMask(ShortHeader b)
    {
        // проверим, нет ли в предшествующих кадрах срабатываний сенсоров
        List<Rect> regionRectList = new List<Rect>();

        lock (this._regions)
        {
            // Flags 0x05 gives {1, 0, 1}, so zones 1 and 3 are reported if present; bits above
            // 0x04 are ignored, and a set bit for an absent zone adds nothing.
            Int32[] sens = new Int32[] {
                (b.Flags & 0x01),
                (b.Flags & 0x02) >> 1,
                (b.Flags & 0x04) >> 2
            };

            for (Int32 i = 0; i < sens.Length; i++)
            {
                if (this._regions.ContainsKey(i + 1) && sens[i] != 0)
                {
                    regionRectList.Add(new Rect(
                        this._regions[i + 1].Left,
                        this._regions[i + 1].Top,
                        this._regions[i + 1].Width,
                        this._regions[i + 1].Height
                        ));
                }
            }
        }
        if (regionRectList.Count > 0)
        {
            _motionActive = true;
            Rect[] rectArray = new Rect[regionRectList.Count];
            regionRectList.CopyTo(rectArray);
            // Called outside the lock with a fresh array, on every frame while any zone is
            // triggered.
            this._onMotion(rectArray);
        }
        else if (_motionActive)
        {
            _motionActive = false;
            _onMotionEnd();
        }


        // Checked only when a frame arrives; the refresh runs on the thread pool, so this call
        // does not wait on the HTTP request.
        if (IntervalTimer.HasTimedOut(ref _refreshTimer, 60000, false))
        {
            ThreadPool.QueueUserWorkItem(RefreshSettings);
        }
    }

    public Boolean EnableMotionDetection()
    {
        try
        {
            // получим детали настроек детектора движения
            RefreshSettings(null);

            // A failed read leaves the camera's zones as they are instead of replacing them.
            if (this._refreshFailed)
                return false;

            // After a successful read, an empty set means the camera reported none of md1 to md3
            // enabled.
            if (this._regions.Count == 0)
            {
                // включаем детектор движения, если он ещё не включён
                String url = String.Format("http://{0}:{1}{2}", _host, _port,
                    "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0"
                    + "&md1_lrc=240&md1_lrr=320"
                    + "&md1_ulc=0&md1_ulr=0&md1_ena=1"
                    + "&md_enable=1");

                // The response is ignored; if the request throws, the catch logs and returns false
                // without adding zone 1.
                HttpDeviceHelper.GetTextWithOptions(this._credentials, url);
                lock (this._regions)
                {
                    // Stored in the same scaled units as RefreshSettings' zones.
                    this._regions.Add(1, new MotionRegion4(0f, 0f, ScaleX(MotionRegion4.ReferenceWidth), ScaleY(MotionRegion4.ReferenceHeight)));
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, String.Format("http://{0}:{1}{2}", _host, _port, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0"
                    + "&md1_lrc=240&md1_lrr=320"
                    + "&md1_ulc=0&md1_ulr=0&md1_ena=1"
                    + "&md_enable=1"));
            return false;
        }
    }
    // фоновый поток для обновления параметров алгоритма обнаружения тревоги
    private void RefreshSettings(object b)
    {
        try
        {
            // получение настроек
            String response = HttpDeviceHelper.GetTextWithOptions(this._credentials, String.Format("http://{0}:{1}{2}", _host, _port, "/GetMotionDetect.cgi"));

            // The last piece after the split is always skipped, so a final line with no trailing
            // separator is lost; a line without '=' or a repeated key throws into the catch.
            response = response.Replace("<br>", "\n");
            String[] tokens = response.Split(new Char[] { '\n' });
            Dictionary<String, String> pars = new Dictionary<String, String>(tokens.Length - 1);
            for (Int32 k = 0; k < tokens.Length - 1; k++)
            {
                String[] kv = tokens[k].Split(new Char[] { '=' });
                pars.Add(kv[0], kv[1]);
            }

            lock (_regions)
            {
                // Zones are cleared and rebuilt under the same lock ApplyMotionMask takes, so a
                // frame never sees a half-built set. A missing md key throws before the old set is
                // cleared, which keeps it.
                var newZones = new Dictionary<Int32, MotionRegion4>();

                // X comes from the _ulr and _lrr values, Y from _ulc and _lrc: ulr 0, ulc 0, lrr
                // 320, lrc 240 gives a zone from (0,0) to (1,1).
                for (Int32 i = 1; i < 4; i++)
                {
                    if (pars["md" + i.ToString() + "_ena"] == "1")
                    {
                        newZones.Add(i, new MotionRegion4(
                            ScaleX(Double.Parse(pars["md" + i.ToString() + "_ulr"])),
                            ScaleY(Double.Parse(pars["md" + i.ToString() + "_ulc"])),
                            ScaleX(Double.Parse(pars["md" + i.ToString() + "_lrr"])),
                            ScaleY(Double.Parse(pars["md" + i.ToString() + "_lrc"]))));
                    }
                }
                _regions.Clear();
                foreach (var zone in newZones)
                {
                    _regions.Add(zone.Key, zone.Value);
                }
            }
            _refreshFailed = false;
        }
        catch (Exception ex)
        {
            _refreshFailed = true;
            ErrorLogger.LogError(ex, String.Format("http://{0}:{1}{2}", _host, _port, "/GetMotionDetect.cgi"));
        }
    }
}
