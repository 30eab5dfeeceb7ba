// Written (part m2a) from its one caller, InterleavedStreamReader3: a metadata box callback and the box types ("Tag")
// it takes; the out NewRag.cs declares the same pair as FrameCallbackEntry (unused there).
public class MetadataTransferItem
{
    public System.Action<byte[]> FrameCallback;
    public string Tag;
}
