/*
 * Answers a messenger request for a frame. It first checks that the requested channel is attached
 * to this server, then asks the subclass for a timestamped frame and converts it when the
 * converter reports that this is needed. The frame is then encoded as JPEG and sent with the
 * system token to the bot connector. When the subclass returns null, a reply with only the request
 * id and token is still sent. A channel that is not attached gets no reply, only a log line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;

internal abstract class MessengerRequestProcessorBase : IMessengerRequestSender
{
	protected MessengerRequestProcessorBase(ICommonConfigReader commonConfigReader, ISingleServerConfigReader singleServerConfigReader, IMessengerBotConnector botServiceConnection)
	{
		this._commonConfigReader = commonConfigReader;
		this._singleServerConfigReader = singleServerConfigReader;
		this._botServiceConnection = botServiceConnection;
	}

	public async Task SendMessengerRequestAsync(MessengerRequest request)
	{
		MessengerRequestParameters parameters = request.Parameters;
		CommonConfig commonConfig = this._commonConfigReader.GetCommonConfig();
		Guid serverId = this._singleServerConfigReader.TryGetServerId();
		// The server id from the single-server config selects which channels in the common config
		// count as attached, and a channel matches by id.
		if (!commonConfig.GetServerChannels(serverId).Exists((SecChannel ch) => ch.Id == parameters.ChannelId))
		{
			this.logger.LogInfo(string.Format("Channel {0} is not attached to this server", parameters.ChannelId));
		}
		else
		{
			// The using block disposes the fetched wrapper, and with it the bitmap, after sending;
			// a null result is allowed here and handled just below.
			using (FrameWithDateDisposibleWrapper frameWithDate = await this.GetFrameAsync(parameters))
			{
				if (frameWithDate == null)
				{
					await this._botServiceConnection.SendFrameAsync(new FrameWithSystemToken
					{
						RequestId = request.RequestId,
						SystemToken = commonConfig.BotServiceSettings.SystemToken
					}).ConfigureAwait(false);
					this.logger.LogInfo(string.Format("ALARM! Frame from channel {0} is empty!", parameters.ChannelId));
				}
				else
				{
					FrameWithSystemToken dataForSend;
					if (!FrameImageConverter.NeedsConversion(frameWithDate.frame))
					{
						dataForSend = MessengerRequestProcessorBase.PrepareFrameForSending(request.RequestId, commonConfig, frameWithDate);
					}
					else
					{
						// The converted frame wraps a separate bitmap that is disposed right after
						// encoding, while the original is still disposed by the outer using.
						using (FrameWithDateDisposibleWrapper convertedFrame = this.ConvertFrame(frameWithDate))
						{
							dataForSend = MessengerRequestProcessorBase.PrepareFrameForSending(request.RequestId, commonConfig, convertedFrame);
						}
					}
					this.logger.LogInfo(string.Format("Send frame command received. CameraId = {0}, FrameTime = {1}", parameters.ChannelId, parameters.FrameTime));
					await this._botServiceConnection.SendFrameAsync(dataForSend).ConfigureAwait(false);
				}
			}
		}
	}

	/// <summary>
	/// Subclasses supply the frame and may return null when none is available; the caller disposes
	/// whatever wrapper is returned.
	/// </summary>
	protected abstract Task<FrameWithDateDisposibleWrapper> GetFrameAsync(MessengerRequestParameters parameters);

	private FrameWithDateDisposibleWrapper ConvertFrame(FrameWithDateDisposibleWrapper c)
	{
		return new FrameWithDateDisposibleWrapper(FrameImageConverter.Convert(c.frame), c.frameTime);
	}

	private static FrameWithSystemToken PrepareFrameForSending(Guid requestId, CommonConfig config, FrameWithDateDisposibleWrapper frameWithDate)
	{
		Guid systemToken = config.BotServiceSettings.SystemToken;
		// The stored time is treated as UTC to look up the local offset, which is then added; for
		// example, 12:00 with a +02:00 offset is sent as 14:00.
		FrameWithSystemToken result = new FrameWithSystemToken
		{
			SystemToken = systemToken,
			RequestId = requestId,
			FrameTime = frameWithDate.frameTime + TimeZoneInfo.Local.GetUtcOffset(DateTime.SpecifyKind(frameWithDate.frameTime, DateTimeKind.Utc))
		};
		using (MemoryStream memoryStream = new MemoryStream())
		{
			// The frame is always encoded as JPEG, whatever its source format, and ToArray copies
			// the bytes out before the stream is disposed.
			frameWithDate.frame.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			result.Frame = memoryStream.ToArray();
		}
		return result;
	}

	protected readonly IMcLogger logger = LoggerFactory.GetLogger("MessengerRequestProcessor");

	private readonly ICommonConfigReader _commonConfigReader;

	private readonly ISingleServerConfigReader _singleServerConfigReader;

	private readonly IMessengerBotConnector _botServiceConnection;
}
