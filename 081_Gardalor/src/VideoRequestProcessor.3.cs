using Gardalor.ClientServer;

/// <summary>
/// Переадресация с адреса "/video"
/// </summary>
[RawRequestProcessorRegInfo(RequestName = "video", RequestProcessorType = typeof(VideoRequestProcessor), NeedAuth = true)]
class VideoRequestProcessor : SiteRequestProcessor
{
}
