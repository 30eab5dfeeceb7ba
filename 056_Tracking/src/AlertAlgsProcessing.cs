/*
 * Turns alert-zone settings given in unit coordinates into a DetectionRequest held in 0..65000
 * scaled units, then tests tracked blobs against it: size, rectangle position, segment crossing,
 * crossing direction, angle to the line and point-in-polygon. AlertProcessorBase builds the
 * request once in its constructor through the virtual _SetInternalSettings, so an override runs
 * before the subclass constructor body and may rely only on base state such as Settings.
 * Subclasses implement Process for each track, use GetPrevAlertTime and AddAlertInfo to keep the
 * last alert time for this processor on each track builder, and emit events through the
 * GenerateEvent delegate.
 */
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Alrelin.ZalraRo.Lib;
using System;
using System.Drawing;

/// <summary>
/// Holds a detection rule in scaled units: an int rectangle and size range as configured, plus
/// ushort copies that ProcessPosition and the ref-blob ProcessSize compare against; those copies
/// stay zero until calcExactSettings is called.
/// </summary>
public class DetectionRequest
{
    /// <summary>
    /// Set at construction to today's local bounds as Windows file times.
    /// </summary>
    public long DayStartFileTime;
    public long DayEndFileTime;
    public int Left, Right;
    public int Top, Bottom;
    /// <summary>
    /// The accepted width runs from MinWidth to MinWidth + WidthTolerance, so the tolerance is the
    /// whole span above the minimum, not a margin on each side; height works the same way.
    /// </summary>
    public int MinWidth, WidthTolerance;
    public int MinHeight, HeightTolerance;
    public double ScaleX, ScaleY;
    public bool UseSizeFilter;
    public RequestMode Mode;
    public ushort ScaledLeft, ScaledTop;
    public ushort ScaledMinWidth, ScaledMinHeight;
    public ushort ScaledRight, ScaledBottom;
    public ushort ScaledMaxWidth, ScaledMaxHeight;

    /// <summary>
    /// The full coordinate span: a unit value of 1.0 maps to 65000, which still fits a ushort
    /// (maximum 65535).
    /// </summary>
    public const ushort ScaleUnits = 65000;
    public const int ScaleUnitsInt = 65000;
    public const double ScaleUnitsDouble = 65000d;

    public DetectionRequest()
    {
        this.DayStartFileTime = DateTime.Now.Date.ToFileTime();
        // The end bound is one second before the next midnight, so 23:59:59 is the last instant
        // inside the day.
        this.DayEndFileTime = DateTime.Now.Date.AddDays(1d).AddSeconds(-1d).ToFileTime();
        this.Left = this.Right = this.Top = this.Bottom = 0;
        this.MinWidth = 0;
        this.WidthTolerance = 0;
        this.MinHeight = 0;
        this.HeightTolerance = 0;
        this.ScaleX = 0d;
        this.ScaleY = 0d;
        this.UseSizeFilter = false;
        this.Mode = RequestMode.LineCrossBoth;
    }

    /// <summary>
    /// Left/Top and Right/Bottom are treated as edges; for a tripwire they hold the line's two
    /// endpoints, so Width or Height may be negative.
    /// </summary>
    public Rectangle Location
    {
        get
        {
            return new Rectangle(Left, Top, Right - Left, Bottom - Top);
        }
        set
        {
            Left = value.X;
            Right = value.X + value.Width;
            Top = value.Y;
            Bottom = value.Y + value.Height;
        }
    }

    /// <summary>
    /// Builds two rectangles centred in the 65000 span, one with the minimum size and one with
    /// minimum plus tolerance; e.g. MinWidth 1000 and WidthTolerance 2000 give rMin at X 32000 with
    /// width 1000 and rMax at X 31000 with width 3000.
    /// </summary>
    public void ComputeZoneRects(out Rectangle rMin, out Rectangle rMax)
    {
        rMin = new Rectangle((ScaleUnitsInt - MinWidth) / 2, (ScaleUnitsInt - MinHeight) / 2, MinWidth, MinHeight);
        rMax = new Rectangle((ScaleUnitsInt - WidthTolerance - MinWidth) / 2, (ScaleUnitsInt - HeightTolerance - MinHeight) / 2, MinWidth + WidthTolerance, MinHeight + HeightTolerance);
    }

    /// <summary>
    /// Inverse of ComputeZoneRects: the smaller absolute width and height become the minimum and
    /// the absolute difference becomes the tolerance, so the rectangles may be passed in either
    /// order; e.g. widths 3000 and 1000 give MinWidth 1000 and WidthTolerance 2000.
    /// </summary>
    public void SetSizeRange(Rectangle rMin, Rectangle rMax)
    {
        MinWidth = Math.Min(Math.Abs(rMin.Width), Math.Abs(rMax.Width));
        MinHeight = Math.Min(Math.Abs(rMin.Height), Math.Abs(rMax.Height));
        WidthTolerance = Math.Abs(Math.Abs(rMin.Width) - Math.Abs(rMax.Width));
        HeightTolerance = Math.Abs(Math.Abs(rMin.Height) - Math.Abs(rMax.Height));
    }

    /// <summary>
    /// Normalizes the edges so that ScaledLeft &lt;= ScaledRight and ScaledTop &lt;= ScaledBottom,
    /// turning a line's two endpoints into its bounding box; the maximum sizes are limited to 65000
    /// after the ushort cast.
    /// </summary>
    public void calcExactSettings()
    {
        ScaledLeft = Math.Min((ushort)Left, (ushort)Right);
        ScaledRight = Math.Max((ushort)Left, (ushort)Right);
        ScaledTop = Math.Min((ushort)Top, (ushort)Bottom);
        ScaledBottom = Math.Max((ushort)Top, (ushort)Bottom);
        ScaledMinWidth = (ushort)MinWidth;
        ScaledMaxWidth = Math.Min((ushort)(MinWidth + WidthTolerance), ScaleUnits);
        ScaledMinHeight = (ushort)MinHeight;
        ScaledMaxHeight = Math.Min((ushort)(MinHeight + HeightTolerance), ScaleUnits);
    }

}

public abstract class AlertProcessorBase
{
    /// <summary>
    /// Receives every event the processor emits; RaiseEvent throws when it is unset, while
    /// GenerateAlert then drops the event.
    /// </summary>
    public Gardalor.Action_.GenerateEventDelegate GenerateEvent;

    private Guid _alertZoneID;
    /// <summary>
    /// Computed once at construction; later changes to the settings object do not reach this
    /// request.
    /// </summary>
    private readonly DetectionRequest _AIS;
    protected readonly Guid channelGuid;
    private readonly Gardalor.Analysis.TrackerNS.AlertSettings _settings;

    /// <summary>
    /// Exclusive bounds on the angle between the movement and the line that IsPerpendicular
    /// accepts.
    /// </summary>
    private const double MinPerpendicularAngle = 45d;
    private const double MaxPerpendicularAngle = 135d;

    protected static readonly Int64 MaxAlertAge = 50000000;

    public abstract void Process(Gardalor.Analysis.TrackerNS.OneTrackBuilder builder);

    /// <summary>
    /// Searches the track's AlertsList for this processor's record and returns -1 when it has not
    /// alerted on this track; every entry is cast to AlertTimeRecord, so the list must hold only
    /// such records.
    /// </summary>
    protected Int64 GetPrevAlertTime(Gardalor.Analysis.TrackerNS.OneTrackBuilder builder)
    {
        foreach (var o in builder.AlertsList)
        {
            var t = (AlertTimeRecord)o;
            if (t.Processor == this)
                return t.AlertTime;
        }
        return -1;
    }

    /// <summary>
    /// Updates this processor's record in place or appends a new one, so each track keeps at most
    /// one record per processor.
    /// </summary>
    protected void AddAlertInfo(Gardalor.Analysis.TrackerNS.OneTrackBuilder builder, Int64 time)
    {
        foreach (var o in builder.AlertsList)
        {
            var t = (AlertTimeRecord)o;
            if (t.Processor == this)
            {
                t.AlertTime = time;
                return;
            }
        }
        var t1 = new AlertTimeRecord(this, time);
        builder.AlertsList.Add(t1);
    }

    protected Guid ProcessorGuid
    {
        get
        {
            return this._alertZoneID;
        }
    }
    protected DetectionRequest Request
    {
        get
        {
            return this._AIS;
        }
    }

    protected Gardalor.Analysis.TrackerNS.AlertSettings Settings { get { return this._settings; } }



    protected AlertProcessorBase(Gardalor.Analysis.TrackerNS.AlertSettings settings, Guid channelGUID)
    {
        this.channelGuid = channelGUID;
        // _settings must be assigned before _SetInternalSettings runs, because that method reads
        // Settings.
        this._settings = settings;
        this._alertZoneID = this._settings.ProcessorGuid;
        this._AIS = this._SetInternalSettings();
    }

    public void RaiseEvent()
    {
        if (GenerateEvent == null)
            throw new Exception("Ошибка при инициализации обработчика тревог, GenerateEvent == null");

        var evEx = new Gardalor.Analysis.TrackerNS.TrackAlertZoneElementEvent();
        // The zone ID is refreshed from the settings here, so later alerts from
        // GenerateEventInternal carry the current ProcessorGuid.
        _alertZoneID = this._settings.ProcessorGuid;
        evEx.AlertZoneID = this._alertZoneID;
        evEx.Settings = _settings;

        GenerateEvent(evEx, false);
    }



    public virtual void ProcessLostTrack(Gardalor.Analysis.TrackerNS.OneTrackBuilder track, Gardalor.Analysis.TrackerNS.GroupDescriptionEx lastGroup) { }

    public virtual void ProcessDeletedTrack(Gardalor.Analysis.TrackerNS.OneTrackBuilder track, Gardalor.Analysis.TrackerNS.GroupDescriptionEx lastGroup) { }

    /// <summary>
    /// Base request: zone mode with the optional size filter, sizes scaled from unit values (e.g.
    /// MinObjWidth 0.1 gives 6500) and then turned into a minimum and a tolerance; the Scaled
    /// fields are left for an override to fill through calcExactSettings.
    /// </summary>
    protected virtual DetectionRequest _SetInternalSettings()
    {
        var setting = new DetectionRequest();
        setting.Mode = RequestMode.Zone;
        setting.UseSizeFilter = _settings.WithSizes;

        Rectangle rMin = new Rectangle();
        Rectangle rMax = new Rectangle();

        rMin.Width = (int)ToScaledUShort(Settings.MinObjWidth);
        rMin.Height = (int)ToScaledUShort(Settings.MinObjHeight);
        rMax.Width = (int)ToScaledUShort(Settings.MaxObjWidth);
        rMax.Height = (int)ToScaledUShort(Settings.MaxObjHeight);

        setting.SetSizeRange(rMin, rMax);
        return setting;
    }

    /// <summary>
    /// Checks the blob against the int range MinWidth..MinWidth + WidthTolerance, bounds inclusive,
    /// and passes every blob when the filter is off; unlike the ref-blob overload it does not
    /// depend on calcExactSettings.
    /// </summary>
    protected bool ProcessSize(Gardalor.Analysis.TrackerNS.BlobEx blob)
    {
        if (!this._AIS.UseSizeFilter)
            return true;

        var result = blob.Blob.w >= this._AIS.MinWidth && blob.Blob.h >= this._AIS.MinHeight;
        if (!result)
            return false;

        result = blob.Blob.w <= this._AIS.MinWidth + this._AIS.WidthTolerance && blob.Blob.h <= this._AIS.MinHeight + this._AIS.HeightTolerance;
        return result;
    }

    /// <summary>
    /// Scales a unit value to 0..65000 with rounding, e.g. 0.5 gives 32500; negative values or
    /// products above 65535 fall outside the ushort range.
    /// </summary>
    protected ushort ToScaledUShort(double pt)
    {
        var convertedPt = (ushort)Math.Round(pt * DetectionRequest.ScaleUnitsDouble);
        return convertedPt;
    }

    protected double ToUnitDouble(ushort pt)
    {
        var result = pt / DetectionRequest.ScaleUnitsDouble;
        return result;
    }

    protected void GenerateEventInternal(Gardalor.Analysis.TrackerNS.BlobEx blob, bool needToSaveInDatabase)
    {
        var evEx = needToSaveInDatabase ? new Gardalor.Analysis.TrackerNS.TrackAlertSaveableEvent() : new Gardalor.Analysis.TrackerNS.TrackAlertEvent();
        evEx.AlertID = Guid.NewGuid();
        evEx.AlertZoneID = this._alertZoneID;
        evEx.AlertSettings = this._settings;
        evEx.AlertType = this._settings.AlertType;
        evEx.Comment = this._settings.Name;
        evEx.AlertTime = blob.Blob.time;

        evEx.XLib = blob.Blob.x;
        evEx.YLib = blob.Blob.y;
        evEx.WLib = blob.Blob.w;
        evEx.HLib = blob.Blob.h;

        GenerateAlert(evEx, false);
    }


    protected void GenerateAlert(Gardalor.RealTimeFrameProviding.RawEvent externalEvent, bool generateAlarm)
    {
        if (GenerateEvent != null)
            GenerateEvent(externalEvent, generateAlarm);

    }

    /// <summary>
    /// Inclusive bounding-box test of the blob's x and y against the normalized Scaled edges.
    /// </summary>
    protected bool ProcessPosition(ref Gardalor.Analysis.TrackerNS.Blob data)
    {
        return data.x >= this._AIS.ScaledLeft && data.x <= this._AIS.ScaledRight &&
            data.y >= this._AIS.ScaledTop && data.y <= this._AIS.ScaledBottom;
    }

    protected bool ProcessLineCross(ref Gardalor.Analysis.TrackerNS.Blob d1, ref Gardalor.Analysis.TrackerNS.Blob d2)
    {
        return TrackerGeometryHelper.IsLinesCross(ref d1, ref d2, this._AIS);
    }

    /// <summary>
    /// Alternative crossing test: it first rejects movements whose bounding box does not overlap
    /// the line's box, then intersects the segment joining points a quarter of width and height in
    /// from each blob's x, y with the line from (Left, Top) to (Right, Bottom).
    /// </summary>
    protected bool ProcessLineCrossSpecial(ref Gardalor.Analysis.TrackerNS.Blob b1, ref Gardalor.Analysis.TrackerNS.Blob b2)
    {
        var minx1 = Math.Min(b1.x, b2.x);
        var maxx1 = Math.Max(b1.x, b2.x);
        var miny1 = Math.Min(b1.y, b2.y);
        var maxy1 = Math.Max(b1.y, b2.y);

        if (!(minx1 < this._AIS.ScaledRight && maxx1 > this._AIS.ScaledLeft && miny1 < this._AIS.ScaledBottom) || !(maxy1 > this._AIS.ScaledTop))
            return false;

        var x11 = (ushort)(b1.x + b1.w / 4);
        var x21 = (ushort)(b2.x + b2.w / 4);
        var y11 = (ushort)(b1.y + b1.h / 4);
        var y21 = (ushort)(b2.y + b2.h / 4);

        var x12 = (ushort)this._AIS.Left;
        var x22 = (ushort)this._AIS.Right;
        var y12 = (ushort)this._AIS.Top;
        var y22 = (ushort)this._AIS.Bottom;

        // s is the cross product of the two direction vectors, and pa and pb are the numerators of
        // the intersection parameters; the ushort differences are taken as int and the products
        // are computed in long.
        double s = (long)(y22 - y12) * (x21 - x11) - (long)(x22 - x12) * (y21 - y11);
        double pa = (long)(x22 - x12) * (y11 - y12) - (long)(y22 - y12) * (x11 - x12);
        double pb = (long)(x21 - x11) * (y11 - y12) - (long)(y21 - y11) * (x11 - x12);

        // Parallel segments count as crossing only when they are collinear.
        if (s == 0d)
            return pa == 0d && pb == 0d;

        var l = pa / s;
        var d = pb / s;

        // Both parameters within 0..1 place the intersection on both segments, endpoints included.
        return 0d <= l && l <= 1d && 0d <= d && d <= 1d;
    }

    /// <summary>
    /// Uses the raw endpoints rather than the normalized bounds, so the order of the line's points
    /// defines its direction.
    /// </summary>
    protected bool ProcessLineCrossDirection(ref Gardalor.Analysis.TrackerNS.Blob d1, ref Gardalor.Analysis.TrackerNS.Blob d2)
    {
        bool dir = this._AIS.Mode == RequestMode.LineCrossDir1;

        int deltaX = d2.x - d1.x;
        int deltaY = d2.y - d1.y;

        int vx = this._AIS.Right - this._AIS.Left;
        int vy = this._AIS.Bottom - this._AIS.Top;

        var _ok = !TrackerGeometryHelper.IsLeftOfLine(vx, vy, deltaX, deltaY);

        // XOR with !dir returns _ok in LineCrossDir1 mode and its negation in any other mode.
        var r = (!dir) ^ _ok;

        return r;
    }




    /// <summary>
    /// Relies on calcExactSettings having filled the Scaled size fields; while they are zero and
    /// the filter is on, only zero-sized blobs pass.
    /// </summary>
    protected bool ProcessSize(ref Gardalor.Analysis.TrackerNS.Blob data)
    {
        if (!this._AIS.UseSizeFilter)
            return true;

        return data.h >= this._AIS.ScaledMinHeight && data.h <= this._AIS.ScaledMaxHeight && data.w >= this._AIS.ScaledMinWidth && data.w <= this._AIS.ScaledMaxWidth;
    }

    protected bool IsFlagRaised(ref Gardalor.Analysis.TrackerNS.Blob data, Gardalor.Analysis.TrackerNS.TrackFlagsBitIndex bitIndex)
    {
        // Returns true only when the bit at bitIndex is set in the blob's flags.
        var mask = 1 << (int)bitIndex;
        return ((long)data.flags & mask) == mask;
    }

    protected bool ProcessSeqmentedToBG(ref Gardalor.Analysis.TrackerNS.Blob data)
    {
        return this.IsFlagRaised(ref data, Gardalor.Analysis.TrackerNS.TrackFlagsBitIndex.TF_CAPTION_SEQUENTED_TO_BG);
    }



    /// <summary>
    /// Compares the movement angle with the line angle; when their difference exceeds 180, the
    /// angle above 180 is moved down by 360, e.g. 350 and 10 give 20, and only differences strictly
    /// between 45 and 135 pass.
    /// </summary>
    protected bool IsPerpendicular(ref Gardalor.Analysis.TrackerNS.Blob prevData, ref Gardalor.Analysis.TrackerNS.Blob data)
    {
        var dx1 = data.x - prevData.x;
        var dy1 = data.y - prevData.y;
        var a1 = TrackerGeometryHelper.ComputeAngleDegrees(dx1, dy1);

        var dx2 = this.Request.Right - this.Request.Left;
        var dy2 = this.Request.Bottom - this.Request.Top;
        var a2 = TrackerGeometryHelper.ComputeAngleDegrees(dx2, dy2);

        var adiff = Math.Abs(a1 - a2);

        if (adiff > 180)
        {
            if (a1 > 180)
            {
                a1 = a1 - 360;
                adiff = a2 - a1;
            }
            else
            {
                a2 = a2 - 360;
                adiff = a1 - a2;
            }
        }

        return adiff > MinPerpendicularAngle && adiff < MaxPerpendicularAngle;
    }

    /// <summary>
    /// Even-odd test of the blob's x, y, converted back to unit values, against the Settings.Points
    /// polygon; an empty list makes the index pointCount - 1 invalid.
    /// </summary>
    protected bool IsPointInZone(Gardalor.Analysis.TrackerNS.BlobEx blob)
    {
        var points = Settings.Points;
        double x, y;
        double xold, yold;
        double x1, y1, x2, y2;
        int i;
        bool inside = false;
        int pointCount = points.Count;

        double ptx = this.ToUnitDouble(blob.Blob.x);
        double pty = this.ToUnitDouble(blob.Blob.y);

        xold = points[pointCount - 1].X;
        yold = points[pointCount - 1].Y;
        for (i = 0; i < pointCount; i++)
        {
            x = points[i].X;
            y = points[i].Y;
            if (x > xold)
            {
                x1 = xold;
                x2 = x;
                y1 = yold;
                y2 = y;
            }
            else
            {
                x1 = x;
                x2 = xold;
                y1 = y;
                y2 = yold;
            }
            /* edge "opens" at left end vertex */
            if (x < ptx == ptx <= xold)
                if ((pty - y1) * (x2 - x1) < (y2 - y1) * (ptx - x1))
                {
                    inside = !inside;
                }
            xold = x;
            yold = y;
        }

        return inside;
    }

    /// <summary>
    /// Hooks with empty defaults for subclasses to override.
    /// </summary>
    public virtual void OnBeforeProcess() { }
    /// <summary>Called once the processor is subscribed, before its first track.</summary>
    public virtual void Start() { }
    /// <summary>Called after each frame's tracks: the processor's time-driven work (OnSchedulerCheck).</summary>
    public virtual void ProcessFrame() { OnSchedulerCheck(); }
    public virtual void OnSchedulerCheck() { }
    public virtual void OnAfterProcess() { }

    /// <summary>
    /// Last alert time of one processor on one track, matched by reference to the processor
    /// instance.
    /// </summary>
    private class AlertTimeRecord
    {
        public readonly AlertProcessorBase Processor;
        public long AlertTime;

        public AlertTimeRecord(AlertProcessorBase processor, long alertTime)
        {
            this.Processor = processor;
            this.AlertTime = alertTime;
        }
    }
}
