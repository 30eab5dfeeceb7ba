/*
 * Plays archived video over HTTP and stamps each decoded frame with an archive time computed from
 * the wall-clock time elapsed since the current fragment began. Connect asks the play-time helper
 * for the start time, end time and fragment list, moves the fragment index past fragments that
 * ended before the start, then lets the base class connect. Run creates the frame source that
 * ProcessChunk feeds and that raises OnFrameReady for each frame. OnFrameReady moves to the next
 * fragment or reloads the range near its end, sharing the index and time fields with Connect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Server.Cameras.IpDevices.Callbacks.Analysts.Drivers;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Analysts.Events;
using Basic.Device.Storage.Archive;

	internal class ArchiveFrameProvider : HttpStreamProviderBase
	{
		private readonly ArchiveSubStreamParameters _archiveSubParams;
		
		private readonly ArchivePlayTimeHelper<ArchiveFragment> _playTimeHelper;
		private readonly SubStreamParameters[] _substreamParams;
		
		private List<ArchiveFragment> _fragments;
		
		private VideoFrameSource _frameSource;
		private int _fragmentIndex;
		private DateTime _fragmentStartTime;
		private DateTime _endTime;
		private DateTime _currentTime;
		/// <summary>
		/// One second of slack: a fragment switch waits until one second past the fragment's end,
		/// and a reload starts up to one second before the range end.
		/// </summary>
		private readonly TimeSpan _tolerance = TimeSpan.FromSeconds(1);
		private DateTime _fragmentStartedAt = DateTime.UtcNow;
		public ArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, SubStreamParameters[] substreamParams) : base(conParams, archiveSubParams)
		{
			_archiveSubParams = archiveSubParams;
			_substreamParams = substreamParams;
			// The helper is given LoadFragments as the way to get fragments for a time range.
			_playTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(archiveSubParams, LoadFragments);
			// The format comes from the first substream, so an empty substream array throws here.
			subParams.StreamFormat = _substreamParams[0].StreamFormat;
		}
		private List<ArchiveFragment> LoadFragments(DateTime from, DateTime to)
		{
			return ArchiveFragmentCalculator.GetArchiveFragments(from, to, _substreamParams[0].AdditionalParams);
		}
		protected override string GetUrlPath()
		{
			var path = "";
			// For example, Mjpeg on a multi-channel server, channel 2, with sound on gives
			// "/mjpeg/main/channel2/playsound"; any format not listed throws.
			switch (subParams.StreamFormat)
			{
				case VideoStreamFormats.HighProfileH264:
					path += "/h264";
					break;
				case VideoStreamFormats.Mjpeg:
					path += "/mjpeg";
					break;
				case VideoStreamFormats.H265:
					path += "/hevc";
					break;
				case VideoStreamFormats.Mpeg4:
					path += "/mpeg4";
					break;
				case VideoStreamFormats.MxPEG:
					path += "/mxpeg";
					break;
				default:
					throw new NotSupportedException(string.Format("Unknown video format: {0}", subParams.StreamFormat));
			}
			path += "/main";
			if (conParams.IsMultiChannelServer)
			{
				path += string.Format("/channel{0}", conParams.ChannelNum);
			}
			if (conParams.IsSoundOn)
			{
				path += "/playsound";
			}
			return path;
		}
		protected override bool Connect(CancellationToken token)
		{
			_fragmentIndex = 0;
			_fragmentStartTime = _playTimeHelper.GetActualStartTime();
			_endTime = _playTimeHelper.GetActualEndTime();
			_fragments = _playTimeHelper.GetArchiveFragments();
			// Every fragment ending before the start time adds one to the index; when fragments
			// are in time order this leaves the index on the first fragment still playing.
			SkipPassedFragments();
			_currentTime = _fragmentStartTime;
			// The elapsed-time clock restarts here, so the first frame's archive time is close to
			// the start time.
			_fragmentStartedAt = DateTime.UtcNow;
			return base.Connect(token);
		}
		private void SkipPassedFragments()
		{
			foreach (var current in _fragments)
			{
				if (current.EndTime < _fragmentStartTime)
				{
					_fragmentIndex++;
				}
			}
		}
		protected override void Run(CancellationToken token)
		{
			// ProcessChunk uses this source, so Run must come before any chunk arrives.
			_frameSource = new VideoFrameSource(ReferencedBytesFactory);
			_frameSource.FrameReady += OnFrameReady;
			base.Run(token);
		}
		protected override int ResolveNetworkPort()
		{
			int port = ConnectionHelper.GetExternalNetworkPort(conParams, MacroscopPlugin15.DataPortDescriptor);
			return port;
		}
		private void OnFrameReady(RawVideoFrame frame)
		{
			// If the fragment starts at 10:00:00 and 2500 ms have passed, the frame time is
			// 10:00:02.5.
			double elapsed = (DateTime.UtcNow - _fragmentStartedAt).TotalMilliseconds;
			_currentTime = _fragmentStartTime.AddMilliseconds(elapsed);
			var current = GetFragmentAt(_fragmentIndex);
			var next = GetFragmentAt(_fragmentIndex + 1);
			// GetFragmentAt clamps the index, so on the last fragment "next" is the same fragment
			// and no switch happens. Otherwise, with an end of 10:05:00, a current time of
			// 10:05:01.2 moves to the next fragment.
			if (current.StartTime != next.StartTime && _currentTime.Add(-_tolerance) > current.EndTime)
			{
				_fragmentStartTime = next.StartTime;
				_fragmentStartedAt = DateTime.UtcNow;
				_fragmentIndex++;
			}
			// With a range end of 10:10:00, a current time of 10:09:59.3 already triggers the
			// reload.
			if (_currentTime.Add(_tolerance) >= _endTime)
			{
				// StartTime and NextDelta are set before the helper is queried, so the new range
				// follows on from the current position.
				_archiveSubParams.StartTime = _currentTime;
				_archiveSubParams.DvrSearchMode = DvrSearchMode.NextDelta;
				_fragmentStartTime = _playTimeHelper.GetActualStartTime();
				_endTime = _playTimeHelper.GetActualEndTime();
				_fragments = _playTimeHelper.GetArchiveFragments();
				_fragmentIndex = 0;
				SkipPassedFragments();
				_currentTime = _fragmentStartTime;
				_fragmentStartedAt = DateTime.UtcNow;
			}
			// The time is set after any reload, so a frame that triggered a reload gets the new
			// range's start time.
			frame.TimeStamp = _currentTime;
			base.PushFrame(frame);
		}
		protected ArchiveFragment GetFragmentAt(int index)
		{
			// An index past either end returns the first or last fragment.
			int clamped = MathHelper.Clamp(index, 0, _fragments.Count - 1);
			return _fragments[clamped];
		}
		protected override void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
		{
			_frameSource.AppendChunk(chunk, true, StreamContext);
		}
	}
