/*
 * Archive playback stream over RTSP. The constructor creates an ArchiveFinder and sets two
 * diagnostic values: the RTSP connection order and H.264 Baseline as the video format. The
 * overrides then supply the pieces of an RTSP playback session: fragment lookup through
 * ArchiveFinder, a media path taken from the selected fragment, port 554, no time offset, a speed
 * string, and a session whose NPT range starts at an offset from the selected fragment's start
 * time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Basic.Protocols.RtspRtp.Rtsp;
using StreamHelpers;

namespace CameraStreaming
{
	internal class MelnonexArchiveStream : NGoeGUP16bmUSgIhSC1m
	{
		private readonly ArchiveFinder archiveFinder;

		public MelnonexArchiveStream(ConnectionParameters conParam, ArchiveSubStreamParameters subParams) : base(conParam, subParams)
		{
			archiveFinder = new ArchiveFinder(conParam);
			Diagnostics2.U5mPyMa97JY(default(RtspProtocolConnectionOrder));
			Diagnostics2.FUAPypRjS7Q(VideoStreamFormats.H264Bp);
		}

		protected override string GetMediaPath()
		{
			List<ArchiveFragmentWithMediaPathAndPort> fragments = zJRPrbhf6L6.Cast<ArchiveFragmentWithMediaPathAndPort>().ToList();
			// Each element of zJRPrbhf6L6 must be an ArchiveFragmentWithMediaPathAndPort, or Cast
			// throws InvalidCastException. VuaPrc6bdEb must be a valid index into that list. A
			// leading "/" is added to the fragment's MediaPath.
			return "/" + fragments[VuaPrc6bdEb].MediaPath;
		}

		protected override int GetRtspPort()
		{
			// 554 is the standard RTSP port.
			return 554;
		}

		protected override List<ArchiveFragment> mijAormHMIX(DateTime fromDt, DateTime toDt)
		{
			return archiveFinder.iwvGyRlq4EB(fromDt, toDt).Cast<ArchiveFragment>().ToList();
		}

		protected override TimeSpan GetTimeOffset()
		{
			return TimeSpan.Zero;
		}

		protected override string GetSpeedText()
		{
			// InvariantCulture keeps the number's text the same on every machine, so a fractional
			// speed is written with a dot and never a comma.
			return qWbPrymi2Jf.Speed.ToString(CultureInfo.InvariantCulture);
		}

		protected override RtspSessionBase CreateSession(RtspClient client)
		{
			// The NptRangeProvider gets tOvPrIHh8ay as the requested start and the selected
			// fragment's StartTime as the archive start. The same tOvPrIHh8ay is also passed to
			// the session itself.
			NptRangeProvider range = new NptRangeProvider(tOvPrIHh8ay, zJRPrbhf6L6[VuaPrc6bdEb].StartTime);
			return new lAIq5UGyZ5pjsjxnIJlq(client, l2KlSHIacef, tOvPrIHh8ay, fYePrSBbTFr, g5NPr690cFt, range);
		}
	}
}
