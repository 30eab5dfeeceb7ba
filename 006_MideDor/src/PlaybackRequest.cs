/*
 * Carries the recording id and time range of one playback; only RecordingId is read-only, and
 * EndTime may be null.
 */
#region

using System;

#endregion

public class PlaybackRequest
{
    public readonly string RecordingId;
    public bool IsContinuous;
    public DateTime StartTime;
    public DateTime? EndTime;

    public PlaybackRequest(string recordingId, bool isContinuous, DateTime rangeFrom, DateTime? rangeTo)
    {
        RecordingId = recordingId;
        IsContinuous = isContinuous;
        StartTime = rangeFrom;
        EndTime = rangeTo;
    }
}
