/// <summary>
/// Worker that is started with the receiver control it operates on.
/// </summary>
public interface IWorker
{
    void Start(IReceiverControl receiverControl);
}
