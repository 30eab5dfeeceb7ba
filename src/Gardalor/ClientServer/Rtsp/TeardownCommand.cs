/*
 * Parses an RTSP TEARDOWN request into its CSeq and URL, and answers it with an empty OK response
 * that reuses the request's CSeq.
 */
namespace Gardalor.ClientServer.Rtsp
{
	internal class TeardownCommand : RtspRequest
	{

		public readonly string Url;

		public TeardownCommand(
			int cseq,
			string url
		) : base(cseq)
		{
			Url = url;
		}

		public OkEmptyResponse CreateRequestMessage()
		{

			return new OkEmptyResponse(CSeq);
		}

		public static TeardownCommand ParseUrlRequest(
			string command
		)
		{

			string url = RtspCommandRegexes.ExtractUrl(
				RtspCommandRegexes.TeardownRegex,
				command
			);
			return new TeardownCommand(
				RtspRequest.ParseCSeq(command),
				url
			);
		}
	}
}
