/*
 * Plays archived video one fragment at a time. OpenStream starts at the fragment chosen by
 * FragmentIndex. PlaybackLoop builds a parser and an event source for each fragment and receives
 * until that source finishes, then moves to the next fragment. When the index passes the end of
 * the list, the list is reloaded first. Frame timestamps come from played time scaled by speed,
 * and playback ends through ThrowEndOfArchive when no next fragment is found or restarting fails.
 */
using System;
using System.Threading;

using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public abstract class ArchiveFrameProvider : ArchiveFrameSourceBase
{
	protected ArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
	}

	protected override bool OpenStream(CancellationToken token)
	{
		ReloadState();

		ArchiveFragment fragment = GetFragment(FragmentIndex);
		ActualEndTime = fragment.EndTime;

		return RunBase(token);
	}

	protected override void PlaybackLoop(CancellationToken token)
	{
		// The processors are created and subscribed once, before the loop, so every fragment
		// shares them; only the parser and event source are rebuilt per fragment.
		videoProcessor = CreateVideoProcessor();
		videoProcessor.FrameReady += VideoFrameHandler;

		audioProcessor = CreateAudioProcessor();
		audioProcessor.FrameReady += AudioFrameHandler;

		do
		{
			frameSource = CreateRtpParser();

			rtpParser = frameSource as RtpParserSettings;

			if (rtpParser == null)
				throw new System.Data.NoNullAllowedException("Не удалось преобразовать тип параметров Rtp-парсера");

			eventSource = CreateEventSource();
			eventSource.Finished += OnEventSourceFinished;

			ConfigureChannelHandlers(rtpParser.Channels, rtpParser.TrackParser);

			eventSource.Receive(token);

			ClearSources();

		} while (ContinueSearchNextFragment(token));

		ThrowEndOfArchive();
	}

	protected override void OnFrameReceived(RawVideoFrame frame)
	{
		CurrentFrameTime = ComputeFrameTime();

		// Adding one frame duration stops the source before a frame would cross the fragment's end
		// time.
		if (CurrentFrameTime.Add(frameDuration) >= ActualEndTime)
		{
			eventSource.StopRequested = true;
		}

		frame.TimeStamp = CurrentFrameTime;

		AddNewFrameToFramePool(frame);
	}

	protected virtual DateTime ComputeFrameTime()
	{
		// Example: 2000 played milliseconds at Speed 4 gives ActualStartTime plus 8000 ms.
		double calculatedFrameTimeDifference = playedMilliseconds * ArchiveSubParams.Speed;
		return ActualStartTime.AddMilliseconds(calculatedFrameTimeDifference);
	}

	bool ContinueSearchNextFragment(CancellationToken token)
	{

		return SearchNextFragment() && RunBase(token);
	}

	bool SearchNextFragment()
	{
		FragmentIndex++;

		if (Fragments.Count <= FragmentIndex)
		{
			PlayTimeHelper.GetActualStartTime();

			Fragments = PlayTimeHelper.GetArchiveFragments();

			// This is checked again after the reload, because still being past the end means the
			// archive has no further fragment.
			if (Fragments.Count <= FragmentIndex)
			{
				return false;
			}
		}

		ArchiveFragment fragment = Fragments[FragmentIndex];
		ActualStartTime = fragment.StartTime;
		ActualEndTime = fragment.EndTime;
		CurrentFrameTime = ActualStartTime;
		frameDuration = GetFrameDuration();

		return true;
	}
}
