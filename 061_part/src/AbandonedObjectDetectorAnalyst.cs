/*
 * Runs one native abandoned-object detector per configured zone on downscaled video frames and
 * turns its per-object results into delete, warning and alert events. Initialize reads the channel
 * settings and creates a native handle for each zone. The first ProcessFrame call, once the scaled
 * frame size is known, sends each zone's start parameters; every frame then goes through Process
 * for all zones under a lock shared with Dispose. Results are read per zone, converted to
 * frame-relative rectangles and checked against the zone's pixel map before a warning or alert is
 * raised. Failures in handle creation, in start parameters or as native exceptions during Process
 * set fatalError, after which frames are ignored.
 */
using AbandonedObjectDetection;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.AbandonedObjectDetector;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
/// <summary>
/// Plugin analyst with its own settings; the attribute names a localized resource key for its
/// display name.
/// </summary>
[Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124"), PluginHasSettings, PluginGUILocalizedName("Plugins.AbandonedObjectDetector.PluginName")]
public class AbandonedObjectDetectorAnalyst : VideoAnalyst {
    /// <summary>
    /// Set once in Initialize and read on the first frame for start parameters and on every result
    /// for zone lookups.
    /// </summary>
    private AnalystSettings analystSettings = null;
    /// <summary>
    /// Fixed at Initialize and bounds every per-zone loop, including the one in Dispose.
    /// </summary>
    private int zoneCount;
    /// <summary>
    /// Sent to the native library as the Margin start parameter.
    /// </summary>
    private const double SceneAdaptationRate = 11;
    /// <summary>
    /// Sent to the native library as the Mode start parameter.
    /// </summary>
    private const int CheckingFrequency = 2;
    /// <summary>
    /// One native detector handle per zone, at the same index as ZonesWithSettings; zero means no
    /// live detector.
    /// </summary>
    private IntPtr[] detectorInstances;
    /// <summary>
    /// Start parameters need the scaled frame size, so they are sent on the first processed frame
    /// rather than in Initialize.
    /// </summary>
    bool isInitialized = false;
    /// <summary>
    /// Once set, ProcessFrame returns at once for every later frame.
    /// </summary>
    bool fatalError = false;
    private readonly object syncRoot = new object();
    public override void Initialize(Guid sessionId, IPluginAnalystToolSet toolSet, PluginEnvironment environment) {
        // Falls back to default settings when the channel holds none or holds an object of another
        // type.
        var settings = ((environment.pluginSettings.channelSpecificSettings as AnalystSettings) ?? AnalystSettings.DefaultSettings());
        analystSettings = settings;
        zoneCount = analystSettings.ZonesWithSettings.Count;
        detectorInstances = new IntPtr[zoneCount];
        for (int i = 0; i < zoneCount; i++) {
            detectorInstances[i] = IntPtr.Zero;
        }
        for (int i = 0; i < zoneCount; i++) {
            try {
                // A nonzero status from InitAOD counts as failure; the throw routes it through the
                // same catch as native exceptions, and handles already created for earlier zones
                // stay in the array where Dispose finds them.
                if (detectorInstances[i] == IntPtr.Zero && AodNativeMethods.InitAOD(ref detectorInstances[i]) != 0) {
                    throw new ApplicationException();
                }
            } catch {
                fatalError = true;
                throw;
            }
        }
    }
    public unsafe override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background) {
        if (fatalError) return;
        // Scale factor that fits the frame to a 320x240 floor: for 1920x1080, min(6, 4.5) = 4.5
        // gives 427x240, so one side lands on its target and the other is at least its target.
        double scale = Math.Min(image.Size.Width / 320d, image.Size.Height / 240d);
        int scaledWidth = (int)Math.Round(image.Size.Width / scale);
        int scaledHeight = (int)Math.Round(image.Size.Height / scale);
        var scaledSize = new System.Drawing.Size(scaledWidth, scaledHeight);
        // All later coordinates, including the normalized boxes, refer to this scaled image, not
        // the source frame.
        image = ImageScaler.Resize(image, scaledSize, IppScaleQuality.Linear);
        if (!isInitialized) {
            for (int i = 0; i < zoneCount; i++) {
                var startParams = default(AodStartParams);
                startParams.FrameWidth = image.Size.Width;
                startParams.FrameHeight = image.Size.Height;
                startParams.MinObjectSize.Width = analystSettings.ZonesWithSettings[i].ZoneSettings.MinObjectWidthKoef;
                startParams.MinObjectSize.Height = analystSettings.ZonesWithSettings[i].ZoneSettings.MinObjectHeightKoef;
                startParams.MaxObjectSize.Width = analystSettings.ZonesWithSettings[i].ZoneSettings.MaxObjectWidthKoef;
                startParams.MaxObjectSize.Height = analystSettings.ZonesWithSettings[i].ZoneSettings.MaxObjectHeightKoef;
                startParams.Scene = analystSettings.SceneType;
                startParams.Margin = SceneAdaptationRate;
                startParams.Mode = CheckingFrequency;
                // ZoneMode is 1 only for zones in WithWarning mode.
                startParams.ZoneMode = analystSettings.ZonesWithSettings[i].ZoneSettings.ZoneAnalystMode == ZoneAnalystMode.WithWarning ? 1 : 0;
                // Times are rounded to whole seconds, so 2.6 s becomes 3.
                startParams.AlarmSeconds = (int)Math.Round(analystSettings.ZonesWithSettings[i].ZoneSettings.AlarmTime.TotalSeconds);
                startParams.WarningSeconds = (int)Math.Round(analystSettings.ZonesWithSettings[i].ZoneSettings.WarningTime.TotalSeconds);
                try {
                    if (AodNativeMethods.SetStartParams(ref detectorInstances[i], ref startParams) != 0) {
                        throw new ApplicationException();
                    }
                } catch {
                    // A failed zone leaves isInitialized false, and with fatalError set no later
                    // frame reaches this loop again.
                    fatalError = true;
                    isInitialized = false;
                    throw;
                }
            }
            // Set only after every zone has accepted its parameters.
            isInitialized = true;
        }
        try {
            var frame = new AodFrameData() {
                Width = image.Size.Width,
                Height = image.Size.Height,
                Stride = image.Stride,
                TimestampTicks = image.Timestamp.Ticks
            };
            // Pins the pixel buffer so the native code reads a fixed address; the pointer is valid
            // only inside this block.
            fixed (byte* pixels = image.Data) {
                frame.DataPointer = pixels;
                // Shares a lock with Dispose so handles are not disposed while a frame is
                // in flight.
                lock (syncRoot) {
                    for (int zoneIndex = 0; zoneIndex < zoneCount; zoneIndex++) {
                        // Stops the whole frame before any results are read for any zone.
                        if (detectorInstances[zoneIndex] == IntPtr.Zero) {
                            return;
                        } else if (AodNativeMethods.Process(ref detectorInstances[zoneIndex], ref frame) != 0) {
                            // This ApplicationException is not caught by the SEHException handler
                            // below, so it leaves fatalError false.
                            throw new ApplicationException();
                        }
                    }
                }
            }
        } catch (SEHException) {
            fatalError = true;
            throw;
        }
        // Results are read outside the lock, one zone at a time.
        for (int zoneIndex = 0; zoneIndex < zoneCount; zoneIndex++) {
            var data = new AodResult();
            // Only a zero status yields objects, and each successful read is paired with
            // ClearAodResult after the objects are handled.
            if (AodNativeMethods.GetAodResult(ref detectorInstances[zoneIndex], ref data) == 0) {
                int idOffset = 0;
                for (int objectIndex = 0; objectIndex < data.ObjectCount; objectIndex++) {
                    // IDs are packed as 16 consecutive bytes per object, so object 2 starts at
                    // byte 32.
                    byte[] idBytes = new byte[16];
                    for (int b = 0; b < 16; b++) {
                        idBytes[b] = data.ObjectIdBytes[idOffset + b];
                    }
                    var objectId = new Guid(idBytes);
                    idOffset += 16;
                    int eventType = data.EventTypes[objectIndex];
                    // Boxes hold four ints per object (x, y, width, height), so object 2 starts at
                    // index 8.
                    int box = 4 * objectIndex;
                    switch (eventType) {
                    // Event type 0 removes the object by id without any zone check.
                    case 0: {
                            var abandonedObjectDeleteEvent = new AbandonedObjectDeleteEvent(objectId);
                            GenerateEvent(abandonedObjectDeleteEvent, false);
                        }
                        break;
                    case 1: {
                            // Dividing by the scaled size gives 0..1 coordinates: x = 160 with a
                            // width of 427 becomes about 0.375.
                            var region = new AbandonedObjectRecord(new Rect(data.BoundingBoxes[box] / (double)scaledWidth, data.BoundingBoxes[box + 1] / (double)scaledHeight, data.BoundingBoxes[box + 2] / (double)scaledWidth, data.BoundingBoxes[box + 3] / (double)scaledHeight), data.Durations[objectIndex], objectId);
                            // A warning is raised only when more than half of the box lies on the
                            // zone's pixel map.
                            if (IsRegionOccupied(region, scaledWidth, scaledHeight, analystSettings.ZonesWithSettings[zoneIndex])) {
                                var warningEvent = new AbandonedObjectWarningEvent(region, analystSettings.ZonesWithSettings[zoneIndex].Base.Id);
                                GenerateEvent(warningEvent, false);
                            }
                        }
                        break;
                    case 2: {
                            var region = new AbandonedObjectRecord(new Rect(data.BoundingBoxes[box] / (double)scaledWidth, data.BoundingBoxes[box + 1] / (double)scaledHeight, data.BoundingBoxes[box + 2] / (double)scaledWidth, data.BoundingBoxes[box + 3] / (double)scaledHeight), data.Durations[objectIndex], objectId);
                            if (IsRegionOccupied(region, scaledWidth, scaledHeight, analystSettings.ZonesWithSettings[zoneIndex])) {
                                var alertEvent = new AbandonedObjectAlertEvent(region, analystSettings.ZonesWithSettings[zoneIndex].Base.Id);
                                // Alerts differ from warnings in passing true to GenerateEvent.
                                GenerateEvent(alertEvent, true);
                            }
                        }
                        break;
                    // Other event codes are ignored.
                    default:
                        break;
                    }
                }
                AodNativeMethods.ClearAodResult(ref detectorInstances[zoneIndex], ref data);
            }
        }
    }
    public override void Dispose() {
        // The library zeroes each handle it disposes, so a later frame stops at the zero handle.
        lock (syncRoot) {
            for (int i = 0; i < zoneCount; i++) {
                if (detectorInstances[i] != IntPtr.Zero) {
                    AodNativeMethods.Dispose(ref detectorInstances[i]);
                }
            }
        }
    }
    /// <summary>
    /// Commands are not handled; every call returns null.
    /// </summary>
    public override object ProcessCommand(object settingsObject) {
        return null;
    }
    /// <summary>
    /// Returns the channel settings unchanged.
    /// </summary>
    public override PluginSettings ShowSettings(Guid deviceId, ISettingsHost host, PluginSettings channelSettings) {
        return channelSettings;
    }
    /// <summary>
    /// Builds frame data for 24-bit pixels; the timestamp uses ToBinary, which also encodes the
    /// DateTimeKind, unlike the raw tick value sent in ProcessFrame.
    /// </summary>
    public unsafe AodFrameData ToFrameData(ImageData image) {
        var input = new AodFrameData() {
            Width = image.Size.Width,
            Height = image.Size.Height,
            BitsPerPixel = 24,
            Stride = image.Stride
        };
        fixed (byte* pixels = &image.Data[0]) {
            input.DataPointer = pixels;
        }
        input.TimestampTicks = image.Timestamp.ToBinary();
        return input;
    }
    public bool IsRegionOccupied(AbandonedObjectRecord region, int width, int height, AodZone zone) {
        bool occupied = false;
        int j = 0;
        // Rebuilds the zone's pixel map at the given size before counting, so the map and the box
        // share one coordinate space.
        zone.Base.InitPixelMap(width, height);
        // Converts the normalized box back to pixels by rounding x, y, width and height
        // separately.
        var r = new System.Windows.Int32Rect((int)Math.Round(region.BoundingRect.X * width), (int)Math.Round(region.BoundingRect.Y * height), (int)Math.Round(region.BoundingRect.Width * width), (int)Math.Round(region.BoundingRect.Height * height));
        for (int k = r.X; k < r.X + r.Width; k++) {
            for (int n = r.Y; n < r.Y + r.Height; n++) {
                // The map is indexed row first, so n is the y coordinate and k is the x
                // coordinate.
                if (zone.Base.pixelMap[n, k] > 0) j++;
            }
        }
        // Strict majority: a 10x10 box needs at least 51 zone pixels, and an empty box gives 0 >
        // 0, which is false, so it is never occupied.
        if (j > 0.5 * r.Width * r.Height) occupied = true;
        return occupied;
    }
    /// <summary>
    /// Lists each zone's id and name for the host; null settings or a null zone list give an empty
    /// list.
    /// </summary>
    public List<VideoAnalystZone> GetZones(object settingsObject) {
        var tmpList = new List<VideoAnalystZone>();
        AnalystSettings analystSettings = (settingsObject as AnalystSettings);
        if (analystSettings == null || analystSettings.ZonesWithSettings == null)
            return tmpList;
        tmpList.AddRange(analystSettings.ZonesWithSettings.Select(zone => new VideoAnalystZone(zone.Base.Id, zone.Base.Name)));
        return tmpList;
    }
}
