/// <summary>
/// Holds marker byte arrays, a stream type and a scratch buffer. Each constructor call stores the
/// new instance in a static slot read through Current, so the most recently created instance wins.
/// </summary>
public class SharedStreamState
{
    public byte[] StartCode = new byte[] { 0x05 };
    public byte[] Padding = new byte[1];
    public byte[] EndCode = new byte[] { 0x06 };
    public MideDor.DevCon.Novus.Models.Video.VdgStreamType StreamType;
    public byte[] ScratchBuffer;
    private static object instance;

    public static object Current { get { return instance; } }

    // Constructors
    public SharedStreamState()
    {
        instance = this;
    }
}
