using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;

/// <summary>
/// The motion detector a client runs for an analyst's preview: the detector the plug-ins registered (as a channel's
/// analyser makes it), over the zones given, fed at most FullAnalyzeFPS pictures a second.
/// </summary>
class TrackingMotionDetector
{
    private readonly List<MDZone> _zones = new List<MDZone>();
    private ZoneDetectorBase _detector;
    private DateTime _lastAnalyzed = DateTime.MinValue;

    /// <summary>Pictures a second that are analysed (0: every picture).</summary>
    public double FullAnalyzeFPS { get; set; }

    /// <summary>A zone over the whole picture, from a zone definition's defaults (noise level 10).</summary>
    public void AddFullFrameZone()
    {
        var zone = new MDZoneDef();
        _zones.Add(new MDZone(zone.Map, 10f, zone.MinObjWidth, zone.MinObjHeight, zone.ZoneId));
        _detector?.SetZones(_zones);
    }

    /// <summary>The motion on the picture; null when it comes sooner than FullAnalyzeFPS allows or no detector is registered.</summary>
    public MotionMap ProcessWithSomeTiling(ImageData image)
    {
        if (image == null)
            return null;
        if (FullAnalyzeFPS > 0 && (image.Timestamp - _lastAnalyzed).TotalSeconds < 1.0 / FullAnalyzeFPS)
            return null;
        _lastAnalyzed = image.Timestamp;
        if (_detector == null)
        {
            _detector = PluginFactory.GetDeviceRegistry().CreateMotionDetector();
            if (_detector == null)
                return null;
            _detector.SetZones(_zones);
        }
        return _detector.Detect(new ImageDataFrame(image, false));
    }
}

/// <summary>The people counter's preview motion detector.</summary>
class PeopleCountingMotionDetector : TrackingMotionDetector
{
}

static class FrameDecodingServiceExtensions
{
    /// <summary>A live picture's bytes (already decoded by the client) as an image: its pixel size and rows from its length.</summary>
    public static ImageData DecodeToArray(this FrameDecodingService service, byte[] data, int width, int height)
    {
        if (data == null || width <= 0 || height <= 0)
            return null;
        return new ImageData(width, height, data, DateTime.UtcNow, data.Length * 8 / (width * height), data.Length / height);
    }
}
