/*
 * Turns video frames into queued plate events. The caller opens the recognizer with
 * TryApplyFrameSize once a frame with a positive size arrives, refreshes settings and plate sizes
 * per frame with ApplyFrameSize, and calls DetectPlates. DetectPlates picks one of four
 * recognition modes from the motion-detector setting and the configured zones. Each result then
 * goes to UpdateTrackedPlates, which uses a caller-owned map keyed by plate Version, together with
 * a time window of recently reported numbers, to decide whether to enqueue an event. Recognizer
 * access in TryApplyFrameSize and DetectPlates is serialized on the caller's syncRoot.
 */
using System.Collections.Generic;
public class PlateReader {
    private readonly AutoVPRSPlugin.ChannelSettings _settings;
    private readonly PlateRecognizer _recognizer;
    /// <summary>
    /// Maps a plate number to the UTC time it was last reported. Only ShouldReportPlate reads or
    /// writes it, and nothing locks it.
    /// </summary>
    private readonly Dictionary<string, System.DateTime> _lastSeenPlates = new Dictionary<string, System.DateTime>();
    public PlateReader(AutoVPRSPlugin.ChannelSettings settings, PlateRecognizer recognizer) {
        _settings = settings;
        _recognizer = recognizer;
    }
    public void Release() {
    }
    /// <summary>
    /// The state isOpened, frameWidth and frameHeight belongs to the caller and is passed by ref so
    /// it can be updated here. Opening happens only while isOpened is false and the frame has a
    /// positive size; any later failure throws. The result is true if the recognizer was already
    /// open or was just opened.
    /// </summary>
    public bool TryApplyFrameSize(ref bool isOpened, ref int frameWidth, ref int frameHeight, object syncRoot, VideoFrame frame) {
        if (!isOpened && frame.Width > 0 && frame.Height > 0) {
            lock (syncRoot) {
                // isOpened is written before the check, so a failed Open leaves the caller's flag
                // false and the next frame tries again.
                isOpened = _recognizer.Open((uint)frame.Width, (uint)frame.Height, _settings.AutoVPRSCountries);
                if (!isOpened) {
                    throw new System.Exception("Fail OpenRecognition");
                }
                if (!_recognizer.ApplyChannelSettings(_settings)) {
                    throw new System.Exception("Fail can't set settings.");
                }
                // When the handle is invalid, plate sizes are skipped rather than treated as an
                // error.
                if (_recognizer.IsHandleValid && !_recognizer.SetPlateSizes(_settings, frame.Width, frame.Height)) {
                    throw new System.Exception("Fail set new  plate size.");
                }
            }
            // The size is recorded only after a successful open, so ApplyFrameSize compares later
            // frames against the size the recognizer was set up with.
            frameWidth = frame.Width;
            frameHeight = frame.Height;
        }
        if (!isOpened) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Channel settings are re-applied on every call without taking the lock. Plate sizes change
    /// only when the size differs: a stored 1920x1080 and a 1280x720 frame give a stored 1280x720
    /// and SetPlateSizes(1280, 720).
    /// </summary>
    public void ApplyFrameSize(ref int frameWidth, ref int frameHeight, VideoFrame frame) {
        if (!_recognizer.ApplyChannelSettings(_settings)) {
            throw new System.Exception("Fail can't set settings.");
        }
        if (frame.Width != frameWidth || frame.Height != frameHeight) {
            // The stored size is updated before SetPlateSizes, so if that call throws, the next
            // call sees matching sizes and does not retry it.
            frameWidth = frame.Width;
            frameHeight = frame.Height;
            if (_recognizer.IsHandleValid && !_recognizer.SetPlateSizes(_settings, frame.Width, frame.Height)) {
                throw new System.Exception("Fail set new  plate size.");
            }
        }
    }
    /// <summary>
    /// A window of 0 turns suppression off. With a 10 s window, a plate first seen at t=0 is
    /// reported. At t=4 it is suppressed and its timestamp stays at 0. At t=12 it is reported again
    /// and its timestamp resets to 12.
    /// </summary>
    private bool ShouldReportPlate(string plateNumber) {
        if (_settings.TimeSecNotRecognizeSamePlate.Equals(0d)) {
            return true;
        }
        if (!_lastSeenPlates.ContainsKey(plateNumber)) {
            _lastSeenPlates.Add(plateNumber, System.DateTime.UtcNow);
            return true;
        }
        System.TimeSpan elapsed = System.DateTime.UtcNow - _lastSeenPlates[plateNumber];
        // An elapsed time of exactly zero, or a negative one after the clock moves back, is not
        // suppressed.
        if (elapsed.TotalSeconds < _settings.TimeSecNotRecognizeSamePlate && elapsed.TotalSeconds > 0d) {
            return false;
        }
        // Expired entries are swept only on this re-report path, not when a new plate is added.
        // Entries older than the window or dated in the future are removed, and the entry just
        // refreshed stays.
        _lastSeenPlates[plateNumber] = System.DateTime.UtcNow;
        System.Collections.Generic.List<string> expired = new System.Collections.Generic.List<string>();
        foreach (System.Collections.Generic.KeyValuePair<string, System.DateTime> entry in _lastSeenPlates) {
            elapsed = System.DateTime.UtcNow - entry.Value;
            if (elapsed.TotalSeconds > _settings.TimeSecNotRecognizeSamePlate || elapsed.TotalSeconds < 0d) {
                expired.Add(entry.Key);
            }
        }
        foreach (string key in expired) {
            _lastSeenPlates.Remove(key);
        }
        return true;
    }
    private void EnqueuePlate(PlateResult plate, int direction, CommonTools.DataQueue.DataQueue<AutoVPRSPlugin.PlateRecognizedEvent> queue) {
        if (ShouldReportPlate(plate.PlateNumber)) {
            AutoVPRSPlugin.PlateRecognizedEvent plateEvent = CreateEvent(plate, direction);
            ((CommonTools.DataQueue.DataQueueBase<AutoVPRSPlugin.PlateRecognizedEvent>)queue).Enqueue(plateEvent);
        }
    }
    /// <summary>
    /// trackedPlates maps plate.Version to the last number seen for it. The direction is computed
    /// first and used by every path that enqueues. Every enqueue still passes through the
    /// ShouldReportPlate time window.
    /// </summary>
    public void UpdateTrackedPlates(ref System.Collections.Generic.Dictionary<uint, string> trackedPlates, PlateResult plate, ref CommonTools.DataQueue.DataQueue<AutoVPRSPlugin.PlateRecognizedEvent> queue, VideoFrame frame) {
        int direction = GetDirection(plate);
        if (trackedPlates.ContainsKey(plate.Version)) {
            string trackedNumber;
            // For a tracked Version with bit 2 or bit 4 set: a matching number with bit 2 is
            // dropped from the map and produces no event; a changed number with bit 2 is dropped
            // and enqueued; a changed number with only bit 4 replaces the stored number without an
            // event. A tracked Version with neither bit set does nothing.
            if ((HasFlag2(plate.Flags) || HasFlag4(plate.Flags)) && trackedPlates.TryGetValue(plate.Version, out trackedNumber)) {
                if (plate.PlateNumber == trackedNumber) {
                    if (HasFlag2(plate.Flags)) {
                        trackedPlates.Remove(plate.Version);
                        return;
                    }
                } else {
                    if (HasFlag2(plate.Flags)) {
                        trackedPlates.Remove(plate.Version);
                        EnqueuePlate(plate, direction, queue);
                        return;
                    }
                    trackedPlates[plate.Version] = plate.PlateNumber;
                    return;
                }
            }
        } else {
            // An untracked Version is remembered only when none of bits 1, 2 or 4 is set, but it
            // is always offered for enqueueing.
            if (!HasFlag2(plate.Flags) && !HasFlag1(plate.Flags) && !HasFlag4(plate.Flags)) {
                trackedPlates.Add(plate.Version, plate.PlateNumber);
            }
            EnqueuePlate(plate, direction, queue);
        }
    }
    /// <summary>
    /// The four branches cover every combination of the motion-detector flag and an empty or
    /// non-empty zone list. Each enters syncRoot with the lockTaken pattern, so Exit runs only if
    /// Enter actually acquired the lock.
    /// </summary>
    public PlateResult[] DetectPlates(VideoFrame frame, bool skipRecognition, uint frameTime, object syncRoot) {
        object lockObject;
        bool lockTaken;
        PlateResult[] result;
        if (!_settings.ModuleEnableMotionDetector && _settings.FrameAnalisedZones.Count == 0) {
            lockObject = syncRoot;
            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                result = RecognizeFullFrame(frame, skipRecognition, frameTime);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        } else if (!_settings.ModuleEnableMotionDetector && _settings.FrameAnalisedZones.Count != 0) {
            lockObject = syncRoot;
            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                result = RecognizeZones(frame, skipRecognition, frameTime);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        } else if (_settings.ModuleEnableMotionDetector && _settings.FrameAnalisedZones.Count == 0) {
            lockObject = syncRoot;
            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                result = RecognizeOnMotion(frame, skipRecognition, frameTime);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        } else if (_settings.ModuleEnableMotionDetector && _settings.FrameAnalisedZones.Count != 0) {
            lockObject = syncRoot;
            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                result = RecognizeMotionZones(frame, skipRecognition, frameTime);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        } else {
            return null;
        }
        return result;
    }
    private PlateResult[] RecognizeFullFrame(VideoFrame frame, bool skipRecognition, uint frameTime) {
        // Zones are set even when skipRecognition is true, so the recognizer's zone state follows
        // the current frame while an empty array is returned.
        PlateResult[] plates = new PlateResult[0];
        NativeBox[] zones = new NativeBox[1];
        zones[0] = new NativeBox(0, 0, frame.Width, frame.Height);
        _recognizer.SetZones(zones);
        if (!skipRecognition) {
            plates = _recognizer.Recognize(frame, frameTime, false);
        }
        return plates;
    }
    private PlateResult[] RecognizeZones(VideoFrame frame, bool skipRecognition, uint frameTime) {
        PlateResult[] plates = new PlateResult[0];
        NativeBox[] zones = new NativeBox[_settings.FrameAnalisedZones.Count];
        for (int i = 0; i < zones.Length; i++) {
            System.Windows.Rect zone = _settings.FrameAnalisedZones[i];
            // Zones are stored as fractions of the frame and scaled to pixels with truncation. For
            // example, (0.25, 0.5, 0.75, 1.0) on 1920x1080 becomes (480, 540, 1440, 1080).
            zones[i] = new NativeBox((int)(zone.Left * frame.Width), (int)(zone.Top * frame.Height), (int)(zone.Right * frame.Width), (int)(zone.Bottom * frame.Height));
        }
        _recognizer.SetZones(zones);
        if (!skipRecognition) {
            plates = _recognizer.Recognize(frame, frameTime, false);
        }
        return plates;
    }
    private PlateResult[] RecognizeOnMotion(VideoFrame frame, bool skipRecognition, uint frameTime) {
        PlateResult[] plates = new PlateResult[0];
        // When motion rectangles exist, the full frame is set as the zone and Recognize gets
        // false. Without motion, Recognize gets true and the zones are left as previously set.
        if (frame.MotionRects != null && frame.MotionRects.Count > 0) {
            NativeBox[] zones = new NativeBox[1];
            zones[0] = new NativeBox(0, 0, frame.Width, frame.Height);
            _recognizer.SetZones(zones);
            if (!skipRecognition) {
                plates = _recognizer.Recognize(frame, frameTime, false);
            }
        } else if (!skipRecognition) {
            plates = _recognizer.Recognize(frame, frameTime, true);
        }
        return plates;
    }
    private PlateResult[] RecognizeMotionZones(VideoFrame frame, bool skipRecognition, uint frameTime) {
        PlateResult[] plates = new PlateResult[0];
        List<System.Windows.Rect> activeZones = new List<System.Windows.Rect>(20);
        NativeBox[] zones;
        // Only configured zones that intersect at least one motion rectangle are kept. A null
        // MotionRects list therefore yields no zones, and the call falls through to the Recognize
        // call with true.
        foreach (System.Windows.Rect zone in _settings.FrameAnalisedZones) {
            bool hasMotion = false;
            System.Windows.Rect zoneRect = zone;
            if (frame.MotionRects != null) {
                // Motion rectangles are compared with the unscaled zone values, so both must share
                // the same coordinate space. The loop body only records that at least one
                // intersection exists.
                foreach (System.Windows.Rect motionRect in System.Linq.Enumerable.Where<System.Windows.Rect>((IEnumerable<System.Windows.Rect>)frame.MotionRects, new System.Func<System.Windows.Rect, bool>(zoneRect.IntersectsWith))) {
                    hasMotion = true;
                }
                if (hasMotion) {
                    activeZones.Add(zone);
                }
            }
        }
        zones = new NativeBox[activeZones.Count];
        for (int i = 0; i < zones.Length; i++) {
            System.Windows.Rect rect = activeZones[i];
            zones[i] = new NativeBox((int)(rect.Left * frame.Width), (int)(rect.Top * frame.Height), (int)(rect.Right * frame.Width), (int)(rect.Bottom * frame.Height));
        }
        // With no active zone, the zones from the previous call stay in place and Recognize is
        // called with true.
        if (zones.Length != 0) {
            _recognizer.SetZones(zones);
            if (!skipRecognition) {
                plates = _recognizer.Recognize(frame, frameTime, false);
            }
        } else if (!skipRecognition) {
            plates = _recognizer.Recognize(frame, frameTime, true);
        }
        return plates;
    }
    /// <summary>
    /// HasFlag2, HasFlag1 and HasFlag4 each test one bit of plate.Flags: 2, 1 and 4 respectively.
    /// </summary>
    private bool HasFlag2(uint flags) {
        if ((2u & flags) == 0u) {
            return false;
        }
        return true;
    }
    private bool HasFlag1(uint flags) {
        if ((1u & flags) == 0u) {
            return false;
        }
        return true;
    }
    private bool HasFlag4(uint flags) {
        if ((4u & flags) == 0u) {
            return false;
        }
        return true;
    }
    private AutoVPRSPlugin.PlateRecognizedEvent CreateEvent(PlateResult plate, int direction) {
        // DurationTicks is multiplied by 10 to become 100 ns DateTime ticks, so 1,000,000 gives
        // one second after 0001-01-01 UTC. ToUniversalTime leaves a Utc-kind value unchanged.
        return new AutoVPRSPlugin.PlateRecognizedEvent(plate.PlateNumber, plate.PlateCountry, new System.DateTime(plate.DurationTicks * 10L, System.DateTimeKind.Utc).ToUniversalTime(), (double)plate.X, (double)plate.Y, (double)plate.Width, (double)plate.Height, plate.ScaleY, plate.Confidence, direction);
    }
    /// <summary>
    /// Returns 0 when direction use is off or Reserved7 is -1, 0 or 2. Otherwise it returns 1 when
    /// |Reserved7 - hash| % 7 is at most 1, and -1 when it is not. With a hash of 3, Reserved7
    /// values 4 and 10 give 1, and 5 gives -1.
    /// </summary>
    private int GetDirection(PlateResult plate) {
        if (_settings.PluginUseDirection) {
            if (plate.Reserved7 == -1 || plate.Reserved7 == 0 || plate.Reserved7 == 2) {
                return 0;
            }
            if (System.Math.Abs(plate.Reserved7 - _settings.PluginMotionDirection.GetHashCode()) % 7 <= 1) {
                return 1;
            }
            return -1;
        }
        return 0;
    }
}
