using Gardalor.ClientServer;

/// <summary>
/// Здесь описаны обработчики запросов толкьо с адресом
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName="", RequestProcessorType = typeof(EmptyRequestProcessor))]
class EmptyRequestProcessor : RequestProcessorBase
{
    public override void SendResponse()
    {
        // Serves requests whose path is empty; no authorisation is needed.
        base.DoEmptyRequestProcess();
    }

}
