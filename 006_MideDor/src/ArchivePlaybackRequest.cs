/*
 * Carries one playback's recording id, time window and a flag copied from the isFull argument; the
 * frame provider reads the id and both times.
 */
using System;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Exceptions;

public class ArchivePlaybackRequest
{
	public readonly string RecordingId;

	public bool IsEndless;

	public DateTime StartTime;

	/// <summary>
	/// Null leaves the stop time unset.
	/// </summary>
	public DateTime? StopTime;

	public ArchivePlaybackRequest(string recId, bool isFull, DateTime start, DateTime? finish)
	{
		RecordingId = recId;
		IsEndless = isFull;
		StartTime = start;
		StopTime = finish;
	}
}
