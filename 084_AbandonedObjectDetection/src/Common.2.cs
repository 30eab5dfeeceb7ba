/*
 * Holds one tracked object's bounding rectangle, tick timestamp and frame id, plus a plugin entry
 * point that registers the detector's warning, alert and delete event types with the host. The
 * constructors set only bounds, ticks and frame id; object id, label and state keep their defaults
 * until assigned.
 */
using Macroscop.SimpleTypes;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using WPoint = System.Windows.Point;
using GPoint = INTELLIGENTS.Geometry.Point2F;
using GRect = INTELLIGENTS.Geometry.Rectangle2F;
using AbandonedObject.Common;

using Localization;

public class ObjectTrackRecord
{
    private Rect _bounds;
    public Rect Bounds { get { return _bounds; } private set { _bounds = value; } }
    public long Ticks;
    public Guid FrameId;
    public Guid ObjectId;
    public string Label;
    public AbanState State;

    /// <summary>
    /// WPF Rect throws on negative width or height, so w and h must be zero or more.
    /// </summary>
    public ObjectTrackRecord(int x, int y, int w, int h, long t, Guid id) : this(new Rect(x, y, w, h), t, id) { }
    public ObjectTrackRecord(Rect rect, long t, Guid id)
    {
        Bounds = rect;
        Ticks = t;
        FrameId = id;
    }
    /// <summary>
    /// Ticks are DateTime ticks (100 ns units); values outside DateTime's range throw.
    /// </summary>
    public DateTime ToDateTime() => new DateTime(Ticks);
}

[Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB")]
public class AbandonedObjectDetectorPlugin : Gardalor.IPlugin
{
    public Guid Id
    {
        // Matches the class's Guid attribute; a new Guid is built on each read.
        get { return new Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB"); }
    }

    public string Name
    {
        get { return Strings.Plugins.AbandonedObjectDetector.PluginName + ".Common"; }
    }

    public string ProviderName
    {
        get { return "Macroscop SDK"; }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectWarningEvent));
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent));
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent));
    }
}
