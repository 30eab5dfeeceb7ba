/*
 * Parses an RTSP SETUP request into its URL, base URL, track identifier and interleaved channel
 * pair, and builds the matching response with the same CSeq. ParseSetupCommand extracts the URL
 * and CSeq, inserts a missing slash before trackID, cuts the track segment off to form the base
 * URL, and then reads the channels from the Transport text. Only an RTP/AVP/TCP unicast transport
 * is accepted. When no interleaved pair is given, the channels default to 0 and 1.
 */
namespace Gardalor.ClientServer.Rtsp
{
	internal class SetupCommand : RtspRequest
	{

		static readonly System.Text.RegularExpressions.Regex TrackRegex = new System.Text.RegularExpressions.Regex(@".*/(?<track>\w+=\d+)\s*");

		static readonly System.Text.RegularExpressions.Regex InterleavedRegex = new System.Text.RegularExpressions.Regex(
			@"interleaved=\s*(?<interleaved0>\d+)\s*-\s*(?<interleaved1>\d+).*");

		/// <summary>
		/// Regex.Match takes the first such run in the whole request, and only that run is searched
		/// for interleaved, e.g. "RTP/AVP/TCP;unicast;interleaved=2-3" gives channels 2 and 3.
		/// </summary>
		static readonly System.Text.RegularExpressions.Regex TransportRegex = new System.Text.RegularExpressions.Regex(
			@"RTP/AVP/TCP;[^\s]*unicast[^,\s]*");

		public readonly string Url;
		public readonly string BaseUrl;
		public readonly string Track;
		public readonly byte RtpChannel;
		public readonly byte RtcpChannel;

		public SetupCommand(
			int cseq,
			string url,
			string baseUrl,
			string track,
			byte rtpChannel,
			byte rtcpChannel
		) : base(cseq)
		{
			Url = url;
			BaseUrl = baseUrl;
			Track = track;
			RtpChannel = rtpChannel;
			RtcpChannel = rtcpChannel;
		}

		public InterleavedSetupResponse CreateSetupRequest(
			int session,
			byte rtpChannel,
			byte rtcpChannel
		)
		{
			return new InterleavedSetupResponse(CSeq, session, rtpChannel, rtcpChannel);
		}

		public static SetupCommand ParseSetupCommand(
			string command
		)
		{

			string url = RtspCommandRegexes.ExtractUrl(
				RtspCommandRegexes.SetupRegex,
				command
			);
			int cseq = RtspRequest.ParseCSeq(command);
			url = NormalizeTrackId(url);
			System.Text.RegularExpressions.Match trackMatch = TrackRegex.Match(url);
			if (!trackMatch.Success)
			{

				throw new Gardalor.ClientServer.Rtsp.Exceptions.RtspBadRequestException("Can't parse track from command string");
			}

			string track = trackMatch.Groups["track"].Value;
			int trackIndex = url.IndexOf("/" + track, System.StringComparison.InvariantCulture);

			if (trackIndex <= 0)
			{

				throw new Gardalor.ClientServer.Rtsp.Exceptions.RtspBadRequestException("Can't parse track from command string");
			}

			string baseUrl = url.Substring(0, trackIndex);
			byte rtpChannel, rtcpChannel;
			ParseInterleavedChannels(command, out rtpChannel, out rtcpChannel);
			return new SetupCommand(cseq, url, baseUrl, track, rtpChannel, rtcpChannel);
		}

		static void ParseInterleavedChannels(
			string command,
			out byte rtpChannel,
			out byte rtcpChannel
		)
		{

			string transport = ExtractTransport(command);
			System.Text.RegularExpressions.Match interleavedMatch = InterleavedRegex.Match(transport);
			// These defaults stay in place when the transport has no interleaved pair.
			rtpChannel = 0;
			rtcpChannel = 1;
			if (interleavedMatch.Success)
			{

				string rtpValue = interleavedMatch.Groups["interleaved0"].Value;
				string rtcpValue = interleavedMatch.Groups["interleaved1"].Value;
				// A value above 255, as in "interleaved=256-257", fails byte.TryParse and is
				// reported as a bad request.
				if (!byte.TryParse(rtpValue, out rtpChannel))
				{

					throw new Gardalor.ClientServer.Rtsp.Exceptions.RtspBadRequestException("Can't parse rtpPort from command string");
				}

				if (!byte.TryParse(rtcpValue, out rtcpChannel))
				{

					throw new Gardalor.ClientServer.Rtsp.Exceptions.RtspBadRequestException("Can't parse rtcpPort from command string");
				}
			}
		}

		static string ExtractTransport(
			string command
		)
		{

			System.Text.RegularExpressions.Match transportMatch = TransportRegex.Match(command);
			if (!transportMatch.Success)
			{

				// An unsupported transport raises RtspGenericException, not
				// RtspBadRequestException, and its message carries the whole request text.
				throw new RtspGenericException(
					string.Format("Unsupported Transport: {0}", command)
				);
			}

			return transportMatch.Value;
		}

		static string NormalizeTrackId(
			string url
		)
		{

			if (url.IndexOf("/trackID=", System.StringComparison.InvariantCulture) == -1)
			{

				int trackIdIndex = url.IndexOf(
							"trackID=",
							System.StringComparison.InvariantCulture
						);
				if (trackIdIndex != -1)
				{

					url = url.
						Insert(
							trackIdIndex,
							"/"
						);
				}
			}

			return url;
		}
	}
}
