using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using RtspMediaStreamInfoBase = SdpTrackParser;
using RtspMediaStreamInfo = VideoStreamInfo;

namespace MideDor
{
	/// <summary>
	/// Управление соединением по протоколу RTSP.
	/// </summary>
	/// <seealso cref="MideDor.RtspTcpSession" />
	internal class RtspBackchannelSession : RtspTcpSession
	{
		/// <summary>
		/// Added to DESCRIBE, PLAY and TEARDOWN so the camera exposes and keeps its audio
		/// backchannel for the session.
		/// </summary>
		private const string BackchannelRequireHeader = "Require: www.onvif.org/ver20/backchannel";

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="RtspBackchannelSession"/>.
		/// </summary>
		/// <param name="videoIdentifier">Идентификатор видео.</param>
		/// <param name="tcpClientFactory">Фабрика протокольных клиентов.</param>
		public RtspBackchannelSession(ArchiveStreamSettings videoIdentifier, ITcpClientFactory tcpClientFactory)
			: base(videoIdentifier, tcpClientFactory)
		{ }

		/// <inheritdoc />
		protected override RtspMediaStreamInfoBase CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat)
		{
			return new RtspMediaStreamInfo();
		}

		/// <inheritdoc />
		/// <summary>
		/// Формирует сообщение RTSP для получения описания.
		/// </summary>
		/// <returns>Сообщение запроса от клиента https://tools.ietf.org/html/rfc2326#page-35 Page №.35 </returns>
		protected override string BuildDescribeRequest()
		{
			var request = base.BuildDescribeRequest();
			request = AddHeader(request, BackchannelRequireHeader);

			return request;
		}

		/// <inheritdoc />
		protected override string BuildSetupAudioOutputRequest()
		{
			// The interleaved pair is taken from the shared counter and advances it by two, so
			// each SETUP claims fresh channel numbers, e.g. 0-1 and then 2-3.
			var message = $"SETUP {StreamInfo.LastSdpResponse} RTSP/1.0\r\n" +
											$"CSeq: {StreamInfo.ChannelCount++}\r\n" +
											$"User-Agent: {StreamInfo.ServerName}\r\n" +
											$"Transport: RTP/AVP/TCP;unicast;interleaved={StreamInfo.JitterBufferSize++}-{StreamInfo.JitterBufferSize++}\r\n";

			if (AuthType != AuthenticationType.None)
			{
				var authMessageAddition = base.BuildAuthorizationHeader("SETUP");

				message += authMessageAddition;
			}
			// The blank line closes the header block. Any auth header must be appended before it.
			message += "\r\n";
			return message;
		}

		/// <inheritdoc />
		protected override string BuildPlayRequest()
		{
			var message = base.BuildPlayRequest();
			message = AddHeader(message, BackchannelRequireHeader);

			return message;
		}

		/// <inheritdoc />
		/// <summary>
		/// Формирует сообщение RTSP с требованием обратного канала.
		/// </summary>
		protected override string BuildTeardownRequest()
		{
			var response = base.BuildTeardownRequest();
			response = AddHeader(response, BackchannelRequireHeader);
			return response;
		}

		/// <summary>
		/// Добавляет значения в сообщение.
		/// </summary>
		/// <param name="message">Сообщение.</param>
		/// <param name="value">Значение.</param>
		private static string AddHeader(string message, string value)
		{
			if (message != null && value != null)
			{
				// Inserts the header just before the blank line that ends the headers. A message
				// without that terminator, or with it at position 0, is returned unchanged.
				var pos = message.IndexOf("\r\n\r\n", System.StringComparison.InvariantCulture);
				if (pos > 0)
					message = message.Insert(pos, "\r\n" + value);
			}
			return message;
		}
	}
}
