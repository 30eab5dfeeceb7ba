/*
 * MotionDetectionClient turns per-zone motion flags in binary frames into rectangles scaled to the
 * 0 to 1 range. Zone shapes come from the camera's motion setup over HTTP, where each area is a
 * string of '0' and '1' cells on a MotionZone4.GridColumns by GridRows grid that is reduced to its
 * bounding box. ProcessFrame loads zones on its first call and later queues reloads on the thread
 * pool, so the zones dictionary is shared by two threads and every access is under lock(zones).
 * motionActive makes the end callback fire only on the change from motion to none.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;

using SettingsDictionary = System.Collections.Generic.Dictionary<string, string>;

public class MotionZone4
{
    public readonly double X;
    public readonly double Y;
    public readonly double Width;
    public readonly double Height;

    public MotionZone4(double x, double y, double width, double height)
    {
        X = x; Y = y; Width = width; Height = height;
    }

    public static double DefaultLeft = 0;
    public static double DefaultTop = 0;
    public static double GridColumns = 12;
    public static double GridRows = 8;
}

public class MotionDetectionClient
{
    /// <summary>
    /// Keyed by area index, which is also the zone index counted in ProcessFrame.
    /// </summary>
    private Dictionary<Int32, MotionZone4> zones;
    private System.Net.NetworkCredential credentials;
    private string address;
    private Boolean motionActive;
    private Action<Rect[]> onMotionDetected;
    private Action onMotionEnded;
    /// <summary>
    /// Zero means zones were never loaded; after the first load it holds a tick count that
    /// IntervalTimer.HasTimedOut takes by reference.
    /// </summary>
    private int? lastUpdateTick;

    /// <summary>
    /// Turns a column count into a fraction of the grid width, e.g. column 3 of 12 gives 0.25.
    /// </summary>
    private double NormalizeX(double b)
    {
        return b / MotionZone4.GridColumns;
    }

    private double NormalizeY(double b)
    {
        return b / MotionZone4.GridRows;
    }

    public MotionDetectionClient( Action<Rect[]> OnDetect, Action onEnd, System.Net.NetworkCredential credentials, string address)
    {
        zones = new Dictionary<Int32, MotionZone4>();

        onMotionDetected = OnDetect;
        onMotionEnded = onEnd;

        this.credentials = credentials;
        this.address = address;

        motionActive = false;
        lastUpdateTick = 0;
    }

    /// <summary>
    /// The state argument is ignored; it lets this method serve directly as the thread-pool
    /// callback. Any failure is logged and not rethrown, so frames keep being processed with
    /// whatever zones were added before the failure.
    /// </summary>
    private void LoadZones(Object state)
    {
        try
        {
            lock (zones)
                zones.Clear();
            SettingsDictionary resp = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}{1}", address, "/cgi-bin/action.fcgi?gnz_api=get_setup.event.motion"));
            // The reply is taken to hold three other keys plus two per area, e.g. 19 keys give (19
            // - 3) / 2 = 8 areas; with fewer than 5 keys the count is 0 or negative and no area is
            // read.
            int sum = (resp.Count - 3) / 2;
            for(int i = 0; i < sum; i++)
            {
                if( resp.ContainsKey("area" + i))
                    ParseArea(resp["area" + i], i);
                else
                {
                    throw new Exception("Количество настроек у детектора нестандартное");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "/cgi-bin/action.fcgi?gnz_api=get_setup.event.motion");
        }
    }

    /// <summary>
    /// Reads areaStr row by row, with cell (row, column) at row * GridColumns + column, so it needs
    /// at least GridColumns * GridRows characters. Despite the names, Y1 and Y2 bound columns and
    /// X1 and X2 bound rows. Example on the 12 by 8 grid: set cells in row 2, columns 3 to 5 give
    /// Y1 = 3, Y2 = 6, X1 = 2, X2 = 3, so the zone is X 0.25, Y 0.25, Width 0.25, Height 0.125.
    /// With no '1' cell all bounds stay -1, giving negative X and Y and zero size.
    /// </summary>
    private void ParseArea(string areaStr, int indexA)
    {
        double Y1 = -1, Y2 = -1, X1 = -1, X2 = -1;
        // i is the offset of the first cell of each row, stepping one row at a time.
        double i = 0;
        for (; i < MotionZone4.GridColumns * MotionZone4.GridRows; i += MotionZone4.GridColumns)
        {
            for (double j = 0; j < MotionZone4.GridColumns; j++)
            {
                int index = (int)(j + i);

                if (areaStr[index] == '1')
                {
                    if (Y1 < 0 || j < Y1)
                        Y1 = j;
                    if (j + 1 > Y2)
                        Y2 = j + 1;
                }
            }
            // The bounds are the leftmost set column and one past the rightmost over all rows, so
            // a single set cell is one column wide; the scan stops early only at the full width.
            if (Y1 == 0 && Y2 == MotionZone4.GridColumns) break;
        }
        // The second pass walks column by column; j starts at the column and steps down one row
        // per iteration.
        i = 0;
        for (; i < MotionZone4.GridColumns; i++)
        {
            for (double j = i; j < MotionZone4.GridRows * MotionZone4.GridColumns; j += MotionZone4.GridColumns)
            {
                int index = (int)j;

                if (areaStr[index] == '1')
                {
                    // j - i is a whole multiple of GridColumns, so the division gives the exact
                    // row number.
                    if (X1 < 0 || (j - i) / MotionZone4.GridColumns < X1)
                        X1 = (j - i) / MotionZone4.GridColumns;
                    if ((j - i) / MotionZone4.GridColumns + 1 > X2)
                        X2 = (j - i) / MotionZone4.GridColumns + 1;
                }
            }
            // Likewise the topmost and one past the bottommost set row over all columns.
            if (X1 == 0 && X2 == MotionZone4.GridRows) break;
        }

        // Add throws on a repeated index, and that exception is logged by LoadZones.
        lock (zones)
            zones.Add(indexA, new MotionZone4(NormalizeX(Y1), NormalizeY(X1), NormalizeX(Y2) - NormalizeX(Y1), NormalizeY(X2) - NormalizeY(X1)));
    }

    /// <summary>
    /// Byte 11 holds the zone count and the flags follow from byte 12, one byte per zone in
    /// descending zone order: with data[11] = 3, byte 12 is zone 2, byte 13 zone 1 and byte 14 zone
    /// 0. A nonzero byte marks motion.
    /// </summary>
    public void ProcessFrame(byte[] data)
    {
        // The first load runs on the caller's thread, so the very first frame can already map
        // flags to zones.
        if (lastUpdateTick == 0)
        {
            LoadZones(null);
            lastUpdateTick = Environment.TickCount;
        }

        // Later reloads run on the thread pool so the frame thread is not held up by the HTTP
        // request.
        if (IntervalTimer.HasTimedOut(ref lastUpdateTick, 60000, false))
        {
            ThreadPool.QueueUserWorkItem(LoadZones);
        }

        List<Rect> res = new List<Rect>();
        int index = 12;
        for (int i = data[11] - 1; i >= 0; i--)
        {
            if (data[index] != 0)
            {
                lock (zones)
                    if (zones.ContainsKey(i))
                    {
                        res.Add(new Rect(zones[i].X, zones[i].Y, zones[i].Width, zones[i].Height));
                    }
            }

            index += 1;
        }

        // onMotionDetected fires on every frame that has motion and gets its own array; a frame
        // without motion only calls onMotionEnded if the previous report was motion.
        if (res.Count > 0)
        {
            motionActive = true;
            Rect[] copy = new Rect[res.Count];
            res.CopyTo(copy);

            onMotionDetected(copy);
        }
        else if (motionActive)
        {
            motionActive = false;
            onMotionEnded();
        }
    }
}
