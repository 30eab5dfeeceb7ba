using Gardalor.ClientServer;

/// <summary>
/// Здесь идут обработчики mobile заглушки
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "mobile", RequestProcessorType = typeof(MobileProcessor))]
class MobileProcessor : SiteRequestProcessor
{

}
