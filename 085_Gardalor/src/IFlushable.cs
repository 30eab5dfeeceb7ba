/// <summary>
/// Exposes a flush operation together with a shared synchronization object.
/// </summary>
internal interface IFlushable
{
    object syncRoot { get; }
    void Flush();
}
