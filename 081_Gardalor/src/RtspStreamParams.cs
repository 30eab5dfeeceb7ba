/*
 * Describes one media stream as a mutable IMediaSource: channel, archive mode, start time, speed,
 * sound flags and stream type, with the track list exposed both as a field and through GetTracks.
 */
using System;
using System.Collections.Generic;
using Gardalor;

internal class RtspStreamParams : IMediaSource {
    public readonly List<TrackDescription> Tracks = new List<TrackDescription>();

    public IEnumerable<TrackDescription> GetTracks() { return Tracks; }
    public Guid ChannelId { get; set; }
    public bool IsArchive { get; set; }
    public DateTime StartTime { get; set; }
    public double Speed { get; set; }
    public bool IsSoundOn { get; set; }
    public bool IsAudioEnabled { get; set; }
    public StreamTypes StreamType { get; set; }

    /// <summary>
    /// Defaults are the main stream, speed 1.0 and audio enabled; every other property keeps its
    /// type's default.
    /// </summary>
    public RtspStreamParams() {
        StreamType = StreamTypes.Main;
        Speed = 1.0;
        IsAudioEnabled = true;
    }
}
