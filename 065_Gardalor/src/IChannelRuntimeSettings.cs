/*
 * Exposes per-channel settings that change at runtime: panoramic mode, video correction, sound
 * volume and flags, washer, PTZ, secure connection, built-in camera analytics and PTZ tours. The
 * nullable flags allow an unset state besides true and false. Integer counters sit alongside them,
 * plus an all-channels count.
 */
using Gardalor.CameraAnalytics.Settings;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Tour;
using System.Collections.Generic;

/// <summary>
/// Доступ к "селектору параметрами, меняемыми в рантайме"
/// </summary>
public interface IChannelRuntimeSettings
{
    PanoramicMode PanoramicMode { get; set; }
    bool? IsVideoCorrectionActive { get; set; } //видеокоррекция
    int SoundVolume { get; set; }
    bool? IsSoundActive { get; set; }
    bool? IsTransmitSoundActive { get; set; }
    WasherParameters WasherParameters { get; set; }
    bool? IsPtzActive { get; set; }
    bool? IsSecureConnectionEnabled { get; set; }
    CameraBuiltInAnalystSettingsHolder CameraBuiltInAnalystSettings { get; set; }
    List<PtzTour> PtzTours { get; set; }

    int GetCountOfChannelsWithSoundActive();
    int GetCountOfChannelsWithTransmitSoundActive();
    int GetCountOfChannelsWithPtzActive();
    int GetCountOfChannelsWithIoActive();
    int GetCountOfChannelsWithSecureConnectionEnabled();
    int GetAllChannelsCount();
}
