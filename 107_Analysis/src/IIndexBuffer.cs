/// <summary>
/// Accepts clusters tagged with object, time and channel, and returns stored index lists through
/// ref parameters.
/// </summary>
public interface IIndexBuffer
{
    void PushObject(Cluster abstractIndex, System.Guid objectGuid, System.DateTime timeStamp, System.Guid channelId);

    bool TryGetIndexes(ref System.Collections.Generic.List<int> quickIndexes, ref System.Guid objectGuid, ref System.DateTime timeStamp, ref System.Guid channelId);
}
