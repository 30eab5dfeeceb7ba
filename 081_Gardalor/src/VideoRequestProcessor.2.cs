/*
 * Registers "video" requests as requiring authentication and handles them exactly as
 * SiteRequestProcessor does, forwarding each one to the gateway by proxy or redirect.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

/// <summary>
/// Процессор, отвечает за отправку видеопотока клиенту
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "video", RequestProcessorType = typeof(VideoRequestProcessor))]
internal class VideoRequestProcessor : SiteRequestProcessor
{
	public VideoRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache)
		: base(platformServicesProvider, serverSettingsCache)
	{
	}
}
