namespace Gardalor.ClientServer
{
    /// <summary>A client's subscription of its open info channel (InfoChannelRequestProcessor) to events.</summary>
    [RequestProcessorRegInfo(NeedAuth = true)]
    public class SubscribeEventsRequestProcessor : RequestProcessor<SubscribeEventsRequest>
    {
        protected override void ProcessRequestInternal(SubscribeEventsRequest request)
        {
            InfoChannelRequestProcessor.Subscribe(request);
        }
    }
}
