/*
 * Wraps a plate recognizer for one video channel: it opens the recognizer once the frame size is
 * known, picks which parts of each frame to scan from the motion-detector and analysed-zone
 * settings, and turns detections into plate events on a queue. Callers open the recognizer with
 * OpenRecognizer before DetectPlates, then pass each detection to TrackPlateEvent. TrackPlateEvent
 * uses a caller-owned track dictionary keyed by StructSize to decide which detections to enqueue.
 * A per-instance dictionary of plates and UTC times drops repeats within
 * TimeSecNotRecognizeSamePlate seconds, and OpenRecognizer and DetectPlates hold a caller-supplied
 * lock while they use the recognizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoVPRSPlugin;
using CommonTools.DataQueue;

internal class PlateRecognizer {
    private readonly ChannelSettings _settings; private readonly PlateRecognizer2 _recognizer;
    /// <summary>
    /// Maps each reported VendorCode to the UTC time it was last accepted; only IsPlateReportable
    /// reads or writes it, and no lock guards it.
    /// </summary>
    private readonly Dictionary<string, DateTime> _lastSeenPlates = new Dictionary<string, DateTime>();
    public PlateRecognizer(ChannelSettings settings, PlateRecognizer2 recognizer) {
        _settings = settings;
        _recognizer = recognizer;
    }
    public void Release() {}
    /// <summary>
    /// Acts only when not yet opened and the frame has a positive size, so early zero-sized frames
    /// just return false. A failed open, settings or size step throws CarException rather than
    /// returning false. On success the frame size is written back so that ApplyPlateSize can spot
    /// later resolution changes.
    /// </summary>
    public bool OpenRecognizer(ref bool opened, ref int width, ref int height, Object syncRoot, MotionFrame frame) {
        if (!opened && frame.FrameWidth > 0 && frame.FrameHeight > 0) {
            lock (syncRoot) {
                opened = _recognizer.OpenRecognizer((UInt32)frame.FrameWidth, (UInt32)frame.FrameHeight, _settings.AutoVPRSCountries);
                if (!opened) throw new PlateRecognition.CarException("Fail OpenRecognition");
                if (!_recognizer.ApplyChannelSettings(_settings)) throw new PlateRecognition.CarException("Fail can't set settings.");
                if (_recognizer.IsOpened && !_recognizer.ApplyPlateSizeLimits(_settings, frame.FrameWidth, frame.FrameHeight)) throw new PlateRecognition.CarException("Fail set new  plate size.");
            }
            width = frame.FrameWidth; height = frame.FrameHeight;
        }
        if (!opened) return false;
        return true;
    }
    /// <summary>
    /// Channel settings are reapplied on every call, but plate size limits are sent only when the
    /// frame size differs from the stored one; for example, a switch from 1280x720 to 1920x1080
    /// updates both refs and then the limits.
    /// </summary>
    public void ApplyPlateSize(ref int width, ref int height, MotionFrame frame) {
        if (!_recognizer.ApplyChannelSettings(_settings)) throw new PlateRecognition.CarException("Fail can't set settings.");
        if (frame.FrameWidth != width || frame.FrameHeight != height) {
            width = frame.FrameWidth; height = frame.FrameHeight;
            if (_recognizer.IsOpened && !_recognizer.ApplyPlateSizeLimits(_settings, frame.FrameWidth, frame.FrameHeight)) throw new PlateRecognition.CarException("Fail set new  plate size.");
        }
    }
    /// <summary>
    /// An interval of zero turns suppression off. A repeat inside the window is dropped without
    /// refreshing its time, so with 10 s, sightings at 0, 4 and 11 s are reported at 0 and 11.
    /// </summary>
    private Boolean IsPlateReportable(String plate) {
        if (_settings.TimeSecNotRecognizeSamePlate.Equals(0d)) return true;
        if (!_lastSeenPlates.ContainsKey(plate)) {
            _lastSeenPlates.Add(plate, DateTime.UtcNow);
            return true;
        }
        TimeSpan elapsed = DateTime.UtcNow - _lastSeenPlates[plate];
        // An elapsed time of zero or less, from the same tick or a clock step back, counts as
        // reportable.
        if (elapsed.TotalSeconds < _settings.TimeSecNotRecognizeSamePlate && elapsed.TotalSeconds > 0) return false;
        _lastSeenPlates[plate] = DateTime.UtcNow;
        // After a plate is accepted, entries older than the window or stamped in the future are
        // purged, which keeps the dictionary to recent plates; the entry just refreshed has an
        // elapsed time near zero and stays.
        List<String> expired = new List<String>();
        foreach (KeyValuePair<String, DateTime> entry in this._lastSeenPlates) {
            elapsed = DateTime.UtcNow - entry.Value;
            if (elapsed.TotalSeconds > _settings.TimeSecNotRecognizeSamePlate || elapsed.TotalSeconds < 0) expired.Add(entry.Key);
        }
        foreach (String key in expired) {
            _lastSeenPlates.Remove(key);
        }
        return true;
    }
    private void EnqueuePlateEvent(HaspNativeInfo info, int direction, DataQueue<PlateRecognizedEvent> queue, MotionFrame frame) {
        if (IsPlateReportable(info.VendorCode)) {
            PlateRecognizedEvent plateEvent = CreatePlateEvent(info, direction, frame);
            ((DataQueueBase<PlateRecognizedEvent>)queue).Enqueue(plateEvent);
        }
    }
    /// <summary>
    /// For a known track, only flags 2 and 4 cause action. If the plate matches, flag 2 ends the
    /// track quietly; if it differs, flag 2 ends the track and enqueues, while flag 4 alone only
    /// replaces the stored plate. An unknown track is always offered for enqueueing and is stored
    /// only when flags 1, 2 and 4 are all clear.
    /// </summary>
    public void TrackPlateEvent(ref Dictionary<UInt32, String> tracks, HaspNativeInfo info, ref DataQueue<PlateRecognizedEvent> queue, MotionFrame frame) {
        int direction = GetDirection(info);
        if (tracks.ContainsKey(info.StructSize)) {
            String trackedPlate;
            if ((HasFlag2(info.Flags) || HasFlag4(info.Flags)) && tracks.TryGetValue(info.StructSize, out trackedPlate)) {
                if (info.VendorCode == trackedPlate) {
                    if (HasFlag2(info.Flags)) tracks.Remove(info.StructSize);
                } else {
                    if (HasFlag2(info.Flags)) {
                        tracks.Remove(info.StructSize); EnqueuePlateEvent(info, direction, queue, frame);
                    } else tracks[info.StructSize] = info.VendorCode; 
                }  
            }
        } else {
            if (!HasFlag2(info.Flags) && !HasFlag1(info.Flags) && !HasFlag4(info.Flags)) tracks.Add(info.StructSize, info.VendorCode);
            EnqueuePlateEvent(info, direction, queue, frame);
        }
    }
    /// <summary>
    /// The two settings select one of four strategies, and each strategy runs entirely under
    /// syncRoot.
    /// </summary>
    public HaspNativeInfo[] DetectPlates(MotionFrame frame, Boolean skipRecognition, UInt32 timestamp, Object syncRoot) {
        if (!_settings.ModuleEnableMotionDetector && _settings.FrameAnalisedZones.Count.Equals(0)) {
            lock (syncRoot) {
                return RecognizeWholeFrame(frame, skipRecognition, timestamp);
            }
        } else if (!_settings.ModuleEnableMotionDetector && !_settings.FrameAnalisedZones.Count.Equals(0)) {
            lock (syncRoot) {
                return RecognizeZones(frame, skipRecognition, timestamp);
            }
        } else if (_settings.ModuleEnableMotionDetector && _settings.FrameAnalisedZones.Count.Equals(0)) {
            lock (syncRoot) {
                return RecognizeOnMotion(frame, skipRecognition, timestamp);
            }
        } else if (_settings.ModuleEnableMotionDetector && !_settings.FrameAnalisedZones.Count.Equals(0)) {
            lock (syncRoot) {
                return RecognizeMotionZones(frame, skipRecognition, timestamp);
            }
        }
        return null;
    }
    private HaspNativeInfo[] RecognizeWholeFrame(MotionFrame frame, Boolean skipRecognition, UInt32 timestamp) {
        HaspNativeInfo[] result = new HaspNativeInfo[0];
        IntRect[] regions = new IntRect[1];
        regions[0] = new IntRect(0, 0, frame.FrameWidth, frame.FrameHeight);
        _recognizer.SetPlateRegions(regions);
        if (!skipRecognition) result = _recognizer.RecognizeFrame(frame, timestamp, false);
        return result;
    }
    private HaspNativeInfo[] RecognizeZones(MotionFrame frame, Boolean skipRecognition, UInt32 timestamp) {
        HaspNativeInfo[] result = new HaspNativeInfo[0];
        IntRect[] regions = new IntRect[_settings.FrameAnalisedZones.Count];
        for (int index = 0; index < regions.Length; index++) {
            System.Windows.Rect zone = _settings.FrameAnalisedZones[index];
            // Zones are fractions of the frame, scaled to pixels; for example, Left 0.25 on a
            // 1280-wide frame gives 320. The scaled right and bottom edges are passed as the last
            // two arguments.
            regions[index] = new IntRect((Int32)(zone.Left * frame.FrameWidth), (Int32)(zone.Top * frame.FrameHeight), (Int32)(zone.Right * frame.FrameWidth),(Int32)(zone.Bottom * frame.FrameHeight));
        }
        _recognizer.SetPlateRegions(regions);
        if (!skipRecognition) result = _recognizer.RecognizeFrame(frame, timestamp, false);
        return result;
    }
    private HaspNativeInfo[] RecognizeOnMotion(MotionFrame frame, Boolean skipRecognition, UInt32 timestamp) {
        HaspNativeInfo[] result = new HaspNativeInfo[0];
        // With any motion the whole frame is set as the region; with none, RecognizeFrame is
        // called with true and SetPlateRegions is not called.
        if (frame.MotionRegions != null && frame.MotionRegions.Count > 0) {
            IntRect[] regions = new IntRect[1];
            regions[0] = new IntRect(0, 0, frame.FrameWidth, frame.FrameHeight);
            _recognizer.SetPlateRegions(regions);
            if (!skipRecognition) result = _recognizer.RecognizeFrame(frame, timestamp, false);
        } else if (!skipRecognition) result = _recognizer.RecognizeFrame(frame, timestamp, true);
        return result;
    }
    private HaspNativeInfo[] RecognizeMotionZones(MotionFrame frame, Boolean skipRecognition, UInt32 timestamp) {
        HaspNativeInfo[] result = new HaspNativeInfo[0];
        List<System.Windows.Rect> activeZones = new List<System.Windows.Rect>(20);
        foreach (System.Windows.Rect zone in this._settings.FrameAnalisedZones) {
            Boolean hasMotion = false;
            System.Windows.Rect zoneCopy = zone;
            if (frame.MotionRegions != null) {
                // The loop only sets the flag, so a zone is active if any motion region intersects
                // it; when MotionRegions is null, no zone is active.
                foreach (System.Windows.Rect motion in frame.MotionRegions.Where(zoneCopy.IntersectsWith)) hasMotion = true;
                if (hasMotion) activeZones.Add(zone);
            }
        }
        IntRect[] regions = new IntRect[activeZones.Count];
        for (int index = 0; index < regions.Length; index++) {
            System.Windows.Rect activeZone = activeZones[index];
            regions[index] = new IntRect((Int32)(activeZone.Left * frame.FrameWidth), (Int32)(activeZone.Top * frame.FrameHeight), (Int32)(activeZone.Right * frame.FrameWidth),(Int32)(activeZone.Bottom * frame.FrameHeight));
        }
        // When no zone is active, this falls back to the same motion-less call as
        // RecognizeOnMotion.
        if (regions.Length != 0) {
            _recognizer.SetPlateRegions(regions);
            if (!skipRecognition) result = _recognizer.RecognizeFrame(frame, timestamp, false);
        } else if (!skipRecognition) result = _recognizer.RecognizeFrame(frame, timestamp, true);
        return result;
    }
    private Boolean HasFlag2(UInt32 flags) {
        if ((2 & flags) == 0) return false;
        return true;
    }
    private Boolean HasFlag1(UInt32 flags) {
        if ((1 & flags) == 0) return false;
        return true;
    }
    private Boolean HasFlag4(UInt32 flags) {
        if ((4 & flags) == 0) return false;
        return true;
    }
    private AutoVPRSPlugin.PlateRecognizedEvent CreatePlateEvent(HaspNativeInfo info, int direction, MotionFrame frame) {
        // Multiplying by 10 turns ExpiryTime into 100 ns ticks, so it counts microseconds since
        // DateTime.MinValue; ToUniversalTime leaves a Utc-kind value unchanged.
        DateTime time = new DateTime(info.ExpiryTime * 10L, DateTimeKind.Utc).ToUniversalTime();
        Double frameWidth = frame.FrameWidth;
        Double frameHeight = (Double)frame.FrameHeight;
        // Box edges are normalised by frame size, with ProductId and LicenseType horizontal and
        // SlotNumber and DriverVersion vertical; for example, ProductId 320 on a width of 1280
        // gives 0.25.
        Double left = (Double)info.ProductId / frameWidth;
        Double top = info.SlotNumber / frameHeight;
        Double right = (Double)info.LicenseType / frameWidth;
        Double bottom = info.DriverVersion / frameHeight;
        return new AutoVPRSPlugin.PlateRecognizedEvent(
            info.VendorCode, info.SerialNumber, time,
            left, top, right, bottom, info.Score, info.Ratio, direction);
    }
    /// <summary>
    /// Returns 0 when direction use is off or ErrorCode is -1, 0 or 2. Otherwise the gap to the
    /// configured direction's hash, taken modulo 7, gives 1 for 0 or 1 and -1 otherwise; for
    /// example, ErrorCode 5 with hash 4 gives 1, and with hash 3 gives -1.
    /// </summary>
    private Int32 GetDirection(HaspNativeInfo info) {
        if (_settings.PluginUseDirection) {
            if (info.ErrorCode == -1 || info.ErrorCode == 0 || info.ErrorCode == 2) return 0;
            if (Math.Abs(info.ErrorCode - _settings.PluginMotionDirection.GetHashCode()) % 7 <= 1) return 1;
			return -1;
        }        
        return 0;
    }
}
