using System.Collections.Generic;

/// <summary>
/// What a session reader opens for an RTSP url (RtspStreamParams): the tracks DESCRIBE announces and SETUP picks from.
/// </summary>
internal interface IMediaSource
{
    IEnumerable<TrackDescription> GetTracks();
}
